/*
 * Prints receipt text that is XAML markup on a named print queue. WPF elements need an STA thread,
 * so PrintText works on the calling thread when it is STA. Otherwise it starts a background STA
 * thread and does not wait for it. The markup is read through a temporary file, empty parts are
 * collapsed, and the element is sized to the printable area before PrintVisual. A static lock lets
 * one print run at a time, and errors are logged rather than thrown.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    class XamlTextPrinter : TextPrinter
    {
        private static readonly object syncObject = new object();
        private readonly string printerName;

        public XamlTextPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        public override string EncodeText(string str)
        {
            // & is escaped first, because escaping it later would also hit the entities made for
            // the other characters; for example, < would end up as &amp;lt;.
            return str.Replace("&", "&amp;")
                      .Replace("<", "&lt;")
                      .Replace(">", "&gt;")
                      .Replace("\"", "&quot;")
                      .Replace("'", "&apos;");
        }

        public override string LineSeparator => "<LineBreak />";

        public override void PrintText(string text)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                DoPrintText(text);
                return;
            }

            // A background thread does not keep the process alive, so a print still running at
            // exit is cut off. The caller gets no completion or error signal from this path.
            var thread = new Thread(() => DoPrintText(text))
            {
                IsBackground = true
            };

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void DoPrintText(string text)
        {
            lock (syncObject)
            {
                try
                {
                    using (var tempFile = new TemporaryContext())
                    {
                        var file = tempFile.GetFile();
                        File.WriteAllText(file.FullName, text);
                        using (var fStream = File.OpenRead(file.FullName))
                        {
                            var element = XamlReader.Load(fStream) as FrameworkElement;

                            HideNullContainers(element);

                            var pdlg = new System.Windows.Controls.PrintDialog();
                            pdlg.PrintQueue = PrintingUtils.GetPrintQueueByFullName(printerName);
                            // Setting the width before Measure makes layout use the page width,
                            // and Arrange then applies the measured size from the top-left corner.
                            element.Width = pdlg.PrintableAreaWidth;
                            element.Measure(new Size(pdlg.PrintableAreaWidth, pdlg.PrintableAreaHeight));
                            element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));
                            pdlg.PrintVisual(element, "Receipt");
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(this).Error(e);
                }
            }
        }

        /// <summary>
        /// Collapses visual children tagged with the string "@" and TextBlocks whose text is null
        /// or empty, so they take no space on the printed receipt.
        /// </summary>
        internal static void HideNullContainers(FrameworkElement element)
        {
            foreach (var reference in element.GetVisualChildren<FrameworkElement>())
            {
                if (reference.Tag as string == "@")
                {
                    reference.Visibility = Visibility.Collapsed;
                }
            }

            foreach (var reference in element.GetVisualChildren<TextBlock>())
            {
                if (reference.Text.IsNullOrEmpty())
                {
                    reference.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
