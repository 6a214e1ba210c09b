using System.Windows;

namespace ValnoRa.DiLand.WindowsApp.Windows
{
    /// <summary>
    /// After the display is rotated a maximized window keeps the old screen size: it is laid out
    /// again over the new primary screen.
    /// </summary>
    internal static class RotationBug
    {
        internal class NativeRotationFix
        {
            private readonly Window window;

            public NativeRotationFix(Window window)
            {
                this.window = window;
            }

            public void Apply()
            {
                var state = window.WindowState;
                window.WindowState = WindowState.Normal;
                window.Left = 0;
                window.Top = 0;
                window.Width = SystemParameters.PrimaryScreenWidth;
                window.Height = SystemParameters.PrimaryScreenHeight;
                window.WindowState = state;
            }
        }
    }
}
