/*
 * Contract for receipt output with one method per receipt kind. Every method takes
 * ReceiptParameters, six of the seven also take an order or envelope element string, and the
 * confirmation and unlock-code receipts also take a price.
 */
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
	public interface IReceiptPrinter
	{
		void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement);

		void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price);

		void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement);

		void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price);

		void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement);

		void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement);

		void PrintTestReceipt(ReceiptParameters receiptParameters);
	}
}
