/*
 * Converts callbacks from the DravaZa.__FolderTreeview interface into calls on an AxFolderTreeview
 * parent, with one small class per callback to carry its arguments. Each
 * AxFolderTreeviewEventMulticaster method copies its ref parameters into a new argument object and
 * passes it to the matching RaiseOn method on the parent, with the parent as sender. Afterwards it
 * copies every field back into the ref parameters, so any change a handler makes to the object
 * reaches whoever made the callback. Callbacks with no parameters pass a new System.EventArgs
 * instead and return nothing. Warning 1591, for public members without XML comments, is off for
 * the whole file and back on at its end.
 */
#pragma warning disable 1591

namespace AxDravaZa
{
    #region Event argument classes
    
    /// <summary>
    /// The fields are public and writable on purpose: SelectionChange copies folder, preChange and
    /// cancel back to its caller, so a handler that sets cancel changes the value the caller gets
    /// back.
    /// </summary>
    public class __FolderTreeview_SelectionChangeEvent
    {
        
        public DravaZa.Folder folder;
        
        public bool preChange;
        
        public bool cancel;
        
        /// <summary>
        /// Stores the three arguments as given; null for folder is kept as is.
        /// </summary>
        public __FolderTreeview_SelectionChangeEvent(DravaZa.Folder folder, bool preChange, bool cancel)
        {
            this.folder = folder;
            this.preChange = preChange;
            this.cancel = cancel;
        }
    }
    
    /// <summary>
    /// MouseUp, MouseMove and MouseDown each have their own class with the same four fields, button
    /// and shift as short and x and y as float, so a handler of one event cannot receive another's
    /// argument type.
    /// </summary>
    public class __FolderTreeview_MouseUpEvent
    {
        
        public short button;
        
        public short shift;
        
        public float x;
        
        public float y;
        
        public __FolderTreeview_MouseUpEvent(short button, short shift, float x, float y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }
    }
    
    public class __FolderTreeview_MouseMoveEvent
    {
        
        public short button;
        
        public short shift;
        
        public float x;
        
        public float y;
        
        public __FolderTreeview_MouseMoveEvent(short button, short shift, float x, float y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }
    }
    
    public class __FolderTreeview_MouseDownEvent
    {
        
        public short button;
        
        public short shift;
        
        public float x;
        
        public float y;
        
        public __FolderTreeview_MouseDownEvent(short button, short shift, float x, float y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }
    }
    
    public class __FolderTreeview_KeyUpEvent
    {
        
        public short keyCode;
        
        public short shift;
        
        public __FolderTreeview_KeyUpEvent(short keyCode, short shift)
        {
            this.keyCode = keyCode;
            this.shift = shift;
        }
    }
    
    /// <summary>
    /// Holds a single key value, which KeyPress writes back to its caller after handlers run, so a
    /// handler can replace the key.
    /// </summary>
    public class __FolderTreeview_KeyPressEvent
    {
        
        public short keyAscii;
        
        public __FolderTreeview_KeyPressEvent(short keyAscii)
        {
            this.keyAscii = keyAscii;
        }
    }
    
    public class __FolderTreeview_KeyDownEvent
    {
        
        public short keyCode;
        
        public short shift;
        
        public __FolderTreeview_KeyDownEvent(short keyCode, short shift)
        {
            this.keyCode = keyCode;
            this.shift = shift;
        }
    }
    
    /// <summary>
    /// Pairs a folder name with a DravaZa.ftvFolderUpdateConstants value; FolderUpdate writes both
    /// back, so the string reference itself can be swapped by a handler.
    /// </summary>
    public class __FolderTreeview_FolderUpdateEvent
    {
        
        public string folderName;
        
        public DravaZa.ftvFolderUpdateConstants eventID;
        
        public __FolderTreeview_FolderUpdateEvent(string folderName, DravaZa.ftvFolderUpdateConstants eventID)
        {
            this.folderName = folderName;
            this.eventID = eventID;
        }
    }
    
    /// <summary>
    /// Carries the folder and a DravaZa.ftvHitTestConstants location, both written back by
    /// FolderClick.
    /// </summary>
    public class __FolderTreeview_FolderClickEvent
    {
        
        public DravaZa.Folder folder;
        
        public DravaZa.ftvHitTestConstants location;
        
        public __FolderTreeview_FolderClickEvent(DravaZa.Folder folder, DravaZa.ftvHitTestConstants location)
        {
            this.folder = folder;
            this.location = location;
        }
    }
    
    public class __FolderTreeview_ExpandEvent
    {
        
        public DravaZa.Folder folder;
        
        public bool preExpand;
        
        public bool cancel;
        
        public __FolderTreeview_ExpandEvent(DravaZa.Folder folder, bool preExpand, bool cancel)
        {
            this.folder = folder;
            this.preExpand = preExpand;
            this.cancel = cancel;
        }
    }
    
    /// <summary>
    /// Both int values and both flags go back to the caller once handlers have run, so this class
    /// is the only route by which a handler can change them.
    /// </summary>
    public class __FolderTreeview_EnumContentsProcEvent
    {
        
        public int pidlAbsolute;
        
        public int pidlRelative;
        
        public bool dontFreePidls;
        
        /// <summary>
        /// The @ prefix is needed because continue is a C# keyword; the field is named continue as
        /// far as other languages see it.
        /// </summary>
        public bool @continue;
        
        public __FolderTreeview_EnumContentsProcEvent(int pidlAbsolute, int pidlRelative, bool dontFreePidls, bool @continue)
        {
            this.pidlAbsolute = pidlAbsolute;
            this.pidlRelative = pidlRelative;
            this.dontFreePidls = dontFreePidls;
            this.@continue = @continue;
        }
    }
    
    public class __FolderTreeview_CollapseEvent
    {
        
        public DravaZa.Folder folder;
        
        public bool preCollapse;
        
        public bool cancel;
        
        public __FolderTreeview_CollapseEvent(DravaZa.Folder folder, bool preCollapse, bool cancel)
        {
            this.folder = folder;
            this.preCollapse = preCollapse;
            this.cancel = cancel;
        }
    }
    
    /// <summary>
    /// Each delegate takes an object sender and the matching argument class; VScroll, HScroll,
    /// DblClick and Click have no delegate here because they use System.EventArgs.
    /// </summary>
    public delegate void __FolderTreeview_SelectionChangeEventHandler(object sender, __FolderTreeview_SelectionChangeEvent e);
    
    public delegate void __FolderTreeview_MouseUpEventHandler(object sender, __FolderTreeview_MouseUpEvent e);
    
    public delegate void __FolderTreeview_MouseMoveEventHandler(object sender, __FolderTreeview_MouseMoveEvent e);
    
    public delegate void __FolderTreeview_MouseDownEventHandler(object sender, __FolderTreeview_MouseDownEvent e);
    
    public delegate void __FolderTreeview_KeyUpEventHandler(object sender, __FolderTreeview_KeyUpEvent e);
    
    public delegate void __FolderTreeview_KeyPressEventHandler(object sender, __FolderTreeview_KeyPressEvent e);
    
    public delegate void __FolderTreeview_KeyDownEventHandler(object sender, __FolderTreeview_KeyDownEvent e);
    
    public delegate void __FolderTreeview_FolderUpdateEventHandler(object sender, __FolderTreeview_FolderUpdateEvent e);
    
    public delegate void __FolderTreeview_FolderClickEventHandler(object sender, __FolderTreeview_FolderClickEvent e);
    
    public delegate void __FolderTreeview_ExpandEventHandler(object sender, __FolderTreeview_ExpandEvent e);
    
    public delegate void __FolderTreeview_EnumContentsProcEventHandler(object sender, __FolderTreeview_EnumContentsProcEvent e);
    
    public delegate void __FolderTreeview_CollapseEventHandler(object sender, __FolderTreeview_CollapseEvent e);
    #endregion
    
    
    /// <summary>
    /// Forwards every callback to the parent it was built with.
    /// </summary>
    public class AxFolderTreeviewEventMulticaster : DravaZa.__FolderTreeview
    {
        
        /// <summary>
        /// Set once in the constructor and never checked; if it is null, every callback throws
        /// NullReferenceException on its first use of parent.
        /// </summary>
        private AxFolderTreeview parent;
        
        public AxFolderTreeviewEventMulticaster(AxFolderTreeview parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// VScroll has no parameters, so a fresh EventArgs is sent and nothing flows back.
        /// </summary>
        public virtual void VScroll()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnVScroll(parent, e);
        }
        
        public virtual void SelectionChange(ref DravaZa.Folder folder, ref bool preChange, ref bool cancel)
        {
            __FolderTreeview_SelectionChangeEvent e = new __FolderTreeview_SelectionChangeEvent(folder, preChange, cancel);
            this.parent.RaiseOnSelectionChange(parent, e);
            // Write-back runs only after RaiseOnSelectionChange returns, so it reflects the field
            // values after every handler has finished; if the call throws, the ref parameters keep
            // their original values.
            folder = e.folder;
            preChange = e.preChange;
            cancel = e.cancel;
        }
        
        /// <summary>
        /// All four values are written back, including x and y, so a handler that edits coordinates
        /// changes what the caller receives.
        /// </summary>
        public virtual void MouseUp(ref short button, ref short shift, ref float x, ref float y)
        {
            __FolderTreeview_MouseUpEvent e = new __FolderTreeview_MouseUpEvent(button, shift, x, y);
            this.parent.RaiseOnMouseUpEvent(parent, e);
            button = e.button;
            shift = e.shift;
            x = e.x;
            y = e.y;
        }
        
        public virtual void MouseMove(ref short button, ref short shift, ref float x, ref float y)
        {
            __FolderTreeview_MouseMoveEvent e = new __FolderTreeview_MouseMoveEvent(button, shift, x, y);
            this.parent.RaiseOnMouseMoveEvent(parent, e);
            button = e.button;
            shift = e.shift;
            x = e.x;
            y = e.y;
        }
        
        public virtual void MouseDown(ref short button, ref short shift, ref float x, ref float y)
        {
            __FolderTreeview_MouseDownEvent e = new __FolderTreeview_MouseDownEvent(button, shift, x, y);
            this.parent.RaiseOnMouseDownEvent(parent, e);
            button = e.button;
            shift = e.shift;
            x = e.x;
            y = e.y;
        }
        
        /// <summary>
        /// Same copy-in, raise, copy-back pattern as KeyDown, with keyCode and shift both returned.
        /// </summary>
        public virtual void KeyUp(ref short keyCode, ref short shift)
        {
            __FolderTreeview_KeyUpEvent e = new __FolderTreeview_KeyUpEvent(keyCode, shift);
            this.parent.RaiseOnKeyUpEvent(parent, e);
            keyCode = e.keyCode;
            shift = e.shift;
        }
        
        /// <summary>
        /// Example: keyAscii 97 comes in, a handler sets e.keyAscii to 0, and the caller gets 0
        /// back.
        /// </summary>
        public virtual void KeyPress(ref short keyAscii)
        {
            __FolderTreeview_KeyPressEvent e = new __FolderTreeview_KeyPressEvent(keyAscii);
            this.parent.RaiseOnKeyPressEvent(parent, e);
            keyAscii = e.keyAscii;
        }
        
        public virtual void KeyDown(ref short keyCode, ref short shift)
        {
            __FolderTreeview_KeyDownEvent e = new __FolderTreeview_KeyDownEvent(keyCode, shift);
            this.parent.RaiseOnKeyDownEvent(parent, e);
            keyCode = e.keyCode;
            shift = e.shift;
        }
        
        /// <summary>
        /// Same as VScroll: no data goes in or comes back.
        /// </summary>
        public virtual void HScroll()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnHScroll(parent, e);
        }
        
        /// <summary>
        /// The string is copied back by reference, so a handler may replace it with another string
        /// or with null.
        /// </summary>
        public virtual void FolderUpdate(ref string folderName, ref DravaZa.ftvFolderUpdateConstants eventID)
        {
            __FolderTreeview_FolderUpdateEvent e = new __FolderTreeview_FolderUpdateEvent(folderName, eventID);
            this.parent.RaiseOnFolderUpdate(parent, e);
            folderName = e.folderName;
            eventID = e.eventID;
        }
        
        /// <summary>
        /// Both folder and location are returned, so a handler can replace the folder object the
        /// caller continues with.
        /// </summary>
        public virtual void FolderClick(ref DravaZa.Folder folder, ref DravaZa.ftvHitTestConstants location)
        {
            __FolderTreeview_FolderClickEvent e = new __FolderTreeview_FolderClickEvent(folder, location);
            this.parent.RaiseOnFolderClick(parent, e);
            folder = e.folder;
            location = e.location;
        }
        
        public virtual void Expand(ref DravaZa.Folder folder, ref bool preExpand, ref bool cancel)
        {
            __FolderTreeview_ExpandEvent e = new __FolderTreeview_ExpandEvent(folder, preExpand, cancel);
            this.parent.RaiseOnExpand(parent, e);
            folder = e.folder;
            preExpand = e.preExpand;
            cancel = e.cancel;
        }
        
        /// <summary>
        /// The four values are returned in declaration order; only the int and bool values stored
        /// on the event object after the handlers run reach the caller.
        /// </summary>
        public virtual void EnumContentsProc(ref int pidlAbsolute, ref int pidlRelative, ref bool dontFreePidls, ref bool @continue)
        {
            __FolderTreeview_EnumContentsProcEvent e = new __FolderTreeview_EnumContentsProcEvent(pidlAbsolute, pidlRelative, dontFreePidls, @continue);
            this.parent.RaiseOnEnumContentsProc(parent, e);
            pidlAbsolute = e.pidlAbsolute;
            pidlRelative = e.pidlRelative;
            dontFreePidls = e.dontFreePidls;
            @continue = e.@continue;
        }
        
        /// <summary>
        /// DblClick sends a new EventArgs to RaiseOnDblClick and takes nothing back.
        /// </summary>
        public virtual void DblClick()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnDblClick(parent, e);
        }
        
        /// <summary>
        /// Example: preCollapse true and cancel false come in; if a handler sets e.cancel to true,
        /// the caller receives cancel true and preCollapse unchanged.
        /// </summary>
        public virtual void Collapse(ref DravaZa.Folder folder, ref bool preCollapse, ref bool cancel)
        {
            __FolderTreeview_CollapseEvent e = new __FolderTreeview_CollapseEvent(folder, preCollapse, cancel);
            this.parent.RaiseOnCollapse(parent, e);
            folder = e.folder;
            preCollapse = e.preCollapse;
            cancel = e.cancel;
        }
        
        /// <summary>
        /// Click goes to RaiseOnClickEvent, not RaiseOnClick, matching the Event suffix used for
        /// the mouse and key calls.
        /// </summary>
        public virtual void Click()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnClickEvent(parent, e);
        }
    }
}
#pragma warning restore 1591
