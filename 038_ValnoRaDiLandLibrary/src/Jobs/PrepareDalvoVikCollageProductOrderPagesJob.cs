/*
 * Lays out one collage page as a grid of the order line's images and saves the result as
 * composition XML on the order line. OnExecute first builds a queue of images, repeating each
 * image when the product asks for repetitions. It then walks the rows and columns of the grid and
 * takes one image from the queue for each cell, moving down and right by the product's crop size
 * plus spacing. The finished single-page composition is serialized into FlexyCompositionXml.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PrepareDalvoVikCollageProductOrderPagesJob : Job
    {
        private readonly int height;
        private readonly List<OrderLineImage> images;
        private readonly OrderLine orderLine;
		private readonly CollageProduct product;
        private readonly int width;

        public PrepareDalvoVikCollageProductOrderPagesJob(CollageProduct product, OrderLine orderLine, int width, int height)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.width = width;
            this.height = height;

            this.Logger = LogManager.GetLogger(this);
        }

        protected override void OnExecute()
        {
            ICollection<OrderLineImage> baseImages = this.orderLine.GetImages();
            // With Repetitions above 1 the queue is rebuilt so each image appears that many times
            // in a row. For example, images A, B with Repetitions 2 give A, A, B, B.
            Queue<OrderLineImage> images = new Queue<OrderLineImage>(baseImages);
            if (this.product.Repetitions > 1)
            {
                images.Clear();
                foreach (OrderLineImage image in baseImages)
                {
                    for (int i = 0; i < this.product.Repetitions; i++)
                        images.Enqueue(image);
                }
            }
            var composition = new FlexyComposition()
            {
                SafeSize = this.product.SafeMargin
            };
            // The product derives every cell's size from the page size, so all cells share one
            // width and height.
            Size cropSize = this.product.GetDefaultCropSize(new Size(this.width, this.height));
            var page = new FlexyPage(composition, null) { Width = this.width, Height = this.height };
            if (this.product.ColorToFillPage.HasContent())
            {
                page.Background = new FlexyRectangle(page, null) { Background = new System.Windows.Media.SolidColorBrush(this.product.ColorToFillPage.ConvertStringToColor()) };
            }
            double currentTop = this.product.MarginTop;
            for (int r = 0; r < this.product.Rows; r++)
            {
                double height = cropSize.Height;
                double currentLeft = this.product.MarginLeft;

                for (int c = 0; c < this.product.Columns; c++)
                {
                    double width = cropSize.Width;
                    // Once the queue is empty, the remaining cells fall back to the first image.
                    // For example, with A, B on a 2x2 grid and no repetition, the cells are A, B,
                    // A, A. First() throws if the order line has no images.
                    OrderLineImage image = baseImages.First();
                    if (images.Count > 0)
                        image = images.Dequeue();

                    // Each frame reaches one unit past its cell on every side, and the values are
                    // truncated to int. For example, a cell at 10,10 of size 100x80 becomes X 9, Y
                    // 9, 102x82.
                    var flexyImage = new FlexyImage(page, null)
                    {
                        X = (int)(currentLeft - 1),
                        Y = (int)(currentTop - 1),
                        Width = (int)(width + 2),
                        Height = (int)(height + 2),
                        ImageRefId = image.FlexyImageRefId,
                        ImageSource = FlexyImageSource.OrderLine,
                        StretchMode = image.ApplyCrop ? ZenmeNix.Flexy.FlexyImageStretchMode.None : ZenmeNix.Flexy.FlexyImageStretchMode.Uniform,
                    };
                    page.Items.Add(flexyImage);
                    currentLeft += width + this.product.HorizontalSpacing;
                }
                currentTop += height + this.product.VerticalSpacing;
            }
            composition.Pages.Add(page);
            this.orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }
    }
}
