/*
 * Hosts a COM folder tree control as a Windows Forms control and exposes its properties, methods
 * and events as ordinary .NET members. AxHost creates the control from the class id passed to the
 * base constructor. AttachInterfaces then stores the control's typed interface in ocx, which every
 * property and method except Enabled checks before forwarding and throws
 * InvalidActiveXStateException when it is null. Events flow the other way: CreateSink connects an
 * AxFolderTreeviewEventMulticaster to the control's __FolderTreeview connection point, and the
 * internal RaiseOn methods pass each event to the delegates gathered by the matching add and
 * remove accessors. DetachSink ends that connection through the saved cookie.
 */
namespace AxDravaZa {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using DravaZa;
    using VBRUN;

    
    /// <summary>
    /// The attribute and the base constructor carry the same class id. DefaultEvent makes
    /// FolderClick the event the designer wires up when the control is double-clicked on a form,
    /// and DesignTimeVisible keeps the control in the designer's component lists.
    /// </summary>
    [AxHost.ClsidAttribute("{19b7f2d6-1610-11d3-bf30-1af820524153}")]
    [DefaultEventAttribute("FolderClick")]
    [DesignTimeVisibleAttribute(true)]
    public class AxFolderTreeview : AxHost {
        
        /// <summary>
        /// Typed interface to the hosted control, assigned only in AttachInterfaces. It is null
        /// before that and stays null if the assignment fails. Each guarded member tests it first,
        /// so touching a property too early gives InvalidActiveXStateException that names the
        /// member, not a NullReferenceException from deep inside a call.
        /// </summary>
        private FolderTreeview___v0 ocx;
        
        /// <summary>
        /// The sink object registered with the control's connection point in CreateSink. It is
        /// built with a reference back to this wrapper and is held for the wrapper's lifetime.
        /// </summary>
        private AxFolderTreeviewEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Handle for the connection made in CreateSink, which DetachSink needs in order to
        /// disconnect. It stays null if CreateSink failed before the cookie was built.
        /// </summary>
        private ConnectionPointCookie cookie;
        
        /// <summary>
        /// One delegate field per event, holding the combined list of subscribers. A null field
        /// means nobody is subscribed, and the RaiseOn methods test for that before invoking.
        /// Fields typed EventHandler carry no event-specific data, while the others use the
        /// control's own event argument classes.
        /// </summary>
        private EventHandler onvscroll;
        
        private __FolderTreeview_SelectionChangeEventHandler onselectionchange;
        
        private __FolderTreeview_MouseUpEventHandler onmouseupevent;
        
        private __FolderTreeview_MouseMoveEventHandler onmousemoveevent;
        
        private __FolderTreeview_MouseDownEventHandler onmousedownevent;
        
        private __FolderTreeview_KeyUpEventHandler onkeyupevent;
        
        private __FolderTreeview_KeyPressEventHandler onkeypressevent;
        
        private __FolderTreeview_KeyDownEventHandler onkeydownevent;
        
        private EventHandler onhscroll;
        
        private __FolderTreeview_FolderUpdateEventHandler onfolderupdate;
        
        private __FolderTreeview_FolderClickEventHandler onfolderclick;
        
        private __FolderTreeview_ExpandEventHandler onexpand;
        
        private __FolderTreeview_EnumContentsProcEventHandler onenumcontentsproc;
        
        private EventHandler ondblclick;
        
        private __FolderTreeview_CollapseEventHandler oncollapse;
        
        private EventHandler onclickevent;
        
        /// <summary>
        /// Registers AboutBox as the about-box delegate so that AxHost's about-box request reaches
        /// the hosted control. Because AboutBox checks ocx, a request made before the control is
        /// attached throws instead of showing anything.
        /// </summary>
        public AxFolderTreeview() : 
                base("19b7f2d6-1610-11d3-bf30-1af820524153") {
            this.SetAboutBoxDelegate(new AboutBoxDelegate(this.AboutBox));
        }
        
        /// <summary>
        /// Hidden tells the designer to write no code for this property; every property below
        /// carries the same attribute.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(-520)]
        public virtual ftvAppearanceConstants Appearance {
            get {
                if ((this.ocx == null)) {
                    // Every guarded getter and setter below follows this pattern. The exception
                    // names the member and whether a get (PropertyGet) or a set (PropertySet)
                    // failed, so the stack trace shows which access came too early.
                    throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Appearance;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Appearance = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027090)]
        public virtual bool AutoUpdate {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("AutoUpdate", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.AutoUpdate;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("AutoUpdate", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.AutoUpdate = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(-504)]
        public virtual ftvBorderStyleConstants BorderStyle {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.BorderStyle;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.BorderStyle = value;
            }
        }
        
        /// <summary>
        /// Browsable(false) keeps this read-only value out of the property grid; it has no setter,
        /// so assigning it does not compile.
        /// </summary>
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027088)]
        public virtual float ComCtlVer {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("ComCtlVer", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ComCtlVer;
            }
        }
        
        /// <summary>
        /// Browsable(true) keeps the inherited Enabled visible in the property grid while this
        /// override routes it to the control.
        /// </summary>
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(-514)]
        public override bool Enabled {
            // Unlike the other properties, this getter never throws. Before the control is
            // attached, or while PropsValid() returns false, it falls back to base.Enabled; only
            // when both conditions hold does it read the control's own value.
            get {
                if (((this.ocx != null) 
                            && this.PropsValid())) {
                    return this.ocx.Enabled;
                }
                return base.Enabled;
            }
            set {
                // The base value is written first, so Windows Forms keeps its state even when no
                // control exists yet. The value is forwarded only when ocx is set, which lets a
                // form set Enabled in its constructor without an exception.
                base.Enabled = value;
                if ((this.ocx != null)) {
                    this.ocx.Enabled = value;
                }
            }
        }
        
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027087)]
        public virtual Folder FirstVisibleFolder {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("FirstVisibleFolder", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.FirstVisibleFolder;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027086)]
        public virtual bool HasButtons {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HasButtons", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HasButtons;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HasButtons", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HasButtons = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027085)]
        public virtual bool HasLines {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HasLines", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HasLines;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HasLines", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HasLines = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027084)]
        public virtual bool HasLinesAtRoot {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HasLinesAtRoot", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HasLinesAtRoot;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HasLinesAtRoot", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HasLinesAtRoot = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027083)]
        public virtual bool HiddenFolders {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HiddenFolders", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HiddenFolders;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HiddenFolders", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HiddenFolders = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027082)]
        public virtual bool HideSelection {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HideSelection", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HideSelection;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("HideSelection", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HideSelection = value;
            }
        }
        
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027081)]
        [ComAliasNameAttribute("System.Int32")]
        public virtual int hWnd {
            // The handle comes back as a plain int, not an IntPtr, as the ComAliasName shows; it
            // is read-only and never shown in the property grid.
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("hWnd", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.hWnd;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027080)]
        public virtual byte Indent {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("Indent", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Indent;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("Indent", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Indent = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027079)]
        public virtual bool IntegralHeight {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("IntegralHeight", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IntegralHeight;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("IntegralHeight", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.IntegralHeight = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027078)]
        
        [ComAliasNameAttribute("stdole.StdPicture")]
        public virtual System.Drawing.Image MouseIcon {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("MouseIcon", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The control stores an OLE picture; the AxHost static helper turns it into a
                // System.Drawing.Image for .NET callers.
                return ((System.Drawing.Image)(System.Windows.Forms.AxHost.GetPictureFromIPicture(this.ocx.MouseIcon)));
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("MouseIcon", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // Converts the .NET image back to an OLE picture and casts it to stdole.StdPicture
                // before handing it to the control.
                this.ocx.MouseIcon = ((stdole.StdPicture)(System.Windows.Forms.AxHost.GetIPictureFromPicture(value)));
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027077)]
        public virtual MousePointerConstants MousePointer {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("MousePointer", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.MousePointer;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("MousePointer", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.MousePointer = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027076)]
        public virtual bool OverlayIcons {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("OverlayIcons", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.OverlayIcons;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("OverlayIcons", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.OverlayIcons = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027075)]
        public virtual object SelectedFolder {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("SelectedFolder", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.SelectedFolder;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("SelectedFolder", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.SelectedFolder = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027074)]
        public virtual object RootFolder {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("RootFolder", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RootFolder;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("RootFolder", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RootFolder = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027073)]
        public virtual bool Tooltips {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("Tooltips", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Tooltips;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("Tooltips", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Tooltips = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027072)]
        public virtual bool ValidateSelection {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("ValidateSelection", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ValidateSelection;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("ValidateSelection", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ValidateSelection = value;
            }
        }
        
        /// <summary>
        /// The int is forwarded unchecked; any range the control enforces is applied on its side of
        /// the call.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027120)]
        public virtual int SelectionDelay {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("SelectionDelay", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.SelectionDelay;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("SelectionDelay", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.SelectionDelay = value;
            }
        }
        
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027119)]
        public virtual float ShellVer {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("ShellVer", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShellVer;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(1745027118)]
        public virtual bool VirtualFolders {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("VirtualFolders", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.VirtualFolders;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("VirtualFolders", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.VirtualFolders = value;
            }
        }
        
        /// <summary>
        /// Every event accessor below follows this pattern. Synchronized locks this instance during
        /// add and remove, so two threads subscribing at once cannot lose a delegate in the read,
        /// combine and write sequence. Delegate.Combine with a null field returns the new delegate,
        /// which starts the list. Removing a delegate that is not in the list leaves the field
        /// unchanged, and removing the last one sets it back to null.
        /// </summary>
        public event EventHandler VScroll {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onvscroll = ((EventHandler)(System.Delegate.Combine(this.onvscroll, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onvscroll = ((EventHandler)(System.Delegate.Remove(this.onvscroll, value)));
            }
        }
        
        public event __FolderTreeview_SelectionChangeEventHandler SelectionChange {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onselectionchange = ((__FolderTreeview_SelectionChangeEventHandler)(System.Delegate.Combine(this.onselectionchange, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onselectionchange = ((__FolderTreeview_SelectionChangeEventHandler)(System.Delegate.Remove(this.onselectionchange, value)));
            }
        }
        
        /// <summary>
        /// The Event suffix keeps the name apart from the MouseUp event that Control already
        /// defines; MouseMoveEvent, MouseDownEvent, KeyUpEvent, KeyPressEvent, KeyDownEvent and
        /// ClickEvent are named the same way.
        /// </summary>
        public event __FolderTreeview_MouseUpEventHandler MouseUpEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onmouseupevent = ((__FolderTreeview_MouseUpEventHandler)(System.Delegate.Combine(this.onmouseupevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onmouseupevent = ((__FolderTreeview_MouseUpEventHandler)(System.Delegate.Remove(this.onmouseupevent, value)));
            }
        }
        
        public event __FolderTreeview_MouseMoveEventHandler MouseMoveEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onmousemoveevent = ((__FolderTreeview_MouseMoveEventHandler)(System.Delegate.Combine(this.onmousemoveevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onmousemoveevent = ((__FolderTreeview_MouseMoveEventHandler)(System.Delegate.Remove(this.onmousemoveevent, value)));
            }
        }
        
        public event __FolderTreeview_MouseDownEventHandler MouseDownEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onmousedownevent = ((__FolderTreeview_MouseDownEventHandler)(System.Delegate.Combine(this.onmousedownevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onmousedownevent = ((__FolderTreeview_MouseDownEventHandler)(System.Delegate.Remove(this.onmousedownevent, value)));
            }
        }
        
        public event __FolderTreeview_KeyUpEventHandler KeyUpEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onkeyupevent = ((__FolderTreeview_KeyUpEventHandler)(System.Delegate.Combine(this.onkeyupevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onkeyupevent = ((__FolderTreeview_KeyUpEventHandler)(System.Delegate.Remove(this.onkeyupevent, value)));
            }
        }
        
        public event __FolderTreeview_KeyPressEventHandler KeyPressEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onkeypressevent = ((__FolderTreeview_KeyPressEventHandler)(System.Delegate.Combine(this.onkeypressevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onkeypressevent = ((__FolderTreeview_KeyPressEventHandler)(System.Delegate.Remove(this.onkeypressevent, value)));
            }
        }
        
        public event __FolderTreeview_KeyDownEventHandler KeyDownEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onkeydownevent = ((__FolderTreeview_KeyDownEventHandler)(System.Delegate.Combine(this.onkeydownevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onkeydownevent = ((__FolderTreeview_KeyDownEventHandler)(System.Delegate.Remove(this.onkeydownevent, value)));
            }
        }
        
        public event EventHandler HScroll {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onhscroll = ((EventHandler)(System.Delegate.Combine(this.onhscroll, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onhscroll = ((EventHandler)(System.Delegate.Remove(this.onhscroll, value)));
            }
        }
        
        public event __FolderTreeview_FolderUpdateEventHandler FolderUpdate {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onfolderupdate = ((__FolderTreeview_FolderUpdateEventHandler)(System.Delegate.Combine(this.onfolderupdate, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onfolderupdate = ((__FolderTreeview_FolderUpdateEventHandler)(System.Delegate.Remove(this.onfolderupdate, value)));
            }
        }
        
        /// <summary>
        /// FolderClick is also the default event named on the class, so a designer double-click
        /// subscribes a handler here.
        /// </summary>
        public event __FolderTreeview_FolderClickEventHandler FolderClick {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onfolderclick = ((__FolderTreeview_FolderClickEventHandler)(System.Delegate.Combine(this.onfolderclick, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onfolderclick = ((__FolderTreeview_FolderClickEventHandler)(System.Delegate.Remove(this.onfolderclick, value)));
            }
        }
        
        public event __FolderTreeview_ExpandEventHandler Expand {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onexpand = ((__FolderTreeview_ExpandEventHandler)(System.Delegate.Combine(this.onexpand, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onexpand = ((__FolderTreeview_ExpandEventHandler)(System.Delegate.Remove(this.onexpand, value)));
            }
        }
        
        /// <summary>
        /// Like the other events, it only reaches subscribers if CreateSink connected the sink;
        /// otherwise the delegate list fills up but is never invoked.
        /// </summary>
        public event __FolderTreeview_EnumContentsProcEventHandler EnumContentsProc {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onenumcontentsproc = ((__FolderTreeview_EnumContentsProcEventHandler)(System.Delegate.Combine(this.onenumcontentsproc, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onenumcontentsproc = ((__FolderTreeview_EnumContentsProcEventHandler)(System.Delegate.Remove(this.onenumcontentsproc, value)));
            }
        }
        
        public event EventHandler DblClick {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.ondblclick = ((EventHandler)(System.Delegate.Combine(this.ondblclick, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.ondblclick = ((EventHandler)(System.Delegate.Remove(this.ondblclick, value)));
            }
        }
        
        public event __FolderTreeview_CollapseEventHandler Collapse {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.oncollapse = ((__FolderTreeview_CollapseEventHandler)(System.Delegate.Combine(this.oncollapse, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.oncollapse = ((__FolderTreeview_CollapseEventHandler)(System.Delegate.Remove(this.oncollapse, value)));
            }
        }
        
        public event EventHandler ClickEvent {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.onclickevent = ((EventHandler)(System.Delegate.Combine(this.onclickevent, value)));
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.onclickevent = ((EventHandler)(System.Delegate.Remove(this.onclickevent, value)));
            }
        }
        
        /// <summary>
        /// Exposed as a method with a get_ name rather than as a property, so its guard reports
        /// MethodInvoke instead of PropertyGet.
        /// </summary>
        public virtual ftvCheckBoxesConstants get_CheckBoxes() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("get_CheckBoxes", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.get_CheckBoxes();
        }
        
        /// <summary>
        /// Control already defines Refresh(), so the control's own refresh is exposed under this
        /// name. Calling Refresh() on the wrapper runs the inherited Control method, not this one.
        /// </summary>
        public virtual void CtlRefresh() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("CtlRefresh", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Refresh();
        }
        
        public virtual Folder HitTest() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("HitTest", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // One slot for each parameter of the interface's HitTest (x, y, folderElement, as in
            // the overload below). Reflection requires a full argument array and throws
            // TargetParameterCountException if the count is wrong. Missing.Value marks each
            // argument as omitted.
            object[] temp0 = new object[3];
            temp0[0] = System.Reflection.Missing.Value;
            temp0[1] = System.Reflection.Missing.Value;
            temp0[2] = System.Reflection.Missing.Value;
            object[] paramsArray = temp0;
            // The lookup is made on the interface type and then invoked against ocx, which
            // implements that interface.
            System.Type types = typeof(FolderTreeview___v0);
            // GetMethod("HitTest") must find exactly one method on FolderTreeview___v0. If the
            // interface ever had two HitTest overloads, this lookup would throw an
            // AmbiguousMatchException.
            System.Reflection.MethodInfo mi = types.GetMethod("HitTest");
            // Any exception thrown by the control reaches the caller wrapped in
            // TargetInvocationException, unlike the direct call in the ref overload. A null result
            // from the control passes through the cast as null.
            Folder ret = ((Folder)(mi.Invoke(this.ocx, paramsArray)));
            return ret;
        }
        
        /// <summary>
        /// The three values go by reference, so anything the control writes to x, y or
        /// folderElement shows up in the caller's variables after the call returns.
        /// </summary>
        public virtual Folder HitTest(ref int x, ref int y, ref int folderElement) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("HitTest", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.HitTest(ref x, ref y, ref folderElement);
        }
        
        /// <summary>
        /// Forwards straight to the control; the short return type limits the result to the range
        /// of a 16-bit integer.
        /// </summary>
        public virtual short GetVisibleCount() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("GetVisibleCount", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetVisibleCount();
        }
        
        /// <summary>
        /// folderID is passed by reference, so the caller's variable holds whatever value the
        /// control leaves in it when the call returns.
        /// </summary>
        public virtual string GetSpecialFolderName(ref ftvSpecialFolderConstants folderID) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("GetSpecialFolderName", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetSpecialFolderName(ref folderID);
        }
        
        /// <summary>
        /// The comparison is made by the control, not by .NET reference equality. Two different
        /// Folder wrappers can therefore compare as the same folder. Both arguments go by
        /// reference, so the control can replace either variable.
        /// </summary>
        public virtual bool AreSameFolders(ref Folder folder1, ref Folder folder2) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("AreSameFolders", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.AreSameFolders(ref folder1, ref folder2);
        }
        
        /// <summary>
        /// Reached both directly and through the delegate registered in the constructor; in either
        /// case it throws if the control is not attached yet.
        /// </summary>
        public virtual void AboutBox() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AboutBox();
        }
        
        /// <summary>
        /// The multicaster is built first, then advised on the control's __FolderTreeview source
        /// interface through the cookie. Any failure is swallowed: if the cookie constructor
        /// throws, for example because ocx is still null, cookie stays null, no event is ever
        /// raised and no error surfaces.
        /// </summary>
        protected override void CreateSink() {
            try {
                this.eventMulticaster = new AxFolderTreeviewEventMulticaster(this);
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(__FolderTreeview));
            }
            catch (System.Exception ) {
            }
        }
        
        /// <summary>
        /// Exceptions from Disconnect are swallowed, including the NullReferenceException raised
        /// when CreateSink never set cookie. The field is not cleared afterwards, so it still
        /// refers to the disconnected cookie.
        /// </summary>
        protected override void DetachSink() {
            try {
                this.cookie.Disconnect();
            }
            catch (System.Exception ) {
            }
        }
        
        /// <summary>
        /// The only place ocx is assigned, so every forwarding member in this class depends on this
        /// step succeeding.
        /// </summary>
        protected override void AttachInterfaces() {
            try {
                // If GetOcx fails or returns something that is not a FolderTreeview___v0, the
                // exception is swallowed and ocx stays null. From then on every guarded member
                // throws InvalidActiveXStateException instead of reaching the control.
                this.ocx = ((FolderTreeview___v0)(this.GetOcx()));
            }
            catch (System.Exception ) {
            }
        }
        
        /// <summary>
        /// Every RaiseOn method below follows this pattern, and nothing in this class calls them;
        /// they are internal, so other code in the assembly can fire the events. Sender and
        /// arguments pass through unchanged. With no subscribers the call returns silently.
        /// Subscribers run in the order they were added, and an exception from one stops the rest
        /// and propagates to whoever raised the event.
        /// </summary>
        internal void RaiseOnVScroll(object sender, System.EventArgs e) {
            if ((this.onvscroll != null)) {
                this.onvscroll(sender, e);
            }
        }
        
        /// <summary>
        /// e is the control's own SelectionChange argument object, passed on exactly as received,
        /// without copying.
        /// </summary>
        internal void RaiseOnSelectionChange(object sender, __FolderTreeview_SelectionChangeEvent e) {
            if ((this.onselectionchange != null)) {
                this.onselectionchange(sender, e);
            }
        }
        
        internal void RaiseOnMouseUpEvent(object sender, __FolderTreeview_MouseUpEvent e) {
            if ((this.onmouseupevent != null)) {
                this.onmouseupevent(sender, e);
            }
        }
        
        internal void RaiseOnMouseMoveEvent(object sender, __FolderTreeview_MouseMoveEvent e) {
            if ((this.onmousemoveevent != null)) {
                this.onmousemoveevent(sender, e);
            }
        }
        
        internal void RaiseOnMouseDownEvent(object sender, __FolderTreeview_MouseDownEvent e) {
            if ((this.onmousedownevent != null)) {
                this.onmousedownevent(sender, e);
            }
        }
        
        internal void RaiseOnKeyUpEvent(object sender, __FolderTreeview_KeyUpEvent e) {
            if ((this.onkeyupevent != null)) {
                this.onkeyupevent(sender, e);
            }
        }
        
        internal void RaiseOnKeyPressEvent(object sender, __FolderTreeview_KeyPressEvent e) {
            if ((this.onkeypressevent != null)) {
                this.onkeypressevent(sender, e);
            }
        }
        
        internal void RaiseOnKeyDownEvent(object sender, __FolderTreeview_KeyDownEvent e) {
            if ((this.onkeydownevent != null)) {
                this.onkeydownevent(sender, e);
            }
        }
        
        internal void RaiseOnHScroll(object sender, System.EventArgs e) {
            if ((this.onhscroll != null)) {
                this.onhscroll(sender, e);
            }
        }
        
        internal void RaiseOnFolderUpdate(object sender, __FolderTreeview_FolderUpdateEvent e) {
            if ((this.onfolderupdate != null)) {
                this.onfolderupdate(sender, e);
            }
        }
        
        /// <summary>
        /// Raises FolderClick, the class's default event, with the control's click argument object
        /// as received.
        /// </summary>
        internal void RaiseOnFolderClick(object sender, __FolderTreeview_FolderClickEvent e) {
            if ((this.onfolderclick != null)) {
                this.onfolderclick(sender, e);
            }
        }
        
        internal void RaiseOnExpand(object sender, __FolderTreeview_ExpandEvent e) {
            if ((this.onexpand != null)) {
                this.onexpand(sender, e);
            }
        }
        
        /// <summary>
        /// Subscribers get the same argument instance that was passed in, so any changes a handler
        /// makes to e are visible to the caller after this returns.
        /// </summary>
        internal void RaiseOnEnumContentsProc(object sender, __FolderTreeview_EnumContentsProcEvent e) {
            if ((this.onenumcontentsproc != null)) {
                this.onenumcontentsproc(sender, e);
            }
        }
        
        /// <summary>
        /// DblClick carries only EventArgs, so handlers learn nothing beyond the sender.
        /// </summary>
        internal void RaiseOnDblClick(object sender, System.EventArgs e) {
            if ((this.ondblclick != null)) {
                this.ondblclick(sender, e);
            }
        }
        
        internal void RaiseOnCollapse(object sender, __FolderTreeview_CollapseEvent e) {
            if ((this.oncollapse != null)) {
                this.oncollapse(sender, e);
            }
        }
        
        /// <summary>
        /// The last of the RaiseOn methods; like VScroll, HScroll and DblClick, ClickEvent uses
        /// plain EventArgs with no control-specific data.
        /// </summary>
        internal void RaiseOnClickEvent(object sender, System.EventArgs e) {
            if ((this.onclickevent != null)) {
                this.onclickevent(sender, e);
            }
        }
    }
}
