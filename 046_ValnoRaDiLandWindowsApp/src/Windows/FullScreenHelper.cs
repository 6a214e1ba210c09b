using System.Windows;

namespace ValnoRa.DiLand.WindowsApp.Windows
{
    /// <summary>
    /// Makes a window cover the whole screen, without border, above the other windows.
    /// </summary>
    internal static class FullScreenHelper
    {
        public static void GoFullScreen(Window window)
        {
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.Topmost = true;
            window.WindowState = WindowState.Maximized;
        }
    }
}
