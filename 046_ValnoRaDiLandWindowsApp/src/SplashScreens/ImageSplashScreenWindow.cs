using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.WindowsApp.SplashScreens
{
    /// <summary>
    /// A borderless splash window showing the given image at its own size, centred on the screen.
    /// </summary>
    public class ImageSplashScreenWindow : Window
    {
        public ImageSplashScreenWindow(string imagePath)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new Image { Source = new BitmapImage(new Uri(imagePath)), Stretch = System.Windows.Media.Stretch.None };
        }
    }
}
