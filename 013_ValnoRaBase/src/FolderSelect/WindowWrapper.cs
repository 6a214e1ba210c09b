/*
 * Exposes a raw window handle through the Windows Forms IWin32Window interface, so a native handle
 * can be passed where Forms calls expect an owner window.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace FolderSelect
{
    /// <summary>
    /// Wraps IWin32Window around a WPF Window 
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
