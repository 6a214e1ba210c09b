/*
 * Mutable state kept for each physical printer: identity, the open handle, an initialisation flag,
 * the last error, the loaded paper width and its jobs. CurrentHndl starts at -1.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Interfaces;

namespace Epson_A
{
    class PrinterInfo
    {
        public PrinterInfo(string serialNumber, string printerName, string usbId)
        {
            CurrentHndl = -1;
            SerialNumber = serialNumber;
            PrinterName = printerName;
            UsbId = usbId;
            Jobs = new List<JobInfo>();
        }

        public int CurrentHndl { get; set; }

        public bool IsInitialized { get; set; }

        /// <summary>
        /// Only positive handles count as open, so both the initial -1 and 0 read as closed.
        /// </summary>
        public bool IsOpened { get { return CurrentHndl > 0; } }

        public List<JobInfo> Jobs { get; private set; }

        public int LastErrorCode { get; set; }

        public string LastErrorDescription { get; set; }

        public int PaperWidthMm { get; set; }

        public PrinterDriverPrinter PrinterDriver { get; set; }

        public string PrinterName { get; set; }

        public string SerialNumber { get; private set; }

        public string UsbId { get; private set; }
    }
}
