/*
 * Runs the app core's maintenance, licensing and startup routines, and handles its order and
 * cash-device events. Statistics go to the remote service, and old burn folders, printer logs,
 * downloaded emails, generated barcodes and output profile orders are purged. Licensed features
 * are rebuilt from the activation files and settings, and printer drivers, network adapters and
 * the web proxy are set up. Most routines open their own UnitOfWork or Session and dispose it
 * before returning, so they share no open data context. Shared state lives on the core instance
 * (FlashAirIsConnected, HasNewFilesToImportFromOutputProfiles, LastCashbackAmount) and in the
 * static Features and PrinterDriverRegistry. The stats upload and watch-folder scan run as queued
 * jobs, while the order handlers load orders again by replication id before printing.
 */
namespace ValnoRa.DiLand.WindowsApp {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using BarcodeLib;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Libraries;
    using ValnoRa.Base.Libraries.PortableDeviceLib;
    using ValnoRa.Base.Licensing;
    using ValnoRa.Base.Logging;
    using ValnoRa.Base.Utils;
    using ValnoRa.Base.Workers;
    using ValnoRa.Base.WindowsApp;
    using ValnoRa.DiLand.Library;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
    using ValnoRa.DiLand.Library.Utils;
    using ValnoRa.DiLand.Interfaces;
    using ValnoRa.DiLand.Interfaces.Simulators;
    using ValnoRa.DiLand.WebReferences;
    using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
    using ValnoRa.DiLand.WindowsApp.Kis;
    using ValnoRa.DiLand.WindowsApp.Receipts;
    using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
    using ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters;
    using ValnoRa.DiLand.WindowsApp.Utils;
    using Bio;
    using ThoughtWorks.QRCode.Codec;
    using DevExpress.Xpo;
    using ValnoRa.Base.AtalasoftTools;
    using Epson_A;
    using ValnoRa.Base.StarBurnTools;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.WindowsApp.Properties;
    using ValnoRa.Base.ComponentModel;
    using System.Runtime.InteropServices;
    using baseX = ValnoRa.Base;

    public abstract partial class DiLandAppCoreBase : AppCoreBase {
        /// <summary>
        /// Returns at once when HasToPingAndUploadStats says no. Otherwise it queues a relay job
        /// named "PingAndUploadStats", so gathering, uploading and committing all run on the job
        /// processor rather than on the caller's thread.
        /// </summary>
        private void PingAndUploadStats() {
            if (!HasToPingAndUploadStats()) {
                return;
            }

            MultiJobProcessor.Enqueue("PingAndUploadStats", new baseX.Jobs.RelayJob(() => {
                using (var uow = new UnitOfWork()) {
                    // Prices are included when a machine group is set or the system settings ask
                    // for them; either one is enough.
                    bool includePrices = DiLandApp.Core.Settings.MachineGroup.HasContent() || DiLandApp.Core.SystemSettings.StatsWithPrices;

                    XElement machineElement = WindowsApp.Utils.RemoteServiceStatsUtils.GetMachineElement(uow, includePrices);
                    // DisableFormatting serialises the element on one line, with no indentation
                    // whitespace in the text sent to RegisterStats.
                    string machineText = machineElement.ToString(SaveOptions.DisableFormatting);

                    var proxy = ProxyManager.GetProxies().RemoteService;
                    proxy.RegisterStats(machineText);

                    // The commit comes after RegisterStats, so if the upload throws, the unit of
                    // work is disposed without committing whatever was changed in it.
                    uow.CommitChanges();
                }
            }));
        }

        /// <summary>
        /// Queues an upload only when at least one Stats row matches the upload criteria. The
        /// Session is disposed before PingAndUploadStats runs, and that method checks
        /// HasToPingAndUploadStats a second time.
        /// </summary>
        private void PingAndUploadStatsForPendingStatsToUpload() {
            if (!HasToPingAndUploadStats()) {
                return;
            }

            bool thereArePendingStats = false;

            using (var session = new Session()) {
                if (new XPCollection<Stats>(session, StatsBase.GetUploadCriteria()).Any()) {
                    thereArePendingStats = true;
                }
            }

            if (thereArePendingStats) {
                this.PingAndUploadStats();
            }
        }

        /// <summary>
        /// Deletes every subfolder of the burns directory except the one named with today's date in
        /// yyyy-MM-dd form, compared ignoring case. A folder named for yesterday, or with any other
        /// name, is deleted.
        /// </summary>
        private void PurgeBurnsDirectory() {
            var rootBurnsDirectory = DiLandRepository.Current.BurnsDirectory;

            string todayDirectoryName = DateTime.Today.ToString("yyyy-MM-dd");

            // ToList takes a snapshot of the listing before any folder is deleted from it.
            var dirs = rootBurnsDirectory.GetDirectories("*").ToList();
            foreach (var dir in dirs) {
                if (dir.Name.Equals(todayDirectoryName, StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }

                dir.SafeDelete();
            }
        }

        /// <summary>
        /// Deletes printer log subfolders created at least 30 days before midnight today. A folder
        /// created 30 days ago at 15:00 is 29 days and 9 hours old and is kept; one created 31 days
        /// ago at 15:00 is 30 days and 9 hours old and is deleted. Any exception is logged and ends
        /// the loop, so the remaining folders wait for the next run.
        /// </summary>
        private void PurgeIxvonoPrintersLogJob() {
            try {
                var dirs = new DirectoryInfoEx(this.IxvonoPrintersLogFolderPath, true);
                foreach (var dir in dirs.GetDirectories("*")) {
                    // The creation time is read through a plain DirectoryInfo built from the
                    // folder's full path.
                    var creationTime = new DirectoryInfo(dir.FullName).CreationTime;
                    if (DateTime.Today - creationTime >= TimeSpan.FromDays(30)) {
                        dir.SafeDelete();
                    }
                }
            } catch (Exception ex) {
                this.Logger.Error("PurgeIxvonoPrintersLogJob", ex);
            }
        }

        private void PurgeEmailPhotoSourceDownloadedEmails() {
            // Retention in days. Zero or a negative value turns the purge off.
            var nd = DiLandApp.Core.Settings.EmailPhotoSourceNumberOfDaysBeforeEmailsElimination;
            if (nd > 0) {
                // With 7 days, emails older than now minus 7 days are purged. DateTime.Now keeps
                // the time of day, unlike the folder purges above, which use midnight.
                var olderThan = DateTime.Now.AddDays(-1 * nd);
                EmailPhotoSourceManager.Purge(olderThan);
            }
        }

        /// <summary>
        /// Keeps the GeneratedBarcode table bounded. Above 100,000 rows the table is emptied and
        /// VACUUM reclaims file space; otherwise only the 10,000 rows with the highest Oid are
        /// kept. With 50,000 rows, 40,000 are deleted; with 150,000, all are deleted.
        /// </summary>
        private void PurgeGeneratedBarcodes() {
            using (var uow = new UnitOfWork()) {

                // The cast needs the provider to return COUNT(*) as a boxed Int64; any other boxed
                // type throws InvalidCastException.
                var count = (long)uow.ExecuteScalar("SELECT COUNT(*) FROM GeneratedBarcode");
                if (count > 100_000) {
                    uow.ExecuteNonQuery("DELETE FROM GeneratedBarcode");
                    uow.ExecuteNonQuery("VACUUM");
                } else {
                    // Highest Oid is taken as newest, so this keeps the last 10,000 barcodes
                    // generated and deletes the rest.
                    uow.ExecuteNonQuery("DELETE FROM GeneratedBarcode WHERE Oid NOT IN (SELECT Oid FROM (SELECT Oid FROM GeneratedBarcode ORDER BY Oid DESC LIMIT 10000))");
                }

                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Each output profile purges its own orders. A failure in one is logged under
        /// "PurgeOutputProfileOrders", and the loop goes on to the next profile.
        /// </summary>
        private void PurgeOutputProfileOrders() {
            using (var uow = new UnitOfWork()) {
                foreach (var outputProfile in DomainHelper.GetOutputProfiles(uow)) {
                    try {
                        outputProfile.PurgeOrders();
                    } catch (Exception ex) {
                        LogManager.GetLogger("PurgeOutputProfileOrders").Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Features from the activated computer code. The activation files are read first,
        /// then the expiration date from local settings and then the remote one can push the date
        /// later, and a fallback applies when no date was found. The domain features and the Bio
        /// license flag are updated at the end.
        /// </summary>
        private void RefreshFeaturesByCustomerCode() {
            var logger = LogManager.GetLogger("OnlineActs");

            var lm = CreateLicenseManager();
            var cc = lm.GetActivatedComputerCode();
            // With no activated code, Features and the domain copies are left exactly as they
            // were.
            if (cc.IsNullOrEmpty()) {
                return;
            }

            logger.Info("RefreshFeaturesByCustomerCode", LogParams.Add("GetActivatedComputerCode", cc));

            // Activation entries are matched against the hashed code, never against the raw one.
            var hashedCustomerManagementCode = cc.HashString();
            var expiresOn = DateTime.MinValue;
            DateTime? lastSubscriptionUpdateExpirationDate = null;
            string features = string.Empty;
            int maxNumberOfConcurrentWebClients = 0;

            // Both files are read, and the file whose Version attribute is latest wins. A file
            // whose Version is not later than the best seen so far is skipped. A winning file
            // resets the date and features before its entries are scanned.
            foreach (var file in new[] { FileSystemEntries.OnlineActivationsFile, FileSystemEntries.OfflineActivationsFile }) {
                try {
                    if (!file.Exists) {
                        continue;
                    }

                    // Any failure to load, decompress, parse or read a required attribute is
                    // logged, and the loop moves to the next file. Values assigned before the
                    // failure are kept.
                    var rootElement = XElement.Load(file.FullName);
                    var current = XmlConvert.ToDateTime(rootElement.Attribute("Version").Value);
                    if (expiresOn >= current) {
                        continue;
                    }

                    expiresOn = current;
                    lastSubscriptionUpdateExpirationDate = null;
                    features = string.Empty;

                    var s = rootElement.Value.DecompressString();
                    logger.Info(s);
                    var document = XElement.Parse(s);
                    // Within the decompressed document, each A element whose C attribute equals
                    // the hashed code is a match. Among the matches, the one with the latest E
                    // date supplies the features.
                    foreach (var current2 in document.Descendants("A")) {
                        var code = current2.Attribute("C").Value;
                        if (code.Equals(hashedCustomerManagementCode, StringComparison.OrdinalIgnoreCase)) {
                            var candidate = XmlConvert.ToDateTime(current2.Attribute("E").Value);
                            if (lastSubscriptionUpdateExpirationDate == null || candidate > lastSubscriptionUpdateExpirationDate.Value) {
                                lastSubscriptionUpdateExpirationDate = candidate;
                                features = current2.Attribute("FF").Value;
                                logger.Info("OK");
                            }

                            // This value is taken from every match, not only the latest one, so
                            // the last match in document order sets it. It is 0 when the attribute
                            // is missing.
                            maxNumberOfConcurrentWebClients = XLinqUtils.GetAttributeValueOrDefault<int>(current2, "M", 0);
                        }
                    }
                } catch (Exception ex) {
                    this.Logger.Error(ex);
                }
            }

            // A yyyy-MM setting stands for the last day of that month. February becomes 1
            // February, plus one month, minus one day, which is the 28th or 29th. It replaces the
            // file date only when later. ParseExact throws FormatException for any other format,
            // and no try block here catches it.
            if (this.SystemSettings.UpdatesExpirationDate.HasContent()) {
                var tempDate = DateTime.ParseExact(this.SystemSettings.UpdatesExpirationDate, "yyyy-MM", CultureInfo.InvariantCulture);
                var candidate = tempDate.AddMonths(1).AddDays(-1);
                if (lastSubscriptionUpdateExpirationDate == null || candidate > lastSubscriptionUpdateExpirationDate.Value) {
                    lastSubscriptionUpdateExpirationDate = candidate;
                }
            }

            // The remote date counts only when downloading it is enabled and it is set above
            // MinValue, and it wins only when later still.
            if (this.SystemSettings.DownloadUpdatesExpirationDate && this.RemoteSettings.UpdatesExpirationDate > DateTime.MinValue) {
                if (lastSubscriptionUpdateExpirationDate == null || this.RemoteSettings.UpdatesExpirationDate > lastSubscriptionUpdateExpirationDate.Value) {
                    lastSubscriptionUpdateExpirationDate = this.RemoteSettings.UpdatesExpirationDate;
                }
            }

            // When the date came only from settings, features is still empty, and Split gives a
            // single empty entry to Initialize.
            if (lastSubscriptionUpdateExpirationDate != null) {
                Features.Initialize(lastSubscriptionUpdateExpirationDate.Value, features.Split(','));
            } else if (FileSystemEntries.OfflineActivationsFile.Exists) {
                // With no date found but an offline activation file present, features are granted
                // until one year after installation, with no feature list.
                var offlineUpdateDate = this.LocalSettings.InstallationDate.AddYears(1);
                Features.Initialize(offlineUpdateDate, null);
            } else {
                Features.Initialize(DateTime.MinValue, null);
            }

            Features.MaxNumberOfConcurrentWebClients = maxNumberOfConcurrentWebClients;

            // Features must be fully initialised before these two calls, which read from it.
            this.CopyFeaturesToDomainFeatures();
            this.UpdateIsBioLicensed();
        }

        /// <summary>
        /// Checks the card connection on a pool task and waits at most 2000 ms. A timeout or an
        /// exception leaves FlashAirIsConnected false. A timed-out task keeps running, and its
        /// result is never read.
        /// </summary>
        private void RefreshFlashAir() {
            if (!this.Settings.FlashAirEnabled) {
                return;
            }

            // Exceptions are caught inside the task, so reading Result after a completed wait
            // cannot throw an AggregateException.
            var connectionCheck = Task.Factory.StartNew<bool>(() => {
                var flashAirClient = new FlashAirClient(this.Settings.FlashAirCardName);

                try {
                    flashAirClient.CheckConnection();
                    return true;
                } catch (Exception ex) {
                    LogManager.GetLogger("RefreshFlashAir").Error(ex);
                    return false;
                }
            });

            if (connectionCheck.Wait(2000)) {
                this.FlashAirIsConnected = connectionCheck.Result;
            } else {
                this.FlashAirIsConnected = false;
            }
        }

        /// <summary>
        /// Registers the simulator driver every time, and registers the other drivers only when
        /// their native DLLs sit in the application's base directory.
        /// </summary>
        private void RegisterPrinterDrivers() {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            PrinterDriverRegistry.Register(typeof(SimulatorPrinterDriver), new SimulatorPrinterDriver());
            if (File.Exists(Path.Combine(baseDirectory, "PSM_SDKLib.dll"))) {
                PrinterDriverRegistry.Register(typeof(SLD700PrinterDriver), new SLD700PrinterDriver());
                PrinterDriverRegistry.Register(typeof(DX100PrinterDriver), new DX100PrinterDriver());
            }

            // Only the SLD800 registration is wrapped, so an error there is logged and the KIS
            // step below still runs.
            try {
                if (CommonUtils.IsWindowsVistaOrLater && File.Exists(Path.Combine(baseDirectory, "PSM_SDK.dll"))) {
                    PrinterDriverRegistry.Register(typeof(SLD800PrinterDriver), new SLD800PrinterDriver());
                }
            } catch (Exception ex) {
                this.Logger.Error(ex);
            }

            if (this.SystemSettings.IsKis) {
                // An existing Lanledor is reused. A new one is created only when that is
                // possible.
                if (this.LanleDor != null) {
                    PrinterDriverRegistry.Register(typeof(KisPrinterDriver), new KisPrinterDriver(this.LanleDor));
                } else if (this.CanCreateLanleDorInstance()) {
                    PrinterDriverRegistry.Register(typeof(KisPrinterDriver), new KisPrinterDriver(this.CreateLanleDor()));
                }
            }
        }

        /// <summary>
        /// Returns at once when the lab flag in the system settings is set; otherwise
        /// runScheduledTasksCalledOn ends up holding the current time.
        /// </summary>
        private void RemoteServiceRunScheduledTasks() {
            if (this.SystemSettings.IsBramerenLab) {
                return;
            }

            if (this.runScheduledTasksCalledOn == DateTime.MinValue) {
                this.runScheduledTasksCalledOn = DateTime.Today;
            }

            this.runScheduledTasksCalledOn = DateTime.Now;
        }

        /// <summary>
        /// Makes a one-time copy of the settings file and the default repository into the full
        /// restore directory. The copy is skipped when that directory already has content.
        /// </summary>
        private void SaveInitialFullRestoreData() {
            var aFileSystemEntries = this.FileSystemEntries;
            var restoreDataDirectory = aFileSystemEntries.FullRestoreDataDirectory;
            if (restoreDataDirectory.HasContent()) {
                return;
            }
            // Copies only when the source exists and the destination does not, so an existing copy
            // is never overwritten.
            Action<FileInfoEx, FileInfoEx> copyFile = (sourceFile, destFile) => {
                if (!sourceFile.Exists) {
                    return;
                }
                if (destFile.Exists) {
                    return;
                }
                sourceFile.CopyTo(destFile.FullName, true);
            };
            copyFile(aFileSystemEntries.SettingsFile, restoreDataDirectory.GetChildDirectory("AllUsersData").GetChildFile(aFileSystemEntries.SettingsFile.Name));
            aFileSystemEntries.DefaultRepositoriesDirectory.GetChildDirectory("Default").CopyTo(restoreDataDirectory.GetChildDirectory("Default").FullName);
            // The search covers the whole restore directory after the copy. Every Database.db at
            // any depth is renamed to Database.db.restore.
            foreach (var file in Directory.GetFiles(restoreDataDirectory.FullName, "Database.db", SearchOption.AllDirectories).Select(x => new FileInfoEx(x))) {
                file.MoveTo(file.Parent.GetChildFile("Database.db.restore").FullName, true);
            }
        }

        /// <summary>
        /// Renders the order summary receipt as a JPEG image in a subfolder named for the order's
        /// date. An order created at 09:05 with end user name "abc" gives "0905-ABC.jpg", and
        /// GetUniqueChildFile gives another name when that one is taken. Errors are logged and
        /// never reach the caller.
        /// </summary>
        private void SaveOrderSummaryReceiptFile(Order order) {
            try {
                var receiptParameters = this.CreateReceiptParameters();

                var hotFolder = new DirectoryInfoEx(DiLandApp.Core.Settings.SaveReceiptsInThisDirectory, true);
                hotFolder = hotFolder.GetChildDirectory(order.CreatedOn.ToString("yyyy-MM-dd"));
                var baseFileName = string.Format("{0}-{1}.jpg", order.CreatedOn.ToString("HHmm"), order.PurgedEndUserName.ToUpper());
                var file = hotFolder.GetUniqueChildFile(baseFileName);

                var receiptsDirectory = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory;
                var folderDirectory = receiptsDirectory.GetChildDirectory("Folder", false);
                var _language = DiLandApp.Core.Settings.ReceiptLanguage;
                var receiptPrinter = new TextPrinterReceiptPrinter(new XamlImageTextPrinter(file.FullName), null, folderDirectory.FullName, 0, _language);
                receiptPrinter.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(_language));
            } catch (Exception ex) {
                DiLandApp.Core.Logger.Error("Errore durante la stampa dello scontrino su cartelle", ex);
            }
        }

        /// <summary>
        /// Checks for active watch folders in a short-lived unit of work, then queues a scan job.
        /// The Executed handler is attached before Enqueue, so it cannot miss the execution.
        /// </summary>
        private void ScanWatchFolder() {
            using (var uow = new UnitOfWork()) {
                if (DomainHelper.GetWatchFolders(uow).Count == 0) {
                    //non creo il job se non ci sono watch folder attive.
                    return;
                }
            }

            var job = new ScanWatchFoldersJob();
            job.Executed += (sender, e) => {
                if (e.JobExecution.Succedeed) {
                    var result = e.JobExecution.Result as MultiPhotoAcquisitionKeysJobResult;
                    // Photos are exported once, then each acquisition key is reloaded. A failed
                    // job, a result of another type or an empty key list does nothing.
                    if (result != null && result.PhotoAcquisitionKeys.Count > 0) {
                        this.Server.ExportPhotos();
                        foreach (var photoAcquisitionKey in result.PhotoAcquisitionKeys) {
                            this.Server.ReloadPhotosByAcquisitionKey(photoAcquisitionKey);
                        }
                    }
                }
            };
            this.DefaultJobProcessor.Enqueue(job);
        }

        /// <summary>
        /// Builds and sends the photo source unlock email from an element that must carry Barcode
        /// and To attributes. The template comes from a subfolder named by the first two letters of
        /// the language, or from the root template folder when that file is missing.
        /// </summary>
        private void SendPhotoSourceUnlockEmail(XElement element) {
            var culture = DiLandApp.Core.Settings.Language.OrDefault("en").Substring(0, 2);
            var templateFile = this.FileSystemEntries.EmailTemplatesDirectory.GetChildDirectory(culture, false).GetChildFile("EmailPhotoSource.htm");
            if (!templateFile.Exists) {
                templateFile = DiLandApp.Core.FileSystemEntries.EmailTemplatesDirectory.GetChildFile("EmailPhotoSource.htm");
            }

            // Reading Value on a missing attribute throws NullReferenceException, and the email is
            // not sent.
            var code = element.Attribute("Barcode").Value;

            var subject = this.Settings.EmailPhotoSourceSubject;
            if (subject.IsNullOrEmpty()) {
                subject = LocManager.GetString("S_Emails_EmailPhotoSource_Subject");

                // se la localizzazione non è pronta devo uscire senza inviare altrimenti la colonna SyncResult del photosource viene completata impedendo l'invio del messaggio.
                if (subject.StartsWith("S_")) {
                    // A subject still starting with "S_" means the localized string came back as
                    // its own key.
                    throw new ApplicationException("NotReady");
                }
            }

            var txt = templateFile.ReadAllText();
            var address = element.Attribute("To").Value;

            //NOTE: alcuni template non possiedono piu' i tag dei parametri
            //      il sistema se non effettua i replace non genera errori quindi a seguire non verifico 

            txt = txt.Replace("%CODE%", code);

            // The barcode image and the logo are read into memory before the TemporaryContext is
            // disposed. When the configured logo is missing, the one-pixel image is used, so both
            // attachment keys are always present.
            var attachments = new System.Collections.Generic.Dictionary<string, byte[]>();
            using (var tempFile = new TemporaryContext()) {
                var barcodeFile = tempFile.GetFile();
                // The code is encoded as EAN-13, so it must be a value that format accepts.
                ReceiptPrinterHelper.EncodeBarcodeToFile(code, BarcodeLib.TYPE.EAN13, barcodeFile.FullName, this.Logger, false);
                attachments["Barcode.png@1"] = File.ReadAllBytes(barcodeFile.FullName);

                var logoFile = this.FileSystemEntries.EmailLogoFile.Exists ? this.FileSystemEntries.EmailLogoFile : FileSystemEntries.OnePixelImageFile;
                attachments["Logo.png@1"] = File.ReadAllBytes(logoFile.FullName);
            }

            // When the SMTP server setting matches the fixed digest, the message goes through
            // CommonUtils.SendEmail as a Data element with fixed attribute values, and the
            // attachments are not sent. Otherwise SendSmtpEmail sends it with both attachments.
            if (DiLandApp.Core.Settings.SmtpServer.HasContent() && DiLandApp.Core.Settings.SmtpServer.Hash().Equals("029cbe8eaa8c1794c673637a7e567196", StringComparison.OrdinalIgnoreCase))
            {
                var emailMessage = new XElement("Data");
                emailMessage.SetAttributeValue("ActivationCode", "110000000000000000000000");
                emailMessage.SetAttributeValue("CustomerCode", "110000000000000000000000");
                emailMessage.SetAttributeValue("DisplayName", "Email Photo Source");

                emailMessage.SetAttributeValue("To", address);
                emailMessage.SetAttributeValue("Subject", subject);
                emailMessage.SetAttributeValue("Body", txt);

                CommonUtils.SendEmail(emailMessage);
            } else {
                SendSmtpEmail(subject, txt, new string[] { address }, null, attachments);
            }
        }

        /// <summary>
        /// Returns at once when the DSLab flag is set. Otherwise it sets adapter addresses through
        /// admin tools, only for the two checked product flags, with the network setting enabled
        /// and the machine-name rule below met. Every value taken from settings passes through
        /// ToSafeNetworkArgument before it reaches the command line.
        /// </summary>
        private void SetNetwork() {
            if (this.SystemSettings.IsDSLab) {
                return;
            }

            if (this.SystemSettings.IsIxvonoQuickLab || this.SystemSettings.IsIxvonoIAM) {
                if (this.Settings.IxvonoQuickLabSetNetwork) {
                    // The "IXVONO" check is case-sensitive. AlviVik and IAM products skip it.
                    bool hasIxvonoMachineName = Environment.MachineName.Contains("IXVONO");
                    if (DiLandApp.Core.SystemSettings.IsAlviVik) {
                        hasIxvonoMachineName = true;
                    }

                    if (DiLandApp.Core.SystemSettings.IsIxvonoIAM) {
                        hasIxvonoMachineName = true;
                    }

                    if (hasIxvonoMachineName) {
                        var nicNames = new string[] { "Ethernet", "Local Area Connection" };
                        string[] nicPcNames = null;
                        // Interface names are lowered on both sides, so "Ethernet 2" is found in
                        // any letter case.
                        var nicNamesList = NetworkInterface.GetAllNetworkInterfaces().Select(x => x.Name.ToLowerInvariant()).ToList();
                        if (nicNamesList.Contains("Ethernet 2".ToLowerInvariant())) //Solo nei notebook, l'interfaccia Ethernet ha un numero
                        {
                            nicNames = new string[] { "Ethernet 2" };
                            nicPcNames = new string[] { "Ethernet" };
                        }

                        // When "Ethernet 2" exists, the configured address goes to "Ethernet 2"
                        // and "Ethernet" gets a fixed address. Otherwise the configured address is
                        // applied to both default names.
                        if (nicPcNames != null) {
                            foreach (var nicName in nicPcNames) {
                                this.RunAdminTools("/Command SetNetwork /NIC \"{0}\" /IP {1} /SubnetMask {2} /Gateway {3} /PrimaryDNS {4}".FormatInvariant(nicName, "192.168.192.98", ToSafeNetworkArgument(Settings.IxvonoQuickLabSubnetMask), ToSafeNetworkArgument(Settings.IxvonoQuickLabGateway), ToSafeNetworkArgument(Settings.IxvonoQuickLabPrimaryDNS)));
                            }
                        }

                        foreach (var nicName in nicNames) {
                            this.RunAdminTools("/Command SetNetwork /NIC \"{0}\" /IP {1} /SubnetMask {2} /Gateway {3} /PrimaryDNS {4}".FormatInvariant(nicName, ToSafeNetworkArgument(Settings.IxvonoQuickLabIPAddress), ToSafeNetworkArgument(Settings.IxvonoQuickLabSubnetMask), ToSafeNetworkArgument(Settings.IxvonoQuickLabGateway), ToSafeNetworkArgument(Settings.IxvonoQuickLabPrimaryDNS)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only letters, digits, dots and colons, so spaces, quotes and slashes never reach
        /// the admin-tools command line. "fe:80 /x" becomes "fe:80x", and a null value stays null.
        /// </summary>
        private static string ToSafeNetworkArgument(string value) {
            if (value == null) {
                return null;
            }

            return new string(value.Where(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == ':').ToArray());
        }

        /// <summary>
        /// Writes the path to the Update key of the Default section in the starter config only when
        /// it differs, ignoring case, from the value already stored.
        /// </summary>
        private void SetSoftwareUpdateFullPath(string fullPath) {
            var config = this.GetStarterConfig();
            var lastUpdate = config.ReadString("Default", "Update", string.Empty);
            if (!lastUpdate.Equals(fullPath, StringComparison.OrdinalIgnoreCase)) {
                config.Write("Default", "Update", fullPath);
            }
        }

        /// <summary>
        /// Keeps the default proxy unchanged when no proxy user name is set. Otherwise it replaces
        /// the default with a proxy at the address the current default picks for an external URL,
        /// adding the configured credentials. The true argument bypasses the proxy for local
        /// addresses.
        /// </summary>
        private void SetupProxy() {
            if (Settings.ProxyUserName.IsNullOrEmpty()) {
                return;
            }
            var x = WebRequest.DefaultWebProxy.GetProxy(new Uri("http://www.google.com")).ToString();
            WebRequest.DefaultWebProxy = new WebProxy(x, true) { Credentials = new NetworkCredential(Settings.ProxyUserName, Settings.ProxyPassword) };
        }

        /// <summary>
        /// Creates the COM object by its ProgID without keeping the instance. An unregistered
        /// ProgID gives a null type, and CreateInstance then throws.
        /// </summary>
        private void StartTeleAdminClientGateway() {
            if (this.SystemSettings.ShowLannelixOutputProfile) {
                Activator.CreateInstance(Type.GetTypeFromProgID("TeleAdmin.taClientGateway"));
            }
        }

        /// <summary>
        /// Asks the "AirPrint" service to stop without waiting for it. A missing service makes
        /// CanStop throw, and that exception is logged.
        /// </summary>
        private void StopAirPrintService() {
            try {
                var airPrintService = new ServiceController("AirPrint");
                if (airPrintService.CanStop) {
                    airPrintService.Stop();
                }
            } catch (Exception ex) {
                this.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Upgrades the stored settings using the two product flags, then commits.
        /// </summary>
        private void UpdateDbSettings() {
            using (var uow = new UnitOfWork()) {
                ValnoRa.DiLand.Library.Domain.Settings.GetSettings(uow).Upgrade(new SettingsUpgradeOptions() { IsAlviVik = this.SystemSettings.IsAlviVik, IsIxvonoPrintToolFamilyProduct = this.SystemSettings.IsIxvonoPrintToolFamilyProduct });
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Constructing a PortableDeviceCollection works as the probe. Any exception marks WPD as
        /// unsupported and is logged.
        /// </summary>
        private void UpdateIsWpdSupported() {
            try {
                new PortableDeviceCollection();
                IsWpdSupported = true;
                Logger.Info("WPD supportato");
            } catch (Exception ex) {
                IsWpdSupported = false;
                Logger.Info("WPD NON supportato");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// On the first run the installation's signature is stored in the database. Later runs
        /// compare the two ignoring case and throw on a mismatch, which stops the caller from using
        /// this database.
        /// </summary>
        private void VerifyDatabaseSignature() {
            using (var uow = new UnitOfWork()) {
                var databaseSettings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(uow);
                if (databaseSettings.DatabaseSignature.IsNullOrEmpty()) {
                    databaseSettings.DatabaseSignature = this.SystemSettings.DatabaseSignature;
                    uow.CommitChanges();
                } else if (!databaseSettings.DatabaseSignature.Equals(this.SystemSettings.DatabaseSignature, StringComparison.OrdinalIgnoreCase)) {
                    throw new ApplicationException("Il database non corrisponde con questa installazione!");
                }
            }
        }

        /// <summary>
        /// Stops at the first output profile that reports local updates. A profile that throws is
        /// logged and skipped. The flag is only ever set true here, never cleared.
        /// </summary>
        private void VerifyIfThereAreLocalUpdates() {
            using (var uow = new UnitOfWork()) {
                foreach (var outputProfile in DomainHelper.GetOutputProfiles(uow)) {
                    try {
                        if (outputProfile.ThereAreLocalUpdates()) {
                            this.HasNewFilesToImportFromOutputProfiles = true;
                            return;
                        }
                    } catch (Exception ex) {
                        this.Logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the latest cashback amount in LastCashbackAmount, replacing the previous value.
        /// </summary>
        private void WhenLanleDorMoneyCashedback(object sender, LanleDor.KisMoneyInsertedEventArgs e) {
            this.LanleDorLogger.Info("WhenLanleDorMoneyCashedback", LogParams.Add("Amount", e.Amount).And("Device", e.Device));

            this.LastCashbackAmount.Value = e.Amount;
        }

        /// <summary>
        /// Loads the order by the Guid's string form as replication id. The receipt is printed
        /// inside the using block, so the order is still attached to a live unit of work, and an
        /// unknown id prints nothing.
        /// </summary>
        private void WhenOrderImporterDiLandWebOrderImported(object sender, ParameterEventArgs<Guid> e) {
            using (var uow = new UnitOfWork()) {
                var order = DomainHelper.FindByReplicationId<Order>(uow, e.Parameter.ToString());
                if (order != null) {
                    this.PrintDiLandWebOrderUnlockReceipt(order);
                }
            }
        }

        /// <summary>
        /// Same lookup as the handler above; only the receipt printed differs.
        /// </summary>
        private void WhenOrderImporterSolnovexOrderImported(object sender, ParameterEventArgs<Guid> e) {
            using (var uow = new UnitOfWork()) {
                var order = DomainHelper.FindByReplicationId<Order>(uow, e.Parameter.ToString());
                if (order != null) {
                    this.PrintSolnovexOrderUnlockReceipt(order);
                }
            }
        }

        /// <summary>
        /// Exports the order as XML when an export directory is configured, then prints its
        /// envelope. Objects other than Order are ignored.
        /// </summary>
        private void WhenOrderProcessed(object sender, ValnoRa.DiLand.Library.Domain.DomainObjectEventArgs e) {
            var order = e.Obj as Order; //order può essere valorizzato anche per ordini di stesso output profile.
            if (order != null) {
                if (DiLandApp.Core.Settings.SaveXmlReceiptsInThisDirectory.HasContent()) {
                    this.ExporOrderXml(order, DiLandApp.Core.Settings.SaveXmlReceiptsInThisDirectory);
                }

                // SelvaLor orders follow the envelope setting, while every other order passes
                // false.
                if (order.IsFromSelvaLor) {
                    this.PrintOrderEnvelope(order, Settings.PrintOrderEnvelopeForSelvaLorOrders);
                } else {
                    this.PrintOrderEnvelope(order, false);
                }
            }
        }

        /// <summary>
        /// Wakes the order processor so newly imported orders are handled without waiting for its
        /// next cycle.
        /// </summary>
        private void WhenOrdersImported(object sender, EventArgs e) {
            this.Server.WakeUpOrderProcessor();
        }

        /// <summary>
        /// Only raises the flag; the files themselves are imported elsewhere.
        /// </summary>
        private void WhenOutputProfileLocalSynchronizerNewFilesImported(object sender, EventArgs e) {
            this.HasNewFilesToImportFromOutputProfiles = true;
        }
    }
}
