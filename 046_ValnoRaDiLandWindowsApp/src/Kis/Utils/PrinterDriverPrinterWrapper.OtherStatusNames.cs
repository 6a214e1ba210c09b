/*
 * Converts a LanleDor printer into a PrinterDriverPrinter, held by this wrapper, through an
 * explicit cast. Identity fields are copied, and the status text is parsed into a CommonPrinter
 * status, then mapped to the driver status. Print settings come from the format list: DPI from the
 * first format, and media and paper count from the format with the least paper left. Each format
 * is converted through its own wrapper cast and added to the driver printer.
 */
namespace ValnoRa.DiLand.WindowsApp.Kis.Utils
{
    using System;
    using System.Linq;

    using ValnoRa.DiLand.Interfaces;

    using LanleDor;

    using Printer = ValnoRa.DiLand.Interfaces.PrinterDriverPrinter;

    /// <summary>
    ///     The printer driver wrapper.
    /// </summary>
    public class PrinterDriverPrinterWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterDriverPrinterWrapper"/> class.
        /// </summary>
        /// <param name="printer">
        /// The printer.
        /// </param>
        public PrinterDriverPrinterWrapper(Printer printer)
        {
            PrinterDriverPrinter = printer;
        }

        /// <summary>
        ///     Gets the printer.
        /// </summary>
        public Printer PrinterDriverPrinter { get; private set; }

        /// <summary>
        /// The kis printer wrapper.
        /// </summary>
        /// <param name="kisPrinter">
        /// The kis printer.
        /// </param>
        /// <returns>
        /// The <see cref="PrinterDriverPrinterWrapper"/>.
        /// </returns>
        public static explicit operator PrinterDriverPrinterWrapper(LanleDor.Printer kisPrinter)
        {
            // Null only when the printer has no formats, which decides whether the DPI and paper
            // block below runs.
            PrintFormat firstFormat = kisPrinter.Formats.FirstOrDefault();

            var printer = new Printer { SerialNumber = kisPrinter.PrinterName, Id = kisPrinter.PrinterId, Model = kisPrinter.PrinterType, StatusDescription = kisPrinter.Status.ToString() };

            CommonPrinter.EPrinterStatus epsn;
            // The parse result is ignored, so on failure epsn keeps the enum's default value and
            // the switch maps that value like any other.
            Enum.TryParse(kisPrinter.Status, out epsn);

            switch (epsn)
            {
                case CommonPrinter.EPrinterStatus.ps_ERROR:
                    printer.Status = PrinterDriverPrinterStatus.Error;
                    break;
                case CommonPrinter.EPrinterStatus.ps_OK:
                    printer.Status = PrinterDriverPrinterStatus.Available;
                    break;
                default:
                    printer.Status = PrinterDriverPrinterStatus.Unknown;
                    break;
            }

            // Min and First throw on an empty sequence, so the paper and DPI values are only read
            // when at least one format exists.
            if (firstFormat != null)
            {
                int paperRemaining = kisPrinter.Formats.Min(x => x.RemainingPaper);
                // OrderBy is stable, so on a tie the earliest format wins. For example, formats
                // with 120 and 40 sheets left give PaperRemaining "40" and that second format's
                // media.
                var paperSize = kisPrinter.Formats.OrderBy(x => x.RemainingPaper).First().Format;

                printer.DpiX = (int)firstFormat.DpiX;
                printer.DpiY = (int)firstFormat.DpiY;
                printer.InstalledMedia = paperSize;
                printer.PaperRemaining = paperRemaining.ToString();
            }

            foreach (PrintFormat format in kisPrinter.Formats)
            {
                var formatWrapper = (PrinterDriverFormatWrapper)format;
                printer.Formats.Add(formatWrapper.PrinterDriverFormat);

                // An unavailable printer forces every converted format to unavailable; otherwise
                // each format keeps whatever its own conversion set.
                if (!kisPrinter.IsAvailable)
                {
                    formatWrapper.PrinterDriverFormat.IsAvailable = false;
                }
            }

            return new PrinterDriverPrinterWrapper(printer);
        }
    }
}
