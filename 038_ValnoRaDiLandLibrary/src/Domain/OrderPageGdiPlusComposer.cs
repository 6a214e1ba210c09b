using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Controls;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Composes a page with GDI+ instead of rendering its layout: each image of the layout is
    /// drawn, filling its place, on a white page of the given pixel size, inside the padding. Used
    /// where the photos are large or framed, so that they keep their full resolution.
    /// </summary>
    internal class OrderPageGdiPlusComposer
    {
        private readonly OrderPage page;
        private readonly FrameworkElement layout;
        private readonly Size size;
        private readonly int dpiX;
        private readonly int dpiY;

        /// <param name="size">The page in pixels.</param>
        public OrderPageGdiPlusComposer(OrderPage page, FrameworkElement layout, Size size, int dpiX, int dpiY)
        {
            this.page = page;
            this.layout = layout;
            this.size = size;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        /// <summary>
        /// In px (1/96 inch).
        /// </summary>
        public Thickness Padding { get; set; }

        public void ComposeToFile(FileInfoEx file)
        {
            double scaleX = dpiX / 96.0, scaleY = dpiY / 96.0;
            var inner = new Rect(Padding.Left * scaleX, Padding.Top * scaleY,
                Math.Max(1, size.Width - (Padding.Left + Padding.Right) * scaleX), Math.Max(1, size.Height - (Padding.Top + Padding.Bottom) * scaleY));
            // The layout is laid out in px on the inner area, then its places are scaled to pixels.
            var layoutSize = new Size(inner.Width / scaleX, inner.Height / scaleY);
            layout.Measure(layoutSize);
            layout.Arrange(new Rect(layoutSize));
            layout.UpdateLayout();

            using (var bitmap = new Bitmap((int)size.Width, (int)size.Height, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(System.Drawing.Color.White);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    var controls = layout.GetVisualChildren<PageImageControl>().ToList();
                    if (layout is PageImageControl)
                    {
                        controls.Insert(0, (PageImageControl)layout);
                    }
                    foreach (var control in controls)
                    {
                        var place = control == layout
                            ? new Rect(layoutSize)
                            : control.TransformToAncestor(layout).TransformBounds(new Rect(0, 0, control.ActualWidth, control.ActualHeight));
                        var target = new Rect(inner.X + place.X * scaleX, inner.Y + place.Y * scaleY, place.Width * scaleX, place.Height * scaleY);
                        var source = GetFile(control, target.Size);
                        if (source != null && source.Exists && target.Width >= 1 && target.Height >= 1)
                        {
                            using (var image = System.Drawing.Image.FromFile(source.FullName))
                            {
                                DrawFilling(g, image, target, control.Stretch == System.Windows.Media.Stretch.Uniform);
                            }
                        }
                    }
                }
                bitmap.Save(file.FullName, ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// UniformToFill: the image covers the place, its middle part kept; Uniform: it fits
        /// inside, centred.
        /// </summary>
        private static void DrawFilling(Graphics g, System.Drawing.Image image, Rect target, bool uniform)
        {
            double scale = uniform
                ? Math.Min(target.Width / image.Width, target.Height / image.Height)
                : Math.Max(target.Width / image.Width, target.Height / image.Height);
            double width = image.Width * scale, height = image.Height * scale;
            var state = g.Save();
            g.SetClip(new RectangleF((float)target.X, (float)target.Y, (float)target.Width, (float)target.Height));
            g.DrawImage(image, new RectangleF((float)(target.X + (target.Width - width) / 2), (float)(target.Y + (target.Height - height) / 2), (float)width, (float)height));
            g.Restore(state);
        }

        /// <summary>
        /// A photo of the order by its id, or a file by its name in the folder of its source, as
        /// OrderPageCompositionHelper.GetPreloadedImage opens them; cliparts have no file.
        /// </summary>
        private FileInfoEx GetFile(PageImageControl control, Size pixelSize)
        {
            if (String.IsNullOrEmpty(control.ImageRefId))
            {
                return null;
            }
            switch (control.PageImageSource)
            {
                case PageImageSource.Default:
                    Guid id;
                    var image = Guid.TryParse(control.ImageRefId, out id)
                        ? page.Session.FindObject<OrderLineImage>(PersistentCriteriaEvaluationBehavior.InTransaction, new BinaryOperator("GlobalUniqueId", id))
                        : null;
                    return image == null ? null : image.GetImageFilePub(pixelSize);
                case PageImageSource.Frame:
                    return DiLandRepository.Current.FramesDirectory.GetChildFile(control.ImageRefId);
                case PageImageSource.Background:
                    return DiLandRepository.Current.BackgroundsDirectory.GetChildFile(control.ImageRefId);
                case PageImageSource.Foreground:
                    return DiLandRepository.Current.ForegroundsDirectory.GetChildFile(control.ImageRefId);
                case PageImageSource.SpecialGraphic:
                    return DiLandRepository.Current.SpecialGraphicsDirectory.GetChildFile(control.ImageRefId);
                case PageImageSource.EasyPrint:
                    return DiLandRepository.Current.EasyPrintDirectory.GetChildFile(control.ImageRefId);
                case PageImageSource.File:
                    return System.IO.Path.IsPathRooted(control.ImageRefId) ? new FileInfoEx(control.ImageRefId) : page.OrderLine.Order.FullImagesDirectory.GetChildFile(control.ImageRefId);
                case PageImageSource.RepositoryImage:
                    return DiLandRepository.Current.ImagesDirectory.GetChildFile(control.ImageRefId);
                default:
                    return null;
            }
        }
    }
}
