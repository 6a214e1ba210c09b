using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.WindowsApp
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetCursorPos(int x, int y);
    }
}
