/*
 * Drives a roll-paper photo printer through the native calls in DE100NativeMethods. It lists the
 * attached printers with their media, ink and status, offers print formats for the loaded paper
 * width, and sends jobs as SDK orders. Each Print call first marks the jobs that the order
 * callback has reported finished. It then refills a queue from the received jobs of one order,
 * format, paper type and printer, and sends the head of that queue. GetNextPrintJobs renders each
 * job's image to the pixel size the SDK reports for the paper, and SendToPrinter opens, fills and
 * closes one order per job.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100
{
    /// <summary>
    /// Opens the SDK in the constructor, and Close ends that session. GetPrinters and Print share
    /// the base SyncObject lock. The order callback shares currentJobs, sentJobs and printedJobs
    /// with the sending path through currentJobsSyncObject and sentJobsSyncObject.
    /// </summary>
    public class FujiDE100PrinterDriver : PrinterDriver
    {
        private readonly DE100NativeMethods.EVENT_CALLBACK_PROC eventCallback;
        /// <summary>
        /// Age below which GetPrinters returns cachedPrinters without querying each machine again.
        /// </summary>
        private readonly TimeSpan cachedPrintersInterval = TimeSpan.FromSeconds(6);

        /// <summary>
        /// Orders the SDK has accepted and not yet reported as done or canceled. SendToPrinter adds
        /// each one with its order handle, and the order callback removes it by that handle. Cancel
        /// and CancelAll walk this list to cancel native orders.
        /// </summary>
        private readonly List<PrintJob> currentJobs = new List<PrintJob>();
        private readonly object currentJobsSyncObject = new object();
        /// <summary>
        /// Queue of rendered jobs waiting to be sent. Print refills it from GetNextPrintJobs only
        /// when it is empty and sends only its head, so one call sends at most one job.
        /// </summary>
        private readonly List<PrintJob> nextJobsToPrint = new List<PrintJob>();
        /// <summary>
        /// Job ids whose orders the callback reported complete. RemovePrintedJobs turns the
        /// matching PrinterDriverJob status to Printed on the next Print call.
        /// </summary>
        private readonly HashSet<string> printedJobs = new HashSet<string>();
        /// <summary>
        /// Maps each sent job id to the numeric OrderID passed to the SDK in SendToPrinter, so a
        /// finished order number can be traced back to job ids.
        /// </summary>
        private readonly Dictionary<string, int> sentJobs = new Dictionary<string, int>();
        private readonly object sentJobsSyncObject = new object();
        /// <summary>
        /// Result of the last full GetPrinters pass. With cachedPrintersOn at MinValue, the first
        /// call always queries the printers.
        /// </summary>
        private List<PrinterDriverPrinter> cachedPrinters = new List<PrinterDriverPrinter>();
        private DateTime cachedPrintersOn = DateTime.MinValue;
        /// <summary>
        /// Resolution written into every format offered. The millimetre conversion in
        /// GetNextPrintJobs and GetFormatDetailFromMm also work at 300.
        /// </summary>
        private const int Dpi = 300;
        /// <summary>
        /// Bounds of the OrderID counter: once 65535 has been handed out, the next order gets 1
        /// again.
        /// </summary>
        private const int MaxJobIdNumber = 65535;
        private const int MinJobIdNumber = 1;
        private readonly Logger logger;
        /// <summary>
        /// Next OrderID to hand out. It is advanced only in SendToPrinter, before the outcome of
        /// the order is known.
        /// </summary>
        private int nJidCounter = 1;
        /// <summary>
        /// Held in a field so the delegate given to the SDK in GetPrinters stays reachable. A
        /// delegate passed to native code as a function pointer could otherwise be collected while
        /// the SDK still calls it.
        /// </summary>
        private readonly DE100NativeMethods.ORDER_CALLBACK_PROC orderCallback;

        public FujiDE100PrinterDriver()
        {
            // Without the SDK folder, no session is opened, no logger is created and no callbacks
            // are built.
            if (!this.IsSdkInstalled())
            {
                return;
            }

            // Opens the SDK session that Close ends.
            DE100NativeMethods.PIF_Open();
            this.logger = LogManager.GetLogger("DE100");

            // Runs when the SDK reports an order change. It copies the native ST_ORDER_INFO into a
            // managed struct before any field is read.
            this.orderCallback = delegate(IntPtr orderInfoPtr)
            {
                var orderInfo = (ST_ORDER_INFO)Marshal.PtrToStructure(orderInfoPtr, typeof(ST_ORDER_INFO));

                this.logger.Info("*** Order Callback ***", LogParams.Add("OrderNumber", orderInfo.orderNo).And(
                    "Status",
                    (OrderStatus)orderInfo.status)
                    .And("PrintSizeName", orderInfo.printSizeName)
                    .And("PaperWidthMm", orderInfo.mmPaperWidth).And("PaperHeightMm", orderInfo.mmPaperHeight)
                    .And("OrderNum", orderInfo.orderNum).And("PrintedNum", orderInfo.printedNum)
                    .And("ReceptionTime", orderInfo.receptionTime).And("CompletionTime", orderInfo.completionTime)
                    .And("MachineId", orderInfo.machineID).And("OrderHandle", orderInfo.ohnd));

                // 2　完了
                if (orderInfo.status == 2)
                {
                    // Every sent job id whose stored OrderID equals the parsed order number is
                    // marked printed. For example, job "a" sent as order 17 goes into printedJobs
                    // when orderNo is "17". int.Parse throws if orderNo is not numeric.
                    this.logger.Info("Successfully printed job", LogParams.Add("OrderNumber", orderInfo.orderNo));

                    // Taken so Print cannot write sentJobs while this loop enumerates it, since
                    // changing a Dictionary during enumeration throws.
                    lock (this.sentJobsSyncObject)
                    {
                        foreach (var sentJob in this.sentJobs)
                        {
                            if (sentJob.Value == int.Parse(orderInfo.orderNo))
                            {
                                this.printedJobs.Add(sentJob.Key);
                            }
                        }
                    }

                    // Drops the finished order, so CancelAll no longer tries to cancel it.
                    this.RemoveCurrentJobByOrderHandle(orderInfo.ohnd);
                }

                // 7 キャンセル
                if (orderInfo.status == 7)
                {
                    // A canceled order only leaves currentJobs. Its job ids are not added to
                    // printedJobs, so those jobs are not marked Printed by this path.
                    this.logger.Info("Canceled job", LogParams.Add("OrderNumber", orderInfo.orderNo));
                    this.RemoveCurrentJobByOrderHandle(orderInfo.ohnd);                    
                }
            };

            this.eventCallback = delegate(IntPtr eventInfoPtr, uint dwOnOff)
            {
            };
        }

        /// <summary>
        /// Under the currentJobs lock, removes the first job with a matching handle. An unknown
        /// handle changes nothing.
        /// </summary>
        private void RemoveCurrentJobByOrderHandle(string orderHandle)
        {
            PrintJob job;

            lock (this.currentJobsSyncObject)
            {
                job = this.currentJobs.FirstOrDefault(x => x.OrderHandle == orderHandle);
                if (job != null)
                {
                    this.currentJobs.Remove(job);
                }
            }
        }

        /// <summary>
        /// Runs the base cancel, then cancels the native order of each running job that carries
        /// this order id.
        /// </summary>
        public override void Cancel(string orderId)
        {
            base.Cancel(orderId);
            this.CancelJobs(this.currentJobs.Where(x => x.OrderId == orderId));
        }

        /// <summary>
        /// After the base cancel, cancels every native order still listed in currentJobs.
        /// </summary>
        public override void CancelAll()
        {
            base.CancelAll();
            this.CancelJobs(this.currentJobs);
        }

        private void CancelJobs(IEnumerable<PrintJob> jobs)
        {
            // Iterates a copy, so the order callback removing entries from currentJobs during the
            // loop cannot break the enumeration.
            foreach (var job in jobs.ToList())
            {
                // The handle is copied into a 256-character buffer for the native call. The result
                // is only logged, and the job stays in currentJobs until the callback reports the
                // cancel.
                var orderHandle = new StringBuilder(256);
                orderHandle.Append(job.OrderHandle);
                var cancelOrderResult = (E_PIF_RESULT)DE100NativeMethods.PIF_CancelOrder(orderHandle);
                this.logger.Info("Cancel Order", LogParams.Add("cancelOrderResult", cancelOrderResult));
            }
        }

        public void Close()
        {
            // Ends the session opened by PIF_Open in the constructor.
            DE100NativeMethods.PIF_Close();
        }

        public bool IsSdkInstalled()
        {
            // Looks for a PUD folder at the root of the drive that holds Windows. For example, a
            // Windows folder at C:\Windows gives C:\PUD.
            var systemRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            var sdkPath = Path.Combine(systemRoot, "PUD");
            return Directory.Exists(sdkPath);
        }

        public override IEnumerable<string> GetErrorMessages()
        {
            // Yields one message when the SDK folder is missing and nothing otherwise.
            if (!this.IsSdkInstalled())
            {
                yield return "Fuji Frontier DE100 SDK is not installed";
            }
        }

        public override string GetFields()
        {
            // Fixed capability string, the same whatever printers are attached.
            return "SupportsGlossy+SupportsMatte+SupportsLuster,SupportsSilk+SupportsPearl,UseHighQuality";
        }

        public override ICollection<PrinterDriverFormat> GetFormats()
        {
            // With no printer to ask, formats are built for 89 mm glossy paper. Only 9xS, 9xL and
            // 13x9 come out available.
            return this.GetFormatsInternal(89, Surface.Glossy);
        }

        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            // Under the base lock, returns the cached list when it is non-empty and under six
            // seconds old, and also when the SDK reports no printers. Otherwise it queries every
            // machine id and rebuilds the cache.
            lock (this.SyncObject)
            {
                var printers = new List<PrinterDriverPrinter>();
                if (!this.IsSdkInstalled())
                {
                    return printers;
                }

                // Each character of printerList is read as one machine id, and nNumber holds their
                // count.
                var printerList = new StringBuilder(27);
                uint nNumber = 0;
                DE100NativeMethods.PIF_GetPrinterList(printerList, ref nNumber);

                // A cached list counts only when it is non-empty, so an empty result from the last
                // pass never blocks a new query.
                if (this.cachedPrintersOn > DateTime.Now - this.cachedPrintersInterval && this.cachedPrinters.Count > 0)
                {
                    return this.cachedPrinters;
                }

                // With no printers reported, the previous list is returned as is. It may be empty
                // or come from an earlier pass.
                if (nNumber == 0)
                {
                    return this.cachedPrinters;
                }

                for (int i = 0; i < nNumber; i++)
                {
                    // Machine ids are single characters. Print and GetNextPrintJobs later turn Id
                    // back into a char with char.Parse.
                    var machineId = printerList[i];
                    var pHInfo = IntPtr.Zero;
                    // The finally block releases pHInfo on every exit, including the continue
                    // statements and parse exceptions. pHInfo is set to zero after the normal
                    // release so it is not released twice.
                    try
                    {
                    var setupRet = DE100NativeMethods.PIF_DevGetPrinterInfo(machineId, ref pHInfo);

                    var txtLoadingNum = new StringBuilder(256);
                    var getRet = DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("LoadingNum"), txtLoadingNum);

                    // A machine without a LoadingNum value is left out of the result.
                    if (!String.IsNullOrEmpty(txtLoadingNum.ToString()))
                    {
                        // LoadingNum is the index used for the per-slot values: status, magazine,
                        // paper width and height, surface, paper rest and resolution.
                        uint loadingNum = uint.Parse(txtLoadingNum.ToString());

                        var txtPrinterStatus = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("PrinterStatus"), loadingNum,
                                                          txtPrinterStatus);
                        // Printers with an empty status or an Offline status are skipped. The
                        // numeric status is cast to PrinterStatus.
                        if (String.IsNullOrEmpty(txtPrinterStatus.ToString()))
                        {
                            continue;
                        }

                        var printerStatus = (PrinterStatus)int.Parse(txtPrinterStatus.ToString());
                        if (printerStatus == PrinterStatus.Offline)
                        {
                            continue;
                        }

                        var txtRegNum = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("RegNum"), txtRegNum);

                        var txtMagazineType = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("MagazineType"), loadingNum, txtMagazineType);

                        var txtPaperWidth = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("PaperWidth"), loadingNum, txtPaperWidth);

                        var txtPaperHeight = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("PaperHeight"), loadingNum, txtPaperHeight);

                        var txtPrinterSurface = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("Surface"), loadingNum, txtPrinterSurface);

                        var txtPaperRest = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("PaperRest"), loadingNum, txtPaperRest);

                        var txtNumResolution = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("NumResolution"), txtNumResolution);

                        var txtResolution = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("Resolution"), loadingNum, txtResolution);

                        var txtTwoSidedPrint = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("TwoSidedPrint"), txtTwoSidedPrint);

                        var txtExpressSupport = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("ExpressSupport"), txtExpressSupport);

                        var txtQualitySupport = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("QualitySupport"), txtQualitySupport);

                        var txtInkNum = new StringBuilder(256);
                        var resultInkNum = DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("InkNum"), txtInkNum);

                        // InkRemain indices 1 to 4 become Yellow, Magenta, Cyan and Black below.
                        // int.Parse throws on an empty or non-numeric value, which ends the whole
                        // GetPrinters call.
                        var txtInkRemainColor1 = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("InkRemain"), 1, txtInkRemainColor1);
                        var inkRemainColor1 = int.Parse(txtInkRemainColor1.ToString());

                        var txtInkRemainColor2 = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("InkRemain"), 2, txtInkRemainColor2);
                        var inkRemainColor2 = int.Parse(txtInkRemainColor2.ToString());

                        var txtInkRemainColor3 = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("InkRemain"), 3, txtInkRemainColor3);
                        var inkRemainColor3 = int.Parse(txtInkRemainColor3.ToString());

                        var txtInkRemainColor4 = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetNValue(pHInfo, new StringBuilder("InkRemain"), 4, txtInkRemainColor4);
                        var inkRemainColor4 = int.Parse(txtInkRemainColor4.ToString());

                        var txtCutWaste = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("CutWaste"), txtCutWaste);

                        var txtMaintenanceTank = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("MaintenanceTank"), txtMaintenanceTank);
                        // The maintenance tank level is reported further down as a fifth remaining
                        // color.
                        var maintenanceTank = int.Parse(txtMaintenanceTank.ToString());

                        var txtPaperLengthMin = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("PaperLengthMin"), txtPaperLengthMin);

                        var txtPaperLengthMax = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("PaperLengthMax"), txtPaperLengthMax);
                      
                        var txtSerialNumber = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("SerialNumber"), txtSerialNumber);

                        var txtTotalPrintCountAS = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHInfo, new StringBuilder("TotalPrintCountAS"), txtTotalPrintCountAS);

                        // The info handle is released here, before the setup handle is opened.
                        DE100NativeMethods.PHIF_ReleaseHandle(pHInfo);
                        pHInfo = IntPtr.Zero;

                        var pHSetupInfo = IntPtr.Zero;
                        // Name, type, class and address are read from a separate setup handle for
                        // the same machine, which is released right after reading.
                        DE100NativeMethods.PIF_DevGetSetupInfo(machineId, ref pHSetupInfo);

                        var txtPrinterName = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHSetupInfo, new StringBuilder("PrinterName"), txtPrinterName);

                        var txtPrinterType = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHSetupInfo, new StringBuilder("PrinterType"), txtPrinterType);

                        var txtPrinterClass = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHSetupInfo, new StringBuilder("PrinterClass"), txtPrinterClass);

                        var txtPrinterIPAddress = new StringBuilder(256);
                        DE100NativeMethods.PHIF_GetValue(pHSetupInfo, new StringBuilder("IPAddress"), txtPrinterIPAddress);

                        DE100NativeMethods.PHIF_ReleaseHandle(pHSetupInfo);

                        // Ready maps to Ready and Printing to Processing; every other status is
                        // reported as Error.
                        var printerDriverStatus = printerStatus == PrinterStatus.Ready
                            ? PrinterDriverPrinterStatus.Ready
                            : printerStatus == PrinterStatus.Printing
                                    ? PrinterDriverPrinterStatus.Processing
                                    : PrinterDriverPrinterStatus.Error;

                        // The paper width may carry a fraction. It is truncated to whole
                        // millimetres when formats are built, so 152.4 gives 152, and that value
                        // must equal a format width exactly for the format to be available.
                        var paperWidth = double.Parse(txtPaperWidth.ToString(), System.Globalization.NumberStyles.Float);
                        var surface = (Surface)int.Parse(txtPrinterSurface.ToString());

                        // InstalledMedia joins the raw width text and the paper type, as in "152 -
                        // Glossy". GetNextPrintJobs reads the width back from the text before the
                        // '-'.
                        var printer = new PrinterDriverPrinter
                                          {
                                              Id = machineId.ToString(), 
                                              DpiX = int.Parse(txtResolution.ToString()), 
                                              DpiY = int.Parse(txtResolution.ToString()),
                                              InstalledMedia = string.Format("{0} - {1}", txtPaperWidth, GetPrinterDriverPaperTypeFromSurface(surface)),
                                              PaperRemaining = txtPaperRest.ToString(), 
                                              Model = txtPrinterName.ToString(), 
                                              Status = printerDriverStatus, 
                                              SerialNumber = txtSerialNumber.ToString(), 
                                              LifeCount = int.Parse(txtTotalPrintCountAS.ToString())
                                          };

                        // Formats are marked available according to the loaded width and surface.
                        var formats = this.GetFormatsInternal((int)paperWidth, surface);
                        foreach (PrinterDriverFormat format in formats)
                        {
                            printer.Formats.Add(format);
                        }

                        printer.RemainingColors.Add(new PrinterDriverColor { Name = "Yellow", Color = Color.Yellow, Level = inkRemainColor1 });
                        printer.RemainingColors.Add(new PrinterDriverColor { Name = "Magenta", Color = Color.Magenta, Level = inkRemainColor2 });
                        printer.RemainingColors.Add(new PrinterDriverColor { Name = "Cyan", Color = Color.Cyan, Level = inkRemainColor3 });
                        printer.RemainingColors.Add(new PrinterDriverColor { Name = "Black", Color = Color.Black, Level = inkRemainColor4 });
                        printer.RemainingColors.Add(new PrinterDriverColor { Name = "Maintenance", Color = Color.Empty, Level = maintenanceTank });
                        printers.Add(printer);

                        this.logger.Info("*** Printer ***", LogParams.Add("Id", printer.Id)
                            .And("SerialNumber", printer.SerialNumber).And("SerialNumber", printer.SerialNumber)
                            .And("Status", printerStatus).And("PaperWidth", printer.InstalledMedia).And("Surface", surface)
                            .And("PaperRest", printer.PaperRemaining).And("PrintCount", printer.LifeCount)
                            .And("PaperLengthMin", txtPaperLengthMin).And("PaperLengthMax", txtPaperLengthMax));

                        // Registers orderCallback for this machine on every uncached pass, with no
                        // event callback.
                        DE100NativeMethods.PIF_DevSetCallbackAddress(machineId, null, this.orderCallback);
                    }
                    }
                    finally
                    {
                        if (pHInfo != IntPtr.Zero)
                        {
                            DE100NativeMethods.PHIF_ReleaseHandle(pHInfo);
                        }
                    }
                }

                // The cache keeps its own list, separate from the one returned to the caller.
                this.cachedPrinters = printers.ToList();
                this.cachedPrintersOn = DateTime.Now;
                return printers;
            }
        }

        /// <summary>
        /// A fixed size is available when either side equals the paper width exactly. The first
        /// size becomes HeightInMm and the second becomes both width bounds. For example, 13x18 on
        /// 127 mm paper gives HeightInMm 127 and a width range of 180 to 180.
        /// </summary>
        private PrinterDriverFormat GetFixedFormat(string id, string name, int w, int h, int paperWidth)
        {
            var format = new PrinterDriverFormat
                             {
                                 IsAvailable = (Math.Abs(paperWidth - w) <= 0) || Math.Abs(paperWidth - h) <= 0,
                                 HeightInMm = w, MinWidthInMm = h, MaxWidthInMm = h, Id = id, Name = name,
                                 PrintsPerSheet = 1, RemainingQuantity = int.MaxValue,
                                 DpiX = Dpi, DpiY = Dpi
                             };
            return format;
        }

        private FormatDetails GetFormatDetailFromMm(char printerId, int widthInMm, int heightInMm)
        {
            // Describes a borderless print of the given millimetre size at 300 dpi. The SDK fills
            // in its pixel count, and the result is wrapped with an id such as "152x102".
            var format = new ST_PRINT_SIZE
            {
                mmPaperWidth = widthInMm,
                mmPaperHeight = heightInMm,
                resolution = (uint)300,

                mmBorderLeft = 0,
                mmBorderRight = 0,
                mmBorderTop = 0,
                mmBorderBottom = 0,
                booklet = 0,
                openSide = 0,
                border = 0,

                buffer2 = 0,
                buffer3 = 0,
                buffer4 = 0
            };

            uint width = 0;
            uint height = 0;

            DE100NativeMethods.PIF_DevGetPixelCount(printerId, ref format, ref width, ref height);
            // The pixel and millimetre values are cast to ushort, so anything above 65535 wraps.
            return new FormatDetails(string.Format("{0}x{1}", widthInMm, heightInMm), (ushort)width, (ushort)height, (ushort)widthInMm, (ushort)heightInMm);
        }

        /// <summary>
        /// Builds the same list of sizes on every call and marks which ones fit paperWidth. Each
        /// format then gets five paper types, and at most the one matching surface is available.
        /// </summary>
        private ICollection<PrinterDriverFormat> GetFormatsInternal(int paperWidth, Surface surface)
        {
            var formats = new List<PrinterDriverFormat>();

            // Millimetre roll widths that the formats are grouped by. Each one is compared with
            // the loaded paper width.
            int heighSize9X = 89;
            int heighSize10x = 102;
            int heighSize13x = 127;
            int heighSize15x = 152;
            int heighSize20x = 203;
            int heighSize21x = 210;
            formats.Add(GetVariableFormat("9xS", "9xS", heighSize9X, true, paperWidth));
            formats.Add(GetVariableFormat("9xL", "9xL", heighSize9X, false, paperWidth));
            formats.Add(GetVariableFormat("10xS", "10xS", heighSize10x, true, paperWidth));
            formats.Add(GetVariableFormat("10xL", "10xL", heighSize10x, false, paperWidth));
            // Several fixed formats reuse the id of another format. The id lookups in
            // GetNextPrintJobs take the first available match.
            formats.Add(GetFixedFormat("10xL", "10x10", heighSize10x, heighSize10x, paperWidth));
            formats.Add(GetFixedFormat("10x13", "10x13", heighSize10x, heighSize13x, paperWidth));
            formats.Add(GetFixedFormat("10x15", "10x15", heighSize10x, heighSize15x, paperWidth));
            formats.Add(GetFixedFormat("10x20", "10x20", heighSize10x, heighSize20x, paperWidth));
            formats.Add(GetVariableFormat("13xS", "13xS", heighSize13x, true, paperWidth));
            formats.Add(GetVariableFormat("13xL", "13xL", heighSize13x, false, paperWidth));
            formats.Add(GetFixedFormat("13xS", "13x9", heighSize13x, heighSize9X, paperWidth));
            formats.Add(GetFixedFormat("13xL", "13x13", heighSize13x, heighSize13x, paperWidth));
            formats.Add(GetFixedFormat("13x15", "13x15", heighSize13x, heighSize15x, paperWidth));
            formats.Add(GetFixedFormat("13xL", "13x17", heighSize13x, 170, paperWidth));
            formats.Add(GetFixedFormat("13xL", "13x18", heighSize13x, 180, paperWidth));
            formats.Add(GetFixedFormat("13xL", "13x19", heighSize13x, 190, paperWidth));
            formats.Add(GetFixedFormat("13x20", "13x20", heighSize13x, heighSize20x, paperWidth));
            formats.Add(GetFixedFormat("13xL", "13x26", heighSize13x, 254, paperWidth));
            formats.Add(GetVariableFormat("15xS", "15xS", heighSize15x, true, paperWidth));
            formats.Add(GetVariableFormat("15xL", "15xL", heighSize15x, false, paperWidth));
            formats.Add(GetFixedFormat("15xL", "15x15", heighSize15x, heighSize15x, paperWidth));
            formats.Add(GetFixedFormat("15x20", "15x20", heighSize15x, heighSize20x, paperWidth));
            formats.Add(GetFixedFormat("15xL", "15x23", heighSize15x, 228, paperWidth));
            formats.Add(GetFixedFormat("15xL", "15x30", heighSize15x, 304, paperWidth));
            formats.Add(GetFixedFormat("15xL", "15x40", heighSize15x, 400, paperWidth));
            formats.Add(GetVariableFormat("20xS", "20xS", heighSize20x, true, paperWidth));
            formats.Add(GetVariableFormat("20xL", "20xL", heighSize20x, false, paperWidth));
            formats.Add(GetFixedFormat("20xL", "20x20", heighSize20x, heighSize20x, paperWidth));
            formats.Add(GetFixedFormat("20xL", "20x25", heighSize20x, 256, paperWidth));
            formats.Add(GetFixedFormat("20xL", "20x27", heighSize20x, 273, paperWidth));
            formats.Add(GetFixedFormat("20xL", "20x30", heighSize20x, 307, paperWidth));
            formats.Add(GetFixedFormat("20xL", "20x40", heighSize20x, 400, paperWidth));
            formats.Add(GetVariableFormat("21xS", "21xS", heighSize21x, true, paperWidth));
            formats.Add(GetVariableFormat("21xL", "21xL", heighSize21x, false, paperWidth));
            formats.Add(GetFixedFormat("21xL", "A4", heighSize21x, 297, paperWidth));
            formats.Add(GetFixedFormat("21xS", "A5", 148, heighSize21x, paperWidth));

            // Paper types are attached only after all sizes exist. A surface with no entry here,
            // such as FineArtMatte, leaves every paper type unavailable.
            foreach (var f in formats)
            {
                f.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Glossy)
                                     { IsAvailable = surface == Surface.Glossy });
                
                f.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Matte)
                { IsAvailable = surface == Surface.PhotoMatte });

                f.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Luster)
                { IsAvailable = surface == Surface.Lustre });

                f.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Silk)
                { IsAvailable = surface == Surface.Silk });

                f.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Pearl)
                { IsAvailable = surface == Surface.Pearl });
            }

            return formats;
        }

        /// <summary>
        /// Draws the image at its own pixel size onto a black 24-bit canvas of width by height, so
        /// larger images are cropped and smaller ones are padded with black. The pixels come back
        /// as a pinned byte array, and the caller must Free the handle to unpin it.
        /// </summary>
        private GCHandle GetGCHandleOfPreparedImage(string path, int width, int height)
        {
            const PixelFormat pixelFormat = PixelFormat.Format24bppRgb;

            using (var resized = new Bitmap(width, height, pixelFormat))
            {
                using (var graphics = Graphics.FromImage(resized))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;

                    graphics.Clear(Color.Black);
                    using (var image = new Bitmap(path))
                    {
                        graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                    }
                }

                var oldBmpData = resized.LockBits(new Rectangle(0, 0, resized.Width, resized.Height),
                    ImageLockMode.ReadOnly,
                    resized.PixelFormat);
                {
                    // Bytes per pixel is derived from the row stride. For example, width 5 has a
                    // padded stride of 16, and the integer division 16 / 5 gives 3.
                    var bytesPerPixel = oldBmpData.Stride / oldBmpData.Width;
                    var size = oldBmpData.Stride * oldBmpData.Height;
                    var buf = new byte[size];
                    // Rows are copied with their padding so pixelIndex can use the stride
                    // directly. The bits are unlocked at once because only the copy is changed.
                    System.Runtime.InteropServices.Marshal.Copy(oldBmpData.Scan0, buf, 0, size);
                    resized.UnlockBits(oldBmpData);

                    // BGR to RGB
                    for (int i = 0; i < resized.Width; i++)
                    {
                        for (int j = 0; j < resized.Height; j++)
                        {
                            // GDI+ keeps 24-bit pixels as blue, green, red, so exchanging bytes 0
                            // and 2 of each pixel puts red first.
                            var pixelIndex = j * oldBmpData.Stride + i * bytesPerPixel;
                            var pixelR = buf[pixelIndex];

                            buf[pixelIndex] = buf[pixelIndex + 2];
                            buf[pixelIndex + 2] = pixelR;
                        }
                    }

                    return GCHandle.Alloc(buf, GCHandleType.Pinned);
                }
            }
        }

        /// <summary>
        /// Picks the first received job whose printer offers its format as available, then gathers
        /// every received job with the same order, format, paper type and printer. Each gathered
        /// job is rendered to the SDK pixel size and set to Printing. Jobs in other groups wait for
        /// a later call.
        /// </summary>
        private List<PrintJob> GetNextPrintJobs(IList<PrinterDriverJob> jobs)
        {
            var printJobs = new List<PrintJob>();
            var receivedJobs = jobs.Where(x => x.Status == PrinterDriverJobStatus.Received).ToList();

            if (receivedJobs.Count() == 0)
            {
                return printJobs;
            }

            var printers = this.GetPrinters();
            var firstJob = receivedJobs.FirstOrDefault(
                x => printers.Any(p => p.Id == x.PrinterId && p.Formats.Any(f => f.Id == x.FormatId && f.IsAvailable)));
            if (firstJob == null)
            {
                return printJobs;
            }

            // The whole group prints on the first job's surface.
            var surface = GetSurfaceFromPrinterDriverPaperType(firstJob.PaperType);

            var orderedJobs = receivedJobs.Where(
                x => x.OrderId == firstJob.OrderId && x.FormatId == firstJob.FormatId && x.PaperType == firstJob.PaperType && x.PrinterId == firstJob.PrinterId).ToList();
            
            var printer = printers.Where(x => x.Id == firstJob.PrinterId).FirstOrDefault();
            if (printer == null)
            {
                return printJobs;
            }

            foreach (var job in orderedJobs.ToList())
            {
                var p = printers.Where(x => x.Id == job.PrinterId).FirstOrDefault();
                if (p != null)
                {
                    var format = p.Formats.Where(x => x.Id == job.FormatId && x.IsAvailable).FirstOrDefault();
                    if (format != null)
                    {
                        // The composed image is opened only to read its size and is disposed
                        // before the resize opens it again.
                        var imageFilePath = job.ComposeImage();
                        var image = Image.FromFile(imageFilePath);
                        var width = image.Width;
                        var height = image.Height;
                        // Pixel sizes become millimetres at 300 dpi. For example, 1200 by 1800
                        // pixels gives 101.6 and 152.4, which round to 102 and 152.
                        var widthInMm = Convert.ToInt32((image.Width / 300.0) * 25.4);
                        var heightInMm = Convert.ToInt32((image.Height / 300.0) * 25.4);
                        image.Dispose();

                        // The paper width is the text before the '-' in InstalledMedia, so "152 -
                        // Glossy" gives 152.
                        var paperWidthString = p.InstalledMedia.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault().Trim();
                        var paperWidth = double.Parse(paperWidthString, System.Globalization.NumberStyles.Float);
                        // The image side closer to the paper width runs across the roll, and the
                        // other side becomes the print length. For example, 152 mm paper and a 102
                        // by 152 mm image give 50 against 0, so the length is 102.
                        int paperHeight = Math.Abs(widthInMm - paperWidth) < Math.Abs(heightInMm - paperWidth) ? heightInMm : widthInMm;
                        // printer and p are the same machine here, because every gathered job
                        // shares firstJob's PrinterId.
                        var detail = this.GetFormatDetailFromMm(char.Parse(printer.Id), (int)paperWidth, paperHeight);

                        this.logger.Info("Params", LogParams.Add("paperWidth", paperWidth)
                            .And("paperHeight", paperHeight).And("width", width).And("height", height).And("widthInMm", widthInMm).And("heightInMm", heightInMm).And("printer.InstalledMedia", p.InstalledMedia));

                        this.logger.Info("formatDetail", LogParams.Add("WidhtImMm", detail.WidhtImMm)
                           .And("Width", detail.Width).And("HeightInMm", detail.HeightInMm).And("Height", detail.Height));

                        // The rendered file sits next to the composed one with only the extension
                        // changed, so a.jpg becomes a.rendered.
                        var outputFileName = Path.ChangeExtension(imageFilePath, ".rendered");

                        this.ResizeImage(imageFilePath, outputFileName, detail.Width, detail.Height);

                        // One PrintJob per PrinterDriverJob, so JobIds gets a single entry.
                        var printJob = new PrintJob
                        {
                            Detail = detail,
                            Path = outputFileName,
                            PrinterId = firstJob.PrinterId,
                            Surface = surface,
                            OrderId = job.OrderId,
                            UseHighQuality = job.UseHighQuality
                        };
                        // Once set, the job is no longer Received, so later calls do not gather it
                        // again.
                        job.Status = PrinterDriverJobStatus.Printing;
                        printJob.JobIds.Add(job.JobId);
                        printJobs.Add(printJob);
                    }
                }
            }

            return printJobs;
        }

        private PrinterDriverPaperType GetPrinterDriverPaperTypeFromSurface(Surface surface)
        {
            // Unknown surfaces map to the enum default.
            switch (surface)
            {
                case Surface.Lustre: return PrinterDriverPaperType.Luster;
                case Surface.PhotoMatte: return PrinterDriverPaperType.Matte;
                case Surface.Silk: return PrinterDriverPaperType.Silk;
                case Surface.FineArtMatte: return PrinterDriverPaperType.FineArtMatte;
                case Surface.Pearl: return PrinterDriverPaperType.Pearl;
                case Surface.Glossy: return PrinterDriverPaperType.Glossy;
                default: return default(PrinterDriverPaperType);
            }
        }

        private Surface GetSurfaceFromPrinterDriverPaperType(PrinterDriverPaperType paperType)
        {
            // Any paper type not listed, Glossy included, maps to Glossy.
            switch (paperType)
            {
                case PrinterDriverPaperType.Luster: return Surface.Lustre;
                case PrinterDriverPaperType.Matte: return Surface.PhotoMatte;
                case PrinterDriverPaperType.Silk: return Surface.Silk;
                case PrinterDriverPaperType.FineArtMatte: return Surface.FineArtMatte;
                case PrinterDriverPaperType.Pearl: return Surface.Pearl;
                default: return Surface.Glossy;
            }
        }

        /// <summary>
        /// A variable format has a fixed height w and a width range. Small spans 50 to w and large
        /// spans w to 1000, so 15xS is 50 to 152 and 15xL is 152 to 1000. The format is available
        /// only when paperWidth equals w.
        /// </summary>
        private PrinterDriverFormat GetVariableFormat(string id, string name, int w, bool small, int paperWidth)
        {
            var format = new PrinterDriverFormat
                             {
                                 IsAvailable = Math.Abs(paperWidth - w) <= 0, 
                                 HeightInMm = w,
                                 MinWidthInMm = small ? 50 : w,
                                 MaxWidthInMm = small ? w : 1000, 
                                 Id = id, Name = name, 
                                 PrintsPerSheet = 1, 
                                 RemainingQuantity = int.MaxValue, 
                                 DpiX = Dpi, DpiY = Dpi
                             };            
            return format;
        }

        private void RemovePrintedJobs(IList<PrinterDriverJob> jobs)
        {
            // Entries are never removed from printedJobs, so each call marks the same jobs as
            // Printed again.
            foreach (PrinterDriverJob job in jobs)
            {
                if (this.printedJobs.Contains(job.JobId))
                {
                    job.Status = PrinterDriverJobStatus.Printed;
                }
            }
        }

        /// <summary>
        /// Turns the image a quarter turn when its orientation differs from the target. It then
        /// scales the image to exactly width by height, stretching it if the aspect ratios differ,
        /// and saves it to outputFileName.
        /// </summary>
        private void ResizeImage(string filePath, string outputFileName, int width, int height)
        {
            using (Image image = Image.FromFile(filePath))
            {
                if (!SizeUtils.HaveSameOrientations(new System.Windows.Size(width, height), new System.Windows.Size(image.Width, image.Height)))
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                var resized = new Bitmap(image, width, height);
                resized.Save(outputFileName);
            }
        }

        /// <summary>
        /// Sends one job as its own SDK order: start an order to get a handle, submit the image
        /// with its parameters, then end the order. Returns the OrderID used, or 0 if any of the
        /// three calls failed. Print treats 0 as not sent and keeps the job at the head of its
        /// queue.
        /// </summary>
        private int SendToPrinter(PrintJob printJob, char machineId)
        {
            var path = printJob.Path;
            var detail = printJob.Detail;
            var surface = printJob.Surface;

            var orderHandle = new StringBuilder(256);
            var startOrderResult = (E_PIF_RESULT)DE100NativeMethods.PIF_StartOrder(orderHandle);
            // The id is taken before the outcome is known, so a failed order still consumes one.
            // When nJid is 65535, the counter becomes 65536 and is reset to 1.
            int nJid = this.nJidCounter++;
            if (this.nJidCounter > MaxJobIdNumber)
            {
                this.nJidCounter = MinJobIdNumber;
            }

            // Width is the paper width and Height the print length, both in millimetres from
            // GetFormatDetailFromMm. PrintSizeName is the id built there, such as "152x102".
            var pParams = new[]
                              {
                                  new ST_PARAM { name = "OrderID", value = nJid.ToString() }, 
                                  new ST_PARAM { name = "Width", value = detail.WidhtImMm.ToString() },
                                  new ST_PARAM { name = "Height", value = detail.HeightInMm.ToString() },
                                  new ST_PARAM { name = "ColorSpace", value = "1" },
                                  new ST_PARAM { name = "Rotation", value = "0" },
                                  new ST_PARAM { name = "Surface", value = ((int)surface).ToString() },
                                  new ST_PARAM { name = "PrintNum", value = "1" },
                                  new ST_PARAM { name = "OutputPrinter", value = machineId.ToString() }, 
                                  new ST_PARAM { name = "PrintSizeName", value = detail.FormatId }, 
                                  new ST_PARAM { name = "Quality", value = printJob.UseHighQuality ? "1" : "0" }
                              };

            var imageData = new ST_IMAGE_DATA { imagePath = path };
            
            var printResult = (E_PIF_RESULT)DE100NativeMethods.PIF_Print(orderHandle, ref imageData, pParams, (uint)pParams.Length);
            // EndOrder is called even when StartOrder or Print failed.
            var endOrderResult = (E_PIF_RESULT)DE100NativeMethods.PIF_EndOrder(orderHandle);

            if (startOrderResult == E_PIF_RESULT.ePIF_OK && printResult == E_PIF_RESULT.ePIF_OK
                && endOrderResult == E_PIF_RESULT.ePIF_OK)
            {
                // The handle is stored under the lock because the order callback looks jobs up by
                // it.
                lock (this.currentJobsSyncObject)
                {
                    printJob.OrderHandle = orderHandle.ToString();
                    this.currentJobs.Add(printJob);
                }

                this.logger.Info("Job sent to printer", LogParams.Add("nJid", nJid));                

                return nJid;
            }

            this.logger.Info("Job not sent to printer", LogParams.Add("nJid", nJid).And("startOrderResult", startOrderResult.ToString()).And("printResult", printResult.ToString()).And("endOrderResult", endOrderResult.ToString()));

            return 0;
        }

        public void SetPaperInfo(string printerId, Surface surface, int paperRemaining)
        {
            // Builds one command parameter whose value is a SetPaperInfo text holding the printer
            // id, the surface as a number and the paper count.
            var pstExecParameters = new[]
            {
                new ST_PARAM
                {
                    name = "15",
                    value = string.Format("SetPaperInfo:{0}, {1}, {2}", printerId, (int)surface, paperRemaining)
                }
            };

            DE100NativeMethods.PIF_SendCommand(pstExecParameters, (uint)pstExecParameters.Length);
        }

        public override void Print(IList<PrinterDriverJob> jobs)
        {
            // Called repeatedly, and each call sends at most one job. A job whose printer is no
            // longer listed, or whose send fails, stays at the head of the queue and is retried on
            // the next call.
            this.RemovePrintedJobs(jobs);

            if (this.nextJobsToPrint.Count == 0)
            {
                // New received jobs are only picked up after the queue has been fully sent.
                this.nextJobsToPrint.AddRange(this.GetNextPrintJobs(jobs));
            }

            var job = this.nextJobsToPrint.FirstOrDefault();
            if (job == null)
            {
                return;
            }

            IEnumerable<PrinterDriverPrinter> printers = null;
            lock (this.SyncObject)
            {
                printers = this.GetPrinters();
            }

            var sendTo = printers.Where(x => x.Id == job.PrinterId).ToList();
            if (sendTo.Count == 0)
            {
                return;
            }

            var printer = sendTo.FirstOrDefault();
            var orderId = SendToPrinter(job, char.Parse(printer.Id));
            if (orderId > 0)
            {
                this.nextJobsToPrint.Remove(job);
                lock (this.sentJobsSyncObject)
                {
                    // Each job id of the sent job maps to the returned OrderID, which the order
                    // callback matches to mark the job printed.
                    foreach (string jobId in job.JobIds)
                    {
                        this.sentJobs[jobId] = orderId;
                    }
                }
            }
        }

        /// <summary>
        /// Size of one print: Width and Height in pixels from the SDK, plus the millimetre sides
        /// and the id built from them.
        /// </summary>
        private class FormatDetails
        {
            public FormatDetails(string formatId, ushort width, ushort height, ushort widhtInMm, ushort heightInMm)
            {
                this.FormatId = formatId;
                this.Width = width;
                this.Height = height;
                this.WidhtImMm = widhtInMm;
                this.HeightInMm = heightInMm;
            }

            public string FormatId { get; set; }

            public ushort Height { get; private set; }

            public ushort HeightInMm { get; private set; }

            public ushort WidhtImMm { get; private set; }

            public ushort Width { get; private set; }

            public override string ToString()
            {
                // Renders as the format id alone.
                return string.Join(" ", new[] { this.FormatId });
            }
        }

        /// <summary>
        /// One queued or running order: the rendered file, its sizes and surface, the target
        /// printer, the job ids it covers and, once sent, the SDK order handle.
        /// </summary>
        private class PrintJob
        {
            public FormatDetails Detail;
            public bool HasCustomColorProfile;
            public string OrderHandle;
            public string OrderId;
            public string Path;
            public string PrinterId;
            public Surface Surface;
            public bool UseHighQuality;
            public List<string> JobIds = new List<string>();
        }
    }
}
