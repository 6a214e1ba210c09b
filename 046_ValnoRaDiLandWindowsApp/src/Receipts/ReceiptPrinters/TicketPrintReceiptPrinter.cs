/*
 * Handles only the order summary receipt; the other six methods are empty. When the ini file's
 * EnableTicket value is exactly "TRUE", the order XML is parsed, service-fee lines are held back
 * and the remaining (envelope, line) pairs are paged three at a time. Each page becomes a freshly
 * written temporary ini file of rows plus order and ticket sections, the registry progress value
 * is refreshed, and the external program is launched with the page's number string. No exception
 * is caught, so XML, registry and process failures reach the caller.
 */
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using Microsoft.Win32;
using Org.Mentalis.Files;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Collections;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal class TicketPrintReceiptPrinter : IReceiptPrinter
    {
        public TicketPrintReceiptPrinter()
        {
            this.Logger = LogManager.GetLogger(this);
        }

        protected Logger Logger
        {
            get;
            private set;
        }


        #region Public methods

        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            //not supported
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            //not supported
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            //not supported
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            //not supported
        }

        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            var iniZero = new IniReader(@"c:\zero\ini\zero.ini");
            // Case-sensitive exact match. Any other value, including an absent key, returns before
            // the order XML is logged or parsed.
            if (!iniZero.ReadString("zero", "EnableTicket", string.Empty).Equals("TRUE"))
            {
                //no ticket print
                return;
            }
            Logger.Info(orderReceiptElement);
            var ticketPrint = new FileInfoEx(@"c:\zero\exes\TicketPrint.exe");
            var order = XElement.Parse(orderReceiptElement);
            // The order-level Price is kept for the total on the last page; a missing attribute
            // gives 0.
            var price = XLinqUtils.GetAttributeDecimalValueOrDefault(order, "Price", 0);
            var servicefee = 0m;
            //we need to make sure that there are no more than 3 lines
            //otherwise the printout is all fucked up
            var pages = new ValnoRa.Base.Collections.PaginatedList<Tuple<XElement,XElement>>();
            pages.PageSize = 3;
            foreach (var env in order.Descendants("Envelope"))
            {
                foreach (var line in env.Descendants("Line"))
                {
                    if(XLinqUtils.GetAttributeValueOrDefault(line, "IsServiceFee", "0").Equals("1"))
                    {
                        // A fee line never becomes a row. With more than one fee line, the last
                        // Price read is kept.
                        servicefee = XLinqUtils.GetAttributeDecimalValueOrDefault(line, "Price", 0);
                    }
                    else
                    {
                        pages.Add(new Tuple<XElement,XElement>(env, line));
                    }
                }
            }
            //process each page
            for (var pageInd = 1; pageInd <= pages.PageCount; pageInd++)
            {
                var number = XLinqUtils.GetAttributeValueOrDefault(order, "DailyNumber", string.Empty);
                if(pages.PageCount > 1)
                {
                    // The suffix is the one-based page index. DailyNumber 7 with four ordinary
                    // lines gives two tickets: "7/1" with three rows and "7/2" with one.
                    number += "/" + pageInd;
                }
                 
                var itemPage = pages.GetPageRange(pageInd-1);

                //Create Ini
                var orderFile = new FileInfoEx(@"c:\zero\temp\order_tmp.ini");
                // Deleting the previous file keeps its leftover sections, such as row2 and row3
                // from a three-row page, out of a shorter page.
                orderFile.SafeDelete();
                var orderIni = new IniReader(orderFile.FullName);
                var rowInd = 0;
                foreach (var item in itemPage)
                {
                    var envelope = item.Item1;
                    var line = item.Item2;
                    // An absent Quantity means 1. Text that is not an integer throws
                    // FormatException, and 0 throws DivideByZeroException on the next line.
                    var qty = int.Parse(XLinqUtils.GetAttributeValueOrDefault(line, "Quantity", "1"));
                    // Per-unit price from the line total: Price 30 over qty 4 is 7.5, stored as
                    // "7.5000".
                    var priceX1 = XLinqUtils.GetAttributeDecimalValueOrDefault(line, "Price", 0) / Convert.ToDecimal(qty);
                    string product = XLinqUtils.GetAttributeValueOrDefault(line, "Product", string.Empty);
                    string envelopeNumber = XLinqUtils.GetAttributeValueOrDefault(envelope, "Number", string.Empty);
                    UpdateLine1AndLine2(ref product, ref envelopeNumber);
                    rowInd++;
                    var row_prefix = "row" + rowInd;
                    orderIni.Write(row_prefix, "qty", FormatDecimal(Convert.ToDecimal(qty)));
                    orderIni.Write(row_prefix, "priceX1", FormatDecimal(priceX1));
                    orderIni.Write(row_prefix, "descr", product);
                    orderIni.Write(row_prefix, "Envelope", envelopeNumber);
                }
                orderIni.Write("order", "ordernr", number);
                orderIni.Write("order", "language", iniZero.ReadString("zero", "language", "en"));
                orderIni.Write("order", "phone", XLinqUtils.GetAttributeValueOrDefault(order, "EndUserPhone", string.Empty));
                orderIni.Write("order", "customer", XLinqUtils.GetAttributeValueOrDefault(order, "EndUserName", string.Empty));
                orderIni.Write("order", "email", string.Empty);
                orderIni.Write("order", "service", "YPR");
                orderIni.Write("order", "payment_type", "normal");
                // numrows counts only the rows written for this page, from 1 to 3.
                orderIni.Write("ticket", "numrows", rowInd.ToString());

                // Earlier pages omit fix and total, so the fee and the order total appear once, on
                // the final ticket.
                if (pageInd == pages.PageCount)//last page printed
                {
                    if (servicefee > 0)
                    {
                        orderIni.Write("ticket", "fix", FormatDecimal(servicefee));
                    }
                    orderIni.Write("order", "total", FormatDecimal(price));            
                }
                //Increment Order progr
                UpdateOrderProgr();

                //Execute external exe to open ini file
                var process = Process.Start(ticketPrint.FullName, number);
                // The wait is capped at 6000 ms, and a program still running afterwards is not
                // stopped.
                process.WaitForExit(6000);
                //Delay needed for dll : bc client app pass processing of order to next one
                Thread.Sleep(7000);
            }
        }

        /// <summary>
        /// Empty, so a transaction-completed receipt produces no ticket.
        /// </summary>
        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            //not supported
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            //not supported
        }
        #endregion Public methods

        private string FormatDecimal(decimal value)
        {
            var nf = new System.Globalization.NumberFormatInfo();
            nf.NumberDecimalDigits = 4;
            nf.NumberDecimalSeparator = ".";
            //optherwise some mistakes
            //20 pour 1.999999999999 tout en un ephrase au lieu de 2 x 10 xxx
            return (value).ToString("0.0000", nf);
        }

        private void UpdateLine1AndLine2(ref string product, ref string envelope)
        {
            // Replacements run in order on the product text. " x " becomes "x", the strings for
            // S_Texts_Glossy, S_Texts_Matte and S_Texts_Luster become G, M and L, "ALU Poster"
            // loses its space, and "The " and " cm" are dropped. The envelope text comes back as
            // it went in.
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
            // The key is opened writable under HKEY_LOCAL_MACHINE. When it does not exist, nothing
            // is written and no error is raised.
            using (var productRoot = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zero\Config", true))
            {
                if (productRoot != null)
                {
                    var settings = Settings.GetSettings();
                    // Two-digit day and three-digit daily number minus one: day 9 with
                    // LastOrderDailyNumber 15 gives "09-014".
                    var transaction = string.Format("{0:00}-{1:000}", settings.LastOrderDay, (settings.LastOrderDailyNumber - 1));
                    productRoot.SetValue("OrderProgr",transaction);
                }
            }
        }
    }
}
