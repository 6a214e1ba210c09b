using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BarcodeLib;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal static class ReceiptPrinterHelper
    {
        /// <summary>
        /// Failures are logged and swallowed, so the caller never learns that no image was written
        /// to outPath.
        /// </summary>
        public static void EncodeBarcodeToFile(string data, TYPE encodeType, string outPath, Logger logger)
        {
            try
            {
                using (Barcode barcode = new Barcode())
                {
                    barcode.EncodedType = encodeType;
                    barcode.IncludeLabel = false;
                    // The label is turned off first, so the saved image holds only the bars.
                    using (var encodedImage = barcode.Encode(encodeType, data))
                    {
                        encodedImage.Save(outPath);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed; a missing file at outPath is the only sign of failure.
        /// </summary>
        public static void EncodeQRCodeToFile(string data, string outPath, Logger logger)
        {
            try
            {
                ThoughtWorks.QRCode.Codec.QRCodeEncoder qrCodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
                // Level L is the lowest error correction, which keeps the symbol as small as
                // possible for a given payload.
                qrCodeEncoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.L;
                qrCodeEncoder.QRCodeScale = 10;

                using (var encodedImage = qrCodeEncoder.Encode(data))
                {
                    encodedImage.Save(outPath);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Builds a comma-separated payload with one record per envelope line and the order total
        /// as the last record. Records are joined by ",,", so an order with one line gives
        /// "Cat,Ean,Name,Paper,2,0.50,3.00,,3.00".
        /// </summary>
        public static string GetQRCodeDataFromOrderReceiptElement(string orderReceiptElement)
        {
            // The separator is fixed to "." so amounts read the same whatever the machine culture.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalDigits = 2;
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            List<string> envLines = new List<string>();
            var doc = XElement.Parse(orderReceiptElement);
            foreach (XElement envElement in doc.Descendants("Envelope"))
            {
                foreach (XElement lineElement in envElement.Descendants("Line"))
                {
                    var values = new List<string>();
                    values.Add(XLinqUtils.GetAttributeValueOrDefault(lineElement, "Category", string.Empty));
                    values.Add(XLinqUtils.GetAttributeValueOrDefault(lineElement, "EanCode", string.Empty));
                    values.Add(XLinqUtils.GetAttributeValueOrDefault(lineElement, "ProductName", string.Empty));
                    values.Add(XLinqUtils.GetAttributeValueOrDefault(lineElement, "PaperType", string.Empty));
                    values.Add(XLinqUtils.GetAttributeValueOrDefault(lineElement, "Quantity", string.Empty));
                    values.Add(XLinqUtils.GetAttributeDecimalValueOrDefault(lineElement, "VatAmount", 0).ToString("N", nfi));
                    values.Add(XLinqUtils.GetAttributeDecimalValueOrDefault(lineElement, "Price", 0).ToString("N", nfi));
                    // Empty attributes are dropped rather than left as blank fields, so field
                    // positions shift when one is missing.
                    envLines.Add(string.Join(",", values.Where(x => x.HasContent()).ToArray()));
                }
            }

            {
                var values = new List<string>();
                values.Add(XLinqUtils.GetAttributeDecimalValueOrDefault(doc, "Price", 0).ToString("N", nfi));
                envLines.Add(string.Join(",", values.ToArray()));
            }

            return string.Join(",,", envLines.ToArray());
        }
    }
}
