using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The original photos of another order, for a new order; recreate takes each image's
    /// product, quantity and crop along.
    /// </summary>
    public class OrderPhotosMediaGroup : MediaGroup
    {
        private readonly Order currentOrder;
        private readonly bool recreate;
        private readonly Order sourceOrder;

        public OrderPhotosMediaGroup(Order sourceOrder, Order currentOrder, bool recreate)
            : base(null)
        {
            this.sourceOrder = sourceOrder;
            this.currentOrder = currentOrder;
            this.recreate = recreate;
        }

        public override string Name
        {
            get { return this.sourceOrder.Number.ToString(); }
        }

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            var result = new List<MediaItem>();
            int position = 0;
            foreach (OrderLineImage image in this.sourceOrder.Lines.SelectMany(x => x.Images).OrderBy(x => x.Position))
            {
                var photo = new FilePhotoItem(this.currentOrder, image.GetOriginalImageFile().FullName, this, image.OriginalName) { SystemPosition = 1, Position = position++ };
                if (this.recreate)
                {
                    photo.Product = image.OrderLine.Product;
                    photo.Quantity = image.Quantity;
                    photo.ProductFrame = image.ProductFrame;
                    photo.Angle = image.Angle;
                    if (image.CropWidth > 0)
                    {
                        photo.CropRect = new Rect(image.CropX, image.CropY, image.CropWidth, image.CropHeight);
                    }

                    photo.Selected = true;
                }

                result.Add(photo);
            }

            return result;
        }
    }
}
