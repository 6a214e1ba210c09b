/*
 * Turns an envelope into printer queue documents for a Windows printer. GetGroups walks the sorted
 * order lines and merges lines that share channel, channel parameter (compared case-insensitively)
 * and paper type, queueing their pages to print. ProcessOrderEnvelope then creates one
 * PrinterQueueDocument per group in the envelope's unit of work. Each document targets the
 * profile's printer and carries the group's pages in queue order, unprinted and numbered from 0.
 */
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter
{
    internal class WindowsPrinterProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        #region Constructors

        public WindowsPrinterProcessOrderEnvelopeJob(object orderEnvelopeKey) :
            base(orderEnvelopeKey)
        {
        }

        #endregion Constructors

        #region Methods

        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
        {
            WindowsPrinterOutputProfile outputProfile = (WindowsPrinterOutputProfile)orderEnvelope.OutputProfile;

            foreach (WindowsPrinterPrintGroup g in GetGroups(orderEnvelope))
            {
                // The document is tied to the group's first order line, even when later lines
                // contributed pages.
                Domain.PrinterQueueDocument document = new PrinterQueueDocument(orderEnvelope.UnitOfWork, typeof(WindowsPrinterPrinterQueueDocumentPrinter), outputProfile.PrinterName, string.Empty, g.OrderLine);

                int iPageInPrintGroup = 0;
                // Copies the queue in FIFO order, so positions follow the sorted order lines and
                // each line's page order.
                var sortedGroupPages = g.Pages.ToList();
                foreach (OrderPage p in sortedGroupPages)
                {
                    Domain.PrinterQueueDocumentPage page = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                    {
                        OrderPage = p,
                        Position = iPageInPrintGroup++,
                        Printed = false
                    };
                    document.Pages.Add(page);
                }
            }
        }

        private List<WindowsPrinterPrintGroup> GetGroups(OrderEnvelope orderEnvelope)
        {
            List<WindowsPrinterPrintGroup> groups = new List<WindowsPrinterPrintGroup>();

            foreach (var orderLine in orderEnvelope.GetSortedOrderLines())
            {
                // Linear search over existing groups: lines A (channel 1, glossy), B (channel 2)
                // and C (channel 1, glossy) give two groups, the first holding A's pages then C's.
                WindowsPrinterPrintGroup group = groups.Where(
                    x => x.Channel == orderLine.OutputProfileChannel &&
                    string.Equals(x.Parameter, orderLine.OutputProfileChannelParameter, StringComparison.OrdinalIgnoreCase) &&
                    x.PaperType == orderLine.PaperType).FirstOrDefault();

                if (group == null)
                {
                    group = new WindowsPrinterPrintGroup(orderLine);
                    groups.Add(group);
                }

                foreach (var page in orderLine.GetQueueOfPagesToPrint(false))
                    group.Pages.Enqueue(page);
            }

            return groups;
        }

        #endregion Methods

        #region NestedTypes

        /// <summary>
        /// Grouping key taken from the first line that opened the group; later matching lines only
        /// append pages.
        /// </summary>
        private class WindowsPrinterPrintGroup
        {
            #region Constructors

            public WindowsPrinterPrintGroup(OrderLine orderLine)
            {
                OrderLine = orderLine;
                Channel = orderLine.OutputProfileChannel;
                Parameter = orderLine.OutputProfileChannelParameter;
                PaperType = orderLine.PaperType;
                Pages = new Queue<OrderPage>();
            }

            #endregion Constructors

            #region Properties

            public OutputProfileChannel Channel
            {
                get;
                private set;
            }

            public OrderLine OrderLine
            {
                get;
                private set;
            }

            public Queue<OrderPage> Pages
            {
                get;
                private set;
            }

            public PaperType PaperType
            {
                get;
                private set;
            }

            public string Parameter
            {
                get;
                private set;
            }

            #endregion Properties
        }

        #endregion NestedTypes
    }
}
