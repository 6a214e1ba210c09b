/*
 * A Grid that shows one MediaItem inside a padded content border and can overlay a green
 * usage-count badge in its top-right corner. Both drop methods refuse every drop. The thumbnail
 * methods render the border's content into a bitmap.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.SL.Compatibility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
    public class MediaItemControl : Grid, IDroppable
    {
        public readonly Border ContentBorder = new Border { Padding = new Thickness(3) };
        private readonly Border UsedBorder = new Border { Padding = new Thickness(2), Margin = new Thickness(3), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Right, Background = Brushes.Green, BorderBrush = Brushes.White, BorderThickness = new Thickness(1) };

        public MediaItemControl(MediaItem item)
        {
            Item = item;
            Children.Add(ContentBorder);
        }

        public MediaItem Item { get; private set; }

        public bool AcceptDrag(DropData data)
        {
            return false;
        }

        /// <summary>
        /// A count of zero or less removes the badge and clears its text. A positive count adds the
        /// badge only if it is absent, so repeated calls never stack it, and replaces its text; for
        /// example, 3 shows "3".
        /// </summary>
        public void DisplayUsed(int usedQty)
        {
            if (usedQty <= 0)
            {
                Children.Remove(UsedBorder);
                UsedBorder.Child = null;
                return;
            }
            if (!Children.Contains(UsedBorder))
            {
                Children.Add(UsedBorder);
            }
            UsedBorder.Child = new TextBlock { MinWidth = 14, Text = usedQty.ToString(), TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Foreground = Brushes.White };
        }

        public bool DoDrop(DropData data)
        {
            return false;
        }

        /// <summary>
        /// Fits the control's Width and Height inside maxSize through SizeUtils, then returns a
        /// semi-transparent image of the content that ignores hit testing.
        /// </summary>
        public FrameworkElement GetThumbnail(Size maxSize)
        {
            var actualSize = SizeUtils.GetInnerSize(new Size(Width, Height), maxSize);
            return new Image { Width = actualSize.Width, Height = actualSize.Height, Source = GetThumbnail(), Opacity = 0.8, IsHitTestVisible = false };
        }

        public System.Windows.Media.Imaging.BitmapSource GetThumbnail()
        {
            return WindowsUtils.ConvertToBitmapSource(ContentBorder.Child as FrameworkElement, 96, 96);
        }
    }
}
