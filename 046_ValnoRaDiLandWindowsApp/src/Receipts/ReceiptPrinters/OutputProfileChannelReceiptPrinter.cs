/*
 * Turns order receipt XML into a printed receipt by sending it through the photo-order pipeline
 * rather than to a printer driver. A public print method picks a XAML template and supplies a
 * callback that fills it. PrintReceipt makes sure that work runs on an STA thread. DoPrintReceipt,
 * under a lock shared by every instance, then loads the template, runs the callback and hands the
 * filled panel to PrintElement. PrintElement translates the text placeholders, renders the panel
 * to a PNG and files it as a one-image system order for the given output profile channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Logging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using System.Xml.Linq;
using BarcodeLib;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    /// <summary>
    /// Prints each receipt as an image order line on one output profile channel, identified by its
    /// key.
    /// </summary>
    class OutputProfileChannelReceiptPrinter : IReceiptPrinter
    {
        /// <summary>
        /// Selects which type-specific block BuildOrderReceipt adds after the shared header, totals
        /// and product rows.
        /// </summary>
        private enum OrderReceiptType
        {
            OrderSummary,
            UnlockByBarcode,
            UnlockByCode,
            SumUpTransactionCompleted
        }

        /// <summary>
        /// Keeps label/value pairs in insertion order and allows repeated keys, which a dictionary
        /// would reject; the three receipt parameter lines may share the same value.
        /// </summary>
        public class ListWithDuplicates : List<KeyValuePair<string, string>>
        {
            public void Add(string key, string value)
            {
                var element = new KeyValuePair<string, string>(key, value);
                Add(element);
            }
        }

        /// <summary>
        /// Supplies temporary files for the barcode, QR and EAN images that BuildOrderReceipt loads
        /// into the template.
        /// </summary>
        readonly TemporaryContext temporaryContext = new TemporaryContext();
        readonly string language;
        readonly Logger logger;
        readonly int outputProfileChannelKey;
        readonly DirectoryInfoEx receiptsDirectory;
        /// <summary>
        /// Static, so receipts from every printer instance are built and submitted one at a time.
        /// </summary>
        static readonly object locker = new object();

        public OutputProfileChannelReceiptPrinter(int outputProfileChannelKey, string receiptsDirectory, string language)
        {
            this.outputProfileChannelKey = outputProfileChannelKey;
            this.receiptsDirectory = new DirectoryInfoEx(receiptsDirectory, true);
            this.language = language;

            logger = LogManager.GetLogger(this);
        }

        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            return;
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            return;
        }

        /// <summary>
        /// Each order receipt method uses the same Generic.xaml template and differs only in the
        /// receipt type passed to BuildOrderReceipt.
        /// </summary>
        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            PrintReceipt("Generic.xaml", grid => BuildOrderReceipt(grid, receiptParameters, orderReceiptElement, OrderReceiptType.UnlockByBarcode));
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            PrintReceipt("Generic.xaml", grid => BuildOrderReceipt(grid, receiptParameters, orderReceiptElement, OrderReceiptType.UnlockByCode));
        }

        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            PrintReceipt("Generic.xaml", grid => BuildOrderReceipt(grid, receiptParameters, orderReceiptElement, OrderReceiptType.OrderSummary));
        }

        /// <summary>
        /// WPF elements can only be created and rendered on an STA thread, so work that arrives
        /// from any other thread is moved to a new one.
        /// </summary>
        public void PrintReceipt(string fileName, Action<Grid> buildReceiptElement)
        {
            // On the STA path the call blocks and any exception reaches the caller.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                DoPrintReceipt(fileName, buildReceiptElement);
            else
            {
                // On this path the method returns at once. Failures are only logged, and a
                // background thread does not keep the process alive.
                var thread = new Thread(delegate()
                {
                    try
                    {
                        DoPrintReceipt(fileName, buildReceiptElement);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(this).Error(ex);
                    }
                })
                { IsBackground = true };
                // The apartment state has to be set before Start, or it cannot be changed.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            PrintReceipt("Generic.xaml", grid => BuildOrderReceipt(grid, receiptParameters, orderEnvelopeElement, OrderReceiptType.SumUpTransactionCompleted));
        }

        /// <summary>
        /// Prints Test.xaml exactly as loaded. Its text is still translated in PrintElement.
        /// </summary>
        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            PrintReceipt("Test.xaml", delegate(Grid grid)
            {
                return;
            });
        }

        /// <summary>
        /// Places the text in the grid's last row, so the caller must add a RowDefinition first.
        /// </summary>
        private void AddText(Grid grid, string text, int column, bool alignOnRight)
        {
            var textBlock = new TextBlock
            {
                Text = text,
                Padding = new Thickness(5)
            };
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, column);
            Grid.SetRow(textBlock, grid.RowDefinitions.Count-1);
            if (alignOnRight)
                textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        }

        /// <summary>
        /// Fills the named parts of Generic.xaml from the receipt XML. Apart from the GS1 image,
        /// every part it looks up is used without a null check, so the template must define them.
        /// Keys such as "S_Total" are written as raw placeholders and replaced later by Translate.
        /// </summary>
        private void BuildOrderReceipt(Grid grid, ReceiptParameters receiptParameters, string orderReceiptElement, OrderReceiptType receiptType)
        {
            var partReceiptParameters = grid.FindName("PART_ReceiptParameters") as Grid;
            var partGrid = grid.FindName("PART_Grid") as Grid;
            var partDetails = grid.FindName("PART_Details") as Grid;
            var partTotals = grid.FindName("PART_Totals") as Grid;
            var qrCodeImage = grid.FindName("QRCodeImage") as Image;
            var barcodeImage = grid.FindName("BarcodeImage") as Image;
            var gs1DataMatrixBarcodeImage = grid.FindName("GS1DataMatrixBarcodeImage") as Image;
            var logoImage = grid.FindName("LogoImage") as Image;
            var partProductEanCodes = grid.FindName("PART_ProductEanCodes") as Panel;

            ((TextBlock)grid.FindName("Footer")).Text = receiptParameters.Footer;
            // The product name column takes the remaining width, and quantity, unit price and
            // price size to their content.
            partGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            partGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            partGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            partGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            // The XML must be well formed, or Parse throws before anything is added. Missing
            // attributes fall back to empty strings or 0.
            var orderReceipt = XElement.Parse(orderReceiptElement);
            var solnovexBarcode = orderReceipt.GetAttributeValueOrDefault("SolnovexBarcode", string.Empty);
            var hasSolnovexBarcode = StringUtils.HasContent(solnovexBarcode);
            var barcode = orderReceipt.GetAttributeValueOrDefault("Barcode", string.Empty);
            var unlockCode = orderReceipt.GetAttributeValueOrDefault("UnlockCode", string.Empty);
            var sumUpTransactionCode = orderReceipt.GetAttributeValueOrDefault("SumUpTransactionCode", string.Empty);
            var number = orderReceipt.GetAttributeValueOrDefault("Number", string.Empty);
            var customerName = orderReceipt.GetAttributeValueOrDefault("EndUserName", string.Empty);
            var customerPhone = orderReceipt.GetAttributeValueOrDefault("EndUserPhone", string.Empty);
            var vatAmount = orderReceipt.GetAttributeDecimalValueOrDefault("VatAmount", 0);
            var priceWithoutVat = orderReceipt.GetAttributeDecimalValueOrDefault("PriceWithoutVat", 0);
            var totalPrice = orderReceipt.GetAttributeDecimalValueOrDefault("Price", 0);
            // Each parameter line is added as a label with a single-space value, so it occupies
            // the label column.
            var info = new ListWithDuplicates();
            info.Add(receiptParameters.Title, " ");
            info.Add(receiptParameters.DescriptionLine1, " ");
            info.Add(receiptParameters.DescriptionLine2, " ");
            PutInfoInGrid(info, partReceiptParameters);
            var totals = new ListWithDuplicates();
            // VAT and net price rows appear only when the VAT is positive. With VatAmount 0, only
            // the total row is shown.
            if (vatAmount > 0)
            {
                totals.Add("S_VatAmount", vatAmount.ToString("C"));
                totals.Add("S_PriceWithoutVat", priceWithoutVat.ToString("C"));
            }
            totals.Add("S_TotalPrice", totalPrice.ToString("C"));
            PutInfoInGrid(totals, partTotals);
            // Date and time are taken when the receipt is built, not from the order XML.
            var details = new ListWithDuplicates();
            details.Add("S_Order", number);
            details.Add("S_Date", DateTime.Now.ToShortDateString());
            details.Add("S_Time", DateTime.Now.ToShortTimeString());
            details.Add("S_Customer", customerName);
            details.Add("S_Phone", customerPhone);
            PutInfoInGrid(details, partDetails);
            // Header row of placeholders for the product table; each product line below adds its
            // own row.
            partGrid.RowDefinitions.Add(new RowDefinition());
            AddText(partGrid, "S_Product", 0, false);
            AddText(partGrid, "S_Quantity", 1, true);
            AddText(partGrid, "S_UnitPrice", 2, true);
            AddText(partGrid, "S_Price", 3, true);

            // The logo stays in its template state unless the receipt logo file exists.
            if (DiLandApp.Core.FileSystemEntries.ReceiptLogoFile.Exists)
            {
                logoImage.Source = ImagingUtils.GetBitmapImageOrNull(DiLandApp.Core.FileSystemEntries.ReceiptLogoFile.FullName, true);
                logoImage.Visibility = System.Windows.Visibility.Visible;
            }

            // Descendants searches at any depth, so Line elements nested under an Envelope are
            // found even when they are not direct children.
            foreach (var xEnvelope in orderReceipt.Descendants("Envelope"))
            {
                var envelopeNumber = xEnvelope.GetAttributeValueOrDefault("Number", string.Empty);

                foreach (var xLine in xEnvelope.Descendants("Line"))
                {
                    var productCategory = xLine.GetAttributeValueOrDefault("Category", string.Empty);
                    var productName = xLine.GetAttributeValueOrDefault("Product", string.Empty);
                    var productCode = xLine.GetAttributeValueOrDefault("ProductCode", string.Empty);
                    // The name must match a BarcodeLib TYPE member, since Enum.Parse throws on
                    // unknown names.
                    var eanCodeType = xLine.GetAttributeValueOrDefault("BarcodeType", "EAN13");
                    var eanCode = xLine.GetAttributeValueOrDefault("EanCode", string.Empty);
                    var quantity = xLine.GetAttributeValueOrDefault("Quantity", string.Empty);
                    var price = xLine.GetAttributeDecimalValueOrDefault("Price", 0);
                    var unitPrice = xLine.GetAttributeDecimalValueOrDefault("UnitPrice", 0);
                    var shippingCost = xLine.GetAttributeDecimalValueOrDefault("ShippingCost", 0);

                    // Per-product barcodes are only produced for order summaries.
                    if (StringUtils.HasContent(eanCode) && receiptType == OrderReceiptType.OrderSummary)
                    {
                        var tempEanFile = temporaryContext.GetFile();
                        ReceiptPrinterHelper.EncodeBarcodeToFile(eanCode, (TYPE)Enum.Parse(typeof(TYPE), eanCodeType), tempEanFile.FullName, logger, true);
                        // The barcode file is encoded even when EanCodes is off, but it is only
                        // shown when the flag is set and the file was written.
                        if (tempEanFile.Exists && receiptParameters.EanCodes)
                        {
                            partProductEanCodes.Visibility = System.Windows.Visibility.Visible;
                            partProductEanCodes.Children.Add(
                                new Image
                                {
                                    Height = 45,
                                    Source = ImagingUtils.GetBitmapImageOrNull(tempEanFile.FullName, true),
                                    Margin = new Thickness(0, 0, 0, 2)
                                }
                            );
                            partProductEanCodes.Children.Add(
                                new TextBlock
                                {
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    Text = "S_Quantity: " + quantity.ToString(),
                                    FontSize = 9,
                                    Margin = new Thickness(0, 0, 0, 6)
                                }
                            );
                        }
                    }

                    partGrid.RowDefinitions.Add(new RowDefinition());
                    // Trim drops the leading space when there is no category. For example,
                    // Category "" and Product "Mug" give " Mug", which becomes "Mug".
                    AddText(partGrid, (productCategory + " " + productName).Trim(), 0, false);
                    AddText(partGrid, quantity, 1, true);
                    AddText(partGrid, unitPrice.ToString("C"), 2, true);
                    AddText(partGrid, price.ToString("C"), 3, true);
                }
            }

            // Exactly one of the branches below runs, chosen by receiptType.
            if (receiptType == OrderReceiptType.OrderSummary)
            {
                if (receiptParameters.QRCode)
                {
                    var tempFile = temporaryContext.GetFile();
                    var qrCodeData = ReceiptPrinterHelper.GetQRCodeDataFromOrderReceiptElement(orderReceiptElement);
                    ReceiptPrinterHelper.EncodeQRCodeToFile(qrCodeData, tempFile.FullName, logger);

                    // The QR image stays collapsed when encoding produced no file.
                    qrCodeImage.Visibility = System.Windows.Visibility.Collapsed;
                    if (tempFile.Exists)
                    {
                        qrCodeImage.Source = ImagingUtils.GetBitmapImageOrNull(tempFile.FullName, true);
                        qrCodeImage.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                if (receiptParameters.GS1DataMatrix)
                {
                    var tempFile = temporaryContext.GetFile();
                    var gs1DataMatrixData = ReceiptPrinterHelper.GetGS1DataMatrixDataFromOrderReceiptElement(receiptParameters, orderReceiptElement);
                    // An empty GS1 payload skips encoding entirely. The image is also skipped when
                    // the template has no GS1DataMatrixBarcodeImage.
                    if (StringUtils.HasContent(gs1DataMatrixData))
                    {
                        ReceiptPrinterHelper.EncodeGS1DataMatrixBarcodeToFile(gs1DataMatrixData, tempFile.FullName, logger);
                        if (tempFile.Exists && gs1DataMatrixBarcodeImage != null)
                        {
                            gs1DataMatrixBarcodeImage.Source = ImagingUtils.GetBitmapImageOrNull(tempFile.FullName, true);
                            gs1DataMatrixBarcodeImage.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }
            else if (receiptType == OrderReceiptType.UnlockByBarcode)
            {
                // Encodes the order's Barcode attribute as EAN13 and shows the container only if
                // the image file was written.
                var tempFile = temporaryContext.GetFile();
                ReceiptPrinterHelper.EncodeBarcodeToFile(barcode, TYPE.EAN13, tempFile.FullName, logger, true);
                if (tempFile.Exists)
                {
                    barcodeImage.Source = ImagingUtils.GetBitmapImageOrNull(tempFile.FullName, true);
                    ((FrameworkElement)grid.FindName("UnlockByBarcodeContainer")).Visibility = System.Windows.Visibility.Visible;
                }
            }
            else if (receiptType == OrderReceiptType.UnlockByCode)
            {
                // Uses the same EAN13 barcode as UnlockByBarcode and also shows the unlock code
                // text, again only when the image file exists.
                var tempFile = temporaryContext.GetFile();
                ReceiptPrinterHelper.EncodeBarcodeToFile(barcode, TYPE.EAN13, tempFile.FullName, logger, true);
                if (tempFile.Exists)
                {
                    barcodeImage.Source = ImagingUtils.GetBitmapImageOrNull(tempFile.FullName, true);
                    ((FrameworkElement)grid.FindName("UnlockByCodeContainer")).Visibility = System.Windows.Visibility.Visible;
                    ((TextBlock)grid.FindName("UnlockCode")).Text = unlockCode;
                }
            }
            else if (receiptType == OrderReceiptType.SumUpTransactionCompleted)
            {
                ((FrameworkElement)grid.FindName("SumUpTransactionCodeContainer")).Visibility = System.Windows.Visibility.Visible;
                ((TextBlock)grid.FindName("SumUpTransactionCode")).Text = sumUpTransactionCode;
            }
        }

        /// <summary>
        /// The lock covers loading, building and submitting, so orders and images of concurrent
        /// receipts do not interleave.
        /// </summary>
        private void DoPrintReceipt(string fileName, Action<Grid> buildReceiptElement)
        {
            lock(locker)
            {
                var grid = GetElement<Grid>(fileName);
                buildReceiptElement(grid);
                PrintElement(grid);
            }
        }

        /// <summary>
        /// Each call parses the template file again, so every receipt gets a fresh element tree it
        /// can change freely.
        /// </summary>
        private T GetElement<T>(string fileName)
        {
            var file = receiptsDirectory.GetChildFile(fileName);
            using (var stream = File.OpenRead(file.FullName))
            {
                return (T)System.Windows.Markup.XamlReader.Load(stream);
            }
        }

        /// <summary>
        /// Submits the receipt as a processed system order whose only line prints the rendered PNG
        /// on this printer's channel.
        /// </summary>
        private void PrintElement(Panel receipt)
        {
            // Translation must happen before rendering, or the placeholder keys would be printed.
            Translate(receipt);

            // This local context holds only the rendered PNG and is disposed at the end of the
            // method.
            var temporaryContext = new TemporaryContext();
            var printFile = temporaryContext.GetFile();
            using (var unitOfWork = new UnitOfWork())
            {
                var order = new Order(unitOfWork);
                order.PriceList = Settings.GetSettings(unitOfWork).DefaultPriceList;
                order.Status = OrderStatus.Created;
                order.Number = DomainHelper.GenerateNewOrderNumber();
                order.Date = DateTime.Now;
                order.IsSystem = true;
                order.FullImagesDirectory.Require();

                var channel = unitOfWork.GetObjectByKey<OutputProfileChannel>(outputProfileChannelKey);
                var profile = channel.OutputProfile;

                // One of the default price list's print products must use this channel as its
                // default output channel. The line's product and channel come from that product.
                var printProduct = DomainHelper.GetPrintProducts(unitOfWork, order.PriceList).FirstOrDefault(x => x.DefaultOutputProfileChannel == channel);

                // Passes the channel's maximum width and height together with a 3:2 size to
                // SizeUtils.GetAdjustedSize, and the result fixes the panel size before rendering.
                var dimension = SizeUtils.GetAdjustedSize(new Size(channel.MaxWidth, channel.MaxHeight), new Size(3, 2));
                receipt.Background = Brushes.White;
                receipt.Width = dimension.Width;
                receipt.Height = dimension.Height;
                // Renders at 600 by 600 resolution. The file must be copied into the order's image
                // directory before the temporary context removes it.
                WindowsUtils.SaveToFileAsPng(receipt, 600, 600, printFile.FullName);
                printFile.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(printFile.Name).FullName);

                // The line takes the first paper type the product offers.
                var line = new OrderLine(unitOfWork)
                {
                    Product = printProduct,
                    OutputProfileChannel = printProduct.DefaultOutputProfileChannel,
                    PaperType = printProduct.GetPaperTypes().First(),
                };

                // The image is recorded at its full pixel size without cropping, at position 0.
                var imageSize = ImagingUtils.GetImageSizeInPixel(printFile.FullName);
                line.Images.Add(new OrderImageOrderLineImage(unitOfWork)
                {
                    FileName = printFile.Name,
                    Position = 0,
                    OriginalFileName = printFile.Name,
                    Width = (int)imageSize.Width,
                    Height = (int)imageSize.Height,
                    ApplyCrop = false
                });

                order.Lines.Add(line);

                // Creates one page for the line before the order is processed and committed.
                printProduct.CreatePages(line, 1, null, ValnoRa.DiLand.Library.Jobs.CompositionPreparationMode.Auto);
                order.Process();
                unitOfWork.CommitChanges();
            }

            // Woken only after the commit, so the queue and order processor can see the new order.
            DiLandApp.Core.PrinterQueue.WakeUp();
            DiLandApp.Core.OrderProcessor.WakeUp();
            temporaryContext.Dispose();
        }

        /// <summary>
        /// Adds a label/value row for each pair. Pairs whose value fails the IsNullOrEmpty check
        /// get no row.
        /// </summary>
        private void PutInfoInGrid(ListWithDuplicates info, Grid grid)
        {
            foreach (var element in info)
            {
                if (!element.Value.IsNullOrEmpty())
                {
                    grid.RowDefinitions.Add(new RowDefinition());
                    AddText(grid, element.Key, 0, false);
                    AddText(grid, element.Value, 1, false);
                }
            }
        }

        /// <summary>
        /// Replaces placeholder keys in every TextBlock with texts from Texts.txt in the parent of
        /// the receipts directory. Nothing is translated when that file is missing.
        /// </summary>
        private void Translate(FrameworkElement element)
        {
            var textsPropsFile = receiptsDirectory.Parent.GetChildFile("Texts.txt");
            if (textsPropsFile != null && textsPropsFile.Exists)
            {
                var props = new Props(textsPropsFile.FullName);
                // Languages are applied in order: the configured one, then "en", then "it". A key
                // the first language leaves untouched can still be replaced by a later one, while
                // keys already replaced are gone.
                foreach (var lang in new[] { language, "en", "it" })
                {
                        if (!string.IsNullOrEmpty(lang))
                        {
                            foreach (var textBlock in element.GetVisualChildren<TextBlock>())
                            {
                                // Longer keys are replaced first, so "S_PriceWithoutVat" is
                                // replaced whole before "S_Price" could rewrite its first seven
                                // characters.
                                foreach (var p in props.GetProperties(lang).OrderByDescending(x => x.Key.Length))
                                {
                                    if (!string.IsNullOrEmpty(textBlock.Text))
                                        textBlock.Text = textBlock.Text.Replace(p.Key, p.Value);
                                }
                            }
                        }
                }
            }
        }
    }
}
