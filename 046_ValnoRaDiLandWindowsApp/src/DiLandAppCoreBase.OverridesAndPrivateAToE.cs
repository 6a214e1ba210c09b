/*
 * Sets up and tears down the application's services around the data layer, as overrides of the
 * base application core plus private helpers. CreateBaseApplicationServices runs first in
 * dependency terms: it builds FileSystemEntries, the settings objects, the encryption service and
 * the optional payment systems that later steps read. CreateDataLayer creates the
 * DiLandRepository.Current singleton, connects it, and either hosts a local server object or gets
 * a remoting proxy to a remote one. CreateApplicationServices then builds the workers from that
 * state, and AddWorkers registers them, using the repository's IsServer flag to choose which ones
 * run. The private helpers schedule backups, refresh online activations and queue background jobs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB.Exceptions;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Components;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.AutomaticaSystems;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.WindowsApp.Kis;
using ValnoRa.DiLand.WindowsApp.Utils;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.SDSystem.Library;

#pragma warning disable 618

namespace ValnoRa.DiLand.WindowsApp
{
	public abstract partial class DiLandAppCoreBase : AppCoreBase
	{
		#region Protected methods

		/// <summary>
		/// Registers the base workers first, then the DiLand ones. Most workers run only on the
		/// machine whose repository connection is the server; Downloader and BarcodeScanner are
		/// added on every machine.
		/// </summary>
		protected override void AddWorkers(Action<IWorker> add)
		{
			base.AddWorkers(add);

			// IsServer is decided by DiLandRepository.Current.Connect in CreateDataLayer, so the
			// data layer must exist before workers are added.
			if (DiLandRepository.Current.IsServer)
			{
				add(OrderProcessor);
				add(OrderComposer);
				add(EventPhotosFileCreator);
				// WebServer is only assigned in CreateApplicationServices when
				// WebServer.IsSupported is true.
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
				add(RestartController);
				// AppleRestartWorker is only assigned for KIS systems on Windows older than Vista.
				add(AppleRestartWorker);
				add(EmailPhotoSourceDownloader);
				add(EmailPhotoSourceUnlockEmailSender);
			}

			add(Downloader);
			add(BarcodeScanner);
		}

		/// <summary>
		/// Builds every worker and service object and wires their events. It relies on
		/// FileSystemEntries, Settings and the encryption service created in
		/// CreateBaseApplicationServices, and on DiLandRepository.Current from CreateDataLayer.
		/// </summary>
		protected override void CreateApplicationServices()
		{
			base.CreateApplicationServices();

			var settings = Settings;
			// The database settings are read before settings.LoadDatabaseSettings runs; dbSettings
			// is used below for the order auto-upload delay.
			var dbSettings = GetDatabaseSettings();
			settings.LoadDatabaseSettings();

			// Other services
			OrderProcessor = new OrderProcessor { Logger = LogManager.GetLogger("OrderProcessor") };
			OrderComposer = new OrderComposer { Logger = LogManager.GetLogger("OrderComposer") };
			Downloader = new Downloader { Logger = LogManager.GetLogger("Downloader") };
			BarcodeScanner = new BarcodeScanner();
			ServiceManager.AddService(new ValnoRa.Base.Services.UsedDirectory.FileBasedUsedDirectoryService(FileSystemEntries.UsedDirsFile.FullName));
			EventPhotosFileCreator = new EventPhotosFileCreator(new MultiVersionFileDirectory(DiLandRepository.Current.PublicDirectory.GetChildDirectory("Events").FullName)) { Logger = LogManager.GetLogger("EventPhotosFileCreator") };
			// After each run of the event photo file creator, listeners are told about new files
			// first, and then the synchronization key is updated.
			EventPhotosFileCreator.Executed += (sender, e) => { OnNewFilesImported(); UpdateLastSynchronizationKey(); };

			if (WebServer.IsSupported)
			{
				WebServer = new WebServer(GetWebSites()) { Logger = LogManager.GetLogger("WebServer") };
			}

			BackupExecutor = new BackupExecutor { Logger = LogManager.GetLogger("BackupExecutor") };
			// PrinterQueue is a shared singleton, so the logger and the Printing handler are
			// attached to that single instance.
			PrinterQueue = PrinterQueue.Instance;
			PrinterQueue.Logger = LogManager.GetLogger("PrinterQueue");
			PrinterQueue.Printing += WhenPrinterQueuePrinting;

			DownloadOrdersJobProcessor = new JobProcessor { Logger = LogManager.GetLogger("DownloadOrdersJobProcessor") };
			OutputProfileVolumeFinder = new OutputProfileVolumeFinder(TimeSpan.FromSeconds(1)) { Logger = LogManager.GetLogger("OutputProfileVolumeFinder", LoggerInformation.Debug) };
			PhotoLoader = new PhotoLoader { Logger = LogManager.GetLogger("PhotoLoader") };
			OrderTransferer = new OrderTransferer { Logger = LogManager.GetLogger("OrderTransferer") };
			// The demo check is a lambda, so the licence state is read each time the importer
			// asks, not once here. A null LicensedFeatures counts as not demo.
			OrderImporter = new OrderImporter(() => DiLandApp.Core.LicensedFeatures?.Demo == true) { Logger = LogManager.GetLogger("OrderImporter") };
			OrderImporter.OrdersImported += WhenOrdersImported;
			OrderImporter.SolnovexOrderImported += WhenOrderImporterSolnovexOrderImported;
			OrderImporter.DiLandWebOrderImported += WhenOrderImporterDiLandWebOrderImported;
			// The setting is in minutes. For example, a value of 15 gives the uploader a 15-minute
			// TimeSpan.
			OrderUploader = new OrderUploader(TimeSpan.FromMinutes(dbSettings.NumberOfMinutsBeforeOrdersAutoUpload)) { Logger = LogManager.GetLogger("OrderUploader") };
			OutputProfileLocalSynchronizer = new OutputProfileLocalSynchronizer { Logger = LogManager.GetLogger("OutputProfileLocalSynchronizer") };
			OutputProfileLocalSynchronizer.NewFilesImported += WhenOutputProfileLocalSynchronizerNewFilesImported;
			OutputProfileRemoteSynchronizer = new OutputProfileRemoteSynchronizer { Logger = LogManager.GetLogger("OutputProfileRemoteSynchronizer") };
			// The updater compares against the running base.Version and is given two check
			// intervals, one minute and sixty minutes.
			Updater = new DefaultUpdater(new Version(base.Version), SystemSettings.RemoteVersionFileUrl, FileSystemEntries.UpdateWorkingDirectory.FullName, FileSystemEntries.SoftwareUpdateFile.FullName, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(60)) { Logger = LogManager.GetLogger("Updater") };
			ShutdownController = new ShutdownController(null) { Logger = LogManager.GetLogger("ShutdownController") };
			// Restart control uses a second ShutdownController instance; the two instances differ
			// only by their logger name here.
			RestartController = new ShutdownController(null) { Logger = LogManager.GetLogger("RestartController") };
			CustomerMonitorManager = new CustomerMonitorManager();

			{
				// POP3 access for the email photo source comes entirely from the user settings
				// file.
				var credentials = new EmailPhotoSourceDownloader.Pop3Credentials { Host = settings.EmailPhotoSourcePop3Host, Port = settings.EmailPhotoSourcePop3Port, Username = settings.EmailPhotoSourcePop3Username, Password = settings.EmailPhotoSourcePop3Password, UseSsl = settings.EmailPhotoSourcePop3UseSsl };
				// Depends on the symmetric encryption service registered in
				// CreateBaseApplicationServices; resolving it earlier would fail.
				EmailPhotoSourceManager = new EmailPhotoSourceManager(FileSystemEntries.EmailPhotoSourceDirectory.FullName, ServiceManager.GetService<ValnoRa.Base.Services.SymmetricEncryption.ISymmetricEncryptionService>());
				// Sending unlock emails is delegated to SendPhotoSourceUnlockEmail on this class.
				EmailPhotoSourceUnlockEmailSender = new EmailPhotoSourceUnlockEmailSender(SendPhotoSourceUnlockEmail) { Logger = LogManager.GetLogger("EmailPhotoSourceUnlockEmailSender") };
				// The downloader shares the manager and the unlock sender built just above, and it
				// receives two timing intervals: five seconds and one minute.
				EmailPhotoSourceDownloader = new EmailPhotoSourceDownloader(
					new EmailPhotoSourceDownloader.EmailPhotoSourceDownloaderContext
					{
						EmailPhotoSourceManager = EmailPhotoSourceManager,
						EmailSender = EmailPhotoSourceUnlockEmailSender,
						GenerateBarcode = () => DomainHelper.GetRandomBarcode(string.Empty),
						GeneratePassword = () => string.Empty,
					},
					credentials,
					TimeSpan.FromSeconds(5),
					TimeSpan.FromMinutes(1))
				{
					Logger = LogManager.GetLogger("EmailPhotoSourceDownloader")
				};
				// UI changes
				Order.OrderProcessed += WhenOrderProcessed;
				// This is a static assignment, so it affects every PrinterQueuePrinter in the
				// process.
				PrinterQueuePrinter.ShortIdentifiersFile = FileSystemEntries.ShortIdentifiersFile;
				this.SetSoftwareUpdateFullPath(FileSystemEntries.SoftwareUpdateFile.FullName);
				this.VerifyDatabaseSignature();
				RegisterPrinterDrivers();

				// The Apple restart worker is only created for KIS systems on Windows XP or older;
				// otherwise the property keeps its current value.
				if (SystemSettings.IsKis && !CommonUtils.IsWindowsVistaOrLater)
				{
					AppleRestartWorker = new Kis.AppleRestartWorker { Logger = LogManager.GetLogger("AppleRestartWorker") };
				}
			}
		}

		/// <summary>
		/// Creates the low-level services and settings that everything else uses. FileSystemEntries
		/// must come first, because nearly every later step resolves paths through it.
		/// </summary>
		protected override void CreateBaseApplicationServices()
		{
			base.CreateBaseApplicationServices();

			FileSystemEntries = new AppFileSystemEntries(base.FileSystem);
			// File logging is registered only when LoggingEnabled is set; the logs directory comes
			// from FileSystemEntries.
			if (LoggingEnabled)
				ServiceManager.AddService(new ValnoRa.Base.Logging.LoggingServices.FileLoggingService(FileSystemEntries.LogsDirectory.FullName));
			FontHelper.FontsDirectories.Add(FileSystemEntries.FontsToUseDirectory.FullName);
			FontHelper.FontsDirectories.Add(FileSystemEntries.FontsDirectory.FullName);

			ServiceManager.AddService(new ValnoRa.Base.Services.SymmetricEncryption.AesSymmetricEncryptionService());
			ServiceManager.AddService(new ValnoRa.Base.AtalasoftTools.AtalasoftDotImageImageEffectService(FileSystemEntries.FiltersDirectory.FullName));
			ServiceManager.AddService(new ValnoRa.Base.AtalasoftTools.AtalasoftDotImageImagingService());
			ServiceManager.AddService(new ValnoRa.Base.StarBurnTools.StarBurnBurningService());

			CommandLineArgs = new AppCommandLineArgs(Environment.GetCommandLineArgs());

			// A missing local settings file is taken as a first run, and the restore data is saved
			// before AppLocalSettings is constructed further down.
			if (SystemSettings.AutoCreateFullRestoreDataDirectory && !FileSystemEntries.LocalSettingsFile.Exists)
			{
				SaveInitialFullRestoreData();
			}

			Settings = new AppSettings(FileSystemEntries.SettingsFile.FullName);
			Features = new AppFeatures(SystemSettings.GetProps()) { ImplementationDateChanges = SystemSettings.ImplementationDateChanges };

			// The culture from user settings is applied first, and ForceToThisCulture overrides it
			// when the system settings provide one.
			SetCultureInfo(Settings.CurrentCulture);

			if (SystemSettings.ForceToThisCulture.HasContent())
			{
				SetCultureInfo(SystemSettings.ForceToThisCulture);
			}

			// An empty receipt title falls back to the application name; the value is set on the
			// Settings object only.
			if (!Settings.ReceiptTitle.HasContent())
			{
				Settings.ReceiptTitle = DiLandApp.Core.GetApplicationName();
			}

			// PaymentSystem is set to the KIS implementation here. If the Automatica ini file
			// loads successfully below, PaymentSystem is replaced by the Automatica one.
			if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
			{
				LanleDor = CreateLanleDor();
				PaymentSystem = new KisPaymentSystem(LanleDor);
				LanleDor.MoneyCashedback += WhenLanleDorMoneyCashedback;
				DomainGlobal.KisMachineName = LanleDor.GetWifiNetworkName();
			}

			// AUTOMATICA SYSTEM

			var iniFileToUse = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutomaticaSystems.ini");

			if (File.Exists(iniFileToUse))
			{
				try
				{
					var iniFileNavigator = new Org.Mentalis.Files.IniReader(iniFileToUse);
					AutomaticaSystemsInterface = new AutomaticaSystemsInterface(iniFileNavigator);
					AutomaticaSystemsInterface.Init();
					PaymentSystem = new AutomaticaSystemsPaymentSystem(AutomaticaSystemsInterface);
				}
				catch (Exception ex)
				{
					AutomaticaSystemsInterface = null;
					this.Logger.Error(ex);
				}
			}

			// IXVONO QUICKLAB
			DomainGlobal.IsIxvonoQuickLab = SystemSettings.IsIxvonoQuickLab;
			DomainGlobal.IsIxvonoPrintToolFamilyProduct = SystemSettings.IsIxvonoPrintToolFamilyProduct;
			DomainGlobal.DisplayPassportPhotoFaceMeasuresAverage = SystemSettings.DisplayPassportPhotoFaceMeasuresAverage;
			DomainGlobal.HomeConfigurationName = SystemSettings.HomeConfigurationName;

			// Settings.Upgrade runs after the culture and feature setup, and before the other
			// settings files are loaded.
			Settings.Upgrade();
			LocalSettings = new AppLocalSettings(FileSystemEntries.LocalSettingsFile.FullName);
			RemoteSettings = new AppRemoteSettings(FileSystemEntries.RemoteSettingsFile.FullName);
			ReadOnlySettings = new AppReadOnlySettings(FileSystemEntries.ReadOnlySettingsFile.FullName);
			LicenseSettings = new AppLicenseSettings(FileSystemEntries.LicenseFile.FullName);
			ServiceManager.AddService(new ValnoRa.Base.Services.ResourceProvider.DefaultResourceProviderService(FileSystemEntries.ResourcesDirectory.FullName));

			// The installation id is generated once and persisted at once. Each of the three
			// checks below saves independently, so each value is written at most when it changes.
			if (string.IsNullOrEmpty(LocalSettings.InstallationId))
			{
				LocalSettings.InstallationId = Convert.ToString(Guid.NewGuid());
				LocalSettings.Save();
			}
			if (LocalSettings.InstallationDate == DateTime.MinValue)
			{
				LocalSettings.InstallationDate = DateTime.Now;
				LocalSettings.Save();
			}
			// The version comparison ignores case. For example, a stored LastUpdateVersion of
			// "2.1.0" against a running "2.1.1" resets LastUpdateDate to now and stores "2.1.1".
			if (LocalSettings.LastUpdateDate == DateTime.MinValue ||
				 !string.Equals(LocalSettings.LastUpdateVersion, ApplicationVersion, StringComparison.OrdinalIgnoreCase))
			{
				LocalSettings.LastUpdateDate = DateTime.Now;
				LocalSettings.LastUpdateVersion = ApplicationVersion;
				LocalSettings.Save();
			}

			LanleDorLogger = LogManager.GetLogger("LanleDor");
			CreateAndStartWiFi(false);

		}

		/// <summary>
		/// Returns false without touching DiLandRepository.Current when the repository directory is
		/// missing. Otherwise it connects and returns true, and any connection error propagates as
		/// an exception.
		/// </summary>
		protected override bool CreateDataLayer()
		{
			var repositoryPath = GetRepository();

			Logger.Info("Collegamento al repository", LogParams.Add("Repository", repositoryPath));

			if (Directory.Exists(repositoryPath))
			{
				// Repository singleton
				DiLandRepository.Current = new DiLandRepository(repositoryPath, DiLandApp.Core.FileSystemEntries.LocalRepositoryCacheDirectory.FullName);
				DiLandRepository.Current.Logger = LogManager.GetLogger("Repository");

				// Temporary content is cleared and the repository purged before Connect runs, so
				// the connection starts from a cleaned directory.
				DiLandRepository.Current.TempDirectory.SafeDeleteContent();
				DiLandRepository.Current.Purge();
				FontHelper.FontsDirectories.Add(DiLandRepository.Current.FontsDirectory.FullName);

				Logger.Info("Repository creato");

				// Collegamento al repository
				var needsMaintenance = HasToExecuteDatabaseMaintenance();
				var allowsCreateDatabase = false;

				// Auto-restore support forces maintenance on and allows the database to be
				// created, whatever HasToExecuteDatabaseMaintenance returned.
				if (SystemSettings.SupportsDatabaseAutoRestore)
				{
					allowsCreateDatabase = true;
					needsMaintenance = true;
				}

				var icanBeAServer = DiLandApp.Core.SystemSettings.SupportsServerRemotingServices;
				DiLandRepository.Current.Connect(needsMaintenance, allowsCreateDatabase, icanBeAServer);
				Logger.Info("Connessione eseguita");

				// Inizializzazione

				if (DiLandRepository.Current.IsServer) // Repository locale
				{
					// On the server, the core hosts the server object itself. It is published
					// under the remoting name "AppServer" only when remoting services are
					// supported.
					Server = new LocalDiLandServer(this);

					// Remoting
					if (icanBeAServer)
					{
						RemotingServices.Marshal((MarshalByRefObject)Server, "AppServer");
						RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
					}

					UpdateDbSettings();
				}
				else
				{
					// Activator.GetObject only builds a transparent proxy, so TestConnection is
					// the first real remote call; an unreachable server makes this method throw
					// here.
					var appServerUri = DiLandRepository.Current.ConnectionSettings.GetAppServerUri();
					Server = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), appServerUri);
					Server.TestConnection();
				}

				return true;

			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The finally block lets the base teardown run even when Disconnect throws; the exception
		/// still propagates afterwards.
		/// </summary>
		protected override void DestroyDataLayer()
		{
			try
			{
				DiLandRepository.Current.Disconnect();
			}
			finally
			{
				base.DestroyDataLayer();
			}
		}

		/// <summary>
		/// A non-empty ApplicationName in the system settings overrides the default name.
		/// </summary>
		protected override string GetApplicationName()
		{
			if (!string.IsNullOrEmpty(SystemSettings.ApplicationName)) return SystemSettings.ApplicationName;
			return GetDefaultApplicationName();
		}

		public string PublicGetApplicationName()
		{
			return GetApplicationName();
		}

		protected override Stream GetFileSystemStream()
		{
			// FileSystem.xml is read as an embedded WPF resource through a relative pack URI.
			return System.Windows.Application.GetResourceStream(new Uri("/ValnoRa.DiLand.WindowsApp;component/FileSystem.xml", UriKind.Relative)).Stream;
		}

		/// <summary>
		/// Fills info with the parameters sent with update checks. Most keys use Dictionary.Add,
		/// which throws on a duplicate key, so the caller must pass a dictionary without them;
		/// UpdatesExpirationDate and ComputerCode use the indexer and overwrite.
		/// </summary>
		protected virtual void GetUpdateUrlInformations(Dictionary<string, string> info)
		{
			var dbSettings = GetDatabaseSettings();
			var monitor = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
			var localSettingsFile = FileSystemEntries.LocalSettingsFile;

			// When ApplicationId is empty, the licence application id is sent under the same key.
			if (string.IsNullOrEmpty(SystemSettings.ApplicationId))
			{
				info.Add("ApplicationId", SystemSettings.LicenseApplicationId);
			}
			else
			{
				info.Add("ApplicationId", SystemSettings.ApplicationId);
			}

			info.Add("Version", base.Version);

			if (localSettingsFile.Exists)
			{
				// The installation date is the creation time of the local settings file, in the
				// sortable "s" format (yyyy-MM-ddTHH:mm:ss).
				info.Add("InstallationDate", new FileInfo(localSettingsFile.FullName).CreationTime.ToString("s"));
				var expire = LocalSettings.UpdatesExpirationDate;
				// Expiration dates in year 2000 or earlier are sent as an empty string; for
				// example, an unset DateTime.MinValue (year 1) becomes "".
				info["UpdatesExpirationDate"] = (expire.Year > 2000 ? expire.ToString("s") : string.Empty);
			}
			info.Add("OSVersion", Environment.OSVersion.ToString());
			info.Add("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString());
			info.Add("CurrentCulture", Thread.CurrentThread.CurrentCulture.EnglishName);
			info.Add("CurrentUICulture", Thread.CurrentThread.CurrentUICulture.EnglishName);
			info.Add("Screen", monitor.Width + "x" + monitor.Height);
			info.Add("Activated", FileSystemEntries.LicenseFile.Exists.ToString());
			info.Add("IsHardwareKeyConnected", HardwareKeyUtils.IsHardwareKeyConnected().ToString());
			info.Add("UpdateLabel", Settings.SoftwareUpdateLabel);

			// Check activations
			var computerCode = this.CreateLicenseManager().GetActivatedComputerCode();
			info["ComputerCode"] = computerCode;
		}

		/// <summary>
		/// The event is raised asynchronously, and only when it has subscribers.
		/// </summary>
		protected virtual void OnSlideshowUpdateNotified()
		{
			if (this.SlideshowUpdateNotified != null)
			{
				DelegateUtils.InvokeAsync(this.SlideshowUpdateNotified, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The base handling runs first. A failure in the domain-level registration is logged and
		/// swallowed, so it cannot replace the original exception.
		/// </summary>
		protected override void RegisterException(Exception exception)
		{
			base.RegisterException(exception);
			try
			{
				DomainHelper.RegisterException(exception);
			}
			catch (Exception ex)
			{
				this.Logger.Error(ex);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Adds up to two independent backup triggers: a fixed interval and a daily time. An
		/// interval of zero or less disables the first.
		/// </summary>
		private void AddBackupScheduledJobs(JobScheduler scheduler)
		{
			var settings = GetDatabaseSettings();

			if (settings.BackupIntervalInHours > 0)
			{
				scheduler.ScheduleEvery(TimeSpan.FromHours(settings.BackupIntervalInHours), new RelayJob(() => this.BackupExecutor.WakeUp()));
			}

			if (!string.IsNullOrEmpty(settings.BackupDayTime))
			{
				var now = DateTime.Now;
				var time = CommonUtils.ParseTime(now, settings.BackupDayTime);
				// A time already passed today moves to tomorrow. For example, with BackupDayTime
				// "02:30" at 10:00, the job is scheduled for 02:30 the next day.
				if (now > time) time = time.AddDays(1);
				scheduler.ScheduleAt(time, new RelayJob(() => this.BackupExecutor.WakeUp()));
			}
		}

		/// <summary>
		/// Integer division puts the cursor at the centre; for a 1920x1080 primary screen it goes
		/// to 960,540.
		/// </summary>
		private void CenterCursorOnPrimaryScreen()
		{
			var primaryScreenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			var x = primaryScreenBounds.Width / 2;
			var y = primaryScreenBounds.Height / 2;
			NativeMethods.SetCursorPos(x, y);
		}

		/// <summary>
		/// SystemNotActivated is raised synchronously, and only when HasToDisplayCheckActivation is
		/// true.
		/// </summary>
		private void CheckActivation()
		{
			if (HasToDisplayCheckActivation())
			{
				DelegateUtils.Invoke(SystemNotActivated, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Copies licensed feature flags into static holders that the domain and Ixvono code read.
		/// LocalSettings gets the expiration date in memory only and is not saved here.
		/// </summary>
		private void CopyFeaturesToDomainFeatures()
		{
			IxvonoHelper.IxvonoQW410 = Features.IxvonoQW410;
			IxvonoHelper.IxvonoDS820 = Features.IxvonoDS820;
			DomainFeatures.IxvonoPanorama = Features.IxvonoPanorama;
			DomainFeatures.IxvonoFineMatte = Features.IxvonoFineMatte;
			DomainFeatures.IxvonoLuster = Features.IxvonoLuster;
			DomainFeatures.LayoutCalculator = Features.LayoutCalculator;
			DomainFeatures.PartialMatte = Features.PartialMatte;
			DomainFeatures.SupportsHeicFormat = Features.SupportsHeicFormat;
			DomainFeatures.SupportsAvifFormat = Features.SupportsAvifFormat;
			DomainFeatures.SupportsPdfFormat = Features.SupportsPdfFormat;
			DomainFeatures.UpdatesExpirationDate = Features.UpdatesExpirationDate;
			DomainFeatures.SupportsPaperMediaTypes = Features.SupportsPaperMediaTypes;
			DomainFeatures.SupportsCY_DISUP = Features.SupportsCY_DISUP;
			GlobalProperties.UpdatesExpirationDate = Features.UpdatesExpirationDate;
			LocalSettings.UpdatesExpirationDate = DomainFeatures.UpdatesExpirationDate;
		}

		private global::LanleDor.ILanleDor CreateLanleDor()
		{
			return new global::LanleDor.LanleDor();
		}

		private void DeleteHPDesignJetLog()
		{
			var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hpldrlgl.lcf");
			FileUtils.SafeDeleteFile(filePath);
		}

		/// <summary>
		/// Major version 5 means the Windows 2000/XP family. Writing under LocalMachine needs
		/// administrator rights, and OpenSubKey returns null when the key is missing.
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
		/// Stops at once when there is no activated computer code. Otherwise it refreshes two
		/// things, and each has its own try block, so one failing does not skip the other.
		/// RefreshFeaturesByCustomerCode always runs afterwards.
		/// </summary>
		private void DownloadOnlineActivationsForThisComputer()
		{
			var logger = LogManager.GetLogger("OnlineActs");
			var licenseManager = this.CreateLicenseManager();
			var computerCode = licenseManager.GetActivatedComputerCode();

			if (StringUtils.IsNullOrEmpty(computerCode))
			{
				return;
			}

			logger.Info("DownloadOnlineActivationsForThisComputer", LogParams.Add("GetActivatedComputerCode", computerCode));

			var proxies = DiLandApp.Core.GetProxies();
			// Web service timeouts are in milliseconds, so each call waits at most 8 seconds.
			proxies.ActivationService.Timeout = 8000;
			proxies.RemoteService.Timeout = 8000;

			try
			{
				// The activation data returned by the service overwrites the local online
				// activations file.
				var activationFileData = proxies.ActivationService.GetActivationNodesByCustomerCodes(computerCode);
				File.WriteAllText(this.FileSystemEntries.OnlineActivationsFile.FullName, activationFileData);
			}
			catch (Exception ex)
			{
				this.Logger.Error(ex);
			}

			try
			{
				// The expiration date is only fetched when the system settings allow it and stats
				// uploads are due. The machine stats XML is sent unformatted, and the reply is
				// stored in the remote settings.
				if (SystemSettings.DownloadUpdatesExpirationDate && this.HasToPingAndUploadStats())
				{
					using (var unitOfWork = new UnitOfWork())
					{
						var stats = RemoteServiceStatsUtils.GetMachineElement(unitOfWork, false);
						var statsText = stats.ToString(SaveOptions.DisableFormatting);
						RemoteSettings.UpdatesExpirationDate = proxies.RemoteService.GetUpdatesExpirationDate(statsText);
						RemoteSettings.Save();
					}
				}
			}
			catch (Exception ex)
			{
				this.Logger.Error(ex);
			}

			this.RefreshFeaturesByCustomerCode();
		}

		/// <summary>
		/// Does nothing when no export directory is configured. Otherwise it queues one stats
		/// export job on the low-priority processor with the daily, weekly and monthly flags.
		/// </summary>
		private void EnqueueAutoExportStats()
		{
			if (Settings.AutoExportStatsDirectory.IsNullOrEmpty())
			{
				return;
			}

			var job = new AutoExportStatsJob(Settings.MachineDescription, new DirectoryInfoEx(Settings.AutoExportStatsDirectory, true), Settings.AutoExportStatsDaily, Settings.AutoExportStatsWeekly, Settings.AutoExportStatsMonthly);
			LowPriorityJobProcessor.Enqueue(job);
		}

		/// <summary>
		/// Skipped entirely on Bramerenlab systems. Names are split on commas, and Distinct drops
		/// exact repeats only, without trimming: "a,a" queues one job, but "a, a" queues two ("a"
		/// and " a").
		/// </summary>
		private void EnqueueDownloadAndImportConfiguration()
		{
			if (SystemSettings.IsBramerenLab) return;

			var names = new List<string>();

			if (!string.IsNullOrEmpty(SystemSettings.ConfigurationsToDownloadAndImport))
			{
				names.AddRange(SystemSettings.ConfigurationsToDownloadAndImport.Split(','));
			}

			if (names.Count > 0)
			{
				foreach (var name in names.Distinct())
				{
					var job = new DownloadAndImportConfigurationJob(Downloader, FileSystemEntries.FilesByHashDirectory, name);
					DefaultJobProcessor.Enqueue(job);
				}
			}
		}

		/// <summary>
		/// GetDownloadFtpServerDigitalSignageJob may return null, in which case nothing is queued.
		/// </summary>
		private void EnqueueDownloadFtpServerDigitalSignageJob()
		{
			var job = this.GetDownloadFtpServerDigitalSignageJob();
			if (job != null)
			{
				LowPriorityJobProcessor.Enqueue(job);
			}
		}

		#endregion
	}
}
