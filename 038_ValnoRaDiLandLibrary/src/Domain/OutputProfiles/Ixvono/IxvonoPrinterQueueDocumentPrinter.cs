using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    /// <summary>
    /// Sends the unprinted pages of a queued document to the IXVONO printer it was assigned (by
    /// serial number): the card printers through the Fargo tool, the photo printers through their
    /// Windows printer; a simulated printer takes the pages as they are. A missing or busy printer
    /// leaves the pages for a later pass.
    /// </summary>
    internal class IxvonoPrinterQueueDocumentPrinter : PrinterQueueDocumentPrinter
    {
        public override void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed)
        {
            var pages = document.Pages.Where(x => !x.IsReallyPrinted).OrderBy(x => x.Position).ToList();
            if (pages.Count == 0)
            {
                Logger.Info("Nessuna stampa da effettuare => prossima stampante");
                return;
            }

            IxvonoPrinter printer = IxvonoHelper.GetPrinterBySerialNumber(document.SerialNumber);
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
                    string file = page.Compose(false).FullName;
                    if (printer.DeviceID == IxvonoDeviceIDs.VALNORA_FARGO)
                    {
                        var parameters = new Dictionary<string, object> { { "PrinterName", printer.WindowsInstalledPrinterName }, { "FrontImagePath", file } };
                        Dictionary<string, string> reply = CommonUtils.RunFargoNetAPI("Print", parameters);
                        string exception;
                        if (reply.TryGetValue("Exception", out exception))
                        {
                            Logger.Error("Fargo => prossima stampante", LogParams.Add("Exception", exception));
                            document.LastError = exception;
                            IxvonoOutputProfile.RegisterPrinterError(printer.SerialNumber, "ERROR");
                            return;
                        }
                    }
                    else
                    {
                        using (var printDocument = new PrintDocument())
                        using (Image image = Image.FromFile(file))
                        {
                            printDocument.PrinterSettings.PrinterName = printer.ReadableDeviceName;
                            printDocument.PrintPage += (sender, e) => e.Graphics.DrawImage(image, e.PageBounds);
                            printDocument.Print();
                        }
                    }
                }
                page.Printed = true;
                printed = true;
            }
        }
    }
}
