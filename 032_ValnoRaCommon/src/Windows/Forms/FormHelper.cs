using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// http://www.pinvoke.net/default.aspx/user32.flashwindowex
// http://msdn.microsoft.com/en-us/library/ms679347.aspx

namespace ValnoRa.Common.Windows.Forms
{
    /// <summary>
    /// Gestisce direttamente o indirettamente delle operazioni su una form
    /// </summary>
    public sealed class FormHelper
    {
        /// <summary>
        /// Stop flashing. The system restores the window to its original state.
        /// </summary>
        private const UInt32 FLASHW_STOP = 0;
        /// <summary>
        /// Flash the window caption.
        /// </summary>
        private const UInt32 FLASHW_CAPTION = 1;
        /// <summary>
        /// Flash the taskbar button.
        /// </summary>
        private const UInt32 FLASHW_TRAY = 2;
        /// <summary>
        /// Flash both the window caption and taskbar button.
        /// This is equivalent to setting the FLASHW_CAPTION | FLASHW_TRAY flags.
        /// </summary>
        private const UInt32 FLASHW_ALL = 3;
        /// <summary>
        /// Flash continuously, until the FLASHW_STOP flag is set.
        /// </summary>
        private const UInt32 FLASHW_TIMER = 4;
        /// <summary>
        /// Flash continuously until the window comes to the foreground.
        /// </summary>
        private const UInt32 FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern Int16 FlashWindowEx(ref FLASHWINFO pwfi);

        private static bool FlashWindowEx(IntPtr hWnd, uint flags)
        {
            var winfo = new FLASHWINFO();
            // The API needs cbSize set to the marshalled size of the structure, or it rejects the
            // call.
            winfo.cbSize = (UInt32) Marshal.SizeOf(winfo);
            winfo.hwnd = hWnd;
            winfo.dwFlags = flags;
            // With uCount at its maximum, flashing effectively continues until FLASHW_STOP is sent
            // or the flag set ends it.
            winfo.uCount = UInt32.MaxValue;
            // Zero makes the system use the default cursor blink rate as the flash interval.
            winfo.dwTimeout = 0;
            if (FlashWindowEx(ref winfo) != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Field order must stay as declared, because sequential layout has to match the native
        /// FLASHWINFO structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public UInt32 cbSize;
            public IntPtr hwnd;
            public UInt32 dwFlags;
            public UInt32 uCount;
            public UInt32 dwTimeout;
        }

        /// <summary>
        /// The private constructor allows only static use.
        /// </summary>
        private FormHelper()
        {
        }

        #region Metodi

        /// <summary>
        /// FLASHW_ALL without FLASHW_TIMER flashes caption and taskbar button uCount times. Reading
        /// Handle creates the window handle if it does not exist yet.
        /// </summary>
        public static void StartFlash(Form frm)
        {
            FlashWindowEx(frm.Handle,
                          FLASHW_ALL);
        }

        /// <summary>
        /// FLASHW_STOP restores the window to its original state.
        /// </summary>
        public static void StopFlash(Form frm)
        {
            FlashWindowEx(frm.Handle,
                          FLASHW_STOP);
        }

        #endregion
    }
}
