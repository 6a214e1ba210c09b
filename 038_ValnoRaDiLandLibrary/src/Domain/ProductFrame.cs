using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A frame a photo can be printed in: it tells how large the framed print and the photo inside
    /// it are, and draws the photo in it.
    /// </summary>
    public abstract class ProductFrame : PresentationItem
    {
        protected ProductFrame(Session session)
            : base(session)
        { }

        public virtual bool SupportsPreviewFrame
        {
            get { return true; }
        }

        /// <summary>
        /// The size of the photo's part inside the frame, for a photo of the given size.
        /// </summary>
        public abstract Size GetCropSize(Product product, OutputProfileChannel channel, Size originalSize);

        /// <summary>
        /// The size of the whole framed print for a photo of the given size.
        /// </summary>
        public abstract Size GetFrameSize(Product product, OutputProfileChannel channel, Size originalSize);

        public abstract FrameworkElement GetPreviewUIElement(Product product, OutputProfileChannel channel, BitmapSource image, Size size, bool applyCrop);

        public abstract FrameworkElement GetUIElement(OrderLineImage image);

        /// <summary>
        /// A frame's window fixes the photo's shape: the photo always fills it.
        /// </summary>
        public virtual bool CanChangeFitOrFill() { return false; }
    }
}
