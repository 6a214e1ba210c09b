/*
 * Keeps one printer driver instance per driver type, creating and initializing drivers on first
 * request, and records printed jobs as drivers report them. Registering a driver subscribes the
 * registry to its JobPrinted event. The handler adds the job id to a shared set under a lock and
 * marks the matching queue pages as printed in the database. CancelAll tells every registered
 * driver to cancel, then polls for up to 60 seconds until no printer reports Printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;
using System.Threading;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver
{
    public static class PrinterDriverRegistry
    {
        /// <summary>
        /// Job ids reported as printed; the event handler holds a lock on this same set while
        /// adding to it.
        /// </summary>
        public static HashSet<string> PrinterDriverPrintedJobs = new HashSet<string>();

        private static Logger logger = LogManager.GetLogger("PrinterDriverRegistry");
        private static Dictionary<Type, ValnoRa.DiLand.Interfaces.PrinterDriver> registry = new Dictionary<Type, ValnoRa.DiLand.Interfaces.PrinterDriver>();

        public static void CancelAll()
        {
            // Takes a copy of the drivers so the loops below work on a fixed list.
            var printerDrivers = registry.Values.ToList();

            if (printerDrivers.Count == 0)
                return;

            foreach (var printerDriver in printerDrivers)
                printerDriver.CancelAll();

            // If the queue has nothing left to print, there is nothing to wait for.
            if (!PrinterQueueDocument.HasDocumentsToPrint())
            {
                logger.Info("CancelAll => !PrinterQueueDocument.HasDocumentsToPrint() => return");
                return;
            }

            var start = DateTime.Now;
            // Checks every 3 seconds for at most 60 seconds, so about 20 checks before logging the
            // timeout.
            while (DateTime.Now - start < TimeSpan.FromSeconds(60))
            {
                var printers = printerDrivers
                    .SelectMany(x => x.GetPrinters())
                    .ToList();

                if (printers.Count == 0)
                    return;

                // Once no printer is Printing, waits 2 more seconds before returning.
                if (printers.All(x => x.Status != PrinterDriverPrinterStatus.Printing))
                {
                    System.Threading.Thread.Sleep(2000);
                    logger.Info("CancelAll => Nessuna stampante in Printing => return");
                    return;
                }

                logger.Info("CancelAll => Stampanti in Printing => prossimo ciclo");
                System.Threading.Thread.Sleep(3000);
            }
            logger.Info("CancelAll => Timeout => return");
        }

        public static ValnoRa.DiLand.Interfaces.PrinterDriver GetPrinterDriver(Type type)
        {
            // The type needs a parameterless constructor and must derive from PrinterDriver, or
            // creation or the cast throws. Initialize runs before the driver is stored.
            if (!registry.ContainsKey(type))
            {
                var printerDriver = (ValnoRa.DiLand.Interfaces.PrinterDriver)Activator.CreateInstance(type);
                printerDriver.Initialize();
                Register(type, printerDriver);
            }
            return registry[type];
        }

        public static void Register(Type type, ValnoRa.DiLand.Interfaces.PrinterDriver printerDriver)
        {
            // A repeat call for a type replaces the stored driver. Each call adds another handler
            // to the instance passed in.
            registry[type] = printerDriver;
            printerDriver.JobPrinted += WhenPrinterDriverJobPrinted;
        }

        private static void WhenPrinterDriverJobPrinted(object sender, ValnoRa.DiLand.Interfaces.PrinterDriverJobPrintedEventArgs e)
        {
            var loggerOutputProfile = LogManager.GetLogger("PrinterDriverOutputProfile");
            try
            {
                loggerOutputProfile.Info("WhenPrinterDriverJobPrinted", LogParams.Add("JobId", e.JobId));

                var lockTaken = false;
                HashSet<string> lockobj = null;
                try
                {
                    // Passing lockTaken by ref lets the finally block release the lock only if it
                    // was acquired.
                    Monitor.Enter(lockobj = PrinterDriverPrintedJobs, ref lockTaken);
                    PrinterDriverPrintedJobs.Add(e.JobId);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(lockobj);
                }
                using (var unitOfWork = new UnitOfWork())
                {
                    // A job can span several pages, so every page with this job id is updated.
                    XPCollection<PrinterQueueDocumentPage> pages = new XPCollection<PrinterQueueDocumentPage>(unitOfWork, new BinaryOperator("PrinterDriverJobId", e.JobId));
                    foreach (var page in pages)
                    {
                        if (page != null)
                        {
                            page.PrinterDriverPrinted = true;
                            page.Printed = true;
                            loggerOutputProfile.Info("PrinterQueueDocumentPage found for this job", LogParams.Add("Oid", page.Oid));
                        }
                    }
                    // Saves all page changes together; exceptions are logged below and not
                    // rethrown to the driver.
                    unitOfWork.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                loggerOutputProfile.Error(ex);
            }
        }
    }
}
