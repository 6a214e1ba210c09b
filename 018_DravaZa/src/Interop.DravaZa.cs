/*
 * Declares the managed side of a COM event source for a folder tree view. It has one delegate per
 * event and a dispatch-only interface, __FolderTreeview, whose methods carry the same signatures
 * plus the DISPIDs the COM object fires. It also has enums, two of which appear in event
 * arguments. A sink implementing __FolderTreeview is called by DISPID through IDispatch, so the
 * DispId values must match the type library, while method order does not matter. Every event
 * argument is passed by reference with In and Out, so a value a handler assigns is marshalled back
 * to the caller.
 */
namespace DravaZa
{
    using System.Runtime.InteropServices;
	
	#pragma warning disable CS1591
	
    /// <summary>
    /// ComVisible(false) keeps each handler delegate out of any type library exported from this
    /// assembly.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_ClickEventHandler();
    
    /// <summary>
    /// Same signature as __FolderTreeview.Collapse. Folder crosses as a COM interface pointer per
    /// UnmanagedType.Interface. Because Folder, PreCollapse and Cancel are all ref, any value a
    /// handler writes to them is handed back after the call.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_CollapseEventHandler([In, Out, MarshalAs(UnmanagedType.Interface)] ref Folder Folder, [In, Out] ref bool PreCollapse, [In, Out] ref bool Cancel);
    
    /// <summary>
    /// Parameterless, like the Click, HScroll and VScroll handlers; it pairs with DISPID -601 on
    /// the interface.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_DblClickEventHandler();
    
    /// <summary>
    /// Both pidl arguments cross as plain 32-bit ints. DontFreePidls and Continue are ref flags
    /// whose new values the caller reads once the handler returns.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_EnumContentsProcEventHandler([In, Out] ref int pidlAbsolute, [In, Out] ref int pidlRelative, [In, Out] ref bool DontFreePidls, [In, Out] ref bool Continue);
    
    /// <summary>
    /// Mirrors the Collapse handler: a Folder interface pointer, then a Pre flag and a Cancel flag,
    /// all passed by reference.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_ExpandEventHandler([In, Out, MarshalAs(UnmanagedType.Interface)] ref Folder Folder, [In, Out] ref bool PreExpand, [In, Out] ref bool Cancel);
    
    /// <summary>
    /// Location is an ftvHitTestConstants value. To ask whether a click landed on the folder
    /// itself, mask it with ftvOnFolder (70) rather than comparing for equality.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_FolderClickEventHandler([In, Out, MarshalAs(UnmanagedType.Interface)] ref Folder Folder, [In, Out] ref ftvHitTestConstants Location);
    
    /// <summary>
    /// FolderName is marshalled as a BSTR in both directions. EventID takes an
    /// ftvFolderUpdateConstants value.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_FolderUpdateEventHandler([In, Out, MarshalAs(UnmanagedType.BStr)] ref string FolderName, [In, Out] ref ftvFolderUpdateConstants EventID);
    
    [ComVisible(false)]
    public delegate void __FolderTreeview_HScrollEventHandler();
    
    /// <summary>
    /// KeyCode and Shift are 16-bit shorts, the same as in KeyUp; KeyPress instead carries a single
    /// KeyAscii short.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_KeyDownEventHandler([In, Out] ref short KeyCode, [In, Out] ref short Shift);
    
    [ComVisible(false)]
    public delegate void __FolderTreeview_KeyPressEventHandler([In, Out] ref short KeyAscii);
    
    [ComVisible(false)]
    public delegate void __FolderTreeview_KeyUpEventHandler([In, Out] ref short KeyCode, [In, Out] ref short Shift);
    
    /// <summary>
    /// Button and Shift are shorts and the position is a pair of single-precision floats. MouseMove
    /// and MouseUp use the identical signature.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_MouseDownEventHandler([In, Out] ref short Button, [In, Out] ref short Shift, [In, Out] ref float x, [In, Out] ref float y);
    
    [ComVisible(false)]
    public delegate void __FolderTreeview_MouseMoveEventHandler([In, Out] ref short Button, [In, Out] ref short Shift, [In, Out] ref float x, [In, Out] ref float y);
    
    [ComVisible(false)]
    public delegate void __FolderTreeview_MouseUpEventHandler([In, Out] ref short Button, [In, Out] ref short Shift, [In, Out] ref float x, [In, Out] ref float y);
    
    /// <summary>
    /// Follows the Folder, Pre flag and Cancel pattern of Collapse and Expand, with PreChange as
    /// the flag.
    /// </summary>
    [ComVisible(false)]
    public delegate void __FolderTreeview_SelectionChangeEventHandler([In, Out, MarshalAs(UnmanagedType.Interface)] ref Folder Folder, [In, Out] ref bool PreChange, [In, Out] ref bool Cancel);
    
    [ComVisible(false)]
    public delegate void __FolderTreeview_VScrollEventHandler();
    
    /// <summary>
    /// 4240 is 4096 + 128 + 16, the TypeLibTypeFlags bits FDispatchable, FNonExtensible and
    /// FHidden. Together with InterfaceType 2 (ComInterfaceType.InterfaceIsIDispatch), this makes
    /// the interface a dispinterface, reached only through IDispatch::Invoke by DISPID.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4240)))]
    [System.Runtime.InteropServices.GuidAttribute("9D196969-28E3-11D3-AAE5-00A04B04B698")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    [ComImport()]
    public interface __FolderTreeview
    {
        
        /// <summary>
        /// Custom events use DISPIDs 1 through 8. The caller finds the handler by this number
        /// alone, so renumbering any of them routes events to the wrong method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Collapse([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref Folder Folder, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool PreCollapse, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool Cancel);
        
        /// <summary>
        /// DISPIDs -600 through -607 are the standard stock-event identifiers, assigned here to
        /// Click, DblClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseMove and MouseUp in that
        /// order.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-601)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DblClick();
        
        /// <summary>
        /// TypeLibFuncFlags value 64 is FHidden, so this event is hidden from type-library browsers
        /// while still dispatched at DISPID 8.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.TypeLibFuncAttribute(((short)(64)))]
        void EnumContentsProc([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int pidlAbsolute, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref int pidlRelative, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool DontFreePidls, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool Continue);
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Expand([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref Folder Folder, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool PreExpand, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool Cancel);
        
        /// <summary>
        /// DISPID 1 routes FolderClick; its Location argument uses the hit-test enum below.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void FolderClick([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref Folder Folder, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref DravaZa.ftvHitTestConstants Location);
        
        /// <summary>
        /// DISPID 7 routes FolderUpdate; EventID marshals as the integer value of the enum.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void FolderUpdate([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FolderName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref DravaZa.ftvFolderUpdateConstants EventID);
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void HScroll();
        
        [System.Runtime.InteropServices.DispIdAttribute(-602)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void KeyDown([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short KeyCode, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Shift);
        
        [System.Runtime.InteropServices.DispIdAttribute(-603)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void KeyPress([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short KeyAscii);
        
        [System.Runtime.InteropServices.DispIdAttribute(-604)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void KeyUp([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short KeyCode, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Shift);
        
        [System.Runtime.InteropServices.DispIdAttribute(-605)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void MouseDown([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Button, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Shift, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref float x, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref float y);
        
        [System.Runtime.InteropServices.DispIdAttribute(-606)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void MouseMove([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Button, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Shift, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref float x, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref float y);
        
        [System.Runtime.InteropServices.DispIdAttribute(-607)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void MouseUp([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Button, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref short Shift, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref float x, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref float y);
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SelectionChange([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref Folder Folder, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool PreChange, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool Cancel);
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void VScroll();

        /// <summary>
        /// Declared last although its DISPID is -600; for a dispinterface only the DispId decides
        /// which method an Invoke reaches.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-600)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Click();
    }
    
    /// <summary>
    /// Each enum carries a Guid that ties it to its type-library entry. These two values are plain
    /// alternatives, 0 and 1.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2D7-1610-11D3-BF30-1AF820524153")]
    public enum ftvAppearanceConstants
    {
        
        ftvFlat = 0,
        
        ftv3D = 1,
    }
    
    /// <summary>
    /// Two alternatives only; any other integer cast to this type compiles but matches no member.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2D8-1610-11D3-BF30-1AF820524153")]
    public enum ftvBorderStyleConstants
    {
        
        ftvNone = 0,
        
        ftvFixedSingle = 1,
    }
    
    /// <summary>
    /// Values run sequentially from 0 to 3 and each is its own mode. Reading them as bits would
    /// wrongly take ftvNoCheckboxesPreserveState (3) as ftvClickSelect (1) plus ftvClickNoSelect
    /// (2).
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2D9-1610-11D3-BF30-1AF820524153")]
    public enum ftvCheckBoxesConstants
    {
        
        ftvNoCheckboxes = 0,
        
        ftvClickSelect = 1,
        
        ftvClickNoSelect = 2,
        
        ftvNoCheckboxesPreserveState = 3,
    }
    
    /// <summary>
    /// Each value is a distinct power of two from 8 to 131072, skipping 2048 and 8192, so a value
    /// can be tested bit by bit. Without a Flags attribute, ToString on an OR of two members prints
    /// the number rather than names.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2DD-1610-11D3-BF30-1AF820524153")]
    public enum ftvFolderUpdateConstants
    {
        
        ftvFolderCreated = 8,
        
        ftvFolderRemoved = 16,
        
        ftvMediaInserted = 32,
        
        ftvMediaRemoved = 64,
        
        ftvDriveRemoved = 128,
        
        ftvDriveAdded = 256,
        
        ftvNetworkShareAdded = 512,
        
        ftvNetworkShareRemoved = 1024,
        
        ftvFolderContentsUpdated = 4096,
        
        ftvNetworkServerDisconnected = 16384,
        
        ftvImageUpdated = 32768,
        
        ftvDriveIconAdded = 65536,
        
        ftvFolderRenamed = 131072,
    }
    
    /// <summary>
    /// Members are distinct bits from 2 to 64, plus one combined mask at the end.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2DB-1610-11D3-BF30-1AF820524153")]
    public enum ftvHitTestConstants
    {
        
        ftvOnFolderIcon = 2,
        
        ftvOnFolderLabel = 4,
        
        ftvOnFolderIndent = 8,
        
        ftvOnFolderButton = 16,
        
        ftvOnFolderRight = 32,
        
        ftvOnFolderCheckBox = 64,
        
        /// <summary>
        /// 70 is 2 + 4 + 64, the icon, label and check-box bits. For example, Location 4 gives 4
        /// &amp; 70 = 4, which counts as on the folder, while the button value 16 gives 16 &amp; 70
        /// = 0.
        /// </summary>
        ftvOnFolder = 70,
    }
    
    /// <summary>
    /// ftvNormalIcon and ftvOpenIcon are 0 and 1, while the other members are the bits 2, 4 and 8.
    /// A combined number such as 5 therefore decodes uniquely as 1 + 4.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2DA-1610-11D3-BF30-1AF820524153")]
    public enum ftvIconStyleConstants
    {
        
        ftvNormalIcon = 0,
        
        ftvOpenIcon = 1,
        
        ftvSelected = 2,
        
        ftvShareOverlay = 4,
        
        ftvShortcutOverlay = 8,
    }
    
    /// <summary>
    /// The numbering has gaps at 12 through 15 and at 28, so these values cannot serve as a
    /// contiguous array index. Casting a missing number such as 12 yields an unnamed enum value
    /// without error.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("19B7F2DC-1610-11D3-BF30-1AF820524153")]
    public enum ftvSpecialFolderConstants
    {
        
        ftvDesktop = 0,
        
        ftvInternet = 1,
        
        ftvPrograms = 2,
        
        ftvControlPanel = 3,
        
        ftvPrinters = 4,
        
        ftvDocuments = 5,
        
        ftvFavorites = 6,
        
        ftvStartup = 7,
        
        ftvRecent = 8,
        
        ftvSendTo = 9,
        
        ftvRecycled = 10,
        
        ftvStartMenu = 11,
        
        ftvDesktopDir = 16,
        
        ftvMyComputer = 17,
        
        ftvNetwork = 18,
        
        ftvNetHood = 19,
        
        ftvFonts = 20,
        
        ftvShellNew = 21,
        
        ftvCommonStartMenu = 22,
        
        ftvCommonPrograms = 23,
        
        ftvCommonStartup = 24,
        
        ftvCommonDesktopDir = 25,
        
        ftvAppData = 26,
        
        ftvPrintHood = 27,
        
        ftvAltStartup = 29,
        
        ftvCommonAltStartup = 30,
        
        ftvCommonFavorites = 31,
        
        ftvInternetCache = 32,
        
        ftvCookies = 33,
        
        ftvHistory = 34,
    }
}
