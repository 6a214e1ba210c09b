using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Every printer the output profiles have reported, and those of the last refresh.
    /// </summary>
    public class PrinterQueuePrinterRegistry
    {
        public static readonly PrinterQueuePrinterRegistry Instance = new PrinterQueuePrinterRegistry();

        private readonly List<PrinterQueuePrinter> items = new List<PrinterQueuePrinter>();

        public PrinterQueuePrinterRegistry()
        {
            Printers = new List<PrinterQueuePrinter>();
        }

        public event EventHandler NewPrintersFound;

        /// <summary>
        /// Every printer ever reported.
        /// </summary>
        public ICollection<PrinterQueuePrinter> Items
        {
            get { return items; }
        }

        /// <summary>
        /// The printers of the last refresh.
        /// </summary>
        public ICollection<PrinterQueuePrinter> Printers { get; private set; }

        public int RemainingPrintsWarningLevel { get; set; }

        /// <summary>
        /// The printer of that name and serial number, registered when new.
        /// </summary>
        public PrinterQueuePrinter GetOrCreatePrinterQueuePrinter(string printerName, string serialNumber)
        {
            lock (this)
            {
                var result = items.FirstOrDefault(x => x.PrinterName == printerName && x.SerialNumber == serialNumber);
                if (result == null)
                {
                    result = new PrinterQueuePrinter(printerName, serialNumber);
                    items.Add(result);
                }
                return result;
            }
        }

        /// <summary>
        /// Asks each output profile for its printers; tells when some were not there before.
        /// </summary>
        public void RefreshPrinters(IEnumerable<OutputProfile> outputProfiles)
        {
            var printers = outputProfiles.SelectMany(x => x.RefreshPrinterQueuePrinterRegistry(this)).ToList();
            bool newPrinters;
            lock (this)
            {
                foreach (var printer in printers.Where(x => !items.Contains(x)))
                {
                    items.Add(printer);
                }
                newPrinters = printers.Except(Printers).Any();
                Printers = printers;
            }
            if (newPrinters && NewPrintersFound != null)
            {
                NewPrintersFound(this, EventArgs.Empty);
            }
        }
    }
}
