/*
 * Prints the order summary through an external ticket program; every other receipt kind does
 * nothing. When the ini value EnableTicket is exactly "TRUE", the order XML is parsed, service-fee
 * lines are set aside and the remaining lines are split into pages of three. For each page a
 * temporary ini file is rebuilt with row, order and ticket sections, the registry progress value
 * is written, and the external program is started with the page's order number, followed by fixed
 * waits. XML, registry and process errors are not caught and reach the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ValnoRa.Base.Collections;
using ValnoRa.Base.IO;
using ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using Microsoft.Win32;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal class TicketPrintReceiptPrinter : IReceiptPrinter
    {
        public TicketPrintReceiptPrinter()
        {
            this.Logger = LogManager.GetLogger(this);
        }

        protected Logger Logger { get; private set; }

        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
        }

        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            var iniFile = new IniReader(@"c:\zero\ini\zero.ini");
            var enableTicket = iniFile.ReadString("zero", "EnableTicket", string.Empty);
            // The comparison is exact and case-sensitive, so "true" or a missing key leaves the
            // summary unprinted, before any logging or parsing.
            if (!enableTicket.Equals("TRUE"))
            {
                return;
            }
            Logger.Info(orderReceiptElement);
            var ticketPrintExe = new FileInfoEx(@"c:\zero\exes\TicketPrint.exe");
            var orderElement = XElement.Parse(orderReceiptElement);
            var orderPrice = XLinqUtils.GetAttributeDecimalValueOrDefault(orderElement, "Price", 0);
            decimal ticketPrice = 0;
            // Holds (envelope, line) pairs so each row can still read its envelope's Number. The
            // page size of 3 caps the number of rows per ticket.
            var chunkList = new PaginatedList<Tuple<XElement, XElement>>();
            chunkList.PageSize = 3;
            foreach (var env in orderElement.Descendants("Envelope"))
            {
                foreach (var line in env.Descendants("Line"))
                {
                    // Service-fee lines never become rows. If several exist, the Price of the last
                    // one read wins.
                    if (XLinqUtils.GetAttributeValueOrDefault(line, "IsServiceFee", "0").Equals("1"))
                    {
                        ticketPrice = XLinqUtils.GetAttributeDecimalValueOrDefault(line, "Price", 0);
                        continue;
                    }
                    chunkList.Add(new Tuple<XElement, XElement>(env, line));
                }
            }
            for (int pageNumber = 1; pageNumber <= chunkList.PageCount; pageNumber++)
            {
                string orderNumber = XLinqUtils.GetAttributeValueOrDefault(orderElement, "DailyNumber", string.Empty);
                // Only multi-page orders get a suffix. Seven ordinary lines give three pages
                // printed as "12/1", "12/2" and "12/3" for DailyNumber 12, while one to three
                // lines print as plain "12".
                if (chunkList.PageCount > 1) orderNumber += "/" + pageNumber;

                // GetPageRange takes a zero-based index, hence pageNumber - 1 inside the one-based
                // loop.
                var pageRange = chunkList.GetPageRange(pageNumber - 1);

                var tempIniFile = new FileInfoEx(@"c:\zero\temp\order_tmp.ini");
                // Deleting the file first stops rows from surviving into the next page; a one-row
                // last page would otherwise still carry row2 and row3 from the page before.
                tempIniFile.SafeDelete();

                var tmpIni = new IniReader(tempIniFile.FullName);

                int rowNumber = 0;
                foreach (var tupleItem in pageRange)
                {
                    var envelopeElement = tupleItem.Item1;
                    var lineElement = tupleItem.Item2;

                    // Quantity defaults to 1 when absent. Non-numeric text makes int.Parse throw,
                    // and 0 makes the next division throw DivideByZeroException.
                    int quantity = int.Parse(XLinqUtils.GetAttributeValueOrDefault(lineElement, "Quantity", "1"));
                    // Price holds the line total, so the unit price is derived from it: Price 25
                    // with Quantity 2 gives 12.5, written as "12.5000".
                    decimal unitPrice = XLinqUtils.GetAttributeDecimalValueOrDefault(lineElement, "Price", 0) / Convert.ToDecimal(quantity);
                    string product = XLinqUtils.GetAttributeValueOrDefault(lineElement, "Product", string.Empty);
                    string envelope = XLinqUtils.GetAttributeValueOrDefault(envelopeElement, "Number", string.Empty);

                    UpdateLine1AndLine2(ref product, ref envelope);

                    rowNumber++;
                    string rowSectionName = "row" + rowNumber;
                    tmpIni.Write(rowSectionName, "qty", FormatDecimal(Convert.ToDecimal(quantity)));
                    tmpIni.Write(rowSectionName, "priceX1", FormatDecimal(unitPrice));
                    tmpIni.Write(rowSectionName, "descr", product);
                    tmpIni.Write(rowSectionName, "Envelope", envelope);
                }

                tmpIni.Write("order", "ordernr", orderNumber);
                tmpIni.Write("order", "language", iniFile.ReadString("zero", "language", "en"));
                tmpIni.Write("order", "phone", XLinqUtils.GetAttributeValueOrDefault(orderElement, "EndUserPhone", string.Empty));
                tmpIni.Write("order", "customer", XLinqUtils.GetAttributeValueOrDefault(orderElement, "EndUserName", string.Empty));
                tmpIni.Write("order", "email", string.Empty);

                tmpIni.Write("order", "service", "YPR");
                tmpIni.Write("order", "payment_type", "normal");

                tmpIni.Write("ticket", "numrows", rowNumber.ToString());
                // Only the last page carries the service fee (when above zero) and the order
                // total, so earlier pages show rows without totals.
                if (pageNumber == chunkList.PageCount)
                {
                    if (ticketPrice > 0) tmpIni.Write("ticket", "fix", FormatDecimal(ticketPrice));
                    tmpIni.Write("order", "total", FormatDecimal(orderPrice));
                }

                UpdateOrderProgr();

                var process = Process.Start(ticketPrintExe.FullName, orderNumber);
                process.WaitForExit(6000);
                // Each page waits up to 6 seconds for the program to exit without terminating it,
                // then pauses another 7 seconds, so every page adds at least 7 seconds to the
                // call.
                Thread.Sleep(7000);
            }
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
        }

        /// <summary>
        /// Always writes four decimals with a period, whatever the machine culture: 2 becomes
        /// "2.0000" and 1.23456 rounds to "1.2346".
        /// </summary>
        private string FormatDecimal(decimal value)
        {
            var nfi = new NumberFormatInfo();
            nfi.NumberDecimalDigits = 4;
            nfi.NumberDecimalSeparator = ".";
            return value.ToString("0.0000", nfi);
        }

        private void UpdateLine1AndLine2(ref string product, ref string envelope)
        {
            // Shortens the product text with ordered substring replacements. " x " collapses to
            // "x", the localized finish words become G, M or L, and "The " and " cm" are removed,
            // so "20 x 30 cm" becomes "20x30". The envelope argument is passed back unchanged.
            product = product.Replace(" x ", "x");
            product = product.Replace(LocManager.GetString("S_Texts_Glossy"), "G");
            product = product.Replace(LocManager.GetString("S_Texts_Matte"), "M");
            product = product.Replace(LocManager.GetString("S_Texts_Luster"), "L");
            product = product.Replace("ALU Poster", "ALUPoster");
            product = product.Replace("The ", "");
            product = product.Replace(" cm", "");
        }

        private void UpdateOrderProgr()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zero\Config", true))
            {
                if (key != null)
                {
                    var settings = Settings.GetSettings();
                    // Formats the day with two digits and the daily number minus one with three
                    // digits: day 5 and number 42 give "05-041". If the registry key is missing,
                    // nothing is written.
                    string orderProgr = string.Format("{0:00}-{1:000}", settings.LastOrderDay, settings.LastOrderDailyNumber - 1);
                    key.SetValue("OrderProgr", orderProgr);
                }
            }
        }
    }
}
