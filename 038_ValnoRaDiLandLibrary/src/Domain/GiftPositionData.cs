using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The images a gift is previewed with: its background, the mask and overlay of the photo's
    /// hole, and where the hole lies on the background.
    /// </summary>
    public class GiftPositionData
    {
        public BitmapSource BackgroundImage { get; set; }

        public Rect HolePositionBasedOnBackgroundImage { get; set; }

        public BitmapSource ImageMaskImage { get; set; }

        public BitmapSource OverlayImage { get; set; }

        /// <summary>
        /// True when the texts span the whole background rather than only the hole.
        /// </summary>
        public bool TextControlPositionBasedOnBackgroundImage { get; set; }
    }
}
