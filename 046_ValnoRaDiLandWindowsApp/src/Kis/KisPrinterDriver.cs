/*
 * Adapts a print device reached through ILanleDor to the PrinterDriver base. It turns the device's
 * printers into PrinterDriverPrinter objects and caches them, and it answers paper-stock questions
 * by adding up remaining quantities over connected printers and available formats. It hands Sent
 * jobs to the device and marks them Printed, and it forwards the device's JobPrinted events to the
 * base class. GetPrinters, Print and RefreshPrinters lock the same SyncObject, so the cache is
 * never rebuilt in the middle of a print call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.WindowsApp.Kis.Utils;
using LanleDor;

namespace ValnoRa.DiLand.WindowsApp.Kis
{
    public class KisPrinterDriver : PrinterDriver
    {
        private readonly Logger logger;

        /// <summary>
        /// Null means the list must be built again; GetPrinters fills it and RefreshPrinters clears
        /// it, both under SyncObject.
        /// </summary>
        private ICollection<PrinterDriverPrinter> cachedPrinters;

        private ILanleDor lanleDor;

        public KisPrinterDriver(ILanleDor lanleDor)
        {
            this.lanleDor = lanleDor;
            // Subscribed once for the driver's lifetime, so device completion events reach
            // WhenJobPrinted.
            this.lanleDor.JobPrinted += WhenJobPrinted;
            this.logger = LogManager.GetLogger(this);
        }

        public override bool CanExistInTheSameOrderEnvelope
        {
            get { return true; }
        }

        public override bool CreateSinglePrinterQueueDocument
        {
            get { return true; }
        }

        public override bool? SplitBetweenPrinters
        {
            get { return false; }
        }

        /// <summary>
        /// Builds the list from the device only on the first call after a refresh, then serves the
        /// cache.
        /// </summary>
        public override ICollection<PrinterDriverPrinter> GetPrinters()
        {
            lock (SyncObject)
            {
                if (this.cachedPrinters == null)
                {
                    List<PrinterDriverPrinter> printers = new List<PrinterDriverPrinter>();
                    List<Printer> kisPrinters = this.lanleDor.GetPrinters();

                    foreach (Printer kisPrinter in kisPrinters)
                    {
                        // Each device Printer is cast to PrinterDriverPrinterWrapper to reach the
                        // PrinterDriverPrinter it carries.
                        PrinterDriverPrinter p = ((PrinterDriverPrinterWrapper)kisPrinter).PrinterDriverPrinter;
                        printers.Add(p);
                    }

                    this.cachedPrinters = printers.ToList();
                }

                // A new list is returned each time, so callers can add or remove entries without
                // changing the cache; the printer objects themselves are shared.
                return this.cachedPrinters.ToList();
            }
        }

        /// <summary>
        /// Two connected printers with 10 and 5 left of the format give 5 + 10 = 15. Disconnected
        /// printers and unavailable formats add nothing, and the result is 0, never null, when
        /// nothing matches.
        /// </summary>
        public override int? GetRemainingPrints(string formatId)
        {
            int total = 0;
            var printers = GetPrinters();
            foreach (var printer in printers)
            {
                if (printer.Status == PrinterDriverPrinterStatus.Disconnected)
                {
                    continue;
                }

                PrinterDriverFormat f = printer.FindFormatById(formatId, 0, 0);
                if (f == null || !f.IsAvailable)
                {
                    continue;
                }

                total += f.RemainingQuantity;
            }

            return total;
        }

        public override void Print(IList<PrinterDriverJob> jobs)
        {
            lock (SyncObject)
            {
                // Print only SENT jobs.
                //
                foreach (PrinterDriverJob job in jobs.ToList())
                {
                    if (job.Status != PrinterDriverJobStatus.Sent)
                    {
                        jobs.Remove(job);
                    }
                }

                // If every job was filtered out, the device is not called at all.
                if (jobs.Count == 0)
                {
                    return;
                }

                List<PrintJob> kisPrintJob = PrepareKisJobs(jobs);
                // Statuses change to Printed only after this call returns; if it throws, the jobs
                // stay Sent.
                this.lanleDor.Print(kisPrintJob);

                foreach (PrinterDriverJob job in jobs)
                {
                    logger.Info("Print", LogParams.Add("JobId", job.JobId));

                    // Update print job status.
                    //
                    job.Status = PrinterDriverJobStatus.Printed;
                }
            }
        }

        public override void RefreshPrinters()
        {
            lock (SyncObject)
            {
                // The next GetPrinters call reads the printers from the device again.
                this.cachedPrinters = null;
            }
        }

        /// <summary>
        /// Pools the remaining quantity per format name across connected printers, then hands it
        /// out to the items in their order. With a pool of 15 and two items that each need 10, the
        /// first gets 10, the second gets 5, and the pool ends at 0.
        /// </summary>
        public override void VerifyRequiredPrints(ICollection<PrinterDriverRequiredPrintsItem> items)
        {
            var printers = GetPrinters();
            Dictionary<string, int> availablePrints = new Dictionary<string, int>();
            foreach (var printer in printers)
            {
                if (printer.Status == PrinterDriverPrinterStatus.Disconnected)
                {
                    continue;
                }

                foreach (PrinterDriverFormat format in printer.Formats)
                {
                    if (!format.IsAvailable)
                    {
                        continue;
                    }

                    if (!availablePrints.ContainsKey(format.Name))
                    {
                        availablePrints.Add(format.Name, 0);
                    }
                    availablePrints[format.Name] = availablePrints[format.Name] + format.RemainingQuantity;
                }
            }
            foreach (PrinterDriverRequiredPrintsItem item in items)
            {
                // Reset first, so an item whose format is in no pool reads 0 rather than a stale
                // value.
                item.AvailablePrintsForThisLine = 0;
                if (availablePrints.ContainsKey(item.Format))
                {
                    item.AvailablePrintsForThisLine = Math.Min(item.RequiredPrints, availablePrints[item.Format]);
                    // The amount given to this line is taken from the pool so that later lines
                    // cannot count the same prints again.
                    availablePrints[item.Format] = availablePrints[item.Format] - item.AvailablePrintsForThisLine;
                }
            }
        }

        /// <summary>
        /// Wraps each job in a PrinterDriverJobWrapper and casts it to the device's PrintJob type,
        /// keeping the input order.
        /// </summary>
        private static List<PrintJob> PrepareKisJobs(IList<PrinterDriverJob> jobs)
        {
            List<PrintJob> result = new List<PrintJob>();
            foreach (PrinterDriverJob job in jobs)
            {
                PrinterDriverJobWrapper wrapper = new PrinterDriverJobWrapper(job);
                result.Add((PrintJob)wrapper);
            }

            return result;
        }

        /// <summary>
        /// Matches device jobs to driver jobs by JobId and copies Tag back. Status is copied only
        /// when the device job has moved past ToStart; device jobs without a match are skipped.
        /// </summary>
        private static void UpdatePrintDriverJobs(IList<PrinterDriverJob> jobs, List<PrintJob> kisPrintJob)
        {
            foreach (var kisJob in kisPrintJob)
            {
                PrinterDriverJob printDriverJob = jobs.FirstOrDefault(x => x.JobId == kisJob.PrintJobId);
                if (printDriverJob != null)
                {
                    printDriverJob.Tag = kisJob.Tag;

                    if (kisJob.PrintJobStatus != PrintJobStatus.ToStart)
                    {
                        printDriverJob.Status = ((PrinterDriverJobWrapper)kisJob).PrinterDriverJob.Status;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a glossy format whose minimum and maximum width are the same value.
        /// </summary>
        private PrinterDriverFormat F(string name, int width, int height)
        {
            return new PrinterDriverFormat(name, PrinterDriverPaperType.Glossy)
                            {
                                HeightInMm = height,
                                MinWidthInMm = width,
                                MaxWidthInMm = width
                            };
        }

        /// <summary>
        /// Logs the id and passes it to the base class's OnJobPrinted on the thread that raised the
        /// event.
        /// </summary>
        private void WhenJobPrinted(object sender, KisJobPrintedEventArgs e)
        {
            logger.Info("WhenJobPrinted", LogParams.Add("JobId", e.JobId));
            OnJobPrinted(e.JobId);
        }
    }

}
