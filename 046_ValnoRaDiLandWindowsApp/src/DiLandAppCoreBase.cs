/*
 * Sets up the application core for this program on top of AppCoreBase. The constructor loads
 * startup and system settings, derives the single-instance name and registers the object as
 * DiLandApp.Core. It then picks the splash screen and icon and copies settings into static flags
 * of library types. The many properties expose components and turn SystemSettings, Settings and
 * LicensedFeatures into yes/no feature switches. The methods start an ad hoc Wi-Fi access point,
 * choose a Bluetooth receiver for the machine type and build a license manager from the activation
 * helper's providers.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Collections.Generic;
using System.Windows.Controls;

using Org.Mentalis.Files;
using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Components;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Services.Burning;
using ValnoRa.Base.WindowsApp;

using ValnoRa.DiLand.Interfaces;

using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.AutomaticaSystems;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.DiLand.Library.Utils;

using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;

using ValnoRa.DiLand.WindowsApp.SplashScreens;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.WindowsApp.Helpers;
using ValnoRa.DiLand.WindowsApp.WebSites;
using ValnoRa.DiLand.WindowsApp.BluetoothReceivers;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.DiLand.WindowsApp.Jobs;
using ValnoRa.DiLand.WindowsApp.Kis;

using ThoughtWorks.QRCode.Codec;

namespace ValnoRa.DiLand.WindowsApp
{
    public abstract partial class DiLandAppCoreBase : AppCoreBase
    {
        public readonly ValnoRa.Base.ComponentModel.ThreadSafeValue<decimal> LastCashbackAmount = new ThreadSafeValue<decimal>(0);
        public readonly object WpfComponentsSyncObject = new object();

		public bool SkipRefreshPrinterQueuePrinterRegistry;

        private readonly string IxvonoPrintersLogFolderPath = @"C:\IXVONOPrinters";
        private readonly object refreshPrinterQueuePrinterRegistrySyncObject = new object();
        /// <summary>
        /// Hashes of graphics that CanUseGraphics refuses for Qualanex, IXVONO print-tool family
        /// and Kis products; as a HashSet with the default comparer it ignores duplicates and
        /// matches hashes exactly and case-sensitively.
        /// </summary>
        private readonly HashSet<string> unusableGraphics = new HashSet<string>();

        private Burner burner;
		/// <summary>
		/// Set once CreateAndStartWiFi sees the access point active, so later calls skip the whole
		/// start sequence; passing forceRecall clears it first.
		/// </summary>
		private bool isCreateAndStartWiFiCalled;
		private bool isExplorerKilled;
        private Process printOrderWebServiceProcess;
		private Guid remoteLastSynchronizationKey = Guid.Empty;
		private DateTime runScheduledTasksCalledOn = DateTime.MinValue;
        /// <summary>
        /// Created on the first ad hoc CreateAndStartWiFi call and reused by every later call.
        /// </summary>
        private wclWiFi.wclWiFiSoftAP wiFiSoftAP;

        public event EventHandler NewFilesImported;
        public event EventHandler SlideshowUpdateNotified;
        public event EventHandler SystemNotActivated;

        public DiLandAppCoreBase(System.Windows.Application application)
            : base(application)
        {
            // Settings are loaded first because every later step in the constructor reads
            // SystemSettings.
            this.StartupSettings = GetStartupSettings();
            this.SystemSettings = this.GetSystemSettings();
            // The Global\ prefix places the named object in the Windows global namespace, visible
            // across sessions; because the name comes from a hash of the license or application
            // id, every process with the same id gets the same name.
            this.SingleInstanceUniqueName = @"Global\" + StringUtils.Hash(this.SystemSettings.GetLicenseOrApplicationId());
            // Assigned this early because the rest of the constructor reads
            // DiLandApp.Core.SystemSettings; moving this line lower would make those reads see
            // whatever core was set before, or none.
            DiLandApp.Core = this;

            this.LoggingEnabled = true;
            // Default splash: the image named by SystemSettings.SplashScreen under the /Images/
            // resource folder. The SnapLab, Splash.png and Qualanex branches below can replace it.
            this.FastSplashScreenFunc = () => new SplashScreen(Assembly.GetExecutingAssembly(), "/Images/" + this.SystemSettings.SplashScreen);

            // For QuickLab without SLPro, the chosen icon is copied over DiLand.ico so that the
            // file named DiLand.ico shows the QuickLab image.
            if (this.SystemSettings.IsIxvonoQuickLabButNotSLPro)
            {
                var quickLabIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SnapLabPlus.ico");
                var quickLabForAmericansIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SnapLab.ico");
                var emptyIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiLand.ico");
                var iconPath = quickLabIconPath;

                // When CommonUtils counts the current region as American, both the splash and the
                // icon switch to the SnapLab variants instead of SnapLabPlus.
                if (CommonUtils.IsRegionFromAmerica(RegionInfo.CurrentRegion.TwoLetterISORegionName))
                {
	                this.FastSplashScreenFunc = () => new SplashScreen(Assembly.GetExecutingAssembly(), "/Images/SnapLab.png");
	                iconPath = quickLabForAmericansIconPath;
                }

                // Copying only when the source exists and differs keeps each startup from
                // rewriting DiLand.ico and clearing the icon cache again.
                if (File.Exists(iconPath) && !FileUtils.FilesAreEqual(iconPath, emptyIconPath))
                {
                    // The third argument allows overwriting, so an existing DiLand.ico is replaced
                    // rather than causing an exception.
                    File.Copy(iconPath, emptyIconPath, true);

                    // The icon cache is cleared after the copy so Windows shows the new image
                    // instead of a cached copy of the old one.
                    CommonUtils.ClearIconCache();
                }
            }

            //Adjusts and prepares ValnoRa.DiLand specific member values.
            this.MainWindowFunc = () => { return new DiLand.WindowsApp.Windows.MainWindow(); };


            // Without an ApplicationName the watermark is left at whatever OrderPage already
            // holds.
            if (StringUtils.HasContent(this.SystemSettings.ApplicationName))
            {
                OrderPage.DemoWatermark = string.Format("Printed by {0}", this.SystemSettings.ApplicationName);
            }

            string customSplashScreenPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Splash.png");

            // A Splash.png next to the executable takes precedence over every built-in splash,
            // including the SnapLab one set above. Qualanex comes next.
            if (File.Exists(customSplashScreenPath))
            {
                // The fast splash is cleared so that only the window-based splash assigned on the
                // next line remains.
                this.FastSplashScreenFunc = null;
                this.SplashScreenFunc = () => new ImageSplashScreenWindow(customSplashScreenPath);
            }
            else if (DiLandApp.Core.SystemSettings.IsQualanex)
            {
                this.FastSplashScreenFunc = null;
                this.SplashScreenFunc = () => new QualanexSplashScreenWindow();
            }

            #region Settling some library stuff
            // These are static members, so the values apply to the whole process; a later core
            // would overwrite them.
            IxvonoHelper.MaxAllowedPrinters = this.SystemSettings.MaxAllowedIXVONOPrinters;

            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
	            // AlviVik builds accept only ID Plus printers, except in debug runs, as below.
	            IxvonoHelper.RequiresOnlyAlviVikPrinters = true;

	            // Debug runs accept any IXVONO printer, not only ID Plus models.
	            if (this.IsDebug())
	            {
		            IxvonoHelper.RequiresOnlyAlviVikPrinters = false;
	            }
            }

            IxvonoHelper.IsIxvonoPrintToolFamilyProduct = this.SystemSettings.IsIxvonoPrintToolFamilyProduct;
            IxvonoHelper.IsBramerenLab = this.SystemSettings.IsBramerenLab;
			PassportPhotoProduct.UseIAMDefaultValues = this.SystemSettings.UseIAMDefaultValues;
			ValnoRa.Base.Libraries.ANTSFNPv2ApiClient.DefaultSoftwareKey = this.SystemSettings.ANTSFNPv2SoftwareKey;
            #endregion
        }
        #region IAppCore Members

        public abstract System.Windows.FrameworkElement GetMainView();

        #endregion IAppCore Members

        protected abstract string GetDefaultApplicationName();

        public ValnoRa.DiLand.WebReferences.RemoteServiceProxy.AccountAndCustomerInformation AccountAndCustomerInformation
        {
            get;
            set;
        }

        public string AirPrintPrinterName
        {
            get { return Environment.MachineName + "-Printer"; }
        }

        /// <summary>
        /// True if either the system settings or the user settings ask for it, so user settings
        /// cannot switch off a system-level true.
        /// </summary>
        public bool AlwaysDeleteAllOrders
        {
            get
            {
                if (this.SystemSettings.AlwaysDeleteAllOrders)
                {
	                return true;
                }

                if (this.Settings.AlwaysDeleteAllOrders)
                {
	                return true;
                }

                return false;
            }
        }

        public override string ApplicationNameAndVersion
        {
            get
            {
                if (StringUtils.HasContent(ValnoRa.DiLand.WindowsApp.DiLandApp.Core.SystemSettings.ApplicationMajorVersion))
                {
                    var appAssemblyInformation = new AssemblyInformation(Assembly.GetEntryAssembly());

                    // Version(string) throws on text that is not 2 to 4 numeric parts; with only
                    // two parts, such as 3.1, Build and Revision are -1.
                    var version = new Version(appAssemblyInformation.InformationalVersion);

                    return String.Format("{0} {1}.{2}.{3}", this.GetApplicationName(), ValnoRa.DiLand.WindowsApp.DiLandApp.Core.SystemSettings.ApplicationMajorVersion, version.Build, version.Revision);
                }

                return base.ApplicationNameAndVersion;
            }
        }

        /// <summary>
        /// Uses ApplicationMajorVersion as it stands, with no content check, so an empty value
        /// yields a string that starts with a dot, such as ".250.7".
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                var appAssemblyInformation = new AssemblyInformation(Assembly.GetEntryAssembly());

                var version = new Version(appAssemblyInformation.InformationalVersion);

                return String.Format("{0}.{1}.{2}", ValnoRa.DiLand.WindowsApp.DiLandApp.Core.SystemSettings.ApplicationMajorVersion, version.Build, version.Revision);
            }
        }

        public IAutomaticaSystemsInterface AutomaticaSystemsInterface
        {
            get;
            set;
        }

        public BackupExecutor BackupExecutor
        {
            get;
            private set;
        }

        public BarcodeScanner BarcodeScanner
        {
            get;
            private set;
        }

        public bool CanCheckActivation
        {
            get;
            set;
        }

        public AppCommandLineArgs CommandLineArgs
        {
            get;
            private set;
        }

        public virtual bool CreateOrEditDiLandStudioOrders
        {
	        get { return this.LicensedFeatures.CreateOrEditDiLandStudioOrders; }
        }

        public CustomerMonitorManager CustomerMonitorManager
        {
            get;
            private set;
        }

        public Downloader Downloader
        {
            get;
            private set;
        }

		public JobProcessor DownloadOrdersJobProcessor
		{
			get;
			set;
		}

        public EmailPhotoSourceDownloader EmailPhotoSourceDownloader
        {
            get;
            private set;
        }

        public EmailPhotoSourceManager EmailPhotoSourceManager
        {
            get;
            private set;
        }

        public EmailPhotoSourceUnlockEmailSender EmailPhotoSourceUnlockEmailSender
        {
            get;
            private set;
        }

        public EventPhotosFileCreator EventPhotosFileCreator
        {
            get;
            private set;
        }

        public AppFeatures Features
        {
            get;
            private set;
        }

        public AppFileSystemEntries FileSystemEntries
        {
            get;
            private set;
        }

        public bool FlashAirIsConnected
        {
	        get;
	        set;
        }

		public bool HasNewFilesToImportFromOutputProfiles
		{
			get;
			set;
		}

        /// <summary>
        /// A requested restart is held back while DomainHelper reports pending operations; unlike
        /// HasToShutdown, this wait does not depend on any setting.
        /// </summary>
        public bool HasToRestart
        {
            get
            {
                bool hasToRestart = this.RestartController.IsShutdownRequired;

                if (hasToRestart)
                {
                    hasToRestart = !DomainHelper.ThereArePendingOperations();
                }

                return hasToRestart;
            }
        }

        public bool HasToShutdown
        {
            get
            {
                bool hasToShutdown = this.ShutdownController.IsShutdownRequired;

                // Pending operations delay shutdown only when
                // WaitForPendingOperationsBeforeShutdown is on; otherwise a requested shutdown is
                // reported at once.
                if (hasToShutdown && this.Settings.WaitForPendingOperationsBeforeShutdown)
                {
                    hasToShutdown = !DomainHelper.ThereArePendingOperations();
                }

                return hasToShutdown;
            }
        }

        public bool IsBioLicensed
        {
            get;
            private set;
        }

		public bool IsRikordaLimited
		{
			// Limited means a Rikorda product without the RikordaFull license feature; non-Rikorda
			// products are never limited.
			get { return this.SystemSettings.IsRikorda && !this.LicensedFeatures.RikordaFull; }
		}

        public bool IsWpdSupported
        {
            get;
            private set;
        }

        public global::LanleDor.ILanleDor LanleDor
        {
            get;
            set;
        }

        public Logger LanleDorLogger
        {
            get;
            protected set;
        }

        public Guid LastSynchronizationKey
        {
            get;
            private set;
        }

        public AppLicensedFeatures LicensedFeatures
        {
            get;
            set;
        }

        public AppLicenseSettings LicenseSettings
        {
            get;
            private set;
        }

        public AppLocalSettings LocalSettings
        {
            get;
            private set;
        }

        public MediaBoard MediaBoard
        {
	        get;
	        set;
        }

		public OrderComposer OrderComposer
		{
			get;
			private set;
		}

        public OrderImporter OrderImporter
        {
            get;
            private set;
        }

        public OrderProcessor OrderProcessor
        {
            get;
            private set;
        }

        public OrderTransferer OrderTransferer
        {
            get;
            private set;
        }

        public OrderUploader OrderUploader
        {
            get;
            private set;
        }

        public OutputProfileLocalSynchronizer OutputProfileLocalSynchronizer
        {
            get;
            private set;
        }

        public OutputProfileRemoteSynchronizer OutputProfileRemoteSynchronizer
        {
            get;
            private set;
        }

        public OutputProfileVolumeFinder OutputProfileVolumeFinder
        {
            get;
            private set;
        }
        public bool PassportPhotosWithDedicatedScreen
        {
	        get {
			        // The system setting forces this on; otherwise both the feature and the user
			        // setting must be on.
			        if (this.SystemSettings.PassportPhotosWithDedicatedScreen)
				        return true;

			        if (this.Features.PassportPhotosWithDedicatedScreen && this.Settings.PassportPhotosWithDedicatedScreen)
				        return true;

			        return false;
		        }
        }

        public PaymentSystem PaymentSystem
        {
            get;
            set;
        }

        public IniReader PhotokinaPhotoSource
        {
            // A new reader for PhotokinaPhotoSource.ini next to the executable is built on every
            // access.
            get { return new IniReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhotokinaPhotoSource.ini")); }
        }

        public PhotoLoader PhotoLoader
        {
            get;
            private set;
        }

        public PrinterQueue PrinterQueue
        {
            get;
			private set;
        }

        public AppReadOnlySettings ReadOnlySettings
        {
            get;
            private set;
        }

        public AppRemoteSettings RemoteSettings
        {
            get;
            private set;
        }

        public ShutdownController RestartController
        {
            get;
            private set;
        }

        public bool SelectPrintProductsBeforePhotos
        {
            get
            {
                // ServicePhoto in the PhotoStation configuration always selects products first;
                // both names are compared case-insensitively.
                if (String.Equals(DiLandApp.Core.StartupSettings.ApplicationId, "ServicePhoto", StringComparison.OrdinalIgnoreCase) && String.Equals(DiLandApp.Core.Settings.Configuration, "PhotoStation", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Any other setup selects products first only in SubcategoriesProductsAndPrints
                // mode.
                if (DiLandApp.Core.Settings.PrintProductSelectionMode == PrintProductSelectionMode.SubcategoriesProductsAndPrints)
                {
                    return true;
                }

                return false;
            }
        }

        public IDiLandServer Server
        {
            get;
            private set;
        }

        public AppSettings Settings
        {
            get;
            private set;
        }

        public bool ShowFullScreen
        {
            // Full screen only when the window has no border and no fixed size, where an empty
            // size means none is set.
            get { return !this.ShowMainWindowBorder() && this.GetMainWindowSize().IsEmpty; }
        }

        public ShutdownController ShutdownController
        {
            get;
            private set;
        }

        public DateTime StartupOn
        {
            get;
            private set;
        }

        public AppStartupSettings StartupSettings
        {
            get;
            private set;
        }

        public bool SupportsDiscCommands
        {
            // Disc commands are offered only with the Classic disc reader model.
            get { return DiLandApp.Core.Settings.DiscReaderModel == DiscReaderModel.Classic; }
        }

        public virtual bool SupportsDiscLockingInNormalFlow
        {
            get { return false; }
        }

        public bool SupportsEpsonAndFujiPrinters
        {
            // Either the system settings or the license can enable Epson and Fuji printers.
            get { return SystemSettings.SupportsEpsonAndFujiPrinters || this.LicensedFeatures.SupportsEpsonAndFujiPrinters; }
        }

        public virtual bool SupportsLanrenexMaticEnhance
        {
            get
            {
                // Kis products always get the enhancement, whatever the license says.
                if (this.SystemSettings.IsKis)
	                return true;

                return LicensedFeatures.SupportsLanrenexMaticEnhance;
            }
        }

        public bool SupportsOrderWithMoreThanOneOutputProfile
        {
            // Both the system settings and the user settings must allow it.
            get { return this.SystemSettings.SupportsOrderWithMoreThanOneOutputProfile && this.Settings.SupportsOrderWithMoreThanOneOutputProfile; }
        }

        public bool SupportsOrderWithMoreThanOneOutputProfileType
        {
	        get
	        {
		        // IXVONO print-tool family products are limited to one output profile type per
		        // order; all others allow several.
		        if (this.SystemSettings.IsIxvonoPrintToolFamilyProduct)
			        return false;

		        return true;
	        }
        }

        public bool SupportsOrderWithMoreThanOneProduct
        {
	        get
	        {
		        // Both the system settings and the user settings must allow it.
		        return SystemSettings.SupportsOrderWithMoreThanOneProduct && this.Settings.SupportsOrderWithMoreThanOneProduct;
	        }
        }

        public CultureInfo SystemCultureInfo
        {
            get;
            private set;
        }

        public AppSystemSettings SystemSettings
        {
            get;
            private set;
        }

        public Updater Updater
        {
            get;
            private set;
        }

        public bool UseEffects
        {
            get { return true; }
        }

        public bool WakeUpEmailPhotoSourceDownloader
        {
	        get;
	        set;
        }

        public WebServer WebServer
        {
            get;
            private set;
        }

        public WiFiPhotoUploadWebSite WiFiPhotoUploadWebSite
        {
            get;
            set;
        }

        internal AppleRestartWorker AppleRestartWorker
        {
            get;
            private set;
        }

        public bool CanCreateLanleDorInstance()
        {
            // Allowed when system settings enable LanleDor or when the DLL exists at the fixed Kis
            // path, even if the setting is off.
            if (this.SystemSettings.SupportsLanleDor)
            {
                return true;
            }

            var dllPath = @"C:\KisBinaries\Project\LanleDor\LanleDor.dll";

            if (File.Exists(dllPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, as unusableGraphics uses the default string
        /// comparer.
        /// </summary>
        public bool CanUseGraphics(string hash)
        {
	        // && binds tighter than ||, so this is true for every product that is not Qualanex,
	        // IXVONO print-tool family or Kis. For those three, a graphic is refused only when its
	        // hash is in unusableGraphics.
	        return !SystemSettings.IsQualanex && !SystemSettings.IsIxvonoPrintToolFamilyProduct && !SystemSettings.IsKis || !unusableGraphics.Contains(hash);
        }

        /// <summary>
        /// Returns null when nothing needed reporting: outside ad hoc mode, when the access point
        /// was already active or started through the soft AP, or when the admin tools report
        /// wlan_hosted_network_reason_success. Otherwise returns the admin tools' result text.
        /// </summary>
        public string CreateAndStartWiFi(bool forceRecall)
        {
			var logger = LogManager.GetLogger("WiFi");
			var result = (string)null;

	        // Every other Wi-Fi mode skips all of this and returns null.
	        if (Settings.WiFiMode == WiFiMode.AdHoc)
	        {
				if (forceRecall)
				{
					isCreateAndStartWiFiCalled = false;
				}

				if (!isCreateAndStartWiFiCalled)
				{
					if (wiFiSoftAP == null)
					{
						wiFiSoftAP = new wclWiFi.wclWiFiSoftAP();
					}

					// A fresh hosted-network manager is made each call; isActive accepts either
					// the soft AP or the Windows hosted network as proof that Wi-Fi is up.
					var wlan = new WlanManager.WlanHostedNetworkManager();

					Func<bool> isActive = () => wiFiSoftAP.Active || (wlan.IsEnabled && wlan.IsStarted);

					// Nothing is started while either network is already active.
					if (!isActive())
					{
						// Default SSID and password, used when settings give none; a machine named
						// SHOP1 gets wifi-SHOP1.
						var ssid = "wifi-" + Environment.MachineName;
						var password = "12345678";

						var wiFiNameFromSystemSettings = Settings.AdHocWiFiName;
						if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
						{
							// For IXVONO print-tool family products, an empty AdHocWiFiName falls
							// back to IxvonoWiFiName. If both are empty, the machine-based SSID
							// stays.
							wiFiNameFromSystemSettings = wiFiNameFromSystemSettings.OrDefault(Settings.IxvonoWiFiName);
						}

						if (wiFiNameFromSystemSettings.HasContent())
						{
							ssid = wiFiNameFromSystemSettings;
						}

						if (Settings.AdHocWiFiPassword.HasContent())
						{
							// PadRight only lengthens, bringing short passwords up to the
							// 8-character minimum of a WPA passphrase; "abc" becomes "abc11111",
							// and longer passwords stay unchanged.
							password = Settings.AdHocWiFiPassword.PadRight(8, '1');
						}

						// Starts at 0, so if Start throws before returning, the result stays 0 and
						// the admin-tools fallback below does not run.
						var wiFiSoftApStartResult = 0;

						try
						{
							wiFiSoftApStartResult = wiFiSoftAP.Start(ssid, password);
							logger.Info("wclWiFiSoftAP.Start", LogParams.Add("Result", wiFiSoftApStartResult));

							// A result of 0 counts as a successful start. The polling task checks
							// up to 20 times at 200 ms, about 4 seconds, and Wait gives up after 5
							// seconds without stopping the task.
							if (wiFiSoftApStartResult == 0)
							{
								Task.Factory.StartNew(() =>
									{
										for (int i = 0; i < 20; ++i)
										{
											if (isActive())
												break;

											Thread.Sleep(200);
										}
									}).Wait(TimeSpan.FromSeconds(5));

								// Checked again after the wait, because Start returning 0 does not
								// by itself mean the network is already active.
								if (isActive())
								{
									logger.Info("wclWiFiSoftAP.Start connected after timeout!");
								}
							}
						}
						catch (Exception exc)
						{
							logger.Error("wclWiFiSoftAP.Start", exc);
						}

						// A nonzero start code falls back to the admin tools with the same SSID
						// and password; their output becomes this method's result.
						if (wiFiSoftApStartResult != 0)
						{
							result = RunAdminTools(string.Format("/Command CreateAndStartWiFi /SSID {0} /Password {1}", ssid, password));
							logger.Info("RunAdminTools", LogParams.Add("Result", result));
						}
					}

					// The flag is set only when the network is really active, so a failed attempt
					// is tried again on the next call.
					if (isActive())
					{
						isCreateAndStartWiFiCalled = true;
					}
				}
	        }

	        // The hosted network's success code is mapped to null, so callers can treat any
	        // non-null value as an error message.
	        if (string.Equals(result, "wlan_hosted_network_reason_success", StringComparison.OrdinalIgnoreCase))
	        {
		        return null;
	        }

            return result;
        }

        /// <summary>
        /// Checks run in order: the old WIDCOMM setup on Windows major version 5, then Kis
        /// SpeedLab, then Kis Cube, then the default WCL receiver.
        /// </summary>
        public BluetoothReceiver CreateBluetoothReceiver()
        {
            // An empty BluetoothName falls back to the machine name.
            var computerName = Settings.BluetoothName.OrDefault(Environment.MachineName);

            if (Environment.OSVersion.Version.Major == 5) // For XP
            {
                var sourcePath = @"C:\zero\phone";
                var destinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BluetoothDriverInstaller");

                // The WIDCOMM receiver is used only when C:\zero\phone exists, the
                // BluetoothDriverInstaller folder in roaming AppData does not, and the registry
                // has a non-empty device name; any other case falls through to the checks below.
                if (Directory.Exists(sourcePath) && !Directory.Exists(destinationPath))
                {
                    using (var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WIDCOMM\BtConfig\General"))
                    {
                        if (registryKey != null)
                        {
                            // Missing registry values read as empty strings, so an absent device
                            // name fails the next check rather than throwing.
                            var deviceName = registryKey.GetValue("DeviceName", String.Empty).ToString();
                            var pinCode = registryKey.GetValue("PinCode", String.Empty).ToString();

                            if (!String.IsNullOrEmpty(deviceName))
                            {
                                return new DirectoryWatcherBluetoothReceiver(this.FileSystemEntries.BluetoothDirectory.FullName, sourcePath, deviceName, pinCode);
                            }
                        }
                    }
                }
            }

			if (this.SystemSettings.IsKisSpeedLab)
			{
				// LanleDor must already be assigned for Kis SpeedLab. The hot folder, network
				// name and PIN all come from it.
				var kisInformations = this.LanleDor.GetInformations();
				var bluetoothNetworkName = this.LanleDor.GetBluetoothNetworkName();

				return new DirectoryWatcherBluetoothReceiver(this.FileSystemEntries.BluetoothDirectory.FullName, kisInformations.BluetoothHotFolderPath, bluetoothNetworkName, kisInformations.BluetoothPinCode);
			}
			else if (this.SystemSettings.IsKisCube)
			{
				// Kis Cube and the default receiver both use PIN 1111 and differ only in the
				// fourth constructor argument.
				return new WCLBluetoothReceiver(this.FileSystemEntries.BluetoothDirectory.FullName, computerName, "1111", true, true);
			}
			else
			{
				return new WCLBluetoothReceiver(this.FileSystemEntries.BluetoothDirectory.FullName, computerName, "1111", false, true);
			}
        }

        public LicenseManager CreateLicenseManager()
        {
            // A new manager is built on every call, keyed by the license application id from
            // system settings.
            var licenseManager = new LicenseManager(DiLandApp.Core.SystemSettings.LicenseApplicationId);
            // Providers and computer-code generators come from DiLandActivationHelper and are
            // appended to any the manager already holds.
            licenseManager.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders());
            licenseManager.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators());

            return licenseManager;
        }

        public MediaBoard CreateMediaBoard()
        {
			return null;
        }
    }
}
