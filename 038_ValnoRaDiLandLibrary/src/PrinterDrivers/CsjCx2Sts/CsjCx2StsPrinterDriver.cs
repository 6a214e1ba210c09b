using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using System.Text;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts
{
    /// <summary>
    /// Driver for the CITIZEN CX-02: its Windows printers, each read through CsjCx2Sts.dll on its
    /// port. Each Print call prints the next waiting photo on its Windows printer, the finish set
    /// on the port first; the photo counts as printed once the spooler has taken it.
    /// </summary>
    public class CsjCx2StsPrinterDriver : PrinterDriver
    {
        private readonly Logger logger;

        public CsjCx2StsPrinterDriver()
        {
            logger = LogManager.GetLogger(this);
        }

        public override string GetFields()
        {
            return "SupportsGlossy+SupportsMatte";
        }

        /// <summary>
        /// One format per 6-inch medium, the same sheets as the CPUSBXPM rolls.
        /// </summary>
        public override ICollection<PrinterDriverFormat> GetFormats()
        {
            return MitsubishiCPUSBXPM.MitsubishiCPUSBXPMPrinterDriver.GetSheetFormats();
        }

        /// <summary>
        /// The installed CX-02 Windows printers, by serial number, with their formats (AddFormats).
        /// The port number is kept as the printer's SDK object.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (SyncObject)
            {
                var printers = new List<PrinterDriverPrinter>();
                foreach (var windowsPrinter in GetWindowsPrinters())
                {
                    int port = CsjCx2StsNativeMethods.PortInitialize(windowsPrinter.Value);
                    var serialNo = new StringBuilder(256);
                    CsjCx2StsNativeMethods.GetSerialNo(port, serialNo);
                    string media;
                    MediaFormats.TryGetValue(CsjCx2StsNativeMethods.GetMedia(port, new StringBuilder(256)), out media);
                    uint status = (uint)CsjCx2StsNativeMethods.GetStatus(port);
                    var printer = new PrinterDriverPrinter(windowsPrinter.Key, serialNo.ToString().Trim(), serialNo.ToString().Trim())
                    {
                        InstalledMedia = media ?? "None",
                        PaperRemaining = CsjCx2StsNativeMethods.GetPQTY(port).ToString(),
                        LifeCount = CsjCx2StsNativeMethods.GetCounterL(port),
                        SdkPrinterObject = port,
                        // A usual state with its idle (1) or printing (2) bit; any other group is an
                        // error.
                        Status = (status & (uint)PrinterStatus.STATUS_ERROR) != 0 || (status & (uint)PrinterStatus.GROUP_USUALLY) == 0 ? PrinterDriverPrinterStatus.Error
                            : (status & 0x1) != 0 ? PrinterDriverPrinterStatus.Ready : (status & 0x2) != 0 ? PrinterDriverPrinterStatus.Printing : PrinterDriverPrinterStatus.Busy
                    };
                    AddFormats(printer);
                    printers.Add(printer);
                }
                return printers;
            }
        }

        /// <summary>
        /// Gives the printer the sheet formats, available those the loaded roll serves: each with a
        /// side of the roll's width and no longer than the roll (the 15x20 roll gives 10x15 and
        /// 15x20), as the ASK400's rolls do.
        /// </summary>
        private static void AddFormats(PrinterDriverPrinter printer)
        {
            MitsubishiCPUSBXPM.MitsubishiCPUSBXPMPrinterDriver.AddSheetFormats(printer);
            PrinterDriverFormat roll = printer.Formats.FirstOrDefault(x => x.IsAvailable);
            foreach (var format in printer.Formats.Where(x => roll != null && (x.MinWidthInMm == roll.HeightInMm || x.HeightInMm == roll.HeightInMm && x.MinWidthInMm <= roll.MinWidthInMm)))
                format.IsAvailable = true;
        }

        /// <summary>
        /// Prints the first new job on its printer once that printer is ready with a roll loaded that
        /// serves the job's format; otherwise it waits.
        /// </summary>
        public override void Print(IList<PrinterDriverJob> jobs)
        {
            PrinterDriverJob next = jobs.FirstOrDefault(x => x.Status == PrinterDriverJobStatus.Waiting);
            if (next == null)
                return;
            PrinterDriverPrinter printer = GetPrinterById(next.PrinterId);
            PrinterDriverFormat format = printer?.Formats.FirstOrDefault(x => x.Id == next.FormatId && x.IsAvailable);
            if (format == null || printer.Status != PrinterDriverPrinterStatus.Ready)
                return;
            CsjCx2StsNativeMethods.SetOvercoatFinish((int)printer.SdkPrinterObject, next.PaperType == PrinterDriverPaperType.Matte ? OvercoatFinish.OVERCOAT_FINISH_MATTE1 : OvercoatFinish.OVERCOAT_FINISH_GLOSSY);
            using (var document = new PrintDocument())
            using (Image photo = Image.FromFile(next.ComposeImage()))
            {
                document.PrinterSettings.PrinterName = printer.Model;
                // The Windows paper nearest the sheet (its sizes are in hundredths of an inch).
                document.DefaultPageSettings.PaperSize = document.PrinterSettings.PaperSizes.Cast<PaperSize>()
                    .OrderBy(x => Math.Abs(Math.Min(x.Width, x.Height) * 0.254 - format.HeightInMm) + Math.Abs(Math.Max(x.Width, x.Height) * 0.254 - format.MinWidthInMm))
                    .FirstOrDefault() ?? document.DefaultPageSettings.PaperSize;
                document.PrintPage += (sender, e) =>
                {
                    if ((photo.Width > photo.Height) != (e.PageBounds.Width > e.PageBounds.Height))
                        photo.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    e.Graphics.DrawImage(photo, e.PageBounds);
                };
                document.Print();
            }
            logger.Info("Print", LogParams.Add("JobId", next.JobId).And("PrinterId", printer.Id));
            next.Status = PrinterDriverJobStatus.Printed;
        }

        /// <summary>
        /// The installed Windows printers whose driver is a CX-02, by name with their port; none
        /// where there is no Windows spooler to ask.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetWindowsPrinters()
        {
            var printers = new List<KeyValuePair<string, string>>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return printers;
            using (var searcher = new ManagementObjectSearcher("SELECT Name, PortName, DriverName FROM Win32_Printer"))
            {
                foreach (ManagementBaseObject printer in searcher.Get())
                {
                    if (((string)printer["DriverName"] ?? "").IndexOf("CX-02", StringComparison.OrdinalIgnoreCase) >= 0)
                        printers.Add(new KeyValuePair<string, string>((string)printer["Name"], (string)printer["PortName"]));
                }
            }
            return printers;
        }

        /// <summary>
        /// The formats of the media codes GetMedia returns (5x3.5, 6x4, 5x7, 6x8 and 6x9 inches).
        /// </summary>
        private static readonly Dictionary<int, string> MediaFormats = new Dictionary<int, string>
        {
            { 1, "9x13" }, { 3, "10x15" }, { 2, "13x18" }, { 4, "15x20" }, { 5, "15x23" }
        };
    }
}
