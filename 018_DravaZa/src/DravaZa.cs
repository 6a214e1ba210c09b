/*
 * Declares the COM interop types that let .NET code drive a folder tree ActiveX control and the
 * folder items it shows. FolderClass and FolderTreeviewClass are ComImport coclasses. Their extern
 * members have no managed body: the runtime forwards each call to the underlying COM object,
 * matched by the DispId on the member, which is why a property's get and set share one DispId.
 * FolderTreeview___v0 is a dispatch interface that exposes the control's full property set. Folder
 * objects come out of the control through HitTest and FirstVisibleFolder, and go back in through
 * AreSameFolders, SelectedFolder and RootFolder.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using VBRUN;

namespace DravaZa
{
	/// <summary>
	/// A single folder item of the tree, created and owned by the COM server. It has no managed
	/// state, so every member is a round trip to the control.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("19B7F2E0-1610-11D3-BF30-1AF820524153")]
	[ComImport]
	public class FolderClass : _Folder, Folder
	{
		/// <summary>
		/// Property accessors appear here as SpecialName methods rather than C# properties, so
		/// callers invoke get_Checked and set_Checked directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027087)]
		public virtual extern bool get_Checked();
		/// <summary>
		/// The value goes by reference in both directions, so a caller must pass a variable rather
		/// than a literal. The COM side may write back through it, and the same applies to every
		/// other ref parameter in this file.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027087)]
		public virtual extern void set_Checked([In][Out]ref bool p0);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027086)]
		public virtual extern bool get_Expanded();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027086)]
		public virtual extern void set_Expanded([In][Out]ref bool p0);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027085)]
		public virtual extern bool get_Selected();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027085)]
		public virtual extern void set_Selected([In][Out]ref bool p0);
		/// <summary>
		/// DispId 0 makes Name the default member, so late-bound callers that use a Folder without
		/// naming a member get this value. The string is marshaled as a BSTR.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_Name();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(0)]
		public virtual extern void set_Name([In][Out][MarshalAs(UnmanagedType.BStr)]ref string p0);
		/// <summary>
		/// If the Style argument is omitted, it defaults to ftvNormalIcon. The result is an OLE
		/// picture interface, not a managed image.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027073)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern stdole.StdPicture get_SmallIcon([In][Out][Optional][DefaultParameterValue(ftvIconStyleConstants.ftvNormalIcon)]ref ftvIconStyleConstants Style);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809372)]
		public virtual extern void EnsureVisible();
		/// <summary>
		/// TypeLibFunc flag 0x40 is FHidden: the member still works but is hidden from type
		/// browsers. EnumContents and get_AttributesEx carry the same flag.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[TypeLibFunc((short)0x40)]
		[DispId(1610809373)]
		public virtual extern void CollapseAllButMe();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[TypeLibFunc((short)0x40)]
		[DispId(1610809374)]
		public virtual extern void EnumContents();
		/// <summary>
		/// If dwSpecifiedAttribs is omitted, -1 is passed.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[TypeLibFunc((short)0x40)]
		[DispId(1745027103)]
		public virtual extern int get_AttributesEx([In][Out][Optional][DefaultParameterValue(-1)]ref int dwSpecifiedAttribs);
	}
	/// <summary>
	/// The coclass for the tree control itself. FControl marks it as an ActiveX control.
	/// ComSourceInterfaces names __FolderTreeview as its event source, and implementing
	/// __FolderTreeview_Event is what lets managed handlers attach to those events.
	/// </summary>
	[ComSourceInterfaces("DravaZa.__FolderTreeview\0\0")]
	[TypeLibType(TypeLibTypeFlags.FControl)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("19B7F2D6-1610-11D3-BF30-1AF820524153")]
	[ComImport]
	public class FolderTreeviewClass : _FolderTreeview, FolderTreeview, __FolderTreeview_Event
	{
		/// <summary>
		/// A placeholder that fills interface slots so that the members after it keep their
		/// positions in the COM layout; it has no behavior of its own.
		/// </summary>
		[SpecialName]
		public virtual extern void _VtblGap7_482();
		/// <summary>
		/// DispId -552 is the standard OLE dispatch id for an about box.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[TypeLibFunc((short)0x40)]
		[DispId(-552)]
		public virtual extern void AboutBox();
		/// <summary>
		/// Both folders are passed by reference as COM interfaces. The comparison is done by the
		/// control, not by comparing managed references.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809385)]
		public virtual extern bool AreSameFolders([In][Out][MarshalAs(UnmanagedType.Interface)]ref Folder Folder1, [In][Out][MarshalAs(UnmanagedType.Interface)]ref Folder Folder2);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809386)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetSpecialFolderName([In][Out]ref ftvSpecialFolderConstants FolderID);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809387)]
		public virtual extern short GetVisibleCount();
		/// <summary>
		/// If x or y is omitted, -1 is passed for it. FolderElement is optional and is passed by
		/// reference, so the control can write a value back into it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809388)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Folder HitTest([In][Out][Optional][DefaultParameterValue(-1)]ref int x, [In][Out][Optional][DefaultParameterValue(-1)]ref int y, [In][Out][Optional]ref int FolderElement);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809389)]
		public virtual extern void Refresh();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027089)]
		public virtual extern ftvCheckBoxesConstants get_CheckBoxes();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027089)]
		public virtual extern void set_CheckBoxes([In][Out]ref ftvCheckBoxesConstants p0);
		/// <summary>
		/// This shares its DispId with the SelectedFolder property. It is the by-value put form,
		/// and the value is marshaled as a VARIANT, so a Folder or another value type can be
		/// passed. let_RootFolder follows the same pattern for RootFolder.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027075)]
		public virtual extern void let_SelectedFolder([In][MarshalAs(UnmanagedType.Struct)]object p0);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027074)]
		public virtual extern void let_RootFolder([In][MarshalAs(UnmanagedType.Struct)]object p0);
	}
	/// <summary>
	/// FDispatchable means calls through this interface can go through IDispatch using the DispIds.
	/// It repeats the methods of the class and adds the control's properties.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("19B7F2D5-1610-11D3-BF30-1AF820524153")]
	[ComImport]
	public interface FolderTreeview___v0
	{
		[SpecialName]
		void _VtblGap7_482();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(-552)]
		[TypeLibFunc((short)0x40)]
		void AboutBox();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809385)]
		bool AreSameFolders(
			[In][Out][MarshalAs(UnmanagedType.Interface)] ref Folder Folder1, 
			[In][Out][MarshalAs(UnmanagedType.Interface)] ref Folder Folder2);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809386)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSpecialFolderName([In][Out] ref ftvSpecialFolderConstants FolderID);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809387)]
		short GetVisibleCount();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809388)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Folder HitTest(
			[In][Out][Optional][DefaultParameterValue(-1)] ref int x, 
			[In][Out][Optional][DefaultParameterValue(-1)] ref int y, 
			[In][Out][Optional] ref int FolderElement);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809389)]
		void Refresh();
		/// <summary>
		/// DispIds -520, -504 and -514, used on Appearance, BorderStyle and Enabled, are the
		/// standard OLE stock-property ids, so containers treat these as stock properties.
		/// </summary>
		[DispId(-520)]
		ftvAppearanceConstants Appearance
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-520)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-520)]
			[param: In]
			set;
		}
		[DispId(1745027090)]
		bool AutoUpdate
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027090)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027090)]
			[param: In]
			set;
		}
		[DispId(-504)]
		ftvBorderStyleConstants BorderStyle
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-504)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-504)]
			[param: In]
			set;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027089)]
		ftvCheckBoxesConstants get_CheckBoxes();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027089)]
		void set_CheckBoxes([In][Out] ref ftvCheckBoxesConstants p0);
		/// <summary>
		/// This property is read-only. Flag 0x400 is FNonBrowsable, which keeps it out of property
		/// browsers; ShellVer and FirstVisibleFolder are marked the same way.
		/// </summary>
		[DispId(1745027088)]
		float ComCtlVer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc((short)0x400)]
			[DispId(1745027088)]
			get;
		}
		[DispId(-514)]
		bool Enabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-514)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-514)]
			[param: In]
			set;
		}
		/// <summary>
		/// Read-only. The control returns a Folder interface, which may be compared with others
		/// through AreSameFolders.
		/// </summary>
		[DispId(1745027087)]
		Folder FirstVisibleFolder
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc((short)0x400)]
			[DispId(1745027087)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		[DispId(1745027086)]
		bool HasButtons
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027086)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027086)]
			[param: In]
			set;
		}
		[DispId(1745027085)]
		bool HasLines
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027085)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027085)]
			[param: In]
			set;
		}
		[DispId(1745027084)]
		bool HasLinesAtRoot
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027084)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027084)]
			[param: In]
			set;
		}
		[DispId(1745027083)]
		bool HiddenFolders
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027083)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027083)]
			[param: In]
			set;
		}
		[DispId(1745027082)]
		bool HideSelection
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			[param: In]
			set;
		}
		/// <summary>
		/// The window handle is exposed as a 32-bit int and is hidden from browsers. On 64-bit
		/// processes the full handle does not fit in this type.
		/// </summary>
		[DispId(1745027081)]
		int hWnd
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[TypeLibFunc((short)0x40)]
			[DispId(1745027081)]
			get;
		}
		/// <summary>
		/// Declared as a byte, so only values from 0 to 255 can be set.
		/// </summary>
		[DispId(1745027080)]
		byte Indent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027080)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027080)]
			[param: In]
			set;
		}
		[DispId(1745027079)]
		bool IntegralHeight
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027079)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027079)]
			[param: In]
			set;
		}
		[DispId(1745027078)]
		stdole.StdPicture MouseIcon
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027078)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027078)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}
		[DispId(1745027077)]
		MousePointerConstants MousePointer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027077)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027077)]
			[param: In]
			set;
		}
		[DispId(1745027076)]
		bool OverlayIcons
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027076)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027076)]
			[param: In]
			set;
		}
		/// <summary>
		/// The property has no DispId of its own; its accessors carry it. Values travel as a
		/// VARIANT. The set accessor and let_SelectedFolder are two put forms under the same
		/// DispId.
		/// </summary>
		object SelectedFolder
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027075)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027075)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027075)]
		void let_SelectedFolder(
			[In][MarshalAs(UnmanagedType.Struct)] object p0);
		/// <summary>
		/// Same VARIANT-based shape as SelectedFolder, with let_RootFolder as its by-value put
		/// form.
		/// </summary>
		object RootFolder
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027074)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027074)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(1745027074)]
		void let_RootFolder(
			[In][MarshalAs(UnmanagedType.Struct)] object p0);
		[DispId(1745027073)]
		bool Tooltips
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027073)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027073)]
			[param: In]
			set;
		}
		[DispId(1745027072)]
		bool ValidateSelection
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027072)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027072)]
			[param: In]
			set;
		}
		/// <summary>
		/// Its DispId lies outside the descending run used by the properties above, so DispIds here
		/// cannot be inferred from declaration order.
		/// </summary>
		[DispId(1745027120)]
		int SelectionDelay
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027120)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027120)]
			[param: In]
			set;
		}
		[DispId(1745027119)]
		float ShellVer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027119)]
			[TypeLibFunc((short)0x400)]
			get;
		}
		[DispId(1745027118)]
		bool VirtualFolders
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027118)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027118)]
			[param: In]
			set;
		}
	}
}
