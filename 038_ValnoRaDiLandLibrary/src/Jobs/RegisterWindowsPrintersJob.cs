/*
 * Registers the Windows printers chosen by the caller that do not yet have a
 * WindowsPrinterOutputProfile. OnInitialize compares the chosen names with the stored profiles and
 * keeps only the missing ones. OnExecute reads each missing printer's resolution and creates a
 * profile with its channels. It saves all of them in one unit of work and reports how many it
 * made. GetProgressMaximum and OnExecute both read the missing list, so OnInitialize must run
 * first.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
    using System.Collections.Generic;
    using System.Linq;
    using Base.Jobs;
    using Domain.OutputProfiles.WindowsPrinter;
    using DevExpress.Xpo;

    public class RegisterWindowsPrintersJob : Job
    {
        /// <summary>
        /// Set by OnInitialize and null until then, so reading it earlier throws.
        /// </summary>
        ICollection<string> missingPrinterNames;
        readonly ICollection<string> selectedPrinterNames;

        public RegisterWindowsPrintersJob(ICollection<string> selectedPrinterNames)
        {
            this.selectedPrinterNames = selectedPrinterNames;
        }

        protected override int GetProgressMaximum()
        {
            return missingPrinterNames.Count;
        }

        
        protected override void OnExecute()
        {
            var registeredPrinters = 0;
            using (UnitOfWork uow = new UnitOfWork())
            {
                CheckStatus(true);
                foreach (var printerName in missingPrinterNames)
                {
                    // DpiX and DpiY are floats, and the int cast drops any fraction: 600.0 becomes
                    // 600.
                    var dpiX = 0;
                    var dpiY = 0;
                    var printer = new System.Drawing.Printing.PrinterSettings { PrinterName = printerName};
                    // get it's Graphics context
                    using (var measureGraphics = printer.CreateMeasurementGraphics())
                    {
                        dpiX = (int) measureGraphics.DpiX;
                        dpiY = (int) measureGraphics.DpiY;
                    }


                    var driver = new WindowsPrinterOutputProfile(uow) {Name = printerName, PrinterName = printerName, DpiX = dpiX, DpiY = dpiY};
                    driver.GenerateChannels(null);

                    registeredPrinters++;

                    IncrementProgressValue(1);
                }
                
                // Changes are committed once after the loop, so if any printer throws midway, none
                // of the new profiles are saved.
                uow.CommitChanges();
            }

            // When the loop finishes, this count equals missingPrinterNames.Count.
            Result = new RegisterWindowsPrintersJobResult(registeredPrinters);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            using (var uow = new UnitOfWork())
            {
                var alreadyRegisteredPrintersNames = new XPCollection<WindowsPrinterOutputProfile>(uow).Select(printer => printer.PrinterName);
                // Except also drops duplicates: chosen {A, B, B} with A already stored gives [B].
                missingPrinterNames = selectedPrinterNames.Except(alreadyRegisteredPrintersNames).ToList();
            }
        }
    }

    public class RegisterWindowsPrintersJobResult : JobResult
    {
        internal RegisterWindowsPrintersJobResult(int registeredPrinters)
        {
            RegisteredPrinters = registeredPrinters;
        }

        public int RegisteredPrinters { get; private set; }
    }
}
