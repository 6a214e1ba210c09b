/*
 * Builds the printer queue document for an Alvovex envelope, to be printed by
 * AlvovexPrinterQueueDocumentPrinter. It adds one queue page for each page to print on every order
 * line, in the envelope's sorted line order. The document and pages are created in the envelope's
 * UnitOfWork, and the base job commits them after this method returns.
 */
using System.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using System;


namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {

    public class AlvovexProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob {

        public AlvovexProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey) { }

        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope) {
            var profile = (AlvovexOutputProfile)orderEnvelope.OutputProfile;

            var sortedOrderLines = orderEnvelope.GetSortedOrderLines();
            // First throws InvalidOperationException on an envelope with no lines, which the base
            // job's general catch records as an Error status.
            var firstOrderLine = sortedOrderLines.First();

            // The document's two names are built from the cutter type, and the second adds the
            // profile Oid, for example a cutter name followed by "_12".
            var document = new PrinterQueueDocument(orderEnvelope.UnitOfWork, typeof(AlvovexPrinterQueueDocumentPrinter), profile.CutterType.ToString(), string.Format("{0}_{1}", profile.CutterType.ToString(), profile.Oid), firstOrderLine);

            // Positions run on across all lines (0, 1, 2, …), so the printer's ordering by
            // Position keeps this envelope order.
            int myPosition = 0;
            foreach (var orderLine in sortedOrderLines) {
                var pages = orderLine.GetQueueOfPagesToPrint();

                foreach (var page in pages) {

                    var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork) {
                        OrderPage = page,
                        Position = myPosition++,
                        Printed = false,
                        PrinterDriverJobId = Guid.NewGuid().ToString()
                    };
                    document.Pages.Add(printerQueueDocumentPage);
                }
            }
        }
    }
}
