/*
 * Keeps one composing worker per printer serial number and wakes those that have documents waiting
 * to print. WakeUp reads the print queue, collects the distinct non-empty serial numbers, creates
 * a PrinterComposer for any serial not seen before, registers it as a child worker and wakes it.
 * Each PrinterComposer walks the documents whose serial matches its own, ignoring case. It
 * composes every order page whose composed file does not exist yet, so pages already composed are
 * skipped on later runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Workers;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    // OrderComposer
    public class OrderComposer : CompositeWorker
    {
        // PrinterComposer
        public class PrinterComposer : SleepingWorker
        {
            // serialNumber
            private readonly string serialNumber;



            // PrinterComposer
            public PrinterComposer(string serialNumber)
            {
                this.serialNumber = serialNumber;
            }



            // OnInvoke
            protected override void OnInvoke()
            {
                // using
                using (var uow = new Session())
                {
                    // GetDocumentsToPrint
                    foreach (var document in PrinterQueueDocument.GetDocumentsToPrint(uow, null).Where(x => string.Equals(x.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase)))
                    {
                        // GetPagesToPrint
                        foreach (var page in document.GetPagesToPrint())
                        {
                            // CheckStatus
                            CheckStatus();

                            // page.OrderPage/page.OrderPage.ComposedFile.Exists
                            if (page.OrderPage != null && !page.OrderPage.ComposedFile.Exists)
                            {
                                // OrderPage
                                page.OrderPage.Compose();

                                // Logger
                                Logger.Info("Composed", LogParams.Add("Oid", page.Oid).And("OrderPage.Oid", page.OrderPage.Oid));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by serial number with the default case-sensitive comparer; entries are added here
        /// but never removed, so each worker stays for the life of this composite.
        /// </summary>
        readonly IDictionary<string, PrinterComposer> printerComposers = new Dictionary<string, PrinterComposer>();
        readonly object wakeUpSyncObject = new object();


        // WakeUp
        public void WakeUp()
        {
            // Logger
            Logger.Info("WakeUp");

            // Serializes concurrent WakeUp calls, which keeps the check-then-add in
            // GetOrCreatePrinterComposer from creating two workers for one serial.
            lock (wakeUpSyncObject)
            {
                // uow
                var uow = new Session();
                // The finally block disposes the session even when the query or a worker wake-up
                // throws.
                try
                {
                    // uow
                    // values
                    var values = from x in PrinterQueueDocument.GetDocumentsToPrint(uow, null)
                                 where StringUtils.HasContent(x.SerialNumber)
                                 select x.SerialNumber;

                    // selectAndDistinct
                    var selectAndDistinct = values.Distinct();

                    // selectAndDistinct
                    foreach (var value in selectAndDistinct)
                    {
                        // GetOrCreatePrinterComposer
                        var worker = GetOrCreatePrinterComposer(value);

                        // WakeUp
                        worker.WakeUp();
                    }
                }
                finally
                {
                    // uow
                    uow.Dispose();
                }
            }
        }

        // GetOrCreatePrinterComposer
        private PrinterComposer GetOrCreatePrinterComposer(string serialNumber)
        {
            // result
            PrinterComposer result;

            // printerComposers.TryGetValue
            if (!printerComposers.TryGetValue(serialNumber, out result))
            {
                // Each worker gets its own logger, for example PrinterComposer_SN1 for serial SN1,
                // and runs in a single-threaded apartment.
                result = new PrinterComposer(serialNumber) { ApartmentState = ApartmentState.STA, Logger = ValnoRa.Base.Logging.LogManager.GetLogger("PrinterComposer_" + serialNumber) };
                printerComposers.Add(serialNumber, result);

                // Adds the worker to this composite's children once per serial, because the
                // dictionary entry is created in the same step.
                AddWorker(result);
            }

            return result;
        }
    }
}
