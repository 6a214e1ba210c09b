using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    /// <summary>
    /// Driver for the Mitsubishi CP-D70/D80/D90/K60 family over the CPUSBXPM SDK. Each Print call
    /// sends one photo as one sheet of the installed roll; the SDK callback marks it printed.
    /// The variants only bind other native methods (GetNativeMethods).
    /// </summary>
    public class MitsubishiCPUSBXPMPrinterDriver : PrinterDriver
    {
        private const int Dpi = 300;
        private readonly MitsubishiCPUSBXPMApi api;
        private readonly Logger logger;
        private readonly MitsubishiCPUSBXPMNativeMethodsBase nativeMethods;
        private readonly MitsubishiCPUSBXPMNativeMethodsBase.FNACBfunc printCallback;
        private readonly SentJobs sentJobs = new SentJobs();

        /// <summary>
        /// The SDK is initialised here, so without its DLL the driver cannot be made.
        /// </summary>
        public MitsubishiCPUSBXPMPrinterDriver()
        {
            logger = LogManager.GetLogger(this);
            nativeMethods = GetNativeMethods();
            api = new MitsubishiCPUSBXPMApi(nativeMethods);
            // Held in a field: the SDK calls it back after CPUASendImagePrint returns.
            printCallback = (dwErr, printFlag, printUsbNo, nJid, copyNumber) =>
            {
                logger.Info("printCallback", LogParams.Add("dwErr", dwErr).And("nJid", nJid).And("CopyNumber", copyNumber));
                sentJobs.Printed(dwErr, nJid);
            };
        }

        public override string GetFields()
        {
            return "SupportsGlossy+SupportsMatte";
        }

        public override ICollection<PrinterDriverFormat> GetFormats()
        {
            return GetSheetFormats();
        }

        /// <summary>
        /// One format per roll, named as the SDK names the media (GetMediaTypeStringFromHex); the
        /// CP-M1's SDK names the same rolls.
        /// </summary>
        internal static ICollection<PrinterDriverFormat> GetSheetFormats()
        {
            var formats = new List<PrinterDriverFormat>();
            foreach (var size in FormatSizesInMm)
            {
                var format = new PrinterDriverFormat(size.Key) { HeightInMm = size.Value.Width, MinWidthInMm = size.Value.Height, MaxWidthInMm = size.Value.Height, DpiX = Dpi, DpiY = Dpi };
                format.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Glossy));
                format.PaperTypes.Add(new PrinterDriverSupportedPaperType(PrinterDriverPaperType.Matte));
                formats.Add(format);
            }
            return formats;
        }

        /// <summary>
        /// Gives the printer the sheet formats, the one of its installed medium available.
        /// </summary>
        internal static void AddSheetFormats(PrinterDriverPrinter printer)
        {
            foreach (var format in GetSheetFormats())
            {
                format.IsAvailable = format.Id == printer.InstalledMedia;
                printer.Formats.Add(format);
            }
        }

        /// <summary>
        /// The connected printers of the models this variant supports; a format is available when
        /// its roll is installed.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (SyncObject)
            {
                var printers = new List<PrinterDriverPrinter>();
                foreach (CPDIDinfo info in api.GetPrinters())
                {
                    var idInfo = info;
                    if (!nativeMethods.IsSdkModelSupported((SdkModels)idInfo.printerID))
                        continue;
                    var status = new CP9StatusInfo();
                    var remain = new CPDPaperRemainParams();
                    int count = 0;
                    nativeMethods.CPU9CheckPrinter(ref status, ref idInfo);
                    nativeMethods.CPU9CheckPaperRemain(ref remain, ref idInfo);
                    nativeMethods.CPU9GetTotalPrintCount2(ref count, ref idInfo);
                    string serialNo = GetSerialNo(idInfo);
                    var printer = new PrinterDriverPrinter(((SdkModels)idInfo.printerID).ToString(), serialNo, serialNo)
                    {
                        InstalledMedia = MitsubishiCPUSBXPMApi.GetMediaTypeStringFromHex(idInfo.mediaType),
                        PaperRemaining = remain.restNum.ToString(),
                        LifeCount = count,
                        Status = status.printerStatus == (int)PrinterStatus.PStatus_Ready ? PrinterDriverPrinterStatus.Ready
                            : status.printerStatus == (int)PrinterStatus.PStatus_Printing ? PrinterDriverPrinterStatus.Printing : PrinterDriverPrinterStatus.Busy
                    };
                    AddSheetFormats(printer);
                    printers.Add(printer);
                }
                return printers;
            }
        }

        /// <summary>
        /// Sends the first new job to its printer; a job whose printer is not connected waits.
        /// </summary>
        public override void Print(IList<PrinterDriverJob> jobs)
        {
            PrinterDriverJob next = sentJobs.Next(jobs);
            if (next == null)
                return;
            CPDIDinfo printer;
            lock (SyncObject)
            {
                printer = api.GetPrinters().FirstOrDefault(x => GetSerialNo(x) == next.PrinterId);
            }
            if (printer.serialNo == null)
                return;
            sentJobs.Send(next, nJid => SendToPrinter(next, printer, nJid));
        }

        protected virtual MitsubishiCPUSBXPMNativeMethodsBase GetNativeMethods()
        {
            return new MitsubishiCPUSBXPMNativeMethods();
        }

        /// <summary>
        /// The serial number the SDK reports, which is also the printer's id.
        /// </summary>
        private static string GetSerialNo(CPDIDinfo info)
        {
            return new string(info.serialNo ?? new char[0]).Trim('\0', ' ');
        }

        /// <summary>
        /// The sheet sizes of the rolls (short side x long side).
        /// </summary>
        private static readonly Dictionary<string, Size> FormatSizesInMm = new Dictionary<string, Size>
        {
            { "9x13", new Size(89, 127) },
            { "10x15", new Size(102, 152) },
            { "13x18", new Size(127, 178) },
            { "15x20", new Size(152, 203) },
            { "15x23", new Size(152, 229) }
        };

        /// <summary>
        /// The composed photo, drawn over the whole sheet (DrawSheet), is handed to the SDK as one
        /// RGB band.
        /// </summary>
        private bool SendToPrinter(PrinterDriverJob job, CPDIDinfo printer, int nJid)
        {
            int width, height, stride;
            byte[] buffer = DrawSheet(job, out width, out height, out stride);
            if (buffer == null)
                return false;
            MitsubishiCPUSBXPMPrintFinish finish;
            Enum.TryParse(job.MitsubishiCPUSBXPMPrintFinish, out finish);
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                var printerParams = new CPAPrinterParams { printPixel = new POINTS { x = (short)width, y = (short)height }, printCount = 1, overCoat = (short)(job.PaperType == PrinterDriverPaperType.Matte ? 2 : 0) };
                var band = new CPDBandImageParams { baseAddr = handle.AddrOfPinnedObject(), rowBytes = stride, bounds = new RECT { right = width, bottom = height } };
                var effect = new CPAImageEffectParams { printMode = (short)finish };
                int ret = nativeMethods.CPUASendImagePrint(ref printerParams, ref band, ref effect, true, printCallback, nJid, ref printer);
                logger.Info("CPUASendImagePrint", LogParams.Add("ret", ret).And("nJid", nJid));
                return ret == (int)Result.Error_NoError;
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// The job's photo over the whole sheet of its format (portrait, 300 dpi) as the SDKs take
        /// it, one band of red, green, blue rows; null for a format of no roll.
        /// </summary>
        internal static byte[] DrawSheet(PrinterDriverJob job, out int width, out int height, out int stride)
        {
            Size mm;
            width = height = stride = 0;
            if (!FormatSizesInMm.TryGetValue(job.FormatId, out mm))
                return null;
            width = (int)Math.Round(mm.Width / 25.4 * Dpi);
            height = (int)Math.Round(mm.Height / 25.4 * Dpi);
            using (var sheet = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(sheet))
                using (Image photo = Image.FromFile(job.ComposeImage()))
                {
                    if ((photo.Width > photo.Height) != (width > height))
                        photo.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    graphics.DrawImage(photo, 0, 0, width, height);
                }
                BitmapData data = sheet.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, sheet.PixelFormat);
                var buffer = new byte[data.Stride * height];
                Marshal.Copy(data.Scan0, buffer, 0, buffer.Length);
                sheet.UnlockBits(data);
                stride = data.Stride;
                // GDI+ keeps the pixels as blue, green, red: the SDK takes red, green, blue.
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int i = y * stride + x * 3;
                        byte b = buffer[i];
                        buffer[i] = buffer[i + 2];
                        buffer[i + 2] = b;
                    }
                return buffer;
            }
        }
    }
}
