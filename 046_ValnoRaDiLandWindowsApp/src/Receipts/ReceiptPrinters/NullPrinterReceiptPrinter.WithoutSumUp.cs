/*
 * Implements the receipt-printer interface with methods that do nothing. Every print request
 * returns at once without output, logging or error, whatever its arguments, so callers can keep
 * the same call sequence when nothing should be printed.
 */
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal class NullPrinterReceiptPrinter : IReceiptPrinter
    {
        /// <summary>
        /// Arguments are never read, so null parameters or malformed order XML pass through without
        /// effect.
        /// </summary>
        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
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
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
        }
    }
}
