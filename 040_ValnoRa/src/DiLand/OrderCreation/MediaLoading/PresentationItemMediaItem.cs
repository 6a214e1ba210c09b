/*
 * Presents one presentation item as a media item: its default thumbnail comes from the item, the
 * normal control is an Image bound to Thumbnail, and the drag control shows the same thumbnail
 * scaled to fit a 200 by 200 box.
 */
using ValnoRa.DiLand.Library.Domain;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    public class PresentationItemMediaItem : MediaItem
    {
        private readonly PresentationItem item;

        public PresentationItemMediaItem(PresentationItem item, MediaGroup parent = null) : base(parent)
        {
            this.item = item;
        }

        public PresentationItem Item => this.item;

        public override System.Windows.FrameworkElement CreateControl()
        {
            var result = new Image();
            // The binding path is resolved against the control's DataContext, which must expose
            // Thumbnail for the image to appear.
            result.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("Thumbnail"));
            return result;
        }

        public override System.Windows.FrameworkElement CreateDragControl()
        {
            Size imageSize = new Size(200, 200);
            BitmapSource image = this.Thumbnail;
            // Fits the thumbnail's own size into the 200 by 200 bound through
            // SizeUtils.GetInnerSize; Thumbnail must not be null here.
            Size newSize = SizeUtils.GetInnerSize(new Size(image.Width, image.Height), imageSize);
            return new Image { Source = image, Width = newSize.Width, Height = newSize.Height };
        }

        protected override BitmapSource GetDefaultThumbnail()
        {
            return this.item.GetMediaItemDefaultThumbnail();
        }
    }
}
