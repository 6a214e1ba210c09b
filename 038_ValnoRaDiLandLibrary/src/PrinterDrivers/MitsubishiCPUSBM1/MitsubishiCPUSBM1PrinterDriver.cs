using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    /// <summary>
    /// Driver for the Mitsubishi CP-M1 over the CPUSBM1 SDK, as the CPUSBXPM driver is for its
    /// family: each Print call sends one photo as one sheet of the installed roll through the
    /// SDK's CP-M1 calls (CPUM...); the SDK callback marks it printed.
    /// </summary>
    public class MitsubishiCPUSBM1PrinterDriver : PrinterDriver
    {
        private readonly MitsubishiCPUSBM1Api api;
        private readonly Logger logger;
        private readonly MitsubishiCPUSBM1NativeMethodsBase nativeMethods = new MitsubishiCPUSBM1NativeMethods();
        private readonly MitsubishiCPUSBM1NativeMethodsBase.FNACBfunc printCallback;
        private readonly MitsubishiCPUSBXPM.SentJobs sentJobs = new MitsubishiCPUSBXPM.SentJobs();

        /// <summary>
        /// The SDK is initialised here, so without its DLL the driver cannot be made.
        /// </summary>
        public MitsubishiCPUSBM1PrinterDriver()
        {
            logger = LogManager.GetLogger(this);
            api = new MitsubishiCPUSBM1Api(nativeMethods);
            // Held in a field: the SDK calls it back after CPUMSendImagePrint returns.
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
            return MitsubishiCPUSBXPM.MitsubishiCPUSBXPMPrinterDriver.GetSheetFormats();
        }

        /// <summary>
        /// The connected CP-M1 printers; a format is available when its roll is installed.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (SyncObject)
            {
                var printers = new List<PrinterDriverPrinter>();
                foreach (CPDIDinfo info in api.GetPrinters())
                {
                    var idInfo = info;
                    if (nativeMethods.GetFamilyPrinterModelBySdkPrinter(idInfo) != FamilyPrinterModel.CPM1)
                        continue;
                    var status = new CP9StatusInfo();
                    var remain = new CPDPaperRemainParams();
                    var count = new CPDCountInfo();
                    nativeMethods.CPU9CheckPrinter(ref status, ref idInfo);
                    nativeMethods.CPU9CheckPaperRemain(ref remain, ref idInfo);
                    nativeMethods.CPUMGetCountInfo(ref count, ref idInfo);
                    string serialNo = GetSerialNo(idInfo);
                    var printer = new PrinterDriverPrinter(((SdkModels)idInfo.printerID).ToString(), serialNo, serialNo)
                    {
                        InstalledMedia = MitsubishiCPUSBM1Api.GetMediaTypeStringFromHex(idInfo.mediaType),
                        PaperRemaining = remain.restNum.ToString(),
                        LifeCount = count.counter_totalPrintCount,
                        Status = status.printerStatus == (int)PrinterStatus.PStatus_Ready ? PrinterDriverPrinterStatus.Ready
                            : status.printerStatus == (int)PrinterStatus.PStatus_Printing ? PrinterDriverPrinterStatus.Printing : PrinterDriverPrinterStatus.Busy
                    };
                    MitsubishiCPUSBXPM.MitsubishiCPUSBXPMPrinterDriver.AddSheetFormats(printer);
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

        /// <summary>
        /// The serial number the SDK reports, which is also the printer's id.
        /// </summary>
        private static string GetSerialNo(CPDIDinfo info)
        {
            return new string(info.serialNo ?? new char[0]).Trim('\0', ' ');
        }

        /// <summary>
        /// The composed photo, drawn over the whole sheet as the CPUSBXPM driver draws it, is handed
        /// to the SDK as one RGB band; matte takes the matte overcoat.
        /// </summary>
        private bool SendToPrinter(PrinterDriverJob job, CPDIDinfo printer, int nJid)
        {
            int width, height, stride;
            byte[] buffer = MitsubishiCPUSBXPM.MitsubishiCPUSBXPMPrinterDriver.DrawSheet(job, out width, out height, out stride);
            if (buffer == null)
                return false;
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                var printerParams = new CPMPrinterParams { printPixel = new POINTS { x = (short)width, y = (short)height }, printCount = 1 };
                var band = new CPDBandImageParams { baseAddr = handle.AddrOfPinnedObject(), rowBytes = stride, bounds = new RECT { right = width, bottom = height } };
                var effect = new CPMImageEffectParams { overcoatMode = (short)(job.PaperType == PrinterDriverPaperType.Matte ? 2 : 0), reserved1 = new char[256] };
                int ret = nativeMethods.CPUMSendImagePrint(ref printerParams, ref band, ref effect, true, printCallback, nJid, ref printer);
                logger.Info("CPUMSendImagePrint", LogParams.Add("ret", ret).And("nJid", nJid));
                return ret == (int)Result.Error_NoError;
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
