using System;
using DevExpress.Xpo;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// The dry-lab print queue: every few seconds, and when woken, it hands each queued document to
    /// its document printer, keeps the last error on the document and purges printed documents.
    /// </summary>
    public class PrinterQueue : IntervalWorker
    {
        public static readonly PrinterQueue Instance = new PrinterQueue();

        private PrinterQueue() : base(TimeSpan.FromSeconds(5))
        {
            PrintingSyncObject = new object();
        }

        /// <summary>
        /// Raised at each pass, before the documents are handed out.
        /// </summary>
        public event EventHandler Printing;

        /// <summary>
        /// Held while a document is being printed.
        /// </summary>
        public object PrintingSyncObject { get; private set; }

        protected override void OnInvoke()
        {
            if (Printing != null)
                Printing(this, EventArgs.Empty);
            PrinterQueueDocument.PurgeDocuments();
            using (var unitOfWork = new UnitOfWork())
            {
                foreach (var document in PrinterQueueDocument.GetDocumentsToPrint(unitOfWork))
                {
                    CheckStatus();
                    if (document.OrderLine.IsPaused)
                        continue;
                    var documentPrinter = document.GetDocumentPrinter();
                    bool printed = false;
                    try
                    {
                        lock (PrintingSyncObject)
                        {
                            documentPrinter.AssignDocument(document);
                            documentPrinter.OnBeforePrintDocument();
                            try
                            {
                                documentPrinter.PrintDocument(document, CheckStatus, ref printed);
                            }
                            finally
                            {
                                documentPrinter.OnAfterPrintDocument();
                            }
                        }
                        document.LastError = null;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        document.LastError = ex.Message;
                    }
                    unitOfWork.CommitChanges();
                }
            }
        }
    }
}
