using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpo;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A plain border of one colour around the photo: its width is a share, in percent, of the
    /// photo's shorter side, and the photo shrinks inside it.
    /// </summary>
    [CreableType("S_Config_ProductFrames_Border_SingularName")]
    public class BorderProductFrame : ProductFrame
    {
        public BorderProductFrame(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// The colour as "#RRGGBB" or a known name; white when empty.
        /// </summary>
        public string BorderColor
        {
            get { return GetPropertyValue<string>("BorderColor"); }
            set { SetPropertyValue("BorderColor", value); }
        }

        public int BorderPercentage
        {
            get { return GetPropertyValue<int>("BorderPercentage"); }
            set { SetPropertyValue("BorderPercentage", value); }
        }

        public override Size GetCropSize(Product product, OutputProfileChannel channel, Size originalSize)
        {
            double border = this.GetBorder(originalSize);
            return new Size(Math.Max(1, originalSize.Width - 2 * border), Math.Max(1, originalSize.Height - 2 * border));
        }

        public override Size GetFrameSize(Product product, OutputProfileChannel channel, Size originalSize)
        {
            return originalSize;
        }

        public override FrameworkElement GetPreviewUIElement(Product product, OutputProfileChannel channel, BitmapSource image, Size size, bool applyCrop)
        {
            return this.CreateElement(image, size, applyCrop);
        }

        public override FrameworkElement GetUIElement(OrderLineImage image)
        {
            BitmapSource photo = ImagingUtils.GetBitmapImage(image.GetOriginalImageFile().FullName, false);
            return this.CreateElement(photo, new Size(photo.PixelWidth, photo.PixelHeight), image.ApplyCrop);
        }

        private FrameworkElement CreateElement(BitmapSource image, Size size, bool applyCrop)
        {
            var color = string.IsNullOrEmpty(this.BorderColor) ? Colors.White : (Color)ColorConverter.ConvertFromString(this.BorderColor);
            return new Border
                {
                    Width = size.Width,
                    Height = size.Height,
                    Background = new SolidColorBrush(color),
                    Padding = new Thickness(this.GetBorder(size)),
                    Child = new Image { Source = image, Stretch = applyCrop ? Stretch.UniformToFill : Stretch.Uniform }
                };
        }

        private double GetBorder(Size size)
        {
            return Math.Min(size.Width, size.Height) * this.BorderPercentage / 100.0;
        }
    }
}
