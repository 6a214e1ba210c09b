/*
 * Static WPF helpers that convert colors through ColorUtils, run a DoubleAnimation in a one-off
 * Storyboard, render a FrameworkElement to a bitmap, and search an element's tree. The JPEG, PNG
 * and BMP save methods all funnel into SaveToFileWithEncoder. That method can overlay a centered
 * red watermark, lays the element out inside a temporary Window, renders it into a bitmap sized
 * for the requested dpi, and writes it through a temporary file that then replaces the target. Two
 * more helpers use Win32 calls to show or hide the taskbar and use reflection into WPF internals
 * to drop tablet devices.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using ValnoRa.Base.IO;

using ValnoRa.Base.Utils;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.Base
{
    public static class WindowsUtils
    {
        public static Color ConvertStringToColor(this string color)
        {
            return ColorUtils.ToColor(color);
        }

        public static string ConvertColorToString(Color color)
        {
            return ColorUtils.ToHexString(color);
        }

        /// <summary>
        /// Wraps the single animation in a new Storyboard aimed at obj and property, then starts
        /// it; the storyboard is not returned, so callers cannot stop or pause it through this
        /// method. For a UIElement receiver, C# binds a call written as
        /// obj.BeginAnimation(property, animation) to UIElement's own instance method rather than
        /// this extension, so this path runs for other DependencyObjects or when called as
        /// WindowsUtils.BeginAnimation.
        /// </summary>
        public static void BeginAnimation(this DependencyObject obj, DependencyProperty property, DoubleAnimation animation)
        {
            Storyboard storyboard = new Storyboard();

            storyboard.Children.Add(animation);
            Storyboard.SetTarget(storyboard, obj);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(property));

            storyboard.Begin();
        }

        public static BitmapSource ConvertToBitmapSource(this FrameworkElement element, int dpiX, int dpiY)
        {
            // An explicit Width or Height wins, and ActualWidth or ActualHeight is used only when
            // it is NaN. For example, Width 200 at dpiX 300 gives 200 / 96 * 300 = 625 pixels. No
            // layout pass happens here, so an element that was never measured contributes an
            // ActualWidth of 0.
            double bitmapWidth = (double.IsNaN(element.Width) ? element.ActualWidth : element.Width) / 96 * dpiX;
            double bitmapHeight = (double.IsNaN(element.Height) ? element.ActualHeight : element.Height) / 96 * dpiY;
            
            // The casts truncate fractions, so 100.9 becomes 100 pixels.
            // At 96 dpi the element is drawn at its layout size; it does not stretch the content
            // to the dpi-derived bitmap size.
            RenderTargetBitmap image = new RenderTargetBitmap((int)bitmapWidth, (int)bitmapHeight, 96, 96, PixelFormats.Pbgra32);
            // Draws the element with whatever layout it already has, unlike SaveToFileWithEncoder,
            // which measures and arranges first.
            image.Render(element);

            return image;
        }

        /// <summary>
        /// The search starts with the object itself, so it is returned when it already is a T. It
        /// then climbs visual parents only, and yields null when the root is passed without a
        /// match.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject dependencyObject) where T : class
        {
            DependencyObject target = dependencyObject;
            while (target != null && !(target is T))
            {
                target = VisualTreeHelper.GetParent(target);
            }
            return target as T;
        }

        /// <summary>
        /// Collects eagerly into a list, including the start object when it is a T. The walk
        /// follows content properties rather than VisualTreeHelper, so elements created only by
        /// control templates are not reached.
        /// </summary>
        public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject dependencyObject) where T : class
        {
            var result = new List<T>();
            GetVisualChildrenInternal(dependencyObject, result);
            return result;
        }

        public static bool IsInDesignMode(this DependencyObject dependencyObject)
        {
            return DesignerProperties.GetIsInDesignMode(dependencyObject);
        }

        public static void SaveToFileWithWatermark(this FrameworkElement element, int dpiX, int dpiY, string path, string watermark, int quality = 100)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder { QualityLevel = quality };
            SaveToFileWithEncoder(element, dpiX, dpiY, path, watermark, encoder);
        }

        public static void SaveToFile(this FrameworkElement element, int dpiX, int dpiY, string path, int quality = 100)
        {
            SaveToFileWithWatermark(element, dpiX, dpiY, path, null, quality);
        }

        public static void SaveToFileAsPng(this FrameworkElement element, int dpiX, int dpiY, string path)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            SaveToFileWithEncoder(element, dpiX, dpiY, path, null, encoder);
        }

        public static void SaveToFileAsBmp(this FrameworkElement element, int dpiX, int dpiY, string path)
        {
            SaveToFileWithEncoder(element, dpiX, dpiY, path, null, new BmpBitmapEncoder());
        }

        /// <summary>
        /// Shows or hides the Windows taskbar.
        /// </summary>
        public static void ShowOrHideTaskbar(bool show)
        {
            // Finds the window whose class is Shell_TrayWnd, with any title, and passes the Win32
            // show command 5 (SW_SHOW) or 0 (SW_HIDE).
            ShowWindow(FindWindow("Shell_TrayWnd", null), show ? 5 : 0);
        }

        /// <summary>
        /// Removes every tablet device from WPF's stylus input, so touch screens send plain mouse
        /// and touch input.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            // The method fetches the non-public StylusLogic property of the current InputManager
            // and calls its private OnTabletRemoved with index 0, re-reading TabletDevices.Count
            // on each pass until it reports zero. These names must match WPF's internals, and
            // reflection throws a MissingMethodException when a member is absent.
            var devices = System.Windows.Input.Tablet.TabletDevices;
            if (devices.Count > 0)
            {
                var stylusLogic = typeof(System.Windows.Input.InputManager).InvokeMember("StylusLogic", System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, System.Windows.Input.InputManager.Current, null);
                if (stylusLogic != null)
                {
                    var stylusLogicType = stylusLogic.GetType();
                    while (devices.Count > 0)
                    {
                        stylusLogicType.InvokeMember("OnTabletRemoved", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }

        /// <summary>
        /// Raw user32 entry points used only by ShowOrHideTaskbar.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// A null child, such as an empty Border, fails every type test and adds nothing. Each
        /// container kind is tested in its own if, so an object is descended through every branch
        /// its type matches.
        /// </summary>
        private static void GetVisualChildrenInternal<T>(DependencyObject dependencyObject, ICollection<T> result) where T : class
        {
            if (dependencyObject is T)
            {
                result.Add(dependencyObject as T);
            }

            if (dependencyObject is Border)
            {
                Border border = (Border)dependencyObject;
                GetVisualChildrenInternal(border.Child, result);
            }

            if (dependencyObject is ContentControl)
            {
                ContentControl contentControl = (ContentControl)dependencyObject;
                DependencyObject content = contentControl.Content as DependencyObject;
                if (content != null)
                {
                    GetVisualChildrenInternal(content, result);
                }
            }

            if (dependencyObject is UserControl)
            {
                UserControl userControl = (UserControl)dependencyObject;
                DependencyObject ctrl = userControl.Content as DependencyObject;
                if (ctrl != null)
                {
                    GetVisualChildrenInternal(ctrl, result);
                }
            }

            // Only items that are themselves DependencyObjects are followed, so data items such as
            // strings or view models, and their generated containers, are skipped.
            if (dependencyObject is ItemsControl)
            {
                ItemsControl panel = (ItemsControl)dependencyObject;
                foreach (object item in panel.Items)
                {
                    if (item is DependencyObject)
                    {
                        GetVisualChildrenInternal((DependencyObject)item, result);
                    }
                }
            }

            if (dependencyObject is Panel)
            {
                Panel panel = (Panel)dependencyObject;
                foreach (UIElement item in panel.Children)
                {
                    if (item is DependencyObject)
                    {
                        GetVisualChildrenInternal(item, result);
                    }
                }
            }
        }

        private static void SaveToFileWithEncoder(this FrameworkElement element0, int dpiX, int dpiY, string path, string watermark, BitmapEncoder encoder)
        {
            // Unlike ConvertToBitmapSource, this reads Width and Height only, so the element needs
            // both set explicitly. For example, 800 × 600 at 300 dpi gives a 2500 × 1875 target.
            double bitmapWidth = element0.Width / 96 * dpiX;
            double bitmapHeight = element0.Height / 96 * dpiY;
            var destrect = new Rect(0, 0, bitmapWidth, bitmapHeight);

            FrameworkElement element = null;
            // The watermark is wrapped, centered red text inside a Viewbox as wide as the element.
            // It is stacked on a Canvas sized to the element, so it scales uniformly to that width
            // and overlays the content.
            if (!string.IsNullOrWhiteSpace(watermark))
            {
                TextBlock text = new TextBlock()
                {
                    Text = watermark,
                    Foreground = Brushes.Red,
                    TextWrapping = TextWrapping.Wrap,
                    LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                };

                Viewbox viewbox = new Viewbox() { Width = element0.Width, Child = text, Stretch = Stretch.Uniform };

                Canvas canvas = new Canvas { Width = element0.Width, Height = element0.Height };

                // WPF lets an element have only one logical parent, so the element must be free of
                // any other parent before this call, and the same holds for the Window content
                // assignment in the plain path.
                canvas.Children.Add(element0);
                canvas.Children.Add(viewbox);

                // The viewbox is laid out on its own first so that its ActualHeight is known for
                // vertical centering. For example, element height 600 and a viewbox 200 tall give
                // Canvas.Top (600 − 200) / 2 = 200. Left stays 0, which suits a viewbox already as
                // wide as the element.
                viewbox.Measure(new Size(bitmapWidth, bitmapHeight));
                viewbox.Arrange(destrect);
                viewbox.UpdateLayout();
                Canvas.SetTop(viewbox, Math.Max(0d, (element0.Height - viewbox.ActualHeight) / 2));
                element = canvas;
            }
            else
            {
                element = element0;
            }

            // The element is hosted as window content while it is laid out and rendered. It is
            // detached again after rendering.
            Window parent = new Window();
            parent.Content = element;

            // Left/Top alignment keeps the element at the origin of the arrange rectangle instead
            // of centering it when that rectangle, scaled by dpi, is larger than the element's
            // explicit size.
            element.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            element.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            element.Measure(new Size(bitmapWidth, bitmapHeight));
            element.Arrange(destrect);
            element.UpdateLayout();
            
            // The pixel size comes from the dpi-scaled dimensions, but the bitmap is created at 96
            // dpi, so the encoded frame reports 96 dpi whatever dpi was requested.
            RenderTargetBitmap image = new RenderTargetBitmap((int)bitmapWidth, (int)bitmapHeight, 96, 96, PixelFormats.Pbgra32);
            image.Render(element);

            // Each public overload builds a new encoder, so this frame is that encoder's only one,
            // and Save is called on it once.
            encoder.Frames.Add(BitmapFrame.Create(image));

            if (parent != null)
            {
                // Clearing the content detaches the element, or the watermark canvas, from the
                // temporary window.
                parent.Content = null;
            }

            // The watermark canvas gives the source element back, so it can be shown or saved again.
            if (element != element0)
            {
                ((Canvas)element).Children.Remove(element0);
            }

            // The encoder belongs to the calling thread, so the file is written before this method
            // returns. ChangeExtension turns "photo.jpg" into "photo.tmp".
            string tempPath = Path.ChangeExtension(path, ".tmp");
            using (var stream = File.OpenWrite(tempPath))
            {
                encoder.Save(stream);
                stream.Close();
            }

            // The File.Move overload used here fails when the destination exists, so the old file
            // is deleted first. If encoding throws earlier, the target is left untouched.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(tempPath, path);
        }
    }
}
