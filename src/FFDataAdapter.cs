namespace FFDataAdapter
{
	using System;
	using System.Collections;
	using System.ComponentModel.Design;
	using System.IO;
	using System.Reflection;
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
			// Only the first two preamble bytes are checked, and anything else is taken as
			// uncompressed ResX XML. Input shorter than two bytes throws.
			if((baPersistentData[i]=='C') &&
				(baPersistentData[i+1]=='W'))
			{
				// data is compressed
				i+=_ciPersistentHeaderPreambleFieldLength;
				// Sizes are read in the machine's byte order, which is little-endian on x86 and
				// x64.
				int iSize = BitConverter.ToInt32(baPersistentData, i);
				i+=_ciPersistentHeaderCompressedSizeFieldLength;

				int iUncompressedSize = BitConverter.ToInt32(baPersistentData, i);
				i+=_ciPersistentHeaderUnCompressedSizeFieldLength;

				// A negative size throws OverflowException, and a size running past the end of the
				// input makes BlockCopy throw ArgumentException.
				byte[] byCompressed = new byte[iSize];
				// The payload starts after the whole 20-byte header of five 4-byte fields, not at
				// i, which is 12 here, so bytes 12 to 19 are not read.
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
			// to initialize with the data; only plain value types resolve.
			MemoryStream osInputStream = new MemoryStream(baTestData, false);
			// The resolver makes any entry of a non-plain type throw instead of being created.
			ResXResourceReader xrReader = new ResXResourceReader(osInputStream, new PlainTypeResolver());
			// The old table is replaced before reading, so a failure midway leaves only the
			// entries read so far. Add throws on a key yielded twice.
			_hashProperties = new Hashtable();
			foreach (DictionaryEntry deProperty in xrReader)
			{
				_hashProperties.Add(deProperty.Key, deProperty.Value);
			}
		}
        #endregion

		#region IPropertyBag Members

		/// <summary>
		/// Always returns 0, and a missing name yields null. Names must match exactly, case
		/// included.
		/// </summary>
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

		/// <summary>
		/// Nothing to set up, since the constructor already creates an empty table.
		/// </summary>
		public void InitNew()
		{
		}
		#endregion

		#region IPersistPropertyBag Members
		void IPersistPropertyBag.Load(object pPropBag, object pErrorLog)
		{
			object oVar;
			// Serialises Load calls on one instance.
			lock(_SyncPersistency)
			{
				IPropertyBag ipb = pPropBag as IPropertyBag;
				ipb.Read("PersistentData", out oVar, null);

				// A value that is not a byte array throws InvalidCastException.
				LoadPersistentData((byte[])oVar);
			}
		}

		int IPersistPropertyBag.Save(ref object pPropBag, bool fClearDirty, bool fSaveAllProperties)
		{
			throw new NotSupportedException("Save into property bag is not supported!");
		}
		#endregion

		#region IPersist Members
		/// <summary>
		/// This one public method serves both IPersist and IPersistPropertyBag.
		/// </summary>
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
			// Closing flushes the last BZip2 block, and ToArray still works once the MemoryStream
			// is closed.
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
			// The result always has iTargetSize bytes, the size taken from the header.
			MemoryStream osInputStream = new MemoryStream(byData, false);
			BZip2InputStream bzStream = new BZip2InputStream(osInputStream);

			// perform decompression
			byte[] byTarget = new byte[iTargetSize];
			bzStream.Read(byTarget, 0, iTargetSize);

			return byTarget;
		}

		#endregion

		#region Type Resolution
		/// <summary>
		/// PlainTypeResolver
		/// Resolves for the resource reader only the plain values a property
		/// bag holds (primitives, enums, strings, dates, decimals, byte arrays
		/// and null), so persisted data can't name another type to create.
		/// </summary>
		private class PlainTypeResolver : ITypeResolutionService
		{
			public Type GetType(string name, bool throwOnError, bool ignoreCase)
			{
				// Passing false keeps the lookup from throwing, so an unknown name reaches the
				// check below as null.
				Type tValue = Type.GetType(name, false, ignoreCase);
				// Enums pass because their type code is that of the underlying integer.
				// ResXNullRef is not public, so it is matched by name.
				if((tValue == null) ||
					((Type.GetTypeCode(tValue) == TypeCode.Object) &&
					(tValue != typeof(byte[])) &&
					(tValue.FullName != "System.Resources.ResXNullRef")))
				{
					throw new NotSupportedException("Type " + name + " in persistent data is not supported!");
				}
				return tValue;
			}

			public Type GetType(string name, bool throwOnError)
			{
				// throwOnError is ignored, and a rejected type always throws.
				return GetType(name, throwOnError, false);
			}

			public Type GetType(string name)
			{
				return GetType(name, false, false);
			}

			/// <summary>
			/// No assembly is ever supplied on behalf of the data.
			/// </summary>
			public Assembly GetAssembly(AssemblyName name, bool throwOnError)
			{
				return null;
			}

			public Assembly GetAssembly(AssemblyName name)
			{
				return null;
			}

			public string GetPathOfAssembly(AssemblyName name)
			{
				return null;
			}

			public void ReferenceAssembly(AssemblyName name)
			{
			}
		}
		#endregion

	}
}
