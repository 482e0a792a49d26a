/*
 * Tests that FFDataAdapter loads ResX data from a host's property bag, both plain and inside a
 * BZip2-compressed block, and reads values back. It must also report its class GUID and refuse
 * writes. Each test builds bytes with ResXData, passes them through HostBag via Loaded, and checks
 * the result with AssertValues.
 */
namespace FFDataAdapter
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Resources;

	using ICSharpCode.SharpZipLib.BZip2;
	using Xunit;

	public class FFDataAdapterTests
	{
		#region host's property bag
		/// <summary>
		/// Answers "PersistentData" with the given bytes, every other name with null, and returns 0
		/// in both cases.
		/// </summary>
		private class HostBag : IPropertyBag
		{
			private byte[] _baPersistentData;

			public HostBag(byte[] baPersistentData)
			{
				_baPersistentData = baPersistentData;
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
		#endregion

		#region helpers
		/// <summary>
		/// Writes three fixed resources, and "Other" only when oOther is non-null; Close must come
		/// before ToArray so the writer has flushed its XML.
		/// </summary>
		private static byte[] ResXData(object oOther = null)
		{
			MemoryStream osStream = new MemoryStream();
			ResXResourceWriter xwWriter = new ResXResourceWriter(osStream);
			xwWriter.AddResource("Name", "Tank 1");
			xwWriter.AddResource("Count", 42);
			xwWriter.AddResource("Level", 3.5);
			if (oOther != null)
				xwWriter.AddResource("Other", oOther);
			xwWriter.Close();
			return osStream.ToArray();
		}

		private static FFDataAdapter Loaded(byte[] baPersistentData)
		{
			FFDataAdapter adapter = new FFDataAdapter();
			((IPersistPropertyBag)adapter).Load(new HostBag(baPersistentData), null);
			return adapter;
		}

		/// <summary>
		/// Values must keep their types, so Count must read back as the int 42, not a string; an
		/// unknown name must still return 0 and give null.
		/// </summary>
		private static void AssertValues(IPropertyBag ipb)
		{
			object oVar;
			Assert.Equal(0, ipb.Read("Name", out oVar, null));
			Assert.Equal("Tank 1", oVar);
			ipb.Read("Count", out oVar, null);
			Assert.Equal(42, oVar);
			ipb.Read("Level", out oVar, null);
			Assert.Equal(3.5, oVar);
			Assert.Equal(0, ipb.Read("Missing", out oVar, null));
			Assert.Null(oVar);
		}
		#endregion

		[Fact]
		public void LoadsPlainResXAndReadsValues()
		{
			AssertValues(Loaded(ResXData()));
			// only plain values load: a serialized object of another type is refused
			Assert.Throws<ArgumentException>(() => Loaded(ResXData(new ArrayList())));
		}

		[Fact]
		public void LoadsCompressedBlockAndReadsValues()
		{
			byte[] baData = ResXData();
			MemoryStream osCompressed = new MemoryStream();
			BZip2OutputStream bzStream = new BZip2OutputStream(osCompressed);
			bzStream.Write(baData, 0, baData.Length);
			// Closing ends the BZip2 stream so that ToArray, which works on a closed MemoryStream,
			// holds every compressed byte.
			bzStream.Close();
			byte[] baCompressed = osCompressed.ToArray();

			MemoryStream osBlock = new MemoryStream();
			BinaryWriter bwBlock = new BinaryWriter(osBlock);
			// Block layout: 'C', 'W' and two zero bytes, then the compressed and uncompressed
			// lengths as little-endian 32-bit ints, then two zero ints, then the compressed data.
			bwBlock.Write(new byte[] { (byte)'C', (byte)'W', 0, 0 });
			bwBlock.Write(baCompressed.Length);
			bwBlock.Write(baData.Length);
			bwBlock.Write(0);
			bwBlock.Write(0);
			bwBlock.Write(baCompressed);

			AssertValues(Loaded(osBlock.ToArray()));
		}

		[Fact]
		public void GetClassIDGivesTheClassCLSID()
		{
			Guid clsid;
			((IPersist)new FFDataAdapter()).GetClassID(out clsid);
			Assert.Equal(typeof(FFDataAdapter).GUID, clsid);
		}

		[Fact]
		public void WriteAndSaveAreRefused()
		{
			FFDataAdapter adapter = new FFDataAdapter();
			object oVar = "value";
			Assert.Throws<NotSupportedException>(() => ((IPropertyBag)adapter).Write("Name", ref oVar));
			Assert.Throws<NotSupportedException>(() => ((IPersistPropertyBag)adapter).Save(ref oVar, true, true));
		}
	}
}
