/*
 * Constants that give the adapter its COM identity and registration name.
 */
namespace FFDataAdapter
{
	#region Adapter Properties (Informational only)
	internal class Properties
	{

		public const string COM_PROGID = "EHFFDataAdapter.Persistence";

		public const string COM_GUID = "0CF5A924-5ECD-4993-ACFC-F7E070895188";
	}
	#endregion
	
}
