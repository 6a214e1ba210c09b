/*
 * Turns an order envelope into printer queue documents for Citizen printers. Sorted order lines
 * are first gathered into groups that share a channel, a channel parameter and a paper type, and
 * each group has one queue of pages. For each group a set of candidate printers is fetched, and
 * GetPrintersAndQuantities splits the print count among them. Each printer with a nonzero share
 * gets a PrinterQueueDocument whose pages are either sheets laid out as XML, with several images
 * per sheet, or single order pages with optional blank backs and a separator page. Every branch
 * takes pages from the group's one shared queue, so each printer continues where the previous
 * printer stopped, and at the end the pages of each order line are numbered from 1 in Position
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    /// <summary>
    /// Job that fills printer queues for an envelope whose output profile is a
    /// CitizenOutputProfile.
    /// </summary>
    internal class CitizenProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        public CitizenProcessOrderEnvelopeJob(Object orderEnvelopeKey) : base(orderEnvelopeKey)
        {
        }

        /// <summary>
        /// Builds queue documents group by group and then numbers the pages. The cast below throws
        /// InvalidCastException if the profile is of another type.
        /// </summary>
        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
        {
            var outputProfile = (CitizenOutputProfile) orderEnvelope.OutputProfile;

            // Groups come back in the order their first order line appears among the sorted lines.
            foreach (var group in GetGroups(orderEnvelope))
            {
                // Decided once per group, from the group's channel and first order line, and
                // applied to every printer of the group.
                var includeOrderSeparatorPages = group.IncludeOrderSeparatorPages();
                var channel = (CitizenOutputProfileChannel) group.Channel;
                var mediaSize = channel.MediaSize;

                var orderLine = group.OrderLine;

                Logger.Info("Creazione documento per prossima OrderLine", LogParams.Add("MediaSize", mediaSize).And("Group.Parameter", group.Parameter));

                // This queue is shared by every printer below. Each layout branch dequeues from
                // it, so the second printer starts at the first page the first printer did not
                // take.
                var pagesQueue = group.Pages;
                Logger.Info("Pagine da stampare", LogParams.Add("Pages", pagesQueue.Count));

                // The split permission passed here comes from the order, while the logging block
                // below checks the channel's own flag.
                var printers = channel.GetPrintersToUse(group.Parameter, pagesQueue.Count, orderEnvelope.Order.CanSplitBetweenPrinters);

                // Diagnostic logging only, which records the candidates and the serials currently
                // printing when the channel may not split.
                if (!channel.CanSplitBetweenPrinters)
                {
                    Logger.Info("CanSplitBetweenPrinters == false");
                    Logger.Info("group.Parameter: " + group.Parameter.OrDefault(""));
                    Logger.Info("GetPrintersToUse: " + String.Join(",", printers.Select(x => x.SerialNumber).ToArray()));
                    Logger.Info("GetInPrintingSerialNumbers: " + String.Join(",", PrinterQueueDocument.GetInPrintingSerialNumbers(Int32.MaxValue).ToArray()));
                }

                // An empty candidate list stops this group and any later groups with an exception.
                if (printers.Count == 0)
                {
                    Logger.Error("Nessuna stampante valida");
                    throw new ApplicationException("Nessuna stampante valida!");
                }

                foreach (var printer in printers)
                {
                    Logger.Info("Stampante candidata", LogParams.Add("Channel", channel.Name).And("SerialNumber", printer.SerialNumber));
                }

                // Returns one entry per considered printer, including entries with a share of 0.
                var printersAndQuantities = GetPrintersAndQuantities(outputProfile, pagesQueue.Count, mediaSize, printers, includeOrderSeparatorPages);
                // Counts only printers that actually receive pages, and is later passed to the
                // separator element.
                var printerIndex = 0;
                foreach (var printerAndQty in printersAndQuantities)
                {
                    // Printers seeded with 0, or brought to 0 by the separator adjustment, get no
                    // queue document.
                    if (printerAndQty.Value == 0)
                    {
                        continue;
                    }

                    printerIndex++;

                    var printer = printerAndQty.Key;
                    var qty = printerAndQty.Value;

                    Logger.Info("Split", LogParams.Add("SerialNumber", printer.SerialNumber).And("Qty", qty));

                    var parameter = group.Parameter;

                    var channelParameter = "";
                    var printerParameter = "";
                    // Without a group parameter both values stay empty. With one, the document is
                    // tied to this printer's name and serial.
                    if (!String.IsNullOrEmpty(parameter))
                    {
                        channelParameter = printer.ReadableDeviceName;
                        printerParameter = printer.SerialNumber;
                    }

                    var queueDocument = new PrinterQueueDocument(orderEnvelope.UnitOfWork, typeof(CitizenPrinterQueueDocumentPrinter), channelParameter, printerParameter, group.OrderLine);
                    queueDocument.PrinterName = printer.ReadableDeviceName;
                    queueDocument.SerialNumber = printer.SerialNumber;
                    // Aggiungo le pagine di documento
                    if (mediaSize == CitizenMediaSize.VALNORA_CSP_2x4)
                    {
                        // Four images sit side by side on one sheet, but only three when the
                        // printer has CSP_4x6 media installed.
                        var imagesPerPage = 4;

                        if (printer.InstalledMediaSize == CitizenMediaSize.CSP_4x6)
                        {
                            imagesPerPage = 3;
                        }

                        // Take reads the queue without removing anything, so the chunks are fixed
                        // here and the pages are dequeued later. For example, qty 10 with 4 per
                        // sheet gives chunks of 4, 4 and 2, which makes three sheets.
                        var pagesSubsets = pagesQueue.Take(qty).Chunk(imagesPerPage).ToList();
                        foreach (var pagesSubset in pagesSubsets.Select(x => x.ToList()))
                        {
                            // Read before any dequeue, so this is the first page of the current
                            // chunk, and the sheet record is linked to it.
                            var page = pagesQueue.FirstOrDefault();

                            var position = 0;
                            // Scales the 300 dpi layout. At 300 dpi the factor is 1 and the sheet
                            // is 1836 by 1266.
                            var dpiFactor = channel.GetDpiY()/300;
                            var layoutWidth = 1836*dpiFactor;
                            var layoutHeight = 1266*dpiFactor;

                            var sheet = new XElement("Sheet", new XAttribute("Width", layoutWidth), new XAttribute("Height", layoutHeight));

                            var x = 0;
                            var y = 0;

                            for (var j = 0; j < imagesPerPage; j++)
                            {
                                // Slots past the end of the chunk keep the chunk's last page. A
                                // chunk of 2 on a 4-slot sheet prints its second page in slots 3
                                // and 4 as well.
                                var imagePage = pagesSubset.LastOrDefault();

                                if (pagesQueue.Count > 0 && j < pagesSubset.Count)
                                {
                                    imagePage = pagesQueue.Dequeue();
                                }

                                if (imagePage != null)
                                {
                                    var angle = 0;

                                    // Each slot gets an equal share of the width: 1836/4 = 459 at
                                    // x 0, 459, 918 and 1377, or 612 each with three slots.
                                    sheet.Add(new XElement("Page", new XAttribute("Id", imagePage.GlobalUniqueId), new XAttribute("X", x),
                                        new XAttribute("Y", y), new XAttribute("Width", layoutWidth/imagesPerPage), new XAttribute("Height", layoutHeight), new XAttribute("AutoRotate", true),
                                        new XAttribute("Angle", angle)));

                                    x += layoutWidth/imagesPerPage;
                                }
                            }

                            var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = page,
                                Position = position++,
                                Printed = false
                            };
                            position++;
                            queueDocument.Pages.Add(printerQueueDocumentPage);
                            printerQueueDocumentPage.LayoutXml = sheet.ToString();
                        }
                    }
                    else if (mediaSize == CitizenMediaSize.VALNORA_CSP_2x4P5)
                    {
                        // Same scheme on a larger sheet, with three images when CSP_4P5x6 media is
                        // installed. At 300 dpi the slots are 609 wide, or 812 with three.
                        var imagesPerPage = 4;

                        if (printer.InstalledMediaSize == CitizenMediaSize.CSP_4P5x6)
                        {
                            imagesPerPage = 3;
                        }

                        var pagesSubsets = pagesQueue.Take(qty).Chunk(imagesPerPage).ToList();
                        foreach (var pagesSubset in pagesSubsets.Select(x => x.ToList()))
                        {
                            var page = pagesQueue.FirstOrDefault();

                            var position = 0;
                            var dpiFactor = channel.GetDpiY()/300;
                            var layoutWidth = 2436*dpiFactor;
                            var layoutHeight = 1408*dpiFactor;

                            var sheet = new XElement("Sheet", new XAttribute("Width", layoutWidth), new XAttribute("Height", layoutHeight));

                            var x = 0;
                            var y = 0;

                            for (var j = 0; j < imagesPerPage; j++)
                            {
                                // As above, empty slots repeat the chunk's last page.
                                var imagePage = pagesSubset.LastOrDefault();

                                if (pagesQueue.Count > 0 && j < pagesSubset.Count)
                                {
                                    imagePage = pagesQueue.Dequeue();
                                }

                                if (imagePage != null)
                                {
                                    var angle = 0;

                                    sheet.Add(new XElement("Page", new XAttribute("Id", imagePage.GlobalUniqueId), new XAttribute("X", x),
                                        new XAttribute("Y", y), new XAttribute("Width", layoutWidth/imagesPerPage), new XAttribute("Height", layoutHeight), new XAttribute("AutoRotate", true),
                                        new XAttribute("Angle", angle)));

                                    x += layoutWidth/imagesPerPage;
                                }
                            }

                            var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = page,
                                Position = position++,
                                Printed = false
                            };
                            position++;
                            queueDocument.Pages.Add(printerQueueDocumentPage);
                            printerQueueDocumentPage.LayoutXml = sheet.ToString();
                        }
                    }
                    else if (mediaSize == CitizenMediaSize.VALNORA_CSP_2x6)
                    {
                        // Two images are stacked vertically, each at full width and half height,
                        // so at 300 dpi they are 620 high at y 0 and y 620.
                        var imagesPerPage = 2;
                        var pagesSubsets = pagesQueue.Take(qty).Chunk(imagesPerPage).ToList();
                        foreach (var pagesSubset in pagesSubsets.Select(x => x.ToList()))
                        {
                            var page = pagesQueue.FirstOrDefault();

                            var position = 0;
                            var dpiFactor = channel.GetDpiY()/300;

                            var layoutWidth = 1844*dpiFactor;
                            var layoutHeight = 1240*dpiFactor;

                            var sheet = new XElement("Sheet", new XAttribute("Width", layoutWidth), new XAttribute("Height", layoutHeight));

                            var x = 0;
                            var y = 0;

                            for (var i = 0; i < imagesPerPage; i++)
                            {
                                // Empty slots repeat the chunk's last page here too.
                                var imagePage = pagesSubset.LastOrDefault();

                                if (pagesQueue.Count > 0 && i < pagesSubset.Count)
                                {
                                    imagePage = pagesQueue.Dequeue();
                                }

                                if (imagePage != null)
                                {
                                    var angle = 0;

                                    sheet.Add(new XElement("Page", new XAttribute("Id", imagePage.GlobalUniqueId), new XAttribute("X", x),
                                        new XAttribute("Y", y), new XAttribute("Width", layoutWidth), new XAttribute("Height", layoutHeight/imagesPerPage), new XAttribute("AutoRotate", true),
                                        new XAttribute("Angle", angle)));

                                    // Moves down instead of across, unlike the two branches above.
                                    y += layoutHeight/imagesPerPage;
                                }
                            }

                            var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = page,
                                Position = position++,
                                Printed = false
                            };
                            position++;
                            queueDocument.Pages.Add(printerQueueDocumentPage);
                            printerQueueDocumentPage.LayoutXml = sheet.ToString();
                        }
                    }

                    else if (channel.UseExactMeasures || channel.Rows > 1 || channel.Columns > 1)
                    {
                        // Clamping to 1 keeps imagesPerPage above zero. Rows 0 with Columns 3
                        // becomes a 1 by 3 grid.
                        var rows = Math.Max(channel.Rows, 1);
                        var columns = Math.Max(channel.Columns, 1);
                        var imagesPerPage = rows*columns;

                        var pagesSubsets = pagesQueue.Take(qty).Chunk(imagesPerPage).ToList();
                        var needsRotation = false;
                        foreach (var pagesSubset in pagesSubsets.Select(x => x.ToList()))
                        {
                            // On duplex channels this alternates per sheet, true on the first
                            // sheet and false on the second. Non-duplex channels force it to true
                            // on every sheet.
                            needsRotation = !needsRotation;

                            if (!channel.IsDuplex)
                            {
                                needsRotation = true; // per i sobri rotoli bisogna ruotare per ogni stampa
                            }

                            var page = pagesQueue.FirstOrDefault();

                            var position = 0;
                            // The size comes from the group's first order line parameter, so it is
                            // the same for every sheet of the group.
                            var channelSize = channel.GetChannelSize(orderLine.OutputProfileChannelParameter);

                            var adjustedChannelSize = channelSize.GetAdjustedSize(new Size(3, 2));

                            var printWidth = (int) adjustedChannelSize.Width;
                            var printHeight = (int) adjustedChannelSize.Height;

                            var sheet = new XElement("Sheet", new XAttribute("Width", printWidth), new XAttribute("Height", printHeight));

                            var y = 0;

                            // Adding 1 makes the cells cover any remainder of the integer
                            // division. For 1801/2, 900 + 1 = 901, and two cells span 1802.
                            var layoutWidth = printWidth/columns + 1;
                            var layoutHeight = printHeight/rows + 1;

                            if (channel.UseExactMeasures)
                            {
                                // Exact measures replace the computed cells with the channel's
                                // maximum pixels. For a single cell, width and height are swapped
                                // when their orientation differs from the sheet's.
                                layoutWidth = (int) channel.MaxWidthInPixels;
                                layoutHeight = (int) channel.MaxHeightInPixels;

                                if (rows == 1 && columns == 1 && !adjustedChannelSize.HaveSameOrientations(new Size(layoutWidth, layoutHeight)))
                                {
                                    layoutWidth = (int) channel.MaxHeightInPixels;
                                    layoutHeight = (int) channel.MaxWidthInPixels;
                                }
                            }

                            for (var i = 0; i < rows; i++)
                            {
                                var x = 0;

                                if (channel.UseExactMeasures)
                                {
                                    // When the flag is false the grid is right-aligned. A print
                                    // width of 1800 with two 800-pixel cells starts at x 200. When
                                    // true it starts at 0.
                                    x = needsRotation ? 0 : printWidth - (layoutWidth*columns);
                                }

                                for (var j = 0; j < columns; j++)
                                {
                                    var page1 = pagesSubset.LastOrDefault();

                                    // Unlike the fixed media branches, cells past the chunk stay
                                    // empty. In a 2 by 2 grid with 3 pages, cell index 3 gets
                                    // nothing.
                                    if (pagesQueue.Count > 0 && i*columns + j < pagesSubset.Count)
                                    {
                                        page1 = pagesQueue.Dequeue();

                                        if (page1 != null)
                                        {
                                            var angle = 0;

                                            sheet.Add(new XElement("Page", new XAttribute("Id", page1.GlobalUniqueId), new XAttribute("X", x),
                                                new XAttribute("Y", y), new XAttribute("Width", layoutWidth), new XAttribute("Height", layoutHeight),
                                                new XAttribute("AutoRotate", true),
                                                new XAttribute("Angle", angle)));

                                            x += layoutWidth;
                                        }
                                    }
                                }

                                // Advances every row, even a row that received no page.
                                y += layoutHeight;
                            }

                            var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = page,
                                Position = position++,
                                Printed = false
                            };
                            position++;
                            queueDocument.Pages.Add(printerQueueDocumentPage);
                            printerQueueDocumentPage.LayoutXml = sheet.ToString();
                        }
                    }
                    else
                    {
                        // Pagine ordine
                        var position = 0;
                        // Positions keep increasing across all pages of this document, including
                        // blank backs and the separator.
                        for (var i = 0; i < qty; i++)
                        {
                            // Stops early once the shared queue is empty, even if qty is not
                            // reached.
                            if (pagesQueue.Count == 0)
                            {
                                break;
                            }

                            var page = pagesQueue.Dequeue();
                            var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderPage = page,
                                Position = position++,
                                Printed = false
                            };
                            queueDocument.Pages.Add(printerQueueDocumentPage);

                            // The blank back points to the same order page, is marked IsBlank and
                            // takes the next position.
                            if (group.OrderLine.Product.PrintWithBlankRearOnDuplexChannels && channel.IsDuplex)
                            {
                                var printerQueueDocumentPage1 = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = page,
                                    Position = position++,
                                    Printed = false,
                                    IsBlank = true
                                };
                                queueDocument.Pages.Add(printerQueueDocumentPage1);
                            }
                        }
                        // Added after this printer's pages. Its print slot was reserved in
                        // GetPrintersAndQuantities, which lowered this printer's share by one.
                        if (includeOrderSeparatorPages)
                        {
                            // The last argument counts every entry of the split, including
                            // printers given 0.
                            var element = orderEnvelope.CreateSeparatorElement(qty, printerIndex, printersAndQuantities.Count);
                            // Without an OrderPage the separator is linked through OrderLineKey
                            // and drawn from SpecialLayout.
                            var printerQueueDocumentPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                            {
                                OrderLineKey = orderLine.Oid,
                                OrderPage = null,
                                Position = position++,
                                Printed = false,
                                SpecialLayout = element.ConvertObjectToString()
                            };
                            queueDocument.Pages.Add(printerQueueDocumentPage);
                        }
                    }
                }
            }
            // Numbering restarts at 1 for each order line, across all its queue documents merged
            // together.
            var orderLines = orderEnvelope.GetSortedOrderLines();
            foreach (OrderLine orderLine in orderLines)
            {
                int miniLabSerialNo;
                List<PrinterQueueDocumentPage> printerQueues;
                miniLabSerialNo = 1;
                // OrderBy is stable, so pages with equal Position keep the order in which
                // SelectMany yields them.
                printerQueues = orderLine.PrinterQueueDocuments.SelectMany(x => x.Pages).OrderBy(x => x.Position).ToList();
                foreach (var printerQueue in printerQueues)
                {
                    printerQueue.SetMiniLabSerialNo = miniLabSerialNo;
                    miniLabSerialNo++;
                }
            }
        }

        /// <summary>
        /// Merges the sorted order lines into groups and appends each line's pages to its group's
        /// queue, in line order.
        /// </summary>
        private List<CitizenPrintGroup> GetGroups(OrderEnvelope orderEnvelope)
        {
            var groups = new List<CitizenPrintGroup>();

            foreach (var orderLine in orderEnvelope.GetSortedOrderLines())
            {
                // A line joins a group when the channel is the same by ==, the parameter matches
                // ignoring case, so "A4" and "a4" share a group, and the paper type is equal.
                var group = groups.Where(x => (x.Channel == orderLine.OutputProfileChannel) && String.Equals(x.Parameter, orderLine.OutputProfileChannelParameter, StringComparison.OrdinalIgnoreCase) && (x.PaperType == orderLine.PaperType)).FirstOrDefault();
                if (group == null)
                {
                    // The group keeps the first matching line as its OrderLine. Later lines only
                    // add pages.
                    group = new CitizenPrintGroup(orderLine);
                    groups.Add(group);
                }

                var channel = (CitizenOutputProfileChannel) orderLine.OutputProfileChannel;
                var isDuplex = channel.IsDuplex;

                // Each line uses the duplex flag of its own channel to build its page queue.
                foreach (var page in orderLine.GetQueueOfPagesToPrint(isDuplex))
                {
                    group.Pages.Enqueue(page);
                }
            }

            return groups;
        }

        /// <summary>
        /// Returns the size of the first page of the Flexy composition when composition XML with
        /// pages exists. Otherwise it returns the pixel size of the first order page's composed
        /// image.
        /// </summary>
        private Size GetPageSize(OrderLine orderLine)
        {
            var orderPage = orderLine.Pages.FirstOrDefault();

            // Se finito copio le dimensioni come da flexy altrimenti uso quella dell'immagine
            if (orderLine.FlexyCompositionXml.HasContent())
            {
                var flexyComposition = orderLine.GetFlexyComposition();

                if (flexyComposition.Pages.Count > 0)
                {
                    var flexyPage = flexyComposition.Pages.First();
                    return new Size(flexyPage.Width, flexyPage.Height);
                }
            }

            return orderPage.Compose().FullName.GetImageSizeInPixel();
        }

        /// <summary>
        /// Splits totalPrints among the usable printers and returns a share per printer, with a
        /// separator slot reserved and then removed when separators are on.
        /// </summary>
        private Dictionary<CitizenPrinter, int> GetPrintersAndQuantities(CitizenOutputProfile outputProfile, int totalPrints, CitizenMediaSize mediaSize, ICollection<CitizenPrinter> printers, bool includeSeparatorPages)
        {
            // Printers that are no longer valid are dropped first.
            var filteredPrinters = printers.Where(x => x.IsYetValid()).ToList();

            if (outputProfile.VerifyRemainingPrints)
            {
                // With remaining-print checks on, a printer must still hold media for at least one
                // full sheet of this size.
                filteredPrinters = filteredPrinters
                    .Where(x => x.GetRemainingPrintsPerMediaSize(mediaSize) >= x.GetImagesPerPageByMediaSize(mediaSize))
                    .ToList();
            }

            // When filtering removes everyone, the full input list is used, including printers
            // that failed IsYetValid.
            if (filteredPrinters.Count == 0)
            {
                filteredPrinters = printers.ToList();
            }

            if (includeSeparatorPages)
            {
                // Each printer will print one separator, so one extra print per printer is counted
                // in the split.
                totalPrints += filteredPrinters.Count;
            }

            var isForced = false;
            if (outputProfile.SafetyStock > 0)
            {
                // Only printers above the safety stock are kept, and only when more than one of
                // them remains and their combined media-size stock covers the total. Otherwise the
                // split is forced.
                var middleStocks = filteredPrinters.Where(x => x.RemainingPrints > outputProfile.SafetyStock).ToList();
                if (middleStocks.Count > 1 && middleStocks.Sum(x => x.GetRemainingPrintsPerMediaSize(mediaSize)) >= totalPrints)
                {
                    filteredPrinters = middleStocks;
                }
                else
                {
                    isForced = true;
                }
            }

            // Every considered printer starts at 0, which is why callers must skip zero entries.
            var quantitiesByPrinter = new Dictionary<CitizenPrinter, int>();
            foreach (var printer in filteredPrinters)
            {
                quantitiesByPrinter.Add(printer, 0);
            }

            var missingPrints = totalPrints;

            // Hands out prints in chunks of one sheet's image count. On each pass, the printer
            // whose sheet size is closest to the prints still missing is tried first. When total
            // stock is known to be enough, a printer is only given a chunk that still fits in its
            // remaining media. When stock is not enough, or no printer fits a chunk, chunks are given regardless of that
            // limit.
            if (outputProfile.VerifyRemainingPrints && !isForced)
            {
                var totalRemainingPrintsWithSameMediaSize = filteredPrinters.Sum(x => x.RemainingPrints);
                var willBeSufficient = totalRemainingPrintsWithSameMediaSize >= totalPrints;

                // Example: 10 missing and two printers of 4 per sheet. The first pass gives 4 and
                // 4, leaving 2. The second pass gives the first printer 2 and the other 0, so the
                // result is 6 and 4.
                while (missingPrints > 0)
                {
                    var missingBefore = missingPrints;
                    foreach (var printer in filteredPrinters.OrderBy(x => Math.Abs(x.GetImagesPerPageByMediaSize(mediaSize) - missingPrints)))
                    {
                        var remainingPrintsPerMediaSize = printer.GetRemainingPrintsPerMediaSize(mediaSize);
                        var imagesPerPageByMediaSize = printer.GetImagesPerPageByMediaSize(mediaSize);
                        var currentQty = Math.Min(imagesPerPageByMediaSize, missingPrints);

                        if (!willBeSufficient || (remainingPrintsPerMediaSize >= quantitiesByPrinter[printer] + currentQty))
                        {
                            quantitiesByPrinter[printer] += currentQty;
                            missingPrints -= currentQty;
                        }
                    }
                    // A pass that placed nothing turns off the stock limit, so the next pass hands
                    // out chunks regardless of remaining media.
                    if (missingPrints == missingBefore)
                    {
                        willBeSufficient = false;
                    }
                }
            }
            else
            {
                // Used when checks are off or the split is forced. Printers are taken from lowest
                // to highest stock.
                var printerCounter = filteredPrinters.Count;
                foreach (var printer in filteredPrinters.OrderBy(x => x.RemainingPrints))
                {
                    // Even split with the remainder moving to later printers. 10 prints on three
                    // printers gives 10/3 = 3, 7/2 = 3 and 4/1 = 4.
                    var value = missingPrints/printerCounter;

                    if (isForced)
                    {
                        // quanto stampa ? il suo totale
                        value = Math.Min(missingPrints, printer.GetRemainingPrintsPerMediaSize(mediaSize));
                    }
                    missingPrints -= value;
                    quantitiesByPrinter[printer] = value;
                    printerCounter--;
                }
            }

            if (includeSeparatorPages)
            {
                foreach (var printer in quantitiesByPrinter.Keys.ToList())
                {
                    // Gives back the reserved separator slot. 10 pages on two printers becomes 12,
                    // split 6 and 6, then 5 and 5.
                    quantitiesByPrinter[printer] = Math.Max(quantitiesByPrinter[printer] - 1, 0);
                }
            }

            return quantitiesByPrinter;
        }


        /// <summary>
        /// Holds the pages that share channel, parameter and paper type, plus the first order line
        /// that opened the group.
        /// </summary>
        private class CitizenPrintGroup
        {
            public CitizenPrintGroup(OrderLine orderLine)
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

            public String Parameter { get; private set; }

            /// <summary>
            /// Separators are used only when the profile enables them, the count threshold is met,
            /// the channel is neither duplex nor panorama, and a Citizen channel uses one of the
            /// listed media sizes.
            /// </summary>
            public Boolean IncludeOrderSeparatorPages()
            {
                var outputProfile = Channel.OutputProfile;
                var citizenChannel = Channel as CitizenOutputProfileChannel;

                if (!outputProfile.PrintOrderSeparatorPages)
                {
                    return false;
                }

                // Nessuna Separatore pagine se non soddisfa il numero minimo di pagine ordine all'interno dell'ordine
                if (outputProfile.PrintOrderSeparatorPagesMinQuantity > OrderLine.CountTotalPrints())
                {
                    // Only the prints of the group's first order line are compared with the
                    // minimum, not the whole group's.
                    return false;
                }
                if (Channel.IsDuplex)
                {
                    return false;
                }
                if (Channel.IsPanorama)
                {
                    return false;
                }
                // A channel that is not a CitizenOutputProfileChannel skips the media size check.
                if (citizenChannel != null)
                {
                    var mediaSizeList = new[] {CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_5x7, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x9};
                    if (!mediaSizeList.Contains(citizenChannel.MediaSize))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
