using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The images a composition is previewed on: the background, the foreground over it, and
    /// where and how large the page is on the background.
    /// </summary>
    public class FlexyCompositionPreviewData
    {
        public BitmapSource BackgroundImage { get; set; }

        public BitmapSource ForegroundImage { get; set; }

        public Rect PagePositionBasedOnBackgroundImage { get; set; }

        public Size PageSizeBasedOnBackgroundImage { get; set; }
    }
}
