/*
 * Prints XAML markup as a receipt by rendering it to an image and drawing that image onto one
 * printed page with GDI+ printing. PrintText sets up a PrintDocument whose page handler turns the
 * millimetre settings into printer pixels, works out the drawing area, and asks ProduceImage for a
 * JPEG of the markup in a temporary file. ProduceImage runs the WPF rendering on an STA thread,
 * and DoProduceImage sets a wait handle when it finishes so the page handler can go on. EncodeText
 * escapes text for embedding in that markup.
 */
using System;
using System.Linq;
using ValnoRa.Base.Logging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Imaging;
using System.Drawing.Printing;
using System.Threading;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    class XamlGdiPlusTextPrinter : TextPrinter
    {
        private readonly string printerName;
        private readonly int marginInMm;
        private readonly int maxWidthInMm;
        private readonly int additionalBottomInMm;

        public XamlGdiPlusTextPrinter(string printerName, int marginInMm = 3, int maxWidthInMm = 80, int additionalBottomInMm = 20)
        {
            this.printerName = printerName;
            this.marginInMm = marginInMm;
            // A width of zero or less falls back to 80 mm; margin and bottom values are kept as
            // passed.
            this.maxWidthInMm = maxWidthInMm > 0 ? maxWidthInMm : 80;
            this.additionalBottomInMm = additionalBottomInMm;
        }

        public override string EncodeText(string str)
        {
            // The ampersand is replaced first so the entities added by the later replacements are
            // not escaped again: "<" becomes "&lt;", not "&amp;lt;".
            return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        public override void PrintText(string text)
        {
            using (var pd = new System.Drawing.Printing.PrintDocument())
            {
                // StandardPrintController prints without the default printing status dialog.
                pd.PrintController = new StandardPrintController();
                pd.PrinterSettings.PrinterName = printerName;
                pd.PrintPage += delegate(object sender, PrintPageEventArgs e)
                {
                    using (var tmpContext = new TemporaryContext())
                    {
                        var tmpFile = tmpContext.GetFile();

                        var resX = e.PageSettings.PrinterResolution.X;
                        var resY = e.PageSettings.PrinterResolution.Y;

                        // Millimetres divided by 10 give the centimetres ConvertCmToPixel expects;
                        // all three sizes use the horizontal resolution.
                        var margin = (int)MeasureUtils.ConvertCmToPixel(marginInMm / 10.0, resX);
                        var bottom = (int)MeasureUtils.ConvertCmToPixel(additionalBottomInMm / 10.0, resX);
                        var maxWidth = (int)MeasureUtils.ConvertCmToPixel(maxWidthInMm / 10.0, resX);

                        //we need units to be in pixels
                        e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;

                        System.Drawing.Rectangle margins = e.PageBounds;

                        //Sets area based on the percentage of paper selected by user.
                        margins.X = Convert.ToInt32(((resX * margins.X) / 100.0));
                        // PageBounds is in hundredths of an inch, so multiplying by dots per inch
                        // and dividing by 100 gives pixels: a 315 wide page at 203 dpi becomes 315
                        // * 203 / 100 = 639 pixels.
                        margins.Y = Convert.ToInt32(((resY * margins.Y) / 100.0));
                        margins.Width = Convert.ToInt32(((resX * margins.Width) / 100.0));
                        margins.Height = Convert.ToInt32(((resY * margins.Height) / 100.0));

                        // A negative inflate moves X and Y inward by the margin and shrinks width
                        // and height by twice the margin.
                        margins.Inflate(-1 * margin, -1 * margin);
                        // The width is capped so a wider sheet still gets a receipt no wider than
                        // maxWidthInMm.
                        margins.Width = Math.Min(maxWidth, margins.Width);

                        var waitHandle = new ManualResetEvent(false);
                        // The printable width in printer pixels is converted with resX into the
                        // units used for WPF layout.
                        ProduceImage(text, tmpFile.FullName, (int)MeasureUtils.ConvertPixelToPx(margins.Width, resX), waitHandle);
                        // The wait lasts at most 10 seconds; after that the image file is opened
                        // whether or not rendering has finished.
                        waitHandle.WaitOne(TimeSpan.FromSeconds(10));
                        waitHandle.Dispose();

                        using (var img = System.Drawing.Image.FromFile(tmpFile.FullName))
                        {
                            e.Graphics.DrawImage(img, margins.X, margins.Y, img.Width, img.Height);
                        }
                    }
                    // Only one page is printed, however tall the image is.
                    e.HasMorePages = false;
                };
                pd.Print();
            }
        }

        private void DoProduceImage(string text, string path, int width, EventWaitHandle waitHandle)
        {
            using (var tmpContext = new TemporaryContext())
            {
                try
                {
                    var tmpFile = tmpContext.GetFile();

                    System.IO.File.WriteAllText(tmpFile.FullName, text);

                    using (var fs = System.IO.File.OpenRead(tmpFile.FullName))
                    {
                        var el = XamlReader.Load(fs) as FrameworkElement;
                        el.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        el.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        // The white grid gives the saved image an opaque background; its height of
                        // 960 only bounds the measure pass.
                        var actual = new Grid { Background = Brushes.White, Height = 960, Width = width };
                        XamlTextPrinter.HideNullContainers(el);
                        actual.Children.Add(el);
                        actual.Measure(new Size(actual.Width, actual.Height));
                        // Arranging at the element's desired size makes the saved bitmap cover
                        // just the content.
                        actual.Arrange(new Rect(new Point(0, 0), el.DesiredSize));

                        //we need 254 resolution ... the same as thermal printers
                        //otherwise the images scale doesn't match
                        ValnoRa.Base.WindowsUtils.SaveToFileAsPng(actual, 254, 254, path);

                        using (var image = ImagingUtils.OpenImage(path))
                        {
                            // Cropping trims the blank border, then the PNG at the same path is
                            // overwritten as a JPEG at quality 90.
                            image.AutoCrop();
                            image.Save(path, ImageFileFormat.Jpg, 90);
                        }
                    }
                }
                finally
                {
                    // The handle is set even when loading or saving throws, so the waiting page
                    // handler is released without running out the full timeout.
                    waitHandle.Set();
                }
            }
        }

        private void ProduceImage(string text, string path, int width, EventWaitHandle waitHandle)
        {
            // WPF elements must be created and rendered on an STA thread, so a new one is started
            // when the caller's thread is not STA.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                DoProduceImage(text, path, width, waitHandle);
            }
            else
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        DoProduceImage(text, path, width, waitHandle);
                    }
                    catch (Exception e)
                    {
                        // Errors on the rendering thread are logged and not rethrown; the wait
                        // handle has already been set by DoProduceImage.
                        LogManager.GetLogger(this).Error(e);
                    }
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }
    }
}
