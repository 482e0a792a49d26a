namespace FFDataAdapter
{
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System;
			
	[Guid("0000010c-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IPersist
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void GetClassID(out Guid pClassID);
	}
}
