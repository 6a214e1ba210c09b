/*
 * Runs a photo printer through the CPW5000 native API: it lists the attached printers, lays
 * waiting photo jobs out onto full-page JPEGs and sends those pages to the printer one at a time.
 * GetPrinters asks the api for devices and reads each one through native calls. It keeps the
 * result for 60 seconds, so a failed read can fall back to the last good list. Each Print call
 * does three things in order: it marks jobs the printer has confirmed, it fills the page queue
 * only when that queue is empty, and it sends at most one queued page to the printer whose serial
 * number matches. The native callback writes to printedJobs and reads sentJobs, while Print reads
 * and writes them as well, so both are only touched under sentJobsSyncObject. Print is meant to be
 * called again and again, because each call moves the work forward by at most one page.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPW5000DW
{
    public class MitsubishiCPW5000DWPrinterDriver : PrinterDriver
    {
        private readonly CPW5000Api api;
        private readonly Logger logger;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable for as long as the driver lives, so
        /// the native side can still call it after W5SendImagePrint has returned.
        /// </summary>
        private readonly CPW5000NativeMethods.FNACBfunc printCallback;
        private readonly DirectoryInfoEx temporaryDirectory;
        private readonly TimeSpan cachedPrintersInterval = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Holds pages that are already composed but not yet accepted by a printer. Print refills
        /// it only once it is empty.
        /// </summary>
        private readonly List<PrintJob> nextJobsToPrint = new List<PrintJob>();
        /// <summary>
        /// Holds driver job ids that the callback has reported as finished without error.
        /// RemovePrintedJobs reads it to set their status to Printed.
        /// </summary>
        private readonly HashSet<string> printedJobs = new HashSet<string>();
        /// <summary>
        /// Maps each driver job id to the native job id returned by W5SendImagePrint. Several job
        /// ids share one native id when they were composed onto the same page.
        /// </summary>
        private readonly Dictionary<string, int> sentJobs = new Dictionary<string, int>();
        /// <summary>
        /// Guards both printedJobs and sentJobs, since the native callback and Print both use them.
        /// </summary>
        private readonly object sentJobsSyncObject = new object();
        private readonly TemporaryContext temporaryContext = new TemporaryContext();
        private List<PrinterDriverPrinter> cachedPrinters = new List<PrinterDriverPrinter>();
        /// <summary>
        /// MinValue makes the first GetPrinters call treat the cache as stale.
        /// </summary>
        private DateTime cachedPrintersOn = DateTime.MinValue;
        /// <summary>
        /// Numbers the temporary page files; with the "0000" format the first file is "0001.jpg".
        /// </summary>
        private int jobCounter = 1;

        public MitsubishiCPW5000DWPrinterDriver()
        {
            logger = LogManager.GetLogger(this);
            api = new CPW5000Api();
            temporaryDirectory = temporaryContext.GetDirectory();

            // Only a zero dwErr marks jobs as printed. Any other value is only logged, so those
            // jobs keep their current status.
            printCallback = (dwErr, PrintFlag, PrintUsbNo, nJid, CopyNumber) =>
                {
                    logger.Info("printCallback", LogParams
                                                    .Add("dwErr", dwErr)
                                                    .And("PrintFlag", PrintFlag)
                                                    .And("PrintUsbNo", PrintUsbNo)
                                                    .And("nJid", nJid)
                                                    .And("CopyNumber", CopyNumber));

                    if (dwErr == 0)
                    {
                        lock (sentJobsSyncObject)
                        {
                            // Checks every pair, not just the first match, because one native job
                            // id can cover several driver job ids that were printed on one page.
                            foreach (var pair in sentJobs)
                            {
                                if (pair.Value == nJid)
                                {
                                    printedJobs.Add(pair.Key);
                                }
                            }
                        }
                    }
                };
        }

        /// <summary>
        /// Reports every printer, format and paper type as printable without checking them.
        /// </summary>
        public override bool CanPrint(PrinterDriverPrinter printer, PrinterDriverFormat format,
                                      PrinterDriverPaperType paperType)
        {
            return true;
        }

        public override string GetDefaultColorProfileName()
        {
            return "CPD5000DW_ST_TENTATIVE.icc";
        }

        public override string GetFields()
        {
            return "SupportsGlossy+SupportsMatte";
        }

        public override ICollection<PrinterDriverFormat> GetFormats()
        {
            var res = new List<PrinterDriverFormat>();

            // Sorting by PhotosPerPage makes First pick the single-photo layout of each FormatId.
            // For "10x15" that is 1864x1224 pixels.
            var formats =
                GetFormatDetails().OrderBy(x => x.PhotosPerPage);
            foreach (var formatName in formats.Select(x => x.FormatId).Distinct())
            {
                var details = formats.First(x => x.FormatId == formatName);
                // Turns pixels at 300 dpi into millimetres. For example, 1864/300*25.4 = 157.8,
                // which rounds to 158, and 1224 gives 103.6, which rounds to 104.
                var widthPrinterDriverIf = Convert.ToInt32((details.Width/300.0)*25.4);
                var heightPrinterDriverIf = Convert.ToInt32((details.Height/300.0)*25.4);

                // Min and max width are equal, so each format has a fixed width. The " Duplex"
                // variants from GetFormatDetails appear here as formats of their own.
                res.Add(new PrinterDriverFormat(details.FormatId)
                        {
                            HeightInMm = heightPrinterDriverIf,
                            MinWidthInMm = widthPrinterDriverIf,
                            MaxWidthInMm = widthPrinterDriverIf
                        });
            }

            foreach (var format in res)
            {
                format.PaperTypes.Add(
                    new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Glossy));
                format.PaperTypes.Add(
                    new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Matte));
            }

            return res;
        }

        /// <summary>
        /// Locks on the base class SyncObject, which Print also uses around api.GetPrinters, so the
        /// two never call the api at the same time.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (SyncObject)
            {
                // A cache older than 60 seconds is emptied, so the early returns below give an
                // empty list rather than old data.
                if (cachedPrintersOn < (DateTime.Now - cachedPrintersInterval))
                {
                    cachedPrinters = new List<PrinterDriverPrinter>();
                }

                var printers = new List<PrinterDriverPrinter>();

                var iDInfopCount = this.api.GetPrinters();
                // When no device is found, the last good list is returned, as long as it is
                // younger than 60 seconds.
                if (iDInfopCount.Count() == 0)
                {
                    return cachedPrinters.ToList();
                }

                for (int i = 0; i < iDInfopCount.Count(); i++)
                {
                    var iDInfop = iDInfopCount.ElementAt(i);
                    // A single device with a blank serial number stops the whole enumeration and
                    // returns the cached list instead of a partial one.
                    if (iDInfop.serialNo.Trim().IsNullOrEmpty())
                    {
                        return cachedPrinters.ToList();
                    }

                    W5PrinterInfo printerInfo = new W5PrinterInfo();
                    // The native calls fill the structs passed by ref. Their return values are not
                    // checked, so a failed call shows up only as empty or default fields.
                    CPW5000NativeMethods.W5GetPrinterInfo(ref printerInfo, ref iDInfop);

                    W5StatusInfo statusInfo = new W5StatusInfo();
                    W5MediaInfo mediaInfo = new W5MediaInfo();

                    CPW5000NativeMethods.W5CheckPrinter(ref statusInfo, ref mediaInfo, ref iDInfop);

                    W5PrinterCountInfo countInfo = new W5PrinterCountInfo();
                    CPW5000NativeMethods.W5GetPrinterCount(ref countInfo, ref iDInfop);

                    string name = printerInfo.modelName;
                    string id = iDInfop.serialNo;
                    string serialNo = iDInfop.serialNo;

                    // A blank model name also stops the enumeration and returns the cached list.
                    if (name.IsNullOrEmpty())
                    {
                        return cachedPrinters.ToList();
                    }


                    logger.Info("Printer", LogParams
                                               .Add("serialNo", iDInfop.serialNo)
                                               .And("usbNo", iDInfop.usbNo)
                                               .And("printerID", iDInfop.printerID)
                                               .And("printerStatus", statusInfo.printerStatus)
                                               .And("detail1", statusInfo.detail1)
                                               .And("detail2", statusInfo.detail2)
                                               .And("donorType", iDInfop.donorType));

                    // The serial number serves as both the id and the serial; Print later matches
                    // printers by it.
                    var p = new PrinterDriverPrinter(name, id, serialNo) {Status = PrinterDriverPrinterStatus.Ready};
                    // A donorType of 176 is reported as "20x25" and every other value as "20x30".
                    p.InstalledMedia = mediaInfo.donorType == 176 ? "20x25" : "20x30";
                    p.PaperRemaining = mediaInfo.donorRemain.ToString();
                    p.LifeCount = countInfo.headTotalPrintCount;
                    // Only detail1 equal to 0x20 turns the status to error; every other status
                    // stays Ready.
                    if (statusInfo.detail1 == 0x20)
                    {
                        p.Status = PrinterDriverPrinterStatus.StatusError;
                    }

                    printers.Add(p);

                    // Each printer gets its own freshly built format objects from GetFormats.
                    foreach (var format in GetFormats())
                    {
                        p.Formats.Add(format);
                    }
                }

                // The cache and its timestamp are replaced only after every device has been read
                // without an early return.
                cachedPrinters = printers.ToList();
                cachedPrintersOn = DateTime.Now;
                return printers;
            }
        }

        public override void Print(IList<PrinterDriverJob> jobs)
        {
            // Applies the confirmations from the callback first, so jobs already printed show as
            // Printed before new pages are chosen.
            RemovePrintedJobs(jobs);
            // New pages are composed only once the queue is empty. That way both sides of a duplex
            // pair, or earlier pages, go out before other waiting jobs are considered.
            if (nextJobsToPrint.Count == 0)
            {
                nextJobsToPrint.AddRange(GetNextPrintJobs(jobs));
            }

            // Sends only the head of the queue, so each call prints at most one page.
            var nextJob = nextJobsToPrint.FirstOrDefault();
            if (nextJob == null)
            {
                return;
            }

            IEnumerable<W5IDinfo> iDInfoCount = null;
            lock (SyncObject)
            {
                iDInfoCount = this.api.GetPrinters();
            }

            // Matches on serialNo because GetPrinters uses the serial number as the printer id.
            var selectedID = iDInfoCount.Where(x => x.serialNo == nextJob.PrinterId).ToList();

            // If the target printer is not attached, the page stays queued and is tried again on
            // the next call.
            if (selectedID.Count() == 0)
            {
                logger.Info("Print", LogParams.Add("pIDInfo", "null"));
                return;
            }

            var pIDInfo = selectedID.FirstOrDefault();
            var nJid = SendToPrinter(nextJob.Path, nextJob.Detail, nextJob.Matte, nextJob.Duplex, pIDInfo);

            // Only a positive native job id counts as accepted. Otherwise the page file and queue
            // entry are kept and the page is sent again on the next call.
            if (nJid > 0)
            {
                FileUtils.SafeDeleteFile(nextJob.Path);
                logger.Info("Printed", LogParams.Add("Path", nextJob.Path).And("Format", nextJob.Detail.ToString()));

                nextJobsToPrint.Remove(nextJob);
                lock (sentJobsSyncObject)
                {
                    // Records every job id on the page against the same native id, so that one
                    // callback can mark all of them as printed.
                    foreach (var jobId in nextJob.JobIds)
                        sentJobs[jobId] = nJid;
                }
            }
        }


        /// <summary>
        /// Composes each job's image and renders it once into a sibling ".rendered" JPEG fitted to
        /// the page orientation and size. ComposePage then stacks those renders into the final page
        /// at path.
        /// </summary>
        private void ComposeJobsIntoSinglePage(ICollection<PrinterDriverJob> jobs, int width, int height, int rows, int columns,
                                              string path)
        {
            var paths = new List<string>();
            foreach (var job in jobs)
            {
                var composedPath = job.ComposeImage();

                var renderedPath = Path.ChangeExtension(composedPath, ".rendered");
                // An existing ".rendered" file is reused, so a job composed again is not rendered
                // a second time.
                if (!File.Exists(renderedPath))
                {
                    var original = new Size(width, height);
                    using (var img = ImagingUtils.OpenImage(composedPath))
                    {
                        // Turns the image by 90 degrees when its orientation differs from the
                        // page's.
                        if (!SizeUtils.HaveSameOrientations(new Size(img.PixelWidth, img.PixelHeight), original))
                        {
                            img.Rotate(90);
                        }
                        if (job.IsDuplex)
                        {
                            var turnedOnLongEdge = job.OnLongEdge;
                            // When a cell is wider than it is tall, the edge the sheet turns on is
                            // swapped. For example, a 1864x2484 page with 2 rows has 1864-wide and
                            // 1242-high cells, so the OnLongEdge value is inverted.
                            if (((width/columns) > (height/rows)))
                            {
                                turnedOnLongEdge = !turnedOnLongEdge;   
                            }
                            // Only back-side images whose turn is not on the long edge get the
                            // extra 180-degree turn.
                            if (!job.IsFront && !turnedOnLongEdge)
                            {
                                img.Rotate(180);
                            }
                        }
                    
                        // Resizes to the whole page size; ComposePage later scales each render
                        // down into its cell.
                        img.Resize(original);
                        img.Save(renderedPath, ImageFileFormat.Jpg, 90);
                    }
                }

                paths.Add(renderedPath);
            }

            ComposePage(path, paths, width, height, rows, columns);
        }


        /// <summary>
        /// Fills a rows-by-columns grid row by row from the queued files on a white canvas. Cells
        /// left over after the files run out stay white, and files beyond rows*columns are not
        /// drawn.
        /// </summary>
        private void ComposePage(string path, List<string> pages, int width, int height, int rows, int columns)
        {
            var files = new Queue<string>(pages);

            var imageHeight = Convert.ToInt32(height/(double) rows);
            var imageWidth = Convert.ToInt32(width/(double) columns);

            using (var image = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.Clear(System.Drawing.Color.White);

                    int top = 0;

                    for (int row = 0; row < rows; row++)
                    {
                        int left = 0;

                        for (int column = 0; column < columns; column++)
                        {
                            // Each cell's size comes from the space still left, so rounding
                            // remainders fall to the last cells. With a width of 1000 and 3
                            // columns the cells are 333, 333 and 334 wide.
                            imageWidth = (width - left)/(columns - column);
                            imageHeight = (height - top)/(rows - row);

                            if (files.Count > 0)
                            {
                                var file = files.Dequeue();

                                var imagePreparer = new ImagePreparer(file)
                                                    {
                                                        DestinationSize = new Size(imageWidth, imageHeight),
                                                        CanReduce = true,
                                                        CanEnlarge = true,
                                                        CanOptimize = false,
                                                        AdjustOrientation = true,
                                                        Stretch = ImagePreparerStretch.None
                                                    };

                                using (var preparedImage = imagePreparer.GetPreparedImage())
                                {
                                    // If the prepared image still has a different orientation than
                                    // its cell, it is turned by 90 degrees before drawing.
                                    if (!SizeUtils.HaveSameOrientations(
                                            new Size(preparedImage.PixelWidth, preparedImage.PixelHeight),
                                            new Size(imageWidth, imageHeight)))
                                    {
                                        preparedImage.Rotate(90);
                                    }

                                    preparedImage.Draw(graphics,
                                                       new System.Drawing.Rectangle(left, top, imageWidth, imageHeight));
                                }
                            }

                            left += imageWidth;
                        }

                        top += imageHeight;
                    }

                }
                image.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// For duplex, jobs at even positions become the front group and the rest the back group.
        /// For example, [a,b,c,d] becomes front [a,c] and back [b,d]. Without duplex, all jobs form
        /// one group.
        /// </summary>
        private ICollection<ICollection<PrinterDriverJob>> GetDuplexGroups(List<PrinterDriverJob> jobs, bool duplex)
        {
            if (duplex)
            {
                var frontJobs = new List<PrinterDriverJob>();
                var backJobs = new List<PrinterDriverJob>();

                for (int i = 0; i < jobs.Count; i++)
                {
                    if (i%2 == 0)
                    {
                        frontJobs.Add(jobs[i]);
                    }
                }
                backJobs.AddRange(jobs.Except(frontJobs));
                return new List<ICollection<PrinterDriverJob>>() {frontJobs, backJobs};
            }
            return new List<ICollection<PrinterDriverJob>> {jobs.ToList()};
        }

        /// <summary>
        /// Each entry gives a format id, a photo count per page, the page size in pixels and the
        /// cut settings passed to the printer.
        /// </summary>
        private List<FormatDetails> GetFormatDetails()
        {
            var formats = new List<FormatDetails>();
            formats.Add(new FormatDetails("10x15", 1, 1864, 1224));
            formats.Add(new FormatDetails("10x15", 2, 1864, 2484));
            formats.Add(new FormatDetails("10x15", 3, 1864, 3744, 2, 1212, 2472));
            formats.Add(new FormatDetails("13x18", 1, 2164, 1524));
            formats.Add(new FormatDetails("13x18", 2, 2164, 3084, 1, 1512));
            formats.Add(new FormatDetails("15x15", 1, 1864, 1824));
            formats.Add(new FormatDetails("10x20", 1, 2464, 1224));
            formats.Add(new FormatDetails("10x20", 2, 2464, 2484, 1, 1212));
            formats.Add(new FormatDetails("10x20", 3, 2464, 3744, 2, 1212, 2472));
            formats.Add(new FormatDetails("15x20", 1, 2464, 1824));
            formats.Add(new FormatDetails("15x20", 2, 2464, 3684, 1, 1812));
            formats.Add(new FormatDetails("15x30", 1, 1864, 3624));
            formats.Add(new FormatDetails("20x20", 1, 2464, 2464));
            formats.Add(new FormatDetails("20x25", 1, 2464, 3024));
            formats.Add(new FormatDetails("20x27", 1, 2464, 3324));
            formats.Add(new FormatDetails("20x30", 1, 2464, 3624));

            // Iterating over a ToList snapshot allows adding to formats inside the loop. Each
            // entry gains a " Duplex" twin with twice the photos and the same page size and cuts,
            // so "10x15 Duplex" has layouts for 2, 4 and 6 photos.
            foreach (var singleFormat in formats.ToList())
            {
                formats.Add(new FormatDetails(
                                singleFormat.FormatId + " Duplex", singleFormat.PhotosPerPage*2,
                                singleFormat.Width, singleFormat.Height, singleFormat.CutType, singleFormat.CutList1,
                                singleFormat.CutList2
                                )
                    );
            }

            return formats;
        }

        /// <summary>
        /// Draws the image at path at its own size onto a black 24-bit canvas of width by height.
        /// It is not scaled, so larger images are clipped and smaller ones leave black margins. The
        /// pixel bytes are then copied out and pinned for native use.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle GetGCHandleOfPreparedImage(string path, int width, int height)
        {
            PixelFormat toFormat = PixelFormat.Format24bppRgb;

            using (var convertImage = new Bitmap(width, height, toFormat))
            {
                using (var gr = Graphics.FromImage(convertImage))
                {
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gr.SmoothingMode = SmoothingMode.HighQuality;
                    gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    gr.CompositingQuality = CompositingQuality.HighQuality;
                    gr.Clear(System.Drawing.Color.Black);

                    using (var singleImage = new Bitmap(path))
                    {
                        gr.DrawImage(singleImage, new System.Drawing.Rectangle(0, 0, singleImage.Width, singleImage.Height));
                    }
                }

                var bmpData = convertImage.LockBits(new System.Drawing.Rectangle(0, 0, convertImage.Width, convertImage.Height),
                                                    ImageLockMode.ReadOnly, convertImage.PixelFormat);
                // Bytes per pixel come from Stride/Width. For a width of 2464 the stride is 7392,
                // which gives 3.
                int bitPerPixel = bmpData.Stride/bmpData.Width;
                int lengthImage = bmpData.Stride*bmpData.Height;
                byte[] listImageData = new byte[lengthImage];
                // The copy includes each row's stride padding, so the buffer keeps the same row
                // layout as the bitmap.
                System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, listImageData, 0, lengthImage);
                convertImage.UnlockBits(bmpData);

                // Swaps the first and third byte of every pixel. GDI+ stores 24bpp pixels as B,G,R
                // in memory, so the buffer ends up in R,G,B order.
                for (int width_i = 0; width_i < convertImage.Width; width_i++)
                {
                    for (int height_i = 0; height_i < convertImage.Height; height_i++)
                    {
                        int bitmap_i = height_i*bmpData.Stride + width_i*bitPerPixel;
                        byte colR = listImageData[bitmap_i];
                        listImageData[bitmap_i] = listImageData[bitmap_i + 2];
                        listImageData[bitmap_i + 2] = colR;
                    }
                }

                // The caller owns the pinned handle and must free it; SendToPrinter does this
                // after the native call.
                return System.Runtime.InteropServices.GCHandle.Alloc(listImageData,
                                                                    System.Runtime.InteropServices.GCHandleType.Pinned);
            }
        }

        /// <summary>
        /// Takes the first waiting job and collects the waiting jobs with the same order, format,
        /// paper type and printer. It chooses a layout for them, composes one page (two for duplex)
        /// and returns them as queued PrintJobs.
        /// </summary>
        private List<PrintJob> GetNextPrintJobs(IList<PrinterDriverJob> jobs)
        {
            var res = new List<PrintJob>();
            var waitingJobs = jobs.Where(x => x.Status == PrinterDriverJobStatus.Waiting).ToList();
            if (waitingJobs.Count() == 0)
            {
                return res;
            }

            var firstJob = waitingJobs.FirstOrDefault();
            if (firstJob == null)
            {
                return res;
            }

            bool matte = firstJob.PaperType == PrinterDriverPaperType.Matte;
            bool duplex = firstJob.IsDuplex;
            var jobsToUse = waitingJobs.Where(
                x => x.OrderId == firstJob.OrderId && x.FormatId == firstJob.FormatId && x.PaperType == firstJob.PaperType
                     && x.PrinterId == firstJob.PrinterId).ToList();
            // Gets the layouts of the job's format, smallest first. The first job's FormatId has
            // to match a table entry exactly, including any " Duplex" suffix.
            var applicableDetails = GetFormatDetails().Where(x => x.FormatId == firstJob.FormatId).OrderBy(x => x.PhotosPerPage).ToList();
            var detailsWithEnoughPhotos =
                applicableDetails.Where(x => x.PhotosPerPage >= jobsToUse.Count).ToList();
            // Picks the smallest layout that holds all the matching jobs, or else the largest one.
            // With format "10x20", 2 jobs select the 2-photo layout, while 5 jobs select the
            // 3-photo layout and leave 2 jobs waiting.
            var formatDetails = detailsWithEnoughPhotos.FirstOrDefault() ?? applicableDetails.Last();
            var chosenJobs = jobsToUse.Take(formatDetails.PhotosPerPage).ToList();
            foreach (var job in chosenJobs)
            {
                job.ComposeImage();
            }
            var groups = GetDuplexGroups(chosenJobs, duplex);
            foreach (var jobGroup in groups)
            {
                // Each group gets its own numbered file in the temporary directory.
                var path = temporaryDirectory.GetChildFile(string.Format("{0:0000}.jpg", jobCounter++)).FullName;
                // Photos are stacked in a single column with one row per photo; in duplex each
                // side holds half of them, so 4 photos make 2 rows per side.
                ComposeJobsIntoSinglePage(jobGroup, formatDetails.Width, formatDetails.Height,
                                         formatDetails.PhotosPerPage/(duplex ? 2 : 1), 1, path);

                var printJob = new PrintJob()
                               {
                                   Detail = formatDetails,
                                   Path = path,
                                   PrinterId = firstJob.PrinterId,
                                   Matte = matte,
                                   Duplex = duplex
                               };
                res.Add(printJob);

                foreach (var job in jobGroup)
                {
                    // Marking the jobs as Printing keeps later calls, which only take Waiting
                    // jobs, from composing them again.
                    job.Status = PrinterDriverJobStatus.Printing;
                    printJob.JobIds.Add(job.JobId);
                }
            }

            return res;
        }

        /// <summary>
        /// The lock is needed because the native callback adds to printedJobs.
        /// </summary>
        private void RemovePrintedJobs(IList<PrinterDriverJob> jobs)
        {
            lock (sentJobsSyncObject)
            {
                foreach (var job in jobs)
                {
                    if (printedJobs.Contains(job.JobId))
                    {
                        job.Status = PrinterDriverJobStatus.Printed;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one composed page and returns the native job id, or 0 if the call did not set one.
        /// The return code ret is only logged.
        /// </summary>
        private int SendToPrinter(string path, FormatDetails detail, bool matte, bool duplex, W5IDinfo printer)
        {
            var pinnedArray = GetGCHandleOfPreparedImage(path, detail.Width, detail.Height);

            IntPtr pPtrImage;
            pPtrImage = pinnedArray.AddrOfPinnedObject();

            W5PrintDataParams w5PrintData = new W5PrintDataParams()
            {
                printPixelX = detail.Width,
                printPixelY = detail.Height,
                boundsTop = 0,
                boundsLeft = 0,
                boundsRight = detail.Width,
                boundsBottom = detail.Height,
                overCoat = (short)(matte ? 0x02 : 0x00),
                backOverCoat = (short)(matte ? 0x02 : 0x00),
                ver = 100,
                printSide = (short)(duplex ? 0x00 : 0x01),
                printCount = 1,
                baseAddr = pPtrImage,
                sharpnessH = 0,
                sharpnessV = 0,
                cutType = detail.CutType,
                cutlist1 = detail.CutList1,
                cutlist2 = detail.CutList2
            };

            int nJid = 0;
            int ret = CPW5000NativeMethods.W5SendImagePrint(ref w5PrintData, printCallback, ref nJid, ref printer);
            // The pinned buffer is freed as soon as W5SendImagePrint returns.
            if (pinnedArray.IsAllocated) { pinnedArray.Free(); }

            logger.Info("W5SendImagePrint", LogParams
                                           .Add("ret", ret)
                                           .And("nJid", nJid));

            return nJid;
        }

        /// <summary>
        /// Describes one layout: its pixel size, photos per page and cut settings. ToString gives
        /// values such as "10x15 2", which Print writes to the log.
        /// </summary>
        private class FormatDetails
        {
            public FormatDetails(string formatId, int photosPerPage, ushort width, ushort height, short cutType = 0, short cutList1 = 0, short cutList2 = 0)
            {
                FormatId = formatId;
                PhotosPerPage = photosPerPage;
                Width = width;
                Height = height;
                CutType = cutType;
                CutList1 = cutList1;
                CutList2 = cutList2;

            }

            public short CutList1 { get; private set; }
            public short CutList2 { get; private set; }
            public short CutType { get; private set; }
            public string FormatId { get; set; }
            public ushort Height { get; private set; }
            public int PhotosPerPage { get; private set; }
            public ushort Width { get; private set; }

            public override string ToString()
            {
                return string.Join(" ", new object[] {FormatId, PhotosPerPage});
            }
        }

        /// <summary>
        /// Describes one composed page file, the printer and paper options it is sent with, and the
        /// driver job ids printed on it.
        /// </summary>
        private class PrintJob
        {
            public FormatDetails Detail;
            public bool Duplex;
            public List<string> JobIds = new List<string>();
            public bool Matte;
            public string Path;
            public string PrinterId;
        }
    }
}
