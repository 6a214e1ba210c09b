/*
 * Base for printers of a queue document. Each instance takes a logger from LogManager in its
 * constructor, subclasses must implement PrintDocument, and the assign, before and after hooks do
 * nothing unless overridden.
 */
using System;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain {

    internal abstract class PrinterQueueDocumentPrinter {

        protected Logger Logger { get; set; }

        public PrinterQueueDocumentPrinter() {
            Logger = LogManager.GetLogger(this);
        }

        public virtual void AssignDocument(PrinterQueueDocument document) { }

        public abstract void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed);

        public virtual void OnAfterPrintDocument() { }

        public virtual void OnBeforePrintDocument() { }

    }
}
