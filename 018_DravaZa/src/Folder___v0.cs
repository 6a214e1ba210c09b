/*
 * Declares a hidden COM interface through which managed code calls a native folder object. Every
 * member is an InternalCall forwarded through COM, so no managed logic runs here. The members
 * cover the folder's position and identity values, its shell interface pointers, its checked,
 * expanded and selected flags, its name and icons, and navigation to related folders. Each
 * get_/set_ pair shares one DispId, so late-bound callers see a single property. Member order
 * fixes the vtable layout the native object must match.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using stdole;

namespace DravaZa
{
	/// <summary>
	/// With no InterfaceType attribute the interop layer treats this interface as dual, so
	/// early-bound calls go through vtable slots in declaration order. Adding, removing or
	/// reordering members shifts every later slot, and calls then land on the wrong native method.
	/// </summary>
	[Guid("19B7F2DF-1610-11D3-BF30-1AF820524153")]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComImport]
	public interface Folder___v0
	{
		[DispId(1745027095)]
		int pidlFQ
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[DispId(1745027095)]
			get;
		}
		[DispId(1745027094)]
		int pidlRel
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[DispId(1745027094)]
			get;
		}
		[DispId(1745027092)]
		int hItemTV
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027092)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			get;
		}
		/// <summary>
		/// Marshalled as a bare IUnknown, so the caller gets an untyped COM object and must cast it
		/// to the interface it needs. A cast the object does not support throws
		/// InvalidCastException.
		/// </summary>
		[DispId(1745027091)]
		object isfParent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[DispId(1745027091)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}
		[DispId(1745027090)]
		object isfMe
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[DispId(1745027090)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}
		[DispId(1745027089)]
		bool IsValid
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027089)]
			get;
		}
		[DispId(1745027087)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool get_Checked();
		/// <summary>
		/// The setter takes the value by ref with In and Out, so the native side receives the
		/// caller's variable, and any value it writes back is copied into that variable after the
		/// call.
		/// </summary>
		[DispId(1745027087)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		void set_Checked([In][Out] ref bool p0);
		[SpecialName]
		[DispId(1745027086)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool get_Expanded();
		[DispId(1745027086)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void set_Expanded([In][Out] ref bool p0);
		[DispId(1745027085)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		bool get_Selected();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027085)]
		void set_Selected([In][Out] ref bool p0);
		/// <summary>
		/// DispId 0 is the COM default member, so a late-bound read of the object with no member
		/// name reaches Name. The string crosses as a BStr.
		/// </summary>
		[DispId(0)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_Name();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0)]
		[SpecialName]
		void set_Name([In][Out][MarshalAs(UnmanagedType.BStr)] ref string p0);
		[DispId(1745027084)]
		Folder Child
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027084)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// The count comes back as a 16-bit short, so it can never exceed 32767 on the managed
		/// side.
		/// </summary>
		[DispId(1745027083)]
		short Children
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027083)]
			get;
		}
		[DispId(1745027082)]
		string DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		[DispId(1745027081)]
		Folder FirstSibling
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027081)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		[DispId(1745027080)]
		string FullPath
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027080)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		[DispId(1745027079)]
		Folder LastSibling
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027079)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		[DispId(1745027078)]
		Folder NextSibling
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027078)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		[DispId(1745027077)]
		Folder Parent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027077)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		[DispId(1745027076)]
		Folder PrevSibling
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027076)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		[DispId(1745027075)]
		short Siblings
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027075)]
			get;
		}
		/// <summary>
		/// Style is optional and defaults to ftvNormalIcon, so C# callers may leave it out. The
		/// result is an OLE StdPicture from stdole.
		/// </summary>
		[DispId(1745027074)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[return: MarshalAs(UnmanagedType.Interface)]
		StdPicture get_LargeIcon([In][Out][Optional][DefaultParameterValue(ftvIconStyleConstants.ftvNormalIcon)] ref ftvIconStyleConstants Style);
		[DispId(1745027073)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[SpecialName]
		StdPicture get_SmallIcon([In][Out][Optional][DefaultParameterValue(ftvIconStyleConstants.ftvNormalIcon)] ref ftvIconStyleConstants Style);
		/// <summary>
		/// This DispId lies outside the property range used above, which marks it as a plain method
		/// call rather than a property access.
		/// </summary>
		[DispId(1610809372)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnsureVisible();
		[DispId(1745027072)]
		int Attributes
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027072)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			get;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809373)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		void CollapseAllButMe();
		[DispId(1610809374)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnumContents();
		/// <summary>
		/// When the caller omits dwSpecifiedAttribs, -1 is passed in. Because the argument is ref,
		/// any value the native side writes to it reaches the caller.
		/// </summary>
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(1745027103)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		int get_AttributesEx([In][Out][Optional][DefaultParameterValue(-1)] ref int dwSpecifiedAttribs);
	}
}
