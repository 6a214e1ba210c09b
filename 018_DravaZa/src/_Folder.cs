/*
 * Declares the dual COM interface that managed code uses to drive a folder's checked, expanded and
 * selected state, its name and small icon, and a few hidden actions. It repeats a subset of the
 * Folder___v0 members with the same DispIds, so late-bound calls resolve to the same dispatch
 * entries. Vtable calls, however, follow this interface's own member order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using stdole;

namespace DravaZa
{
	/// <summary>
	/// FDual with FDispatchable lets callers reach the interface either by vtable or through
	/// IDispatch. Reordering the members here breaks only the vtable route.
	/// </summary>
	[Guid("7837D980-204B-4763-9361-361D77E02087")]
	[TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface _Folder
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1745027087)]
		[SpecialName]
		bool get_Checked();
		[DispId(1745027087)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		void set_Checked([In][Out] ref bool p0);
		[SpecialName]
		[DispId(1745027086)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool get_Expanded();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027086)]
		void set_Expanded([In][Out] ref bool p0);
		[DispId(1745027085)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool get_Selected();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027085)]
		void set_Selected([In][Out] ref bool p0);
		/// <summary>
		/// Name keeps DispId 0, the default member, and its setter passes the BStr by reference.
		/// </summary>
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_Name();
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0)]
		void set_Name([In][Out][MarshalAs(UnmanagedType.BStr)] ref string p0);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1745027073)]
		[SpecialName]
		[return: MarshalAs(UnmanagedType.Interface)]
		StdPicture get_SmallIcon([In][Out][Optional][DefaultParameterValue(ftvIconStyleConstants.ftvNormalIcon)] ref ftvIconStyleConstants Style);
		[DispId(1610809372)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnsureVisible();
		[DispId(1610809373)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CollapseAllButMe();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809374)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		void EnumContents();
		/// <summary>
		/// When the argument is omitted, -1 is passed as dwSpecifiedAttribs.
		/// </summary>
		[DispId(1745027103)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int get_AttributesEx([In][Out][Optional][DefaultParameterValue(-1)] ref int dwSpecifiedAttribs);
	}
}
