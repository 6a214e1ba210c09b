/*
 * Declares the hidden dual COM interface of a folder tree control. It gives managed code folder
 * comparison, special-folder names, the visible count, hit testing, refresh, the checkbox mode,
 * and setters for the selected and root folders. Its members forward to the native control.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DravaZa
{
	[ComImport]
	[Guid("9D196968-28E3-11D3-AAE5-00A04B04B698")]
	[TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	public interface _FolderTreeview
	{
		/// <summary>
		/// The interop layer reads a method name of this shape as reserved vtable slots, so that
		/// the members after it line up with the native layout. It is not meant to be called, and
		/// renaming or removing it shifts every later slot.
		/// </summary>
		[SpecialName]
		void _VtblGap7_482();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(-552)]
		void AboutBox();
		[DispId(1610809385)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool AreSameFolders([In][Out][MarshalAs(UnmanagedType.Interface)] ref Folder Folder1, [In][Out][MarshalAs(UnmanagedType.Interface)] ref Folder Folder2);
		[DispId(1610809386)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSpecialFolderName([In][Out] ref ftvSpecialFolderConstants FolderID);
		[DispId(1610809387)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		short GetVisibleCount();
		/// <summary>
		/// If the caller omits x or y, -1 is passed in. FolderElement is optional and passed by
		/// ref, so a value the native side writes into it reaches the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809388)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Folder HitTest([In][Out][Optional][DefaultParameterValue(-1)] ref int x, [In][Out][Optional][DefaultParameterValue(-1)] ref int y, [In][Out][Optional] ref int FolderElement);
		[DispId(1610809389)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Refresh();
		[DispId(1745027089)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		ftvCheckBoxesConstants get_CheckBoxes();
		[DispId(1745027089)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		void set_CheckBoxes([In][Out] ref ftvCheckBoxesConstants p0);
		/// <summary>
		/// The argument is marshalled as a COM VARIANT, so the managed object is converted to one
		/// before the call. These let_ members are put-only accessors.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1745027075)]
		[SpecialName]
		void let_SelectedFolder([In][MarshalAs(UnmanagedType.Struct)] object p0);
		[DispId(1745027074)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		void let_RootFolder([In][MarshalAs(UnmanagedType.Struct)] object p0);
	}
}
