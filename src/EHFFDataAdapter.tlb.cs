/*
 * Declares COM persistence interfaces for managed use. Each is bound by its Guid to an existing
 * COM interface identifier and is IUnknown-based, so the runtime can cast COM objects to it and
 * call methods by vtable slot.
 */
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
		/// <summary>
		/// InternalCall with Runtime code type means COM interop supplies the body. Member order
		/// sets the vtable slots, so it must not change.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void GetClassID(out Guid pClassID);
	}

	[Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IPropertyBag
	{
		/// <summary>
		/// Read and Write report status as an int return value rather than by throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		int Read(string pszPropName, out object pVar, IErrorLog pErrorLog);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		int Write(string pszPropName, ref object pVar);
	}

	[Guid("37D84F60-42CB-11CE-8135-00AA004BB851")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IPersistPropertyBag
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void GetClassID(out Guid pClassID);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void InitNew();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Load(object pPropBag, object pErrorLog);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		int Save(ref object pPropBag, bool fClearDirty, bool fSaveAllProperties);
	}

	/// <summary>
	/// Has no members, so it is only passed along as a reference.
	/// </summary>
	[Guid("3127CA40-446E-11CE-8135-00AA004BB851")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IErrorLog
	{
	}
}
