/*
 * Declares the managed COM view of a barcode control so .NET code can call it and receive its
 * events. `_DBarcode` carries calls into the control: copying or saving its picture, setting demo
 * text and showing the About box. `_DBarcodeEvents` carries notifications back out when a property
 * changes or the control is clicked. Each delegate below has the same parameters as one event
 * method, so a .NET handler can be bound to that event.
 */
namespace BARCODELib
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// InterfaceType 2 is InterfaceIsIDispatch, so each call is late-bound through
    /// IDispatch::Invoke by its DispId. The DispId numbers, not the order of the members, must
    /// match the control. TypeLibType 4112 combines the dispatchable and hidden flags.
    /// </summary>
    [InterfaceType(((short)(2)))]
    [Guid("0BFA85A2-F9B8-11CF-8939-444553540000")]
    [ComImport()]
    [TypeLibType(((short)(4112)))]
    public interface _DBarcode
    {
        
        [DispId(20)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool CopyToClipboard();
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool CreatePictureBySize(int Width, int Height);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool CopyToClipboardBySize(int Width, int Height);
        
        [DispId(23)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void SetDemoText();
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short SaveAsPNG([MarshalAs(UnmanagedType.BStr)] string path);
        
        [DispId(25)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short SaveAsPNGBySize([MarshalAs(UnmanagedType.BStr)] string path, int Width, int Height);
        
        /// <summary>
        /// MarshalAs Struct returns the value as a VARIANT, so the caller receives a plain object
        /// and must check its runtime type before using it.
        /// </summary>
        [DispId(26)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object BinaryWriteAsPNGBySize(int Width, int Height);
        
        [DispId(27)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object BinaryWriteAsPNG();
        
        [DispId(28)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short SaveAsBySize([MarshalAs(UnmanagedType.BStr)] string path, int Width, int Height);
        
        [DispId(29)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short SaveAs([MarshalAs(UnmanagedType.BStr)] string path);
        
        /// <summary>
        /// Format, ColorDepth, Transparent, Flags, Angle and DPI go to the control as raw ints, and
        /// nothing here checks their range.
        /// </summary>
        [DispId(30)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        short SaveAsBySizeExtended([MarshalAs(UnmanagedType.BStr)] string path, int Width, int Height, int Format, int ColorDepth, int Transparent, int Flags, int Angle, int DPI);
        
        /// <summary>
        /// DispId -552 is the standard DISPID_ABOUTBOX, which containers use to ask a control to
        /// show its About dialog.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AboutBox();
    }
    
    /// <summary>
    /// This is the event source: the control calls these members on a connected sink by DispIds 1
    /// to 6. TypeLibType 4096 marks it dispatchable only, without the hidden flag used above.
    /// </summary>
    [InterfaceType(((short)(2)))]
    [TypeLibType(((short)(4096)))]
    [Guid("0BFA85A3-F9B8-11CF-8939-444553540000")]
    [ComImport()]
    public interface _DBarcodeEvents
    {
        
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void TypeChange(int BarcodeType);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void TextChange([MarshalAs(UnmanagedType.BStr)] string Text);
        
        /// <summary>
        /// ComAliasName records that x and y are OLE pixel coordinates, but they still marshal as
        /// plain 32-bit ints.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ClickIn([ComAliasName("stdole.OLE_XPOS_PIXELS")] int x, [ComAliasName("stdole.OLE_YPOS_PIXELS")] int y);
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AutoTypeChange(int AutoType);
        
        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ShowTextChange(int ShowText);
        
        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void PrintFixChange(int PrintFix);
    }
    
    /// <summary>
    /// ComVisible false keeps these handler types out of COM export. They exist only for managed
    /// subscribers.
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void _DBarcodeEvents_TypeChangeEventHandler(int BarcodeType);
    
    [ComVisibleAttribute(false)]
    public delegate void _DBarcodeEvents_TextChangeEventHandler([MarshalAs(UnmanagedType.BStr)] string Text);
    
    [ComVisibleAttribute(false)]
    public delegate void _DBarcodeEvents_ClickInEventHandler([ComAliasName("stdole.OLE_XPOS_PIXELS")] int x, [ComAliasName("stdole.OLE_YPOS_PIXELS")] int y);
    
    [ComVisibleAttribute(false)]
    public delegate void _DBarcodeEvents_AutoTypeChangeEventHandler(int AutoType);
    
    [ComVisibleAttribute(false)]
    public delegate void _DBarcodeEvents_ShowTextChangeEventHandler(int ShowText);
    
    [ComVisibleAttribute(false)]
    public delegate void _DBarcodeEvents_PrintFixChangeEventHandler(int PrintFix);
}
