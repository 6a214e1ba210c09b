/*
 * Implements IReceiptPrinter so that every one of its seven print methods throws an
 * ApplicationException carrying the message fixed at construction. Callers that print through it
 * get that exception instead of any receipt. The only shared state is the stored message.
 */
using ValnoRa.DiLand.Library.Components;
namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal class ExceptionPrinterReceiptPrinter : IReceiptPrinter
    {
        #region --- Private Members ---
        /// <summary>
        /// Set once by the constructor and reused unchanged for every thrown exception; the
        /// constructor does not reject a null value.
        /// </summary>
        private readonly string message;
        #endregion --- Private Members ---
        #region --- Constructors ---
        public ExceptionPrinterReceiptPrinter(string message)
        {
            this.message = message;
        }
        #endregion --- Constructors ---
        #region --- IReceiptPrinter ---
        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            // The receipt parameters and element text are ignored, and the exception is raised
            // before anything is printed.
            throw new System.ApplicationException(message);
        }
        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            throw new System.ApplicationException(message);

        }
        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            throw new System.ApplicationException(message);
        }
        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            throw new System.ApplicationException(message);
        }
        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            throw new System.ApplicationException(message);
        }
        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
        {
            throw new System.ApplicationException(message);
        }
        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            // Even a test print fails with the same stored message.
            throw new System.ApplicationException(message);
        }
        #endregion --- IReceiptPrinter ---
    }
}
