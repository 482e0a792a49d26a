namespace FFDataAdapter
{
	using System;
	using System.IO;

	/// <summary>
	/// The COM host's part, which this machine has no COM for: a property
	/// bag holding only "PersistentData", the bytes of the file it is given.
	/// </summary>
	internal class HostPropertyBag : IPropertyBag
	{
		private byte[] _baPersistentData;

		public HostPropertyBag(string sFileName)
		{
			_baPersistentData = File.ReadAllBytes(sFileName);
		}

		public int Read(string pszPropName, out object pVar, IErrorLog pErrorLog)
		{
			pVar = pszPropName == "PersistentData" ? _baPersistentData : null;
			return 0;
		}

		public int Write(string pszPropName, ref object pVar)
		{
			throw new NotSupportedException();
		}
	}

	internal class Program
	{
		/// <summary>
		/// Loads the file named first into a new FFDataAdapter, prints its
		/// class id, then each further argument as NAME = value.
		/// </summary>
		private static void Main(string[] args)
		{
			FFDataAdapter adapter = new FFDataAdapter();
			((IPersistPropertyBag)adapter).Load(new HostPropertyBag(args[0]), null);

			Guid clsid;
			((IPersist)adapter).GetClassID(out clsid);
			Console.WriteLine("CLSID = " + clsid);

			for (int i = 1; i < args.Length; i++)
			{
				object oVar;
				((IPropertyBag)adapter).Read(args[i], out oVar, null);
				Console.WriteLine(args[i] + " = " + oVar);
			}
		}
	}
}
