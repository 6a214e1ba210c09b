/*
 * Receives the folder tree view's events through the __FolderTreeview interface and passes each
 * one to a matching delegate stored in a public field. Every event method checks its own field
 * first and returns without doing anything when it is null, so only events that have a handler
 * reach any code. The ref parameters go straight through, so whatever a handler writes into them
 * is what the caller reads back. Each field is independent, so one event can be hooked or unhooked
 * without touching the others.
 */
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace DravaZa
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from building a class interface, so COM callers reach this
    /// object only through the interfaces it implements, here __FolderTreeview.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class __FolderTreeview_SinkHelper : __FolderTreeview
    {
        /// <summary>
        /// Each event has one delegate field. A multicast delegate calls every handler in its list,
        /// and with ref parameters each later handler sees the values the one before it left.
        /// </summary>
        public __FolderTreeview_VScrollEventHandler m_VScrollDelegate;
        public __FolderTreeview_SelectionChangeEventHandler m_SelectionChangeDelegate;
        public __FolderTreeview_MouseUpEventHandler m_MouseUpDelegate;
        public __FolderTreeview_MouseMoveEventHandler m_MouseMoveDelegate;
        public __FolderTreeview_MouseDownEventHandler m_MouseDownDelegate;
        public __FolderTreeview_KeyUpEventHandler m_KeyUpDelegate;
        public __FolderTreeview_KeyPressEventHandler m_KeyPressDelegate;
        public __FolderTreeview_KeyDownEventHandler m_KeyDownDelegate;
        public __FolderTreeview_HScrollEventHandler m_HScrollDelegate;
        public __FolderTreeview_FolderUpdateEventHandler m_FolderUpdateDelegate;
        public __FolderTreeview_FolderClickEventHandler m_FolderClickDelegate;
        public __FolderTreeview_ExpandEventHandler m_ExpandDelegate;
        public __FolderTreeview_EnumContentsProcEventHandler m_EnumContentsProcDelegate;
        public __FolderTreeview_DblClickEventHandler m_DblClickDelegate;
        public __FolderTreeview_CollapseEventHandler m_CollapseDelegate;
        public __FolderTreeview_ClickEventHandler m_ClickDelegate;
        /// <summary>
        /// Starts at 0 and is neither read nor changed anywhere else in this class.
        /// </summary>
        public int m_dwCookie;
        public void VScroll()
        {
            if (m_VScrollDelegate != null) m_VScrollDelegate.Invoke();
        }

        public void SelectionChange(ref Folder a, ref bool b, ref bool c)
        {
            // Because a, b and c are passed by reference, a handler that assigns new values to
            // them changes what the caller sees after SelectionChange returns.
            if (m_SelectionChangeDelegate != null) m_SelectionChangeDelegate.Invoke(ref a, ref b, ref c);
        }

        public void MouseUp(ref short a, ref short b, ref float c, ref float d)
        {
            if (m_MouseUpDelegate != null) m_MouseUpDelegate.Invoke(ref a, ref b, ref c, ref d);
        }

        public void MouseMove(ref short a, ref short b, ref float c, ref float d)
        {
            if (m_MouseMoveDelegate != null) m_MouseMoveDelegate.Invoke(ref a, ref b, ref c, ref d);
        }

        public void MouseDown(ref short a, ref short b, ref float c, ref float d)
        {
            if (m_MouseDownDelegate != null) m_MouseDownDelegate.Invoke(ref a, ref b, ref c, ref d);
        }

        public void KeyUp(ref short a, ref short b)
        {
            if (m_KeyUpDelegate != null) m_KeyUpDelegate.Invoke(ref a, ref b);
        }

        public void KeyPress(ref short a)
        {
            if (m_KeyPressDelegate != null) m_KeyPressDelegate.Invoke(ref a);
        }

        public void KeyDown(ref short a, ref short b)
        {
            if (m_KeyDownDelegate != null) m_KeyDownDelegate.Invoke(ref a, ref b);
        }

        public void HScroll()
        {
            if (m_HScrollDelegate != null) m_HScrollDelegate.Invoke();
        }

        public void FolderUpdate(ref string a, ref ftvFolderUpdateConstants b)
        {
            // Passing the string by ref lets a handler replace it with a different string
            // instance, not just read it.
            if (m_FolderUpdateDelegate != null) m_FolderUpdateDelegate.Invoke(ref a, ref b);
        }

        public void FolderClick(ref Folder a, ref ftvHitTestConstants b)
        {
            if (m_FolderClickDelegate != null) m_FolderClickDelegate.Invoke(ref a, ref b);
        }

        public void Expand(ref Folder a, ref bool b, ref bool c)
        {
            if (m_ExpandDelegate != null) m_ExpandDelegate.Invoke(ref a, ref b, ref c);
        }

        public void EnumContentsProc(ref int a, ref int b, ref bool c, ref bool d)
        {
            // All four values are ref, so the handler can change any of them, and the caller
            // receives the handler's final values.
            if (m_EnumContentsProcDelegate != null) m_EnumContentsProcDelegate.Invoke(ref a, ref b, ref c, ref d);
        }

        public void DblClick()
        {
            if (m_DblClickDelegate != null) m_DblClickDelegate.Invoke();
        }

        public void Collapse(ref Folder a, ref bool b, ref bool c)
        {
            if (m_CollapseDelegate != null) m_CollapseDelegate.Invoke(ref a, ref b, ref c);
        }

        public void Click()
        {
            if (m_ClickDelegate != null) m_ClickDelegate.Invoke();
        }

        /// <summary>
        /// Being internal, only code in this assembly can create a sink. Setting every delegate to
        /// null matches the field defaults, so a new sink ignores all events until handlers are
        /// assigned.
        /// </summary>
        internal __FolderTreeview_SinkHelper()
        {
            m_dwCookie = 0;
            m_VScrollDelegate = null;
            m_SelectionChangeDelegate = null;
            m_MouseUpDelegate = null;
            m_MouseMoveDelegate = null;
            m_MouseDownDelegate = null;
            m_KeyUpDelegate = null;
            m_KeyPressDelegate = null;
            m_KeyDownDelegate = null;
            m_HScrollDelegate = null;
            m_FolderUpdateDelegate = null;
            m_FolderClickDelegate = null;
            m_ExpandDelegate = null;
            m_EnumContentsProcDelegate = null;
            m_DblClickDelegate = null;
            m_CollapseDelegate = null;
            m_ClickDelegate = null;
        }
    }
}
