namespace ValnoRa.DiLand.Library.Domain.Products
{
    using System.Windows;
    using Base;
    using Base.Jobs;
    using DevExpress.Xpo;
    using Jobs;

    /// <summary>
    /// The plain photo print: one page per photo, cropped to the channel's size, priced per photo.
    /// </summary>
    [CreableType("S_Config_Products_Print_SingularName")]
    public class PrintProduct : PhotoProduct
    {
        public PrintProduct(Session session)
            : base(session)
        {
        }

        public override ProductCreationMode CreationMode
        {
            get { return ProductCreationMode.Photo; }
        }

        public override bool SupportsFrames
        {
            get { return true; }
        }

        public override bool SupportsPricesPerImage
        {
            get { return true; }
        }

        public override bool SupportsPercMargin
        {
            get { return true; }
        }

        public override bool CanChangeFitOrFill()
        {
            return true;
        }

        public override Job GetCreatePagesJob(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            return new PreparePrintProductOrderPagesJob(orderLine);
        }

        /// <summary>
        /// The crop follows the channel's proportions, turned to the photo's orientation.
        /// </summary>
        public override Size GetDefaultCropSize(Size originalSize)
        {
            if (DefaultOutputProfileChannel == null)
            {
                return Size.Empty;
            }
            var size = new Size(DefaultOutputProfileChannel.MinWidth, DefaultOutputProfileChannel.MinHeight);
            if (!originalSize.IsEmpty && (originalSize.Width > originalSize.Height) != (size.Width > size.Height))
            {
                size = new Size(size.Height, size.Width);
            }
            return size;
        }
    }
}
