/*
 * Defines a photo book product with a configurable page range whose cover shows a single photo
 * with the title beneath it. The page limits live in custom properties and are named by
 * GetCustomFields. They also feed both range methods and GetLannelixVariableAmountValue, and new
 * objects start at 40 to 100. GetCoverPageElement places the first supplied image in a 1000 by
 * 1024 pixel box, the same size GetCoverPhotoCropSize reports. It puts the title in a 300-pixel
 * strip directly below the image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.DigitalSignage;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Utils;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [CreableType("The Collection")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class PhotoBookCollectionProduct : PhotoBookCollectionProductBase
    {
        public PhotoBookCollectionProduct(Session session) : base(session) { }

        public override CoverPhotoStrategy CoverPhotoStrategy
        {
            get { return CoverPhotoStrategy.CloneAndMoveToFirstPosition; }
        }

        [DomainField("S_Config_Products_QuickBooks_MaxNumberOfPages", DomainFieldType.Integer)]
        [NonPersistent, Exportable]
        public int MaxNumberOfPages
        {
            // Kept as a custom property rather than a mapped column, and reads 0 when nothing has
            // been set.
            get { return GetCustomPropertyValue("MaxNumberOfPages", 0); }
            set { SetCustomPropertyValue("MaxNumberOfPages", value); }
        }

        [DomainField("S_Config_Products_QuickBooks_MinNumberOfPages", DomainFieldType.Integer)]
        [NonPersistent, Exportable]
        public int MinNumberOfPages
        {
            get { return GetCustomPropertyValue("MinNumberOfPages", 0); }
            set { SetCustomPropertyValue("MinNumberOfPages", value); }
        }

        public override bool RequiresEditOfCoverPhoto
        {
            get { return true; }
        }

        public override bool RequiresSelectionOfCoverPhoto
        {
            get { return true; }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // XPO calls AfterConstruction only for newly created objects, so loaded objects keep
            // their stored limits.
            MinNumberOfPages = 40;
            MaxNumberOfPages = 100;
        }

        public override System.Windows.Size GetCoverPhotoCropSize()
        {
            return new Size(1000, 1024);
        }

        public override string GetCustomFields()
        {
            // The property names are joined with '+' and match the keys used by the two custom
            // properties.
            return "MinNumberOfPages" +
                   "+MaxNumberOfPages";
        }

        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            // The photo range and the page range share the same limits, so with the defaults an
            // order line accepts 40 to 100.
            return new Range<int>(MinNumberOfPages, MaxNumberOfPages);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(MinNumberOfPages, MaxNumberOfPages);
        }

        public override int GetLannelixVariableAmountValue()
        {
            // Returns the upper limit rather than an actual count, which is 100 with the default
            // settings.
            return MaxNumberOfPages;
        }

        protected override FrameworkElement GetCoverPageElement(OrderLine orderLine, IEnumerable<OrderLineImage> images)
        {
            Brush borderBrush = orderLine.DefaultCoverBackground.GetBorderBrush(Brushes.White);
            Brush textBrush = orderLine.DefaultCoverBackground.GetTextBrush(Brushes.White);

            // This canvas gets no Width or Height, unlike the fixed-size collection products.
            var canvas = new Canvas();

            Rect rect = new Rect(2683, 210, 1000, 1024);
            Rect imageRect = ConvertRect(rect, x => MeasureUtils.ConvertPixelToPx(x, Dpi));

            // First throws on an empty sequence, so at least one image must be supplied. Any
            // further images are not drawn on the cover.
            canvas.Children.Add(CreatePagesUtils.GetImageElement(borderBrush, CoverImagesBorderSize, images.First(), imageRect));

            // The text strip starts at the image's bottom edge, y = 210 + 1024 = 1234 pixels. It
            // keeps the same x and width, is 300 pixels high and is converted the same way.
            Rect textRect = ConvertRect(new Rect(rect.X, rect.Y + rect.Height, rect.Width, 300), x => MeasureUtils.ConvertPixelToPx(x, Dpi));
            canvas.Children.Add(CreatePagesUtils.GetTextElement(orderLine.PhotoBookTitle, textRect, FontFamily, FontSize, textBrush));

            return canvas;
        }

        private Rect ConvertRect(Rect r, System.Func<double, double> converter)
        {
            // The converter is applied to position and size alike, so the whole rectangle is
            // scaled by the same Dpi rule.
            return new Rect(converter.Invoke(r.X), converter.Invoke(r.Y), converter.Invoke(r.Width), converter.Invoke(r.Height));
        }
    }
}
