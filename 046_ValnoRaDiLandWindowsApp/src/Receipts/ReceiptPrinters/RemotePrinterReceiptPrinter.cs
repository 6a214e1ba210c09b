/*
 * Implements the receipt-printer interface by delegation. Each supported receipt kind, including
 * the transaction-completed receipt, is passed with its parameters and order XML to the server
 * method of the same name, and the server alone produces the output. The two unlock receipts have
 * no server counterpart here and throw NotSupportedException. The injected server is the only
 * state the methods share.
 */
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
    /// <summary>
    /// Forwards receipt requests to the DiLand server, logging the order XML first; server
    /// exceptions are not caught here and reach the caller.
    /// </summary>
    internal class RemotePrinterReceiptPrinter : IReceiptPrinter
    {
        /// <summary>
        /// Used by every forwarding method. A null server is accepted here and only fails on the
        /// first forward, with a NullReferenceException.
        /// </summary>
        private readonly IDiLandServer server;

        public RemotePrinterReceiptPrinter(IDiLandServer server)
        {
            this.server = server;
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
            Logger.Info(orderReceiptElement);
            // Forwarding follows logging, so the order XML is in the log even when the server call
            // throws.
            server.PrintOrderEnvelopeReceipt(receiptParameters, orderReceiptElement);
        }

        public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            Logger.Info(orderReceiptElement);
            server.PrintOrderProcessConfirmationReceipt(receiptParameters, orderReceiptElement, price);
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            // Fails immediately, without logging or contacting the server.
            throw new System.NotSupportedException();
        }

        public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
        {
            throw new System.NotSupportedException();
        }

        public void  PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            Logger.Info(orderReceiptElement);
            server.PrintOrderSummaryReceipt(receiptParameters, orderReceiptElement);
        }

        public void PrintSumUpTransactionCompletedReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
        {
            Logger.Info(orderReceiptElement);
            // Uses the same log-then-forward order as the other order receipts.
            server.PrintSumUpTransactionCompletedReceipt(receiptParameters, orderReceiptElement);
        }

        public void PrintTestReceipt(ReceiptParameters receiptParameters)
        {
            // The test receipt carries no order XML, so nothing is logged.
            server.PrintTestReceipt(receiptParameters);
        }
        #endregion Public methods
    }
}
