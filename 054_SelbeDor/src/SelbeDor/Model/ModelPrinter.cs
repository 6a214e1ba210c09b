/*
 * Drives a photo printer spooler over a duplex WCF client, turning print requests into spooler
 * sessions, paper allocations and jobs, and tracking each job locally by the GUID the spooler
 * returns. A caller first connects through Initialize or InitializeConnection, which create the
 * client and set PrinterAvailable; CheckSession refuses to work until that flag is true, then
 * opens or reuses the spooler session that every later call is tagged with. Each print method
 * allocates paper, adds jobs, asks StrategyComputing for the order to send them, and then sends
 * one image per job. Success is reported two ways: spooler callbacks mark jobs done and raise
 * JobPrinted through the job-to-PrintJobId map, while the image-based methods start a timer whose
 * expiry raises OnPrintingFinishedEvent(true) after an estimated render time. Shared state is the
 * session id, the job dictionary, that map and the allocation counter.
 */
using LanleDor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ServiceModel;
using PrinterSpoolerWCFServer;
using ServicePrinterSpooler.Contracts;
using System.Drawing.Printing;
using System.IO;
using Toolbox;
using CommonPrinter;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Imaging;

namespace SelbeDor.Model
{
    /// <summary>
    /// Reentrant concurrency lets spooler callbacks arrive while an outgoing call is still pending,
    /// and UseSynchronizationContext = false delivers them on worker threads rather than the UI
    /// thread, which is why the job dictionary and the map are locked where callbacks touch them.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class ModelPrinter : IModelBase, IModelPrinter, IPrinterSpoolerContractCallback
    {
        #region Events
        /// <summary>
        /// Raised by NotifyJobPrinted only for jobs that have an entry in map, which only
        /// Print(List&lt;PrintJob&gt;) fills, and carries the caller's PrintJobId rather than the
        /// spooler GUID.
        /// </summary>
        public event EventHandler<KisJobPrintedEventArgs> JobPrinted;
        /// <summary>
        /// Raised with false when a print method throws or an image cannot be saved, and with true
        /// only when the render-delay timer expires; both paths also reset PrintingInProgress and
        /// PrintingResult inside the subscriber check.
        /// </summary>
        public event PrintingFinishedHandler OnPrintingFinishedEvent;
        #endregion

        #region Constructor
        public ModelPrinter()
        {
            // A DispatcherTimer binds to the dispatcher of the constructing thread, so Tick and
            // therefore the success notification run on that thread.
            m_timer = new System.Windows.Threading.DispatcherTimer();
        }
        #endregion

        #region Methods  
        public void CancelAllJobs()
        {
            try
            {
                // Errors are swallowed; the call uses whatever session id is current, which is
                // Guid.Empty if no session has been opened yet.
                Printer.CancelAllJobs(m_printerSessionId);
            }
            catch
            {

            }
        }

        public void CancelJob(Guid jobId)
        {
            try
            {
                Printer.CancelJob(m_printerSessionId, jobId);
            }
            catch
            {

            }
        }

        public bool CanPrint(string printerFormat)
        {
            try
            {
                // A non-forced check keeps an existing session; with none it resets all spooler
                // sessions and opens a new one.
                CheckSession();
                if (Printer.Allocate(m_printerSessionId, printerFormat, 1))
                {
                    // Counts single-sheet reservations so ResetAllocations can free them later;
                    // for example two successful calls leave 2, and ResetAllocations then asks
                    // Free to release 2 sheets under "04x06".
                    m_allocation++;
                    return true;
                }
            }
            catch (Exception exp)
            {
                // Any failure, including CheckSession's "not available" exception, is logged and
                // reported as false.
                Console.WriteLine(exp.ToString());
            }
            return false;
        }

        public void CloseSession()
        {
            // Guid.Empty marks "no session", so a second close does nothing.
            if (m_printerSessionId != Guid.Empty)
            {
                m_jobsList.Clear();
                // Runs before the id is cleared because ResetAllocations frees against the current
                // session; with an empty id its CheckSession would open a fresh session and free
                // against that instead.
                ResetAllocations();
                // Resets every session on the spooler, not only the one held here.
                Printer.ResetAllSessions();
                m_printerSessionId = Guid.Empty;
            }
        }

        public void Connected(bool bSuccess)
        {

        }

        public EJobStatus GetJobStatus(Guid jobId)
        {
            // A job known locally whose IsPrinting flag was cleared by the finished callback is
            // reported DONE without contacting the spooler; unknown or still-printing jobs are
            // asked of the spooler, and its remaining copy count is discarded.
            EJobStatus eStatus = EJobStatus.AWAITING;

            uint uiRemainingCopyNb = 0;

            if (m_jobsList.ContainsKey(jobId))
            {
                if (!m_jobsList[jobId].IsPrinting)
                {
                    eStatus = EJobStatus.DONE;
                    return eStatus;
                }
            }

            eStatus = Printer.GetJobStatus(out uiRemainingCopyNb, m_printerSessionId, jobId);
            return eStatus;
        }

        /// <summary>
        /// Builds one entry per spooler printer, with one PrintFormat per supported format. A
        /// printer whose queries throw still appears, with StatusId -1000 and the exception
        /// message; if listing the GUIDs itself fails, whatever was gathered so far (possibly
        /// nothing) is returned.
        /// </summary>
        public List<LanleDor.Printer> GetPrinters()
        {
            List<LanleDor.Printer> returnedList = new List<LanleDor.Printer>();
            Guid[] guidList = new Guid[0];

            try
            {
                guidList = Printer.GetPrinterGUIDList();
                foreach (Guid guid in guidList)
                {
                    try
                    {
                        EPrinterStatus status = Printer.GetPrinterStatus(guid);
                        // IsAvailable reflects the spooler service and session rather than this
                        // printer, so every entry gets the same value, and the call may open a
                        // session as a side effect.
                        LanleDor.Printer printerToAdd = new LanleDor.Printer()
                        {
                            PrinterId = guid.ToString(),
                            PrinterName = Printer.GetPrinterName(guid),
                            SerialNumber = Printer.GetPrinterName(guid),
                            StatusId = (int)status,
                            Status = Enum.GetName(typeof(EPrinterStatus), status),
                            IsAvailable = IsAvailable(),
                            PrintDelay = 0,
                            PrinterType = Printer.GetPrinterType(guid)
                        };
                        
                        string[] extensions = Printer.GetPrinterFormatList(guid);
                        foreach (string format in extensions)
                        {
                            PrinterResolutionInformations res = Printer.GetPrinterResolutionInformations(guid, format);

                            UInt32 printingDelay = new uint();
                            
                            // When the spooler cannot give a standard-quality delay for the
                            // format, the delay is recorded as 0.
                            if (!Printer.GetPrinterPrintingDelay(out printingDelay, guid, format, EPrintQuality.Standard))
                                printingDelay = 0;
                            
                            // Glossy, matte and prints-per-sheet are fixed values here, not read
                            // from the printer.
                            PrintFormat formatToAdd = new PrintFormat()
                            {
                                Format = format,
                                PrintingDelay = printingDelay,
                                DpiX = res.DpiX,
                                DpiY = res.DpiY,
                                Width = res.WidthMM,
                                Height = res.HeightMM,
                                RemainingPaper = (int)Printer.GetPrinterRemainingPaper(guid, format),
                                IsGlossySupported = true,
                                IsMatteSupported = false,
                                PrintsPerSheet = 1
                            };
                            printerToAdd.Formats.Add(formatToAdd);
                        }
                        returnedList.Add(printerToAdd);
                    }
                    catch (Exception exp)
                    {
                        LanleDor.Printer printerInError = new LanleDor.Printer()
                        {
                            SerialNumber = guid.ToString(),
                            StatusId = errorGetPrintersException,
                            Status = exp.Message
                        };
                        returnedList.Add(printerInError);
                    }
                }
                return returnedList;
            }
            catch
            {
                return returnedList;
            }
        }

        public EPrinterStatus GetPrinterStatus(Guid printerGUID)
        {
            return Printer.GetPrinterStatus(printerGUID);
        }

        public EPrinterStatus GetPrinterStatus(string printerGUID)
        {
            // Guid.Parse throws FormatException for a malformed string, and nothing here catches
            // it.
            return Printer.GetPrinterStatus(Guid.Parse(printerGUID));
        }

        public int GetRemainingPaper(string printerFormat)
        {
            try
            {
                CheckSession();
                // Any error yields 0, so callers cannot tell an empty tray from a failed query.
                return (int)Printer.GetRemainingPaper(m_printerSessionId, printerFormat);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Estimates 35 seconds per tracked job plus 5, in milliseconds; with 3 entries
        /// (35×3+5)×1000 = 110000, and an empty list gives 40000, the same as one job. All entries
        /// count, including finished ones, because the dictionary is only replaced or cleared by
        /// OpenSession and CloseSession.
        /// </summary>
        public int GetRenderDelay()
        {
            int durationByImage = 35;
            if (m_jobsList.Count > 0)
            {
                int nbImages = m_jobsList.Count;
                return (durationByImage * nbImages + 5) * 1000;
            }
            return (durationByImage + 5) * 1000;
        }

        public string GetStatusMessage()
        {
            return "OK";
        }

        public bool Initialize()
        {
            try
            {
                // The endpoint argument is an empty string; Ping then re-checks availability
                // through IsAvailable.
                bool bInitialized = InitializeConnection("");
                if (bInitialized)
                {
                    return Ping();
                }
                return false;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Indique si l'imprimante est initialisée et disponible.
        /// </summary>
        public bool IsAvailable()
        {
            try
            {
                // CheckSession throws when PrinterAvailable is false, which lands in the last
                // catch and returns false; otherwise it may open a session before the service
                // state is read.
                CheckSession();
                return Printer.IsPrinterSpoolerServiceInitialized();
            }
            catch (ObjectDisposedException dispExp)
            {
                Console.WriteLine(dispExp.ToString());
                // A disposed client is replaced by a new one that uses this object as callback
                // instance, reconnected, and the whole check is retried recursively unless the
                // spooler reports it is not initialized.
                Printer = new PrinterSpoolerContractClient(new InstanceContext(this));
                Printer.Connect();
                PrinterAvailable = Printer.IsPrinterSpoolerServiceInitialized();
                if (!PrinterAvailable)
                    return false;
                return IsAvailable();
            }
            catch (CommunicationObjectFaultedException faultedExp)
            {
                Console.WriteLine(faultedExp.ToString());
                // Same recovery for a faulted channel, which cannot be reused once faulted.
                Printer = new PrinterSpoolerContractClient(new InstanceContext(this));
                Printer.Connect();
                PrinterAvailable = Printer.IsPrinterSpoolerServiceInitialized();
                if (!PrinterAvailable)
                    return false;
                return IsAvailable();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
                return false;
            }
        }

        public void Initialized(bool bSuccess)
        {
            
        }

        public void OnJobFinishedEventHandler(System.Guid sessionGUID, System.Guid jobGUID, bool bError, uint uiRemainingCopyNb)
        {
            // Only an error-free finish with zero copies left counts as printed; errors or partial
            // runs leave the job marked as printing.
            if (!bError && uiRemainingCopyNb == 0)
            {
                NotifyJobPrinted(jobGUID);
            }
        }

        private void NotifyJobPrinted(Guid jobGUID)
        {
            // Taken because this runs on a callback worker thread while Print may be adding jobs.
            lock (lockJobs)
            {
                if (m_jobsList.ContainsKey(jobGUID))
                {
                    m_jobsList[jobGUID].IsPrinting = false;
                }
            }
            // Jobs created by the image-path methods have no map entry, so for them only the
            // IsPrinting flag changes and no event is raised.
            if (JobPrinted != null)
            {
                string printJobId = null;
                lock (this.map)
                {
                    if (this.map.ContainsKey(jobGUID))
                    {
                        printJobId = this.map[jobGUID];
                    }
                }
                if (printJobId != null)
                {
                    JobPrinted(this, new KisJobPrintedEventArgs(printJobId));
                }
            }
        }

        public void OnPrintDoneEventHandler(Guid sessionGUID, Guid jobGUID, uint uiRemainingCopyNb)
        {
            // Rien. On attends que le job soit enlevé de la queue de reception des imprimantes pour être sûr d'ajouter le job correctement.
        }

        public void OnPrinterStatusChangedEventHandler(Guid printerGUID, EPrinterStatus eNewState)
        {
            // Rien.
        }

        public void OnSessionFinishedEventHandler(Guid sessionGUID, bool bError, Dictionary<Guid, uint> remainingCopyNbList)
        {
            // Rien.
        }

        public void OnShutdownEventHandler(int nExitCode)
        {
            // rien
        }

        public void OnStatusChangedEventHandler(EPrinterSpoolerStatus eNewState)
        {
            // rien
        }

        public bool OpenSession()
        {
            // Replaces the dictionary rather than clearing it, so a reference obtained earlier
            // from JobsList keeps the old jobs; no spooler session is opened here, that happens
            // lazily in CheckSession, and map is left as is.
            m_jobsList = new Dictionary<Guid, ProductPrintInfos>();
            PrintingInProgress = false;
            PrintingResult = false;
            return IsAvailable();
        }

        public bool Ping()
        {
            try
            {
                // IsAvailable already catches its own exceptions, so this catch only guards
                // against anything escaping its recovery path.
                return IsAvailable();
            }
            catch
            {
                return false;
            }
        }

        public void Print(List<PrintJob> jobs)
        {
            try
            {
                // An empty list returns before flags, session or spooler are touched.
                if (jobs.Count == 0)
                    return;

                PrintingInProgress = true;
                PrintingResult = false;

                // Forcing gives each batch a fresh session id without resetting older sessions on
                // the spooler.
                CheckSession(force: true);

                foreach (PrintJob job in jobs)
                {
                    // Paper is reserved for the job's quantity before the job is added under the
                    // same format.
                    Printer.Allocate(m_printerSessionId, job.FormatId, (uint)job.Quantity);
                    Guid jobId = Printer.AddJob(m_printerSessionId, job.FormatId, (uint)job.Quantity);
                    ProductPrintInfos info = new ProductPrintInfos()
                    {
                        JobId = jobId,
                        SheetsNumber = job.Quantity,
                        IsPrinting = true
                    };
                    lock (map)
                    {
                        map.Add(jobId, job.PrintJobId);
                    }
                    // The Tag holds the spooler GUID so jobs can be matched back when
                    // StrategyComputing returns them in its own order.
                    job.Tag = jobId.ToString();

                    lock(lockJobs)
                    {
                        m_jobsList.Add(jobId, info);
                    }
                }

                // Jobs are sent in the order the spooler computes; an id that matches no Tag is
                // skipped. No timer is started here, so completion of this path reaches callers
                // through JobPrinted.
                Guid[] guids = Printer.StrategyComputing(m_printerSessionId);
                foreach (Guid job in guids)
                {
                    PrintJob job2 = jobs.Find(x => x.Tag == job.ToString());
                    if (job2 != null)
                    {
                        Printer.PrintJob(this.m_printerSessionId, job, job2.ComposeImage());
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
                // The flags are reset only inside this subscriber check; with no handler attached
                // PrintingInProgress stays true.
                if (OnPrintingFinishedEvent != null)
                {
                    PrintingInProgress = false;
                    PrintingResult = false;
                    OnPrintingFinishedEvent(false);
                }
            }
        }

        public void PrintImageList(List<string> imageToPrintList)
        {
            // Returns at once; images are printed one after another on a background task as
            // separate one-copy jobs, each handling its own errors in PrintImagePath.
            Task.Factory.StartNew(() => {
                foreach (string imagePath in imageToPrintList)
                {
                    PrintImagePath(imagePath, 1);
                }
            });
        }

        public void PrintImagePath(string imagePath, int quantity)
        {
            try
            {
                PrintingInProgress = true;
                PrintingResult = false;

                // Not forced, so successive calls share the current session.
                CheckSession();

                Guid[] printerGuids = Printer.GetPrinterGUIDList();
                foreach (Guid printerGuid in printerGuids)
                {
                    string[] printerFormats = Printer.GetPrinterFormatList(printerGuid);
                    foreach (string printerFormat in printerFormats)
                    {
                        // Cached by format name only, so a later printer offering the same name
                        // overwrites the earlier entry.
                        m_resolutionInformations[printerFormat] = Printer.GetPrinterResolutionInformations(printerGuid, printerFormat);
                    }
                }

                string format = "04x06";
                Printer.Allocate(m_printerSessionId, format, (uint)quantity);
                Guid jobId = Printer.AddJob(m_printerSessionId, format, (uint)quantity);
                ProductPrintInfos info = new ProductPrintInfos()
                {
                    JobId = jobId,
                    ImagePath = imagePath,
                    SheetsNumber = quantity,
                    IsPrinting = true
                };
                m_jobsList.Add(jobId, info);

                // The computed order is not used; the single job is sent directly by its own id.
                Guid[] guids = Printer.StrategyComputing(m_printerSessionId);
                Printer.PrintJob(this.m_printerSessionId, jobId, m_jobsList[jobId].ImagePath);

                // Success is declared when the estimated render time expires, not on a spooler
                // confirmation.
                StartTimer();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
                if (OnPrintingFinishedEvent != null)
                {
                    PrintingInProgress = false;
                    PrintingResult = false;
                    OnPrintingFinishedEvent(false);
                }
            }
        }

        public void PrintImagePath(Bitmap image, int quantity)
        {
            try
            {
                PrintingInProgress = true;
                PrintingResult = false;

                CheckSession(true);

                // Get format.
                string format = "04x06";
                // Reserves one sheet while the job itself is added for the full quantity.
                Printer.Allocate(m_printerSessionId, format, 1);
                Guid jobId = Printer.AddJob(m_printerSessionId, format, (uint)quantity);

                // Save the image before printing.
                string customerPath = Toolbox.ProjectInformations.Instance.GetCustomerPath();
                string productPrinterPath = Path.Combine(customerPath, "Temp", "Products");
                // The folder is created on first use; otherwise files from earlier ProductPrinter
                // saves are deleted first, so it only ever holds the current batch.
                if (!Directory.Exists(productPrinterPath))
                    Directory.CreateDirectory(productPrinterPath);
                else
                {
                    string[] files = Directory.GetFiles(productPrinterPath, "ProductPrinter*");
                    foreach (string file in files)
                        File.Delete(file);
                }

                // Embedding the job GUID makes each saved file name unique per job.
                string printFilePath = Path.Combine(productPrinterPath, "ProductPrinter" + jobId + ".bmp");
                Toolkit.DravezaImage dravezaImage = new Toolkit.DravezaImage(image);
                // Saved as a 24-bit BMP; if saving fails the job stays added on the spooler but is
                // not tracked locally, and the failure is reported through
                // OnPrintingFinishedEvent(false).
                if (dravezaImage.Save(printFilePath, Toolkit.DravezaImage.EImageFormat.Bmp, 24))
                {

                    ProductPrintInfos info = new ProductPrintInfos()
                    {
                        JobId = jobId,
                        ImagePath = printFilePath,
                        SheetsNumber = quantity,
                        IsPrinting = true
                    };
                    m_jobsList.Add(jobId, info);

                    Guid[] guids = Printer.StrategyComputing(m_printerSessionId);
                    Printer.PrintJob(this.m_printerSessionId, jobId, m_jobsList[jobId].ImagePath);

                    StartTimer();
                }
                else
                {
                    if (OnPrintingFinishedEvent != null)
                    {
                        PrintingInProgress = false;
                        PrintingResult = false;
                        OnPrintingFinishedEvent(false);
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
                if (OnPrintingFinishedEvent != null)
                {
                    PrintingInProgress = false;
                    PrintingResult = false;
                    OnPrintingFinishedEvent(false);
                }
            }
        }

        public void PrintMultipleImages(string[] imagesPath, int quantityByImage)
        {
            try
            {
                PrintingInProgress = true;
                PrintingResult = false;

                CheckSession(true);

                // Get format.
                string format = "02x06";

                foreach (string imagePath in imagesPath)
                {
                    Printer.Allocate(m_printerSessionId, format, (uint)quantityByImage);
                    Guid jobId = Printer.AddJob(m_printerSessionId, format, (uint)quantityByImage);
                    ProductPrintInfos info = new ProductPrintInfos()
                    {
                        JobId = jobId,
                        ImagePath = imagePath,
                        SheetsNumber = quantityByImage,
                        IsPrinting = true
                    };
                    m_jobsList.Add(jobId, info);
                }

                Guid[] guids = this.Printer.StrategyComputing(m_printerSessionId);
                foreach (Guid guid in guids)
                {
                    // Every id from the strategy must be in m_jobsList; an unknown id throws
                    // KeyNotFoundException, which the catch turns into a false finish.
                    Printer.PrintJob(this.m_printerSessionId, guid, m_jobsList[guid].ImagePath);
                }

                StartTimer();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
                if (OnPrintingFinishedEvent != null)
                {
                    PrintingInProgress = false;
                    PrintingResult = false;
                    OnPrintingFinishedEvent(false);
                }
            }
        }

        public void PrintMultipleImages(Bitmap[] images, int quantityByImage)
        {
            try
            {
                PrintingInProgress = true;
                PrintingResult = false;

                CheckSession(true);

                // Get format.
                string format = "04x06";

                // Save the images before printing.
                string customerPath = Toolbox.ProjectInformations.Instance.GetCustomerPath();
                string productPrinterPath = Path.Combine(customerPath, "Temp", "Products");
                if (!Directory.Exists(productPrinterPath))
                    Directory.CreateDirectory(productPrinterPath);
                else
                {
                    string[] files = Directory.GetFiles(productPrinterPath, "ProductPrinter*");
                    foreach (string file in files)
                        File.Delete(file);
                }

                foreach (Bitmap image in images)
                {
                    // Each bitmap gets its own allocation and job before saving.
                    Printer.Allocate(m_printerSessionId, format, (uint)quantityByImage);
                    Guid jobId = Printer.AddJob(m_printerSessionId, format, (uint)quantityByImage);

                    string printFilePath = Path.Combine(productPrinterPath, "ProductPrinter" + jobId + ".bmp");
                    Toolkit.DravezaImage dravezaImage = new Toolkit.DravezaImage(image);
                    // An image that fails to save keeps its spooler job but gets no local entry;
                    // if the strategy then returns that id, the lookup below throws and the batch
                    // reports false.
                    if (dravezaImage.Save(printFilePath, Toolkit.DravezaImage.EImageFormat.Bmp, 24))
                    {
                        ProductPrintInfos info = new ProductPrintInfos()
                        {
                            JobId = jobId,
                            ImagePath = printFilePath,
                            SheetsNumber = quantityByImage,
                            IsPrinting = true
                        };
                        m_jobsList.Add(jobId, info);
                    }
                }

                Guid[] guids = this.Printer.StrategyComputing(m_printerSessionId);
                foreach (Guid guid in guids)
                {
                    Printer.PrintJob(this.m_printerSessionId, guid, m_jobsList[guid].ImagePath);
                }

                StartTimer();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
                if (OnPrintingFinishedEvent != null)
                {
                    PrintingInProgress = false;
                    PrintingResult = false;
                    OnPrintingFinishedEvent(false);
                }
            }
        }

        public void ResizeImageForPrinter(string imagePath, string outputBMPImagePath, int printerImagePixelWidth, int printerImagePixelHeight)
        {
            // Center-crops the image to the printer's aspect ratio without scaling it, keeping the
            // image's own orientation, and writes a 24-bit BMP.
            using (Toolkit.DravezaImage image = new Toolkit.DravezaImage())
            {

                image.Load(imagePath);
                double imgWidth = image.Width;
                double imgHeight = image.Height;
                double newWidth = imgWidth;
                double newHeight = imgHeight;
                double diff = 1;
                // Ratio of the printer's long side to its short side; 1800×1200 gives 1.5.
                double maxPossibleDiff = (double)Math.Max(printerImagePixelWidth, printerImagePixelHeight) / (double)Math.Min(printerImagePixelWidth, printerImagePixelHeight);
                if (imgWidth < imgHeight)
                {
                    diff = (double)imgHeight / (double)imgWidth;
                    if (diff > maxPossibleDiff)
                        newHeight = (double)imgWidth * maxPossibleDiff;
                    else
                    {
                        newWidth = (double)imgHeight / maxPossibleDiff;
                    }

                }
                else
                {
                    // Landscape or square images: for 4000×2000 the ratio 2 exceeds 1.5, so width
                    // becomes 2000×1.5 = 3000; for 3000×2400 the ratio 1.25 does not, so height
                    // becomes 3000/1.5 = 2000.
                    diff = (double)imgWidth / (double)imgHeight;
                    if (diff > maxPossibleDiff)
                        newWidth = (double)imgHeight * maxPossibleDiff;
                    else
                    {
                        newHeight = (double)imgWidth / (double)maxPossibleDiff;
                    }
                }
                // Offsets split the removed margin evenly; in the 4000×2000 case x = (4000−3000)/2
                // = 500 and y = 0, giving a 3000×2000 rectangle.
                image.Crop(new Rectangle(
                        (int)(imgWidth - newWidth) / 2,
                        (int)(imgHeight - newHeight) / 2,
                        (int)newWidth,
                        (int)newHeight)
                    );
                image.Save(outputBMPImagePath, Toolkit.DravezaImage.EImageFormat.Bmp, 24);
            }
        }

        public bool InitializeConnection(string endPointConnection)
        {
            try
            {
                // Each call builds a new client with this object as callback instance and replaces
                // any previous one.
                Printer = new PrinterSpoolerContractClient(new InstanceContext(this));
                Printer.Connect();
                PrinterAvailable = Printer.IsPrinterSpoolerServiceInitialized();
                // IsAvailable also runs CheckSession, so a successful connection opens a session
                // if none exists.
                return IsAvailable();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return false;
        }

        void CheckSession(bool force = false)
        {
            // Every session-dependent method passes through here, so nothing reaches the spooler
            // until a connection has set PrinterAvailable.
            if (!PrinterAvailable)
                throw new Exception("Printer not available !");
            try
            {
                if (force)
                {
                    // Forced: always a new session id, without resetting the spooler's other
                    // sessions.
                    m_printerSessionId = Guid.NewGuid();
                    Printer.OpenSession(m_printerSessionId);
                }
                else if (m_printerSessionId == Guid.Empty)
                {
                    // Lazy first session: all spooler sessions are reset before this one is
                    // opened; with a session already open nothing is sent at all.
                    Printer.ResetAllSessions();
                    m_printerSessionId = Guid.NewGuid();
                    Printer.OpenSession(m_printerSessionId);
                }
            }
            catch (ObjectDisposedException dispExp)
            {
                Console.WriteLine(dispExp.ToString());
                Printer = new PrinterSpoolerContractClient(new InstanceContext(this));
                Printer.Connect();
                PrinterAvailable = Printer.IsPrinterSpoolerServiceInitialized();
                // If the rebuilt client reports the service is not initialized, this returns
                // without opening a session, so the caller continues with the previous id; other
                // exception types propagate to the caller.
                if (!PrinterAvailable)
                    return;
                CheckSession(force);
            }
        }

        private void OnEndPrint(object sender, PrintEventArgs e)
        {
        }

        private void OnPrintingTimer(object sender, EventArgs e)
        {
            // Stopped and detached so each StartTimer produces exactly one completion.
            m_timer.Stop();
            m_timer.IsEnabled = false;
            m_timer.Tick -= OnPrintingTimer;

            if (OnPrintingFinishedEvent != null)
            {
                PrintingInProgress = false;
                // Reaching the timer is treated as a successful print.
                PrintingResult = true;
                OnPrintingFinishedEvent(true);
            }
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
        }

        private void ResetAllocations()
        {
            try
            {
                // A non-forced check keeps the current session so the free targets it.
                CheckSession();
                string format = "04x06";

                // Frees the whole counted allocation under "04x06"; the counter resets only if the
                // spooler accepts the free, and errors are swallowed.
                if (Printer.Free(m_printerSessionId, format, (uint)m_allocation))
                {
                    m_allocation = 0;
                }
            }
            catch
            {
            }
        }

        private void StartTimer()
        {
            // La durée est calculée en fonction du nombre de lots d'images envoyées.
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, GetRenderDelay() + 15000);
            // Removing before adding keeps exactly one Tick subscription however often StartTimer
            // is called.
            m_timer.Tick -= OnPrintingTimer;
            m_timer.Tick += new EventHandler(OnPrintingTimer);
            m_timer.Start();
        }

        #endregion // Methods

        #region Properties
        
        /// <summary>
        /// StatusId that GetPrinters gives to printers whose queries threw.
        /// </summary>
        readonly int errorGetPrintersException = -1000;
        /// <summary>
        /// Taken by Print and NotifyJobPrinted around m_jobsList; the other methods access the
        /// dictionary without it.
        /// </summary>
        object lockJobs = new object();
        /// <summary>
        /// Spooler job GUID to the caller's PrintJobId, filled by Print and read by
        /// NotifyJobPrinted; entries are only added, and neither OpenSession nor CloseSession
        /// clears it.
        /// </summary>
        Dictionary<Guid, string> map = new Dictionary<Guid, string>();

        /// <summary>
        /// Exposes the live dictionary, not a copy.
        /// </summary>
        public Dictionary<Guid, ProductPrintInfos> JobsList
        {
            get { return m_jobsList; }
        }

        /// <summary>
        /// Set true at the start of each print method and false on failure or when the timer
        /// expires.
        /// </summary>
        public bool PrintingInProgress
        {
            get;
            set;
        }

        #endregion // Properties

        #region Members

        public bool PrintingResult;

        /// <summary>
        /// Sheets reserved through CanPrint and not yet freed.
        /// </summary>
        int m_allocation = 0;
        Dictionary<Guid, ProductPrintInfos> m_jobsList = new Dictionary<Guid, ProductPrintInfos>();
        /// <summary>
        /// Guid.Empty means no session; CheckSession and CloseSession rely on this.
        /// </summary>
        Guid m_printerSessionId = Guid.Empty;
        Dictionary<string, PrinterResolutionInformations> m_resolutionInformations = new Dictionary<string, PrinterResolutionInformations>();

        System.Windows.Threading.DispatcherTimer m_timer; // Timer

        /// <summary>
        /// Replaced whenever a disposed or faulted channel is detected, so it should not be cached
        /// by callers.
        /// </summary>
        PrinterSpoolerContractClient Printer
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by connection attempts; CheckSession throws while it is false.
        /// </summary>
        bool PrinterAvailable
        {
            get;
            set;
        }

        #endregion // Members
    }

    /// <summary>
    /// Classe représentant les informations d'impression sur une image.
    /// </summary>
    public class ProductPrintInfos
    {
        /// <summary>
        /// Identifiant du job.
        /// </summary>
        public Guid JobId { get; set; }
        /// <summary>
        /// Chemin de l'image.
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// Nombre de feuilles souhaité à l'impression.
        /// </summary>
        public int SheetsNumber { get; set; }
        /// <summary>
        /// Indique si le job est en cours d'impression.
        /// </summary>
        public bool IsPrinting { get; set; }
    }

}
