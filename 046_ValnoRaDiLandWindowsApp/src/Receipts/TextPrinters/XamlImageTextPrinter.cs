/*
 * Renders receipt text that is XAML markup into an image file instead of printing on paper.
 * EncodeText escapes the five XML special characters in values inserted into the markup. PrintText
 * loads the markup on an STA thread, centres the element in a white 576 by 576 grid, lays it out
 * and saves the grid to the configured file.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    internal class XamlImageTextPrinter : TextPrinter
    {
        private readonly string fileName;
        public XamlImageTextPrinter(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// The ampersand is replaced first, so the entities produced by the later replacements are
        /// not escaped a second time.
        /// </summary>
        public override string EncodeText(string str)
        {
            // Xaml text must not include xml sensitive characters: & < > " '
            return str.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        public override void PrintText(string text)
        {
            // On an STA caller the work runs synchronously, and its exceptions reach the caller.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                DoPrintText(text);
                return;
            }
            // Loading the XAML has to happen on a thread with apartment state set to STA
            Thread thread = new Thread(() =>
            {
                try
                {
                    DoPrintText(text);
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(this).Error(ex);
                }
            });
            // PrintText returns without waiting for this thread, so the file may not exist yet
            // when it returns. Errors are only logged, and being a background thread, it ends when
            // the process ends.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void DoPrintText(string text)
        {
            using (var tmpContext = new TemporaryContext())
            {
                var tmpFile = tmpContext.GetFile();
                File.WriteAllText(tmpFile.FullName, text);
                using (var stream = File.OpenRead(tmpFile.FullName))
                {
                    // If the markup root is not a FrameworkElement, the cast yields null and the
                    // next line throws.
                    FrameworkElement fe = XamlReader.Load(stream) as FrameworkElement;
                    fe.HorizontalAlignment = HorizontalAlignment.Center;
                    fe.VerticalAlignment = VerticalAlignment.Center;
                    Grid grid = new Grid()
                    {
                        Background = Brushes.White,
                        Height = 576,
                        Width = 576
                    };
                    grid.Children.Add(fe);
                    grid.Measure(new Size(grid.Width, grid.Height));
                    // The grid is arranged at the element's desired size from the origin, not at
                    // its full 576 by 576.
                    grid.Arrange(new Rect(new Point(0, 0), fe.DesiredSize));
                    WindowsUtils.SaveToFile(grid, 254, 254, fileName);
                }
            }
        }
    }
}
