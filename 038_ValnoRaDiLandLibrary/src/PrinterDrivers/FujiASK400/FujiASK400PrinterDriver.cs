/*
 * Drives a photo printer: it finds the connected printers through the api object, lays pending
 * driver jobs out onto full sheets saved as JPEG files, and sends those sheets through a
 * System.Drawing print document with device settings applied. GetPrinters queries each printer's
 * port and caches the result for a few seconds, reusing cached entries when a printer is busy or
 * returns unusable data. Print is meant to be called repeatedly: when its queue of composed sheets
 * is empty it refills it via GetNextPrintJobs, then sends one batch of sheets that share the same
 * settings, and removes them from the queue once SendToPrinter returns. Sheet layout flows from
 * ComposeJobsIntoSinglePage into ComposePage, and partial matte jobs also produce a mask sheet
 * that is printed before the main images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Interfaces;
using Size = System.Windows.Size;


namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400
{
    /// <summary>
    /// Keeps mutable state across calls: the printer cache and its timestamp, the queue of composed
    /// sheets awaiting sending, and the counter that names temporary files. The base class
    /// SyncObject is locked around printer queries, and sentJobsSyncObject around the refill of the
    /// queue.
    /// </summary>
    public class FujiASK400PrinterDriver : PrinterDriver
    {
        private readonly FujiASK400Api api;
        private readonly Logger logger;
        private readonly DirectoryInfoEx temporaryDirectory;

        /// <summary>
        /// Freshness window for the cache: a GetPrinters call within six seconds of the last
        /// completed scan returns cachedPrinters, as long as that list is not empty.
        /// </summary>
        private readonly TimeSpan cachedPrintersInterval = TimeSpan.FromSeconds(6);
        /// <summary>
        /// Composed sheets not yet sent, kept between Print calls. It is refilled from the driver
        /// jobs only once it is empty, so a composed group is fully sent before new sheets are
        /// composed.
        /// </summary>
        private readonly List<PrintJob> nextJobsToPrint = new List<PrintJob>();
        private readonly object sentJobsSyncObject = new object();
        /// <summary>
        /// Owns the temporary directory where composed sheets and partial matte copies are written.
        /// </summary>
        private readonly TemporaryContext temporaryContext = new TemporaryContext();
        /// <summary>
        /// Result of the last completed scan. When a printer cannot be read, its entry is reused by
        /// position, so the order must match the order GetValidPrintersData returns.
        /// </summary>
        private List<PrinterDriverPrinter> cachedPrinters = new List<PrinterDriverPrinter>();
        private DateTime cachedPrintersOn = DateTime.MinValue;
        /// <summary>
        /// Next number for temporary sheet names, formatted with four digits, so the first sheet is
        /// 0001.jpg. It only grows for the life of the driver.
        /// </summary>
        private int jobCounter = 1;

        public FujiASK400PrinterDriver()
        {
            logger = LogManager.GetLogger(this);
            // The temporary directory is fetched once here and reused for every composed file.
            temporaryDirectory = temporaryContext.GetDirectory();
            api = new FujiASK400Api();
        }

        public static Dispatcher MainDispatcher { get; set; }

        public override string GetFields()
        {
            return "SupportsGlossy+SupportsMatte+SupportsLuster,SupportsFineMatte,UseHighQuality";
        }

        /// <summary>
        /// Lists every format in the table for this device regardless of the media loaded;
        /// GetPrinters attaches only the media-filtered subset to each printer.
        /// </summary>
        public override ICollection<PrinterDriverFormat> GetFormats()
        {
            return GetFormats(FujiDeviceIDs.ASK400);
        }

        /// <summary>
        /// SyncObject is held for the whole scan, because RunInThread joins its worker thread
        /// before returning. If the scan throws, RunInThread logs the exception and this method
        /// returns null.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (SyncObject)
            {
                return RunInThread(() =>
                {
                    var collectingPrinters = new List<PrinterDriverPrinter>();
                    // The connected printers are queried before the cache test, so this call runs
                    // on every invocation.
                    IEnumerable<Printer> printers = api.GetValidPrintersData();

                    // A fresh, non-empty cache wins. An empty cache is never served here, so with
                    // no printers found a rescan happens every time.
                    if (cachedPrintersOn > DateTime.Now - cachedPrintersInterval && cachedPrinters.Count > 0)
                    {
                        logger.Info("return cachedPrinters");

                        return cachedPrinters;
                    }

                    // When the scan finds nothing but an earlier scan did, the old list is kept
                    // rather than reporting every printer as gone.
                    if (printers.Count() == 0 && cachedPrinters.Count > 0)
                    {
                        logger.Info("printers.Count == 0 => return cachedPrinters");

                        return cachedPrinters;
                    }

                    // Each printer's port is initialized and queried in turn. The returned port
                    // number is stored in the printer object and later used for the counter,
                    // overcoat and cutter commands.
                    for (int i = 0; i < printers.Count(); i++)
                    {
                        Printer printer = printers.ElementAt(i);
                        bool useCacheOnly = false;
                        int portNumber = api.PortInitialize(printer.PortName);
                        string serialNo = api.GetSerialNo(portNumber);
                        uint printerStatus = api.GetStatus(portNumber);
                        string statusDescription = api.GetStatusDescription(printerStatus);
                        FujiMediaSize media = api.GetMedia(portNumber);
                        int paperRemaining = api.GetMediaCounter(portNumber);
                        int lifeCount = api.GetCounterL(portNumber);
                        string firmware = api.GetFirmwVersion(portNumber);
                        List<PaperSize> paperSizes = api.GetPaperSizes(printer.Name, printer.PortName);

                        // A printer that is mid-print or reports no media gives data that is not
                        // used; its earlier cached entry stands in for it.
                        if (statusDescription == "Printing") useCacheOnly = true;
                        if (media == FujiMediaSize.Null) useCacheOnly = true;

                        logger.Info("GetPrinters", LogParams.Add("SerialNo", serialNo));

                        // The serial becomes part of the printer id, so a null, blank or
                        // non-alphanumeric serial also forces the cached entry. For example,
                        // "12-34" fails char.IsLetterOrDigit on its dash.
                        if (serialNo == null)
                            useCacheOnly = true;
                        else
                        {
                            if (string.IsNullOrEmpty(serialNo.Trim())) useCacheOnly = true;

                            if (!serialNo.All(char.IsLetterOrDigit)) useCacheOnly = true;
                        }

                        PrinterDriverPrinter printerDriverPrinter = null;
                        if (useCacheOnly)
                        {
                            // Cached entries are matched by index only, so reuse is allowed only
                            // when the printer count is unchanged. Otherwise the whole earlier
                            // list is returned and the scan stops.
                            if (printers.Count() == cachedPrinters.Count)
                            {
                                logger.Info("prendo l'Id dalle stampanti in cache");

                                // The cached object itself is reused, so the status assignments
                                // below overwrite fields on the instance that cachedPrinters
                                // holds.
                                printerDriverPrinter = cachedPrinters[i];
                            }
                            else
                            {
                                logger.Info("useCacheOnly ma numero di stampanti diverso => return cachedPrinters");

                                return cachedPrinters;
                            }
                        }
                        else
                        {
                            // The id joins the name and the serial with an underscore; for
                            // example, name "P1" and serial "A123" give "P1_A123".
                            string id = string.Join("_", printer.Name, serialNo);
                            printerDriverPrinter = new PrinterDriverPrinter(printer.Name, serialNo, id);
                            printerDriverPrinter.Status = PrinterDriverPrinterStatus.Idle;
                            printerDriverPrinter.InstalledMedia = api.GetReadableInstalledMediaSize(media);
                            printerDriverPrinter.PaperRemaining = paperRemaining.ToString();
                            printerDriverPrinter.LifeCount = lifeCount;
                            printerDriverPrinter.Firmware = firmware;
                            // A new Printer value carries the port number, media and paper sizes,
                            // so later jobs can reach the device without a rescan.
                            printerDriverPrinter.SdkPrinterObject = new Printer
                                                                    {
                                                                        DeviceID = printer.DeviceID,
                                                                        Name = printer.Name,
                                                                        PortName = printer.PortName,
                                                                        PortNumber = portNumber,
                                                                        Media = media,
                                                                        PaperSizes = paperSizes,
                                                                    };
                        }

                        // "Printing" maps to Busy, and any description other than "IDLE" maps to
                        // Disconnected. "IDLE" leaves Idle on a fresh entry, or the existing
                        // status on a reused one.
                        if (statusDescription == "Printing") printerDriverPrinter.Status = PrinterDriverPrinterStatus.Busy;
                        else if (statusDescription != "IDLE") printerDriverPrinter.Status = PrinterDriverPrinterStatus.Disconnected;

                        printerDriverPrinter.StatusDescription = statusDescription;

                        // Formats are added only to fresh entries. A reused entry keeps the
                        // formats it got when it was cached, so they are not added twice.
                        if (!useCacheOnly)
                        foreach (PrinterDriverFormat format in GetFormatsByMediaInstalled(FujiDeviceIDs.ASK400, printerDriverPrinter.InstalledMedia))
                        {
                            format.IsAvailable = true;

                            printerDriverPrinter.Formats.Add(format);
                        }

                        collectingPrinters.Add(printerDriverPrinter);
                    }

                    // A copy of the list becomes the cache, and the timestamp starts the
                    // six-second window.
                    cachedPrinters = collectingPrinters.ToList();
                    cachedPrintersOn = DateTime.Now;

                    return collectingPrinters;
                });
            }
        }

        /// <summary>
        /// Sends at most one batch per call. It first refills the sheet queue if it is empty, then
        /// sends every queued sheet whose format, overcoat, printer, quality and color profile
        /// match the first sheet's.
        /// </summary>
        public override void Print(IList<PrinterDriverJob> jobs)
        {
            logger.Info("Print");

            IEnumerable<Printer> printers = null;
            lock (SyncObject)
            {
                // Only the list fetch is locked. With no printers connected, nothing is composed
                // and the driver jobs are left as they are.
                printers = api.GetValidPrintersData();
            }
            if (printers.Count() == 0)
            {
                logger.Info("printers.Count() == 0 => return");

                return;
            }
            // Each printer's port is initialized and its serial is logged; the values are not
            // kept.
            foreach (Printer printer in printers)
            {
                string serialNo = api.GetSerialNo(api.PortInitialize(printer.PortName));
                logger.Info(serialNo);
            }

            lock (sentJobsSyncObject)
            {
                // Composing happens only after every earlier sheet has been sent. Jobs that
                // GetNextPrintJobs marked Sent are therefore not picked up twice.
                if (nextJobsToPrint.Count == 0) nextJobsToPrint.AddRange(GetNextPrintJobs(jobs));
            }
            PrintJob printJob = nextJobsToPrint.FirstOrDefault();
            if (printJob == null)
            {
                logger.Info("printJob == null => return");

                return;
            }
            logger.Info("printJob.PrinterId: " + printJob.PrinterId);

            // If the target printer is no longer known, the sheets stay queued and a later call
            // tries them again.
            Printer? sdkPrinter = GetSdkPrinterObjectBySerialNo(printJob.PrinterId);
            if (!sdkPrinter.HasValue)
            {

                logger.Info("!printer.HasValue => return");

                return;
            }

            // Sheets are grouped so that one set of device settings, taken from the first sheet,
            // fits all of them. For example, of two glossy 10x15 sheets and one matte 10x15 sheet
            // on the same printer, only the two glossy sheets go out now.
            List<PrintJob> printJobsToSend = nextJobsToPrint.Where(x => x.Detail.FormatId == printJob.Detail.FormatId && x.Overcoat == printJob.Overcoat && x.PrinterId == printJob.PrinterId && x.UseHighQuality == printJob.UseHighQuality && x.HasCustomColorProfile == printJob.HasCustomColorProfile).ToList();
            int sendResult = SendToPrinter(printJobsToSend, sdkPrinter.Value);
            // SendToPrinter returns 1 whenever it completes, so each sent sheet's main image file
            // is deleted and the sheet is dequeued. An exception leaves the sheets queued.
            if (sendResult > 0)
            {
                foreach (PrintJob job in printJobsToSend)
                {
                    FileUtils.SafeDeleteFile(job.Path);

                    nextJobsToPrint.Remove(job);
                }
            }
        }

        /// <summary>
        /// Writes one composed sheet to path and, when partialMattePath has content, a mask sheet
        /// with the same layout built from each job's PartialMatteImage. Each source is rotated to
        /// the sheet's orientation and resized to the full sheet size before ComposePage fits it
        /// into its cell.
        /// </summary>
        private void ComposeJobsIntoSinglePage(ICollection<PrinterDriverJob> jobs, int width, int height, int xOffset, int yOffset, int rows, int columns, string path, string partialMattePath)
        {
            var imagePaths = new List<string>();

            foreach (PrinterDriverJob job in jobs)
            {
                string imagePath = job.ComposeImage();
                // The resized copy is stored beside the composed image with a .rendered extension.
                // A job that is composed again reuses that copy instead of reprocessing the image.
                string renderedPath = Path.ChangeExtension(imagePath, ".rendered");

                if (!File.Exists(renderedPath))
                {
                    var size = new Size(width, height);

                    using (IImage image = ImagingUtils.OpenImage(imagePath))
                    {
                        // Rotating before resizing keeps a portrait photo from being squashed onto
                        // a landscape sheet.
                        if (!SizeUtils.HaveSameOrientations(new Size(image.PixelWidth, image.PixelHeight), size))
                        {
                            image.Rotate(90);
                        }

                        image.Resize(size);

                        image.Save(renderedPath, ImageFileFormat.Jpeg, 90);
                    }
                }

                imagePaths.Add(renderedPath);
            }

            ComposePage(path, imagePaths, width, height, xOffset, yOffset, rows, columns);

            if (StringUtils.HasContent(partialMattePath))
            {
                imagePaths = new List<string>();

                foreach (PrinterDriverJob job in jobs)
                {
                    string imagePath = job.PartialMatteImage;

                    var fileInfo = new FileInfoEx(job.PartialMatteImage);
                    // Each mask copy gets a new GUID name in the temporary directory, so no
                    // earlier copy is ever picked up.
                    string destinationPath = temporaryDirectory.GetChildFile(String.Format("{0}.rendered", Guid.NewGuid())).FullName;

                    // The copy overwrites any file at that path. The resize below runs only when
                    // no file exists there after the copy.
                    fileInfo.CopyTo(destinationPath, true);

                    if (!File.Exists(destinationPath))
                    {
                        var size = new Size(width, height);

                        using (IImage image = ImagingUtils.OpenImage(imagePath))
                        {
                            if (!SizeUtils.HaveSameOrientations(new Size(image.PixelWidth, image.PixelHeight), size))
                            {
                                image.Rotate(90);
                            }

                            image.Resize(size);

                            image.Save(destinationPath, ImageFileFormat.Jpeg, 90);
                        }
                    }

                    imagePaths.Add(destinationPath);
                }

                ComposePage(partialMattePath, imagePaths, width, height, xOffset, yOffset, rows, columns);
            }
        }

        /// <summary>
        /// Draws the images into a grid of rows by columns on a white bitmap of width by height and
        /// saves it as JPEG. If fewer images than cells are given, the first image is repeated to
        /// fill the rest; for example, one image on a sheet of two rows and one column appears
        /// twice.
        /// </summary>
        private void ComposePage(string path, List<string> pages, int width, int height, int xOffset, int yOffset, int rows, int columns)
        {
            var orderedPages = new Queue<string>(pages);

            int missingPages = rows * columns - orderedPages.Count;
            for (int index = 0; index < missingPages; index++) orderedPages.Enqueue(pages.FirstOrDefault());

            int height_available = Convert.ToInt32((height - yOffset) / Convert.ToDouble(rows));
            int width_available = Convert.ToInt32((width - xOffset) / Convert.ToDouble(columns));

            using (var newImage = new Bitmap(width, height))
            using (Graphics composition = Graphics.FromImage(newImage))
            {
                composition.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                composition.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                composition.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                composition.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                composition.Clear(Color.White);

                // Cells are laid out starting from the offsets. The space left is split evenly
                // across the cells still to draw, so any rounding remainder lands in the last
                // cell.
                int fromTop = yOffset;

                for (int row = 0; row < rows; row++)
                {
                    int fromLeft = xOffset;

                    for (int column = 0; column < columns; column++)
                    {
                        // Example: height 1241, two rows, no offset. Row 0 gets 1241 / 2 = 620 and
                        // row 1 gets (1241 - 620) / 1 = 621, so the sheet is covered with no gap.
                        width_available = (width - fromLeft) / (columns - column);
                        height_available = (height - fromTop) / (rows - row);

                        if (orderedPages.Count > 0)
                        {
                            // take from queue
                            string imagePath = orderedPages.Dequeue();

                            // The image is prepared at the cell size with orientation adjustment
                            // enabled. The check below still rotates it if its orientation does
                            // not match the cell's.
                            var imagePreparer = new ValnoRa.Base.Imaging.ImagePreparer(imagePath)
                                                {
                                                    DestinationSize = new Size(width_available, height_available),
                                                    CanReduce = true,
                                                    CanEnlarge = true,
                                                    CanOptimize = false,
                                                    AdjustOrientation = true,
                                                    Stretch = ValnoRa.Base.Imaging.ImagePreparerStretch.Fill
                                                };

                            using (IImage image = imagePreparer.GetPreparedImage())
                            {
                                if (!SizeUtils.HaveSameOrientations(new Size(image.PixelWidth, image.PixelHeight), new Size(width_available, height_available)))
                                {
                                    image.Rotate(90);
                                }

                                var bound = new Rectangle(fromLeft, fromTop, width_available, height_available);

                                // The black fill under the image means any part of the cell the
                                // image does not cover prints black instead of white.
                                composition.FillRectangle(Brushes.Black, bound);

                                image.Draw(composition, bound);
                            }
                        }

                        fromLeft += width_available;
                    }

                    // The row advances by the height computed at its last column. Every column in
                    // a row gets the same height, because that value depends only on the row.
                    fromTop += height_available;
                }

                // The sheet is saved with the System.Drawing default JPEG quality, unlike the
                // quality-90 intermediate files.
                newImage.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Maps the job's paper type to the overcoat for a full-sheet finish; any type not listed
        /// falls back to glossy.
        /// </summary>
        private FujiOvercoat ConvertPaperTypeToOvercoat(PrinterDriverPaperType paperType)
        {
            switch (paperType)
            {
                case PrinterDriverPaperType.Glossy:
                    return FujiOvercoat.OVERCOAT_FINISH_GLOSSY;

                case PrinterDriverPaperType.Matte:
                    return FujiOvercoat.OVERCOAT_FINISH_MATTE1;

                case PrinterDriverPaperType.Luster:
                    return FujiOvercoat.OVERCOAT_FINISH_LUSTER;

                case PrinterDriverPaperType.FineMatte:
                    return FujiOvercoat.OVERCOAT_FINISH_FINEMATTE;

                default:
                    return FujiOvercoat.OVERCOAT_FINISH_GLOSSY;
            }
        }

        /// <summary>
        /// Partial matte picks a PMATTE variant from the job's PartialMattePaperType. Matte and any
        /// type not listed both get PMATTE11.
        /// </summary>
        private FujiOvercoat ConvertPaperTypeToPartialMatteOvercoat(PrinterDriverPaperType paperType)
        {
            switch (paperType)
            {
                case PrinterDriverPaperType.Matte:
                    return FujiOvercoat.OVERCOAT_FINISH_PMATTE11;

                case PrinterDriverPaperType.Luster:
                    return FujiOvercoat.OVERCOAT_FINISH_PMATTE13;

                case PrinterDriverPaperType.FineMatte:
                    return FujiOvercoat.OVERCOAT_FINISH_PMATTE12;

                default:
                    return FujiOvercoat.OVERCOAT_FINISH_PMATTE11;
            }
        }

        /// <summary>
        /// Builds the format table for a device. Width and Height are the sheet's pixel sizes used
        /// when composing, and DriverPaperNames are matched against the printer's paper size names
        /// to pick the paper code. An unknown device gets an empty list.
        /// </summary>
        private List<FormatDetails> GetFormatDetails(FujiDeviceIDs printer)
        {
            var formatDetails = new List<FormatDetails>();

            switch (printer)
            {
                case FujiDeviceIDs.ASK400:
                    // 5x15 appears twice: one strip per sheet, and two strips on an 1844 by 1240
                    // sheet. Both entries use the 2-inch cut and support multicut.
                    formatDetails.Add(new FormatDetails("5x15", 1844, 620, new List<string> { "(6x4)" }) { Is2Inch = true, SupportsMulticut = true });
                    formatDetails.Add(new FormatDetails("5x15", 1844, 1240, new List<string> { "(6x4)" }) { PhotosPerPage = 2, Is2Inch = true, SupportsMulticut = true });

                    // SupportsMulticut is set only on 5x15, 9x13, 10x15 and 10x15_2IN. It decides
                    // whether partial matte jobs are taken in amounts that depend on the printer
                    // counter.
                    formatDetails.Add(new FormatDetails("9x13", 1548, 1088, new List<string> { "(5x3.5)" }) { SupportsMulticut = true });

                    formatDetails.Add(new FormatDetails("10x15", 1844, 1240, new List<string> { "(6x4)" }) { SupportsMulticut = true });
                    formatDetails.Add(new FormatDetails("10x15_2IN", 1844, 1240, new List<string> { "(6x4)" }) { Is2Inch = true, SupportsMulticut = true });
                    formatDetails.Add(new FormatDetails("13x13", 1548, 1540, new List<string> { "(5x5)" }));
                    formatDetails.Add(new FormatDetails("13x18", 1548, 2138, new List<string> { "(5x7)" }));
                    formatDetails.Add(new FormatDetails("15x15", 1844, 1836, new List<string> { "(6x6)" }));
                    formatDetails.Add(new FormatDetails("15x20", 1844, 2436, new List<string> { "(6x8)" }));
                    formatDetails.Add(new FormatDetails("15x20_2IN", 1844, 2436, new List<string> { "(6x8)" }) { Is2Inch = true });

                    break;
            }

            return formatDetails;
        }

        /// <summary>
        /// Keeps the table entries the installed media allows, matching on both id and photos per
        /// sheet. With 15x20 media both 5x15 entries are kept; with 13x18 media neither is.
        /// </summary>
        private ICollection<FormatDetails> GetFormatDetailsByMediaInstalled(FujiDeviceIDs printer, string mediaType)
        {
            List<FormatDetails> baseFormatDetails = GetFormatDetails(printer);
            ICollection<PrinterDriverFormat> formatsAvailable = GetFormatsByMediaInstalled(printer, mediaType);

            return baseFormatDetails.Where(formatDetail => formatsAvailable.Any(x => x.PrintsPerSheet == formatDetail.PhotosPerPage && x.Id == formatDetail.FormatId)).ToList();
        }

        private ICollection<PrinterDriverFormat> GetFormats(FujiDeviceIDs printer)
        {
            var result = new List<PrinterDriverFormat>();
            // Ordering by PhotosPerPage puts every one-per-sheet entry ahead of the two-per-sheet
            // 5x15 entry.
            IOrderedEnumerable<FormatDetails> formatDetails = GetFormatDetails(printer).OrderBy(x => x.PhotosPerPage);

            foreach (FormatDetails formatDetail in formatDetails)
            {
                // Pixels are converted to millimetres at 300 per inch. For example, 1844 / 300 *
                // 25.4 = 156.1, which rounds to 156, and 1240 gives 105.
                int formatWidth = Convert.ToInt32(((formatDetail.Width / 300.0) * 25.4));
                int formatHeight = Convert.ToInt32(((formatDetail.Height / 300.0) * 25.4));

                // Each sheet has one fixed width, so the minimum and maximum widths carry the same
                // value.
                var format = new PrinterDriverFormat(formatDetail.FormatId) { HeightInMm = formatHeight, MinWidthInMm = formatWidth, MaxWidthInMm = formatWidth, PrintsPerSheet = formatDetail.PhotosPerPage };

                result.Add(format);

                // Every format offers all four paper types.
                format.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Glossy, true));
                format.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Matte, true));
                format.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.FineMatte, true));
                format.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Luster, true));
            }

            return result;
        }

        /// <summary>
        /// Filters formats by the readable media string. 15x20 media allows the six formats that
        /// have a 15 side, and 13x18 media allows the three that have a 13 side. Any other media
        /// string or device gives an empty list, which leaves the printer with no formats.
        /// </summary>
        private ICollection<PrinterDriverFormat> GetFormatsByMediaInstalled(FujiDeviceIDs printer, string mediaType)
        {
            ICollection<PrinterDriverFormat> formats = GetFormats(printer);

            switch (printer)
            {
                case FujiDeviceIDs.ASK400:
                    switch (mediaType)
                    {
                        case "15x20":
                            return formats.Where(x => x.Id == "5x15" || x.Id == "10x15" || x.Id == "10x15_2IN" || x.Id == "15x15" || x.Id == "15x20" || x.Id == "15x20_2IN").ToList();
                        case "13x18":
                            return formats.Where(x => x.Id == "9x13" || x.Id == "13x13" || x.Id == "13x18").ToList();
                    }
                    break;

                default:
                    return new List<PrinterDriverFormat>();
            }
            return new List<PrinterDriverFormat>();
        }

        /// <summary>
        /// Composes the next group of unprinted jobs into sheets. The first job with status None
        /// sets the order, format, paper types and printer, and only jobs that match all five are
        /// used. Jobs placed on sheets are marked Sent, so a later call moves on to the next group.
        /// </summary>
        private List<PrintJob> GetNextPrintJobs(IList<PrinterDriverJob> jobs)
        {
            var result = new List<PrintJob>();
            List<PrinterDriverJob> notPrintedJobs = jobs.Where(x => x.Status == PrinterDriverJobStatus.None).ToList();

            if (notPrintedJobs.Count() == 0) return result;

            PrinterDriverJob firstJob = notPrintedJobs.FirstOrDefault();

            if (firstJob == null) return result;

            List<PrinterDriverJob> jobsToUse = notPrintedJobs.Where(x => x.OrderId == firstJob.OrderId && x.FormatId == firstJob.FormatId && x.PaperType == firstJob.PaperType && x.PartialMattePaperType == firstJob.PartialMattePaperType && x.PrinterId == firstJob.PrinterId).ToList();
            Printer? printer = GetSdkPrinterObjectBySerialNo(firstJob.PrinterId);
            bool isPartialMatte = firstJob.IsPartialMatte;

            // An unknown printer yields no sheets, and every job is left as None.
            if (!printer.HasValue) return result;

            string mediaType = api.GetReadableInstalledMediaSize(printer.Value.Media);
            // The candidates are this format's entries that the installed media allows, fewest
            // photos per sheet first.
            List<FormatDetails> formatDetails = GetFormatDetailsByMediaInstalled(printer.Value.DeviceID, mediaType).Where(x => x.FormatId == firstJob.FormatId).OrderBy(x => x.PhotosPerPage).ToList();

            if (formatDetails.Count == 0) return result;

            // Picks the smallest sheet that holds every matching job, or else the largest. For
            // 5x15, one job picks one per sheet and two or more pick two per sheet; a format with
            // a single entry always uses it.
            List<FormatDetails> sortedFormatDetails = formatDetails.Where(x => x.PhotosPerPage >= jobsToUse.Count).ToList();

            FormatDetails formatDetailToUse = sortedFormatDetails.FirstOrDefault() ?? formatDetails.Last();

            // At most six jobs are used per call; the rest stay None for later calls.
            List<PrinterDriverJob> imagesToUse = jobsToUse.Take(6).ToList();

            // For partial matte on a multicut format, GetCounterH sets the count: an odd value
            // takes one sheet's worth of jobs and an even value takes two sheets' worth. For
            // example, two-per-sheet 5x15 with an even counter takes 4 jobs. This replaces the
            // limit of six.
            if (firstJob.IsPartialMatte && formatDetailToUse.SupportsMulticut)
            {
                int mediaCounterH = api.GetCounterH(printer.Value.PortNumber);
                int jobsToTake = mediaCounterH % 2 != 0 ? formatDetailToUse.PhotosPerPage : formatDetailToUse.PhotosPerPage * 2;

                logger.Info("GetNextPrintJobs PM", LogParams.Add("mediaCounterH", mediaCounterH).And("jobsToTake", jobsToTake));
                imagesToUse = jobsToUse.Take(jobsToTake).ToList();
            }
            // Images are composed up front; ComposeJobsIntoSinglePage calls ComposeImage again for
            // each job on its sheet.
            foreach (PrinterDriverJob job in imagesToUse)
            {
                job.ComposeImage();
            }
            // Splits the jobs into sheets of PhotosPerPage each; for example, 5 jobs at 2 per
            // sheet give sheets of 2, 2 and 1.
            IEnumerable<List<PrinterDriverJob>> splittedJobs = CollectionUtils.Chunk(imagesToUse, formatDetailToUse.PhotosPerPage);

            foreach (List<PrinterDriverJob> singlePage in splittedJobs)
            {
                string destinationPath = temporaryDirectory.GetChildFile(string.Format("{0:0000}.jpg", jobCounter++)).FullName;
                string partialMattePath = string.Empty;

                // The mask sheet's path is derived from the sheet path with a -PM suffix.
                if (isPartialMatte)
                {
                    partialMattePath = PathUtils.AppendSuffixToFileName(destinationPath, "-PM");
                }

                // A single 5x15 strip is always laid out on the two-per-sheet entry. The page then
                // has two rows but one image, so ComposePage repeats the strip. The reassignment
                // also carries over to later sheets in this loop, and it is stored as each sheet's
                // Detail.
                if (formatDetailToUse.FormatId == "5x15" && formatDetailToUse.PhotosPerPage == 1)
                {
                    formatDetailToUse = formatDetails.FirstOrDefault(x => x.FormatId == "5x15" && x.PhotosPerPage == 2);
                }

                // Each photo gets one full-width row: rows equal PhotosPerPage, with one column
                // and no offsets.
                ComposeJobsIntoSinglePage(singlePage, formatDetailToUse.Width, formatDetailToUse.Height, 0, 0, formatDetailToUse.PhotosPerPage, 1, destinationPath, partialMattePath);

                // With partial matte, the PMATTE variant replaces the full-sheet overcoat.
                FujiOvercoat overcoat = ConvertPaperTypeToOvercoat(firstJob.PaperType);

                if (isPartialMatte)
                {
                    overcoat = ConvertPaperTypeToPartialMatteOvercoat(firstJob.PartialMattePaperType);
                }

                // The paper code comes from the first printer paper size whose name is among the
                // format's driver paper names, for example "(6x4)" for 10x15.
                short paperCode = printer.Value.PaperSizes.FirstOrDefault(x => formatDetailToUse.DriverPaperNames.Contains(x.Name)).Code;
                var printJob = new PrintJob
                               {
                                   Detail = formatDetailToUse,
                                   PaperCode = paperCode,
                                   Path = destinationPath,
                                   PrinterId = firstJob.PrinterId,
                                   Overcoat = overcoat,
                                   HasCustomColorProfile = firstJob.HasCustomColorProfile,
                                   UseHighQuality = firstJob.UseHighQuality,
                                   PartialMattePath = isPartialMatte ? partialMattePath : null,
                               };

                result.Add(printJob);

                // Marking jobs Sent here, once their sheet is queued, keeps them out of the None
                // filter on the next call.
                foreach (PrinterDriverJob job in singlePage)
                {
                    job.Status = PrinterDriverJobStatus.Sent;

                    printJob.JobIds.Add(job.JobId);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks the printer up through the base class by id and unwraps its printer object.
        /// Returns null when the lookup returns null.
        /// </summary>
        private Printer? GetSdkPrinterObjectBySerialNo(string serialNo)
        {
            var printerDriverPrinter = GetPrinterById(serialNo);

            return printerDriverPrinter == null ? (Printer?) null : (Printer) printerDriverPrinter.SdkPrinterObject;
        }

        /// <summary>
        /// Runs the work on a background STA thread and blocks until it ends. An exception is
        /// logged and default(T) is returned instead of the exception being rethrown.
        /// </summary>
        private T RunInThread<T>(Func<T> action)
        {
            var result = default(T);

            var thread = new Thread(() =>
            {
                try
                {
                    result = action();
                }
                catch (Exception ex)
                {
                    logger.Error("Eccezione in RunInThread", ex);
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            thread.Join();

            return result;
        }

        /// <summary>
        /// Prints the given sheets in one or two print runs, using the first sheet's settings for
        /// all of them. Callers must therefore pass sheets grouped as Print groups them.
        /// </summary>
        private int SendToPrinter(List<PrintJob> jobs, Printer printer)
        {
            PrintJob firstJob = jobs.FirstOrDefault();
            var printSettings = new FujiASK400DevMode.PRINT_SETTING();

            printSettings.PaperSize = firstJob.PaperCode;
            // Orientation is 2 for a landscape sheet size and 1 otherwise.
            printSettings.Orientation = SizeUtils.IsSizeHorizontal(new Size(firstJob.Detail.Width, firstJob.Detail.Height)) ? (short) 2 : (short) 1;
            // High quality sets both resolutions to 600; otherwise both are 300.
            printSettings.PrintQuality = firstJob.UseHighQuality ? (short) 600 : (short) 300;
            printSettings.YResolution = firstJob.UseHighQuality ? (short) 600 : (short) 300;
            printSettings.ICMMethod = 2;  // 0 no 1 printer 2 host
            printSettings.Border = 0;
            printSettings.Sharpness = 2;
            printSettings.ColorAdjustment = 0;
            printSettings.AdjGammaR = 0;
            printSettings.AdjGammaG = 0;
            printSettings.AdjGammaB = 0;
            printSettings.AdjBrightnessR = 0;
            printSettings.AdjBrightnessG = 0;
            printSettings.AdjBrightnessB = 0;
            printSettings.AdjContrastR = 0;
            printSettings.AdjContrastG = 0;
            printSettings.AdjContrastB = 0;
            printSettings.AdjChroma = 0;
            printSettings.PrintRetry = 1; // retry = 1 no retry 2 on paperout
            // Cut2inch follows the format's 2-inch flag.
            printSettings.Cut2inch = firstJob.Detail.Is2Inch ? 1 : 0;

            // Each full-sheet overcoat maps to a finish code, and any partial matte value falls to
            // the default code 0 here. The overcoat itself is also sent to the device through
            // SetOvercoatFinish below.
            switch (firstJob.Overcoat)
            {
                case FujiOvercoat.OVERCOAT_FINISH_GLOSSY:
                    printSettings.OvercoatFinish = 0;

                    break;

                case FujiOvercoat.OVERCOAT_FINISH_MATTE1:
                    printSettings.OvercoatFinish = 1;

                    break;

                case FujiOvercoat.OVERCOAT_FINISH_LUSTER:
                    printSettings.OvercoatFinish = 3;

                    break;

                case FujiOvercoat.OVERCOAT_FINISH_FINEMATTE:
                    printSettings.OvercoatFinish = 2;

                    break;

                default:
                    printSettings.OvercoatFinish = 0;

                    break;
            }

            logger.Info("SendToPrinter FirstJobParameters", LogParams.Add("PaperSize", firstJob.PaperCode).And("Is2Inch", firstJob.Detail.Is2Inch).And("Overcoat", firstJob.Overcoat));

            // Mask sheets are queued ahead of every main sheet, so the first print run uses the
            // masks and the second uses the images.
            var queue = new Queue<string>();

            foreach (PrintJob job in jobs)
            {
                if (StringUtils.HasContent(job.PartialMattePath)) queue.Enqueue(job.PartialMattePath);
            }

            foreach (PrintJob job in jobs)
            {
                queue.Enqueue(job.Path);
            }

            var _pd = new System.Drawing.Printing.PrintDocument();

            _pd.PrintController = new System.Drawing.Printing.StandardPrintController();
            _pd.PrinterSettings.PrinterName = printer.Name;
            // ToPage serves as a countdown of pages left in the current run; the handler
            // decrements it and stops at zero.
            _pd.PrinterSettings.ToPage = jobs.Count;

            // Device settings are applied to the print document before any page is rendered.
            FujiASK400DevMode.PrintSetting(printer.Name, printSettings, ref _pd);

            _pd.PrintPage += (sender, e) =>
                             {
                                 var doc = (System.Drawing.Printing.PrintDocument) sender;
                                 string nextImagePath = queue.Dequeue();
                                 // Each page draws the next queued file, rotated if its
                                 // orientation differs from the page's.
                                 using (Image img = Image.FromFile(nextImagePath))
                                 {
                                     if (!SizeUtils.HaveSameOrientations(new Size(img.Width, img.Height), new Size(e.PageBounds.Width, e.PageBounds.Height)))
                                     {
                                         img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                     }

                                     // Scales the image to cover the page: first by page height,
                                     // then by page width if the width falls short. The image is
                                     // centered, so any overflow is cropped evenly. Example: page
                                     // 400x600 and image 1000x1200 give a ratio of 0.5 and a size
                                     // of 500x600, which is wide enough, so the left margin is -50
                                     // and 50 units are cut from each side.
                                     float adapt_ratio = (float)e.PageBounds.Height / img.Height;
                                     float image_width = img.Width * adapt_ratio;
                                     float image_height = img.Height * adapt_ratio;

                                     if (image_width < e.PageBounds.Width)
                                     {
                                         adapt_ratio = (float)e.PageBounds.Width / img.Width;
                                         image_width = img.Width * adapt_ratio;
                                         image_height = img.Height * adapt_ratio;
                                     }

                                     float space_width = e.PageBounds.Width - image_width;
                                     float space_height = e.PageBounds.Height - image_height;

                                     float margin_left = space_width / 2f;
                                     float margin_top = space_height / 2f;

                                     e.Graphics.DrawImage(img, margin_left, margin_top, image_width, image_height);

                                     // The run ends when the countdown reaches zero. For example,
                                     // 3 sheets set ToPage to 3, and the third PrintPage sets
                                     // HasMorePages to false.
                                     doc.PrinterSettings.ToPage--;

                                     if (doc.PrinterSettings.ToPage == 0)
                                     {
                                         e.HasMorePages = false;

                                         return;
                                     }
                                     else
                                     {
                                         e.HasMorePages = true;
                                     }
                                 }
                             };

            // aggiorno overcoat
            bool overcoatFinishResult = api.SetOvercoatFinish(printer.PortNumber, firstJob.Overcoat);

            // The results of the overcoat and cutter commands are only logged; printing goes ahead
            // even when they fail.
            logger.Info("SendToPrinter SetOvercoatFinish", LogParams.Add("Result", overcoatFinishResult));

            if (firstJob.Detail.Is2Inch)
            {
                bool cutModeResult = api.SetCutterMode(printer.PortNumber, FujiCutter.CUTTER_MODE_2INCHCUT);

                logger.Info("SendToPrinter SetCutterMode", LogParams.Add("Result", cutModeResult));
            }

            // The first run prints jobs.Count pages: the masks when the batch has partial matte,
            // otherwise the images.
            _pd.Print();

            // Only the first sheet's mask path decides whether a second run happens. The countdown
            // is reset so that this run prints the main images.
            if (StringUtils.HasContent(firstJob.PartialMattePath))
            {
                _pd.PrinterSettings.ToPage = jobs.Count;

                _pd.Print();
            }

            _pd.Dispose();

            // Returns 1 on every path that completes; failures surface only as exceptions.
            return 1;
        }

        #region Nested type: FormatDetails

        /// <summary>
        /// One entry of the format table. The defaults are one photo per sheet, no 2-inch cut and
        /// no multicut, and object initializers change them.
        /// </summary>
        private class FormatDetails
        {
            public FormatDetails(string formatId, ushort width, ushort height, List<string> driverPaperName)
            {
                FormatId = formatId;
                Width = width;
                Height = height;
                DriverPaperNames = driverPaperName;
                PhotosPerPage = 1;
                Is2Inch = false;
                SupportsMulticut = false;
            }

            public List<string> DriverPaperNames { get; private set; }

            public string FormatId { get; set; }

            public ushort Height { get; private set; }

            public bool Is2Inch { get; set; }

            public int PhotosPerPage { get; set; }

            public bool SupportsMulticut { get; set; }

            public ushort Width { get; private set; }

            public override string ToString()
            {
                return FormatId;
            }
        }

        #endregion

        #region Nested type: PrintJob

        /// <summary>
        /// One composed sheet ready to send. It holds the settings SendToPrinter needs and the ids
        /// of the driver jobs placed on it.
        /// </summary>
        private class PrintJob
        {
            public List<string> JobIds = new List<string>();
            public FormatDetails Detail;

            public bool HasCustomColorProfile;
            public FujiOvercoat Overcoat;

            public short PaperCode;

            /// <summary>
            /// Null unless the sheet has a partial matte mask; SendToPrinter checks it for content.
            /// </summary>
            public string PartialMattePath;

            public string Path;

            public string PrinterId;

            public string PrintFinish = string.Empty;

            public bool UseHighQuality;
        }

        #endregion
    }
}
