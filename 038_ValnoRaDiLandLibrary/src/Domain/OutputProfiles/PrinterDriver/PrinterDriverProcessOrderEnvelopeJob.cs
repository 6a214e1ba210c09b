/*
 * Turns an order envelope's pages into printer queue documents for
 * PrinterDriverPrinterQueueDocumentPrinter, all while holding the driver's SyncObject. If the
 * driver wants a single document, every page goes into one document for the first printer.
 * Otherwise GetGroups buckets pages by channel, channel parameter and paper type. Each bucket's
 * printers come from the parameter's printer ids or from the channel's defaults, and
 * GetQuantityPerPrinter splits the page count among them. One document is made per printer, with
 * pages dequeued in order, an optional separator sheet from CreateSeparatorElement stored as XAML,
 * and alternating duplex sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.Base;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver
{
    internal class PrinterDriverProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        public PrinterDriverProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey)
        {
        }

        /// <summary>
        /// Hands out pages round-robin: in each pass, every printer that has a matching format
        /// takes up to its PrintsPerSheet, until the total is used up. For example, with 5 pages,
        /// two printers at 2 per sheet and no separators, the result is A=3 and B=2. Every
        /// supported printer gets an entry; without separators, a printer that received nothing
        /// keeps the value 0.
        /// </summary>
        public Dictionary<PrinterDriverPrinter, int> GetQuantityPerPrinter(
            int total, 
            string formatId, 
            int minWidthInMm,
            int maxWidthInMm,
            PrinterDriverPaperType paperType, 
            ICollection<PrinterDriverPrinter> supportedPrinters,
            bool includeSeparatorPages,
            bool acceptFit
        )
        {
            var quantityPerPrinter = new Dictionary<PrinterDriverPrinter, int>();
            // One extra unit per printer reserves room for its separator sheet. For example, 5
            // pages become 7, the split is A=4 and B=3, and after removing the separators it is
            // A=3 and B=2.
            if (includeSeparatorPages) { total = total + supportedPrinters.Count; }
            foreach (var printer in supportedPrinters) { quantityPerPrinter[printer] = 0; }
            while(total > 0)
            {
                foreach (var printer in supportedPrinters)
                {
                    var format = printer.FindAvailableFormat(formatId, minWidthInMm, maxWidthInMm, paperType, acceptFit);
                    if (format != null)
                    {
                        var quantity = Math.Min(format.PrintsPerSheet, total);
                        quantityPerPrinter[printer] = quantityPerPrinter[printer] + quantity;
                        total = total - quantity;
                    }
                }
            }
            if (includeSeparatorPages)
            {
                foreach (var printer in supportedPrinters)
                {
                    // With separators, a printer that received nothing is dropped, so no document
                    // is made for it.
                    if (quantityPerPrinter[printer] > 0) { quantityPerPrinter[printer] = quantityPerPrinter[printer] - 1; }
                    else { quantityPerPrinter.Remove(printer); }
                }
            }
            return quantityPerPrinter;
        }

        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
        {
            var outputProfile = (PrinterDriverOutputProfile)orderEnvelope.OutputProfile;

            var printerDriver = outputProfile.GetPrinterDriver();
            lock (printerDriver.SyncObject)
            {
                var printers = printerDriver.GetPrinters();

                // In single-document mode, positions run on across all order lines, and the
                // document uses the first printer and the first order line. The method returns
                // before grouping, so no separator or duplex marking is added.
                if (printerDriver.CreateSinglePrinterQueueDocument)
                {
                    var orderLines = orderEnvelope.GetSortedOrderLines();
                    var firstOrderLine = orderLines.First();

                    var firstPrinter = printers.First();

                    var model = firstPrinter.Model;
                    var id = firstPrinter.Id;
                    var document = new PrinterQueueDocument(orderEnvelope.UnitOfWork, typeof(PrinterDriverPrinterQueueDocumentPrinter), model, id, firstOrderLine);
                    var position = 0;

                    foreach (var orderLine in orderLines)
                    {
                        var pages = orderLine.GetQueueOfPagesToPrint(false);
                        foreach (var page in pages)
                        {
                            var newPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = page,
                                Position = position++,
                                Printed = false,
                                PrinterDriverJobId = Guid.NewGuid().ToString()
                            };
                            document.Pages.Add(newPage);
                        }
                    }
                    return;
                }

                // Separator sheets are added only when the profile enables them and the envelope
                // has at least the configured minimum number of pages.
                var includeSeparatorPages = outputProfile.PrintOrderSeparatorPages && orderEnvelope.CountTotalPages() >= outputProfile.PrintOrderSeparatorPagesMinQuantity;
                foreach (var group in GetGroups(orderEnvelope))
                {
                    var pages = new Queue<OrderPage>(group.Pages.ToList());

                    var channel = (PrinterDriverOutputProfileChannel)group.Channel;
                    var totalQuantity = group.Pages.Count;
                    var totalPackNumber = 0;
                    var paperType = group.PaperType.ConvertToPrinterDriverPaperType();
                    var supportedPrinters = new List<PrinterDriverPrinter>();
                    // The parameter is a comma-separated list of printer ids, compared without
                    // regard to case. An id that matches a printer not supporting the channel's
                    // format is skipped, and an id that matches no printer is ignored.
                    if (StringUtils.HasContent(group.Parameter))
                    {
                        var split = group.Parameter.Split(',');
                        if (split != null && split.Length > 0)
                        {
                            foreach (var id in split)
                            {
                                foreach (var printer in printers.ToList())
                                {
                                    if (string.Equals(printer.Id, id, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (printer.Supports(channel.Format, (int)channel.MinWidthInMm, (int)channel.MaxWidthInMm, paperType, outputProfile.AcceptFit))
                                        {
                                            supportedPrinters.Add(printer);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        supportedPrinters = channel.GetDefaultPrinters(group.OrderLine.PaperType);
                    }

                    // A group that no printer can take stops the whole envelope with an exception.
                    if (supportedPrinters.Count == 0) { throw new ApplicationException("Nessuna stampante disponibile"); }
                    var quantityPerPrinter = GetQuantityPerPrinter(totalQuantity, channel.Format, (int)channel.MinWidthInMm, (int)channel.MaxWidthInMm, paperType, supportedPrinters, includeSeparatorPages, outputProfile.AcceptFit);

                    foreach (var quantityPerType in quantityPerPrinter)
                    {
                        // Numbers the documents within this group, for the "Package n / m" line on
                        // separator sheets.
                        totalPackNumber++;

                        var printer = quantityPerType.Key;
                        var model = printer.Model;
                        var id = printer.Id;
                        var document = new PrinterQueueDocument(orderEnvelope.UnitOfWork, typeof(PrinterDriverPrinterQueueDocumentPrinter), model, id, group.OrderLine);

                        var hasToDuplex = channel.IsDuplex;

                        var position = 0;
                        var quantity = quantityPerType.Value;
                        // Pages come from the group's shared queue, so each printer gets the next
                        // run of pages. Once the queue is empty, no more pages are added.
                        for (var pageIndex = 0; pageIndex < quantity; pageIndex++)
                        {
                            if (pages.Count > 0)
                            {
                                var page = pages.Dequeue();
                                var newPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = page,
                                    Position = position++,
                                    Printed = false,
                                    PrinterDriverJobId = Guid.NewGuid().ToString()
                                };
                                document.Pages.Add(newPage);
                            }
                        }

                        // The separator is the last page of each document. It has no OrderPage;
                        // its SpecialLayout XAML is rendered when the job's image is composed.
                        if (includeSeparatorPages)
                        {
                            var element = CreateSeparatorElement(orderEnvelope, quantity, totalPackNumber, quantityPerPrinter.Count);
                            var newPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = null,
                                Position = position++,
                                Printed = false,
                                PrinterDriverJobId = Guid.NewGuid().ToString(),
                                SpecialLayout = XamlUtils.ConvertObjectToString(element)
                            };
                            document.Pages.Add(newPage);
                        }

                        if (hasToDuplex)
                        {
                            // Sides alternate front and back across all of the document's pages,
                            // including the separator, and every page shares pair id 0.
                            var side = true;
                            foreach (var page in document.Pages)
                            {
                                page.IsDuplex = true;
                                page.IsFront = side;
                                page.DuplexPrintPairId = 0;
                                side = !side;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a white, padded stack of 18-point lines: order number, envelope number and end
        /// user name, then a blank line, product and quantity for each order line. The package and
        /// prints lines appear only when the group was split into more than one document.
        /// </summary>
        private FrameworkElement CreateSeparatorElement(OrderEnvelope envelope, int prints, int packNumber, int totalPacks)
        {
            var b = new Border
            {
                Background = Brushes.White,
                Padding = new Thickness(25)
            };
            var sp = new StackPanel();
            b.Child = sp;
            var size = 18d;
            sp.Children.Add(new TextBlock
            {
                Text = string.Format("Order: {0}", envelope.Order.Number),
                FontSize = size,
            });
            sp.Children.Add(new TextBlock
            {
                Text = string.Format("Envelope: {0}", envelope.Number),
                FontSize = size,
            });
            sp.Children.Add(new TextBlock
            {
                Text = string.Format("Name: {0}", envelope.Order.EndUserName),
                FontSize = size,
            });
            foreach (var line in envelope.OrderLinesInThisEnvelope)
            {
                sp.Children.Add(new TextBlock
                {
                    Text = string.Empty,
                    FontSize = size,
                });
                sp.Children.Add(new TextBlock
                {
                    Text = string.Format("Product: {0}", line.Product.Name),
                    FontSize = size,
                });
                sp.Children.Add(new TextBlock
                {
                    Text = string.Format("Q.ty: {0}", line.CountTotalPrints()),
                    FontSize = size,
                });
            }
            if (totalPacks > 1)
            {
                sp.Children.Add(new TextBlock
                {
                    Text = string.Empty,
                    FontSize = size,
                });
                sp.Children.Add(new TextBlock
                {
                    Text = string.Format("Package: {0} / {1}", packNumber, totalPacks),
                    FontSize = size,
                });
                sp.Children.Add(new TextBlock
                {
                    Text = string.Format("Prints: {0}", prints),
                    FontSize = size,
                });
            }

            return b;
        }

        /// <summary>
        /// Walks the sorted order lines and appends each line's pages to the first group with the
        /// same channel instance, the same parameter (ignoring case) and the same paper type.
        /// Otherwise it starts a new group, so each group's OrderLine is the first line that
        /// created it.
        /// </summary>
        private List<PrinterDriverPrintGroup> GetGroups(OrderEnvelope orderEnvelope)
        {
            var groups = new List<PrinterDriverPrintGroup>();
            foreach (var orderLine in orderEnvelope.GetSortedOrderLines())
            {
                var group = groups
                    .Where(x => x.Channel == orderLine.OutputProfileChannel && string.Equals(x.Parameter, orderLine.OutputProfileChannelParameter, StringComparison.OrdinalIgnoreCase) && x.PaperType == orderLine.PaperType)
                    .FirstOrDefault();
                if (group == null)
                {
                    group = new PrinterDriverPrintGroup(orderLine);
                    groups.Add(group);
                }
                foreach (var page in orderLine.GetQueueOfPagesToPrint(false))
                {
                    group.Pages.Enqueue(page);
                }
            }
            return groups;
        }

        /// <summary>
        /// Holds a group's key values, taken from its first order line, plus the queue of its pages
        /// in envelope order.
        /// </summary>
        class PrinterDriverPrintGroup
        {
            public PrinterDriverPrintGroup(OrderLine orderLine)
            {
                OrderLine = orderLine;
                Channel = orderLine.OutputProfileChannel;
                Parameter = orderLine.OutputProfileChannelParameter;
                PaperType = orderLine.PaperType;
                Pages = new Queue<OrderPage>();
            }

            public OutputProfileChannel Channel { get; private set; }

            public OrderLine OrderLine { get; private set; }

            public Queue<OrderPage> Pages { get; private set; }

            public PaperType PaperType { get; private set; }

            public string Parameter { get; private set; }
        }
    }
}
