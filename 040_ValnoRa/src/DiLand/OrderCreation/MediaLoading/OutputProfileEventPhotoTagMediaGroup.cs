/*
 * Lists the photos of one event tag as child items of a parent group, shown with a folder control.
 * Items are created lazily on each enumeration, each starting unselected, and each constructor
 * reads the photo's file for its size. The thumbnail overrides only defer to MediaGroup.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    internal class OutputProfileEventPhotoTagMediaGroup : MediaGroup
    {
        private readonly Order order;
        private readonly IOrderableEventTag tag;

        public OutputProfileEventPhotoTagMediaGroup(Order order, IOrderableEventTag tag, MediaGroup parent)
            : base(parent)
        {
            this.order = order;
            this.tag = tag;
        }

        public override string Name => tag.Name;

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            // Because this is an iterator, tag.GetPhotos() runs and new items are built every time
            // the result is enumerated.
            foreach (OrderableEventPhoto eventPhoto in tag.GetPhotos())
            {
                var oepi = new OutputProfileEventPhotoItem(this.order, this, eventPhoto);
                oepi.Selected = false;
                yield return oepi;
            }
        }

        protected override BitmapSource GetDefaultThumbnail()
        {
            return base.GetDefaultThumbnail();
        }

        protected override BitmapSource GetThumbnailBySize(Size requestedSize)
        {
            return base.GetThumbnailBySize(requestedSize);
        }
    }
}
