/*
 * Sends the pages of a print-queue document to the first connected Epson SureLab printer through
 * the SDK API. PrintDocument checks the pages, the paper compatibility and the shared printer
 * status, then opens an SDK task. For each page it copies the composed JPEG into the profile's
 * EpsonFiles folder, picks a magazine paper, may add white borders and rotate, builds a PageJob
 * with back-print text and sends it. Each accepted page clears the shared CanPrint flag and is
 * committed as printed, and the task is ended after the loop or when an exception occurs. The
 * before and after hooks pause and resume the shared status refresh around the whole document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;

using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK;

using Size = System.Windows.Size;
using Units = ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK.Converters.Units;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
    internal class EpsonSureLabPrinterQueueDocumentPrinter : PrinterQueueDocumentPrinter
    {

        public override void OnAfterPrintDocument()
        {
            base.OnAfterPrintDocument();
            // Resumes the shared status refresh that OnBeforePrintDocument paused; the two hooks
            // bracket the printing of one document.
            EpsonSureLabPrinterStatus.Instance.ResumeRefresh();
            Logger.Info("Refresh ripristinato");
        }

        public override void OnBeforePrintDocument()
        {
            base.OnBeforePrintDocument();
            // Pauses refresh of the shared status object before printing starts;
            // OnAfterPrintDocument resumes it.
            EpsonSureLabPrinterStatus.Instance.SuspendRefresh();
            Logger.Info("Refresh sospeso");
        }

        /// <summary>
        /// Every early return before BeginTask leaves printed unchanged. printed becomes true once
        /// the task is open and the working folder is cleared, and false only when Print rejects a
        /// page. Exceptions, including one from checkStatus, end the task in the catch and then
        /// reach the caller.
        /// </summary>
        public override void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed)
        {
            // Prende dal document la lista delle OrderPages da stampare
            List<PrinterQueueDocumentPage> documentPagesToPrint = document.GetPagesToPrint();
            // An empty page list ends the call with no error recorded, so the caller moves on as
            // if nothing were due.
            if (documentPagesToPrint.Count == 0)
            {
                Logger.Info("Nessuna stampa da effettuare => prossima stampante");
                return;
            }
            // Validazioni iniziali
            OrderLine orderLine = document.OrderLine;
            // Both casts throw InvalidCastException unless the order line's channel and its
            // profile are the Epson SureLab types.
            EpsonSureLabOutputProfileChannel channel = (EpsonSureLabOutputProfileChannel)orderLine.OutputProfileChannel;
            EpsonSureLabOutputProfile outputProfile = (EpsonSureLabOutputProfile)channel.OutputProfile;
            // EpsonFiles under the profile folder is the scratch area for the converted page
            // files; its contents are deleted once a task has begun.
            DirectoryInfoEx epsonFilesDirectoryInfoEx = outputProfile.Directory.GetChildDirectory("EpsonFiles");
            List<PrinterQueueDocumentPage> printerQueueDocumentPages = documentPagesToPrint.ToList();
            if (printerQueueDocumentPages.Count == 0)
            {
                Logger.Info("Nessuna stampa da effettuare => prossima stampante");
                return;
            }
            // A paper-width or paper-type mismatch is recorded in LastError and stops the document
            // before the printer is contacted.
            if (!channel.VerifyPaperWidthAndType(orderLine))
            {
                Logger.Info("La banda della stampante o il tipo di carta non sono compatibili con l'ordine", LogParams.Add("Error", document.LastError));
                document.LastError = "La banda della stampante o il tipo di carta non sono compatibili con l'ordine";
                return;
            }

            // CanPrint is read under the same SyncObject lock that is used when it is cleared
            // after each accepted page. If it is false, the method returns with no error recorded.
            lock (EpsonSureLabPrinterStatus.Instance.SyncObject)
            {
                if (!EpsonSureLabPrinterStatus.Instance.CanPrint)
                {
                    Logger.Info("CanPrint == false => prossima stampante");
                    return;
                }
            }
            // Inizia qui la stampa
            SLD3000Api api = EpsonSureLabPrinterStatus.Instance.GetApi();
            List<DeviceInfo> connectedPrinters = api.GetConnectedPrinters().ToList();
            // Only the first device the SDK reports is used; any other connected printers are
            // ignored.
            DeviceInfo firstPrinter = connectedPrinters.FirstOrDefault();
            if (firstPrinter == null)
            {
                Logger.Info("Nessuna stampante collegata");
                document.LastError = "Nessuna stampante collegata => prossima stampante";

                return;
            }
            // A busy printer is not an error: the method returns and leaves LastError as it was.
            if (api.IsBusy(firstPrinter.ID))
            {
                Logger.Info("La stampante sta già lavorando => prossima stampante");
                return;
            }

            // This is read once per document. Its front and rear magazine entries are the only
            // papers GetPaperInfoToUse chooses from, for every page.
            PrinterInfo printerInfo = api.GetPrinterSystemInfo(firstPrinter.ID);

            // Inizio Task sulla stampante
            uint epsonSureLabTaskID;
            int result = api.BeginTask(firstPrinter.ID, out epsonSureLabTaskID);
            // The printer and task IDs are stored on the document before the result is checked, so
            // they are set even when BeginTask fails.
            document.EpsonSureLabPrinterID = firstPrinter.ID;
            document.EpsonSureLabTaskID = epsonSureLabTaskID;
            Logger.Info("BeginTask", LogParams.Add("Result", result));
            // Any nonzero code is a failure, and the code number goes into LastError.
            if (result != 0)
            {
                document.LastError = "Errore sulla stampante => Codice = " + result;
                return;
            }

            // Pulisco l'area di lavoro
            epsonFilesDirectoryInfoEx.SafeDeleteContent();
            Logger.Info("Directory EpsonFiles pulita");

            // Ciclo su tutte le orderPage in stampa
            List<OrderPage> orderPagesPrinted = new List<OrderPage>();
            printed = true;
            foreach (PrinterQueueDocumentPage printerQueueDocumentPage in printerQueueDocumentPages)
            {
                try
                {
                    checkStatus();
                    // Prendo il file jpg pieno
                    FileInfoEx jpgFileInEx = printerQueueDocumentPage.OrderPage.Compose();
                    // A fresh GUID name keeps each page's copy distinct inside EpsonFiles, and the
                    // copy overwrites any file with that name.
                    FileInfoEx epsonFileToPrint = epsonFilesDirectoryInfoEx.GetChildFile(Path.ChangeExtension(Guid.NewGuid().ToString(), ".jpg"));
                    jpgFileInEx.CopyTo(epsonFileToPrint.FullName, true);
                    // Informazioni da utilizzare per la stampa
                    Size imageSizeInPixels = ImagingUtils.GetImageSizeInPixel(epsonFileToPrint.FullName);
                    // Convenzione: per l'Epson la foto viene vista in verticale, ma non è la Width ma l'Height !!!
                    FileInfoEx fileInfoToPrint = epsonFilesDirectoryInfoEx.GetChildFile(epsonFileToPrint.Name);
                    Logger.Info("EpsonFileToPrint", LogParams.Add("FullName", fileInfoToPrint.FullName));

                    orderPagesPrinted.Add(printerQueueDocumentPage.OrderPage);

                    // The paper is chosen from the composed image size before any change. The
                    // border step and the rotation step then reshape the working copy against that
                    // paper's width, and the size returned after rotation is what the job declares
                    // as its output width and length.
                    PaperInfo paperInfoToUse = GetPaperInfoToUse(printerInfo, orderLine, channel, imageSizeInPixels);
                    // Applico se necessarie le cornici bianche per fixChannel (le ho mantenute per non rompere
                    // il comportamento degli appparecchi già installati)
                    ApplyWhiteBordersToFixChannel(epsonFileToPrint.FullName, paperInfoToUse.MmWidth, channel);
                    // Se è necessario ruoto il file per mantenere la Width verticale
                    Size maxImageSizeProduciblePx = EnsureFileRotationAndGetFinalSizeInPixel(epsonFileToPrint.FullName, paperInfoToUse.MmWidth, channel);
                    // Backprinting
                    string bp1 = printerQueueDocumentPage.OrderPage.GetBackPrint1();
                    string bp2 = printerQueueDocumentPage.OrderPage.GetBackPrint2();
                    // BackPrint di default = FileName e DataOrdine
                    if (String.IsNullOrEmpty(bp1) && String.IsNullOrEmpty(bp2))
                    {
                        // The default back-print applies only when both lines are empty: the file
                        // name, then '#', the order number, ' / ' and the short date in the
                        // current culture. If only one line is set, the other stays as returned.
                        bp1 = printerQueueDocumentPage.OrderPage.FileName;
                        bp2 = String.Format("#{0} / {1}", printerQueueDocumentPage.OrderPage.OrderLine.Order.Number,
                            printerQueueDocumentPage.OrderPage.OrderLine.Order.Date.ToShortDateString());
                    }

                    // Il formato è definito in funzione del Paper che ho trovato compatibile con OrderLine
                    PageJob epsonPageJob = new PageJob
                                               {
                                                   TaskID = epsonSureLabTaskID,
                                                   FullPath = fileInfoToPrint.FullName,
                                                   Paper = paperInfoToUse,
                                                   BackPrint1 = bp1,
                                                   BackPrint2 = bp2,
                                                   PxOutPrintWidth = maxImageSizeProduciblePx.Width,
                                                   PxOutPrintLength = maxImageSizeProduciblePx.Height,
                                                   AppResolution = channel.GetDpiX()
                                               };
                    // The job points at the working copy itself, so FullPath and the conversion
                    // target are the same file. PxOutPrintWidth and PxOutPrintLength are the pixel
                    // size after rotation, and AppResolution is the channel's horizontal DPI.
                    Logger.Info("Job preparato", LogParams.Add("Paper", paperInfoToUse.ToString()));

                    // Converto il file di lavoro nel formato Epson
                    SourceFileConverter.ConvertToBitmapEpson(epsonFileToPrint.FullName, epsonPageJob.FullPath);
                    Logger.Info("Conversione in formato Epson eseguita");

                    // Pulisco
                    jpgFileInEx.SafeDelete();
                    // The deleted file is the composed JPEG; the converted copy in EpsonFiles
                    // stays until the next document clears the folder.
                    Logger.Info("File di lavoro eliminato");

                    // Stampo
                    string statusDescription;
                    // The channel's HighQuality flag is passed to Print; statusDescription is only
                    // logged.
                    result = api.Print(firstPrinter.ID, epsonPageJob, channel.HighQuality, out statusDescription);
                    // Salvo il pageId di Epson che mi consente di effettuare una cancellazione nel caso di
                    // richiesta di stopJob da parte della lista di stampa.
                    printerQueueDocumentPage.EpsonSureLabPageID = epsonPageJob.PageID;
                    Logger.Info("IDs", LogParams.Add("PrinterID", firstPrinter.ID).And("TaskID", epsonSureLabTaskID).And("PageID", epsonPageJob.PageID));
                    Logger.Info("Print", LogParams.Add("Result", result));
                    Logger.Info(statusDescription);
                    // A rejected page stops the loop: later pages are not sent, printed is set to
                    // false, and the task is still ended after the loop.
                    if (result != 0)
                    {
                        document.LastError = "Errore sulla stampante => Codice = " + result;
                        Logger.Info("Non ha stampato la pagina => prossima pagina");
                        printed = false;
                        break;
                    }
                    // Siccome la stampante ha accettato di stampare la pagina, aspetto un attimo prima
                    // di richiamare GetPrinterStatus perchè il Primo piano è occupato
                    lock (EpsonSureLabPrinterStatus.Instance.SyncObject)
                        EpsonSureLabPrinterStatus.Instance.CanPrint = false;

                    // Only pages accepted with result 0 get here. CanPrint was just cleared under
                    // the lock, and this method never sets it back to true. Each page is committed
                    // at once, so a later failure leaves the earlier pages recorded as printed.
                    printerQueueDocumentPage.Printed = true;
                    printerQueueDocumentPage.UnitOfWork.CommitChanges();

                }
                catch (Exception ex)
                {
                    // The task is ended before rethrowing, and the original exception then reaches
                    // the caller unchanged.
                    Logger.Error("Errore nel foreach della stampa", ex);
                    result = api.EndTask(firstPrinter.ID, epsonSureLabTaskID, true);
                    Logger.Info("EndTask nel foreach", LogParams.Add("Result", result));
                    throw;
                }
            }
            result = api.EndTask(firstPrinter.ID, epsonSureLabTaskID, true);
            Logger.Info("EndTask", LogParams.Add("Result", result));
            // A failing EndTask replaces any LastError set by a rejected page in the loop.
            if (result != 0)
            {
                document.LastError = "Errore sulla stampante => Codice = " + result;
            }
        }

        /// <summary>
        /// Grows the canvas by the given margins, paints it white, draws a black rectangle one
        /// pixel inside the image area and then the image over it. The result is saved over the
        /// same file as a JPEG at quality 100. Example: a 1000x1500 image with left and right of 50
        /// becomes 1100x1500, with the image at x=50. The source image is disposed before saving
        /// because Image.FromFile keeps the file locked until then.
        /// </summary>
        private void AddBorder(string file, int top, int left, int bottom, int right)
        {
            Image image = Image.FromFile(file);
            Bitmap bmp = new Bitmap(image.Width + left + right, image.Height + top + bottom);
            using (Graphics grDest = Graphics.FromImage(bmp))
            {
                grDest.CompositingQuality = CompositingQuality.HighQuality;
                grDest.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grDest.SmoothingMode = SmoothingMode.HighQuality;
                grDest.Clear(Color.White);
                // Prima un rettangolo nero
                Rectangle source = new Rectangle(left, top, image.Width, image.Height);
                Rectangle rectangleBorder = new Rectangle(source.X + 1, source.Y + 1, source.Width - 2, source.Height - 2);
                grDest.FillRectangle(Brushes.Black, rectangleBorder);
                // Poi l'immagine sul rettangolo
                grDest.DrawImage(image, source);
            }
            image.Dispose();
            using (IImage newImage = ImagingUtils.OpenImage(bmp))
                newImage.Save(file, ImageFileFormat.Jpeg, 100);

            bmp.Dispose();
        }

        /// <summary>
        /// Runs only when the magazine width matches neither channel width, and pads only when at
        /// least one side of the image, in millimetres, is shorter than the magazine width.
        /// </summary>
        private void ApplyWhiteBordersToFixChannel(string file, int magazineWidthInMm, EpsonSureLabOutputProfileChannel channel)
        {
            // FlexibileProductsMode non abilita questa routine (potrebbero necessitare frame bianchi
            // per il fix channel
            if (channel.PaperWidth1 != magazineWidthInMm && channel.PaperWidth2 != magazineWidthInMm)
            {
                Logger.Info("Applica i bordi bianchi per fix canale");

                Size imageSizeInPixels = ImagingUtils.GetImageSizeInPixel(file);
                decimal imageWidthInMm = Units.PixToMM((decimal)imageSizeInPixels.Width, channel.OutputProfile.DpiX);
                decimal imageHeightInMm = Units.PixToMM((decimal)imageSizeInPixels.Height, channel.OutputProfile.DpiY);
                Logger.Info("Valutazione parametri", LogParams.Add("imageWidthInMm", imageWidthInMm)
                    .And("imageHeightInMm", imageHeightInMm).And("magazineWidthInMm", magazineWidthInMm));
                if (imageWidthInMm < magazineWidthInMm || imageHeightInMm < magazineWidthInMm)
                {
                    bool mustRotate = false;
                    // Rotation picks the side that goes across the paper. If both sides are
                    // shorter than the magazine, the longer one is laid across, so a portrait
                    // image is turned. If only the height is shorter, a width wider than the
                    // magazine forces a turn; if only the width is shorter, no turn is needed.
                    // Example with a 152 mm magazine: 100x150 mm is turned to 150x100, and 200x100
                    // mm is turned to 100x200.
                    if (magazineWidthInMm > imageWidthInMm && magazineWidthInMm > imageHeightInMm)
                    {
                        if (imageHeightInMm > imageWidthInMm)
                            mustRotate = true;
                    }
                    else if (imageWidthInMm > magazineWidthInMm)
                        mustRotate = true;
                    if (mustRotate)
                    {
                        using (IImage image = ImagingUtils.OpenImage(file))
                        {
                            image.Rotate(90);
                            image.Save(file, ImageFileFormat.Jpeg, channel.GetJpegQuality());
                            Logger.Info("Ruotato per altezza");
                        }
                    }
                    // The size is read again because a rotation swaps the sides.
                    imageSizeInPixels = ImagingUtils.GetImageSizeInPixel(file);
                    decimal totWidthInPixel = Units.MMToPix((decimal)magazineWidthInMm, channel.GetDpiX());
                    // The border is the magazine width in pixels at the channel DPI minus the
                    // current image width. Convert.ToInt32 rounds it to the nearest integer, with
                    // halves going to even.
                    int borderInPixel = Convert.ToInt32(totWidthInPixel - (decimal)imageSizeInPixels.Width);
                    // FlexibileProductsMode verifica il tipo di bordi concessi, o "No", oppure  Si con un solo bordo o Si con DoubleWhiteBorder

                    if(channel.GetEpsonSureLabOutputProfile().FlexibleProductsMode == FlexibleProductsMode.SingleWhiteBorder)
                    {
                        // SingleWhiteBorder puts the whole padding on the right. Every other mode
                        // splits it between left and right, and integer division drops one pixel
                        // when the padding is odd: 61 gives 30 and 30.
                        AddBorder(file, 0, 0, 0, borderInPixel);
                    }
                    else
                        AddBorder(file, 0, borderInPixel / 2, 0, borderInPixel / 2);

                    Logger.Info("Applicati bordi bianchi", LogParams.Add("Bordo in pixel", borderInPixel).And("Total", totWidthInPixel).And("ImageSizeInPixel", imageSizeInPixels));
                }
            }
        }

        /// <summary>
        /// Non avendo client con resolutione superiore a FHD che stampano da <= 96mm, questa routine è inutile.
        /// Ma se non la si abilita si crea una lunghezza di stampa su 20cm... !!!!
        /// Se la width corrisponde non ruoto. Se la width è troppo più piccola ruoto (lo faccio per 20 cm!).
        /// Trovo la soluzione pragmatica: max larghezza del foglio - 10 e max larghezza del foglio + 10.
        /// Non ruoto lunghezze di stampa >= 15 cm o < 25 cm che poi sappiamo essere esagerato!!!!!
        /// Ogni caso più complicato lo tratto dopo.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="magazineWidthInMm"></param>
        /// <param name="channel"></param>
        private Size EnsureFileRotationAndGetFinalSizeInPixel(string file, int magazineWidthInMm, EpsonSureLabOutputProfileChannel channel)
        {
            Size imageSizeInPixels = ImagingUtils.GetImageSizeInPixel(file);
            decimal imageWidthInMm = Units.PixToMM((decimal)imageSizeInPixels.Width, channel.OutputProfile.DpiX);
            // The accepted band is the magazine width plus or minus 10 mm, e.g. 142 to 162 mm for
            // a 152 mm magazine. Only the width is tested. A width outside the band turns the
            // image once by 90 degrees with no second check, and the pixel size is read after
            // that.
            int smallestWidthAcceptableInMm = magazineWidthInMm - 10;
            int biggestWidthAcceptableInMm = magazineWidthInMm + 10;
            if (imageWidthInMm < smallestWidthAcceptableInMm || imageWidthInMm > biggestWidthAcceptableInMm)
            {
                using (IImage image = ImagingUtils.OpenImage(file))
                {
                    image.Rotate(90);
                    image.Save(file, ImageFileFormat.Jpeg, channel.GetJpegQuality());
                }
            }
            return ImagingUtils.GetImageSizeInPixel(file);
        }

        private string GetLastError(PrintQueue printQueue)
        {
            return null;
        }

        private PaperInfo GetPaperInfoToUse(PrinterInfo printerInfo, OrderLine orderLine, EpsonSureLabOutputProfileChannel channel, Size imageSizeInPixel)
        {
            List<PaperInfo> papers = new List<PaperInfo>();
            papers.Add(printerInfo.PaperFront);
            papers.Add(printerInfo.PaperRear);
            // Candidates are the front and rear magazines whose surface name exactly equals the
            // PaperType enum name, narrowest first.
            IOrderedEnumerable<PaperInfo> list = papers.Where(x => x.Surface.SurfaceName.Equals(orderLine.PaperType.ToString()))
                .OrderBy(x => x.MmWidth);
            // A paper whose width equals one of the channel widths wins outright; if both
            // magazines match, the narrower one is taken.
            PaperInfo paperInfoFoundTheSameCorrispondingToChannelWidth = list.FirstOrDefault(x => x.MmWidth == channel.PaperWidth1 || x.MmWidth == channel.PaperWidth2);
            if (paperInfoFoundTheSameCorrispondingToChannelWidth != null)
            {
                Logger.Info("GetPaperInfoToUse", LogParams.Add("Result", paperInfoFoundTheSameCorrispondingToChannelWidth.ToString()));
                return paperInfoFoundTheSameCorrispondingToChannelWidth;
            }

            // La canalizzazione NON c'è (oppure gestisce le misure diverse dalla larghezza della banda magazzino)
            // Cerco la prima compatibile. Tendenzialmente è verosimile che ci sia una carta compatibile disponibile visto i controlli che fa il programma.
            FlexibleProductsMode flexibileProductsMode = channel.GetEpsonSureLabOutputProfile().FlexibleProductsMode;
            // Only the two white-border modes search further; any other mode goes straight to the
            // fallback.
            switch (flexibileProductsMode)
            {
                case FlexibleProductsMode.SingleWhiteBorder:
                case FlexibleProductsMode.DoubleWhiteBorder:
                    {
                        decimal imageWidthInMm = Units.PixToMM((decimal)imageSizeInPixel.Width, channel.OutputProfile.DpiX);
                        decimal imageHeightInMm = Units.PixToMM((decimal)imageSizeInPixel.Height, channel.OutputProfile.DpiY);
                        foreach (PaperInfo pax in list)
                        {
                            // The test is strict and only one side has to be exceeded, so the
                            // paper just has to be wider than the image's shorter side. Example:
                            // magazines of 127 and 152 mm and an image of 100x150 mm give 127,
                            // since 127 > 100.
                            if (pax.MmWidth > imageWidthInMm || pax.MmWidth > imageHeightInMm)
                            {
                                Logger.Info("GetPaperInfoToUse", LogParams.Add("Result", pax.ToString()));
                                return pax;
                            }
                        }
                    }
                    // With no match, the narrowest paper with the right surface is used; First
                    // throws InvalidOperationException when neither magazine has that surface.
                    break;
            }
            // no match :-(
            return list.First();
        }

    }

}
