/*
 * Declares the receipt printing operations. Each takes ReceiptParameters, and the order receipts
 * also take a string element. The confirmation and unlock-code receipts additionally take a
 * decimal price.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    using ValnoRa.DiLand.Library.Components;

    /// <summary>
    /// Boritekot tartalmaz jelenleg
    /// </summary>
    internal interface IReceiptPrinter
    {
        void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement);
        void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price);
        /// <summary>
        /// Unlike the unlock-code variant below, the barcode variant takes no price.
        /// </summary>
        void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement);
        void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price);
        void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement);
        void PrintTestReceipt(ReceiptParameters receiptParameters);
    }
}
