/*
 * Keeps one process-wide snapshot of a photo printer reached through SLD3000Api: its status,
 * whether printing is allowed, ink levels and the state of the front and rear paper magazines.
 * Refresh polls the first connected printer while holding SyncObject. The API's status-change and
 * printing-progress events update the same state. They also flag PrinterQueueDocument pages in the
 * database, found by EpsonSureLabTaskID, each inside its own XPO UnitOfWork. SuspendRefresh and
 * ResumeRefresh turn polling off and on, and Refreshed and PagePrinted tell listeners when the
 * snapshot or page flags have changed.
 */
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK;
using System;
using System.Linq;
using ValnoRa.Base;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
    public class EpsonSureLabPrinterStatus
    {
        public event EventHandler PagePrinted;
        public event EventHandler Refreshed;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get an object; the first read
        /// of Instance builds it, which subscribes to the API events and runs the first Refresh.
        /// </summary>
        private static readonly Lazy<EpsonSureLabPrinterStatus> instance =
            new Lazy<EpsonSureLabPrinterStatus>(() => new EpsonSureLabPrinterStatus());

        /// <summary>
        /// Public lock guarding the suspended flag, the status properties and the database update
        /// made on a status change; outside code can take it too, to read several properties as one
        /// consistent snapshot.
        /// </summary>
        public readonly Object SyncObject = new Object();


        private readonly SLD3000Api api;

        private readonly Logger logger;
        /// <summary>
        /// Task ID from the last progress event whose type is the enum default or PrintedPage; 0
        /// means no such task, and the status-change handler then marks nothing.
        /// </summary>
        private uint lastTaskID;
        /// <summary>
        /// While true, Refresh returns at once without polling and without raising Refreshed.
        /// </summary>
        private bool suspended;

        #region Ctor
        private EpsonSureLabPrinterStatus()
        {
            logger = LogManager.GetLogger(this);
            logger.Info("Ctor");
            api = new SLD3000Api();

            // Handlers are attached before the first Refresh, and they run on whatever thread the
            // API raises its events on, hence the locking below.
            api.PrinterStatusChanged += WhenPrinterStatusChanged;
            api.PrintingProgress += WhenPrintingProgress;

            BackMagazine = new EpsonSureLabPrinterMagazineStatus();
            FrontMagazine = new EpsonSureLabPrinterMagazineStatus();
            // Starts true and stays so until the first status-change event; Refresh never changes
            // CanPrint.
            CanPrint = true;
            Refresh();
        }
        #endregion

        public static EpsonSureLabPrinterStatus Instance
        {
            get { return instance.Value; }
        }
        public EpsonSureLabPrinterMagazineStatus BackMagazine { get; private set; }
        /// <summary>
        /// Publicly settable, but every status-change event overwrites it.
        /// </summary>
        public bool CanPrint { get; set; }
        public EpsonSureLabPrinterMagazineStatus FrontMagazine { get; private set; }
        public int InkBlack { get; private set; }
        public int InkCyan { get; private set; }
        public int InkLCyan { get; private set; }
        public int InkLMagenta { get; private set; }
        public int InkMagenta { get; private set; }
        public int InkYellow { get; private set; }
        public PrinterStatus PrinterStatus { get; private set; }


        /// <summary>
        /// Returns the same API object whose events this instance already handles.
        /// </summary>
        public SLD3000Api GetApi()
        {
            return api;
        }

        public void Refresh()
        {
            lock (SyncObject)
            {
                if (suspended)
                {
                    logger.Info("Refresh saltato perché sospeso");
                    return;
                }

                logger.Info("Esegue Refresh");
                try
                {
                    // Only the first connected printer is read; a null or empty list leaves every
                    // property unchanged, yet Refreshed is still raised.
                    var deviceInfos = api.GetConnectedPrinters();

                    if (deviceInfos != null && deviceInfos.Length > 0)
                    {
                        var device = deviceInfos.FirstOrDefault();

                        if (device != null)
                        {
                            PrinterStatus = api.GetPrinterStatus(device.ID);
                            var info = api.GetPrinterSystemInfo(device.ID);

                            // A null magazine entry keeps that magazine's previous state.
                            if (info.PaperFront != null)
                            {
                                FrontMagazine.Refresh(info.PaperFront);
                            }
                            if (info.PaperRear != null)
                            {
                                BackMagazine.Refresh(info.PaperRear);
                            }

                            // First throws if a colour is missing; the catch below absorbs it, so
                            // PrinterStatus and the magazines are already updated while this and
                            // the later ink values keep their old numbers.
                            InkBlack = info.Inks.First(x => x.eColor == (Int32)EE_INKCOLOR.BLACK).nRemain;
                            InkCyan = info.Inks.First(x => x.eColor == (Int32)EE_INKCOLOR.CYAN).nRemain;
                            InkMagenta = info.Inks.First(x => x.eColor == (Int32)EE_INKCOLOR.MAGENTA).nRemain;
                            InkYellow = info.Inks.First(x => x.eColor == (Int32)EE_INKCOLOR.YELLOW).nRemain;
                            InkLCyan = info.Inks.First(x => x.eColor == (Int32)EE_INKCOLOR.LIGHTCYAN).nRemain;
                            InkLMagenta = info.Inks.First(x => x.eColor == (Int32)EE_INKCOLOR.LIGHTMAGENTA).nRemain;
                            foreach (var ink in info.Inks)
                            {
                                logger.Info(
                                    "Ink",
                                    LogParams
                                        .Add("eColor", ink.eColor)
                                        .And("eInkStatus", ink.eInkStatus)
                                        .And("nRemain", ink.nRemain)
                                        .And("nID", ink.nID));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, and Refreshed is still raised after the
                    // lock.
                    logger.Error(e);
                }
            }
            // Raised after the lock is released, so Refreshed handlers do not run inside
            // SyncObject.
            OnRefreshed();
        }

        public void ResumeRefresh()
        {
            lock (SyncObject)
            {
                suspended = false;
            }
        }

        public void SuspendRefresh()
        {
            lock (SyncObject)
            {
                suspended = true;
            }
        }

        private void OnPagePrinted()
        {
            DelegateUtils.Invoke(PagePrinted, this, EventArgs.Empty);
        }

        private void OnRefreshed()
        {
            DelegateUtils.InvokeAsync(Refreshed, this, EventArgs.Empty);
        }
        #region Private Methods

        private void WhenPrinterStatusChanged(Object sender, PrinterStatusChangedEventArgs e)
        {
            logger.Info(
                "WhenPrinterStatusChanged",
                LogParams
                    .Add("OldStatus", e.OldStatus)
                    .And("NewStatus", e.NewStatus));
            lock (SyncObject)
            {
                var oldCanPrint = CanPrint;


                PrinterStatus = e.NewStatus;

                // Only Ready allows printing; for example, Printing or any error state sets
                // CanPrint to false.
                CanPrint = PrinterStatus == PrinterStatus.Ready;

                logger.Info(
                    "CanPrint updated",
                    LogParams
                        .Add("OldCanPrint", oldCanPrint)
                        .And("NewCanPrint", CanPrint));

                // Marks a whole task printed when the printer goes from Printing back to Ready.
                // Example: a PrintedPage event for task 42 sets lastTaskID to 42, and a later
                // Printing→Ready change then flags every page of every queue document with
                // EpsonSureLabTaskID 42 as EpsonSureLabPrinted.
                if (lastTaskID != 0 && e.NewStatus == PrinterStatus.Ready)
                {
                    if (e.OldStatus == PrinterStatus.Printing)
                    {
                        using (var unitOfWork = new UnitOfWork())
                        {
                            // The filter compares the stored task ID against lastTaskID widened to
                            // Int64.
                            var queueDocuments = new XPCollection<PrinterQueueDocument>(
                                unitOfWork,
                                new BinaryOperator(
                                    "EpsonSureLabTaskID",
                                    (Int64)lastTaskID));
                            foreach (var queueDoc in queueDocuments)
                            {
                                queueDoc.Pages.ForEach(x=>x.EpsonSureLabPrinted = true);
                            }
                            unitOfWork.CommitChanges();
                        }
                    }
                }
            }

            // Raised after every status change, outside the lock.
            OnRefreshed();
        }

        private void WhenPrintingProgress(Object sender, PrintingProgressEventArgs e)
        {
            try
            {
                // A default or PrintedPage event remembers its task; any other event type resets
                // lastTaskID to 0, so a later Ready status will not batch-mark that task.
                if (new[]
                    {
                        default(PrintingProgress),
                        PrintingProgress.PrintedPage
                    }.Contains(e.EventType))
                {
                    lastTaskID = e.TaskID;
                }
                else
                {
                    lastTaskID = 0;
                }

                logger.Info(
                    "WhenPrintingProgress",
                    LogParams
                        .Add("EventType", e.EventType)
                        .And("PageID", e.PageID)
                        .And("PrinterID", e.PrinterID)
                        .And("TaskID", e.TaskID));
                // Only pages whose EpsonSureLabPageID equals the event's PageID, within documents
                // of the event's task, are flagged; each match is committed at once.
                if (e.EventType == PrintingProgress.PrintedPage)
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        var queueDocuments = new XPCollection<PrinterQueueDocument>(
                                unitOfWork,
                                new BinaryOperator(
                                    "EpsonSureLabTaskID",
                                    (Int64)e.TaskID));

                        // With no matching document nothing is written, but PagePrinted is still
                        // raised.
                        if (queueDocuments.Count == 0)
                        {
                            logger.Info("Nessun documento trovato");
                        }

                        foreach (var queueDoc in queueDocuments)
                        {
                            if (queueDoc != null)
                            {
                                var pages = queueDoc.Pages;

                                foreach (var page in
                                    pages.Where(x => x.EpsonSureLabPageID == e.PageID))
                                {
                                    if (page != null)
                                    {
                                        page.EpsonSureLabPrinted = true;
                                        logger.Info("PrintedPage found and epson printed");
                                        unitOfWork.CommitChanges();
                                        logger.Info("Committed");
                                    }
                                }
                            }
                        }
                    }


                    OnPagePrinted();
                }
                // A canceled page gets the same lookup as a printed one, but sets Printed to false
                // on each matching page.
                if (e.EventType == PrintingProgress.CanceledPage)
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        var queueDocuments = new XPCollection<PrinterQueueDocument>(
                            unitOfWork,
                            new BinaryOperator(
                                "EpsonSureLabTaskID",
                                (Int64)e.TaskID));
                        if (queueDocuments.Count == 0)
                        {
                            logger.Info("Nessun documento trovato");
                        }

                        foreach (var queueDoc in queueDocuments)
                        {
                            if (queueDoc != null)
                            {
                                var pages = queueDoc.Pages;

                                foreach (var page in
                                    pages.Where(x => x.EpsonSureLabPageID == e.PageID))
                                {
                                    if (page != null)
                                    {
                                        page.Printed = false;
                                        logger.Info("PrintedPage found and canceled");
                                        unitOfWork.CommitChanges();
                                        logger.Info("Committed");
                                    }
                                }
                            }
                        }
                    }

                    // PagePrinted is raised for cancellations as well as for printed pages.
                    OnPagePrinted();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so none reach the API code that raised the
                // event.
                logger.Error(ex);
            }
        }

        #endregion
    }
}
