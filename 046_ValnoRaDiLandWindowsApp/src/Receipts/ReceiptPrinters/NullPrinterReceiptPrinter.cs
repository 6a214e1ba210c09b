/*
 * Supplies a receipt printer whose seven methods, including the transaction-completed receipt, are
 * all empty. Any receipt request completes silently, with no output, no logging and no exception,
 * regardless of its arguments.
 */
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    class NullPrinterReceiptPrinter : IReceiptPrinter
    {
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

        /// <summary>
        /// Empty like the others, so a transaction-completed receipt is dropped without trace when
        /// this printer is in use.
        /// </summary>
        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
        }
    }
}
