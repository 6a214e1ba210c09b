using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// Base of the collection photo books: one photo a page, with a cover made of the photos and
    /// the book's title on a background chosen among the product's cover backgrounds.
    /// </summary>
    [NonPersistent]
    public abstract class PhotoBookCollectionProductBase : CompositionProduct
    {
        protected PhotoBookCollectionProductBase(Session session)
            : base(session)
        {
        }

        [Exportable]
        public PresentationCategory CoverBackgroundPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("CoverBackgroundPresentationCategory"); }
            set { SetPropertyValue("CoverBackgroundPresentationCategory", value); }
        }

        /// <summary>
        /// The customer chooses the cover's background (the line's DefaultCoverBackground the
        /// cover is drawn with) among the product's cover backgrounds.
        /// </summary>
        public override bool SupportsCoverBackgrounds
        {
            get { return true; }
        }

        /// <summary>
        /// The cover spread: 4204 x 1570 pixels.
        /// </summary>
        public virtual double CoverPageHeight
        {
            get { return MeasureUtils.ConvertPixelToPx(1570, Dpi); }
        }

        public virtual double CoverPageWidth
        {
            get { return MeasureUtils.ConvertPixelToPx(4204, Dpi); }
        }

        protected Thickness CoverImagesBorderSize
        {
            get { return new Thickness(MeasureUtils.ConvertPixelToPx(10, Dpi)); }
        }

        /// <summary>
        /// The resolution the cover's pixel measures are given in: the channel's.
        /// </summary>
        protected int Dpi
        {
            get { return DefaultOutputProfileChannel != null ? DefaultOutputProfileChannel.GetDpiX() : 300; }
        }

        protected string FontFamily
        {
            get { return "Arial"; }
        }

        protected double FontSize
        {
            get { return MeasureUtils.ConvertPixelToPx(80, Dpi); }
        }

        /// <summary>
        /// The cover is the book's first position.
        /// </summary>
        public override FrameworkElement GetFixedElementByBookPosition(OrderLine orderLine, int position)
        {
            return position == 0 ? GetCoverPageElement(orderLine, orderLine.Images.OrderBy(x => x.Position).ToList()) : null;
        }

        /// <summary>
        /// A white box in the area with the logo of the line's output profile in it.
        /// </summary>
        protected void AddLannelixLogo(OrderLine orderLine, Canvas canvas, Rect area)
        {
            var logo = orderLine.OutputProfileChannel != null && orderLine.OutputProfileChannel.OutputProfile != null
                ? orderLine.OutputProfileChannel.OutputProfile.GetLogoImage()
                : null;
            var box = new Border
            {
                Background = Brushes.White,
                Width = area.Width,
                Height = area.Height,
                Child = new Image { Source = logo, Stretch = Stretch.Uniform }
            };
            Canvas.SetLeft(box, area.X);
            Canvas.SetTop(box, area.Y);
            canvas.Children.Add(box);
        }

        protected abstract FrameworkElement GetCoverPageElement(OrderLine orderLine, IEnumerable<OrderLineImage> images);
    }
}
