/*
 * Gathers public helpers of the application core that read Settings, SystemSettings and
 * FileSystemEntries to build receipt parameters, run disc drive commands, clean up orders and
 * browser data folders, and queue background jobs for orders, activations, event caches and the
 * export for local clients. Many helpers catch exceptions and pass them to Logger, so callers get
 * no error and simply see nothing happen. The export job copies exported files into a store where
 * each file is named by its hash, then replaces Index.xml under a lock it shares with
 * LocalDiLandServer. The default image command methods split the same correction settings between
 * preview and non-preview lists, and each list goes through IImageEffectService.UpdateCommands
 * before it is returned.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImageEffectServices;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Services.Burning;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.SDSystem.Library;
using Org.Mentalis.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using IOPath = System.IO.Path;
using WindowsSize = System.Windows.Size;
using System.Windows.Forms;
using DomainSettings = ValnoRa.DiLand.Library.Domain.Settings;

namespace ValnoRa.DiLand.WindowsApp
{
    public abstract partial class DiLandAppCoreBase : AppCoreBase
    {
        /// <summary>
        /// Copies the receipt text, barcode options and shop contact lines from Settings into a new
        /// ReceiptParameters on each call, so callers can change the result freely. File names are
        /// printed only when the program tag "rec-files" is set, and the sixth shop line is always
        /// empty.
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
                Footer2 = Settings.ReceiptFooter2,
                PrintOrderEnvelopeA4 = Settings.PrintOrderEnvelopeA4,
                EanCodes = Settings.ReceiptEanCodes,
                QRCode = Settings.ReceiptQRCode,
                GS1DataMatrix = Settings.ReceiptGS1DataMatrix,
                GS1DataMatrix91 = Settings.ReceiptGS1DataMatrix91,
                PrintFileNames = Settings.HasProgramTag("rec-files"),
                Shop1 = Settings.ShopName,
                Shop2 = Settings.ShopAddressLine1,
                Shop3 = Settings.ShopAddressLine2,
                Shop4 = Settings.ShopPhone,
                Shop5 = Settings.ShopEmail,
                Shop6 = string.Empty
            };
        }

        public IReceiptPrinter CreateReceiptPrinterFromString(string parameters)
        {
            // The parameter string is passed unchanged to FullReceiptPrinter, and
            // CreateReceiptPrinter then builds the printer that is returned.
            var printer = new FullReceiptPrinter(parameters);
            return CreateReceiptPrinter(printer);
        }

        public void DeleteAllOrdersIfRequired()
        {
            try
            {
                // When AlwaysDeleteAllOrders is off, the method does nothing at all.
                if (DiLandApp.Core.AlwaysDeleteAllOrders)
                {
                    // With the LanleDor, every order is deleted. Otherwise only printed
                    // orders are archived. Errors are logged and never thrown to the caller.
                    if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
                        DomainHelper.DeleteAllOrders();
                    else
                        DomainHelper.ArchiveAllPrintedOrders();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public void DeleteGeckoFxFolder()
        {
            // gecko version:
            try
            {
                // Each folder has its own try block, so a failure while deleting the Geckofx
                // folder is logged and the WebView2 user data folder is still deleted.
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var gecko = Path.Combine(localAppData, "Geckofx");
                DirectoryUtils.SafeDelete(gecko);
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }

            // web view 2 version:
            try {
                // This path sits under the application's base directory, not under the user
                // profile like the Geckofx folder.
                var webView2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", "WebView2Runtime", "WebView2UserData");
                DirectoryUtils.SafeDelete(webView2);
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }
        }

        public void DiscClose()
        {
            // Close, Lock, SafeClose and Unlock all check SupportsDiscCommands and do nothing when
            // it is false.
            if (SupportsDiscCommands)
                Disc.Close();
        }

        public void DiscEject()
        {
            // Unlike the other disc commands, eject is sent without checking SupportsDiscCommands.
            Disc.Eject();
        }

        public void DiscLock()
        {
            if (SupportsDiscCommands)
                Disc.Lock();
        }

        public void DiscSafeClose()
        {
            if (SupportsDiscCommands)
                Disc.SafeClose();
        }

        public void DiscUnlock()
        {
            if (SupportsDiscCommands)
                Disc.Unlock();
        }

        public void DownloadInvalidActivations()
        {
            // Brameren labs never fetch the invalid activations list.
            if (SystemSettings.IsBramerenLab)
                return;

            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Northbridge Imaging", "Shared");
                var shared = new DirectoryInfoEx(dir, true);
                // The list is stored as InvalidActs.dat in a Shared folder under the common
                // application data directory.
                var invalidFile = shared.GetChildFile("InvalidActs.dat");

                var proxies = DiLandApp.Core.GetProxies();
                // The timeout is set on the proxy before the request, so a slow service ends up in
                // the catch block and is logged.
                proxies.ActivationService.Timeout = 8000;

                var invalidString = proxies.ActivationService.GetInvalidActivations();
                // The file is written only after the call returns, so a failed call leaves any
                // earlier copy untouched.
                File.WriteAllText(invalidFile.FullName, invalidString);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public void EnqueueDownloadOrdersJob()
        {
            // The orders download is queued only when the selvalor is enabled.
            if (DomainHelper.IsSelvaLorEnabled())
            {
                // Enqueue only queues the job; the download runs later on
                // DownloadOrdersJobProcessor.
                DownloadOrdersJobProcessor.Enqueue(new DownloadOrdersJob());
            }
        }

        public void EnqueueExportDataForLocalClients(bool withMessage = true)
        {
            // Preparation jobs for product backgrounds and frames go into the list before the
            // export job, so they come first in list order.
            var jobs = new List<Job>();
            var settings = DomainSettings.GetSettings(null);
            if (settings.HasToPrepareBackgrounds) jobs.Add(new PrepareProductBackgroundsJob());
            if (settings.HasToPrepareFrames) jobs.Add(new PrepareProductFramesJob());

            var createFile = false;

            if (DiLandApp.Core.SystemSettings.IsQualanex) createFile = false;

            // The body runs later, on whichever processor executes the job; ctx is used for status
            // checks and progress reports.
            var job = new RelayExJob(ctx =>
            {
                using (var tmp = new TemporaryContext())
                {
                    var tmpDir = tmp.GetDirectory();
                    // normal export
                    var exportJob = new ExportDataJob(tmpDir)
                                    {
                                        ExportExternalFiles = false,
                                        ProductLibrary = "DILAND",
                                        ExportDiLandOutputProfile = true
                                    };
                    var exportResult = exportJob.Execute();
                    if (exportResult.Succedeed)
                    {
                        var exportSuccedeedResult = exportResult.CastJobResult<ExportDataJobResult>();

                        var filesDir = DiLandRepository.Current.ExportDataToClientsDirectory;
                        var index = new XElement("Index");

                        var filesInTmp = Directory.GetFiles(tmpDir.FullName, "*.*", SearchOption.AllDirectories)
                            .Select(x => new FileInfoEx(x));

                        foreach (var file in filesInTmp)
                        {
                            var hash = file.Hash();
                            var directory = string.Empty;
                            if (file.Parent.FullName != tmpDir.FullName)
                            {
                                directory = file.Parent.Name;
                            }
                        }

                        // create index
                        foreach (var file in filesInTmp)
                            exportSuccedeedResult.Files.Add(new ExportDataJobFileInfo(file.FullName));

                        // Each file is stored once in ExportDataToClientsDirectory under its hash.
                        // The index maps the original name and directory to that hash, so clients
                        // can rebuild the layout from Index.xml.
                        var actionCount = 0;
                        foreach (var fileInfo in exportSuccedeedResult.Files)
                        {
                            // Checked once for each file, before any work is done on it.
                            ctx.CheckStatus();
                            try
                            {
                                var originalFile = fileInfo.File;
                                // When a TinyFile is present, it is hashed and copied in place of
                                // the full file, but the index still records the original file's
                                // name and directory.
                                var file = fileInfo.TinyFile ?? fileInfo.File;
                                // A missing file is skipped with no index entry and no progress
                                // report.
                                if (!file.Exists) continue;

                                var hash = file.Hash();
                                var directory = string.Empty;
                                // Files lying directly in the temp directory get an empty
                                // Directory attribute; deeper files get their path relative to the
                                // repository directory's name.
                                if (originalFile.Parent.FullName != tmpDir.FullName)
                                {
                                    directory = originalFile.GetRelativePathUntilDirectoryName(
                                        DiLandRepository.Current.Directory.Name);
                                }
                                var moveTo = filesDir.GetChildFile(hash);
                                // Content whose hash is already stored is not copied again, so
                                // identical files share one stored copy.
                                if (!moveTo.Exists)
                                {
                                    file.CopyThroughtTo(moveTo.FullName);
                                }
                                index.Add(new XElement("File",
                                    new XAttribute("Name", originalFile.Name),
                                    new XAttribute("Directory", directory),
                                    new XAttribute("Hash", hash)));

                                // Only files that succeed are counted, so skipped or failed files
                                // leave the final count below the total.
                                ctx.ReportProgress(++actionCount, exportSuccedeedResult.Files.Count);
                            }
                            catch (Exception e)
                            {
                                // A failure is logged with the file's path and the loop goes on;
                                // that file then has no index entry.
                                Logger.Error(fileInfo.File.FullName, e);
                            }
                        }

                        // The index is written to Index.tmp and then moved over Index.xml while
                        // the lock is held, so code taking the same lock never sees a half-written
                        // index. The index is replaced only after a successful export.
                        lock (LocalDiLandServer.IndexFileSyncObject)
                        {
                            var indexFile = filesDir.GetChildFile("Index.xml");
                            var indexTmpFile = filesDir.GetChildFile("Index.tmp");
                            index.Save(indexTmpFile.FullName);
                            indexTmpFile.MoveTo(indexFile.FullName, true);
                        }
                    }

                    // export speedy file

                    if (createFile)
                    {
                        var speedyFile = tmp.GetFile();
                        var speedyExportJob = new ExportDataJob(speedyFile)
                                              {
                                                  ProductLibrary = "DILAND",
                                                  ExportDiLandOutputProfile = true
                                              };
                        var speedyResult = speedyExportJob.Execute();
                        if (speedyResult.Succedeed)
                        {
                            lock (Server)
                            {
                                var dataZip = DiLandRepository.Current.Directory.GetChildFile("Data.zip");
                                speedyFile.MoveTo(dataZip.FullName, true);
                            }
                        }
                    }
                    else
                    {
                        // Data.zip is replaced by an empty file while the lock on Server is held.
                        lock (Server)
                        {
                            var dataZip = DiLandRepository.Current.Directory.GetChildFile("Data.zip");
                            FileUtils.CreateEmptyFile(dataZip.FullName);
                        }
                    }

                    // Runs once the Data.zip step has finished, whether or not the export
                    // succeeded.
                    UpdateLastSynchronizationKey();
                }
            });
            jobs.Add(job);
            // With a message, the jobs run in ExecuteJobWindow over the main window, and a dialog
            // is shown after ExecuteJobs returns. Otherwise they are queued on DefaultJobProcessor
            // and the method returns at once.
            if (withMessage)
            {
                ExecuteJobWindow.ExecuteJobs(System.Windows.Application.Current.MainWindow, jobs);
                DialogUtils.ShowInformation(System.Windows.Application.Current.MainWindow,
                    LocManager.GetString("S_Config_Settings_EnqueueExportDataForLocalClients_Done"));
            }
            else
                DefaultJobProcessor.Enqueue(jobs);
        }

        public void EnqueueExportPhotos()
        {
            // Only wakes EventPhotosFileCreator; the export itself happens there.
            EventPhotosFileCreator.WakeUp();
        }

        public void EnqueueOperationsAfterSettings()
        {
            // After settings change, the only follow-up queued is the orders download job.
            EnqueueDownloadSolnovexOrdersJob();
        }

        public void EnqueueUpdateEventsCache()
        {
            var eventsDir = GetEventsDirectory();
            // Nothing is queued when no events directory is configured.
            if (eventsDir != null)
            {
                // The cache is built in LocalEventsCacheDirectory on the low priority processor,
                // with its own "UpdateEventsCache" logger.
                var job = new PrepareEventsCacheJob(eventsDir.FullName, FileSystemEntries.LocalEventsCacheDirectory.FullName)
                          {
                              Logger = LogManager.GetLogger("UpdateEventsCache")
                          };
                LowPriorityJobProcessor.Enqueue(job);
            }
        }

        public void EnsureOnlineActivationsAndRefreshFeatures(bool forceDownload)
        {
            // The download runs synchronously only when the activations file is missing or
            // forceDownload is set, and its errors are logged. Features are then refreshed from
            // whatever file is present.
            if (!FileSystemEntries.OnlineActivationsFile.Exists || forceDownload)
            {
                try
                {
                    DownloadOnlineActivationsForThisComputer();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            RefreshFeaturesByCustomerCode();

            // A second download is always queued on DefaultJobProcessor, so a background refresh
            // follows even right after a synchronous download.
            DefaultJobProcessor.Enqueue(new RelayJob(DiLandApp.Core.DownloadOnlineActivationsForThisComputer));
        }

        public void ExporOrderXml(Order order, string directory)
        {
            try
            {
                // The XML is first written to a temporary file and then moved to a new GUID-based
                // name, so the final .xml name appears only after the content is fully written.
                // Errors are logged and the caller is not told.
                var finalFile = new FileInfoEx(Path.Combine(directory, Guid.NewGuid().ToString() + ".xml"));
                var tempFile = finalFile.GetTemporary(true);
                var xml = order.ToReceiptElement("en");
                File.WriteAllText(tempFile.FullName, xml);
                tempFile.MoveTo(finalFile.FullName, true);
            }
            catch (Exception e)
            {
                DiLandApp.Core.Logger.Error(e);
            }
        }

        public bool FileExistsInBaseDirectory(string fileName)
        {
            // fileName is resolved against the application's base directory.
            return File.Exists(IOPath.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
        }

        public WindowsSize GetActualMainWindowSize()
        {
            var res = GetMainWindowSize();
            // When GetMainWindowSize gives an empty size, the primary screen bounds are used
            // instead; for example, a 1920 by 1080 screen gives Size(1920, 1080).
            if (res.IsEmpty)
            {
                var size = Screen.PrimaryScreen.Bounds;
                return new WindowsSize(size.Width, size.Height);
            }
            return res;
        }

        public string GetApplicationId()
        {
            var appIdFile = FileSystemEntries.ApplicationIdFile;
            // Returns the text of ApplicationIdFile, with "Standard" as the default.
            return appIdFile.ReadAllTextOrDefault("Standard");
        }

        public ImageCommand GetAutoCorrectionCommand()
        {
            // Without LanrenexMatic support, the plain AutoCorrection effect with strength 1 is used.
            ImageCommand command = new ImageCommand(ImageEffect.AutoCorrection, 1);
            if (DiLandApp.Core.SupportsLanrenexMaticEnhance)
            {
                List<AutoCorrectionLevel> AutoCorrectionArray = new List<AutoCorrectionLevel>
                                                                {
                                                                    AutoCorrectionLevel.Low,
                                                                    AutoCorrectionLevel.Medium,
                                                                    AutoCorrectionLevel.High
                                                                };

                // LanrenexMatic takes the level as a position in this list: Low 0, Medium 1, High 2.
                // For example, Medium gives LanrenexMaticEnhance with value 1.
                int indexOfLevel = AutoCorrectionArray.IndexOf(Settings.AutoCorrectionDefaultLevel);
                // A level that is not in the list makes IndexOf return -1, and that -1 is passed
                // on unchanged.
                command = new ImageCommand(ImageEffect.LanrenexMaticEnhance, indexOfLevel);
            }
            return command;
        }

        public Burner GetBurner()
        {
            // The burner is looked up once and kept in the field. If the service returns null, the
            // field stays null and the next call asks again.
            if (burner == null)
            {
                var burningService = ServiceManager.GetService<IBurningService>();
                burner = burningService.GetBurnerByName(null);
            }
            return burner;
        }

        public IniReader GetDebugIni()
        {
            // A new reader for the debug ini in the base directory is created on each call.
            var iniPath = IOPath.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.DiLand.Debug.ini");
            return new IniReader(iniPath);
        }

        /// <summary>
        /// The same settings are split by mode. EnabledWithPreview goes here or into
        /// GetDefaultImageCommands, and EnabledWithoutPreview goes into
        /// GetDefaultFixedImageCommandsWithoutPreview. Machine red-eye correction also needs
        /// LanrenexMatic support.
        /// </summary>
        public ICollection<ImageCommand> GetDefaultFixedImageCommands()
        {
            var res = new List<ImageCommand>();

            // Red-eye correction is added only when LanrenexMatic support is present; face
            // correction needs only its mode.
            if ((Settings.AutoRedEyeCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithPreview) && SupportsLanrenexMaticEnhance)
                res.Add(new ImageCommand(ImageEffect.LanrenexMaticRedEye, 1));

            if (Settings.FaceCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithPreview)
                res.Add(GetFaceCorrectionCommand());
            // The list goes through UpdateCommands before it is returned, as in the other two
            // default command methods.
            var imageEffectService = ServiceManager.GetService<IImageEffectService>();
            imageEffectService.UpdateCommands(res);
            return res;
        }

        /// <summary>
        /// Holds the EnabledWithoutPreview commands. Auto correction also belongs here, while its
        /// preview case goes into GetDefaultImageCommands.
        /// </summary>
        public ICollection<ImageCommand> GetDefaultFixedImageCommandsWithoutPreview()
        {
            var res = new List<ImageCommand>();

            if ((Settings.AutoRedEyeCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithoutPreview) && SupportsLanrenexMaticEnhance)
                res.Add(new ImageCommand(ImageEffect.LanrenexMaticRedEye, 1));

            if (DiLandApp.Core.Settings.AutoCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithoutPreview)
                res.Add(GetAutoCorrectionCommand());

            if (Settings.FaceCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithoutPreview)
                res.Add(GetFaceCorrectionCommand());
            var imageEffectService = ServiceManager.GetService<IImageEffectService>();
            imageEffectService.UpdateCommands(res);
            return res;
        }

        public ICollection<ImageCommand> GetDefaultImageCommands()
        {
            var res = new List<ImageCommand>();

            if (DiLandApp.Core.Settings.AutoCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithPreview)
                res.Add(GetAutoCorrectionCommand());

            // Each curve and levels value adds a command only when it is above zero. For example,
            // a shadow value of 5 gives Curve_Shadow with 5, and the brightness value feeds
            // Curve_Midtones.
            if (Settings.DefaultCurveShadowCorrectionValue > 0)
                res.Add(new ImageCommand(ImageEffect.Curve_Shadow, Settings.DefaultCurveShadowCorrectionValue));

            if (Settings.DefaultCurveBrightnessCorrectionValue > 0)
                res.Add(new ImageCommand(ImageEffect.Curve_Midtones, Settings.DefaultCurveBrightnessCorrectionValue));

            if (Settings.DefaultCurveHighlightCorrectionValue > 0)
                res.Add(new ImageCommand(ImageEffect.Curve_Highlight, Settings.DefaultCurveHighlightCorrectionValue));

            if (Settings.DefaultLevelsShadowCorrectionValue > 0)
                res.Add(new ImageCommand(ImageEffect.Levels_Shadow, Settings.DefaultLevelsShadowCorrectionValue));

            if (Settings.DefaultLevelsHighlightCorrectionValue > 0)
                res.Add(new ImageCommand(ImageEffect.Levels_Highlight, Settings.DefaultLevelsHighlightCorrectionValue));
            var imageEffectService = ServiceManager.GetService<IImageEffectService>();
            imageEffectService.UpdateCommands(res);

            return res;
        }

        public Job GetDownloadFtpServerDigitalSignageJob()
        {
            var ftpSettingsFile = SystemSettings.FtpServerDigitalSignageFtpSettingsFile;
            // Returns null when no FTP settings file is configured, so callers must allow for a
            // missing job.
            if (ftpSettingsFile.IsNullOrEmpty()) return null;
            var cacheDirectory = FileSystemEntries.FtpServerIdleCacheDirectory;
            var finalDirectory = FileSystemEntries.FtpServerIdleFinalDirectory;
            // The suffixes are the skin name (or "Default"), the two-letter language, the monitor
            // size in pixels and MathUtils.Simplify of width and height joined by x, all
            // lowercased. For example, skin "Blue", culture de-DE and 1920x1080 give "blue", "de",
            // "1920x1080" and the simplified pair.
            var suffixes = new List<string>();
            suffixes.Add(Settings.Skin.OrDefault("Default"));
            suffixes.Add(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
            var size = SystemInformation.PrimaryMonitorSize;
            suffixes.Add(size.Width + "x" + size.Height);
            suffixes.Add(string.Join("x", MathUtils.Simplify(size.Width, size.Height)));
            return new DownloadFtpServerDigitalSignageJob(ftpSettingsFile, cacheDirectory.FullName, finalDirectory.FullName,
                suffixes.Select(x => x.ToLower()).ToList());
        }

        public Job GetDownloadUpdateJob(DownloadUpdateType updateType)
        {
            var currentDir = AppDomain.CurrentDomain.BaseDirectory;
            var iniFile = new FileInfoEx(IOPath.Combine(currentDir, "SDS_Info.ini"));
            var iniReader = new IniReader(iniFile.FullName);
            // The program name comes from the SDS section of SDS_Info.ini in the base directory.
            // Without it, no update job is built and null is returned.
            var program = iniReader.ReadString("SDS", "Program", null);
            if (!string.IsNullOrEmpty(program))
            {
                var version = this.Version;
                var softwareUpdateLabel = Settings.SoftwareUpdateLabel;
                return new DownloadUpdateJob(program, version, updateType, softwareUpdateLabel, currentDir);
            }
            return null;
        }

        public DirectoryInfoEx GetEventsDirectory()
        {
            // Returns null when Settings.EventsDirectory is empty; callers such as
            // EnqueueUpdateEventsCache check for that.
            if (!string.IsNullOrEmpty(Settings.EventsDirectory))
                return new DirectoryInfoEx(Settings.EventsDirectory, false);
            return null;
        }

        public System.Collections.Generic.List<FontFamily> GetFontFamilies(Product product)
        {
            // Fonts are taken from FontsToUseDirectory when it holds any files, then from
            // FontsDirectory for home clients, and otherwise from the product. The trailing
            // backslash makes the URI point to the folder itself.
            if (FileSystemEntries.FontsToUseDirectory.CountFiles(false) > 0)
            {
                return Fonts.GetFontFamilies(
                    new Uri(FileSystemEntries.FontsToUseDirectory.FullName.EnsureSuffix("\\")).AbsoluteUri).ToList();
            }
            else if (SystemSettings.IsHomeClient)
            {
                return Fonts.GetFontFamilies(
                    new Uri(FileSystemEntries.FontsDirectory.FullName.EnsureSuffix("\\")).AbsoluteUri)
                             .ToList();
            }
            else
                return product.GetFontFamilies();
        }

        public BitmapImage GetLogo()
        {
            // Candidates are tried in order, and the first one that loads is returned. A load
            // failure is logged and the next candidate is tried; null means none could be loaded.
            var candidates = GetLogoCandidateFiles();
            foreach (var candidate in candidates)
            {
                try
                {
                    return ImagingUtils.GetBitmapImageAndCache(candidate.FullName);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            return null;
        }

        public FileInfoEx GetLogoAppFile()
        {
            var defaultLogoAppFile = FileSystemEntries.DefaultLogoAppFile;
            // DefaultLogoAppFile wins whenever it exists and is not test-opened, unlike the
            // candidates in GetLogoFile.
            if (defaultLogoAppFile.Exists)
                return defaultLogoAppFile;
            return GetLogoFile();
        }

        public FileInfoEx GetLogoFile()
        {
            var candidates = GetLogoCandidateFiles();
            foreach (var candidate in candidates)
            {
                try
                {
                    // The image is opened only to prove the file is readable; it is disposed and
                    // the file itself is returned.
                    using (ImagingUtils.OpenImage(candidate.FullName))
                    {
                        return candidate;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            return null;
        }

        public string GetMacAddress()
        {
            // Only Ethernet adapters whose address string has at least 12 characters are kept,
            // sorted as strings, and the first one is the result. For example, "00AA11223344"
            // sorts before "1B2C3D4E5F60".
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(x => x.GetPhysicalAddress().ToString()).Where(x => x != null && x.Length >= 12).Select(x => x)
                .OrderBy(x => x).ToList();

            var firstMac = adapters.FirstOrDefault();
            // With no such adapter, an empty string is returned and LastMac.dat is left alone.
            if (firstMac == null)
                return string.Empty;
            try
            {
                var dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Northbridge Imaging", "Shared");
                var shared = new DirectoryInfoEx(dir, true);
                var lastMacFile = shared.GetChildFile("LastMac.dat");
                // LastMac.dat holds the protected list of addresses from the last write. If the
                // first address is already in it, the method returns without rewriting the file.
                if (lastMacFile.Exists)
                {
                    var lastMacs = ValnoRa.Base.Utils.SecurityUtils.LocalMachineUnprotect(File.ReadAllLines(lastMacFile.FullName)).ToList();
                    if (lastMacs.Contains(firstMac))
                        return firstMac;
                }
                // Otherwise the file is overwritten with the current sorted list. An error is
                // logged and the first address is still returned.
                File.WriteAllLines(lastMacFile.FullName, ValnoRa.Base.Utils.SecurityUtils.LocalMachineProtect(adapters.ToArray()));
            }
            catch (Exception e)
            {
                Logger.Error("GetMacAddress", e);
            }
            return firstMac;
        }

        public string GetMachineGroup()
        {
            // A mandatory group in SystemSettings overrides everything. Otherwise the user's
            // MachineGroup is used, falling back to SystemSettings.MachineGroup when it has no
            // value.
            if (SystemSettings.MandatoryMachineGroup.HasContent())
                return SystemSettings.MandatoryMachineGroup;
            return Settings.MachineGroup.OrDefault(SystemSettings.MachineGroup);
        }
    }
}
