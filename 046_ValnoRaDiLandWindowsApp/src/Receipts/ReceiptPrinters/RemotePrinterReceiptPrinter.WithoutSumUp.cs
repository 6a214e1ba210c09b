/*
 * Receipt printer that delegates to an IDiLandServer. Envelope, confirmation and summary receipts
 * are logged as order XML at Info level and then forwarded unchanged. The test receipt is
 * forwarded without logging, and the two unlock receipts are refused with NotSupportedException.
 * Exceptions from the server are not caught.
 */
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    internal class RemotePrinterReceiptPrinter : IReceiptPrinter
    {
        private readonly IDiLandServer server;
        public RemotePrinterReceiptPrinter(IDiLandServer server)
        {
            this.server = server;
            this.Logger = LogManager.GetLogger(this);
        }

        protected Logger Logger { get; private set; }

        public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            // Logging comes before forwarding, so the XML is recorded even when the server call
            // then fails.
            Logger.Info(orderReceiptElement);
            server.PrintOrderEnvelopeReceipt(receiptParameters, orderReceiptElement);
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            Logger.Info(orderReceiptElement);
            server.PrintOrderProcessConfirmationReceipt(receiptParameters, orderReceiptElement, price);
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            // This method is never supposed to be executed
            throw new System.NotSupportedException();
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            // This method is never supposed to be executed
            throw new System.NotSupportedException();
        }

        public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            Logger.Info(orderReceiptElement);
            server.PrintOrderSummaryReceipt(receiptParameters, orderReceiptElement);
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            // Only the receipt parameters go to the server, and nothing is logged for a test
            // print.
            server.PrintTestReceipt(receiptParameters);
        }
    }
}
