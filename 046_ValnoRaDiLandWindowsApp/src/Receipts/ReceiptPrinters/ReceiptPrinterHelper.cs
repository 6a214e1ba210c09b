/*
 * Turns order data into barcode images for receipts. Two builders parse the order receipt XML and
 * walk every Line under every Envelope to build a text payload: a GS1 DataMatrix string of
 * bracketed application identifiers joined by <FNC1>, or a comma-separated QR string. Three
 * encoders write a linear barcode, a GS1 DataMatrix or a QR image to a file path. The encoders log
 * every exception instead of throwing it, so a caller cannot assume the file exists afterwards;
 * the builders let XML parse errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BarcodeLib;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;
using System.Drawing;
using System.Threading;
using System.Xml.Linq;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal static class ReceiptPrinterHelper
    {
        public static void EncodeBarcodeToFile(string data, TYPE encodeType, string outPath, Logger logger, bool includeLabel = true)
        {
            try
            {
                using (var barcode = new Barcode())
                {
                    barcode.EncodedType = encodeType;
                    // Labels start switched off for every type. Only EAN13 turns them back on, and
                    // only when includeLabel is true, using an 18-point Courier New font; for
                    // other types includeLabel has no effect.
                    barcode.IncludeLabel = false;
                    if (encodeType == TYPE.EAN13)
                    {
                        barcode.IncludeLabel = includeLabel;
                        barcode.LabelFont = new Font("Courier New", 18);
                    }

                    using (var image = barcode.Encode(encodeType, data))
                    {
                        image.Save(outPath);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures such as data that is invalid for the chosen type, or a path that cannot
                // be written, are logged and swallowed.
                logger.Error(e);
            }
        }

        public static void EncodeGS1DataMatrixBarcodeToFile(string data, string outPath, Logger logger)
        {
            try
            {
                // The event lets the calling thread wait for the worker. It is disposed when this
                // block ends, possibly while the worker is still running.
                using (var finished = new ManualResetEvent(false))
                {
                    var thread = new Thread(new ThreadStart(delegate
                    {
                        try
                        {
                            // CurrentDispatcher creates a dispatcher for the new thread, and
                            // Invoke runs the delegate synchronously on that same thread. The
                            // export and the logging therefore finish before the finally block
                            // signals.
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                            {
                                using (var activeBarcode = new ActiveBarcodeForm())
                                {
                                    activeBarcode.ExportBarcode(BARCODELib.TypeConstants.CODEGS1DATAMATRIX, data, outPath, 400, 400);
                                }
                                logger.Info(data);
                            }));
                        }
                        catch (Exception e)
                        {
                            logger.Error(e);
                        }
                        finally
                        {
                            try
                            {
                                finished.Set();
                            }
                            catch (ObjectDisposedException)
                            {
                                // The caller stopped waiting and already released the event.
                            }
                        }
                    }));

                    // The export component gets a dedicated STA thread. The apartment state has to
                    // be set before Start, because it cannot be changed once the thread runs.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Waits at most 5000 ms and ignores the result. On timeout the method returns
                    // normally while the worker may still be writing the file.
                    finished.WaitOne(5000);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        public static void EncodeQRCodeToFile(string data, string outPath, Logger logger)
        {
            try
            {
                var qrcodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
                // Uses the lowest error-correction level, L, which keeps the symbol smallest for a
                // given payload; a scale of 10 enlarges each module.
                qrcodeEncoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.L;
                qrcodeEncoder.QRCodeScale = 10;
                qrcodeEncoder.QRCodeVersion = 0;  // auto detection
                using (var qr_encode_bmp = qrcodeEncoder.Encode(data))
                {
                    qr_encode_bmp.Save(outPath);
                }
                // The payload is logged only after a successful save; on failure the error is
                // logged instead.
                logger.Info(data);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        public static string GetGS1DataMatrixDataFromOrderReceiptElement(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            // Maps each distinct GS1DataMatrix240 value to the sum of Quantity over every line
            // carrying it, across all envelopes. A missing Quantity adds 0.
            var codeDictionary = new Dictionary<string, int>();
            var valueList = new List<KeyValuePair<string, string>>();

            var doc = XElement.Parse(orderReceiptElement);
            foreach (var env in doc.Descendants("Envelope"))
            {
                foreach (var line in env.Descendants("Line"))
                {
                    var gs1DataMatrix240 = XLinqUtils.GetAttributeValueOrDefault(line, "GS1DataMatrix240", string.Empty);
                    var quantity = XLinqUtils.GetAttributeValueOrDefault(line, "Quantity", 0);
                    if (gs1DataMatrix240.HasContent())
                    {
                        if (!codeDictionary.ContainsKey(gs1DataMatrix240))
                        {
                            codeDictionary[gs1DataMatrix240] = 0;
                        }
                        codeDictionary[gs1DataMatrix240] += quantity;
                    }
                }
            }

            // If no line has a code, null is returned rather than an empty string, so a caller can
            // tell "no barcode" apart from an empty payload.
            if (codeDictionary.Count == 0)
            {
                return null;
            }

            // The optional 91 element comes from the receipt parameters and, when present, is
            // always the first element.
            if (receiptParameters.GS1DataMatrix91.HasContent())
            {
                valueList.Add(new KeyValuePair<string, string>("91", receiptParameters.GS1DataMatrix91));
            }

            foreach (var codePair in codeDictionary)
            {
                valueList.Add(new KeyValuePair<string, string>("240", codePair.Key));
                valueList.Add(new KeyValuePair<string, string>("30", codePair.Value.ToString()));
            }

            var sb = new StringBuilder();
            foreach (var pair in valueList)
            {
                // The separator goes only between elements. Example: parameter 91 of "A1" plus two
                // lines with code "K7" and quantities 2 and 3 give
                // "(91)A1<FNC1>(240)K7<FNC1>(30)5".
                if (sb.Length > 0)
                {
                    sb.Append("<FNC1>");
                }
                sb.AppendFormat("({0}){1}", pair.Key, pair.Value);
            }

            return sb.ToString();
        }

        public static string GetQRCodeDataFromOrderReceiptElement(string orderReceiptElement)
        {
            // A fixed number format with two decimals, a period and no grouping, so 1234.5 becomes
            // "1234.50" under any machine culture.
            var nf = new System.Globalization.NumberFormatInfo();
            nf.NumberDecimalDigits = 2;
            nf.NumberDecimalSeparator = ".";
            nf.NumberGroupSeparator = string.Empty;

            var orderLines = new List<string>();
            var doc = XElement.Parse(orderReceiptElement);
            foreach (var env in doc.Descendants("Envelope"))
            {
                foreach (var line in env.Descendants("Line"))
                {
                    var lineList = new List<string>();
                    lineList.Add(XLinqUtils.GetAttributeValueOrDefault(line, "Category", string.Empty));
                    lineList.Add(XLinqUtils.GetAttributeValueOrDefault(line, "EanCode", string.Empty));
                    lineList.Add(XLinqUtils.GetAttributeValueOrDefault(line, "ProductName", string.Empty));
                    lineList.Add(XLinqUtils.GetAttributeValueOrDefault(line, "PaperType", string.Empty));
                    lineList.Add(XLinqUtils.GetAttributeValueOrDefault(line, "Quantity", string.Empty));
                    lineList.Add(XLinqUtils.GetAttributeDecimalValueOrDefault(line, "VatAmount", 0).ToString("N", nf));
                    lineList.Add(XLinqUtils.GetAttributeDecimalValueOrDefault(line, "Price", 0).ToString("N", nf));

                    // Empty text fields are left out, which shifts the positions of later fields.
                    // The two amounts always format to at least "0.00", so they are never left
                    // out.
                    orderLines.Add(string.Join(",", lineList.Where(x => x.HasContent()).ToArray()));
                }
            }

            var headerList = new List<string>();
            headerList.Add(XLinqUtils.GetAttributeDecimalValueOrDefault(doc, "Price", 0).ToString("N", nf));

            orderLines.Add(string.Join(",", headerList.ToArray()));

            // Line segments are joined by two commas and the order total comes last. Example: one
            // line with Category "C", no EanCode, ProductName "P", PaperType "G", Quantity "2",
            // VatAmount 1.5 and Price 10, in an order priced 10, gives
            // "C,P,G,2,1.50,10.00,,10.00".
            return string.Join(",,", orderLines.ToArray());
        }
    }
}
