namespace FFDataAdapter
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	using ICSharpCode.SharpZipLib.BZip2;

	/// <summary>
	/// Expression Host COM+ Persistence Object
	/// This object hosts an instance of the Expression host.  When the
	/// host is configured to persist inputs via the Expression Host COM+
	/// Persistency Helper object, this object will be used.
	/// </summary>
	[Guid(Properties.COM_GUID), ProgId(Properties.COM_PROGID), 
	ComVisible(true), CLSCompliant(false)]
	public partial class FFDataAdapter : IPropertyBag, IPersistPropertyBag, IPersist
	{
		#region local constants
		private const string CINTERNALPERSISTPREFIX="_DTM_";

		// offset to the actual persistent data.
		private const int _ciPersistentHeaderSize = sizeof(int) + 
													sizeof(int) + 
													sizeof(int) + 
													sizeof(int) + 
													sizeof(int);		// the +4 is for the 'sizeof(PersistentHeaderPreamble'


		// offset to where preamble signature begins it's length
		private const int _ciPersistentHeaderPreambleFieldLength = sizeof(int);

		// offset to where compressed size field begins it's length
		private const int _ciPersistentHeaderCompressedSizeFieldLength = sizeof(int);

		// offset to where uncompressed size field begins it's length
		private const int _ciPersistentHeaderUnCompressedSizeFieldLength = sizeof(int);

		#endregion

		#region persistence properties
		private Hashtable _hashProperties;
		#endregion

		#region synchronization
		private object _SyncPersistency = new Object();
		#endregion

		#region Constructors/Destructor
		public FFDataAdapter()
		{
			_hashProperties = new Hashtable();
		}
		#endregion
    
		#region Persistence Methods
		internal void LoadPersistentData(byte[] baPersistentData)
		{
			byte[] baTestData;
			
			// the first 4 bytes of a persistent block is the
			// compressed flag. if the persistent data
			// has been compressed, decompress it first
			// before goinf further.
			int i=0;
			if((baPersistentData[i]=='C') &&
				(baPersistentData[i+1]=='W'))
			{
				// data is compressed
				i+=_ciPersistentHeaderPreambleFieldLength;
				int iSize = BitConverter.ToInt32(baPersistentData, i);
				i+=_ciPersistentHeaderCompressedSizeFieldLength;

				int iUncompressedSize = BitConverter.ToInt32(baPersistentData, i);
				i+=_ciPersistentHeaderUnCompressedSizeFieldLength;

				byte[] byCompressed = new byte[iSize];
				Buffer.BlockCopy(baPersistentData, 
					_ciPersistentHeaderSize, 
					byCompressed, 
					0, 
					iSize);
				baTestData = DecompressData(byCompressed, 
					iUncompressedSize);
			}
			else
			{
				// no decompressing needed
				baTestData = baPersistentData;
			}

			// create memory stream and pass it to the resource reader
			// to initialize with the data.
			MemoryStream osInputStream = new MemoryStream(baTestData, false);
			ResXResourceReader xrReader = new ResXResourceReader(osInputStream);
			_hashProperties = new Hashtable();
			foreach (DictionaryEntry deProperty in xrReader)
			{
				_hashProperties.Add(deProperty.Key, deProperty.Value);
			}
		}
        #endregion

		#region IPropertyBag Members

		int IPropertyBag.Read(string pszPropName, out object pVar, IErrorLog pErrorLog)
		{
			pVar=null;		
			
			if(_hashProperties.ContainsKey(pszPropName))
			{
				pVar=_hashProperties[pszPropName];
			}

			return 0;
		}

		int IPropertyBag.Write(string pszPropName, ref object pVar)
		{
			throw new NotSupportedException("Write property nto property bag is not supported!");
		}

		public void InitNew()
		{
		}
		#endregion

		#region IPersistPropertyBag Members
		void IPersistPropertyBag.Load(object pPropBag, object pErrorLog)
		{
			object oVar;
			lock(_SyncPersistency)
			{
				IPropertyBag ipb = pPropBag as IPropertyBag;
				ipb.Read("PersistentData", out oVar, null);

				LoadPersistentData((byte[])oVar);
			}
		}

		int IPersistPropertyBag.Save(ref object pPropBag, bool fClearDirty, bool fSaveAllProperties)
		{
			throw new NotSupportedException("Save into property bag is not supported!");
		}
		#endregion

		#region IPersist Members
		public void GetClassID(out Guid pClassID)
		{
			pClassID = new Guid(Properties.COM_GUID);
		}
		#endregion

		#region Compression Functionality
		/// <summary>
		/// CompressData
		/// Compresses data passed as parameters.
		/// 
		/// </summary>
		/// <param name="byData"></param>
		/// <returns></returns>
		private static byte[] CompressData(byte[] byData)
		{
			MemoryStream osOutputStream = new MemoryStream();
			BZip2OutputStream bzStream = new BZip2OutputStream(osOutputStream);
			bzStream.Write(byData, 0, byData.Length);
			bzStream.Close();

			// convert back to a byte array
			return osOutputStream.ToArray();
		}

		/// <summary>
		/// DecompressData
		/// Decompresses data passed as a parameter.
		/// </summary>
		/// <param name="byData"></param>
		/// <returns></returns>
		private static byte[] DecompressData(byte[] byData, int iTargetSize)
		{
			MemoryStream osInputStream = new MemoryStream(byData, false);
			BZip2InputStream bzStream = new BZip2InputStream(osInputStream);

			// perform decompression
			byte[] byTarget = new byte[iTargetSize];
			bzStream.Read(byTarget, 0, iTargetSize);

			return byTarget;
		}

		#endregion

	}
}
