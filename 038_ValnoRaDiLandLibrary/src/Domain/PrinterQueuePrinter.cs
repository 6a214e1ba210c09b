using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A printer the output profiles print on, as the printer queue and the dry-lab screens see
    /// it: which profile and document printer serve it, its state and its consumables.
    /// </summary>
    public class PrinterQueuePrinter
    {
        public PrinterQueuePrinter(string printerName, string serialNumber)
        {
            PrinterName = printerName;
            SerialNumber = serialNumber;
            Name = printerName;
            RemainingColors = new List<PrinterQueuePrinterColor>();
            Sizes = new List<string>();
            RemainingPrints = -1;
        }

        public PrinterQueuePrinter(string printerName, OutputProfile outputProfile, string serialNumber, string name, string documentPrinterTypeFullName,
            int priority, string documentPrinterParameter, Lazy<byte[]> icon, bool isPaused, int dpiX, int dpiY, MitsubishiCPUSBXPMPrintFinish mitsubishiCPUSBXPMPrintFinish)
            : this(printerName, serialNumber)
        {
            OutputProfile = outputProfile;
            OutputProfileKey = outputProfile != null ? outputProfile.Oid : 0;
            Name = name;
            DocumentPrinterTypeFullName = documentPrinterTypeFullName;
            Priority = priority;
            DocumentPrinterParameter = documentPrinterParameter;
            Icon = icon;
            IsPaused = isPaused;
            DpiX = dpiX;
            DpiY = dpiY;
            MitsubishiCPUSBXPMPrintFinish = mitsubishiCPUSBXPMPrintFinish;
        }

        /// <summary>
        /// The ini file of the short names the operator gave the printers, by serial number.
        /// </summary>
        public static FileInfoEx ShortIdentifiersFile { get; set; }

        public string ColorProfileFileName { get; set; }
        public string DocumentPrinterParameter { get; set; }
        public string DocumentPrinterTypeFullName { get; set; }
        public int DpiX { get; set; }
        public int DpiY { get; set; }
        public string ErrorDescription { get; set; }
        public string FileNamePattern { get; set; }
        public string FileNamePattern_JPEG { get; set; }
        public string FileNamePattern_TIFFLZW { get; set; }
        public string FileNamePattern_TIFFUncompressed { get; set; }
        public Lazy<byte[]> Icon { get; private set; }
        public bool IgnoreQuantityUnitsSize { get; set; }
        public bool IsPaused { get; set; }
        public string Label { get; set; }
        public int LifeCount { get; set; }
        public string Manufacturer { get; set; }
        public int MatteCount { get; set; }
        public string MediaSize { get; set; }
        public MitsubishiCPUSBXPMPrintFinish MitsubishiCPUSBXPMPrintFinish { get; set; }
        public string Name { get; set; }
        public OutputProfile OutputProfile { get; private set; }
        public string OutputProfileChannelParameter { get; set; }
        public int OutputProfileKey { get; set; }
        public string PaperRemaining { get; set; }
        public bool PrinterDriverRemote { get; set; }
        public string PrinterName { get; private set; }
        public int Priority { get; set; }
        public string ReadableFirmwareVersion { get; set; }
        public List<PrinterQueuePrinterColor> RemainingColors { get; private set; }

        /// <summary>
        /// -1 when the printer does not report it.
        /// </summary>
        public int RemainingPrints { get; set; }

        public string RemainingPrintsAsString
        {
            get { return RemainingPrints < 0 ? string.Empty : RemainingPrints.ToString(); }
        }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// Stores the colour profile file the operator chose for this printer (set by its output profile).
        /// </summary>
        public Action<string> SetColorProfile { get; set; }
        public ICollection<string> Sizes { get; private set; }
        public PrinterQueuePrinterStatus Status { get; set; }

        /// <summary>
        /// Replaces the paper sizes the printer prints.
        /// </summary>
        public void ResetSizes(IEnumerable<string> sizes)
        {
            Sizes = sizes.ToList();
        }

        /// <summary>
        /// The printer as the kiosk's statistics report it.
        /// </summary>
        public System.Xml.Linq.XElement GetStatsPrinterElement()
        {
            return new System.Xml.Linq.XElement("Printer",
                new System.Xml.Linq.XAttribute("Name", Name ?? PrinterName ?? string.Empty),
                new System.Xml.Linq.XAttribute("SerialNumber", SerialNumber ?? string.Empty),
                new System.Xml.Linq.XAttribute("Manufacturer", Manufacturer ?? string.Empty),
                new System.Xml.Linq.XAttribute("Firmware", ReadableFirmwareVersion ?? string.Empty),
                new System.Xml.Linq.XAttribute("MediaSize", MediaSize ?? string.Empty),
                new System.Xml.Linq.XAttribute("RemainingPrints", RemainingPrints),
                new System.Xml.Linq.XAttribute("LifeCount", LifeCount),
                new System.Xml.Linq.XAttribute("Status", Status));
        }
    }
}
