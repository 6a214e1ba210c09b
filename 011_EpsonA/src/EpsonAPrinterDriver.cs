using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;

namespace Epson_A
{
    /// <summary>
    /// Driver logic shared by every model. The SDK instance is started once, registered printers
    /// are opened by name and polled for status, paper and ink, and Print sends the new pages of
    /// each order as one SDK job. The SDK reports finished pages through a callback; the next Print
    /// call turns those reports into Completed (or Unknown, to send the page again). Subclasses
    /// pick the native library and the model's formats, paper-type file and sizes.
    /// </summary>
    public abstract class EpsonAPrinterDriver : PrinterDriver
    {
        private const int Dpi = 360;

        private readonly List<PSM_PRINTCOMPLETIONINFO> completions = new List<PSM_PRINTCOMPLETIONINFO>();
        private readonly HashSet<string> failedJobs = new HashSet<string>();
        private readonly bool isInstanceInitialized;
        private readonly Logger logger = LogManager.GetLogger("EpsonA");
        private readonly NativeMethods nativeMethods;
        /// <summary>
        /// The SDK keeps only function pointers, so both delegates live in fields as long as the
        /// driver does.
        /// </summary>
        private readonly PSM_NOTIFYEVENT notifyEvent;
        private readonly PSM_NOTIFYPRINTCOMPLETION notifyPrintCompletion;
        private readonly Dictionary<PrinterDriverPaperType, int> paperTypes = new Dictionary<PrinterDriverPaperType, int>();
        private readonly HashSet<string> printedJobs = new HashSet<string>();
        private readonly List<PrinterInfo> printers = new List<PrinterInfo>();

        /// <summary>
        /// Reads the model's paper-type file and starts the SDK. Without the SDK library the driver
        /// stays empty: GetPrinters returns no printer and Print sends nothing.
        /// </summary>
        protected EpsonAPrinterDriver(NativeMethods nativeMethods)
        {
            this.nativeMethods = nativeMethods;
            this.notifyEvent = this.WhenEvent;
            this.notifyPrintCompletion = this.WhenPrintCompleted;

            var doc = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.GetPaperTypesFileName()));
            foreach (var n in doc.Descendants("PaperType"))
            {
                var val = Int32.Parse(n.Attribute("Value").Value);
                if (val > 0)
                    this.paperTypes.Add((PrinterDriverPaperType)Enum.Parse(typeof(PrinterDriverPaperType), n.Attribute("Id").Value), val);
            }

            try
            {
                this.isInstanceInitialized = nativeMethods.InitInstance() == (int)PSMERROR.PSMERROR_NO_ERROR;
            }
            catch (DllNotFoundException ex)
            {
                this.logger.Error("SDK library not found", ex);
            }
        }

        public override void Cancel(string orderId)
        {
            this.CancelJobs(x => x.OrderId == orderId);
        }

        public override void CancelAll()
        {
            this.CancelJobs(x => true);
        }

        public override void DisableICMMethod()
        {
            lock (this.SyncObject)
            {
                foreach (var p in this.printers)
                    PrinterNative.SetICMMethod(p.PrinterName, PrinterNative.DMICMMETHOD.NONE);
            }
        }

        public override string GetFields()
        {
            return "SupportsGlossy+SupportsMatte+SupportsLuster,DisableICMMethod";
        }

        /// <summary>
        /// Every format of the model, as for a printer with no paper loaded, so none is available.
        /// </summary>
        public override ICollection<PrinterDriverFormat> GetFormats()
        {
            return this.BuildFormats(0, 0, 0);
        }

        public virtual List<PrinterDriverFormat> GetFormats(int paperType, int paperRemaining, int paperWidth)
        {
            return CommonApi.GetFormats(paperType, paperRemaining, paperWidth);
        }

        /// <summary>
        /// Offline printers and printers whose status cannot be read are left out.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (this.SyncObject)
            {
                var result = new List<PrinterDriverPrinter>();
                this.RefreshPrinters();
                foreach (var p in this.printers)
                {
                    var status = PSM_STATUS.PSM_STATUS_OFFLINE;
                    this.nativeMethods.GetPrinterStatus(p.CurrentHndl, ref status);
                    var printerStatus = CommonApi.GetPrinterStatus(status);
                    if (printerStatus == null)
                        continue;

                    var paper = new PSM_INFO_PAPER();
                    var inks = new PSM_INFO_INKCARTRIDGE();
                    var total = new PSM_INFO_TOTALNUMBERPRINT();
                    this.nativeMethods.GetPrinterInformation(p.CurrentHndl, (int)PSM_INFO_ID.PSM_INFO_ID_PAPER, paper);
                    this.nativeMethods.GetPrinterInformation(p.CurrentHndl, (int)PSM_INFO_ID.PSM_INFO_ID_INKCARTRIDGE, inks);
                    this.nativeMethods.GetPrinterInformation(p.CurrentHndl, (int)PSM_INFO_ID.PSM_INFO_ID_TOTALNUMBERPRINT, total);
                    p.PaperWidthMm = paper.PaperWidth;

                    var printer = new PrinterDriverPrinter(p.PrinterName, p.SerialNumber, p.SerialNumber)
                    {
                        DpiX = Dpi,
                        DpiY = Dpi,
                        Status = printerStatus.Value,
                        StatusDescription = printerStatus == PrinterDriverPrinterStatus.Error ? p.LastErrorDescription : status.ToString(),
                        InstalledMedia = p.PaperWidthMm + " - " + CommonApi.ConvertPaperToType(paper.PaperType),
                        PaperRemaining = paper.PaperRemaining.ToString(),
                        LifeCount = total.TotalNumberPrint
                    };
                    foreach (var format in this.BuildFormats(paper.PaperType, paper.PaperRemaining, p.PaperWidthMm))
                        printer.Formats.Add(format);
                    // Yellow to magenta; the two reserved slots are not reported.
                    for (var i = (int)PSM_INK_ID.PSM_INK_ID_YELLOW; i <= (int)PSM_INK_ID.PSM_INK_ID_MAGENTA; i++)
                        printer.RemainingColors.Add(new PrinterDriverColor { Name = ((PSM_INK_ID)i).ToString().Substring("PSM_INK_ID_".Length), Level = inks.Remaining[i] });

                    p.PrinterDriver = printer;
                    result.Add(printer);
                }
                return result;
            }
        }

        /// <summary>
        /// New pages (Unknown) are grouped by printer, order and format; each group is one SDK job
        /// and each page one print request, after which the page is Printing. A sheet-feeder format
        /// first sets its paper size on the spooler printer. Pages whose printer is not open stay
        /// Unknown.
        /// </summary>
        public override void Print(IList<PrinterDriverJob> jobs)
        {
            lock (this.SyncObject)
            {
                this.TakeCompletions();
                foreach (var job in jobs)
                {
                    if (this.printedJobs.Remove(job.JobId))
                        job.Status = PrinterDriverJobStatus.Completed;
                    else if (this.failedJobs.Remove(job.JobId))
                        job.Status = PrinterDriverJobStatus.Unknown;
                }

                foreach (var group in jobs.Where(x => x.Status == PrinterDriverJobStatus.Unknown).GroupBy(x => new { x.PrinterId, x.OrderId, x.FormatId }))
                {
                    var printer = this.printers.FirstOrDefault(x => x.IsOpened && x.SerialNumber == group.Key.PrinterId);
                    if (printer == null)
                        continue;

                    var asf = this.GetAsfFormatDetails().FirstOrDefault(x => x.FormatId == group.Key.FormatId);
                    if (asf != null)
                        PrinterNative.SetPaperSize(printer.PrinterName, asf.PaperSize);

                    uint jobId = 0;
                    var result = this.nativeMethods.BeginJob(printer.CurrentHndl, IntPtr.Zero, ref jobId, null, IntPtr.Zero, IntPtr.Zero);
                    if (result != (int)PSMERROR.PSMERROR_NO_ERROR)
                    {
                        this.logger.Info("BeginJob", LogParams.Add("Printer", printer.SerialNumber).And("Result", (PSMERROR)result));
                        continue;
                    }

                    var jobInfo = new JobInfo(printer.CurrentHndl, jobId, group.Key.OrderId, printer.SerialNumber);
                    printer.Jobs.Add(jobInfo);
                    foreach (var job in group)
                    {
                        var path = job.ComposeImage();
                        uint printId = 0;
                        result = this.nativeMethods.PrintRequest(printer.CurrentHndl, jobId, (int)PSM_PRINT_IMAGE_SOURCE.PSM_PRINT_IMAGE_SOURCE_FILE,
                            path, this.GetDrawRect(path), 1, ref printId, IntPtr.Zero, false, null, IntPtr.Zero);
                        this.logger.Info("PrintRequest", LogParams.Add("JobId", job.JobId).And("Path", path).And("Result", (PSMERROR)result));
                        if (result != (int)PSMERROR.PSMERROR_NO_ERROR)
                            continue;

                        jobInfo.PrintRequests.Add(new PrintInfo(job, (int)printId, path));
                        job.Status = PrinterDriverJobStatus.Printing;
                    }
                    this.nativeMethods.EndJob(printer.CurrentHndl, jobId);
                    jobInfo.Status = JobInfoStatus.Closed;
                }
            }
        }

        /// <summary>
        /// Opens every registered printer not opened yet; one that fails to open is tried again on
        /// the next call.
        /// </summary>
        public override void RefreshPrinters()
        {
            lock (this.SyncObject)
            {
                if (!this.isInstanceInitialized)
                    return;

                uint needed = 0;
                this.nativeMethods.EnumRegisteredPrinters(IntPtr.Zero, 0, ref needed);
                if (needed == 0)
                    return;

                var size = Marshal.SizeOf(typeof(PSM_REGISTEREDPRINTER));
                var buffer = Marshal.AllocHGlobal((int)needed);
                try
                {
                    if (this.nativeMethods.EnumRegisteredPrinters(buffer, needed, ref needed) != (int)PSMERROR.PSMERROR_NO_ERROR)
                        return;

                    for (var i = 0; i < needed / size; i++)
                    {
                        var registered = (PSM_REGISTEREDPRINTER)Marshal.PtrToStructure(buffer + i * size, typeof(PSM_REGISTEREDPRINTER));
                        if (this.printers.Any(x => x.SerialNumber == registered.SerialNumber))
                            continue;

                        var handle = 0;
                        if (this.nativeMethods.OpenPrinter(registered.PrinterName, ref handle, this.notifyEvent, this.notifyPrintCompletion, null, null) == (int)PSMERROR.PSMERROR_NO_ERROR)
                            this.printers.Add(new PrinterInfo(registered.SerialNumber, registered.PrinterName, registered.UsbID) { CurrentHndl = handle });
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Sheet-feeder formats of the model; none by default.
        /// </summary>
        protected virtual List<FormatDetails> GetAsfFormatDetails()
        {
            return new List<FormatDetails>();
        }

        /// <summary>
        /// Shortest length of a short variable format, in mm.
        /// </summary>
        protected virtual int GetMinHeightInMm()
        {
            return 89;
        }

        protected virtual string GetPaperTypesFileName()
        {
            return "Epson_A.xml";
        }

        /// <summary>
        /// Tenths of a millimetre taken off the width and the height of the drawing rectangle so
        /// that the image stays within the paper.
        /// </summary>
        protected virtual int GetPixelToTenthsOfMmSafeValue()
        {
            return 2;
        }

        protected virtual double PixelToTenthsOfMm(int pixels, double dpi)
        {
            return Math.Round((pixels * 254d) / dpi) - this.GetPixelToTenthsOfMmSafeValue();
        }

        /// <summary>
        /// Formats from GetFormats, with the short variable ones starting at the model's minimum
        /// height, then the sheet-feeder formats, which take the paper types of the model's file.
        /// </summary>
        private List<PrinterDriverFormat> BuildFormats(int paperType, int paperRemaining, int paperWidth)
        {
            var formats = this.GetFormats(paperType, paperRemaining, paperWidth);
            foreach (var f in formats.Where(x => x.IsVariable && x.MaxWidthInMm == x.HeightInMm))
                f.MinWidthInMm = this.GetMinHeightInMm();

            foreach (var d in this.GetAsfFormatDetails())
            {
                var f = new PrinterDriverFormat(d.FormatId) { HeightInMm = d.Width / 10, MinWidthInMm = d.Height / 10, MaxWidthInMm = d.Height / 10, PrintsPerSheet = d.PhotosPerPage, DpiX = Dpi, DpiY = Dpi };
                foreach (var p in this.paperTypes)
                    f.PaperTypes.Add(new PrinterDriverSupportedPaperType(p.Key, p.Value == paperType));
                formats.Add(f);
            }
            return formats;
        }

        private void CancelJobs(Func<JobInfo, bool> predicate)
        {
            lock (this.SyncObject)
            {
                foreach (var job in this.printers.SelectMany(x => x.Jobs).Where(x => x.Status != JobInfoStatus.Canceled && predicate(x)))
                {
                    this.nativeMethods.CancelJob(job.PrinterHandler, job.Id);
                    job.Status = JobInfoStatus.Canceled;
                }
            }
        }

        private PSMRect GetDrawRect(string path)
        {
            using (var image = Image.FromFile(path))
            {
                return new PSMRect
                {
                    Right = (int)this.PixelToTenthsOfMm(image.Width, image.HorizontalResolution),
                    Bottom = (int)this.PixelToTenthsOfMm(image.Height, image.VerticalResolution)
                };
            }
        }

        /// <summary>
        /// Moves the callback's reports into printedJobs and failedJobs by page, raises JobPrinted
        /// for each printed page and drops the jobs with no page left.
        /// </summary>
        private void TakeCompletions()
        {
            List<PSM_PRINTCOMPLETIONINFO> completed;
            lock (this.completions)
            {
                completed = this.completions.ToList();
                this.completions.Clear();
            }

            foreach (var info in completed)
            {
                var job = this.printers.SelectMany(x => x.Jobs).FirstOrDefault(x => x.PrinterHandler == info.PrinterHandle && x.Id == info.JobID);
                var print = job == null ? null : job.PrintRequests.FirstOrDefault(x => x.PageId == (int)info.PrintID);
                if (print == null)
                    continue;

                job.PrintRequests.Remove(print);
                if (info.Result == PSM_PRINT_COMPLETE_RESULT.PSM_PRINT_COMPLETE_RESULT_SUCCESS)
                {
                    this.printedJobs.Add(print.Print.JobId);
                    this.OnJobPrinted(print.Print.JobId);
                }
                else
                {
                    this.failedJobs.Add(print.Print.JobId);
                }
            }

            foreach (var p in this.printers)
                p.Jobs.RemoveAll(x => x.Status != JobInfoStatus.Open && x.PrintRequests.Count == 0);
        }

        /// <summary>
        /// Called by the SDK on its own thread; the text is shown as the printer's status
        /// description while it is in error.
        /// </summary>
        private void WhenEvent(PSM_EVENTINFO eventInfo)
        {
            foreach (var p in this.printers.ToList().Where(x => x.CurrentHndl == eventInfo.PrinterHandle))
            {
                p.LastErrorCode = eventInfo.EventCode;
                p.LastErrorDescription = CommonApi.GetEventDescription(eventInfo.EventCode);
            }
        }

        /// <summary>
        /// Called by the SDK on its own thread; the report waits for the next Print call.
        /// </summary>
        private void WhenPrintCompleted(PSM_PRINTCOMPLETIONINFO completionInfo)
        {
            lock (this.completions)
                this.completions.Add(completionInfo);
        }
    }
}
