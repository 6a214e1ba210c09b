/*
 * Builds WPF elements that are placed at fixed positions on a Canvas for page layouts: a photo
 * framed by a padded Border, a special graphic in a transparent Border, and a centred text block
 * whose font shrinks until it fits. Each builder sizes its outer Border to the given Rect and sets
 * Canvas.Left and Canvas.Top from the Rect's X and Y. The result is therefore positioned only when
 * added to a Canvas. Image elements get a fresh GUID as ItemId on every call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Utils
{
    public static class CreatePagesUtils
    {
        /// <summary>
        /// The Padding leaves a band of borderBrush around the image, which acts as a frame of
        /// thickness imageBorderSize. UniformToFill fills the area, keeps the image's proportions
        /// and crops any overflow.
        /// </summary>
        public static FrameworkElement GetImageElement(Brush borderBrush, Thickness imageBorderSize, OrderLineImage image, Rect area)
        {
            #region Variabili locali
            Border imageBorder;
            PageImageControl imageControl;
            #endregion

            imageBorder = new Border
            {
                Background = borderBrush,
                Width = area.Width,
                Height = area.Height,
                Padding = imageBorderSize
            };
            Canvas.SetLeft(imageBorder, area.X);
            Canvas.SetTop(imageBorder, area.Y);
            imageControl = new PageImageControl
            {
                ItemId = System.Guid.NewGuid().ToString(),
                ImageRefId = System.Convert.ToString(image.GlobalUniqueId),
                PageImageSource = PageImageSource.Default,
                Stretch = Stretch.UniformToFill,
                Width = area.Width,
                Height = area.Height
            };
            imageBorder.Child = imageControl;
            return imageBorder;
        }

        /// <summary>
        /// This is the same layout as GetImageElement without a frame: the background is
        /// transparent and the padding is zero. The caller picks the Stretch mode and the image
        /// key, and the control is tagged SpecialGraphic.
        /// </summary>
        public static FrameworkElement GetSpecialGraphicElement(string imageRefId, Rect area, Stretch stretch)
        {
            #region Variabili locali
            Border imageBorder;
            PageImageControl imageControl;
            #endregion

            imageBorder = new Border
            {
                Background = System.Windows.Media.Brushes.Transparent,
                Width = area.Width,
                Height = area.Height,
                Padding = new Thickness(0)
            };
            Canvas.SetLeft(imageBorder, area.X);
            Canvas.SetTop(imageBorder, area.Y);
            imageControl = new PageImageControl
            {
                ItemId = System.Guid.NewGuid().ToString(),
                ImageRefId = imageRefId,
                PageImageSource = PageImageSource.SpecialGraphic,
                Stretch = stretch,
                Width = area.Width,
                Height = area.Height
            };
            imageBorder.Child = imageControl;
            return imageBorder;
        }

        /// <summary>
        /// angle is in degrees, as RotateTransform expects.
        /// </summary>
        public static FrameworkElement GetTextElement(string text, Rect area, string fontName, double fontSize, Brush brush, double angle = 0)
        {
            #region Variabili locali
            TextBlock textBlock;
            Size textSize;
            Border textBorder;
            #endregion

            // Each pass builds a new TextBlock at the current size and measures it with unlimited
            // space. Because Width is fixed to the area, the text wraps and mostly grows in
            // height. Example: at size 12 the text measures 80 high in a 60-high area, so the next
            // passes try 11, then 10, and so on.
            do
            {
                textBlock = new TextBlock();
                textBlock.Width = area.Width;
                textBlock.FontFamily = new FontFamily(fontName);
                textBlock.Foreground = brush;
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.FontSize = fontSize;
                textBlock.Text = text;
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                textSize = textBlock.DesiredSize;
                if ((textSize.Width > area.Width) || (textSize.Height) > area.Height)
                {
                    fontSize--;
                }
            }
            while (((textSize.Width > area.Width) || (textSize.Height) > area.Height) && (fontSize > 0));
            textBorder = new Border
            {
                Width = area.Width,
                Height = area.Height,
                Child = textBlock
            };
            if (angle != 0)
            {
                // Rotating about the centre (0.5, 0.5) keeps the text centred on its area instead
                // of swinging around the top-left corner.
                textBorder.RenderTransformOrigin = new Point(0.5, 0.5);
                textBorder.RenderTransform = new RotateTransform { Angle = angle };
            }
            Canvas.SetTop(textBorder, area.Y);
            Canvas.SetLeft(textBorder, area.X);
            return textBorder;
        }
    }
}
