/*
 * Implements the receipt-printer interface as a printer that always fails. Each of its six print
 * methods throws an ApplicationException carrying the one message given at construction, so any
 * attempt to print a receipt gives the caller the same error instead of output.
 */
using System;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal class ExceptionPrinterReceiptPrinter : IReceiptPrinter
    {
        /// <summary>
        /// Set once in the constructor and shared by every method. A null value still produces an
        /// exception, which then carries the default ApplicationException message.
        /// </summary>
        private readonly string message;
        public ExceptionPrinterReceiptPrinter(string message)
        {
            this.message = message;
        }

        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            // Nothing is printed or logged before the throw, so all handling is left to the
            // caller.
            throw new ApplicationException(message);
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            throw new ApplicationException(message);
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            throw new ApplicationException(message);
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            throw new ApplicationException(message);
        }

        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            throw new ApplicationException(message);
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            throw new ApplicationException(message);
        }
    }
}
