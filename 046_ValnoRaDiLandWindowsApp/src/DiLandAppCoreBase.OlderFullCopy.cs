/*
 * Builds the application core for the DiLand kiosk on top of AppCoreBase. The constructor loads
 * startup and system settings and registers the instance as DiLandApp.Core, which many members
 * later read instead of this. The overridden lifecycle hooks then build the rest: file-system
 * entries and settings, the repository connection (a local remoting server or a proxy to one), the
 * worker services, and the startup, scheduled and exit jobs. The Server/client split, taken from
 * XpoRepository.IsServer, decides which workers and periodic jobs run. Receipt printing goes
 * through CreateReceiptParameters plus CreateReceiptPrinter or CreateReceiptPrinterFromString.
 * Licensed features come from activation files read by RefreshFeaturesByCustomerCode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Threading;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Bursters;
using ValnoRa.Base.Components;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Lang;
using ValnoRa.Base.Libraries.PortableDeviceLib;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Licensing.ComputerCodeGenerators;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.Licensing.MachineIdGenerators;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Services.Burning;
using ValnoRa.Base.Services.ImageEffect;
using ValnoRa.Base.Services.Imaging;
using ValnoRa.Base.Services.ResourceProvider;
using ValnoRa.Base.StarBurnTools;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Utils.MessageBoxDetector;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Interfaces.Simulators;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Modules.Solnovex;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
using ValnoRa.DiLand.WindowsApp.Bluetooth;
using ValnoRa.DiLand.WindowsApp.BluetoothReceivers;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices;
using ValnoRa.DiLand.WindowsApp.Helpers;
using ValnoRa.DiLand.WindowsApp.Jobs;
using ValnoRa.DiLand.WindowsApp.Kis;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.DiLand.WindowsApp.NativeTools;
using ValnoRa.DiLand.WindowsApp.Receipts;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters;
using ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters;
using ValnoRa.DiLand.WindowsApp.SplashScreens;
using ValnoRa.DiLand.WindowsApp.Utils;
using ValnoRa.DiLand.WindowsApp.WebSites;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.SDSystem.Library;
using LanleDor;
using Org.Mentalis.Files;
using WlanManager;
using Epson_A;

namespace ValnoRa.DiLand.WindowsApp
{
    /// <summary>
    /// Abstract base for the concrete application cores. Subclasses must supply GetMainView and
    /// GetDefaultApplicationName, and can override the virtual hooks such as ShowMainWindowBorder,
    /// GetMainWindowSize, HasToShowCustomerMonitors, GetSlideshowView, SupportsTimeoutInNormalFlow
    /// and SupportsDiscLockingInNormalFlow to change window layout and flow behaviour.
    /// </summary>
    public abstract class DiLandAppCoreBase : AppCoreBase
    {
        /// <summary>
        /// Written by WhenLanleDorMoneyCashedback whenever the LanleDor device raises
        /// MoneyCashedback. Each event replaces the value rather than adding to it, so readers see
        /// only the latest cashback amount, starting from 0 before any event arrives.
        /// </summary>
        public readonly ThreadSafeValue<decimal> LastCashbackAmount = new ThreadSafeValue<decimal>(0);

        public readonly object WpfComponentsSyncObject = new object();

        /// <summary>
        /// When true, RefreshPrinterQueuePrinterRegistry returns at once. That silences the
        /// scheduled 5-second refresh, the startup refresh and the refresh triggered by
        /// PrinterQueue.Printing alike.
        /// </summary>
        public bool SkipRefreshPrinterQueuePrinterRegistry;

        #region Private fields

        /// <summary>
        /// Serializes RefreshPrinterQueuePrinterRegistry, which can be entered at the same time
        /// from the scheduler and from the PrinterQueue.Printing handler.
        /// </summary>
        private readonly object refreshPrinterQueuePrinterRegistrySyncObject = new object();

        /// <summary>
        /// Created lazily by GetBurner on first use and closed and cleared by an exit job, so it
        /// stays null in sessions that never burn a disc.
        /// </summary>
        private Burner burner;

        /// <summary>
        /// Set once the hosted Wi-Fi network is seen enabled and started. After that,
        /// CreateAndStartWiFi does nothing until a caller passes forceRecall.
        /// </summary>
        private bool isCreateAndStartWiFiCalled;

        /// <summary>
        /// Records that KillExplorer terminated the shell, so StartExplorer, run as an exit job,
        /// restarts explorer only when this instance stopped it.
        /// </summary>
        private bool isExplorerKilled;

        /// <summary>
        /// Last synchronization key seen from the server on client machines. It starts at
        /// Guid.Empty, so the first VerifyLastSynchronizationKey poll raises NewFilesImported
        /// unless the server also reports Guid.Empty.
        /// </summary>
        private Guid remoteLastSynchronizationKey = Guid.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// The order of steps matters. StartupSettings must be read before SystemSettings, because
        /// GetSystemSettings picks its embedded configuration by StartupSettings.ApplicationId.
        /// DiLandApp.Core must be assigned before the Qualanex check, which reads through it.
        /// </summary>
        public DiLandAppCoreBase(Application application) : base(application)
        {
            StartupSettings = GetStartupSettings();
            SystemSettings = GetSystemSettings();
            DiLandApp.Core = this;
            LoggingEnabled = true;
            // The splash image name comes from the system configuration and is resolved under the
            // /Images/ folder of the executing assembly.
            FastSplashScreenFunc = () => new SplashScreen(Assembly.GetExecutingAssembly(), "/Images/" + SystemSettings.SplashScreen);
            MainWindowFunc = () => new MainWindow();
            if (SystemSettings.ApplicationName.HasContent())
            {
                // Demo prints are stamped with the configured application name, for example
                // "Printed by Kiosk" when ApplicationName is "Kiosk". Without a name, OrderPage
                // keeps its own default watermark.
                OrderPage.DemoWatermark = string.Format("Printed by {0}", SystemSettings.ApplicationName);
            }
            // Qualanex builds drop the fast image splash and use a window-based splash instead.
            // FastSplashScreenFunc is nulled so only SplashScreenFunc is used.
            if (DiLandApp.Core.SystemSettings.IsQualanex)
            {
                FastSplashScreenFunc = null;
                SplashScreenFunc = () => new QualanexSplashScreenWindow();
            }
            // Passes the configured cap on IXVONO printers to IxvonoHelper before any printer
            // registration happens.
            IxvonoHelper.MaxAllowedPrinters = SystemSettings.MaxAllowedIXVONOPrinters;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Raised asynchronously through OnNewFilesImported after each EventPhotosFileCreator run,
        /// and on clients whenever the server's synchronization key changes.
        /// </summary>
        public event EventHandler NewFilesImported;

        /// <summary>
        /// Raised asynchronously once per second by a scheduled job, so handlers must be cheap and
        /// able to run concurrently.
        /// </summary>
        public event EventHandler SlideshowUpdateNotified;

        /// <summary>
        /// Raised synchronously from the 30-second CheckActivation job each time
        /// HasToDisplayCheckActivation reports that activation fails.
        /// </summary>
        public event EventHandler SystemNotActivated;

        #endregion

        #region Public properties

        public RemoteServiceProxy.AccountAndCustomerInformation AccountAndCustomerInformation { get; set; }

        /// <summary>
        /// Built from the machine name, so a computer named KIOSK1 advertises KIOSK1-Printer.
        /// </summary>
        public string AirPrintPrinterName
        {
            get { return Environment.MachineName + "-Printer"; }
        }

        public BackupExecutor BackupExecutor { get; private set; }

        public BarcodeScanner BarcodeScanner { get; private set; }

        public bool CanCheckActivation { get; set; }

        public AppCommandLineArgs CommandLineArgs { get; private set; }

        public virtual bool CreateOrEditDiLandStudioOrders
        {
            get { return LicensedFeatures.CreateOrEditDiLandStudioOrders; }
        }

        public CustomerMonitorManager CustomerMonitorManager { get; private set; }
        
        public Downloader Downloader { get; private set; }

        public JobProcessor DownloadOrdersJobProcessor { get; set; }

        public EventPhotosFileCreator EventPhotosFileCreator { get; private set; }

        public AppFeatures Features { get; private set; }

        public AppFileSystemEntries FileSystemEntries { get; private set; }

        public bool HasNewFilesToImportFromOutputProfiles { get; set; }
        
        /// <summary>
        /// True only when ShutdownController asks for a shutdown and, if
        /// WaitForPendingOperationsBeforeShutdown is set, no domain operations are still pending.
        /// So a pending operation postpones the shutdown until a later check finds none.
        /// </summary>
        public bool HasToShutdown
        {
            get
            {
                var result = ShutdownController.IsShutdownRequired;
                if (result && Settings.WaitForPendingOperationsBeforeShutdown)
                {
                    result = !DomainHelper.ThereArePendingOperations();
                }
                return result;
            }
        }

        /// <summary>
        /// Filled by the UpdateIsBioLicensed startup job and false until that job has run.
        /// </summary>
        public bool IsBioLicensed { get; private set; }
        
        /// <summary>
        /// Rikorda builds are limited unless the license grants the RikordaFull feature.
        /// </summary>
        public bool IsRikordaLimited
        {
            get { return SystemSettings.IsRikorda && !LicensedFeatures.RikordaFull; }
        }

        /// <summary>
        /// Filled by the UpdateIsWpdSupported startup job and false until then.
        /// </summary>
        public bool IsWpdSupported { get; private set; }
        
        public ILanleDor LanleDor { get; set; }

        public Logger LanleDorLogger { get; protected set; }

        /// <summary>
        /// Regenerated by UpdateLastSynchronizationKey after every data export or event-photo run.
        /// Clients compare only its identity, not its value.
        /// </summary>
        public Guid LastSynchronizationKey { get; private set; }

        public AppLicensedFeatures LicensedFeatures { get; set; }

        public AppLicenseSettings LicenseSettings { get; private set; }

        public AppLocalSettings LocalSettings { get; private set; }

        public MediaBoard MediaBoard { get; set; }

        public OrderImporter OrderImporter { get; private set; }

        public OrderProcessor OrderProcessor { get; private set; }

        public OrderTransferer OrderTransferer { get; private set; }

        public OrderUploader OrderUploader { get; private set; }

        public OutputProfileLocalSynchronizer OutputProfileLocalSynchronizer { get; private set; }

        public OutputProfileRemoteSynchronizer OutputProfileRemoteSynchronizer { get; private set; }

        public OutputProfileVolumeFinder OutputProfileVolumeFinder { get; private set; }

        public PaymentSystem PaymentSystem { get; set; }

        public PhotoLoader PhotoLoader { get; private set; }

        public JobProcessor PreloadDataJobProcessor { get; private set; }

        public PrinterQueue PrinterQueue { get; private set; }

        public AppReadOnlySettings ReadOnlySettings { get; private set; }

        /// <summary>
        /// Products come before photos in two cases: the ServicePhoto application running the
        /// PhotoStation configuration (both compared ignoring case), or the print product selection
        /// mode set to SubcategoriesProductsAndPrints.
        /// </summary>
        public bool SelectPrintProductsBeforePhotos
        {
            get
            {
                if (string.Equals(DiLandApp.Core.StartupSettings.ApplicationId, "ServicePhoto", StringComparison.OrdinalIgnoreCase) && string.Equals(DiLandApp.Core.Settings.Configuration, "PhotoStation", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (DiLandApp.Core.Settings.PrintProductSelectionMode == PrintProductSelectionMode.SubcategoriesProductsAndPrints)
                {
                    return true;
                }
                return false;
            }
        }

        public IDiLandServer Server { get; private set; }

        public AppSettings Settings { get; private set; }

        /// <summary>
        /// Full screen requires that the subclass hides the window border and that no explicit size
        /// came from the command line. The base ShowMainWindowBorder returns true, so without an
        /// override this is always false.
        /// </summary>
        public bool ShowFullScreen
        {
            get { return !ShowMainWindowBorder() && GetMainWindowSize().IsEmpty; }
        }

        public ShutdownController ShutdownController { get; private set; }

        public DateTime StartupOn { get; private set; }

        public AppStartupSettings StartupSettings { get; private set; }
        
        /// <summary>
        /// Gates DiscClose, DiscLock, DiscSafeClose and DiscUnlock on the Classic disc reader
        /// model. DiscEject is not gated.
        /// </summary>
        public bool SupportsDiscCommands
        {
            get { return DiLandApp.Core.Settings.DiscReaderModel == DiscReaderModel.Classic; }
        }

        public virtual bool SupportsDiscLockingInNormalFlow
        {
            get { return false; }
        }

        public bool SupportsEpsonAndFujiPrinters
        {
            get { return SystemSettings.SupportsEpsonAndFujiPrinters || LicensedFeatures.SupportsEpsonAndFujiPrinters; }
        }

        public virtual bool SupportsLanrenexMaticEnhance
        {
            get { return LicensedFeatures.SupportsLanrenexMaticEnhance; }
        }

        public CultureInfo SystemCultureInfo { get; private set; }

        public AppSystemSettings SystemSettings { get; private set; }

        public Updater Updater { get; private set; }

        public bool UseEffects
        {
            get { return true; }
        }
        
        public WebServer WebServer { get; private set; }

        #endregion

        #region Internal properties

        /// <summary>
        /// Created only on Kis machines running Windows versions older than Vista; otherwise it
        /// stays null.
        /// </summary>
        internal Kis.AppleRestartWorker AppleRestartWorker { get; private set; }

        #endregion

        #region Public methods

        public abstract FrameworkElement GetMainView();

        /// <summary>
        /// Reports whether a LanleDor instance can be built: either the system configuration
        /// declares support, or the LanleDor DLL is present at its fixed install path.
        /// RegisterPrinterDrivers uses this to register the Kis printer driver when no LanleDor
        /// instance exists yet.
        /// </summary>
        public bool CanCreateLanleDorInstance()
        {
            if (SystemSettings.SupportsLanleDor)
            {
                return true;
            }
            var dllFilePath = @"C:\KisBinaries\Project\LanleDor\LanleDor.dll";
            if (File.Exists(dllFilePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only in AdHoc Wi-Fi mode. It asks the admin tools executable to create and start a
        /// hosted network named "wifi-" plus the machine name, so machine LAB2 gets SSID wifi-LAB2.
        /// It returns the tool's error text. Null means nothing was attempted or the tool reported
        /// success; an empty string means the tool wrote no error file.
        /// </summary>
        public string CreateAndStartWiFi(bool forceRecall)
        {
            string error = null;
            if (Settings.WiFiMode == WiFiMode.AdHoc)
            {
                // forceRecall clears the remembered success, so the hosted network is checked and
                // started again even after an earlier call succeeded.
                if (forceRecall) isCreateAndStartWiFiCalled = false;
                if (!isCreateAndStartWiFiCalled)
                {
                    var manager = new WlanHostedNetworkManager();
                    // The start command is issued only when the hosted network feature is enabled
                    // but not running, so a network that is already running is left as it is.
                    if (manager.IsEnabled && !manager.IsStarted)
                    {
                        var ssid = "wifi-" + Environment.MachineName;
                        var password = "12345678";
                        error = RunAdminTools(string.Format("/Command CreateAndStartWiFi /SSID {0} /Password {1}", ssid, password));
                    }
                    // The flag is set only when the manager reports the network both enabled and
                    // started. A failed start leaves it false, and the next call tries again.
                    if (manager.IsEnabled && manager.IsStarted) isCreateAndStartWiFiCalled = true;
                }
            }
            // The admin tools report success as a reason string. It is mapped to null so callers
            // can treat null as no error.
            if (string.Equals(error, "wlan_hosted_network_reason_success", StringComparison.OrdinalIgnoreCase))
            {
                error = null;
            }
            return error;
        }

        /// <summary>
        /// Picks the Bluetooth receiver in priority order. First a WIDCOMM-configured directory
        /// watcher on Windows major version 5, then the LanleDor-driven watcher on KisSpeedLab,
        /// then WCL receivers whose two flags are on for KisCube and off otherwise. All of them
        /// deliver files into FileSystemEntries.BluetoothDirectory.
        /// </summary>
        public BluetoothReceiver CreateBluetoothReceiver()
        {
            if (Environment.OSVersion.Version.Major == 5)
            {
                var sourceFolder = @"C:\zero\phone";
                var destinationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BluetoothDriverInstaller");
                // The WIDCOMM path is taken only while the phone source folder exists and the
                // driver installer folder in the roaming application data folder has not been
                // created yet.
                if (Directory.Exists(sourceFolder) && !Directory.Exists(destinationFolder))
                {
                    //// Si tratta di Home, che ha Windows XP, però supporta il bluetooth

                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WIDCOMM\BtConfig\General", false))
                    {
                        // A missing registry key or an empty DeviceName falls through to the later
                        // branches instead of failing.
                        if (key != null)
                        {
                            var deviceName = key.GetValue("DeviceName", string.Empty).ToString();
                            var pinCode = key.GetValue("PinCode", string.Empty).ToString();
                            if (!string.IsNullOrEmpty(deviceName))
                            {
                                return new DirectoryWatcherBluetoothReceiver(FileSystemEntries.BluetoothDirectory.FullName, sourceFolder, deviceName, pinCode);
                            }
                        }
                    }
                }
            }
            // This branch calls LanleDor directly, so it relies on CreateApplicationServices
            // having created LanleDor, which happens only when SystemSettings.SupportsLanleDor is
            // set.
            if (SystemSettings.IsKisSpeedLab)
            {
                var kisInformations = LanleDor.GetInformations();
                var deviceName = LanleDor.GetBluetoothNetworkName();
                return new DirectoryWatcherBluetoothReceiver(FileSystemEntries.BluetoothDirectory.FullName, kisInformations.BluetoothHotFolderPath, deviceName, kisInformations.BluetoothPinCode);
            }
            if (SystemSettings.IsKisCube)
            {
                return new WCLBluetoothReceiver(FileSystemEntries.BluetoothDirectory.FullName, "1111", true, true);
            }
            return new WCLBluetoothReceiver(FileSystemEntries.BluetoothDirectory.FullName, "1111", false, false);
        }

        /// <summary>
        /// Builds a new LicenseManager on each call, filled with the providers and computer code
        /// generators from DiLandActivationHelper. Activation checks, activation-code saving and
        /// feature refresh each get their own instance.
        /// </summary>
        public LicenseManager CreateLicenseManager()
        {
            var licenseManager = new LicenseManager(DiLandApp.Core.SystemSettings.LicenseApplicationId);
            licenseManager.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders());
            licenseManager.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators());
            return licenseManager;
        }

        public MediaBoard CreateMediaBoard()
        {
            return null;
        }

        /// <summary>
        /// Returns a fresh parameter object from the current receipt settings on each call, so the
        /// unlock receipt methods can replace Footer without changing Settings.
        /// </summary>
        public ReceiptParameters CreateReceiptParameters()
        {
            return new ReceiptParameters
                {
                    Title = Settings.ReceiptTitle,
                    DescriptionLine1 = Settings.ReceiptDescriptionLine1,
                    DescriptionLine2 = Settings.ReceiptDescriptionLine2,
                    Message = Settings.ReceiptMessage,
                    Footer = Settings.ReceiptFooter,
                    EanCodes = Settings.ReceiptEanCodes,
                    QRCode = Settings.ReceiptQRCode,
                };
        }

        /// <summary>
        /// Wipes every order on start when the system configuration demands it. A failure is only
        /// logged, so startup continues with the orders that remain.
        /// </summary>
        public void DeleteAllOrdersIfRequired()
        {
            try
            {
                if (DiLandApp.Core.SystemSettings.AlwaysDeleteAllOrders)
                {
                    DomainHelper.DeleteAllOrders();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        public void DiscClose()
        {
            if (SupportsDiscCommands)
            {
                Disc.Close();
            }
        }

        /// <summary>
        /// Unlike the other disc commands, eject is sent whatever the disc reader model is.
        /// </summary>
        public void DiscEject()
        {
            Disc.Eject();
        }

        public void DiscLock()
        {
            if (SupportsDiscCommands)
            {
                Disc.Lock();
            }
        }

        public void DiscSafeClose()
        {
            if (SupportsDiscCommands)
            {
                Disc.SafeClose();
            }
        }

        public void DiscUnlock()
        {
            if (SupportsDiscCommands)
            {
                Disc.Unlock();
            }
        }

        /// <summary>
        /// Queues a download of remote orders only when the database settings hold a
        /// SelvaLorAccountCode. It runs at server startup and every 15 minutes on the server.
        /// </summary>
        public void EnqueueDownloadOrdersJob()
        {
            var settings = GetDatabaseSettings();
            if (settings.SelvaLorAccountCode.HasContent())
            {
                DownloadOrdersJobProcessor.Enqueue(new DownloadOrdersJob());
            }
        }

        /// <summary>
        /// Publishes catalogue data for client machines. Optional background and frame preparation
        /// jobs run first. Then a relay job exports the data into a temporary folder, stores each
        /// file under its hash name, writes Index.xml listing name, folder and hash, refreshes
        /// Data.zip and renews LastSynchronizationKey so polling clients notice. With withMessage
        /// the jobs run in a modal progress window followed by a confirmation; otherwise they are
        /// queued in the background.
        /// </summary>
        public void EnqueueExportDataForLocalClients(bool withMessage = true)
        {
            var jobs = new List<Job>();
            // A null session makes GetSettings read the database settings without a caller-owned
            // unit of work.
            var settings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings((Session)null);
            if (settings.HasToPrepareBackgrounds)
            {
                jobs.Add(new PrepareProductBackgroundsJob());
            }

            if (settings.HasToPrepareFrames)
            {
                jobs.Add(new PrepareProductFramesJob());
            }

            // Qualanex builds never build the full Data.zip; they get an empty Data.zip instead,
            // in the else branch below.
            var createFile = true;
            if (DiLandApp.Core.SystemSettings.IsQualanex)
            {
                createFile = false;
            }

            // The body runs later, inside the job processor. TemporaryContext owns the temporary
            // folder and file and removes them when disposed, after Data.zip has been moved out.
            var job = new RelayJob(() =>
                {
                    using (var temporaryContext = new TemporaryContext())
                    {
                        var temporaryDirectory = temporaryContext.GetDirectory();
                        // This first export writes loose files for the hashed index and leaves
                        // external files out.
                        var exportDataJob = new ExportDataJob(temporaryDirectory)
                        {
                            ExportExternalFiles = false,
                            ProductLibrary = "DILAND",
                            ExportDiLandOutputProfile = true
                        };
                        var jobExecution = exportDataJob.Execute();
                        if (jobExecution.Succedeed)
                        {
                            var exportDataJobResult = jobExecution.CastJobResult<ExportDataJobResult>();

                            var filesDirectory = DiLandRepository.Current.ExportDataToClientsDirectory;
                            var indexDocumentRoot = new XElement("Index");
                            foreach (var sourceFile in Directory.GetFiles(temporaryDirectory.FullName, "*.*", SearchOption.AllDirectories).Select(x => { return new FileInfoEx(x); }))
                            {
                                sourceFile.Hash();
                                var relativePath = "";
                                if (sourceFile.Parent.FullName != temporaryDirectory.FullName)
                                {
                                    relativePath = sourceFile.Parent.Name;
                                }
                            }
                            // Every file found under the temporary folder is added to the job
                            // result, so files written to disk by the export are indexed even if
                            // the job did not report them.
                            foreach (var sourceFile in Directory.GetFiles(temporaryDirectory.FullName, "*.*", SearchOption.AllDirectories).Select(x => { return new FileInfoEx(x); }))
                            {
                                exportDataJobResult.Files.Add(new ExportDataJobFileInfo(sourceFile.FullName));
                            }
                            foreach (var exportDataJobFileInfo in exportDataJobResult.Files)
                            {
                                try
                                {
                                    var file = exportDataJobFileInfo.File;
                                    // When a smaller TinyFile variant exists, it is copied and
                                    // hashed in place of the full file, while the index still
                                    // records the full file's name.
                                    var fileToCopy = exportDataJobFileInfo.TinyFile ?? exportDataJobFileInfo.File;
                                    if (!fileToCopy.Exists)
                                    {
                                        continue;
                                    }

                                    var hash = fileToCopy.Hash();
                                    // Only one folder level is recorded. A file in temp\A\B gets
                                    // Directory "B", and a file directly in the temporary folder
                                    // gets an empty Directory.
                                    var relativePath = "";
                                    if (file.Parent.FullName != temporaryDirectory.FullName)
                                    {
                                        relativePath = file.Parent.Name;
                                    }

                                    // The content hash is the stored file name, so identical
                                    // content is stored once and a hash that already exists is not
                                    // copied again.
                                    var filesFile = filesDirectory.GetChildFile(hash);
                                    if (!filesFile.Exists)
                                    {
                                        fileToCopy.CopyThroughtTo(filesFile.FullName);
                                    }

                                    var fileElement = new XElement
                                        ("File",
                                         new XAttribute("Name", file.Name),
                                         new XAttribute("Directory", relativePath),
                                         new XAttribute("Hash", hash));
                                    indexDocumentRoot.Add(fileElement);
                                }
                                catch (Exception exception)
                                {
                                    Logger.Error(exportDataJobFileInfo.File.FullName, exception);
                                }
                            }
                            // Index.xml is written while holding
                            // LocalDiLandServer.IndexFileSyncObject, so it is never saved at the
                            // same time as other code that takes the same lock.
                            lock (LocalDiLandServer.IndexFileSyncObject)
                            {
                                indexDocumentRoot.Save(filesDirectory.GetChildFile("Index.xml").FullName);
                            }
                        }
                        // This step runs whether or not the first export succeeded. The second
                        // export writes a single archive file and keeps the job's default
                        // external-file behaviour.
                        if (createFile)
                        {
                            var temporaryFile = temporaryContext.GetFile();
                            var exportDataJob1 = new ExportDataJob(temporaryFile)
                                {
                                    ProductLibrary = "DILAND",
                                    ExportDiLandOutputProfile = true
                                };
                            var jobExecution1 = exportDataJob1.Execute();
                            if (jobExecution1.Succedeed)
                            {
                                // Data.zip is replaced under a lock on the Server object, and
                                // MoveTo is given true to overwrite the previous archive.
                                lock (Server)
                                {
                                    var dataFile = DiLandRepository.Current.Directory.GetChildFile("Data.zip");
                                    temporaryFile.MoveTo(dataFile.FullName, true);
                                }
                            }
                        }
                        else
                        {
                            lock (Server)
                            {
                                var dataFile = DiLandRepository.Current.Directory.GetChildFile("Data.zip");
                                FileUtils.CreateEmptyFile(dataFile.FullName);
                            }
                        }

                        // The key is renewed even when an export failed, so clients still poll and
                        // refresh.
                        UpdateLastSynchronizationKey();
                    }
                });

            jobs.Add(job);
            if (withMessage)
            {
                ExecuteJobWindow.ExecuteJobs(Application.Current.MainWindow, jobs);
                DialogUtils.ShowInformation(Application.Current.MainWindow, LocManager.GetString("S_Config_Settings_EnqueueExportDataForLocalClients_Done"));
            }
            else
            {
                DefaultJobProcessor.Enqueue(jobs);
            }
        }

        /// <summary>
        /// Wakes EventPhotosFileCreator. Its Executed handler, wired in CreateApplicationServices,
        /// then raises NewFilesImported and renews the synchronization key.
        /// </summary>
        public void EnqueueExportPhotos()
        {
            EventPhotosFileCreator.WakeUp();
        }

        /// <summary>
        /// Run once configuration ends; EnqueueDownloadSolnovexOrdersJob does nothing when
        /// SolnovexStoreID is empty.
        /// </summary>
        public void EnqueueOperationsAfterSettings()
        {
            EnqueueDownloadSolnovexOrdersJob(); // quest'operazione è indotta dalla presenza dell'IDNegozio al termine della configurazione
        }

        /// <summary>
        /// Refreshes the local events cache in the low-priority queue, and only when an events
        /// directory is configured. Servers repeat it every five minutes.
        /// </summary>
        public void EnqueueUpdateEventsCache()
        {
            var eventsDirectory = GetEventsDirectory();
            if (eventsDirectory != null)
            {
                var job = new PrepareEventsCacheJob(eventsDirectory.FullName, FileSystemEntries.LocalEventsCacheDirectory.FullName) {Logger = LogManager.GetLogger("UpdateEventsCache")};
                LowPriorityJobProcessor.Enqueue(job);
            }
        }

        /// <summary>
        /// Downloads activations right away only when the online activations file is missing or
        /// forceDownload is set. A failed download is logged. Features are then refreshed from
        /// whatever files exist, and a background download is queued anyway. That download
        /// refreshes features again once it finishes, so with forceDownload two downloads happen.
        /// </summary>
        public void EnsureOnlineActivationsAndRefreshFeatures(bool forceDownload)
        {
            if (!FileSystemEntries.OnlineActivationsFile.Exists || forceDownload)
            {
                try
                {
                    DownloadOnlineActivationsForThisComputer();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
            RefreshFeaturesByCustomerCode();
            DefaultJobProcessor.Enqueue(new RelayJob(DownloadOnlineActivationsForThisComputer));
        }

        /// <summary>
        /// Falls back to the primary screen bounds when no window size came from the command line,
        /// so 1920x1080 bounds give a 1920x1080 size.
        /// </summary>
        public Size GetActualMainWindowSize()
        {
            var size = GetMainWindowSize();
            if (size.IsEmpty)
            {
                var bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                return new Size(bounds.Width, bounds.Height);
            }
            return size;
        }

        /// <summary>
        /// Reads the application id text from its file, with "Standard" as the fallback passed to
        /// ReadAllTextOrDefault.
        /// </summary>
        public string GetApplicationId()
        {
            var file = FileSystemEntries.ApplicationIdFile;

            return file.ReadAllTextOrDefault("Standard");
        }

        /// <summary>
        /// Auto correction uses the plain AutoContrastRgb effect unless the Lanrenex matic
        /// enhancement is supported, in which case the combined Lanrenex variant replaces it.
        /// </summary>
        public ImageCommand GetAutoCorrectionCommand()
        {
            var result = new ImageCommand(ImageEffect.AutoContrastRgb, 1);
            if (SupportsLanrenexMaticEnhance)
            {
                result = new ImageCommand(ImageEffect.AutoContrastRgbWithLanrenexGidRGB, 1);
            }
            return result;
        }

        /// <summary>
        /// Resolves the default burner once through IBurningService, passing a null name, and
        /// reuses it until the exit job closes it.
        /// </summary>
        public Burner GetBurner()
        {
            if (burner == null)
            {
                var burningService = ServiceManager.GetService<IBurningService>();
                burner = burningService.GetBurnerByName(null);
            }
            return burner;
        }

        /// <summary>
        /// The four commands are split by mode. Red-eye with preview goes here; red-eye or auto
        /// correction without preview go to GetDefaultFixedImageCommandsWithoutPreview; auto
        /// correction with preview goes to GetDefaultImageCommands. Red-eye always needs
        /// SupportsLanrenexMaticEnhance, while auto correction does not.
        /// </summary>
        public ICollection<ImageCommand> GetDefaultFixedImageCommands()
        {
            var result = new List<ImageCommand>();
            if (Settings.AutoRedEyeCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithPreview && SupportsLanrenexMaticEnhance)
            {
                result.Add(new ImageCommand(ImageEffect.AutoRedEyeCorrection, 1));
            }
            return result;
        }

        public ICollection<ImageCommand> GetDefaultFixedImageCommandsWithoutPreview()
        {
            var result = new List<ImageCommand>();
            if (Settings.AutoRedEyeCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithoutPreview && SupportsLanrenexMaticEnhance)
            {
                result.Add(new ImageCommand(ImageEffect.AutoRedEyeCorrection, 1));
            }
            // AutoCorrectionMode shares the AutoRedEyeCorrectionMode enum, so the same
            // EnabledWithoutPreview value selects its place among the commands.
            if (DiLandApp.Core.Settings.AutoCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithoutPreview)
            {
                result.Add(GetAutoCorrectionCommand());
            }
            return result;
        }

        public ICollection<ImageCommand> GetDefaultImageCommands()
        {
            var result = new List<ImageCommand>();
            if (DiLandApp.Core.Settings.AutoCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithPreview)
            {
                result.Add(GetAutoCorrectionCommand());
            }
            return result;
        }

        /// <summary>
        /// Returns null when no digital signage settings file URL is configured. Otherwise it
        /// builds lowercase keywords: the skin (or "default"), the two-letter language, the primary
        /// monitor size, and the pair from MathUtils.Simplify joined with "x". With no skin, an
        /// English culture and a 1920x1080 monitor, the first three are default, en and 1920x1080.
        /// </summary>
        public Job GetDownloadFtpServerDigitalSignageJob()
        {
            var remoteUrl = SystemSettings.FtpServerDigitalSignageFtpSettingsFile;
            if (remoteUrl.IsNullOrEmpty())
            {
                return null;
            }
            var cacheDirectory = FileSystemEntries.FtpServerIdleCacheDirectory;
            var destinationDirectory = FileSystemEntries.FtpServerIdleFinalDirectory;
            var keywords = new List<string>();
            keywords.Add(Settings.Skin.OrDefault("Default"));
            keywords.Add(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
            var primaryMonitorSize = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
            keywords.Add(primaryMonitorSize.Width + "x" + primaryMonitorSize.Height);
            keywords.Add(string.Join("x", MathUtils.Simplify(primaryMonitorSize.Width, primaryMonitorSize.Height)));
            return new DownloadFtpServerDigitalSignageJob(remoteUrl, cacheDirectory.FullName, destinationDirectory.FullName, keywords.Select(x => x.ToLower()).ToList());
        }

        /// <summary>
        /// The update source is the Program value in section SDS of SDS_Info.ini next to the
        /// executable. When it is absent no job is built and null is returned, which
        /// EnqueueDownloadUpdate treats as nothing to do.
        /// </summary>
        public Job GetDownloadUpdateJob(DownloadUpdateType updateType)
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            var iniFilePath = Path.Combine(path, "SDS_Info.ini");
            var iniFile = new FileInfoEx(iniFilePath);
            var ini = new IniReader(iniFile.FullName);
            var remoteFilePath = ini.ReadString("SDS", "Program", null);
            if (!string.IsNullOrEmpty(remoteFilePath))
            {
                string label = Settings.SoftwareUpdateLabel;
                return new DownloadUpdateJob(remoteFilePath, Version, updateType, label, path);
            }
            return null;
        }

        /// <summary>
        /// Null means no events directory is configured, and callers such as
        /// EnqueueUpdateEventsCache skip their work.
        /// </summary>
        public DirectoryInfoEx GetEventsDirectory()
        {
            if (!string.IsNullOrEmpty(Settings.EventsDirectory))
            {
                return new DirectoryInfoEx(Settings.EventsDirectory, false);
            }
            return null;
        }

        /// <summary>
        /// Home clients load fonts from the fonts folder. The trailing backslash is added so the
        /// folder URI names the folder itself when WPF enumerates font families. Other
        /// installations take the fonts the product defines.
        /// </summary>
        public List<System.Windows.Media.FontFamily> GetFontFamilies(Product product)
        {
            if (SystemSettings.IsHomeClient)
            {
                return System.Windows.Media.Fonts.GetFontFamilies(new Uri(FileSystemEntries.FontsDirectory.FullName.EnsureSuffix(@"\")).AbsoluteUri).ToList();
            }
            return product.GetFontFamilies();
        }

        /// <summary>
        /// Tries logos in priority order: custom, special, the skin's Logo.png when a skin is set,
        /// then the default. The first file that exists and loads is returned. A load error is
        /// logged and the next candidate is tried, and null is returned when none works.
        /// </summary>
        public BitmapImage GetLogo()
        {
            var files = new List<FileInfoEx>();
            files.Add(FileSystemEntries.CustomLogoFile);
            files.Add(FileSystemEntries.SpecialLogoFile);
            if (Settings.Skin.HasContent())
            {
                var file = FileSystemEntries.SkinsDirectory.GetChildDirectory(Settings.Skin).GetChildFile("Logo.png");
                files.Add(file);
            }
            files.Add(FileSystemEntries.DefaultLogoFile);
            foreach (var file in files)
            {
                try
                {
                    if (file.Exists)
                    {
                        return file == null ? null : file.FullName.GetBitmapImage(true);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
            return null;
        }

        /// <summary>
        /// A machine group set locally overrides the one in the system configuration.
        /// HasToPingAndUploadStats uses the result to decide whether stats are sent.
        /// </summary>
        public string GetMachineGroup()
        {
            return Settings.MachineGroup.OrDefault(SystemSettings.MachineGroup);
        }

        /// <summary>
        /// An explicit size needs both command-line dimensions to be positive. Otherwise Size.Empty
        /// is returned, which ShowFullScreen and GetActualMainWindowSize read as no fixed size.
        /// </summary>
        public virtual Size GetMainWindowSize()
        {
            if ((CommandLineArgs.WindowWidth > 0) && (CommandLineArgs.WindowHeight > 0))
            {
                return new Size(CommandLineArgs.WindowWidth, CommandLineArgs.WindowHeight);
            }
            return Size.Empty;
        }
        
        public Proxies GetProxies()
        {
            return ProxyManager.GetProxies();
        }

        /// <summary>
        /// Opens the LocalMachine hive in the view that matches the OS bitness, so a 32-bit process
        /// on 64-bit Windows reads the 64-bit key instead of the redirected one. A missing key or
        /// value yields defaultValue.
        /// </summary>
        public string GetReadOnlyRegistryValue(string name, string defaultValue)
        {
            var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32);
            using (var key = registryKey.OpenSubKey(@"SOFTWARE\Northwind Labs\DiLand 2", false))
            {
                if (key != null)
                {
                    return key.GetValue(name, defaultValue).ToString();
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the next configured shutdown strictly after now, or null. At 23:10 with a daily
        /// time of 22:30, today's slot has passed, so tomorrow's 22:30 is returned.
        /// </summary>
        public DateTime? GetShutdownDateTime()
        {
            var now = DateTime.Now;
            var result = GetNextShutdownDateTime(now);
            if (result.HasValue && result.Value > now)
            {
                return result;
            }
            return null;
        }

        public virtual FrameworkElement GetSlideshowView(int slideshowMonitorId, Display display)
        {
            return null;
        }

        /// <summary>
        /// Returns the English license text shipped next to the executable, or null when that file
        /// is absent.
        /// </summary>
        public string GetSoftwareLicenseContent()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseEnglish.txt");
            if (File.Exists(file))
            {
                return File.ReadAllText(file);
            }
            return null;
        }

        /// <summary>
        /// Chooses the Wi-Fi source in priority order: the Qualanex setting, the LanleDor network
        /// name, the Standard-mode settings, and finally the hosted network manager. The first two
        /// report an empty password.
        /// </summary>
        public WiFiDetails GetWiFiDetails()
        {
            var result = new WiFiDetails();
            if (SystemSettings.IsQualanex)
            {
                result.SSID = DiLandApp.Core.Settings.QualanexWiFiName;
                result.Password = string.Empty;
            }
            else if (LanleDor != null)
            {
                result.SSID = LanleDor.GetWifiNetworkName();
                result.Password = string.Empty;
            }
            else if (Settings.WiFiMode == WiFiMode.Standard)
            {
                result.SSID = DiLandApp.Core.Settings.WiFiName;
                result.Password = DiLandApp.Core.Settings.WiFiPassword;
            }
            else
            {
                var hostedNetworkManager = new WlanHostedNetworkManager();
                result.SSID = hostedNetworkManager.SSID;
                result.Password = hostedNetworkManager.Password;
            }
            return result;
        }
        
        /// <summary>
        /// Gathers IPv4 unicast addresses, wireless adapters first and then Ethernet. A configured
        /// WiFiIpAddress that is actually present wins; in AdHoc mode the two fixed hosted-network
        /// host addresses listed below come next. Otherwise the first address starting with "10.0"
        /// is taken, then "192.168", then any address, or null when there are none. A link-local
        /// wireless address therefore loses to a 10.0 Ethernet address.
        /// </summary>
        public string GetWifiIp()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            var wifiInterfaces = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            var ethernetInterfaces = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            var orderedInterfaces = new List<NetworkInterface>();
            orderedInterfaces.AddRange(wifiInterfaces);
            orderedInterfaces.AddRange(ethernetInterfaces);

            var ips = new List<string>();
            foreach (var ni in orderedInterfaces)
            {
                foreach (var ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ips.Add(ip.Address.ToString());
                    }
                }
            }
                
            var wifiIp = Settings.WiFiIpAddress;
            if (!string.IsNullOrEmpty(wifiIp) && ips.Contains(wifiIp))
            {
                return wifiIp;
            }
            if (Settings.WiFiMode == WiFiMode.AdHoc)
            {
                foreach (var ip in new[] {"192.168.173.1", "192.168.137.1"})
                {
                    if (ips.Contains(ip))
                    {
                        return ip;
                    }
                }
            }
            return ips.FirstOrDefault(x => x.StartsWith("10.0")) ?? ips.FirstOrDefault(x => x.StartsWith("192.168")) ?? ips.FirstOrDefault();
        }

        /// <summary>
        /// Home clients never check. Otherwise activation is verified only when checking is enabled
        /// and the license is not a demo, and a failed verification asks the UI to show the
        /// activation prompt.
        /// </summary>
        public bool HasToDisplayCheckActivation()
        {
            if (DiLandApp.Core.SystemSettings.IsHomeClient)
            {
                return false;
            }
            if (CanCheckActivation && !DiLandApp.Core.LicensedFeatures.Demo)
            {
                var licenseManager = CreateLicenseManager();
                if (!licenseManager.VerifyActivation())
                {
                    return true;
                }
            }
            return false;
        }
        
        public virtual bool HasToShowCustomerMonitors()
        {
            return false;
        }

        /// <summary>
        /// Verification applies only to non-demo server installations, never to home clients or
        /// client machines.
        /// </summary>
        public bool HasToVerifyOutputProfileAvailability()
        {
            if (DiLandApp.Core.SystemSettings.IsHomeClient)
            {
                return false;
            }
            if (!DiLandRepository.Current.IsServer)
            {
                return false;
            }
            return !DiLandApp.Core.LicensedFeatures.Demo;
        }

        /// <summary>
        /// The shell is killed only when the app runs as the Windows shell, in full screen, on
        /// Vista or later, and an explorer process exists. Any unmet condition leaves the shell
        /// running.
        /// </summary>
        public void KillExplorer()
        {
            if (!Settings.RunAsWindowsShell)
            {
                return;
            }
            if (!ShowFullScreen)
            {
                return;
            }
            if (!CommonUtils.IsWindowsVistaOrLater)
            {
                return;
            }
            var explorerProcess = Process.GetProcesses().FirstOrDefault(pp => pp.ProcessName == "explorer");
            if (explorerProcess == null)
            {
                return;
            }
            // taskkill with /f and /im stops every process named explorer.exe. The flag is set
            // without waiting for taskkill to finish.
            var psInfo = new ProcessStartInfo("taskkill.exe", "/f /im explorer.exe")
                {
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                };
            Process.Start(psInfo);
            isExplorerKilled = true;
        }

        /// <summary>
        /// F8 is a global recovery key that moves the mouse pointer back to the middle of the
        /// primary screen.
        /// </summary>
        public void OnGlobalKeyDown(Key key)
        {
            if (key == Key.F8)
            {
                CenterCursorOnPrimaryScreen();
            }
        }

        /// <summary>
        /// Points empty photo and events directory settings at the demo folders when those exist.
        /// Values already set are kept, and the settings are saved in every case.
        /// </summary>
        public void PrepareDemoConfiguration()
        {
            if (FileSystemEntries.DemoPhotosDirectory.Exists && string.IsNullOrEmpty(Settings.FavoriteDirectorySource1))
            {
                Settings.FavoriteDirectorySource1 = FileSystemEntries.DemoPhotosDirectory.FullName;
            }
            if (FileSystemEntries.DemoEventsDirectory.Exists && string.IsNullOrEmpty(Settings.EventsDirectory))
            {
                Settings.EventsDirectory = FileSystemEntries.DemoEventsDirectory.FullName;
            }
            Settings.Save();
        }

        /// <summary>
        /// Prints when the setting asks for envelopes or when the caller forces it. Printing errors
        /// are logged and not rethrown, so order processing that triggered it continues.
        /// </summary>
        public void PrintOrderEnvelope(Order order, bool forcePrint = false)
        {
            try
            {
                if (Settings.PrintOrderEnvelope || forcePrint)
                {
                    var receiptParameters = CreateReceiptParameters();
                    var printer = CreateReceiptPrinter();
                    printer.PrintOrderEnvelopeReceipt(receiptParameters, order.ToReceiptElement(DiLandApp.Core.Settings.ReceiptLanguage));
                }

            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error(exception);
            }
        }

        /// <summary>
        /// Prints the order summary as a confirmation when PrintReceiptOnProcessConfirmation is
        /// enabled, using the standard receipt printer. Errors are only logged.
        /// </summary>
        public void PrintOrderProcessConfirmationReceipt(Order order, decimal price)
        {
            try
            {
                var language = DiLandApp.Core.Settings.ReceiptLanguage;

                if (Settings.PrintReceiptOnProcessConfirmation)
                {
                    var receiptParameters = CreateReceiptParameters();
                    var printer = CreateReceiptPrinter();
                    printer.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
                }
            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error(exception);
            }
        }

        /// <summary>
        /// Needs only a configured unlock printer string. That string builds a separate printer
        /// through CreateReceiptPrinterFromString, and UnlockOrderReceiptFooter replaces the footer
        /// when it has content.
        /// </summary>
        public void PrintOrderProcessUnlockBarcodeReceipt(Order order)
        {
            try
            {
                var language = DiLandApp.Core.Settings.ReceiptLanguage;
                if (Settings.UnlockOrderReceiptPrinter.HasContent())
                {
                    var receiptParameters = CreateReceiptParameters();
                    receiptParameters.Footer = DiLandApp.Core.Settings.UnlockOrderReceiptFooter.OrDefault(receiptParameters.Footer);
                    var printer = CreateReceiptPrinterFromString(Settings.UnlockOrderReceiptPrinter);
                    printer.PrintOrderProcessUnlockBarcodeReceipt(receiptParameters, order.ToReceiptElement(language));
                }
            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error(exception);
            }
        }

        /// <summary>
        /// Same printer and footer handling as the barcode receipt, but it also needs
        /// PrintUnlockOrderReceipt and passes the price through to the receipt.
        /// </summary>
        public void PrintOrderProcessUnlockCodeReceipt(Order order, decimal price)
        {
            try
            {
                var language = DiLandApp.Core.Settings.ReceiptLanguage;
                if (Settings.PrintUnlockOrderReceipt && Settings.UnlockOrderReceiptPrinter.HasContent())
                {
                    var receiptParameters = CreateReceiptParameters();
                    receiptParameters.Footer = DiLandApp.Core.Settings.UnlockOrderReceiptFooter.OrDefault(receiptParameters.Footer);
                    var printer = CreateReceiptPrinterFromString(Settings.UnlockOrderReceiptPrinter);
                    printer.PrintOrderProcessUnlockCodeReceipt(receiptParameters, order.ToReceiptElement(language), price);
                }

            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error(exception);
            }
        }

        /// <summary>
        /// The customer and shop flags each print the same summary, so with both on the receipt
        /// prints twice. Saving an image copy to a folder depends only on
        /// SaveReceiptsInThisDirectory, not on the print flags.
        /// </summary>
        public void PrintOrderSummaryReceipt(Order order)
        {
            try
            {
                var language = DiLandApp.Core.Settings.ReceiptLanguage;

                var receiptParameters = CreateReceiptParameters();
                if (Settings.PrintReceipt || Settings.PrintShopReceipt)
                {
                    var printer = CreateReceiptPrinter();
                    if (Settings.PrintReceipt)
                    {
                        printer.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
                    }
                    if (Settings.PrintShopReceipt)
                    {
                        printer.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
                    }
                }
                if (!string.IsNullOrEmpty(DiLandApp.Core.Settings.SaveReceiptsInThisDirectory))
                {
                    SaveOrderSummaryReceiptFile(order);
                }
            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error(exception);
            }
        }

        /// <summary>
        /// Reloads the output profiles in a new unit of work and passes them to the printer queue
        /// registry. The lock keeps concurrent callers from refreshing at the same time.
        /// </summary>
        public void RefreshPrinterQueuePrinterRegistry()
        {
            if (SkipRefreshPrinterQueuePrinterRegistry)
            {
                return;
            }
            lock (refreshPrinterQueuePrinterRegistrySyncObject)
            {
                using (var session = new UnitOfWork())
                {
                    var outputProfiles = DomainHelper.GetOutputProfiles(session);
                    PrinterQueuePrinterRegistry.Instance.RefreshPrinters(outputProfiles);
                }
            }
        }

        /// <summary>
        /// Runs the admin tools executable hidden and blocks until it exits. The tool reports
        /// errors through a .txt file with the executable's name. The stale file is deleted first,
        /// so only this run's output is read, and it is deleted again after reading. The result is
        /// empty when the tool is missing, writes no file, or anything throws.
        /// </summary>
        public string RunAdminTools(string arguments)
        {
            var result = string.Empty;
            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory;
                var adminToolsFilePath = Path.Combine(path, "ValnoRa.DiLand.AdminTools.exe");
                if (File.Exists(adminToolsFilePath))
                {
                    var errorFile = new FileInfoEx(adminToolsFilePath).GetFileWithChangedExtension(".txt");
                    errorFile.SafeDelete();

                    var psInfo = new ProcessStartInfo(adminToolsFilePath)
                    {
                        Arguments = arguments,
                        CreateNoWindow = true,
                        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    };
                    var process = Process.Start(psInfo);
                    process.WaitForExit();

                    if (errorFile.Exists)
                    {
                        result = errorFile.ReadAllText();
                        errorFile.SafeDelete();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            return result;
        }

        /// <summary>
        /// Writes an XML summary named after the order number, so order 57 becomes 57.xml in the
        /// given directory. Failures are logged and not thrown.
        /// </summary>
        public void SaveOrderSummaryXmlReceiptFile(Order order, string directory)
        {
            try
            {
                var xml = new XElement("Order");
                var id = Convert.ToString(order.Number);
                var fileName = Path.ChangeExtension(Path.Combine(directory, id), ".xml");

                // A fresh NumberFormatInfo keeps the invariant group separator, so "N" with two
                // decimals turns 1234.5 into 1,234.50 whatever the machine culture is.
                var numberFormatInfo = new NumberFormatInfo
                    {
                        NumberDecimalDigits = 2,
                        NumberDecimalSeparator = "."
                    };
                xml.Add(new XElement("ID", id));
                xml.Add(new XElement("Status", 0));
                xml.Add(new XElement("SubTotal", order.PriceWithoutVat.ToString("N", numberFormatInfo)));
                xml.Add(new XElement("Tax", order.VatAmount.ToString("N", numberFormatInfo)));
                xml.Add(new XElement("Total", order.Price.ToString("N", numberFormatInfo)));
                var services = new XElement("Services", new XElement("Service", 10));
                xml.Add(new XElement("Services", services));
                xml.Save(fileName);
            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error("SaveOrderSummaryXmlReceiptFile", exception);
            }
        }

        /// <summary>
        /// On the first call the current culture is kept as SystemCultureInfo, so an empty name
        /// later restores it. The chosen culture is applied through CommonUtils.SetDefaultCulture
        /// and then on the UI thread through the dispatcher, or on the calling thread before a main
        /// window exists. An unknown culture name is logged and leaves the culture unchanged.
        /// </summary>
        public void SetCultureInfo(string cultureToSet)
        {
            try
            {
                CultureInfo ci = null;
                if (SystemCultureInfo == null)
                {
                    SystemCultureInfo = CultureInfo.CurrentCulture;
                }
                if (cultureToSet.IsNullOrEmpty())
                {
                    ci = SystemCultureInfo;
                }
                else
                {
                    ci = new CultureInfo(cultureToSet);
                    // Culture names ending in -CH or -UA get their currency symbol replaced on the
                    // new CultureInfo instance.
                    if (ci.Name.EndsWith("-CH"))
                    {
                        ci.NumberFormat.CurrencySymbol = "CHF";
                    }
                    else if (ci.Name.EndsWith("-UA"))
                    {
                        ci.NumberFormat.CurrencySymbol = " UAH";
                    }
                }
                CommonUtils.SetDefaultCulture(ci);
                var mainWindow = Application.Current.MainWindow;
                if (mainWindow == null)
                {
                    Thread.CurrentThread.CurrentCulture = ci;
                    return;
                }
                mainWindow.Dispatcher.Invoke((Action) delegate
                    {
                        Thread.CurrentThread.CurrentCulture = ci;
                    });
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Writes AutoRun true or false in the Default section of the starter ini, so the next
        /// launch by the starter follows the chosen run mode.
        /// </summary>
        public void SetRunMode(AppRunMode runMode)
        {
            var ini = GetStarterConfig();
            ini.Write("Default", "AutoRun", runMode == AppRunMode.Auto);
        }

        public virtual bool ShowMainWindowBorder()
        {
            return true;
        }

        /// <summary>
        /// Restarts the shell from the Windows folder, and only when KillExplorer stopped it
        /// earlier in this session.
        /// </summary>
        public void StartExplorer()
        {
            if (isExplorerKilled)
            {
                var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                var psInfo = new ProcessStartInfo(fileName)
                {
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                };
                Process.Start(psInfo);
                isExplorerKilled = false;
            }
        }

        public virtual bool SupportsTimeoutInNormalFlow()
        {
            return false;
        }
        
        /// <summary>
        /// Unlike the order receipt methods, a failure is logged and then rethrown, so the caller
        /// can show the printer error.
        /// </summary>
        public void TestReceiptPrinter()
        {
            try
            {
                var receiptParameters = CreateReceiptParameters();
                var printer = CreateReceiptPrinter();
                printer.PrintTestReceipt(receiptParameters);
            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error(exception);
                throw;
            }
        }

        /// <summary>
        /// If neuro.lic is missing beside the executable but present in the shared folder under
        /// CommonApplicationData, it is copied back first. Bio licensing is queried only when
        /// NCore.dll is present, and any error counts as unlicensed. The finally block always
        /// passes the result on to PassportPhotoProduct.
        /// </summary>
        public void UpdateIsBioLicensed()
        {
            try
            {
                try
                {
                    string sourceLicenseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "neuro.lic");
                    string destinationDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Labs", "Shared");
                    var destinationDirectoryInfo = new DirectoryInfoEx(destinationDirectory, true);
                    FileInfoEx destinationLicenseFile = destinationDirectoryInfo.GetChildFile("neuro.lic");
                    if (!File.Exists(sourceLicenseFile) && destinationLicenseFile.Exists)
                    {
                        destinationLicenseFile.CopyTo(sourceLicenseFile, true);
                    }

                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NCore.dll")))
                    {
                        ValnoRa.Bio.Bio.ObtainComponents();
                        IsBioLicensed = ValnoRa.Bio.Bio.Licensed;
                    }
                    else
                    {
                        IsBioLicensed = false;
                    }
                }
                catch (Exception exception)
                {
                    IsBioLicensed = false;
                    Logger.Error(exception);
                }
                if (IsBioLicensed)
                {
                    Logger.Info("BIO con licenza");
                }
                else
                {
                    Logger.Info("BIO senza licenza");
                }
            }
            finally
            {
                PassportPhotoProduct.IsBioLicensed = IsBioLicensed;
            }
        }

        /// <summary>
        /// Appends the order's transaction to a daily file named Financial_ followed by the order
        /// date in yyyyMMdd form. A new file gets a root carrying the LanleDor machine name, type
        /// and model. The whole document is rewritten and logged on each call, and LanleDor must be
        /// set.
        /// </summary>
        public void UpdateKisFinancials(object orderKey)
        {
            using (var session = new Session())
            {
                var order = session.GetObjectByKey<Order>(orderKey);
                var financialStatisticsDirectory = new DirectoryInfoEx(@"E:\KisStaticConfigurations\Telemetry", true);
                var financialStatisticsFileName = string.Format("Financial_{0:yyyyMMdd}.xml", order.Date);
                var financialStatisticsFile = financialStatisticsDirectory.GetChildFile(financialStatisticsFileName);
                var informations = LanleDor.GetInformations();
                XElement financialStatisticsElement;
                if (financialStatisticsFile.Exists)
                {
                    financialStatisticsElement = XElement.Load(financialStatisticsFile.FullName);
                }
                else
                {
                    financialStatisticsElement = new XElement("FinancialStatistics");
                    financialStatisticsElement.Add(new XAttribute("name", informations.MachineName.OrDefault("")));
                    financialStatisticsElement.Add(new XAttribute("type", informations.MachineType.OrDefault("")));
                    financialStatisticsElement.Add(new XAttribute("model", informations.MachineModel.OrDefault("")));
                }
                financialStatisticsElement.Add(order.GetKisTransactionElement());
                financialStatisticsElement.Save(financialStatisticsFile.FullName);
                LogManager.GetLogger("KisFinancialStatistics").Info(financialStatisticsElement.ToString());
            }
        }

        /// <summary>
        /// A new random key tells polling clients that the server data changed; only inequality
        /// with the previous key matters.
        /// </summary>
        public void UpdateLastSynchronizationKey()
        {
            LastSynchronizationKey = Guid.NewGuid();
        }

        /// <summary>
        /// The code is written into a temporary properties file so that
        /// LocalFileDiLandLicenseProvider can verify it like a stored license. Only a valid code is
        /// saved to the license settings and registered on all hardware keys. The temporary file
        /// goes away with its context.
        /// </summary>
        public bool VerifyAndSaveActivationCode(string activationCode)
        {
            var licenseManager = CreateLicenseManager();
            using (var temporaryContext = new TemporaryContext())
            {
                var propertiesFile = temporaryContext.GetFile();
                var props = new Props();
                props.SetProperty("ActivationCode", activationCode);
                props.Save(propertiesFile.FullName);
                var provider = new LocalFileDiLandLicenseProvider(propertiesFile.FullName);
                if (licenseManager.VerifyLicenseProvider(provider))
                {
                    DiLandApp.Core.LicenseSettings.ActivationCode = activationCode;
                    DiLandApp.Core.LicenseSettings.Save();
                    HardwareKeyUtils.RegisterActivationCodeToAllHardwareKeys(activationCode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Client-side poll, run every five seconds. NewFilesImported is raised whenever the server
        /// key differs from the last one seen, and the new key is stored afterwards.
        /// </summary>
        public void VerifyLastSynchronizationKey()
        {
            var serverLastSynchronizationKey = Server.GetLastSynchronizationKey();
            if (!remoteLastSynchronizationKey.Equals(serverLastSynchronizationKey))
            {
                OnNewFilesImported();
            }
            remoteLastSynchronizationKey = serverLastSynchronizationKey;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Uses XAML templates when the receipts Xaml folder exists. Otherwise it uses RTF printing
        /// with the configured padding and margin and the WindowsPrinter templates.
        /// </summary>
        internal Receipts.ReceiptPrinters.IReceiptPrinter CreateEnvelopePrinter()
        {
            var printerName = Settings.ReceiptPrinter;
            var receiptsDirectory = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory;

            var xamlDirectory = receiptsDirectory.GetChildDirectory("Xaml", false);
            var language = DiLandApp.Core.Settings.ReceiptLanguage;
            if (xamlDirectory.Exists)
            {
                return new TextPrinterReceiptPrinter(new XamlTextPrinter(printerName), null, xamlDirectory.FullName, 0, language);
            }
            else
            {
                return new TextPrinterReceiptPrinter(new RtfTextPrinter(printerName, Settings.ReceiptRtfPadding), null, receiptsDirectory.GetChildDirectory("WindowsPrinter").FullName, Settings.ReceiptRtfMargin, language);
            }
        }

        /// <summary>
        /// Maps the ReceiptPrinter setting to a printer implementation. Special names choose the
        /// remote server, TicketPrint, the network 80 mm thermal printer, or serial ESC/POS
        /// printers. Any other name is a Windows printer, or the Ixvono ticket channel on
        /// IxvonoQuickLab. Templates come from a matching subfolder of the receipts directory.
        /// </summary>
        internal Receipts.ReceiptPrinters.IReceiptPrinter CreateReceiptPrinter()
        {
            var session = new Session();
            var settings = DiLandApp.Core.Settings;
            var printerName = Settings.ReceiptPrinter;
            var receiptsDirectory = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory;
            var language = GetReceiptLanguage();

            switch (printerName)
            {
                case "Server":
                    // Probes the receipt server's remoting port with a half-second timeout. On
                    // success it returns a remoting proxy to the AppServer object that
                    // CreateDataLayer publishes on server machines. Otherwise it returns an
                    // ExceptionPrinterReceiptPrinter carrying an unreachable-server message
                    // instead of failing here.
                    if (NetUtils.IsConnectionAvailable(DiLandApp.Core.Settings.ReceiptServerName, 19200, TimeSpan.FromSeconds(.5)))
                    {
                        var remoteUrl = TcpChannelUriHelper.GetUri(DiLandApp.Core.Settings.ReceiptServerName, 19200, "AppServer");
                        IDiLandServer remote = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), remoteUrl);
                        return new RemotePrinterReceiptPrinter(remote);
                    }
                    else
                    {
                        return new ExceptionPrinterReceiptPrinter("Server per la stampa degli scontrini non raggiungibile");
                    }
                case "TicketPrint":
                    return new TicketPrintReceiptPrinter();
                // Network ESC/POS printing with templates from the 80EN folder.
                case "80 Thermal Printer":
                    {
                        var printer = new NetworkTextPrinter(settings.ReceiptNetworkPrinterHost, settings.ReceiptNetworkPrinterPort);
                        var directory = receiptsDirectory.GetChildDirectory("80EN");
                        var textFormatter = new EscPosTextFormatter();
                        return new TextPrinterReceiptPrinter(printer, textFormatter, directory.FullName, 0, language);
                    }
                // Serial printers share ESC/POS formatting and read templates from a folder named
                // exactly like the printer setting.
                case "Custom ESC-POS":
                case "Custom ESC-POS 2":
                case "Zebra LP 2824":
                    {
                        var printer = new SerialPortTextPrinter(Settings.ReceiptSerialPortName, Settings.ReceiptSerialPortBaudRate);
                        var directory = receiptsDirectory.GetChildDirectory(printerName);
                        var textFormatter = new EscPosTextFormatter();
                        return new TextPrinterReceiptPrinter(printer, textFormatter, directory.FullName, 0, language);
                    }
                default:
                    // On IxvonoQuickLab, Ixvono printer names send receipts to the default ticket
                    // output channel, found through the session created above.
                    if (SystemSettings.IsIxvonoQuickLab && ReceiptUtils.IsIxvonoPrinter(printerName))
                    {
                        var ticketChannel = DomainHelper.GetDefaultTicketChannel(session);
                        var directory = receiptsDirectory.GetChildDirectory("OutputProfile");
                        return new OutputProfileChannelReceiptPrinter(ticketChannel.Oid, directory.FullName, language);
                    }
                    else
                    {
                        var gdiPlusDirectory = receiptsDirectory.GetChildDirectory("GdiPlus", false);
                        var xamlDirectory = receiptsDirectory.GetChildDirectory("Xaml", false);
                        // XAML is chosen from the settings, not from the folder's presence.
                        // Without it, GdiPlus is used when its template folder exists, and RTF
                        // with zero padding as the last resort.
                        var shouldUseXaml = settings.GetReceiptWindowsPrinterTypeToUse() == ReceiptWindowsPrinterType.Xaml;
                        if (shouldUseXaml)
                        {
                            return new TextPrinterReceiptPrinter(new XamlTextPrinter(printerName), null, xamlDirectory.FullName, 0, language);
                        }
                        else if (gdiPlusDirectory.Exists)
                        {
                            return new TextPrinterReceiptPrinter(new GdiPlusTextPrinter(printerName, settings.ReceiptMarginInMm, settings.ReceiptMaxWidthInMm, settings.ReceiptAdditionalBottomMarginInMm), null, gdiPlusDirectory.FullName, 0, language);
                        }
                        else
                        {
                            return new TextPrinterReceiptPrinter(new RtfTextPrinter(printerName, 0), null, receiptsDirectory.GetChildDirectory("WindowsPrinter").FullName, Settings.ReceiptRtfMargin, language);
                        }
                    }
            }
        }
        
        /// <summary>
        /// Same mapping as CreateReceiptPrinter, but every printer setting is parsed from the
        /// parameters string by FullReceiptPrinter. In the default branch XAML is chosen by folder
        /// presence, and there is no GdiPlus option.
        /// </summary>
        internal Receipts.ReceiptPrinters.IReceiptPrinter CreateReceiptPrinterFromString(string parameters)
        {
            var session = new Session();
            var settings = new FullReceiptPrinter(parameters);
            var printerName = settings.ReceiptPrinter;
            var receiptsDirectory = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory;
            var language = GetReceiptLanguage();

            switch (printerName)
            {
                case "Server":
                    if (NetUtils.IsConnectionAvailable(settings.ReceiptServerName, 19200, TimeSpan.FromSeconds(.5)))
                    {
                        var remoteUrl = TcpChannelUriHelper.GetUri(settings.ReceiptServerName, 19200, "AppServer");
                        IDiLandServer remote = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), remoteUrl);
                        return new RemotePrinterReceiptPrinter(remote);
                    }
                    else
                    {
                        return new ExceptionPrinterReceiptPrinter("Server per la stampa degli scontrini non raggiungibile");
                    }
                case "TicketPrint":
                    return new TicketPrintReceiptPrinter();
                case "80 Thermal Printer":
                    {
                        var printer = new NetworkTextPrinter(settings.ReceiptNetworkPrinterHost, settings.ReceiptNetworkPrinterPort);
                        var directory = receiptsDirectory.GetChildDirectory("80EN");
                        var textFormatter = new EscPosTextFormatter();
                        return new TextPrinterReceiptPrinter(printer, textFormatter, directory.FullName, 0, language);
                    }
                case "Custom ESC-POS":
                case "Custom ESC-POS 2":
                case "Zebra LP 2824":
                    {
                        var printer = new SerialPortTextPrinter(settings.ReceiptSerialPortName, settings.ReceiptSerialPortBaudRate);
                        var directory = receiptsDirectory.GetChildDirectory(printerName);
                        var textFormatter = new EscPosTextFormatter();
                        return new TextPrinterReceiptPrinter(printer, textFormatter, directory.FullName, 0, language);
                    }
                default:
                    if (SystemSettings.IsIxvonoQuickLab && ReceiptUtils.IsIxvonoPrinter(printerName))
                    {
                        var ticketChannel = DomainHelper.GetDefaultTicketChannel(session);
                        var directory = receiptsDirectory.GetChildDirectory("OutputProfile");
                        return new OutputProfileChannelReceiptPrinter(ticketChannel.Oid, directory.FullName, language);
                    }
                    else
                    {
                        var directory = receiptsDirectory.GetChildDirectory("Xaml", false);
                        if (directory.Exists)
                        {
                            return new TextPrinterReceiptPrinter(new XamlTextPrinter(printerName), null, directory.FullName, 0, language);
                        }
                        else
                        {
                            return new TextPrinterReceiptPrinter(new RtfTextPrinter(printerName, 0), null, receiptsDirectory.GetChildDirectory("WindowsPrinter").FullName, settings.ReceiptRtfMargin, language);
                        }
                    }
            }
        }
        
        #endregion

        #region Protected methods

        protected override void AddApplicationResources(Action<Uri> add)
        {
            add(new Uri(@"/ValnoRa.DiLand.WindowsApp;component/Skins/BaseStyles.xaml", UriKind.Relative));
            add(new Uri(@"/ValnoRa.DiLand.WindowsApp;component/Skins/Default/Skin.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Registers for disposal every service built in CreateApplicationServices, including those
        /// AddWorkers starts only on server machines.
        /// </summary>
        protected override void AddDisposableObjects(Action<IDisposable> add)
        {
            base.AddDisposableObjects(add);
            add(OrderProcessor);
            add(Downloader);
            add(BarcodeScanner);
            add(PreloadDataJobProcessor);
            add(EventPhotosFileCreator);
            add(WebServer);
            add(DownloadOrdersJobProcessor);
            add(BackupExecutor);
            add(PrinterQueue);
            add(OutputProfileVolumeFinder);
            add(PhotoLoader);
            add(OrderTransferer);
            add(OrderImporter);
            add(OrderUploader);
            add(OutputProfileLocalSynchronizer);
            add(OutputProfileRemoteSynchronizer);
            add(Updater);
            add(ShutdownController);
            add(AppleRestartWorker);
        }

        /// <summary>
        /// Exit work, after the base jobs: restart the shell if it was killed, cancel all printer
        /// drivers, save local settings (which also keeps the maintenance bookkeeping), close the
        /// burner, and unlock the disc.
        /// </summary>
        protected override void AddExitJobs(Action<Job> add)
        {
            base.AddExitJobs(add);
            add(new RelayJob(StartExplorer));
            add(new RelayJob(() =>
            {
                PrinterDriverRegistry.CancelAll();
            }));
            add(new RelayJob(() =>
                {
                    if (LocalSettings != null)
                    {
                        LocalSettings.Save();
                    }
                }));
            add(new RelayJob(() =>
                {
                    if (burner != null)
                    {
                        burner.Close();
                        burner = null;
                    }
                }));
            add(new RelayJob(() =>
                {
                    DiscUnlock();
                }));
        }

        /// <summary>
        /// Servers poll importers, synchronizers, the printer registry and watch folders every few
        /// seconds, and run uploads, stats, order downloads and backups on longer periods. Clients
        /// only poll the server's synchronization key. Slideshow notification, activation checks,
        /// WIA import, signage, configuration download and update checks run on every machine.
        /// </summary>
        protected override void AddScheduledJobs(JobScheduler scheduler)
        {
            // Holds the negation of SystemSettings.IsVeryHomeClient, so the five-minute order
            // upload is scheduled only when IsVeryHomeClient is false.
            var isVeryHomeClient = !SystemSettings.IsVeryHomeClient;
            base.AddScheduledJobs(scheduler);
            if (((XpoRepository)DiLandRepository.Current).IsServer)
            {
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(RefreshPrinterQueuePrinterRegistry));
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(OrderImporter.WakeUp));
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(OrderTransferer.WakeUp));
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(() => OutputProfileLocalSynchronizer.WakeUp(false)));
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(VerifyIfThereAreLocalUpdates));
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(2), new RelayJob(ScanWatchFolder));
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(10), new RelayJob(Server.WakeUpOrderProcessor));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new RelayJob(DomainHelper.RefreshOutputProfiles));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(3), new RelayJob(() => OutputProfileLocalSynchronizer.WakeUp(true)));
                if (isVeryHomeClient)
                {
                    scheduler.ScheduleEvery(TimeSpan.FromMinutes(5), new RelayJob(OrderUploader.WakeUp));
                }
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(5), new RelayJob(EnqueueUpdateEventsCache));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new RelayJob(PingAndUploadStatsForPendingStatsToUpload));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(20), new RelayJob(PingAndUploadStats));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(5), new UpdateInTouchServiceJob());
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(1), new RelayJob(EnqueueDownloadSolnovexOrdersJob));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(30), new RelayJob(OutputProfileRemoteSynchronizer.WakeUp));
                scheduler.ScheduleEvery(TimeSpan.FromHours(1), new RelayJob(EnqueueUpdateExternalRepository));
                scheduler.ScheduleEvery(TimeSpan.FromMinutes(15), new RelayJob(EnqueueDownloadOrdersJob));
                AddBackupScheduledJobs(scheduler);
            }
            else
            {
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(VerifyLastSynchronizationKey));
            }
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(OnSlideshowUpdateNotified));
            if (!string.IsNullOrEmpty(Settings.WiaAcquisitionDeviceName))
            {
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(5), new RelayJob(EnqueueImportFilesFromWiaDevice));
            }
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(30), new RelayJob(CheckActivation));
            // Both periods are read in seconds from the read-only settings file.
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(ReadOnlySettings.ImportServerDigitalSignageEverySeconds), new RelayJob(EnqueueImportServerDigitalSignage));
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(ReadOnlySettings.DownloadAndImportConfigurationEverySeconds), new RelayJob(EnqueueDownloadAndImportConfiguration));
            scheduler.ScheduleEvery(TimeSpan.FromMinutes(90), new RelayJob(EnqueueDownloadUpdate));
        }

        /// <summary>
        /// Background startup work. Servers confirm and purge the database, purge logs, backups,
        /// burns and orphan folders, wake the order processor and synchronizers, send the update
        /// ping and queue low-priority reloads. BackupOnStartup wakes the backup executor directly
        /// while the list is being built. Every machine also checks for updates, refreshes printers
        /// and uploads stats.
        /// </summary>
        protected override void AddStartupAsyncJobs(Action<Job> add)
        {
            base.AddStartupAsyncJobs(add);
            if (((XpoRepository)DiLandRepository.Current).IsServer)
            {
                add(new RelayJob(DiLandRepository.Current.ConfirmLastOpenedDatabase));
                add(new RelayJob(DiLandRepository.Current.PurgeDeletedObjects));
                add(new PurgeLogsJob(FileSystemEntries.LogsDirectory.FullName, 15));
                add(new PurgeFilesJob(DiLandRepository.Current.BackupsDirectory.FullName, 15));
                add(new RelayJob(PurgeBurnsDirectory));
                add(new RelayJob(OrderProcessor.WakeUp));
                add(new DeleteOrphanDirectoriesJob());
                add(new RelayJob(() => OutputProfileLocalSynchronizer.WakeUp(true)));
                add(new RelayJob(EnqueueUpdateExternalRepository));
                add(new PurgeDiLandStudioV1ImportedOrdersJob());
                add(new RelayJob(GetUpdateUrl));
                add(new RelayJob(DomainHelper.RefreshOutputProfiles));
                add(new RelayJob(EnqueueDownloadOrdersJob));
                add(new RelayJob(() =>
                    {
                        LowPriorityJobProcessor.Enqueue(new PurgeMultiVersionRepositoryDirectoriesJob(DiLandRepository.Current));
                        LowPriorityJobProcessor.Enqueue(new RelayJob(PhotoLoader.ReloadAllPhotos));
                        LowPriorityJobProcessor.Enqueue(new UpdateInTouchServiceJob());
                    }));
                var settings = GetDatabaseSettings();
                if (settings.BackupOnStartup)
                {
                    BackupExecutor.WakeUp();
                }
                add(new RelayJob(EnqueueDownloadSolnovexOrdersJob));
            }
            add(new RelayJob(EnqueueDownloadUpdate));
            add(new RelayJob(RefreshPrinterQueuePrinterRegistry));
            add(new RelayJob(PingAndUploadStats));
        }

        /// <summary>
        /// Foreground startup work. Servers purge old orders, stats, folders, resources and
        /// acquisitions and update event photos; clients only clear the cached Orders folder. Then
        /// every machine sets up displays, media detection, WPD and bio flags, printer document
        /// pages, logging, the synchronization key, Initialize, the AirPrint stop and the network
        /// setup, in the order listed.
        /// </summary>
        protected override void AddStartupJobs(Action<Job> add)
        {
            base.AddStartupJobs(add);
            // Killing explorer is attempted only when the cursor is hidden, and KillExplorer
            // applies its own further checks.
            if (!Settings.ShowCursor)
            {
                add(new RelayJob(KillExplorer));
            }
            var isVeryHomeClient = !SystemSettings.IsVeryHomeClient;
            add(new RelayJob(SetupProxy));
            var settings = GetDatabaseSettings();
            if (((XpoRepository)DiLandRepository.Current).IsServer)
            {
                // Retention periods are given in days in the database settings.
                var endUserOrderTimeout = TimeSpan.FromDays(settings.NumberOfDaysBeforeOrdersElimination);
                var solnovexOrderTimeout = TimeSpan.FromDays(settings.NumberOfDaysBeforeSolnovexOrdersElimination);
                if (isVeryHomeClient)
                {
                    add(new PurgeOrdersJob(endUserOrderTimeout, solnovexOrderTimeout));
                }
                add(new PurgeStatsJob(TimeSpan.FromDays(10)));
                add(new PurgeOrderMonitoringFoldersJob());
                add(new RelayJob(DomainHelper.EnqueueProcessingOrderEnvelopes));
                add(new PurgeUnusedResourcesJob());
                // A value of zero or less turns off purging of photo acquisitions.
                if (settings.NumberOfDaysBeforePhotoAcquisitionsElimination > 0)
                {
                    add(new PurgeEventPhotoAcquisitionsJob(TimeSpan.FromDays(settings.NumberOfDaysBeforePhotoAcquisitionsElimination)));
                }
                add(new UpdateEventPhotosJob());
                add(new RelayJob(InTouchEvent.Purge));
                add(new RelayJob(OutputProfileFixFee.Initialize));
            }
            else
            {
                add(new RelayJob(() =>
                    {
                        FileSystemEntries.LocalRepositoryCacheDirectory.GetChildDirectory("Orders").SafeDelete();
                    }));
            }
            add(new RelayJob(DisplayHelper.UpdateDisplays));
            add(new RelayJob(Win32Utils.HideCriticalErrors));
            if (HasToShowCustomerMonitors())
            {
                add(new RelayJob(() =>
                {
                    CustomerMonitorManager.ShowCustomerMonitors();
                }));
            }
            if (Settings.CompactEventPhotoNumbersAfterPurge)
            {
                add(new CompactEventPhotoNumbersJob());
            }
            add(new RelayJob(RemovableMediaDetector.Initialize));
            add(new RelayJob(DeleteWindowsXPAutoPlayHandlers));
            add(new RelayJob(UpdateIsWpdSupported));
            add(new RelayJob(UpdateIsBioLicensed));
            add(new RelayJob(InTouchEvent.AddStartKioskSoftware));
            add(new RelayJob(DomainHelper.UpdateIxvonoPrinterQueueDocumentPages));
            add(new RelayJob(DomainHelper.UpdatePrinterDriverPrinterQueueDocumentPages));
            add(new RelayJob(PrinterQueueDocument.PurgeDocuments));
            add(new RelayJob(LogSomeErrors));
            add(new RelayJob(DeleteHPDesignJetLog));
            add(new RelayJob(UpdateLastSynchronizationKey));
            add(new RelayJob(Initialize));
            add(new RelayJob(StopAirPrintService));
            add(new RelayJob(SetNetwork));
        }

        /// <summary>
        /// Servers start the whole set of processing workers. Every machine also runs data
        /// preloading, the downloader and the barcode scanner.
        /// </summary>
        protected override void AddWorkers(Action<IWorker> add)
        {
            base.AddWorkers(add);
            if (((XpoRepository)DiLandRepository.Current).IsServer)
            {
                add(OrderProcessor);
                add(EventPhotosFileCreator);
                add(WebServer);
                add(DownloadOrdersJobProcessor);
                add(BackupExecutor);
                add(PrinterQueue);
                add(OutputProfileVolumeFinder);
                add(PhotoLoader);
                add(OrderTransferer);
                add(OrderImporter);
                add(OrderUploader);
                add(OutputProfileLocalSynchronizer);
                add(OutputProfileRemoteSynchronizer);
                add(Updater);
                add(ShutdownController);
                add(AppleRestartWorker);
            }
            add(PreloadDataJobProcessor);
            add(Downloader);
            add(BarcodeScanner);
        }

        /// <summary>
        /// Builds the worker services and wires their events. It reads FileSystemEntries,
        /// SystemSettings and the database settings, so it relies on the constructor,
        /// CreateBaseApplicationServices and CreateDataLayer having run first. It ends by checking
        /// the database signature and setting up LanleDor and the printer drivers.
        /// </summary>
        protected override void CreateApplicationServices()
        {
            base.CreateApplicationServices();
            var settings = GetDatabaseSettings();
            OrderProcessor = new OrderProcessor
                {
                    Logger = LogManager.GetLogger("OrderProcessor"),
                };
            Downloader = new Downloader
                {
                    Logger = LogManager.GetLogger("Downloader"),
                };
            BarcodeScanner = new BarcodeScanner();
            PreloadDataJobProcessor = new JobProcessor
                {
                    Logger = LogManager.GetLogger("PreloadDataJobProcessor"),
                };
            EventPhotosFileCreator = new EventPhotosFileCreator(new MultiVersionFileDirectory(DiLandRepository.Current.PublicDirectory.GetChildDirectory("Events").FullName))
                {
                    Logger = LogManager.GetLogger("EventPhotosFileCreator"),
                };
            // Each run of the event photo file creator tells listeners about new files and renews
            // the synchronization key, so client machines also refresh.
            EventPhotosFileCreator.Executed +=(sender, e) =>
                {
                    this.OnNewFilesImported();
                    this.UpdateLastSynchronizationKey();
                };
            // WebServer stays null where web serving is not supported.
            if (WebServer.IsSupported)
            {
                WebServer = new WebServer(GetWebSites())
                    {
                        Logger = LogManager.GetLogger("WebServer")
                    };
            }

            BackupExecutor = new BackupExecutor()
                {
                    Logger = LogManager.GetLogger("BackupExecutor"),
                };
            // PrinterQueue is a shared singleton. Its Printing event triggers a printer registry
            // refresh before jobs print.
            PrinterQueue = PrinterQueue.Instance;
            PrinterQueue.Logger = LogManager.GetLogger("PrinterQueue");
            PrinterQueue.Printing += WhenPrinterQueuePrinting;
            DownloadOrdersJobProcessor = new JobProcessor
                {
                    Logger = LogManager.GetLogger("DownloadOrdersJobProcessor"),
                };
            OutputProfileVolumeFinder = new OutputProfileVolumeFinder(TimeSpan.FromSeconds(1))
                {
                    Logger = LogManager.GetLogger("OutputProfileVolumeFinder", LoggerInformation.Private),
                };
            PhotoLoader = new PhotoLoader()
                {
                    Logger = LogManager.GetLogger("PhotoLoader"),
                };
            OrderTransferer = new OrderTransferer()
                {
                    Logger = LogManager.GetLogger("OrderTransferer"),
                };
            // The demo predicate is checked lazily and guards against LicensedFeatures not being
            // set yet, so it is safe before licensing has loaded.
            OrderImporter = new OrderImporter(() => DiLandApp.Core.LicensedFeatures != null && DiLandApp.Core.LicensedFeatures.Demo)
                {
                    Logger = LogManager.GetLogger("OrderImporter"),
                };
            OrderImporter.OrdersImported += WhenOrdersImported;
            // The database setting gives the delay, in minutes, before orders are uploaded
            // automatically.
            OrderUploader = new OrderUploader(TimeSpan.FromMinutes(settings.NumberOfMinutsBeforeOrdersAutoUpload))
                {
                    Logger = LogManager.GetLogger("OrderUploader"),
                };
            OutputProfileLocalSynchronizer = new OutputProfileLocalSynchronizer()
                {
                    Logger = LogManager.GetLogger("OutputProfileLocalSynchronizer"),
                };
            OutputProfileLocalSynchronizer.NewFilesImported += WhenOutputProfileLocalSynchronizerNewFilesImported;
            OutputProfileRemoteSynchronizer = new OutputProfileRemoteSynchronizer()
                {
                    Logger = LogManager.GetLogger("OutputProfileRemoteSynchronizer"),
                };
            Updater = new DefaultUpdater(new Version(DiLandApp.Core.Version), SystemSettings.RemoteVersionFileUrl, FileSystemEntries.UpdateWorkingDirectory.FullName, FileSystemEntries.SoftwareUpdateFile.FullName, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(60))
                {
                    Logger = LogManager.GetLogger("Updater"),
                };
            ShutdownController = new ShutdownController(null)
                {
                    Logger = LogManager.GetLogger("ShutdownController"),
                };
            CustomerMonitorManager = new CustomerMonitorManager();
            // Subscribes to the static Order.OrderProcessed event, so every processed order can
            // get an envelope receipt through WhenOrderProcessed.
            Order.OrderProcessed += WhenOrderProcessed;
            // Keeps the starter ini's Update entry pointing at this installation's update file.
            SetSoftwareUpdateFullPath(FileSystemEntries.SoftwareUpdateFile.FullName);
            // Throws when the database belongs to another installation, which stops the rest of
            // service creation.
            VerifyDatabaseSignature();
            // With LanleDor support, one LanleDor instance backs the payment system, feeds
            // cashback events into LastCashbackAmount and supplies the domain's Kis machine name
            // from its Wi-Fi network name.
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                LanleDor = CreateLanleDor();
                PaymentSystem = new KisPaymentSystem(LanleDor);
                LanleDor.MoneyCashedback += WhenLanleDorMoneyCashedback;
                ValnoRa.DiLand.Library.Domain.DomainGlobal.KisMachineName = LanleDor.GetWifiNetworkName();
            }

            // Runs after LanleDor is created, so the Kis printer driver reuses that instance
            // instead of building a new one.
            RegisterPrinterDrivers();

            if (SystemSettings.IsKis && !CommonUtils.IsWindowsVistaOrLater)
            {
                AppleRestartWorker = new AppleRestartWorker()
                    {
                        Logger = LogManager.GetLogger("AppleRestartWorker"),
                    };
            }
        }

        /// <summary>
        /// Sets up paths and settings before anything else. FileSystemEntries comes first because
        /// every later path derives from it. Imaging, effect and burning services are then
        /// registered, and settings are loaded. Culture is applied from settings, and a forced
        /// system culture, applied second, wins. A missing receipt title defaults to the
        /// application name, and the settings are upgraded. Local, read-only and license settings
        /// follow, then a one-time installation id, and finally the hosted Wi-Fi start.
        /// </summary>
        protected override void CreateBaseApplicationServices()
        {
            base.CreateBaseApplicationServices();
            FileSystemEntries = new AppFileSystemEntries(FileSystem);
            FontHelper.FontsDirectory = FileSystemEntries.FontsDirectory.FullName;
            ServiceManager.AddService(new ValnoRa.Base.AtalasoftTools.AtalasoftDotImageImageEffectService(FileSystemEntries.FiltersDirectory.FullName));
            ServiceManager.AddService(new ValnoRa.Base.AtalasoftTools.AtalasoftDotImageImagingService());
            ServiceManager.AddService(new StarBurnBurningService());
            CommandLineArgs = new AppCommandLineArgs(Environment.GetCommandLineArgs());
            Settings = new AppSettings(FileSystemEntries.SettingsFile.FullName);
            Features = new AppFeatures(SystemSettings.GetProps());
            SetCultureInfo(Settings.CurrentCulture);
            if (SystemSettings.ForceToThisCulture.HasContent())
            {
                SetCultureInfo(SystemSettings.ForceToThisCulture);
            }
            if (!Settings.ReceiptTitle.HasContent())
            {
                Settings.ReceiptTitle = DiLandApp.Core.GetApplicationName();
            }
            Settings.Upgrade();
            LocalSettings = new AppLocalSettings(FileSystemEntries.LocalSettingsFile.FullName);
            ReadOnlySettings = new AppReadOnlySettings(FileSystemEntries.ReadOnlySettingsFile.FullName);
            LicenseSettings = new AppLicenseSettings(FileSystemEntries.LicenseFile.FullName);
            ServiceManager.AddService(new DefaultResourceProviderService(FileSystemEntries.ResourcesDirectory.FullName));
            // The installation id is generated once and saved at once. GetUpdateUrl later hashes
            // it with the machine id and MAC address to identify this installation.
            if (string.IsNullOrEmpty(LocalSettings.InstallationId))
            {
                LocalSettings.InstallationId = Convert.ToString(Guid.NewGuid());
                LocalSettings.Save();
            }
            LanleDorLogger = LogManager.GetLogger("LanleDor");

            // Any error text returned by the Wi-Fi start is ignored here.
            CreateAndStartWiFi(false);
        }

        /// <summary>
        /// Resolves the repository folder and, when it exists, connects DiLandRepository and sets
        /// up Server. Server is a local remoting server on server machines and a remoting proxy on
        /// clients.
        /// </summary>
        protected override bool CreateDataLayer()
        {
            var repository = GetRepository();
            Logger.Info("Collegamento al repository", LogParams.Add("Repository", repository));
            if (Directory.Exists(repository))
            {
                var dfsh = new DiLandRepository(repository, DiLandApp.Core.FileSystemEntries.LocalRepositoryCacheDirectory.FullName);
                dfsh.Logger = LogManager.GetLogger("Repository");
                DiLandRepository.Current = dfsh;
                // Leftover temporary files from earlier runs are removed on every connection.
                ValnoRa.DiLand.Library.Domain.DiLandRepository.Current.TempDirectory.SafeDeleteContent();
                Logger.Info("Repository creato");
                // Evaluated before the auto-restore override, so its bookkeeping (clearing the
                // force flag, recording the maintenance day) always happens.
                var maintainNeeded = HasToExecuteDatabaseMaintenance();
                bool linked = false;

                // Installations that support automatic database restore always connect linked,
                // with maintenance on.
                var forceOnStartup = SystemSettings.SupportsDatabaseAutoRestore;
                if (forceOnStartup)
                {
                    linked = true;
                    maintainNeeded = true;
                }
                ((XpoRepository)DiLandRepository.Current).Connect(maintainNeeded, linked);
                Logger.Info("Connessione eseguita");

                // The server publishes its LocalDiLandServer as the remoting object "AppServer".
                // CustomErrorsModes.Off sends full exception details to remote callers. Clients
                // build a proxy from the connection settings, and TestConnection makes an
                // unreachable server fail here rather than on first use.
                if (((XpoRepository)DiLandRepository.Current).IsServer)
                {
                    Server = new LocalDiLandServer(this);
                    RemotingServices.Marshal((MarshalByRefObject)Server, "AppServer");
                    RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
                }
                else
                {
                    var remoteUri = ((XpoRepository)DiLandRepository.Current).ConnectionSettings.GetAppServerUri();
                    Server = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), remoteUri);
                    Server.TestConnection();
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The base teardown runs even when disconnecting the repository throws.
        /// </summary>
        protected override void DestroyDataLayer()
        {
            try
            {
                ((XpoRepository)DiLandRepository.Current).Disconnect();
            }
            finally
            {
                base.DestroyDataLayer();
            }
        }

        /// <summary>
        /// A configured application name wins; otherwise the subclass supplies its default.
        /// </summary>
        protected override string GetApplicationName()
        {
            if (!string.IsNullOrEmpty(SystemSettings.ApplicationName))
            {
                return SystemSettings.ApplicationName;
            }
            return GetDefaultApplicationName();
        }

        protected abstract string GetDefaultApplicationName();

        protected override Stream GetFileSystemStream()
        {
            return Application.GetResourceStream(new Uri("/ValnoRa.DiLand.WindowsApp;component/FileSystem.xml", UriKind.Relative)).Stream;
        }

        /// <summary>
        /// Collects the name/value pairs sent by GetUpdateUrl. Booleans become "True" or "False",
        /// and dates use the sortable "s" format. Dictionary.Add throws on a repeated key, so an
        /// override must not add a key that is already present.
        /// </summary>
        protected virtual void GetUpdateUrlInformations(Dictionary<string, string> info)
        {
            var settings = GetDatabaseSettings();
            var screenSize = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
            var localSettingsFile = FileSystemEntries.LocalSettingsFile;
            if (string.IsNullOrEmpty(SystemSettings.ApplicationId))
            {
                info.Add("ApplicationId", SystemSettings.LicenseApplicationId);
            }
            else
            {
                info.Add("ApplicationId", SystemSettings.ApplicationId);
            }
            info.Add("Version", Version);
            if (localSettingsFile.Exists)
            {
                // The installation date is taken from the creation time of the local settings
                // file.
                info.Add("InstallationDate", new FileInfo(localSettingsFile.FullName).CreationTime.ToString("s"));
            }
            info.Add("LocalDate", DateTime.Now.ToString("s"));
            info.Add("OSVersion", Environment.OSVersion.ToString());
            info.Add("ProcessorCount", Environment.ProcessorCount.ToString());
            info.Add("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString());
            info.Add("CurrentCulture", Thread.CurrentThread.CurrentCulture.EnglishName);
            info.Add("CurrentUICulture", Thread.CurrentThread.CurrentUICulture.EnglishName);
            info.Add("Screen", screenSize.Width + "x" + screenSize.Height);
            info.Add("Activated", FileSystemEntries.LicenseFile.Exists.ToString());
            info.Add("IsHardwareKeyConnected", HardwareKeyUtils.IsHardwareKeyConnected().ToString());
            info.Add("WiFiMode", DiLandApp.Core.Settings.WiFiMode.ToString());
            info.Add("WiFi", (!string.IsNullOrEmpty(DiLandApp.Core.Settings.WiFiName)).ToString());
            info.Add("PrintReceipt", (DiLandApp.Core.Settings.PrintReceipt || DiLandApp.Core.Settings.PrintShopReceipt).ToString());
            info.Add("BurnRemovableDevices", (settings.BurnRemovableDevicesProductPrice > 0).ToString());
            info.Add("BurnSelectedPhotos", (settings.BurnSelectedPhotosProductPrice > 0).ToString());
            info.Add("ArchiveToUsbSelectedPhotos", (settings.ArchiveToUsbSelectedPhotosProductPrice > 0).ToString());
            info.Add("BurnOnDirectory", (!string.IsNullOrEmpty(DiLandApp.Core.Settings.BurnStorageDirectory)).ToString());
            info.Add("UpdateLabel", Settings.SoftwareUpdateLabel);
            info.Add("ProgramTags", Settings.ProgramTags);
        }

        /// <summary>
        /// Handlers are invoked asynchronously, so the one-second scheduled job never waits on the
        /// slideshow.
        /// </summary>
        protected virtual void OnSlideshowUpdateNotified()
        {
            if (SlideshowUpdateNotified != null)
            {
                ValnoRa.Base.Utils.DelegateUtils.InvokeAsync(SlideshowUpdateNotified, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Exceptions are also recorded in the domain. A failure while recording is logged and
        /// swallowed so exception reporting itself cannot throw.
        /// </summary>
        protected override void RegisterException(Exception exception)
        {
            base.RegisterException(exception);
            try
            {
                ValnoRa.DiLand.Library.Domain.DomainHelper.RegisterException(exception);
            }
            catch (Exception newException)
            {
                Logger.Error(newException);
            }
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// A positive BackupIntervalInHours schedules periodic backups. A BackupDayTime schedules
        /// the next occurrence: at 18:00 with a backup time of 02:30, today's slot has passed, so
        /// tomorrow's 02:30 is used.
        /// </summary>
        private void AddBackupScheduledJobs(JobScheduler scheduler)
        {
            var settings = GetDatabaseSettings();
            if (settings.BackupIntervalInHours > 0)
            {
                scheduler.ScheduleEvery(TimeSpan.FromHours(settings.BackupIntervalInHours), new RelayJob(BackupExecutor.WakeUp));
            }
            if (!string.IsNullOrEmpty(settings.BackupDayTime))
            {
                var now = DateTime.Now;
                var executionTime = CommonUtils.ParseTime(now, settings.BackupDayTime);
                if (now > executionTime)
                {
                    executionTime = executionTime.AddDays(1);
                }
                scheduler.ScheduleAt(executionTime, new RelayJob(BackupExecutor.WakeUp));
            }
        }

        /// <summary>
        /// Integer halves of the primary screen size: 1920x1080 puts the cursor at 960,540.
        /// </summary>
        private void CenterCursorOnPrimaryScreen()
        {
            var bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            var x = bounds.Width / 2;
            var y = bounds.Height / 2;
            ValnoRa.Base.NativeMethods.SetCursorPos(x, y);
        }

        /// <summary>
        /// Polled every 30 seconds. The event is raised synchronously on the scheduler's thread
        /// each time the check fails.
        /// </summary>
        private void CheckActivation()
        {
            if (HasToDisplayCheckActivation())
            {
                ValnoRa.Base.Utils.DelegateUtils.Invoke(SystemNotActivated, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Copies the four Ixvono feature flags into the static DomainFeatures so domain code sees
        /// the current license. RefreshFeaturesByCustomerCode calls it after Features.Initialize.
        /// </summary>
        private void CopyFeaturesToDomainFeatures()
        {
            DomainFeatures.IxvonoDS820 = Features.IxvonoDS820;
            DomainFeatures.IxvonoPanorama = Features.IxvonoPanorama;
            DomainFeatures.IxvonoFineMatte = Features.IxvonoFineMatte;
            DomainFeatures.IxvonoLuster = Features.IxvonoLuster;
        }

        /// <summary>
        /// Returns a new instance on each call. RegisterPrinterDrivers can therefore create a
        /// second instance when the LanleDor property is null.
        /// </summary>
        private LanleDor.ILanleDor CreateLanleDor()
        {
            return new LanleDor.LanleDor();
        }

        private void DeleteHPDesignJetLog()
        {
            var logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hpldrlgl.lcf");
            FileUtils.SafeDeleteFile(logFile);
        }

        /// <summary>
        /// Only on Windows major version 5 with administrator rights, it removes the MTP media
        /// player autoplay handler. DeleteSubKeyTree throws if that subkey is already gone.
        /// </summary>
        private void DeleteWindowsXPAutoPlayHandlers()
        {
            if (Environment.OSVersion.Version.Major == 5 && CommonUtils.IsAdministrator())
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\DeviceHandlers", true))
                {
                    if (key != null)
                    {
                        key.DeleteSubKeyTree("MTPMediaPlayerHandler");
                    }
                }
            }
        }

        /// <summary>
        /// Exits quietly without a computer code or an internet connection. Otherwise it asks the
        /// activation service for this computer's activation nodes with an 8000 ms timeout, stores
        /// the reply as the online activations file, and recomputes features from it.
        /// </summary>
        private void DownloadOnlineActivationsForThisComputer()
        {
            var licenseManager = CreateLicenseManager();
            var computerCode = licenseManager.GetComputerCode();
            if (computerCode.IsNullOrEmpty())
            {
                return;
            }
            if (!NetUtils.CheckForInternetConnection())
            {
                return;
            }
            var proxies = GetProxies();
            ((WebClientProtocol)proxies.ActivationService).Timeout = 8000;
            var result = proxies.ActivationService.GetActivationNodesByCustomerCodes(computerCode);
            File.WriteAllText(FileSystemEntries.OnlineActivationsFile.FullName, result);
            RefreshFeaturesByCustomerCode();
        }

        /// <summary>
        /// The configured list is split on commas and de-duplicated, so "A,B,A" queues two jobs.
        /// Entries are not trimmed, so "A, B" yields "A" and " B".
        /// </summary>
        private void EnqueueDownloadAndImportConfiguration()
        {
            var configurations = new List<string>();
            if (!string.IsNullOrEmpty(SystemSettings.ConfigurationsToDownloadAndImport))
            {
                configurations.AddRange(SystemSettings.ConfigurationsToDownloadAndImport.Split(','));
            }
            if (configurations.Count > 0)
            {
                foreach (var configuration in configurations.Distinct())
                {
                    var job = new DownloadAndImportConfigurationJob(Downloader, FileSystemEntries.FilesByHashDirectory, configuration);
                    DefaultJobProcessor.Enqueue(job);
                }
            }
        }

        /// <summary>
        /// Queues the FTP digital signage download in the low-priority queue when
        /// GetDownloadFtpServerDigitalSignageJob built one.
        /// </summary>
        private void EnqueueDownloadFtpServerDigitalSignageJob()
        {
            var job = GetDownloadFtpServerDigitalSignageJob();
            if (job != null)
            {
                LowPriorityJobProcessor.Enqueue(job);
            }
        }

        /// <summary>
        /// Without a SolnovexStoreID nothing is queued. Downloaded orders land in the repository's
        /// incoming orders folder for the importer.
        /// </summary>
        private void EnqueueDownloadSolnovexOrdersJob()
        {
            var storeId = Settings.SolnovexStoreID;
            if (storeId.IsNullOrEmpty())
            {
                return;
            }

            LowPriorityJobProcessor.Enqueue(new DownloadOrdersFromSolnovexJob(storeId, DiLandRepository.Current.IncomingOrdersDirectory.FullName));
        }

        /// <summary>
        /// Skipped while SDS_Local.ini has NewDownload set in section SDS. Otherwise an automatic
        /// download-only update job is queued when GetDownloadUpdateJob finds an update source.
        /// </summary>
        private void EnqueueDownloadUpdate()
        {
            var iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDS_Local.ini");
            var localIni = new IniReader(iniPath);
            if (localIni.ReadBoolean("SDS", "NewDownload", false))
            {
                return;
            }
            var job = GetDownloadUpdateJob(DownloadUpdateType.AutoCheckForDownloadOnly);
            if (job != null)
            {
                MultiJobProcessor.Enqueue(null, job);
            }
        }

        /// <summary>
        /// Pulls files from the configured WIA device into the WIA import folder. When a successful
        /// run reports new files, a scan of that folder is queued next.
        /// </summary>
        private void EnqueueImportFilesFromWiaDevice()
        {
            if (!string.IsNullOrEmpty(Settings.WiaAcquisitionDeviceName))
            {
                var job = new ImportFilesFromWiaDeviceJob(Settings.WiaAcquisitionDeviceName, FileSystemEntries.WiaImportedFilesDirectory.FullName, Settings.WiaAcquisitionDeleteFileAfterAcquisition);
                job.Executed += (sender, e) =>
                    {
                        if (e.JobExecution.Succedeed)
                        {
                            var result = e.JobExecution.Result as ImportFilesFromWiaDeviceJobResult;
                            if (result != null && result.HasNewFiles)
                            {
                                EnqueueScanWiaImportedFilesFolder();
                            }
                        }
                    };
                DefaultJobProcessor.Enqueue(job);
            }
        }
        
        /// <summary>
        /// Uses ApplicationId, or LicenseApplicationId when that is empty, as the key for the
        /// server's digital signage.
        /// </summary>
        private void EnqueueImportServerDigitalSignage()
        {
            var applicationId = string.IsNullOrEmpty(SystemSettings.ApplicationId) ? SystemSettings.LicenseApplicationId : SystemSettings.ApplicationId;
            if (!string.IsNullOrEmpty(applicationId))
            {
                var job = new ImportServerDigitalSignageJob(Downloader, FileSystemEntries.FilesByHashDirectory, applicationId, string.Empty, string.Empty);
                DefaultJobProcessor.Enqueue(job);
            }
        }

        /// <summary>
        /// If files are deleted from the device after acquisition, existing photos are updated;
        /// otherwise they are ignored. When the import yields acquisition keys, photos are exported
        /// once and each acquisition is reloaded.
        /// </summary>
        private void EnqueueScanWiaImportedFilesFolder()
        {
            var strategy = Settings.WiaAcquisitionDeleteFileAfterAcquisition ? ImportEventPhotosStrategy.UpdateExisting : ImportEventPhotosStrategy.IgnoreExisting;
            var job = new ImportEventPhotosFromFolder(FileSystemEntries.WiaImportedFilesDirectory.FullName, Settings.WiaAcquisitionGroupName, strategy);
            job.Executed += (sender, e) =>
                {
                    if (e.JobExecution.Succedeed)
                    {
                        var result = e.JobExecution.Result as MultiPhotoAcquisitionKeysJobResult;
                        if (result != null && result.PhotoAcquisitionKeys.Count > 0)
                        {
                            Server.ExportPhotos();
                            foreach (var key in result.PhotoAcquisitionKeys)
                            {
                                Server.ReloadPhotosByAcquisitionKey(key);
                            }
                        }
                    }
                };
            DefaultJobProcessor.Enqueue(job);
        }

        /// <summary>
        /// Queued only when the repository has an external repository attached.
        /// </summary>
        private void EnqueueUpdateExternalRepository()
        {
            if (DiLandRepository.Current.GetExternalRepository() != null)
            {
                var job = new UpdateExternalRepositoryJob
                    {
                        Logger = LogManager.GetLogger("UpdateExternalRepository"),
                    };
                LowPriorityJobProcessor.Enqueue(job);
            }
        }

        private ValnoRa.DiLand.Library.Domain.Settings GetDatabaseSettings()
        {
            return ValnoRa.DiLand.Library.Domain.Settings.GetSettings((Session)null);
        }

        /// <summary>
        /// Checks today and the next seven days, eight in all, and returns the first configured
        /// time strictly after fromDateTime. With only a Monday time configured, a Tuesday start
        /// finds next Monday.
        /// </summary>
        private DateTime? GetNextShutdownDateTime(DateTime fromDateTime)
        {
            for (var i = 0; i < 8; i++)
            {
                var time = GetShutdownDateTime(fromDateTime.AddDays(i));
                if (time.HasValue && time.Value > fromDateTime)
                {
                    return time;
                }
            }
            return null;
        }

        /// <summary>
        /// An "it" receipt language is replaced by "fi" or "no" when the calling thread's culture
        /// is Finnish or Norwegian; any other setting is returned unchanged.
        /// </summary>
        private string GetReceiptLanguage()
        {
            var language = DiLandApp.Core.Settings.ReceiptLanguage;
            if (language.EqualsIgnoringCase("it"))
            {
                var isoLanguage = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                
                if (new[] { "fi", "no" }.Contains(isoLanguage))
                {
                    return isoLanguage;
                }
            }
            return language;
        }

        /// <summary>
        /// An explicit repository path wins, then a named configuration folder, then the Default
        /// repository folder.
        /// </summary>
        private string GetRepository()
        {
            if (!string.IsNullOrEmpty(Settings.Repository))
            {
                return Settings.Repository;
            }
            if (!string.IsNullOrEmpty(Settings.Configuration))
            {
                return FileSystemEntries.ConfigurationsDirectory.GetChildDirectory(Settings.Configuration).FullName;
            }
            return FileSystemEntries.DefaultRepositoriesDirectory.GetChildDirectory("Default").FullName;
        }

        /// <summary>
        /// Uses the weekday's shutdown time, or the general ShutdownTime when that is empty. The
        /// first "." or ":" found is the separator, and exactly two parts within 0-23 and 0-59 are
        /// accepted: "22.30" gives 22:30 and "7:5" gives 07:05, while "22:30:00" gives null. A
        /// missing separator or non-numeric parts throw, and are logged as null.
        /// </summary>
        private DateTime? GetShutdownDateTime(DateTime dateTime)
        {
            try
            {
                var shutdownTimeAsString = Settings.GetShutdownTimeAsString(dateTime.DayOfWeek);
                if (string.IsNullOrEmpty(shutdownTimeAsString))
                {
                    shutdownTimeAsString = Settings.ShutdownTime;
                }
                if (!string.IsNullOrEmpty(shutdownTimeAsString))
                {
                    var acceptedSeparator = new[] {'.', ':'};
                    var separator = shutdownTimeAsString.First(acceptedSeparator.Contains);
                    var parts = shutdownTimeAsString.Split(new[] {separator});
                    if (parts != null && parts.Length == 2)
                    {
                        var hours = int.Parse(parts[0]);
                        var minutes = int.Parse(parts[1]);
                        if (hours >= 0 && hours < 24 && minutes >= 0 && minutes < 60)
                        {
                            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hours, minutes, 0);
                        }
                    }
                }
                return null;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// The starter configuration lives next to the executable and is shared by SetRunMode and
        /// SetSoftwareUpdateFullPath.
        /// </summary>
        private IniReader GetStarterConfig()
        {
            var starterConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.Base.Starter.ini");
            return new IniReader(starterConfigPath);
        }

        /// <summary>
        /// First throws when StartupSettings.txt is missing, so construction of the core fails
        /// without it.
        /// </summary>
        private AppStartupSettings GetStartupSettings()
        {
            var paths = new List<string>();
            paths.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StartupSettings.txt"));
            var fileName = paths.First(File.Exists);
            return new AppStartupSettings(fileName);
        }

        /// <summary>
        /// The system configuration is an XML resource embedded in the assembly and chosen by the
        /// startup ApplicationId.
        /// </summary>
        private AppSystemSettings GetSystemSettings()
        {
            var applicationId = StartupSettings.ApplicationId;
            var configurationStream = Application.GetResourceStream(new Uri(string.Format("/ValnoRa.DiLand.WindowsApp;component/ApplicationConfigurations/{0}.xml", applicationId), UriKind.Relative)).Stream;
            return new AppSystemSettings(configurationStream);
        }

        /// <summary>
        /// Sends installation details to the update service with five-second timeouts. The pairs
        /// are sent as P elements with N and V attributes, plus the MAC address of the fastest
        /// Ethernet adapter whose address has at least 12 characters. The identifier is a hash of
        /// installation id, machine id and MAC. The reply is not used, and every failure is
        /// swallowed.
        /// </summary>
        private void GetUpdateUrl()
        {
            try
            {
                if (!NetUtils.CheckForInternetConnection())
                {
                    return;
                }
                var timeout = TimeSpan.FromSeconds(5);
                var endpointAddress = new EndpointAddress("http://server.northwind-labs.example/DiLandService/DiLandService.asmx");
                var httpBinding = new BasicHttpBinding
                    {
                        ReceiveTimeout = timeout,
                        OpenTimeout = timeout,
                        SendTimeout = timeout,
                        CloseTimeout = timeout,
                        MaxBufferSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        MaxReceivedMessageSize = int.MaxValue,
                        ReaderQuotas =
                            {
                                MaxDepth = 32,
                                MaxStringContentLength = int.MaxValue,
                                MaxArrayLength = int.MaxValue,
                                MaxBytesPerRead = int.MaxValue,
                                MaxNameTableCharCount = int.MaxValue,
                            },
                    };
                
                var client = new DiLandServiceSoapClient(httpBinding, endpointAddress);
                var info = new Dictionary<string, string>();
                GetUpdateUrlInformations(info);
                var xx = new XElement("PP");
                foreach (var pair in info)
                {
                    xx.Add(new XElement("P", 
                        new XAttribute("N", pair.Key),
                        new XAttribute("V", pair.Value)));
                }
                var machineId = new DefaultMachineIdGenerator().GenerateMachineId();
                var localMacAddress = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    .OrderByDescending(x => x.Speed)
                    .Select(x => x.GetPhysicalAddress().ToString())
                    .FirstOrDefault(x => x != null && x.Length >= 12)
                    .OrDefault("");
                xx.Add(new XElement("P", new XAttribute("N", "MACAddress"), new XAttribute("V", localMacAddress)));
                var hash = (LocalSettings.InstallationId + machineId + localMacAddress.OrDefault("")).Hash();
                client.GetUpdateUrl(hash, xx.ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps listening ports to sites: 20200 serves order confirmation, and 9090 takes Wi-Fi
        /// photo uploads into the same folder the Bluetooth receivers fill.
        /// </summary>
        private IDictionary<int, WebSite> GetWebSites()
        {
            var webSites = new Dictionary<int, WebSite>();
            webSites.Add(20200, new OrdersConfirmationWebSite());
            webSites.Add(9090, new WiFiPhotoUploadWebSite(DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName));
            return webSites;
        }

        /// <summary>
        /// A pending force flag wins once and is cleared. Otherwise maintenance runs when more than
        /// three days passed since the recorded day count: last 1000 and today 1004 returns true
        /// and records 1004, while today 1003 returns false. Nothing is saved here; the exit job
        /// saves LocalSettings.
        /// </summary>
        private bool HasToExecuteDatabaseMaintenance()
        {
            var maintainInterval = TimeSpan.FromDays(3);
            if (LocalSettings.ForceDatabaseMaintenanceOnNextStartup)
            {
                LocalSettings.ForceDatabaseMaintenanceOnNextStartup = false;
                return true;
            }
            var time = DateTime.Today - DateTime.MinValue;
            if (time.Days > LocalSettings.DaysOfLastDatabaseMaintenance + maintainInterval.Days)
            {

                LocalSettings.DaysOfLastDatabaseMaintenance = time.Days;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stats are sent only from machines in a machine group or with an InTouch kiosk code.
        /// </summary>
        private bool HasToPingAndUploadStats()
        {
            if (GetMachineGroup().HasContent())
            {
                return true;
            }
            var settings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings((Session)null);
            if (settings.InTouchKioskCode.HasContent())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the remote service URL for ProxyManager and records the startup time; it runs as a
        /// startup job after most other preparation.
        /// </summary>
        private void Initialize()
        {
            ProxyManager.RemoteServiceUrl = SystemSettings.RemoteServiceUrl;
            StartupOn = DateTime.Now;
        }

        private void LogSomeErrors()
        {
            using (var session = new Session())
            {
                var errors = new List<string>();
                foreach (var outputProfile in DomainHelper.GetOutputProfiles(session))
                {
                    outputProfile.VerifyAndAddErrors(errors);
                }
                if (errors.Count > 0)
                {
                    Logger.Error("----------------------------------------------------------------------");
                    Logger.Error("LogSomeErrors");
                    foreach (var error in errors)
                    {
                        Logger.Error(error);
                    }
                    Logger.Error("----------------------------------------------------------------------");
                }
            }
        }

        /// <summary>
        /// Listeners are called asynchronously, so callers such as the sync-key poll never wait for
        /// UI refreshes.
        /// </summary>
        private void OnNewFilesImported()
        {
            if (NewFilesImported != null)
            {
                ValnoRa.Base.Utils.DelegateUtils.InvokeAsync(NewFilesImported, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Queues the upload under the name "PingAndUploadStats" in MultiJobProcessor. The job
        /// needs internet, includes prices when a machine group is set or StatsWithPrices is on,
        /// and commits the unit of work only after RegisterStats returns. So any changes
        /// GetMachineElement made persist only when the upload did not throw.
        /// </summary>
        private void PingAndUploadStats()
        {
            if (!HasToPingAndUploadStats())
            {
                return;
            }
            MultiJobProcessor.Enqueue("PingAndUploadStats", new RelayJob(() =>
                {
                    if (!NetUtils.CheckForInternetConnection())
                    {
                        return;
                    }
                    using (var session = new UnitOfWork())
                    {
                        var machineGroup = DiLandApp.Core.Settings.MachineGroup.HasContent() || DiLandApp.Core.SystemSettings.StatsWithPrices;
                        var machine = Utils.RemoteServiceStatsUtils.GetMachineElement(session, machineGroup);
                        var xml = machine.ToString(SaveOptions.DisableFormatting);
                        ProxyManager.GetProxies().RemoteService.RegisterStats(xml);
                        session.CommitChanges();
                    }
                }));
        }

        /// <summary>
        /// Runs every minute and triggers an upload only when at least one Stats record matches the
        /// upload criteria.
        /// </summary>
        private void PingAndUploadStatsForPendingStatsToUpload()
        {
            if (!HasToPingAndUploadStats())
            {
                return;
            }
            var needed = false;
            using (var session = new Session())
            {
                if (new XPCollection<Stats>(session, StatsBase.GetUploadCriteria()).Any(x => true))
                {
                    needed = true;
                }
            }
            if (needed)
            {
                PingAndUploadStats();
            }
        }

        /// <summary>
        /// Keeps only today's burn folder, matched ignoring case by its yyyy-MM-dd name, and
        /// deletes every other subfolder.
        /// </summary>
        private void PurgeBurnsDirectory()
        {
            var directory = DiLandRepository.Current.BurnsDirectory;
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            foreach (var subDirectory in directory.GetDirectories("*").ToList())
            {
                if (!subDirectory.Name.EqualsIgnoringCase(today))
                {
                    subDirectory.SafeDelete();
                }
            }
        }

        /// <summary>
        /// Feature flags come from the newest activation file by its Version attribute. A newer
        /// file resets the result even if it has no matching entry. Inside it, entries whose C
        /// equals the hashed computer code compete on expiration E, and the latest one's FF flags
        /// win. UpdatesExpirationDate, given as yyyy-MM, overrides the expiration with the first
        /// day of the following month. Without any expiration, an offline file grants unlimited
        /// dates and otherwise none.
        /// </summary>
        private void RefreshFeaturesByCustomerCode()
        {
            var licenseManager = CreateLicenseManager();
            var computerCode = licenseManager.GetComputerCode();
            if (computerCode.IsNullOrEmpty())
            {
                return;
            }
            var customerCode = WebSharedUtils.HashString(computerCode);
            var newestDate = DateTime.MinValue;
            DateTime? newestExpirationDate = null;
            var featureFlags = string.Empty;
            foreach (var file in new[] { FileSystemEntries.OnlineActivationsFile, FileSystemEntries.OfflineActivationsFile })
            {
                try
                {
                    if (!file.Exists)
                    {
                        continue;
                    }
                    var document = XElement.Load(file.FullName);
                    var d = XmlConvert.ToDateTime(document.Attribute("Version").Value);
                    if (newestDate >= d)
                    {
                        continue;
                    }
                    newestDate = d;
                    newestExpirationDate = null;
                    featureFlags = string.Empty;
                    var value = WebSharedUtils.DecompressString(document.Value);
                    var root = XElement.Parse(value);
                    foreach (var activationElement in root.Descendants("A"))
                    {
                        var currentCustomerCode = activationElement.Attribute("C").Value;
                        if (currentCustomerCode.EqualsIgnoringCase(customerCode))
                        {
                            var expirationDate = XmlConvert.ToDateTime(activationElement.Attribute("E").Value);
                            if (newestExpirationDate.HasValue && expirationDate <= newestExpirationDate.Value)
                            {
                                continue;
                            }
                            newestExpirationDate = expirationDate;
                            featureFlags = activationElement.Attribute("FF").Value;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
            if (SystemSettings.UpdatesExpirationDate.HasContent())
            {
                newestExpirationDate = DateTime.ParseExact(SystemSettings.UpdatesExpirationDate, "yyyy-MM", null).AddMonths(1);
            }
            if (newestExpirationDate.HasValue)
            {
                Features.Initialize(newestExpirationDate.Value, featureFlags.Split(','));
            }
            else
            {
                if (FileSystemEntries.OfflineActivationsFile.Exists)
                {
                    Features.Initialize(DateTime.MaxValue, null);
                }
                else
                {
                    Features.Initialize(DateTime.MinValue, null);
                }
            }
            CopyFeaturesToDomainFeatures();
        }

        /// <summary>
        /// The simulator driver is always registered. The SLD700 and DX100 drivers need
        /// PSM_SDKLib.dll beside the executable. On Kis machines the Kis driver reuses the existing
        /// LanleDor instance or builds one when CanCreateLanleDorInstance allows.
        /// </summary>
        private void RegisterPrinterDrivers()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            PrinterDriverRegistry.Register(typeof(SimulatorPrinterDriver), new SimulatorPrinterDriver());
            if (File.Exists(Path.Combine(path, "PSM_SDKLib.dll")))
            {
                PrinterDriverRegistry.Register(typeof(SLD700PrinterDriver), new SLD700PrinterDriver());
                PrinterDriverRegistry.Register(typeof(DX100PrinterDriver), new DX100PrinterDriver());
            }
            if (SystemSettings.IsKis)
            {
                if (LanleDor != null)
                {
                    PrinterDriverRegistry.Register(typeof(KisPrinterDriver), new KisPrinterDriver(LanleDor));
                }
                else if (CanCreateLanleDorInstance())
                {
                    PrinterDriverRegistry.Register(typeof(KisPrinterDriver), new KisPrinterDriver(CreateLanleDor()));
                }
            }
        }

        /// <summary>
        /// Renders the summary receipt as a JPEG through the Folder templates into a per-day
        /// subfolder. The name is the creation time as HHmm plus the uppercased end-user name, so
        /// an order from 14:05 for user guest becomes 1405-GUEST.jpg, and GetUniqueChildFile keeps
        /// it from overwriting. Failures are only logged.
        /// </summary>
        private void SaveOrderSummaryReceiptFile(Order order)
        {
            try
            {
                var receiptParameters = DiLandApp.Core.CreateReceiptParameters();
                var storagaDirectory = new DirectoryInfoEx(DiLandApp.Core.Settings.SaveReceiptsInThisDirectory, true);

                storagaDirectory = storagaDirectory.GetChildDirectory(order.CreatedOn.ToString("yyyy-MM-dd"));

                var fileName = string.Format("{0}-{1}.jpg", 
                    order.CreatedOn.ToString("HHmm"),
                    order.PurgedEndUserName.ToUpper());
                var file = storagaDirectory.GetUniqueChildFile(fileName);

                var receiptsDirectory = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory;
                var directory = receiptsDirectory.GetChildDirectory("Folder", false);

                var language = DiLandApp.Core.Settings.ReceiptLanguage;
                var printer = new TextPrinterReceiptPrinter(new XamlImageTextPrinter(file.FullName), null, directory.FullName, 0, language);
                printer.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
            }
            catch (Exception exception)
            {
                DiLandApp.Core.Logger.Error("Errore durante la stampa dello scontrino su cartelle", exception);
            }
        }

        /// <summary>
        /// Skips the job entirely when no watch folders are configured. A successful scan with
        /// acquisition keys exports photos once and then reloads each acquisition on the server.
        /// </summary>
        private void ScanWatchFolder()
        {
            using (var session = new UnitOfWork())
            {
                var watchFolderCount = DomainHelper.GetWatchFolders(session).Count;
                if (watchFolderCount == 0)
                {
                    return;
                }
            }
            var job = new ScanWatchFoldersJob();
            job.Executed += (sender, e) =>
            {
                if (e.JobExecution.Succedeed)
                {
                    var result = e.JobExecution.Result as MultiPhotoAcquisitionKeysJobResult;
                    if (result != null && result.PhotoAcquisitionKeys.Count > 0)
                    {
                        Server.ExportPhotos();
                        foreach (var key in result.PhotoAcquisitionKeys)
                        {
                            Server.ReloadPhotosByAcquisitionKey(key);
                        }
                    }
                }
            };
            DefaultJobProcessor.Enqueue(job);
        }

        /// <summary>
        /// Applies the static IP configuration to the adapter named Ethernet. This happens only on
        /// IxvonoQuickLab with the setting enabled and a primary screen of exactly 1280x800.
        /// </summary>
        private void SetNetwork()
        {
            if (SystemSettings.IsIxvonoQuickLab && Settings.IxvonoQuickLabSetNetwork)
            {
                var primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
                if (primaryScreen.Bounds.Width == 1280 && primaryScreen.Bounds.Height == 800)
                {
                    RunAdminTools(string.Format("/Command SetNetwork /NIC {0} /IP {1} /SubnetMask {2} /Gateway {3} /PrimaryDNS {4}", 
                        "Ethernet", 
                        Settings.IxvonoQuickLabIPAddress, 
                        Settings.IxvonoQuickLabSubnetMask,
                        Settings.IxvonoQuickLabGateway,
                        Settings.IxvonoQuickLabPrimaryDNS));
                }
            }
        }

        /// <summary>
        /// The starter ini is rewritten only when the stored path differs, ignoring case.
        /// </summary>
        private void SetSoftwareUpdateFullPath(string fullPath)
        {
            var ini = GetStarterConfig();
            if (!ini.ReadString("Default", "Update", string.Empty).EqualsIgnoringCase(fullPath))
            {
                ini.Write("Default", "Update", fullPath);
            }
        }

        /// <summary>
        /// Runs only when a proxy user name is set. It takes the system's default proxy for a probe
        /// URL, wraps it with these credentials and local bypass, and then reloads the connectivity
        /// check so later checks use the proxy.
        /// </summary>
        private void SetupProxy()
        {
            if (Settings.ProxyUserName.IsNullOrEmpty())
            {
                return;
            }
            var defaultWebProxyString = WebRequest.DefaultWebProxy.GetProxy(new Uri("http://www.google.com")).ToString();
            WebRequest.DefaultWebProxy = new WebProxy(defaultWebProxyString, true)
            {
                Credentials = new NetworkCredential(Settings.ProxyUserName, Settings.ProxyPassword),
            };
            NetUtils.ReloadCanConnectToTheInternet();
        }

        /// <summary>
        /// Stops the AirPrint Windows service when it can be stopped. A missing service surfaces as
        /// an exception that is only logged.
        /// </summary>
        private void StopAirPrintService()
        {
            try
            {
                var controller = new System.ServiceProcess.ServiceController("AirPrint");
                if (controller.CanStop)
                {
                    controller.Stop();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Constructing a PortableDeviceCollection is the probe: success marks WPD as supported,
        /// and any exception marks it unsupported.
        /// </summary>
        private void UpdateIsWpdSupported()
        {
            try
            {
                var pdc = new PortableDeviceCollection();
                IsWpdSupported = true;
                Logger.Info("WPD supportato");
            }
            catch (Exception exception)
            {
                IsWpdSupported = false;
                Logger.Info("WPD NON supportato");
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// An empty stored signature is stamped with this installation's signature on first run. A
        /// different signature, compared ignoring case, throws and blocks startup.
        /// </summary>
        private void VerifyDatabaseSignature()
        {
            using (var session = new UnitOfWork())
            {
                var settings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(session);
                if (string.IsNullOrEmpty(settings.DatabaseSignature))
                {
                    settings.DatabaseSignature = SystemSettings.DatabaseSignature;
                    session.CommitChanges();
                }
                else if (!settings.DatabaseSignature.Equals(SystemSettings.DatabaseSignature, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ApplicationException("Il database non corrisponde con questa installazione!");
                }
            }
        }

        /// <summary>
        /// Sets HasNewFilesToImportFromOutputProfiles at the first profile reporting local updates
        /// and stops looking. Nothing here clears the flag. A failing profile is logged and the
        /// next one is checked.
        /// </summary>
        private void VerifyIfThereAreLocalUpdates()
        {
            using (var session = new UnitOfWork())
            {
                var outputProfiles = DomainHelper.GetOutputProfiles(session);
                foreach (var outputProfile in outputProfiles)
                {
                    try
                    {
                        if (outputProfile.ThereAreLocalUpdates())
                        {
                            HasNewFilesToImportFromOutputProfiles = true;
                            break;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the amount and device, then stores the amount in LastCashbackAmount.
        /// </summary>
        private void WhenLanleDorMoneyCashedback(object sender, LanleDor.KisMoneyInsertedEventArgs e)
        {
            LanleDorLogger.Info("WhenLanleDorMoneyCashedback", LogParams.Add("Amount", e.Amount).And("Device", e.Device));
            LastCashbackAmount.Value = e.Amount;
        }

        /// <summary>
        /// Objects other than orders are ignored. Envelope printing still depends on
        /// PrintOrderEnvelope being set, since forcePrint is false.
        /// </summary>
        private void WhenOrderProcessed(object sender, DomainObjectEventArgs e)
        {
            var order = e.Obj as Order;
            if (order != null)
            {
                PrintOrderEnvelope(order, false);
            }
        }

        /// <summary>
        /// Newly imported orders wake the order processor through Server, which works the same way
        /// whether it is local or a remoting proxy.
        /// </summary>
        private void WhenOrdersImported(object sender, EventArgs e)
        {
            Server.WakeUpOrderProcessor();
        }

        /// <summary>
        /// Sets the same flag that VerifyIfThereAreLocalUpdates sets, so either path signals that
        /// output profile files are waiting.
        /// </summary>
        private void WhenOutputProfileLocalSynchronizerNewFilesImported(object sender, EventArgs e)
        {
            HasNewFilesToImportFromOutputProfiles = true;
        }

        /// <summary>
        /// Refreshes the printer registry just before the queue prints, so new or removed output
        /// profiles are taken into account.
        /// </summary>
        private void WhenPrinterQueuePrinting(object sender, EventArgs e)
        {
            RefreshPrinterQueuePrinterRegistry();
        }

        #endregion
    }
}
