/*
 * Fills panel P with MediaItemControl tiles, either previews of page layouts or photo thumbnails.
 * Both loaders clear P first and wire the same three mouse handlers to each tile. A press records
 * the tile and start point and captures the mouse. Moving more than 8 pixels while the button is
 * held raises MediaItemDragStarted. A release inside the tile highlights it, stores SelectedItem
 * and raises SelectionChanged. RefreshUsedQtys later badges each tile with how often its image
 * reference occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
    public partial class MediaItemsControl : UserControl, IConfirmable
    {
        public event EventHandler<MediaItemEventArgs> MediaItemDragStarted;
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Fixed tile size of 165 by 130, also used as the bound for loaded photo thumbnails.
        /// </summary>
        private readonly Size maxSize = new System.Windows.Size(165, 130);

        /// <summary>
        /// Shared by the three mouse handlers: set on press, and cleared on release or when a drag
        /// starts.
        /// </summary>
        private bool isDown = false;
        private System.Windows.Point startPoint = new System.Windows.Point();

        public MediaItemControl DraggingItemControl { get; set; }
        public MediaItem SelectedItem { get; set; }

        /// <summary>
        /// Succeeds only once a tile has been selected by a click.
        /// </summary>
        public bool Confirm()
        {
            return SelectedItem != null;
        }

        public MediaItemsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Layouts are shown in ascending NumberOfImages order. Each is drawn on a white,
        /// page-sized canvas with a pink rectangle for each image slot, then scaled into the tile
        /// by a uniform Viewbox.
        /// </summary>
        public void LoadLayouts(ICollection<FlexyPageLayout> layouts, int numberOfImages, FlexyPage fPage)
        {
            FrameworkElement firstCandidate = null;
            P.Children.Clear();

            foreach (var layout in layouts.OrderBy(l => l.NumberOfImages))
            {
                var panel = new Canvas { Width = fPage.Width, Height = fPage.Height, Background = Brushes.White };
                var layoutItems = layout.GetContent(fPage.LayoutArea);
                foreach (var fpi in layoutItems)
                {
                    var rect = new Rectangle { Width = fpi.Width, Height = fpi.Height, Fill = Brushes.Pink };
                    // Rotation is applied about the rectangle's centre, and only when the angle is
                    // not a whole multiple of 360, so 0 or 720 adds no transform.
                    if (fpi.Angle % 360 != 0)
                    {
                        rect.RenderTransform = new RotateTransform { Angle = fpi.Angle };
                        rect.RenderTransformOrigin = new Point(0.5, 0.5);
                    }
                    Canvas.SetTop(rect, fpi.Y);
                    Canvas.SetLeft(rect, fpi.X);
                    panel.Children.Add(rect);
                }

                var vb = new Viewbox();
                vb.Child = panel;
                vb.Stretch = Stretch.Uniform;

                var item = new MediaItem { TemplatedObject = layout };
                var mc = new MediaItemControl(item) { Width = maxSize.Width, Height = maxSize.Height };
                mc.ContentBorder.Child = vb;
                mc.ContentBorder.Background = Brushes.Transparent;
                mc.MouseLeftButtonDown += mc_MouseLeftButtonDown;
                mc.MouseLeftButtonUp += mc_MouseLeftButtonUp;
                mc.MouseMove += mc_MouseMove;
                P.Children.Add(mc);

                // Remembers the first layout in sorted order whose image count equals
                // numberOfImages; for example, with counts 1, 2, 2 and numberOfImages 2, the first
                // tile with 2 is chosen.
                if (firstCandidate == null && layout.NumberOfImages == numberOfImages)
                {
                    firstCandidate = mc;
                }
            }

            if (firstCandidate != null)
            {
                // Scrolling is queued on the dispatcher, so it runs after this method returns with
                // all tiles already in P.
                Dispatcher.InvokeAsync(() => firstCandidate.BringIntoView());
            }
        }

        public void LoadPhotos(FlexyImageProvider provider, IEnumerable<string> imageRefs, FlexyImageSource source)
        {
            P.Children.Clear();

            // A null reference list leaves the panel empty.
            if (imageRefs == null)
            {
                return;
            }

            foreach (var imageRef in imageRefs)
            {
                var image = new Image { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, MaxWidth = maxSize.Width, MaxHeight = maxSize.Height, Source = provider.GetBitmapImage(true, imageRef, source, maxSize, null, 0) };
                var item = new MediaItem { FlexyImageRefId = imageRef, FlexyImageSource = source };
                var mc = new MediaItemControl(item) { Width = maxSize.Width, Height = maxSize.Height };
                mc.ContentBorder.Child = image;
                mc.ContentBorder.Background = Brushes.Transparent;
                mc.MouseLeftButtonDown += mc_MouseLeftButtonDown;
                mc.MouseLeftButtonUp += mc_MouseLeftButtonUp;
                mc.MouseMove += mc_MouseMove;

                P.Children.Add(mc);
            }
        }

        private void mc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mic = sender as MediaItemControl;
            if (mic == null)
            {
                return;
            }
            DraggingItemControl = mic;
            // The start point is taken relative to this control rather than the tile, so
            // mc_MouseMove compares positions in the same frame.
            startPoint = e.GetPosition(this);
            isDown = true;
            mic.CaptureMouse();
        }

        private void mc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var mic = sender as MediaItemControl;
            if (mic == null)
            {
                return;
            }
            isDown = false;
            mic.ReleaseMouseCapture();
            var releasePoint = e.GetPosition(mic);
            // A release outside the tile's bounds, for example after dragging off it, ends the
            // press without changing the selection.
            if (releasePoint.X < 0 || releasePoint.Y < 0 || releasePoint.X > mic.ActualWidth || releasePoint.Y > mic.ActualHeight)
            {
                return;
            }

            // Clearing every tile's highlight first leaves only the clicked tile orange.
            foreach (var itemControl in P.Children.OfType<MediaItemControl>())
            {
                itemControl.ContentBorder.Background = Brushes.Transparent;
            }
            mic.ContentBorder.Background = Brushes.DarkOrange;
            SelectedItem = mic.Item;

            if (SelectionChanged != null)
            {
                // The event always reports no removed items and the new selection as the only
                // added item, even when the same tile is clicked again.
                var oldItems = new List<MediaItem>();
                var newItems = new List<MediaItem>();
                newItems.Add(SelectedItem);
                SelectionChanged(this, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, oldItems, newItems));
            }
        }

        private void mc_MouseMove(object sender, MouseEventArgs e)
        {
            var mic = sender as MediaItemControl;
            if (mic == null)
            {
                return;
            }
            if (isDown)
            {
                // A drag starts once the pointer moves more than 8 pixels on either axis, for
                // example from (10,10) to (19,10). Clearing isDown and releasing capture makes the
                // event fire only once per press.
                if (Math.Abs(e.GetPosition(this).X - startPoint.X) > 8 || Math.Abs(e.GetPosition(this).Y - startPoint.Y) > 8)
                {
                    var item = mic.Item;
                    if (item != null)
                    {
                        isDown = false;
                        mic.ReleaseMouseCapture();
                        DelegateUtils.Invoke(MediaItemDragStarted, this, new MediaItemEventArgs(item));
                    }
                }
            }
        }

        public void RefreshUsedQtys(IEnumerable<string> refs)
        {
            foreach (var mc in P.Children.OfType<MediaItemControl>())
            {
                // Counts case-insensitive matches of the tile's reference in refs. Layout tiles
                // have a null reference, so they match only null entries in refs.
                var usedQty = refs.Count(x => string.Equals(mc.Item.FlexyImageRefId, x, StringComparison.OrdinalIgnoreCase));
                mc.DisplayUsed(usedQty);
            }
        }
    }
}
