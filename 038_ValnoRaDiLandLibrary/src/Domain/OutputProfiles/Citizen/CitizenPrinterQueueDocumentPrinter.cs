using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    /// <summary>
    /// Sends the unprinted pages of a queued document to the Citizen printer it was assigned (by
    /// serial number) through its Windows printer; a simulated printer takes the pages as they
    /// are. A missing or busy printer leaves the pages for a later pass.
    /// </summary>
    internal class CitizenPrinterQueueDocumentPrinter : PrinterQueueDocumentPrinter
    {
        public override void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed)
        {
            var pages = document.Pages.Where(x => !x.IsReallyPrinted).OrderBy(x => x.Position).ToList();
            if (pages.Count == 0)
            {
                Logger.Info("Nessuna stampa da effettuare => prossima stampante");
                return;
            }

            CitizenPrinter printer = CitizenHelper.GetPrinterBySerialNumber(document.SerialNumber);
            if (printer == null || !printer.IsAvailable())
            {
                Logger.Info("Stampante non disponibile => prossima stampante", LogParams.Add("SerialNumber", document.SerialNumber));
                return;
            }

            foreach (PrinterQueueDocumentPage page in pages)
            {
                checkStatus();
                if (!page.IsBlank && !printer.IsVirtual)
                {
                    using (var printDocument = new PrintDocument())
                    using (Image image = Image.FromFile(page.Compose(false).FullName))
                    {
                        printDocument.PrinterSettings.PrinterName = printer.ReadableDeviceName;
                        printDocument.PrintPage += (sender, e) => e.Graphics.DrawImage(image, e.PageBounds);
                        printDocument.Print();
                    }
                }
                page.Printed = true;
                printed = true;
            }
        }
    }
}
