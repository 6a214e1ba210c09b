/*
 * Builds the printer queue for an order envelope whose output profile is an Ixvono profile.
 * ProcessOrderEnvelope first calls GetGroups, which merges the sorted order lines into
 * IxvonoPrintGroup queues keyed by channel, parameter and paper type. For each group it takes
 * candidate printers from the channel, and GetPrintersAndQuantities decides how many prints each
 * printer gets. Then, for each printer with a positive quantity, it creates a PrinterQueueDocument
 * and lays pages from the group's shared queue onto sheets, described as XML, in a way that
 * depends on media size, duplex mode and product. GetPageSize and IsVertical supply page geometry.
 * At the end every queue page of each order line is numbered in Position order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    /// <summary>
    /// Only ProcessOrderEnvelope is overridden. Every other member is a private helper or the
    /// nested grouping class, and the job keeps no fields, so all state lives in locals and in the
    /// persistent objects created in the envelope's UnitOfWork.
    /// </summary>
    internal class IxvonoProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        /// <summary>
        /// Passes the envelope key to the base job unchanged; nothing else is initialised here.
        /// </summary>
        public IxvonoProcessOrderEnvelopeJob(object orderEnvelopeKey) : base(orderEnvelopeKey)
        {
        }

        /// <remarks>
        /// La funzione va a splittare tutti gli OrderLines tra le varie stampanti che hanno il medesimo output profile.
        /// Le OrderLines vengono raggruppate, le OrderLines all'interno di ogni singolo gruppo possono essere stampate tutte su una qualsiasi delle stampanti collegate.
        /// Per ogni gruppo viene scelta la stampante da utilizzare (ad es. serve per scegliere quale Profilatura colore utilizzare)
        /// Per ogni gruppo viene calcolato il numero di stampe da eseguire su ogni stampante.
        /// Per ogni gruppo di OrderLines vengono quindi generati dei PrinterQueueDocument di opportuna dimensione
        /// Les pagine delle OrderLines sono tutte contenute in OrderLine.Pages e all'interno di ognuna di esse quelle utilizzate per la stampa sono in OrderLine.PrintPages
        /// </remarks>
        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
        {
            // The cast throws InvalidCastException if the envelope's profile is not an
            // IxvonoOutputProfile, so this job must only run for Ixvono envelopes.
            IxvonoOutputProfile outputProfile = (IxvonoOutputProfile)orderEnvelope.OutputProfile;

            // Groups come back in the order in which their first order line appears in
            // GetSortedOrderLines. Each group is handled on its own, and only the final numbering
            // loop looks across groups.
            foreach (IxvonoPrintGroup group in this.GetGroups(orderEnvelope))
            {
                // This is the group's own verdict. It can still be switched off below by the
                // printer-model list, but nothing here can switch it back on.
                bool includeOrderSeparatorPages = group.IncludeOrderSeparatorPages();

                // The cast assumes every group channel is an IxvonoOutputProfileChannel; any other
                // channel type throws here.
                IxvonoOutputProfileChannel channel = (IxvonoOutputProfileChannel)group.Channel;
                IxvonoMediaSize channelMediaSize = channel.MediaSize;
                // group.OrderLine is the first order line that created the group. Later lines
                // merged into it share channel, parameter and paper type, but the product checks
                // and GetPageSize below look only at this first line.
                OrderLine orderLine = group.OrderLine;

                this.Logger.Info("Creazione documento per prossima OrderLine", LogParams.Add("MediaSize", channelMediaSize).And("Group.Parameter", group.Parameter));
                /* Prendo le pagine dell'OrderLine da stampare, ciclo sulle stampanti tenendo conto del fatto che può aver stampato
                 * meno pagine del previsto ad esempio perchè il foglio finiva e quindi tornare a 0 e poco più*/
                Queue<OrderPage> pages = group.Pages;

                // The count is taken before any dequeue. Layout branches below drain this same
                // queue, so pages one printer dequeues are gone for the next printer in the loop.
                this.Logger.Info("Pagine da stampare", LogParams.Add("Pages", pages.Count));

                // The order of this collection matters. Its first element is used for the
                // separator model check and, in tower mode, receives all prints.
                ICollection<IxvonoPrinter> printers = channel.GetPrintersToUse(group.Parameter, pages.Count, orderEnvelope.Order.CanSplitBetweenPrinters);

                // With a semicolon list such as "A;B", separators stay enabled only if the first
                // printer's ReadableDeviceName matches one entry exactly (ordinal, case-sensitive
                // string equality). A first printer named "C" turns them off. With no printers the
                // flag is left unchanged, and the empty check below throws anyway.
                if (outputProfile.PrinterModelsForOrderSeparator.HasContent())
                {
                    string[] availableSeparatorPageModels = outputProfile.PrinterModelsForOrderSeparator.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    IxvonoPrinter firstPrinter = printers.FirstOrDefault();

                    if (firstPrinter != null && !availableSeparatorPageModels.Contains(firstPrinter.ReadableDeviceName))
                    {
                        includeOrderSeparatorPages = false;
                    }
                }


                // Diagnostic logging only. None of the values logged in this block feeds the split
                // that follows.
                if (!channel.CanSplitBetweenPrinters)
                {
                    this.Logger.Info("CanSplitBetweenPrinters == false");
                    this.Logger.Info("group.Parameter: " + group.Parameter.OrDefault(""));
                    this.Logger.Info("GetPrintersToUse: " + string.Join(",", printers.Select(x => x.SerialNumber).ToArray()));
                    this.Logger.Info("GetInPrintingSerialNumbers: " + string.Join(",", PrinterQueueDocument.GetInPrintingSerialNumbers(int.MaxValue).ToArray()));
                }

                // All returns true on an empty collection, but that case never gets further
                // because the check just below throws. Tower mode therefore means every candidate
                // printer has IsFromTowerController set.
                bool useLastPrinter = printers.All(x => x.IsFromTowerController);
                // The exception leaves the method, so pages of groups not yet processed get no
                // queue documents in this run.
                if (printers.Count == 0)
                {
                    this.Logger.Error("Nessuna stampante valida");
                    throw new ApplicationException("Nessuna stampante valida!");
                }

                foreach (IxvonoPrinter printer in printers)
                {
                    this.Logger.Info("Stampante candidata", LogParams.Add("Channel", channel.Name).And("SerialNumber", printer.SerialNumber));
                }

                // The returned dictionary may lack some candidate printers and may hold zero or
                // negative quantities. The loop below skips both.
                Dictionary<IxvonoPrinter, int> printersAndQuantities = this.GetPrintersAndQuantities(outputProfile, pages.Count, channelMediaSize, printers, includeOrderSeparatorPages);

                /* Conto quante stampanti sono utilizzate effettivamente */
                int printersInUse = printersAndQuantities.Values.Where(x => x > 0).Count();

                // In tower mode the split is collapsed onto the first candidate. For example {P1:
                // 10, P2: 6} becomes {P1: 16}. printersInUse was counted before this, so it still
                // reflects the original split when passed to the separator element.
                if (useLastPrinter && printers.Count > 0)
                {
                    var totalQty = printersAndQuantities.Values.Sum();
                    printersAndQuantities.Clear();
                    printersAndQuantities[printers.First()] = totalQty;
                }

                // printerIndex becomes 1 for the first printer that actually gets a document, 2
                // for the second, and so on. It is passed to CreateSeparatorElement together with
                // printersInUse.
                int printerIndex = 0;
                foreach (IxvonoPrinter printer in printers)
                {
                    // Printers that were filtered out of the dictionary fail TryGetValue. Printers
                    // whose quantity fell to zero or below, which can happen after the separator
                    // adjustment subtracts one, are skipped by the next line.
                    if (printersAndQuantities.TryGetValue(printer, out int qty))
                    {
                        if (qty <= 0) continue;
                        printerIndex++;
                        /* prendo la quantità di pagine da stampare su questa stampante e le utilizzo per eseguire la query */
                        int printedPages = qty;

                        this.Logger.Info("Split", LogParams.Add("SerialNumber", printer.SerialNumber).And("Qty", printedPages));

                        // When the group has no channel parameter, the constructor below gets
                        // empty printer name and serial. Both values are then overwritten by the
                        // PrinterName and SerialNumber assignments that follow in either branch.
                        string stampanteUtilizzata = group.Parameter;
                        string stampanteUtilizzataNoOPC = string.Empty;
                        string numeroStampanteUtilizzata = string.Empty;
                        if (!string.IsNullOrEmpty(stampanteUtilizzata))
                        {
                            stampanteUtilizzataNoOPC = printer.ReadableDeviceName; // Leva "OPC"
                            numeroStampanteUtilizzata = printer.SerialNumber;
                        }

                        // The document is created in the envelope's UnitOfWork, tied to the
                        // group's first order line, and marked for printing by
                        // IxvonoPrinterQueueDocumentPrinter.
                        PrinterQueueDocument printQueueDocument = new PrinterQueueDocument(orderEnvelope.UnitOfWork, typeof(IxvonoPrinterQueueDocumentPrinter), stampanteUtilizzataNoOPC, numeroStampanteUtilizzata, group.OrderLine);

                        // Both branches set the same name and serial. Tower mode also stores every
                        // candidate serial, comma-joined, for example "S1,S2,S3".
                        if (useLastPrinter)
                        {
                            printQueueDocument.PrinterName = printer.ReadableDeviceName;
                            printQueueDocument.SerialNumber = printer.SerialNumber;
                            printQueueDocument.MultiSerialNumbers = string.Join(",", printers.Select(x => x.SerialNumber).ToArray());
                            this.Logger.Info("MultiSerialNumbers", printQueueDocument.MultiSerialNumbers);
                        }
                        else
                        {
                            printQueueDocument.PrinterName = printer.ReadableDeviceName;
                            printQueueDocument.SerialNumber = printer.SerialNumber;
                        }

                        // Stamps the printer with the local current time.
                        printer.SetUsedOn(DateTime.Now);

                        // The layout branches are tested in this order and the first match wins.
                        // The UseExactMeasures/rows/columns branch and the plain branch at the end
                        // catch everything the specific media-size checks do not.
                        if (channelMediaSize == IxvonoMediaSize.VALNORA_CSP_2x4)
                        {
                            // Four strips per sheet by default. A printer whose installed media is
                            // CSP_4x6 gets three strips instead.
                            int pagesPerSheet = 4;

                            if (printer.InstalledMediaSize == IxvonoMediaSize.CSP_4x6) // DS40
                            {
                                pagesPerSheet = 3;
                            }
                            // One sheet is built per chunk, so the chunk count fixes the number of
                            // sheets. The pages placed on a sheet are dequeued from the queue
                            // itself; the chunk only supplies a fallback page.
                            List<List<OrderPage>> chunks = pages.Chunk(pagesPerSheet).ToList();

                            foreach (List<OrderPage> chunk in chunks.Select(x => x.ToList()))
                            {
                                // Read before this sheet dequeues anything, so it is the first
                                // page of the sheet (null once the queue is empty). It becomes the
                                // queue page's OrderPage reference, while the real content is in
                                // LayoutXml.
                                OrderPage pagingOrderPage = pages.FirstOrDefault();
                                int pagingPosition = 0;
                                // Integer division. GetDpiY 300 gives factor 1 and 600 gives 2,
                                // while anything below 300 gives 0 and a zero-sized sheet. At 600
                                // dpi the sheet below is 3672 by 2532.
                                int dpiFactor = channel.GetDpiY() / 300;

                                int totalWidth = 1836 * dpiFactor;
                                int totalHeight = 1266 * dpiFactor;

                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                int x = 0;
                                int y = 0;
                                for (int idx = 0; idx < pagesPerSheet; idx++)
                                {
                                    // Once the queue is empty, the remaining slots fall back to
                                    // the chunk's last page. For example, with 10 pages in fours,
                                    // slots three and four of the third sheet repeat page ten.
                                    OrderPage currentOrderPage = chunk.LastOrDefault();

                                    if (pages.Count > 0)
                                    {
                                        currentOrderPage = pages.Dequeue();
                                    }

                                    if (currentOrderPage != null)
                                    {
                                        int angle = 0;
                                        // Each page is a full-height vertical strip. At factor 1
                                        // that is 1836 / 4 = 459 pixels wide, or 612 with three
                                        // strips, and x moves right by the same amount while y
                                        // stays 0.
                                        int w = totalWidth / pagesPerSheet;
                                        int h = totalHeight;

                                        pagingBitmap.Add(new XElement("Page", new XAttribute("Id", currentOrderPage.GlobalUniqueId), new XAttribute("X", x), new XAttribute("Y", y), new XAttribute("Width", w), new XAttribute("Height", h), new XAttribute("AutoRotate", true), new XAttribute("Angle", angle)));

                                        x += totalWidth / pagesPerSheet;
                                    }
                                }

                                // One queue page stands for the whole sheet. The printer renders
                                // the pages listed in LayoutXml, not just the OrderPage referenced
                                // here.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = pagingOrderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                // The layout is the Sheet element serialized with its Page
                                // children, in the order they were added.
                                printPage.LayoutXml = pagingBitmap.ToString();
                            }
                        }
                        else if (channelMediaSize == IxvonoMediaSize.VALNORA_CSP_2x4P5)
                        {
                            // Same strip layout as the 2x4 branch on a 2436 by 1408 base sheet,
                            // with three strips when the installed media is CSP_4P5x6.
                            int pagesPerSheet = 4;

                            if (printer.InstalledMediaSize == IxvonoMediaSize.CSP_4P5x6) // DS40
                            {
                                pagesPerSheet = 3;
                            }
                            // Chunk count fixes the sheet count; pages are again dequeued from the
                            // queue and padded with the chunk's last page once it runs dry.
                            List<List<OrderPage>> chunks = pages.Chunk(pagesPerSheet).ToList();

                            foreach (List<OrderPage> chunk in chunks.Select(x => x.ToList()))
                            {
                                OrderPage pagingOrderPage = pages.FirstOrDefault();
                                int pagingPosition = 0;
                                // Integer division as in the 2x4 branch; at 600 dpi the sheet is
                                // 4872 by 2816.
                                int dpiFactor = channel.GetDpiY() / 300;

                                int totalWidth = 2436 * dpiFactor;
                                int totalHeight = 1408 * dpiFactor;

                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                int x = 0;
                                int y = 0;
                                for (int idx = 0; idx < pagesPerSheet; idx++)
                                {
                                    // Fallback page used only when the queue is already empty,
                                    // repeating the chunk's last page in the leftover strips.
                                    OrderPage currentOrderPage = chunk.LastOrDefault();

                                    if (pages.Count > 0)
                                    {
                                        currentOrderPage = pages.Dequeue();
                                    }

                                    if (currentOrderPage != null)
                                    {
                                        int angle = 0;
                                        // At factor 1 each strip is 2436 / 4 = 609 pixels wide
                                        // (812 with three), laid left to right at full height.
                                        int w = totalWidth / pagesPerSheet;
                                        int h = totalHeight;

                                        pagingBitmap.Add(new XElement("Page", new XAttribute("Id", currentOrderPage.GlobalUniqueId), new XAttribute("X", x), new XAttribute("Y", y), new XAttribute("Width", w), new XAttribute("Height", h), new XAttribute("AutoRotate", true), new XAttribute("Angle", angle)));

                                        x += totalWidth / pagesPerSheet;
                                    }
                                }

                                // One queue page per sheet, referencing the first page the sheet
                                // took from the queue.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = pagingOrderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();
                            }
                        }
                        else if (channelMediaSize == IxvonoMediaSize.VALNORA_CSP_2x6)
                        {
                            // Two pages per sheet, stacked vertically rather than side by side.
                            int pagesPerSheet = 2;

                            List<List<OrderPage>> chunks = pages.Chunk(pagesPerSheet).ToList();
                            foreach (List<OrderPage> chunk in chunks.Select(x => x.ToList()))
                            {
                                // First page of this sheet, or null once the queue is empty.
                                OrderPage pagingOrderPage = pages.FirstOrDefault();
                                int pagingPosition = 0;
                                // At factor 1 the sheet is 1844 by 1240. At 600 dpi it is 3688 by
                                // 2480, so each half is 3688 by 1240.
                                int dpiFactor = channel.GetDpiY() / 300;

                                int totalWidth = 1844 * dpiFactor;
                                int totalHeight = 1240 * dpiFactor;

                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                int x = 0;
                                int y = 0;
                                for (int idx = 0; idx < pagesPerSheet; idx++)
                                {
                                    // As in the strip branches, an empty queue makes the second
                                    // slot repeat the chunk's last page.
                                    OrderPage currentOrderPage = chunk.LastOrDefault();

                                    if (pages.Count > 0)
                                    {
                                        currentOrderPage = pages.Dequeue();
                                    }

                                    if (currentOrderPage != null)
                                    {
                                        int angle = 0;
                                        int w = totalWidth;
                                        // Each page takes the full width and half the height. y
                                        // moves down by that half while x stays 0.
                                        int h = totalHeight / pagesPerSheet;

                                        pagingBitmap.Add(new XElement("Page", new XAttribute("Id", currentOrderPage.GlobalUniqueId), new XAttribute("X", x), new XAttribute("Y", y), new XAttribute("Width", w), new XAttribute("Height", h), new XAttribute("AutoRotate", true), new XAttribute("Angle", angle)));

                                        y += totalHeight / pagesPerSheet;
                                    }
                                }

                                // One queue page per sheet; the two stacked pages are only in
                                // LayoutXml.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = pagingOrderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();
                            }
                        }
                        else if (channelMediaSize == IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4 && channel.IsDuplex)
                        {
                            // Shared across all sheets of this branch, so sheet Positions advance
                            // by two: 0, 2, 4.
                            int pagingPosition = 0;

                            // This branch reads pages only through these chunks and the slot list.
                            // It never dequeues from the group queue.
                            List<List<OrderPage>> chunks = pages.Chunk(4).ToList();

                            int totalPages = pages.Count;
                            // Rounds the slot count up to a multiple of four: 10 pages give 12
                            // slots, and 8 stay 8.
                            if (totalPages % 4 > 0)
                            {
                                totalPages = (totalPages - totalPages % 4) + 4;
                            }

                            int pageIndex = 0;
                            // Every slot starts as null, so a missing page leaves its half of a
                            // sheet empty.
                            var paginationOrderPages = new List<OrderPage>();
                            for (int i = 0; i < totalPages; i++)
                            {
                                paginationOrderPages.Add(null);
                            }

                            // Imposition in blocks of four. Order pages A, B, C, D go to slots 0,
                            // 3, 1, 2. Since each sheet takes two slots, the front shows A left
                            // and C right, and the back shows D left and B right.
                            foreach (var chunk in chunks.Select(x => x.ToList()))
                            {
                                paginationOrderPages[pageIndex] = chunk[0];
                                if (chunk.Count > 1)
                                {
                                    paginationOrderPages[pageIndex + 3] = chunk[1];
                                    if (chunk.Count > 2)
                                    {
                                        paginationOrderPages[pageIndex + 1] = chunk[2];
                                        if (chunk.Count > 3)
                                        {
                                            paginationOrderPages[pageIndex + 2] = chunk[3];
                                        }
                                    }
                                }

                                pageIndex += 4;
                            }

                            // Sheets alternate front and back. A new pair Guid starts on each
                            // front, so a front and the back after it share one Guid.
                            bool isFront = true;
                            Guid duplexPrintPairGuid = Guid.Empty;
                            for (int i = 0; i < totalPages; i += 2)
                            {
                                if (isFront)
                                {

                                    duplexPrintPairGuid = Guid.NewGuid();
                                }

                                // Integer division. At 600 dpi the sheet is 4896 by 2472, and it
                                // is recomputed for every sheet.
                                int dpiFactor = channel.GetDpiY() / 300;

                                int totalWidth = 2448 * dpiFactor;
                                int totalHeight = 1236 * dpiFactor;

                                // The copy is taken after earlier sheets removed their slots, so
                                // indexes 0 and 1 are always the current sheet's two slots.
                                var pagingOrderPages = paginationOrderPages.ToList();
                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                // The SafeArea attribute is added only for products with a left
                                // margin, with one fixed value for fronts and another for backs.
                                if (orderLine.Product.MarginLeft > 0)
                                {
                                    if (isFront)
                                    {
                                        pagingBitmap.Add(new XAttribute("SafeArea", "14,15,36,15"));
                                    }
                                    else
                                    {
                                        pagingBitmap.Add(new XAttribute("SafeArea", "25,15,25,15"));
                                    }
                                }

                                var leftArea = pagingOrderPages[0];
                                var rightArea = pagingOrderPages[1];

                                if (leftArea != null)
                                {
                                    // The left page gets only Id and X. Its size is not written
                                    // into the layout.
                                    pagingBitmap.Add(new XElement("Page", new XAttribute("Id", leftArea.GlobalUniqueId), new XAttribute("X", 0)));
                                }

                                if (rightArea != null)
                                {
                                    // The right page starts at the channel's MinWidthInPixels,
                                    // truncated to int, regardless of the dpi factor used for the
                                    // sheet.
                                    pagingBitmap.Add(new XElement("Page", new XAttribute("Id", rightArea.GlobalUniqueId), new XAttribute("X", (int)channel.MinWidthInPixels)));
                                }

                                // Cut marks go on fronts only: two vertical 40-pixel ticks at
                                // mid-width, top and bottom. At factor 1 they are at x 1224, from
                                // y 0 to 40 and from 1196 to 1236. The 40 is not scaled by the dpi
                                // factor.
                                if (isFront && outputProfile.PrintCutHelpers)
                                {
                                    var xPosition = totalWidth / 2;
                                    pagingBitmap.Add(new XElement("CutHelper", new XAttribute("X1", xPosition), new XAttribute("Y1", 0), new XAttribute("X2", xPosition), new XAttribute("Y2", 40)));
                                    pagingBitmap.Add(new XElement("CutHelper", new XAttribute("X1", xPosition), new XAttribute("Y1", totalHeight - 40), new XAttribute("X2", xPosition), new XAttribute("Y2", totalHeight)));
                                }

                                // Reference page is the left page, else the right one, else the
                                // first page still queued, so an all-empty sheet still points at
                                // an order page.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = leftArea ?? rightArea ?? pages.FirstOrDefault(),
                                    Position = pagingPosition++,
                                    Printed = false,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();

                                // Dropping the two used slots shifts the next sheet's slots to
                                // indexes 0 and 1.
                                for (int z = 0; z < 2; z++)
                                {
                                    paginationOrderPages.RemoveAt(0);
                                }

                                isFront = !isFront;
                            }
                        }
                        else if (channelMediaSize == IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4 && channel.IsDuplex)
                        {
                            // Kept before the loop dequeues, so the optional trailing blank can
                            // still reference an order page.
                            var firstPage = pages.FirstOrDefault();
                            // Size of the group's first order line, used for every page to decide
                            // rotation; see GetPageSize.
                            var pageSize = this.GetPageSize(group.OrderLine);

                            // Shared across the loop, so Positions go 0, 2, 4, and the trailing
                            // blank takes the next even value.
                            int pagingPosition = 0;
                            Guid duplexPrintPairGuid = Guid.Empty;
                            // One sheet per print, each dequeuing one page. Queue.Dequeue throws
                            // InvalidOperationException if fewer than printedPages pages remain.
                            for (int i = 0; i < printedPages; i++)
                            {
                                int dpiFactor = channel.GetDpiY() / 300;

                                int totalWidth = 2448 * dpiFactor;
                                int totalHeight = 1236 * dpiFactor;

                                var orderPage = pages.Dequeue();
#pragma warning disable IDE0008 // Use explicit type
                                // Even iterations are left (front) sheets and start a new pair
                                // Guid, so pages i and i+1 share a Guid.
                                var isLeft = (i % 2) == 0;
#pragma warning restore IDE0008 // Use explicit type

                                if (isLeft)
                                {
                                    duplexPrintPairGuid = Guid.NewGuid();
                                }

                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                // Left sheets place the page at 0. Right sheets place it at (2448
                                // − 1844) × factor, which is 604 at factor 1 and 1208 at 600 dpi.
                                var leftAreaX = (isLeft) ? 0 : (2448 * dpiFactor) - (1844 * dpiFactor);

                                var leftAreaAngle = 0;
#pragma warning disable IDE0008 // Use explicit type
                                // Strictly taller than wide counts as vertical, so a square page
                                // stays unrotated. Vertical pages are turned 90 degrees on left
                                // sheets and 270 on right sheets.
                                var isVertical = pageSize.Height > pageSize.Width;
#pragma warning restore IDE0008 // Use explicit type
                                if (isVertical)
                                {
                                    if (isLeft)
                                    {
                                        leftAreaAngle = 90;
                                    }
                                    else
                                    {
                                        leftAreaAngle = 270;
                                    }
                                }

                                // Same fixed SafeArea values as the 4x4 branch, chosen by left or
                                // right instead of front or back.
                                if (orderLine.Product.MarginLeft > 0)
                                {
                                    if (isLeft)
                                    {
                                        pagingBitmap.Add(new XAttribute("SafeArea", "14,15,36,15"));
                                    }
                                    else
                                    {
                                        pagingBitmap.Add(new XAttribute("SafeArea", "25,15,25,15"));
                                    }
                                }

                                // Only this branch adds Orientation "H" to the Page element.
                                pagingBitmap.Add(new XElement("Page", new XAttribute("Id", orderPage.GlobalUniqueId), new XAttribute("X", leftAreaX), new XAttribute("Angle", leftAreaAngle), new XAttribute("Orientation", "H")));

                                if (isLeft && outputProfile.PrintCutHelpers)
                                {
                                    // On left sheets the cut ticks sit at 1844 × factor, the width
                                    // the right sheets leave free, rather than at mid-sheet.
                                    var xPosition = (1844 * dpiFactor);
                                    pagingBitmap.Add(new XElement("CutHelper", new XAttribute("X1", xPosition), new XAttribute("Y1", 0), new XAttribute("X2", xPosition), new XAttribute("Y2", 40)));
                                    pagingBitmap.Add(new XElement("CutHelper", new XAttribute("X1", xPosition), new XAttribute("Y1", totalHeight - 40), new XAttribute("X2", xPosition), new XAttribute("Y2", totalHeight)));
                                }



                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = orderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();
                            }

                            // An odd count leaves the last front without a partner. For example, 5
                            // pages produce 5 sheets plus a blank that reuses the last pair Guid
                            // and references the first page.
                            if ((printedPages % 2) == 1)
                            {
                                PrinterQueueDocumentPage blankPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = firstPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                    IsBlank = true,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };

                                printQueueDocument.Pages.Add(blankPage);
                            }
                        }
                        else if (channelMediaSize == IxvonoMediaSize.CSP_8x4 && channel.IsDuplex && group.OrderLine.Product is QuickBookProduct && group.OrderLine.Product.MarginLeft > 0)
                        {
                            // Captured before any dequeue, for the blank rear page after an odd
                            // count.
                            var firstPage = pages.FirstOrDefault();
                            var pageSize = this.GetPageSize(group.OrderLine);

                            int pagingPosition = 0;
                            Guid duplexPrintPairGuid = Guid.Empty;
                            // One page per sheet. Dequeue throws once the queue holds fewer than
                            // printedPages pages.
                            for (int i = 0; i < printedPages; i++)
                            {
                                int dpiFactor = channel.GetDpiY() / 300;

                                int totalWidth = 2448 * dpiFactor;
                                int totalHeight = 1236 * dpiFactor;

                                var orderPage = pages.Dequeue();
#pragma warning disable IDE0008 // Use explicit type
                                // Even iterations start a new pair Guid, pairing each left sheet
                                // with the next one.
                                var isLeft = (i % 2) == 0;
#pragma warning restore IDE0008 // Use explicit type

                                if (isLeft)
                                {
                                    duplexPrintPairGuid = Guid.NewGuid();
                                }

                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                // Unlike the 6x4 branch, both sides start at x 0.
                                var leftAreaX = 0;

                                var leftAreaAngle = 0;
#pragma warning disable IDE0008 // Use explicit type
                                // Strictly taller than wide; vertical pages get 90 degrees on left
                                // sheets and 270 on right ones.
                                var isVertical = pageSize.Height > pageSize.Width;
#pragma warning restore IDE0008 // Use explicit type
                                if (isVertical)
                                {
                                    if (isLeft)
                                    {
                                        leftAreaAngle = 90;
                                    }
                                    else
                                    {
                                        leftAreaAngle = 270;
                                    }
                                }

                                // orderLine is group.OrderLine and the branch condition already
                                // required its product's MarginLeft to be positive, so a SafeArea
                                // is always added here.
                                if (orderLine.Product.MarginLeft > 0)
                                {
                                    if (isLeft)
                                    {
                                        pagingBitmap.Add(new XAttribute("SafeArea", "14,15,36,15"));
                                    }
                                    else
                                    {
                                        pagingBitmap.Add(new XAttribute("SafeArea", "25,15,25,15"));
                                    }
                                }

                                pagingBitmap.Add(new XElement("Page", new XAttribute("Id", orderPage.GlobalUniqueId), new XAttribute("X", leftAreaX), new XAttribute("Angle", leftAreaAngle)));

                                // Positions advance by two per sheet because pagingPosition lives
                                // outside the loop.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = orderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();
                            }

                            // An odd page count gets a blank partner that reuses the last pair
                            // Guid and references the first page.
                            if ((printedPages % 2) == 1)
                            {
                                PrinterQueueDocumentPage blankPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = firstPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                    IsBlank = true,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };

                                printQueueDocument.Pages.Add(blankPage);
                            }
                        }
                        else if (printer.DuplexMode == IxvonoDuplexMode.DS820DX && channel.IsDuplex && new IxvonoMediaSize[] { IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4, IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6, IxvonoMediaSize.VALNORA_CSP_3_9x8x2_ON_8x8 }.Contains(channelMediaSize))
                        {
                            // Only PrintProduct lines get the back-side 180-degree decisions
                            // below; for other products backs stay at 0 degrees.
                            bool include6x4ImageFunnel = group.OrderLine.Product is PrintProduct;
                            int pagingPosition = 0;
                            // Chunks are taken from a list copy of the queue, so the queue itself
                            // is left untouched.
                            var chunks = pages.ToList().Chunk(4).ToList();

                            int totalPages = pages.Count;
                            // Rounds up to a multiple of four, as in the 4x4 branch: 7 pages give
                            // 8 slots.
                            if (totalPages % 4 > 0)
                            {
                                totalPages = (totalPages - totalPages % 4) + 4;
                            }

                            int pageIndex = 0;
                            var paginationOrderPages = new List<OrderPage>();
                            for (int w = 0; w < totalPages; w++)
                            {
                                paginationOrderPages.Add(null);
                            }

                            // Slot order differs from the 4x4 branch. A, B, C, D go to slots 1, 2,
                            // 0, 3, so the front shows C left and A right, and the back shows B
                            // left and D right.
                            foreach (var chunk in chunks.Select(x => x.ToList()))
                            {
                                paginationOrderPages[pageIndex + 1] = chunk[0];
                                if (chunk.Count > 1)
                                {
                                    paginationOrderPages[pageIndex + 2] = chunk[1];
                                    if (chunk.Count > 2)
                                    {
                                        paginationOrderPages[pageIndex] = chunk[2];
                                        if (chunk.Count > 3)
                                        {
                                            paginationOrderPages[pageIndex + 3] = chunk[3];
                                        }
                                    }
                                }

                                pageIndex += 4;
                            }

                            bool isFront = true;
                            Guid duplexPrintPairGuid = Guid.Empty;
                            bool inverted180 = true;
                            bool useInverted180 = true;
                            
                            for (int i = 0; i < totalPages; i += 2)
                            {
                                // Each front starts a new pair Guid and resets both flags, so the
                                // decision is per sheet pair.
                                if (isFront)
                                {

                                    duplexPrintPairGuid = Guid.NewGuid();
                                    inverted180 = true;
                                    useInverted180 = true;
                                }

                                int dpiFactor = channel.GetDpiY() / 300;

                                // The sheet size is the channel size for this line's parameter,
                                // passed through SizeUtils.GetAdjustedSize; the dpi factor above
                                // is not used for it.
                                var channelPageSize = SizeUtils.GetAdjustedSize(channel.GetChannelSize(orderLine.OutputProfileChannelParameter), new Size(3, 2));

                                int totalWidth = (int)channelPageSize.Width;
                                int totalHeight = (int)channelPageSize.Height;

                                // Each half is one pixel wider than half the sheet and one pixel
                                // taller than the sheet. A 2400 by 1200 sheet gives 1201 by 1201
                                // halves.
                                int portraitX = (totalWidth / 2) + 1;
                                int portraitY = (totalHeight / 1) + 1;

                                

                                var pagingOrderPages = paginationOrderPages.ToList();
                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                var leftArea = pagingOrderPages[0];
                                var rightArea = pagingOrderPages[1];

                                // The checks are crossed on fronts: leftVertical tests the right
                                // page, rightVertical tests the left page.
                                bool leftVertical = (isFront) ? this.IsVertical(rightArea) : this.IsVertical(leftArea);
                                bool rightVertical = (isFront) ? this.IsVertical(leftArea) : this.IsVertical(rightArea);
                                // On a front this sets the flag from that page. On the back it
                                // stays true only if it was already true and the back page is also
                                // vertical. So a back's left page turns 180 only when the front's
                                // right page and the back's left page are both vertical, and
                                // likewise for the right side.
                                inverted180 = (!inverted180) ? false : leftVertical;
                                useInverted180 = (!useInverted180) ? false : rightVertical;

                                

                                int leftAngle = 0;
                                int rightAngle = 0;
                                // Fronts always turn both pages 180 degrees. Backs turn a side
                                // only for PrintProduct lines whose flag survived.
                                if (isFront)
                                {
                                    leftAngle = 180;
                                    rightAngle = 180;
                                }
                                else if (include6x4ImageFunnel)
                                {
                                    if (inverted180)
                                    {
                                        leftAngle = 180;
                                    }

                                    if (useInverted180)
                                    {
                                        rightAngle = 180;
                                    }
                                }

                                if (leftArea != null)
                                {
                                    // Page elements carry explicit size and AutoRotate, unlike the
                                    // 4x4 branch.
                                    pagingBitmap.Add(new XElement("Page", new XAttribute("Id", leftArea.GlobalUniqueId), new XAttribute("X", 0), new XAttribute("Y", 0), new XAttribute("Width", portraitX), new XAttribute("Height", portraitY), new XAttribute("AutoRotate", true), new XAttribute("Angle", leftAngle)));
                                }

                                if (rightArea != null)
                                {
                                    pagingBitmap.Add(new XElement("Page", new XAttribute("Id", rightArea.GlobalUniqueId), new XAttribute("X", portraitX), new XAttribute("Y", 0), new XAttribute("Width", portraitX), new XAttribute("Height", portraitY), new XAttribute("AutoRotate", true), new XAttribute("Angle", rightAngle)));
                                }

                                // Reference page is the left page, else the right, else the first
                                // queued page.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = (leftArea ?? rightArea) ?? pages.FirstOrDefault(),
                                    Position = pagingPosition++,
                                    Printed = false,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();

                                // Removes the two slots just used so the next sheet reads indexes
                                // 0 and 1.
                                for (int z = 0; z < 2; z++)
                                {
                                    paginationOrderPages.RemoveAt(0);
                                }

                                isFront = !isFront;
                            }
                        }
                        else if (printer.DuplexMode == IxvonoDuplexMode.DS820DX && channel.IsDuplex && new IxvonoMediaSize[] { IxvonoMediaSize.VALNORA_CSP_6x4_FOLDED_ON_8x8, IxvonoMediaSize.VALNORA_CSP_5x7_FOLDED_ON_8x10, IxvonoMediaSize.VALNORA_CSP_8x5_FOLDED_ON_8x10, IxvonoMediaSize.VALNORA_CSP_6x8_FOLDED_ON_8x12 }.Contains(channel.MediaSize))
                        {
                            // Sheet size comes from the channel size for this parameter; the full
                            // page size from the channel's maximum pixel size. Both pass through
                            // GetAdjustedSize.
                            var channelPageSize = SizeUtils.GetAdjustedSize(channel.GetChannelSize(orderLine.OutputProfileChannelParameter), new Size(3, 2));
                            var channelFullPageSize = SizeUtils.GetAdjustedSize(new Size(channel.MaxWidthInPixels, channel.MaxHeightInPixels), new Size(3, 2));

                            var totalWidth = (int)channelPageSize.Width;
                            var totalHeight = (int)channelPageSize.Height;

                            int pageWidth = totalWidth;
                            int pageHeight = totalHeight;

                            // The 6x4 folded size is handled differently from the other three
                            // folded sizes in size, order and rotation.
                            bool is6x4 = channel.MediaSize == IxvonoMediaSize.VALNORA_CSP_6x4_FOLDED_ON_8x8;
                            // With exact measures the page takes the channel's full maximum size,
                            // and for 6x4 its width and height are swapped. Otherwise the page
                            // fills the sheet.
                            if (channel.UseExactMeasures)
                            {

                                pageWidth = (int)channelFullPageSize.Width;
                                pageHeight = (int)channelFullPageSize.Height;

                                if (is6x4)
                                {
                                    pageWidth = (int)channelFullPageSize.Height;
                                    pageHeight = (int)channelFullPageSize.Width;
                                }
                            }

                            // Works on a copy, so this branch does not dequeue from the group
                            // queue.
                            var orderedPages = pages.ToList();

                            if (!is6x4)
                            {
                                // Pages of every folded size but 6x4 are laid out in reverse: 1,
                                // 2, 3, 4 become 4, 3, 2, 1.
                                orderedPages.Reverse();
                            }

                            bool isFront = true;
                            Guid duplexPrintPairGuid = Guid.Empty;
                            int recto = 0;
                            // Each page gets its own sheet. Sides alternate front and back, with a
                            // new pair Guid on each front.
                            foreach (var orderPage in orderedPages)
                            {
                                if (isFront)
                                {
                                    duplexPrintPairGuid = Guid.NewGuid();
                                }

                                var x = 0;
                                var y = 0;
                                // Default rotation is 180 degrees. Exact-measure 6x4 uses 270 on
                                // fronts and 90 on backs instead.
                                int angle = 180;

                                bool autoRotate = true;

                                if (channel.UseExactMeasures)
                                {
                                    if (is6x4)
                                    {
                                        angle = isFront ? 270 : 90;
                                        // Exact 6x4 fronts sit at the left edge and backs are
                                        // right-aligned. The other exact sizes are bottom-aligned.
                                        x = isFront ? 0 : totalWidth - pageWidth;
                                    }
                                    else
                                    {
                                        y = totalHeight - pageHeight;
                                    }
                                }


                                XElement document = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                document.Add(new XElement("Page", new XAttribute("Id", orderPage.GlobalUniqueId), new XAttribute("X", x), new XAttribute("Y", y), new XAttribute("Width", pageWidth), new XAttribute("Height", pageHeight), new XAttribute("AutoRotate", autoRotate), new XAttribute("Angle", angle)));

                                // recto is incremented twice per page, so Positions run 0, 2, 4.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = orderPage,
                                    Position = recto++,
                                    Printed = false,
                                    DuplexPrintPairGuid = duplexPrintPairGuid,
                                };
                                recto++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = document.ToString();

                                isFront = !isFront;
                            }
                        }
                        else if (printer.DuplexMode == IxvonoDuplexMode.DS820DX && channel.IsDuplex && new IxvonoMediaSize[] { IxvonoMediaSize.VALNORA_CSP_8x6_ON_8x8_LF, IxvonoMediaSize.VALNORA_CSP_8x8_LF, IxvonoMediaSize.VALNORA_CSP_8x10_75_LF, IxvonoMediaSize.VALNORA_CSP_8x12_LF }.Contains(channel.MediaSize))
                        {
                            int pagingPosition = 0;

                            var channelPageSize = SizeUtils.GetAdjustedSize(channel.GetChannelSize(orderLine.OutputProfileChannelParameter), new Size(3, 2));
                            var channelFullPageSize = SizeUtils.GetAdjustedSize(new Size(channel.MaxWidthInPixels, channel.MaxHeightInPixels), new Size(3, 2));

                            var totalWidth = (int)channelPageSize.Width;
                            var totalHeight = (int)channelPageSize.Height;

                            int pageWidth = totalWidth;
                            int pageHeight = totalHeight;

                            // For 8x6 on 8x8 the page size is swapped after the exact-measure
                            // choice, whether or not exact measures are on.
                            bool isInverted = channel.MediaSize == IxvonoMediaSize.VALNORA_CSP_8x6_ON_8x8_LF;
                            if (channel.UseExactMeasures)
                            {

                                pageWidth = (int)channelFullPageSize.Width;
                                pageHeight = (int)channelFullPageSize.Height;

                            }

                            if (isInverted)
                            {
                                var tmp = pageWidth;
                                pageWidth = pageHeight;
                                pageHeight = tmp;
                            }

                            bool isFront = true;
                            Guid duplexPrintPairGuid = Guid.Empty;
                            // Steps by two over printedPages and skips once the queue is empty.
                            // Both dequeues need a page, so a single leftover page makes the
                            // second Dequeue throw.
                            for (int i = 0; i < printedPages; i += 2)
                            {
                                if (pages.Count == 0) continue;

                                var orderPage1 = pages.Dequeue();
                                var orderPage2 = pages.Dequeue();

                                // Each pair is laid out second page first: P1, P2 give a front
                                // with P2 and a back with P1, sharing one pair Guid.
                                var orderPages = new List<OrderPage>() { orderPage2, orderPage1 };

                                foreach (var orderPage in orderPages)
                                {
                                    if (isFront)
                                    {
                                        duplexPrintPairGuid = Guid.NewGuid();
                                    }

                                    var x = 0;
                                    var y = 0;
                                    var angle = 0;

                                    bool autoRotate = true;

                                    // With exact measures, inverted pages sit left on fronts and
                                    // right-aligned on backs; other sizes are bottom-aligned on
                                    // both sides.
                                    if (channel.UseExactMeasures)
                                    {
                                        if (isInverted)
                                        {
                                            x = isFront ? 0 : totalWidth - pageWidth;
                                        }
                                        else
                                        {
                                            y = totalHeight - pageHeight;
                                        }
                                    }

                                    // Inverted pages use 0 on fronts and 180 on backs, 8x8_LF uses
                                    // 90 and 270, and the other LF sizes stay at 0.
                                    if (isInverted)
                                    {
                                        angle = isFront ? 0 : 180;
                                    }
                                    else if (channel.MediaSize == IxvonoMediaSize.VALNORA_CSP_8x8_LF)
                                    {
                                        angle = isFront ? 90 : 270;
                                    }


                                    XElement document = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                    document.Add(new XElement("Page", new XAttribute("Id", orderPage.GlobalUniqueId), new XAttribute("X", x), new XAttribute("Y", y), new XAttribute("Width", pageWidth), new XAttribute("Height", pageHeight), new XAttribute("AutoRotate", autoRotate), new XAttribute("Angle", angle)));

                                    // Positions advance by two per page across the whole branch.
                                    PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                    {
                                        OrderPage = orderPage,
                                        Position = pagingPosition++,
                                        Printed = false,
                                        DuplexPrintPairGuid = duplexPrintPairGuid,
                                    };
                                    pagingPosition++;

                                    printQueueDocument.Pages.Add(printPage);
                                    printPage.LayoutXml = document.ToString();

                                    isFront = !isFront;
                                }
                            }
                        }
                        else if (channel.UseExactMeasures || channel.Rows > 1 || channel.Columns > 1)
                        {
                            int rows = Math.Max(channel.Rows, 1);
                            int columns = Math.Max(channel.Columns, 1);

                            int cells = rows * columns;

                            // One sheet per chunk. Pages are dequeued from the queue, and slots
                            // left after it empties stay empty here.
                            List<List<OrderPage>> chunks = pages.Chunk(cells).ToList();
                            // Starts false so the first toggle makes the first sheet a front.
                            // Non-duplex channels force every sheet to be a front.
                            var isFront = false;
                            var pairGuid = Guid.Empty;

                            foreach (var chunk in chunks.Select(x => x.ToList()))
                            {
                                isFront = !(isFront);

                                if (!channel.IsDuplex)
                                {
                                    isFront = true;
                                }

                                // A new pair Guid on each duplex front, so every front and the
                                // following back share it.
                                if (isFront && channel.IsDuplex)
                                {
                                    pairGuid = Guid.NewGuid();
                                }

                                // First page of this sheet, used as the queue page's reference.
                                OrderPage pagingOrderPage = pages.FirstOrDefault();
                                int pagingPosition = 0;

                                var channelPageSize = SizeUtils.GetAdjustedSize(channel.GetChannelSize(orderLine.OutputProfileChannelParameter), new Size(3, 2));
                                int totalWidth = (int)channelPageSize.Width;
                                int totalHeight = (int)channelPageSize.Height;

                                XElement pagingBitmap = new XElement("Sheet", new XAttribute("Width", totalWidth), new XAttribute("Height", totalHeight));

                                int y = 0;

                                // Cells are one pixel larger than an even share: a 2400 by 1800
                                // sheet with 2 columns and 3 rows gives 1201 by 601 cells.
                                int w = totalWidth / columns + 1;
                                int h = totalHeight / rows + 1;

                                // Exact measures use the channel's maximum pixel size per cell. A
                                // single-cell grid swaps it when its orientation differs from the
                                // sheet's.
                                if (channel.UseExactMeasures)
                                {
                                    w = (int)channel.MaxWidthInPixels;
                                    h = (int)channel.MaxHeightInPixels;

                                    if (rows == 1 && columns == 1 && !SizeUtils.HaveSameOrientations(channelPageSize, new Size(w, h)))
                                    {
                                        w = (int)channel.MaxHeightInPixels;
                                        h = (int)channel.MaxWidthInPixels;
                                    }
                                }

                                // The outer loop runs over rows and moves y down by the cell
                                // height; the inner loop runs over columns and moves x2 right.
                                for (int xcell = 0; xcell < rows; xcell++)
                                {
                                    int x2 = 0;

                                    if (channel.UseExactMeasures)
                                    {
                                        // With exact measures, fronts start at the left edge and
                                        // backs start at totalWidth − w × columns, so the grid is
                                        // right-aligned on backs.
                                        x2 = isFront ? 0 : totalWidth - (w * columns);
                                    }

                                    for (int ycell = 0; ycell < columns; ycell++)
                                    {
                                        // Only pages actually dequeued are placed, so this
                                        // fallback value is never added to the layout.
                                        OrderPage currentOrderPage = chunk.LastOrDefault();

                                        if (pages.Count > 0)
                                        {
                                            currentOrderPage = pages.Dequeue();

                                            if (currentOrderPage != null)
                                            {
                                                int angle = 0;

                                                pagingBitmap.Add(new XElement("Page", new XAttribute("Id", currentOrderPage.GlobalUniqueId), new XAttribute("X", x2), new XAttribute("Y", y), new XAttribute("Width", w), new XAttribute("Height", h), new XAttribute("AutoRotate", true), new XAttribute("Angle", angle)));

                                                x2 += w;
                                            }
                                        }
                                    }

                                    y += h;
                                }

                                // One queue page per grid sheet; the cells are only in LayoutXml.
                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = pagingOrderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                };

                                // Only duplex channels get a pair Guid on grid sheets.
                                if (channel.IsDuplex)
                                {
                                    printPage.DuplexPrintPairGuid = pairGuid;
                                }
                                pagingPosition++;

                                printQueueDocument.Pages.Add(printPage);
                                printPage.LayoutXml = pagingBitmap.ToString();
                            }
                        }
                        else
                        {
                            // Plain layout: one queue page per order page, with no LayoutXml;
                            // Positions advance by one.
                            int pagingPosition = 0;

                            var isFront = false;
                            var pairGuid = Guid.Empty;
                            // Runs printedPages times but stops taking pages once the queue is
                            // empty, so a short queue gives fewer queue pages instead of an error.
                            for (int i = 0; i < printedPages; i++)
                            {
                                if (pages.Count == 0) continue;

                                // Sides toggle per order page, and non-duplex channels keep every
                                // page a front.
                                isFront = !(isFront);

                                if (!channel.IsDuplex)
                                {
                                    isFront = true;
                                }

                                if (isFront && channel.IsDuplex)
                                {
                                    pairGuid = Guid.NewGuid();
                                }

                                var orderPage = pages.Dequeue();

                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderPage = orderPage,
                                    Position = pagingPosition++,
                                    Printed = false,
                                };

                                if (channel.IsDuplex)
                                {
                                    printPage.DuplexPrintPairGuid = pairGuid;
                                }

                                printQueueDocument.Pages.Add(printPage);

                                // For duplex products that print with a blank rear, each page is
                                // followed by a blank queue page with the same OrderPage, the same
                                // pair Guid and the next Position.
                                if (group.OrderLine.Product.PrintWithBlankRearOnDuplexChannels && channel.IsDuplex)
                                {
                                    var blankPrintPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                    {
                                        OrderPage = orderPage,
                                        Position = pagingPosition++,
                                        Printed = false,
                                        IsBlank = true,
                                        DuplexPrintPairGuid = pairGuid
                                    };

                                    printQueueDocument.Pages.Add(blankPrintPage);
                                }
                            }

                            // Tower mode renumbers the whole document from 0. Pages that are not
                            // index prints come first, highest Position first, then index-print
                            // pages, also highest first. With Positions 0 to 3 where 1 is an index
                            // print, 3, 2, 0 become 0, 1, 2 and 1 becomes 3.
                            if (useLastPrinter)
                            {
                                int position = 0;
                                var pagesOrder = printQueueDocument.Pages.Where(x => x.OrderPage != null && x.OrderPage.IsIndexPrint).OrderByDescending(x => x.Position);
                                var indexOrder = printQueueDocument.Pages.Except(pagesOrder).OrderByDescending(x => x.Position);
                                // The two sets are disjoint, so Union only concatenates them in
                                // that order.
                                var newOrder = indexOrder.Union(pagesOrder);

                                foreach (var page in newOrder.ToList())
                                {
                                    page.Position = position++;
                                }
                            }

                            // Separators exist only in this plain branch. One is appended per
                            // document, after the renumbering, with no OrderPage, the order line
                            // key, and a serialized element built from this printer's quantity,
                            // its index and the number of printers in use.
                            if (includeOrderSeparatorPages)
                            {
                                FrameworkElement element = orderEnvelope.CreateSeparatorElement(printedPages, printerIndex, printersInUse);

                                PrinterQueueDocumentPage printPage = new PrinterQueueDocumentPage(orderEnvelope.UnitOfWork)
                                {
                                    OrderLineKey = group.OrderLine.Oid,
                                    OrderPage = null,
                                    Position = pagingPosition++,
                                    Printed = false,
                                    SpecialLayout = element.ConvertObjectToString()
                                };

                                printQueueDocument.Pages.Add(printPage);
                            }
                        }
                    }
                }
            }

            /* A questo punto devo ordinare gli SetMiniLabSerialNo sulla base della @Position all'interno degli OrderLine */
            foreach (OrderLine orderLine in orderEnvelope.GetSortedOrderLines())
            {
                // Numbering restarts at 1 for each order line and spans all its queue documents,
                // following Position. OrderBy is stable, so pages with equal Positions keep their
                // collection order.
                int miniLabSerialNo = 1;
                foreach (PrinterQueueDocumentPage page in orderLine.PrinterQueueDocuments.SelectMany(x => x.Pages).OrderBy(x => x.Position).ToList())
                {
                    page.SetMiniLabSerialNo = miniLabSerialNo;
                    miniLabSerialNo++;
                }
            }
        }

        /// <summary>
        /// Builds groups in a linear search over earlier groups. Order lines with the same channel,
        /// the same parameter ignoring case (for example "A4" and "a4") and the same paper type
        /// share one group and one page queue.
        /// </summary>
        private List<IxvonoPrintGroup> GetGroups(OrderEnvelope orderEnvelope)
        {
            List<IxvonoPrintGroup> groups = new List<IxvonoPrintGroup>();

            foreach (OrderLine orderLine in orderEnvelope.GetSortedOrderLines()) // Ordine di posizione
            {
                IxvonoPrintGroup group = groups.Where(x => x.Channel == orderLine.OutputProfileChannel && string.Equals(x.Parameter, orderLine.OutputProfileChannelParameter, StringComparison.OrdinalIgnoreCase) && x.PaperType == orderLine.PaperType).FirstOrDefault();

                // The first line of a new group becomes its OrderLine and supplies its keys.
                if (group == null)
                {
                    group = new IxvonoPrintGroup(orderLine);
                    groups.Add(group);
                }

                var channel = (IxvonoOutputProfileChannel)orderLine.OutputProfileChannel;
                // The duplex flag of each line's own channel tells GetQueueOfPagesToPrint which
                // side to start from. Pages are appended after those of earlier lines in the
                // group.
                bool printingFromFrontSide = channel.IsDuplex;

                foreach (OrderPage page in orderLine.GetQueueOfPagesToPrint(printingFromFrontSide))
                {
                    group.Pages.Enqueue(page);
                }
            }

            return groups;
        }

        /// <summary>
        /// Returns the first Flexy composition page's size when the line has composition XML with
        /// pages. Otherwise it composes the line's first order page and reads the image's pixel
        /// size, which needs at least one order page.
        /// </summary>
        private Size GetPageSize(OrderLine orderLine)
        {
            var orderPage = orderLine.Pages.FirstOrDefault();

            /* getting correct print page */
            if (orderLine.FlexyCompositionXml.HasContent())
            {
                FlexyComposition composition = orderLine.GetFlexyComposition();
                if (composition.Pages.Count > 0)
                {
                    var firstPage = composition.Pages.First();
                    return new Size(firstPage.Width, firstPage.Height);
                }
            }

            string imagePath = orderPage.Compose().FullName;
            var printingSize = ImagingUtils.GetImageSizeInPixel(imagePath);

            return printingSize;
        }

        /// <summary>
        /// Computes how many prints each printer takes. Candidates are filtered by validity and
        /// stock, optionally padded by one print per printer for separators, and then split either
        /// greedily by images per cycle (when stock is checked) or evenly.
        /// </summary>
        private Dictionary<IxvonoPrinter, int> GetPrintersAndQuantities(IxvonoOutputProfile outputProfile, int totalPrints, IxvonoMediaSize mediaSize, ICollection<IxvonoPrinter> printers, bool includeSeparatorPages)
        {
            /* Prendo le sole stampanti valide */
            List<IxvonoPrinter> availablePrinters = printers.Where(x => x.IsYetValid()).ToList();

            // With stock checking on, printers must have at least one full page of images left for
            // this media size.
            if (outputProfile.VerifyRemainingPrints)
                availablePrinters = availablePrinters.Where(x => x.GetRemainingPrintsPerMediaSize(mediaSize) >= x.GetImagesPerPageByMediaSize(mediaSize)).ToList();

            // If filtering leaves no printer, all candidates are used again, including those that
            // failed IsYetValid.
            if (availablePrinters.Count == 0)
            {
                availablePrinters = printers.ToList();
            }

            // Separator pages are counted only when remaining prints are verified.
            if (!outputProfile.VerifyRemainingPrints)
            {
                includeSeparatorPages = false;
            }

            // One extra print per available printer. For example, 10 prints on 2 printers are
            // split as 12, and the final loop takes one back from each printer.
            if (includeSeparatorPages)
            {
                totalPrints += availablePrinters.Count;
            }

            bool ignoreSafetyStock = false;
            // Safety stock is used only if at least two printers have more RemainingPrints than
            // the safety stock and their media-size stock covers the total. Otherwise the split
            // falls back to stock-limited shares in the even split.
            if (outputProfile.SafetyStock > 0)
            {
                var safetyStockPrinters = availablePrinters.Where(x => x.RemainingPrints > outputProfile.SafetyStock).ToList();

                if (safetyStockPrinters.Count > 1)
                {
                    if (safetyStockPrinters.Sum(x => x.GetRemainingPrintsPerMediaSize(mediaSize)) >= totalPrints)
                    {
                        availablePrinters = safetyStockPrinters;
                    }
                    else
                    {
                        ignoreSafetyStock = true;
                    }
                }
                else
                {
                    ignoreSafetyStock = true;
                }
            }


            // Every available printer starts at zero, so later additions only need the indexer.
            Dictionary<IxvonoPrinter, int> printersAndQuantities = new Dictionary<IxvonoPrinter, int>();

            /* Inizializzo il dictionary */
            foreach (IxvonoPrinter printer in availablePrinters)
            {
                printersAndQuantities.Add(printer, 0);
            }

            int missingPrints = totalPrints;

            // Greedy split, used when stock is checked and safety stock was not given up.
            if (outputProfile.VerifyRemainingPrints && !ignoreSafetyStock)
            {
                // If total stock falls short from the start, the per-printer stock limit is
                // skipped at once.
                int totalPrinters = availablePrinters.Sum(x => x.RemainingPrints);
                var totalPrintsAvailable = totalPrinters >= totalPrints;

                while (missingPrints > 0)
                {
                    int missingBeforePass = missingPrints;
                    // The order is fixed at the start of each pass, since OrderBy computes every
                    // key from missingPrints then. With 5 missing, a printer taking 4 per cycle
                    // (distance 1) goes before one taking 2 (distance 3): the first takes 4 and
                    // the second takes the remaining 1.
                    foreach (IxvonoPrinter printer in availablePrinters.OrderBy(x => Math.Abs(x.GetImagesPerPageByMediaSize(mediaSize) - missingPrints)))
                    {
                        var remainingPrints = printer.GetRemainingPrintsPerMediaSize(mediaSize);
                        var imagesPerCycle = printer.GetImagesPerPageByMediaSize(mediaSize);
                        var printed = Math.Min(imagesPerCycle, missingPrints);
                        // A printer takes its share only while its stock still covers its running
                        // total, unless stock is already known to be short.
                        if (!totalPrintsAvailable || remainingPrints >= (printersAndQuantities[printer] + printed))
                        {
                            printersAndQuantities[printer] = printersAndQuantities[printer] + printed;
                            missingPrints -= printed;
                        }
                    }

                    // No printer could take a cycle in this pass, so stock is no longer checked.
                    if (missingPrints == missingBeforePass)
                    {
                        totalPrintsAvailable = false;
                    }
                }
            }
            else
            {
                // Even split. If any candidate, including those filtered out, has a per-job count,
                // each printer instead takes up to its own count per pass.
                bool useNumberOfPrintsPerJob = printers.Any(x => x.NumberOfPrintsPerJob > 0);
                this.Logger.Info("Verify useNumberOfPrintsPerJob");
                foreach (IxvonoPrinter printer in printers)
                {
                    this.Logger.Info(printer.SerialNumber + " -> " + printer.NumberOfPrintsPerJob);
                }

                while (missingPrints > 0)
                {
                    int missingBeforePass = missingPrints;
                    // Shares are recomputed as printers are visited. 10 prints over 3 printers
                    // give 10/3 = 3, then 7/2 = 3, then 4/1 = 4.
                    int remainingPrinters = availablePrinters.Count;
                    foreach (IxvonoPrinter printer in availablePrinters.ToList())
                    {
                        int printsForThisPrinter = missingPrints / remainingPrinters;

                        if (useNumberOfPrintsPerJob) // Per la stampa regalo, le stampanti regalo devono avere un alto numero per stampare nel proprio torcellatore
                        {
                            // With per-job counts a printer takes min(its count, missing). A
                            // printer with count 5 and 12 missing gets 5, 5 and 2 over three
                            // passes, while a printer with count 0 gets nothing.
                            printsForThisPrinter = Math.Min(printer.NumberOfPrintsPerJob, missingPrints);
                            this.Logger.Info("useNumberOfPrintsPerJob", LogParams.Add("printsForThisPrinter", printsForThisPrinter).And("SerialNumber", printer.SerialNumber).And("NumberOfPrintsPerJob", printer.NumberOfPrintsPerJob));
                        }

                        if (ignoreSafetyStock)
                        {
                            // When safety stock was given up, each printer takes up to its
                            // media-size stock, and that overrides the shares computed above.
                            printsForThisPrinter = Math.Min(missingPrints, printer.GetRemainingPrintsPerMediaSize(mediaSize));
                        }

                        missingPrints -= printsForThisPrinter;

                        // Zero shares are not written, so printers that received nothing keep
                        // their initial zero.
                        if (printsForThisPrinter > 0)
                        {
                            // Se la stampante non era già nel dictionary la inizializzo a 0
                            if (!printersAndQuantities.ContainsKey(printer))
                            {
                                printersAndQuantities[printer] = 0;
                            }

                            printersAndQuantities[printer] = printersAndQuantities[printer] + printsForThisPrinter;
                        }
                        remainingPrinters--;
                    }

                    // Remaining stock is used up, so the rest is split without the stock limit.
                    if (missingPrints == missingBeforePass)
                    {
                        ignoreSafetyStock = false;
                    }
                }

                if (useNumberOfPrintsPerJob)
                {
                    this.Logger.Info("Result");
                    foreach (KeyValuePair<IxvonoPrinter, int> kvp in printersAndQuantities)
                    {
                        this.Logger.Info(kvp.Key.SerialNumber + " -> " + kvp.Value);
                    }
                }
            }
            /* Elimino dai valori una stampa per tenere conto del fatto che dovrò fare o 2 stampe (quella di separazione) o niente 
             * (alla fine quello che si stampa si compensa tra 1 e 0) */
            if (includeSeparatorPages)
                foreach (IxvonoPrinter printer in printersAndQuantities.Keys.ToList())
                {
                    printersAndQuantities[printer] = printersAndQuantities[printer] - 1;
                }

            return printersAndQuantities;
        }

        /// <summary>
        /// Deals pages round-robin into printerCount lists and then concatenates the lists. 5 pages
        /// for 2 printers come out as 1, 3, 5, 2, 4. The input queue is drained, and with pages but
        /// printerCount 0 the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        private Queue<OrderPage> GetQueueForTowerPrinters(int printerCount, Queue<OrderPage> pages)
        {
            Queue<OrderPage> output = new Queue<OrderPage>();

            Dictionary<int, List<OrderPage>> components = new Dictionary<int, List<OrderPage>>();

            for (int i = 0; i < printerCount; i++)
            {
                components[i] = new List<OrderPage>();
            }

            int componentIndex = 0;
            while (pages.Count > 0)
            {
                if (componentIndex >= printerCount)
                {
                    componentIndex = 0;
                }

                components[componentIndex].Add(pages.Dequeue());
                componentIndex++;
            }

            for (int i = 0; i < printerCount; i++)
            {
                foreach (var page in components[i])
                {
                    output.Enqueue(page);
                }
            }
            return output;
        }

        /* Calcola la disposizione della pagina e restituisce se è verticale o meno */
        private bool IsVertical(OrderPage orderPage)
        {
            // Returns false for null, unparsable layouts and missing attributes, since the casts
            // on a null attribute throw and the catch logs and returns false. Square pages count
            // as vertical here (>=), unlike the strict comparison used with GetPageSize.
            try
            {
                if (orderPage == null)
                {
                    return false;
                }

                var layout = orderPage.Layout;
                var xml = XElement.Parse(orderPage.Layout);
                int printingWidth, printingHeight;

                // A PageImageControl root uses its suggested image size; any other root uses the
                // Width and Height of its first descendant element.
                if (xml.Name.LocalName == "PageImageControl")
                {
                    printingWidth = (int)xml.Attribute("SuggestedImageWidth");
                    printingHeight = (int)xml.Attribute("SuggestedImageHeight");

                    return (printingHeight >= printingWidth);
                }
                else if (xml.Descendants().FirstOrDefault() != null)
                {
                    var zzz = xml.Descendants().FirstOrDefault();
                    double widthF = (double)zzz.Attribute("Width");
                    double heightF = (double)zzz.Attribute("Height");

                    return (heightF >= widthF);

                }
                
                return false;
                
            }
            catch (Exception ex)
            {
                this.Logger.Info("IsVertical Exception", ex);

                return false;
            }
        }

        /// <summary>
        /// Classe di raggruppamento di OrderLines per Channel 
        /// </summary>
        private class IxvonoPrintGroup
        {
            /// <summary>
            /// Keys are copied from the first order line. Pages starts empty and is filled by
            /// GetGroups with the pages of every matching line.
            /// </summary>
            public IxvonoPrintGroup(OrderLine orderLine)
            {
                this.OrderLine = orderLine;
                this.Channel = orderLine.OutputProfileChannel;
                this.Parameter = orderLine.OutputProfileChannelParameter;
                this.PaperType = orderLine.PaperType;
                this.Pages = new Queue<OrderPage>();
            }

            public OutputProfileChannel Channel { get; private set; }

            public OrderLine OrderLine { get; private set; }

            /// <summary>
            /// This queue is shared by all printers of the group; the layout branches dequeue from
            /// it directly.
            /// </summary>
            public Queue<OrderPage> Pages { get; private set; }

            public PaperType PaperType { get; private set; }

            public string Parameter { get; private set; }

            public bool IncludeOrderSeparatorPages()
            {
                OutputProfile outputProfile = this.Channel.OutputProfile;

                IxvonoOutputProfileChannel channel = this.Channel as IxvonoOutputProfileChannel;

                // A separator needs the profile option, a total print count of at least the
                // minimum, a channel that is neither duplex nor panorama, and, for this channel
                // type, one of the listed media sizes. The IXVONO print tool family always allows it.
                if (!outputProfile.PrintOrderSeparatorPages)
                {
                    return false;
                }

                // The minimum is compared with the total prints of the group's first order line
                // only, not of every line merged into the group.
                if (outputProfile.PrintOrderSeparatorPagesMinQuantity > OrderLine.CountTotalPrints())
                {
                    return false;
                }

                if (Channel.IsDuplex) return false;
                if (Channel.IsPanorama) return false;

                // For a channel that is not an IxvonoOutputProfileChannel the cast gives null, the
                // media check is skipped, and the method returns true once the earlier checks
                // pass.
                if (channel != null)
                {
                    if (DomainGlobal.IsIxvonoPrintToolFamilyProduct) return true;

                    IxvonoMediaSize[] forbidenMediaSizes = new IxvonoMediaSize[] { IxvonoMediaSize.CSP_5x3, IxvonoMediaSize.CSP_6x4, IxvonoMediaSize.CSP_5x7, IxvonoMediaSize.CSP_6x8, IxvonoMediaSize.CSP_6x9 };
                    if (!forbidenMediaSizes.Contains(channel.MediaSize)) return false;
                }

                return true;
            }

        }
    }
}
