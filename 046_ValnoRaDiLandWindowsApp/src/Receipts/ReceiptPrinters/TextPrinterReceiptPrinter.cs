using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters;
using ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    /// <summary>
    /// Prints each receipt from the template of its kind in the skin directory (OrderSummary.txt,
    /// Test.txt, ...), written in the text printer's own format. A {{Name}} placeholder takes the
    /// receipt parameter or the receipt element attribute of that name (Price, Margin and Language
    /// too, S_ keys their translation), encoded for the printer; a kind without a template is not
    /// printed.
    /// </summary>
    internal class TextPrinterReceiptPrinter : IReceiptPrinter
    {
        private readonly TextPrinter textPrinter;
        private readonly ITextFormatter textFormatter;
        private readonly DirectoryInfoEx skinDirectory;
        private readonly int margin;
        private readonly string language;
        private readonly Logger logger;

        public TextPrinterReceiptPrinter(TextPrinter textPrinter, ITextFormatter textFormatter, string skinDirectory, int margin, string language)
        {
            this.textPrinter = textPrinter;
            this.textFormatter = textFormatter;
            this.skinDirectory = new DirectoryInfoEx(skinDirectory, false);
            this.margin = margin;
            this.language = language;
            logger = LogManager.GetLogger(this);
        }

        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            Print("OrderEnvelope", receiptParameters, orderEnvelopeElement, null);
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            Print("OrderProcessConfirmation", receiptParameters, orderReceiptElement, price);
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            Print("OrderProcessUnlockBarcode", receiptParameters, orderReceiptElement, null);
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            Print("OrderProcessUnlockCode", receiptParameters, orderReceiptElement, price);
        }

        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            Print("OrderSummary", receiptParameters, orderReceiptElement, null);
        }

        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            Print("SumUpTransactionCompleted", receiptParameters, orderEnvelopeElement, null);
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            Print("Test", receiptParameters, null, null);
        }

        private void Print(string kind, ReceiptParameters receiptParameters, string element, decimal? price)
        {
            var template = skinDirectory.GetChildFile(kind + ".txt");
            if (!template.Exists)
            {
                logger.Info("No receipt template: " + template.FullName);
                return;
            }

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Margin", margin.ToString(CultureInfo.InvariantCulture) },
                { "Language", language }
            };
            if (receiptParameters != null)
            {
                foreach (var property in typeof(ReceiptParameters).GetProperties())
                {
                    values[property.Name] = Convert.ToString(property.GetValue(receiptParameters, null), CultureInfo.CurrentCulture);
                }
            }
            if (!string.IsNullOrEmpty(element))
            {
                foreach (var attribute in XElement.Parse(element).Attributes())
                {
                    values[attribute.Name.LocalName] = attribute.Value;
                }
            }
            if (price.HasValue)
            {
                values["Price"] = price.Value.ToString("N2", CultureInfo.CurrentCulture);
            }

            var text = Regex.Replace(template.ReadAllText(), @"\{\{(\w+)\}\}", match =>
            {
                var name = match.Groups[1].Value;
                string value;
                if (!values.TryGetValue(name, out value))
                {
                    value = name.StartsWith("S_", StringComparison.Ordinal) ? LocManager.GetString(name) : string.Empty;
                }
                var lines = (value ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                return string.Join(textPrinter.LineSeparator, lines.Select(textPrinter.EncodeText));
            });

            if (textFormatter != null)
            {
                text = textFormatter.GetFormattedText(text);
            }
            textPrinter.PrintText(text);
        }
    }
}
