/*
 * Private helpers of the app core that queue background work, resolve configuration and run
 * maintenance or diagnostic chores. Most Enqueue methods first check a setting or precondition and
 * then hand a job to DefaultJobProcessor, LowPriorityJobProcessor or MultiJobProcessor, so the
 * work runs off the calling thread. Some jobs chain through their Executed events: a finished
 * device import queues a folder scan, and the scan then asks Server to export and reload photos.
 * Other members pick values by precedence (repository path, logo files, receipt language, shutdown
 * time), and the Get*Settings methods build the settings objects the rest of the core reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Printing;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Net.Security;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Components;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Modules.Solnovex;
using ValnoRa.DiLand.WindowsApp.Jobs;
using ValnoRa.SDSystem.Library;
using Org.Mentalis.Files;
using System.Xml.Linq;
using ValnoRa.Base.Licensing.MachineIdGenerators;
using ValnoRa.DiLand.WindowsApp.WebSites;
using System.Net.NetworkInformation;
using ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.WindowsApp
{
    public abstract partial class DiLandAppCoreBase : AppCoreBase
    {
        private void EnqueueDownloadSolnovexOrdersJob()
        {
            // A null store id means this integration is not configured, so nothing is queued.
            SolnovexStoreId solnovexStoreId = DiLandApp.Core.Settings.GetSolnovexStoreId();
            if (solnovexStoreId == null)
                return;

            // Downloaded orders are written into the incoming orders directory, where the rest of
            // the app picks up new orders.
            DownloadOrdersFromSolnovexJob downloadOrdersFromSolnovexJob = new DownloadOrdersFromSolnovexJob(solnovexStoreId, FileSystemEntries.IncomingOrdersDirectory.FullName);
            LowPriorityJobProcessor.Enqueue(downloadOrdersFromSolnovexJob);
        }

        private void EnqueueDownloadUpdate()
        {
            // A true NewDownload flag in SDS_Local.ini turns off the automatic update download. A
            // missing file or key reads as false, so the update is then queued.
            string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "SDS_Local.ini");
            IniReader ini = new IniReader(path);
            if (ini.ReadBoolean("SDS", "NewDownload", false))
                return;
                
            // GetDownloadUpdateJob may return null, for example when no update job applies, and
            // then nothing is queued.
            Job downloadUpdateJob = GetDownloadUpdateJob(DownloadUpdateType.AutoUpdate);
            if (downloadUpdateJob != null)
                MultiJobProcessor.Enqueue(null, downloadUpdateJob);
        }

        private void EnqueueImportFilesFromWiaDevice()
        {
            // An empty device name means acquisition from a WIA device is not set up, so no job is
            // created.
            if (!string.IsNullOrEmpty(Settings.WiaAcquisitionDeviceName))
            {
                ImportFilesFromWiaDeviceJob job = new ImportFilesFromWiaDeviceJob(
                    Settings.WiaAcquisitionDeviceName,
                    FileSystemEntries.WiaImportedFilesDirectory.FullName,
                    Settings.WiaAcquisitionDeleteFileAfterAcquisition);

                // The handler chains the second stage. Only a successful run whose result reports
                // new files queues the folder scan, so empty polls do not start a photo import.
                job.Executed += delegate(object sender, JobExecutedEventArgs e)
                {
                    if (e.JobExecution.Succedeed)
                    {
                        ImportFilesFromWiaDeviceJobResult result = e.JobExecution.Result as ImportFilesFromWiaDeviceJobResult;
                        if (result != null && result.HasNewFiles)
                            EnqueueScanWiaImportedFilesFolder();
                    }
                };

                DefaultJobProcessor.Enqueue(job);
            }
        }

        private void EnqueueImportServerDigitalSignage()
        {
            // ApplicationId takes precedence, and the license application id is the fallback when
            // it is empty. With neither one set, the import is skipped.
            string applicationId = string.IsNullOrEmpty(SystemSettings.ApplicationId) ? 
                SystemSettings.LicenseApplicationId :
                SystemSettings.ApplicationId;
            if (!string.IsNullOrEmpty(applicationId))
            {
                ImportServerDigitalSignageJob importServerDigitalSignageJob = new ImportServerDigitalSignageJob(Downloader, FileSystemEntries.FilesByHashDirectory, applicationId, string.Empty, string.Empty);

                DefaultJobProcessor.Enqueue(importServerDigitalSignageJob);
            }
        }

        private void EnqueueScanWiaImportedFilesFolder()
        {
            // The import strategy follows the same delete-after-acquisition setting as the device
            // job. With deletion on, files are imported and then removed. With deletion off, only
            // photos not seen before are imported, so repeated scans do not add duplicates.
            ImportEventPhotosStrategy importMode = Settings.WiaAcquisitionDeleteFileAfterAcquisition ?
                ValnoRa.DiLand.Library.Jobs.ImportEventPhotosStrategy.ImportAndDelete :
                ValnoRa.DiLand.Library.Jobs.ImportEventPhotosStrategy.ImportOnlyNewPhotos;

            ImportEventPhotosFromFolder importEventPhotosFromFolder = new ImportEventPhotosFromFolder(
                FileSystemEntries.WiaImportedFilesDirectory.FullName,
                Settings.WiaAcquisitionGroupName,
                importMode);

            // Once photos are imported, Server exports them once and then reloads each acquisition
            // key. Failed runs and runs with no keys leave Server untouched.
            importEventPhotosFromFolder.Executed += delegate(object sender, JobExecutedEventArgs e)
            {
                if (!e.JobExecution.Succedeed)
                    return;

                MultiPhotoAcquisitionKeysJobResult result = e.JobExecution.Result as MultiPhotoAcquisitionKeysJobResult;
                if (result == null || result.PhotoAcquisitionKeys.Count <= 0)
                    return;

                Server.ExportPhotos();

                foreach (object photoAcquisitionKey in result.PhotoAcquisitionKeys)
                    Server.ReloadPhotosByAcquisitionKey(photoAcquisitionKey);
            };

            DefaultJobProcessor.Enqueue(importEventPhotosFromFolder);
        }

        private void EnqueueUpdateExternalRepository()
        {
            // A null external repository means the feature is disabled, so no job is queued.
            ExternalRepository externalRepository = DiLandRepository.Current.GetExternalRepository();
            bool isEnabled = externalRepository != null;
            if (isEnabled)
            {
                UpdateExternalRepositoryJob job = new UpdateExternalRepositoryJob
                {
                    Logger = LogManager.GetLogger("UpdateExternalRepository")
                };

                LowPriorityJobProcessor.Enqueue(job);
            }
        }

        private void EnqueueUpdateSolnovexOrderStatusesJob()
        {
            // The whole check is wrapped so that a database or settings failure is only logged and
            // never reaches the periodic caller.
            try
            {
                SolnovexStoreId solnovexStoreId = DiLandApp.Core.Settings.GetSolnovexStoreId();
                if (solnovexStoreId == null)
                    return;

                using (Session uow = new Session())
                {
                    // Only orders that came from the store and whose status has not yet been
                    // pushed to the server are counted. A count of zero skips the job, so the
                    // remote service is contacted only when there is something to send.
                    long count = Convert.ToInt64(uow.ExecuteScalar("select count(*) from [Order] where FromSolnovex = 1 and IsSolnovexStatusUpdatedOnTheServer = 0"));
                    if (count == 0)
                        return;

                    Logger.Info("EnqueueUpdateSolnovexOrderStatusesJob", LogParams.Add("Count", count));

                    UpdateSolnovexOrderStatusesJob updateSolnovexOrderStatusesJob = new UpdateSolnovexOrderStatusesJob(solnovexStoreId);
                    DefaultJobProcessor.Enqueue(updateSolnovexOrderStatusesJob);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("EnqueueUpdateSolnovexOrderStatusesJob", ex);
            }
        }

        private void EnqueueUploadMarketingEndUserDetails()
        {
            // Both upload methods do nothing when IsBramerenLab is set.
            if (SystemSettings.IsBramerenLab)
                return;

            if (!ValnoRa.DiLand.Library.Domain.DomainHelper.SupportsEmailMarketing())
                return;

            // The database work runs inside the job, on the low-priority processor's thread, not
            // on the caller's.
            RelayJob job = new RelayJob(delegate()
            {
                using (UnitOfWork uow = new UnitOfWork())
                {
                    XPCollection<MarketingEndUserDetails> itemsToTransfer = MarketingEndUserDetails.GetItemsToTransfer(uow);
                    if (itemsToTransfer.Count == 0)
                        return;

                    IEnumerable<OutputProfile> outputProfiles = DomainHelper.GetOutputProfiles(uow);
                    // Output profiles are tried in order, and the first one that reports success
                    // wins. Only then are the items flagged Transferred and committed. If every
                    // profile fails, nothing is flagged, so the same items are offered again on
                    // the next run.
                    foreach (OutputProfile outputProfile in outputProfiles)
                    {
                        bool ok = outputProfile.UploadMarketingEndUserDetails(itemsToTransfer);
                        if (ok)
                        {
                            itemsToTransfer.ForEach(x => x.Transferred = true);
                            uow.CommitChanges();
                            break;
                        }
                    }
                }
            });

            LowPriorityJobProcessor.Enqueue(job);
        }

        private void EnqueueUploadReceipts()
        {
            if (SystemSettings.IsBramerenLab)
                return;

            DirectoryInfoEx pendingReceiptsToUploadDirectory = DiLandRepository.Current.PendingReceiptsToUploadDirectory;
            // Each subdirectory of the pending folder stands for pending receipt data. With none
            // there, no job is queued and no unit of work is opened.
            ICollection<DirectoryInfoEx> pendingReceiptsToUploadSubDirectories = pendingReceiptsToUploadDirectory.GetDirectories("*");
            if (pendingReceiptsToUploadSubDirectories.Count == 0)
                return;

            RelayJob relayJob = new RelayJob(delegate()
            {
                // Profiles are tried in order until one UploadReceipts call returns true. Later
                // profiles are then skipped.
                using (UnitOfWork uow = new UnitOfWork())
                    foreach (OutputProfile outputProfile in DomainHelper.GetOutputProfiles(uow))
                        if (outputProfile.UploadReceipts())
                            break;
            });
            LowPriorityJobProcessor.Enqueue(relayJob);
        }

        private ValnoRa.DiLand.Library.Domain.Settings GetDatabaseSettings()
        {
            // Passes a null session to GetSettings, so the lookup is not tied to any caller's unit
            // of work.
            return ValnoRa.DiLand.Library.Domain.Settings.GetSettings(null);
        }

        private ImageCommand GetFaceCorrectionCommand()
        {
            // The face-correction options travel as attributes of a single Data element,
            // serialized to a string in Parameters. Attribute names are kept exactly as written,
            // because whatever reads Parameters looks them up by those names.
            XElement parameters = new XElement("Data");
            AppSettings settings = Settings;
            parameters.SetAttributeValue("LuminanceProcess", settings.FaceCorrectionLuminanceProcess);
            parameters.SetAttributeValue("LumimanceProcessStrength", settings.FaceCorrectionLuminanceProcessStrength);
            parameters.SetAttributeValue("LumimanceProcessUpperLimit", settings.FaceCorrectionLuminanceProcessUpperLimit);
            parameters.SetAttributeValue("SkinColorProcess", settings.FaceCorrectionSkinColorProcess);
            parameters.SetAttributeValue("SmoothingProcess", settings.FaceCorrectionSmoothingProcess);
            parameters.SetAttributeValue("SmoothingProcessStrength", settings.FaceCorrectionSmoothingProcessStrength);
            parameters.SetAttributeValue("SmoothingProcessFilter", settings.FaceCorrectionSmoothingProcessFilter);
            parameters.SetAttributeValue("SmoothingProcessColorGamut", settings.FaceCorrectionSmoothingProcessColorGamut);

            ImageCommand command = new ImageCommand(ImageEffect.FaceCorrectionOnOff, 1d);
            command.Parameters = parameters.ToString();
            return command;
        }
        
        private List<FileInfoEx> GetLogoCandidateFiles()
        {
            // Candidates are added in priority order: custom logo, special logo, the active skin's
            // Logo.png (only when a skin is set), then the default logo. The Where keeps that
            // order, so the first entry of the result is the preferred existing file, and the list
            // is empty when none exists.
            List<FileInfoEx> allFiles = new List<FileInfoEx>();

            allFiles.Add(FileSystemEntries.CustomLogoFile);
            allFiles.Add(FileSystemEntries.SpecialLogoFile);
            if (Settings.Skin.HasContent())
            {
                FileInfoEx skinFile = FileSystemEntries.SkinsDirectory.GetChildDirectory(Settings.Skin).GetChildFile("Logo.png");
                allFiles.Add(skinFile);
            }
            allFiles.Add(FileSystemEntries.DefaultLogoFile);

            return allFiles.Where(x => x != null && x.Exists).ToList();
        }

        private DateTime? GetNextShutdownDateTime(DateTime fromDateTime)
        {
            // Checks the start day plus the next seven days, so each weekday's setting is seen at
            // least once. A time that has already passed is skipped. For example, if fromDateTime
            // is 22:00 and that day's time is 21:30, the loop moves on to the next day. Null means
            // no usable time was found in any of the eight days.
            for (int i = 0; i < 8; i++)
            {
                DateTime? dateTime = GetShutdownDateTime(fromDateTime.AddDays(i));
                if (dateTime.HasValue && dateTime.Value > fromDateTime)
                    return dateTime;
            }
            return null;
        }

        private string GetReceiptLanguage()
        {
            string settingsValue = DiLandApp.Core.Settings.ReceiptLanguage;
            // The "it" setting becomes the current culture's language only when that culture is
            // "fi" or "no". Any other value, or any other culture, falls through to the lookup
            // below.
            if (string.Equals(settingsValue, "it", StringComparison.OrdinalIgnoreCase))
            {
                string twoLetterISOLanguageName = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                if (new string[] { "fi", "no" }.Contains(twoLetterISOLanguageName)) 
                    return twoLetterISOLanguageName;
            }

            // The setting is looked up in the Languages property group, and the setting's own
            // value is the default. An unmapped code is therefore returned unchanged.
            return SystemSettings.GetProps().GetProperty("Languages", settingsValue, settingsValue);
        }

        private string GetRepository()
        {
            // Precedence is an explicit repository path, then a named configuration folder, then
            // the "Default" folder under the default repositories directory.
            if (!string.IsNullOrEmpty(Settings.Repository))
                return Settings.Repository;

            if (!string.IsNullOrEmpty(Settings.Configuration))
                return FileSystemEntries.ConfigurationsDirectory.GetChildDirectory(Settings.Configuration).FullName;

            return FileSystemEntries.DefaultRepositoriesDirectory.GetChildDirectory("Default").FullName;
        }

        private DateTime? GetShutdownDateTime(DateTime dateTime)
        {
            try
            {
                // A per-weekday time overrides the general ShutdownTime, which applies only when
                // that day's value is empty.
                string weeklySetting = Settings.GetShutdownTimeAsString(dateTime.DayOfWeek);
                string shutdownTime = weeklySetting;
                if (string.IsNullOrEmpty(shutdownTime))
                    shutdownTime = Settings.ShutdownTime;

                if (!string.IsNullOrEmpty(shutdownTime))
                {
                    char[] acceptedSeparator = new char[] { '.', ':' };
                    // The first '.' or ':' found is used as the separator, so "18.30" and "18:30"
                    // both give 18 and 30, and "7:5" gives 07:05. If neither character is present,
                    // First throws, and the catch below logs it and returns null.
                    char separator = shutdownTime.First(x => acceptedSeparator.Contains(x));
                    string[] values = shutdownTime.Split(separator);
                    if (values != null && values.Length == 2)
                    {
                        int hour = int.Parse(values[0]);
                        int minute = int.Parse(values[1]);
                        // Out-of-range parts such as "24:00" or "12:60" give null, not an
                        // exception. Non-numeric parts make int.Parse throw, which is also logged
                        // and turned into null.
                        if (hour >= 0 && hour < 24 && minute >= 0 && minute < 60)
                        {
                            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, minute, 0);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        private IniReader GetStarterConfig()
        {
            string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.Base.Starter.ini");
            return new IniReader(path);
        }

        private AppStartupSettings GetStartupSettings()
        {
            List<string> allStartupSettingsFiles = new List<string>();
            allStartupSettingsFiles.Add(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StartupSettings.txt"));

            // Only one location is listed. First throws if StartupSettings.txt is absent next to
            // the executable, so startup cannot go on without it.
            string startupSettingsFile = allStartupSettingsFiles.First(x => System.IO.File.Exists(x));

            return new AppStartupSettings(startupSettingsFile);
        }

        private AppSystemSettings GetSystemSettings()
        {
            string applicationId = StartupSettings.ApplicationId;
            // The system settings XML is an embedded resource chosen by the ApplicationId from the
            // startup settings, so StartupSettings must already be loaded when this runs.
            return new AppSystemSettings(Application.GetResourceStream(new Uri(string.Format("/ValnoRa.DiLand.WindowsApp;component/ApplicationConfigurations/{0}.xml", applicationId), UriKind.Relative)).Stream);
        }

        private void GetUpdateUrl()
        {
            try
            {
                if (SystemSettings.IsBramerenLab)
                    return;

                // The same 5-second limit applies to opening, sending, receiving and closing,
                // which bounds how long the call can block. Size quotas are raised to int.MaxValue
                // so that large replies are not rejected.
                TimeSpan timeout = TimeSpan.FromSeconds(5);

                BasicHttpBinding basicHttpBinding = new BasicHttpBinding()
                {
                    ReceiveTimeout = timeout,
                    OpenTimeout = timeout,
                    SendTimeout = timeout,
                    CloseTimeout = timeout,
                    MaxBufferSize = int.MaxValue,
                    MaxBufferPoolSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxDepth = 32,
                        MaxStringContentLength = int.MaxValue,
                        MaxArrayLength = int.MaxValue,
                        MaxBytesPerRead = int.MaxValue,
                        MaxNameTableCharCount = int.MaxValue
                    }
                };

                EndpointAddress endpointAddress = new EndpointAddress("http://updates.example/DiLandService/DiLandService.asmx");
                DiLandServiceSoapClient client = new DiLandServiceSoapClient(basicHttpBinding, endpointAddress);

                Dictionary<string, string> parameters = new Dictionary<string, string>();

                // GetUpdateUrlInformations fills the name/value pairs. Only pairs with content
                // become P elements, each with N as the name and V as the value.
                GetUpdateUrlInformations(parameters);

                XElement updateUrlInformations = new XElement("PP");
                foreach (KeyValuePair<string, string> item in parameters)
                    if (item.Value.HasContent())
                        updateUrlInformations.Add(new XElement("P", new XAttribute("N", item.Key), new XAttribute("V", item.Value)));

                string machineId = new DefaultMachineIdGenerator().GenerateMachineId();
                // Ethernet interfaces are taken fastest first, and the first physical address with
                // at least 12 characters is used. With no match the MAC value becomes an empty
                // string, which is still sent as its own P element.
                string macAddress = (from x in NetworkInterface.GetAllNetworkInterfaces() where x.NetworkInterfaceType == NetworkInterfaceType.Ethernet orderby x.Speed descending select x.GetPhysicalAddress().ToString()).Where(x => x != null && x.Length >= 12).FirstOrDefault().OrDefault("");
                updateUrlInformations.Add(new XElement("P", new XAttribute("N", "MACAddress"), new XAttribute("V", macAddress)));
                // The identifier sent to the service is the hash of the installation id, machine
                // id and MAC concatenated, so any of those three changing gives a different value.
                string hs = LocalSettings.InstallationId + machineId + macAddress.OrDefault("");
                hs = hs.Hash();
                // The reply is not read. Any failure, including timeouts, is swallowed by the
                // empty catch, so a call that cannot reach the service never interrupts the
                // caller.
                client.GetUpdateUrl(hs, updateUrlInformations.ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception)
            {
            }
        }

        private IDictionary<int, WebSite> GetWebSites()
        {
            // The upload site is created once and kept in the WiFiPhotoUploadWebSite property, so
            // repeated calls reuse the same instance. The orders confirmation site is new on every
            // call.
            WiFiPhotoUploadWebSite = WiFiPhotoUploadWebSite ?? new WiFiPhotoUploadWebSite(DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName);
            return new Dictionary<int, WebSite>() {
                { 20200, new OrdersConfirmationWebSite() },
                { 9090, WiFiPhotoUploadWebSite } };
        }

        private bool HasToExecuteDatabaseMaintenance()
        {
            TimeSpan executeTimeSpan = TimeSpan.FromDays(3);

            // A forced request is consumed here: the flag is cleared and the date of the last run
            // is left as it was.
            if (LocalSettings.ForceDatabaseMaintenanceOnNextStartup)
            {
                LocalSettings.ForceDatabaseMaintenanceOnNextStartup = false;
                return true;
            }
            else
            {
                // Today is counted in whole days since DateTime.MinValue. With a three-day
                // interval and a last run recorded at day 1000, day 1003 returns false and day
                // 1004 returns true and stores 1004. Since 0 is the smallest day count, a stored 0
                // makes the first check return true.
                TimeSpan daysOfAge = DateTime.Today - DateTime.MinValue;
                if (daysOfAge.Days > LocalSettings.DaysOfLastDatabaseMaintenance + executeTimeSpan.Days)
                {
                    LocalSettings.DaysOfLastDatabaseMaintenance = daysOfAge.Days;
                    return true;
                }
            }

            return false;
        }

        private bool HasToPingAndUploadStats()
        {
            if (SystemSettings.IsBramerenLab)
                return false;

            // The feature must be on in Settings. Beyond that, either a machine group or a kiosk
            // code in the database settings is enough to return true. The machine group is checked
            // first, so the database is read only when there is none.
            if (!Settings.HasToPingAndUploadStats)
                return false;

            if (GetMachineGroup().HasContent())
                return true;

            var dbSettings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(null);

            if (dbSettings.InTouchKioskCode.HasContent())
            {
                return true;
            }

            return false;
        }

        private void Initialize()
        {
            var debugIni = GetDebugIni();

            // A RemoteServiceUrl in the debug ini overrides the system setting. If neither has
            // content, FirstOrDefault leaves ProxyManager.RemoteServiceUrl null.
            string[] remoteServiceUrlAlternatives = new string[] {
                debugIni.ReadString("Data", "RemoteServiceUrl", null),
                SystemSettings.RemoteServiceUrl};
            ProxyManager.RemoteServiceUrl = remoteServiceUrlAlternatives.FirstOrDefault(x => x.HasContent());

            // The debug ini value overrides the base URL, and the system setting is the default
            // when the key is missing.
            DiLandOnlineFileTransferClient.ApiBaseUrl = debugIni.ReadString("Data", "OnlineFileTransferBaseUrl", DiLandApp.Core.SystemSettings.OnlineFileTransferBaseUrl);

            string toolsFolderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Tools");
            UKePassportPipeProcess.DefaultProcessPath = System.IO.Path.Combine(toolsFolderPath, "UKePassportTools", "AlviVik.UKEPassport.exe");

            // StartupOn records when initialization ran.
            this.StartupOn = DateTime.Now;

            // Riabilito questa parte di codice da 
            // http://stackoverflow.com/questions/2859790/the-request-was-aborted-could-not-create-ssl-tls-secure-channel-error
            // Così da poter attivare la connessione sicura (TLS) su Windows 7.
            try
            {
                // TLS 1.0, 1.1 and 1.2 are enabled together for every ServicePointManager
                // connection in the process.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // The new callback is combined with any callback already registered. For a
                // multicast delegate with a return value, the last one invoked supplies the
                // result, and this one accepts a certificate only when there are no SSL policy
                // errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = System.Delegate.Combine(System.Net.ServicePointManager.ServerCertificateValidationCallback, new RemoteCertificateValidationCallback(
                    delegate(object se, System.Security.Cryptography.X509Certificates.X509Certificate cert,
                      System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslerror)
                    {
                        return sslerror == SslPolicyErrors.None;
                    })) as RemoteCertificateValidationCallback;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void InitializeAfterRestore()
        {
            // After a restore, statistics and all orders are cleared and both counters return to
            // zero, so numbering of orders and envelopes starts again from the beginning.
            Stats.Reset();
            DomainHelper.DeleteAllOrders();

            using (UnitOfWork uow = new UnitOfWork())
            {
                ValnoRa.DiLand.Library.Domain.Settings dbSettings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(uow);
                dbSettings.LastOrderNumber = 0;
                dbSettings.LastOrderEnvelopeNumber = 0;
                uow.CommitChanges();
            }
        }

        #pragma warning disable

        private void KillPrintOrderWebService()
        {
            // The shutdown request is sent only when a process was started, which the field
            // records. The field itself is not changed here.
            if (this.printOrderWebServiceProcess == null)
                return;

            try
            {
                string iniPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Tools", "PrintOrderWebService", "IniSettings.ini");
                IniReader ini = new IniReader(iniPath);
                // The service is asked to quit through an HTTP request to localhost on the
                // HttpPort from its own ini, or 80 if that key is missing. A failed request, for
                // example when the service is already gone, is only logged.
                int port = ini.ReadInteger("Data", "HttpPort", 80);
                using (WebClient c = new WebClient())
                    c.DownloadData(string.Format("http://localhost:{0}/dilandcomm?cmd=quit", port));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void LogIxvonoPrintersInfoJob()
        {
            if (!Settings.EnableIxvonoPrintersLog)
                return;

            try
            {
                // One folder per day named yyyy-MM-dd holds one text file per physical printer,
                // named after its serial number. Virtual printers are skipped.
                string dayFolderName = DateTime.Today.ToString("yyyy-MM-dd");
                DirectoryInfoEx folder = new DirectoryInfoEx(System.IO.Path.Combine(IxvonoPrintersLogFolderPath, dayFolderName), true);

                IList<IxvonoPrinter> printers = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
                foreach (IxvonoPrinter printer in printers)
                {
                    if (printer.IsVirtual)
                        continue;

                    FileInfoEx file = folder.GetChildFile(string.Format("{0}.txt", printer.SerialNumber));
                    if (!file.Exists)
                        System.IO.File.WriteAllText(file.FullName, string.Empty);

                    Dictionary<string, object> data = IxvonoHelper.GetPrintersDataDictionary(printer);
                    StringBuilder lineSb = new StringBuilder();
                    // Each call appends one line per printer, such as "at: 14:05:09, <status>,
                    // Key: Value, ...", with the entries of the printer's data dictionary in
                    // enumeration order.
                    lineSb.AppendFormat("at: {0}, {1}", DateTime.Now.ToString("HH:mm:ss"), printer.Status);
                    foreach (var item in data)
                        lineSb.AppendFormat(", {0}: {1}", item.Key, item.Value);
                    string line = lineSb.ToString();
                    System.IO.File.AppendAllLines(file.FullName, new string[] { line });
                }
            }
            catch (Exception ex)
            {
                Logger.Error("LogIxvonoPrintersInfoJob", ex);
            }
        }

        private void LogSomeErrors()
        {
            using (Session uow = new Session())
            {
                List<string> errors = new List<string>();

                IEnumerable<OutputProfile> outputProfiles = DomainHelper.GetOutputProfiles(uow); 
                // Each output profile appends its own problems to the shared list. The block,
                // framed by separator lines, is written only when at least one error was found.
                foreach (OutputProfile outputProfile in outputProfiles)
                    outputProfile.VerifyAndAddErrors(errors);

                if (errors.Count > 0)
                {
                    Logger.Error("----------------------------------------------------------------------");
                    Logger.Error("LogSomeErrors");

                    foreach (string error in errors)
                        Logger.Error(error);

                    Logger.Error("----------------------------------------------------------------------");
                }
            }
        }

        #pragma warning restore

        private void OnNewFilesImported()
        {
            // The handlers are invoked asynchronously, so the importer does not wait for them. The
            // null check skips the call when nothing is subscribed.
            if (NewFilesImported != null)
                DelegateUtils.InvokeAsync(NewFilesImported, this, EventArgs.Empty);
        }
    }
}
