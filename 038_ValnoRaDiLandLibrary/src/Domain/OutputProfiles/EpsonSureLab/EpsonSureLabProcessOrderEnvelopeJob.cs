/*
 * Turns each order line of an envelope into a PrinterQueueDocument aimed at the profile's printer,
 * printed through EpsonSureLabPrinterQueueDocumentPrinter. Each document holds one page per order
 * page still to print. Every object is created in the envelope's unit of work, and nothing is
 * committed in this class.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
    class EpsonSureLabProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        public EpsonSureLabProcessOrderEnvelopeJob(Object orderEnvelopeKey)
            : base(orderEnvelopeKey)
        {
        }

        protected override void ProcessOrderEnvelope(
            OrderEnvelope orderEnvelope)
        {
            // Throws InvalidCastException if the envelope's profile is of a different type.
            var outputProfile = (EpsonSureLabOutputProfile)orderEnvelope.OutputProfile;


            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                var outputProfileChannel = (EpsonSureLabOutputProfileChannel)
                                           orderLine.OutputProfileChannel;

                var queueDocument = new PrinterQueueDocument(
                    orderEnvelope.UnitOfWork,
                    typeof(EpsonSureLabPrinterQueueDocumentPrinter),
                    outputProfile.PrinterName,
                    String.Empty,
                    orderLine);

                // Positions restart at 0 for each order line; a three-page line gets 0, 1 and 2.
                var pageIndex = 0;

                var queueOfPages = orderLine.GetQueueOfPagesToPrint(false);

                foreach (var orderPage in queueOfPages)
                {
                    var queueDocPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                        {
                            OrderPage = orderPage, 
                            Position = pageIndex++,
                            Printed = false
                        };
                    // Copies the queue position back to the order page so both stay in the same
                    // order.
                    orderPage.Position = queueDocPage.Position;
                    queueDocument.Pages.Add(queueDocPage);
                }

                // Set even when the line had no pages to queue.
                orderLine.ProcessedThroughtDocuments = true;
            }
        }
    }
}
