/*
 * Exposes the application core's public queries and actions. These cover the main window size,
 * online passport status, localized texts and documents, local IPv4 and Wi-Fi details, restart and
 * shutdown times, and activation and licensing checks. It also handles full-screen shell mode,
 * graphics blocked by licence, and receipt printing. The methods share the core's Settings,
 * LocalSettings, SystemSettings and FileSystemEntries, plus the wiFiSoftAP, unusableGraphics and
 * isExplorerKilled fields. Every receipt method builds ReceiptParameters, then creates a printer
 * and prints. Any exception in a receipt method is logged and swallowed, so printing never stops
 * the caller's flow.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    using DevExpress.Xpo;
    using ValnoRa.Base.IO;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Licensing;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Components;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
    using ValnoRa.DiLand.WindowsApp.Utils;
    using ValnoRa.DiLand.WebReferences;
    using LanleDor;
    using Microsoft.Win32;
    using Org.Mentalis.Files;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using wclWiFi;
    using WlanManager;

    /// <summary>
    /// The application core.
    /// </summary>
    public abstract partial class DiLandAppCoreBase : ValnoRa.Base.WindowsApp.AppCoreBase
    {
        #region Methods
        #region Public Methods

        /// <summary>
        /// Returns the size from the command line only when both width and height are positive. For
        /// example, width 1024 with height 0 gives Size.Empty, which callers receive when no size
        /// was given.
        /// </summary>
        public virtual System.Windows.Size GetMainWindowSize()
        {
            if (this.CommandLineArgs.WindowWidth > 0 && this.CommandLineArgs.WindowHeight > 0)
            {
                return new System.Windows.Size((double)this.CommandLineArgs.WindowWidth, (double)this.CommandLineArgs.WindowHeight);
            }
            return System.Windows.Size.Empty;
        }

        /// <summary>
        /// Builds the list from the status INI file, and returns an empty list when that file is
        /// missing. Each of the two sections adds one entry, and only when its Enabled key reads
        /// true. Missing keys fall back to an empty description and zero credit. Error defaults to
        /// true, so a section without an Error key is reported as failing.
        /// </summary>
        public List<OnlinePassportInfo> GetOnlinePassportInfo()
        {
            List<OnlinePassportInfo> result = new List<OnlinePassportInfo>();
            FileInfoEx statusFile = this.FileSystemEntries.OnlinePassportsStatusFile;
            if (statusFile.Exists)
            {
                IniReader reader = new IniReader(statusFile.FullName);
                if (reader.ReadBoolean("ANTS", "Enabled", false))
                {
                    result.Add(new OnlinePassportInfo
                                   {
                                       Name = "ANTS",
                                       Description = reader.ReadString("ANTS", "Description", string.Empty),
                                       CreditLeft = reader.ReadInteger("ANTS", "CreditLeft", 0),
                                       TestCommand = "TestANTS",
                                       Error = reader.ReadBoolean("ANTS", "Error", true)
                                   });
                }

                if (reader.ReadBoolean("UKePassport", "Enabled", false))
                {
                    result.Add(new OnlinePassportInfo
                                   {
                                       Name = "UK ePassport",
                                       Description = reader.ReadString("UKePassport", "Description", string.Empty),
                                       CreditLeft = reader.ReadInteger("UKePassport", "CreditLeft", 0),
                                       TestCommand = "TestUKePassport",
                                       Error = reader.ReadBoolean("UKePassport", "Error", true)
                                   });
                }
            }

            return result;
        }

        /// <summary>
        /// Looks under TextsDirectory/id for "&lt;lang&gt;.pdf" in this order: the current
        /// language, then "en", then "fr". It returns the full path of the first file that exists,
        /// or null when none does. If the current language is "en" or "fr", that name is simply
        /// checked twice.
        /// </summary>
        public string GetPdfFromDirectory(string id)
        {
            DirectoryInfoEx newUserGuideDirectory = DiLandApp.Core.FileSystemEntries.TextsDirectory.GetChildDirectory(id);
            foreach (string lang in new[] { ValnoRa.Base.Lang.LocManager.CurrentLanguage, "en", "fr" })
            {
                FileInfoEx file = newUserGuideDirectory.GetChildFile(lang + ".pdf");
                if (file.Exists)
                {
                    return file.FullName;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no logo file is configured or the file is missing. It also returns
        /// null when loading the image throws; that exception is logged here and not rethrown.
        /// </summary>
        public BitmapImage GetPrintToolLogo()
        {
            FileInfoEx printToolLogoFile = this.FileSystemEntries.PrintToolLogoFile;
            if (printToolLogoFile != null && printToolLogoFile.Exists)
            {
                try
                {
                    return ValnoRa.Base.Imaging.ImagingUtils.GetBitmapImageAndCache(printToolLogoFile.FullName);
                }
                catch (Exception ex)
                {
                    this.Logger.Error(ex);
                }
            }

            return null;
        }

        public Proxies GetProxies()
        {
            return ProxyManager.GetProxies();
        }

        /// <summary>
        /// On a 64-bit OS this opens the 64-bit registry view, so a 32-bit process reads the same
        /// key as a 64-bit one instead of the redirected view.
        /// </summary>
        public string GetReadOnlyRegistryValue(string name, string defaultValue)
        {
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            // The subkey is opened read-only. When the key is missing, defaultValue is returned.
            // GetValue returns defaultValue when only the named value is missing, and ToString
            // turns a DWORD into its decimal text.
            using (RegistryKey key = baseKey.OpenSubKey("SOFTWARE\\Fit Engineering\\DiLand 2", false))
            {
                if (key != null)
                {
                    return key.GetValue(name, defaultValue).ToString();
                }
            }

            return defaultValue;
        }

        public string GetReceivePhotosFromWiFiIp()
        {
            // Wireless interfaces come before Ethernet ones, so with no preferred match, a
            // wireless address wins among addresses sharing a prefix.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            var candidateInterfaces = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .Concat(interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet));

            // Only IPv4 addresses are collected, from every candidate interface, whatever the
            // interface's up or down state.
            List<string> allAddresses = candidateInterfaces
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Where(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => ip.Address.ToString())
                .ToList();

            // The configured addresses and the two fixed addresses are tried in this order. Each
            // wins only if some local interface really holds it, and blank settings are skipped by
            // HasContent.
            string[] preferredAddresses = { Settings.WiFiIpAddress, "192.168.173.1", "192.168.137.1", Settings.IxvonoQuickLabIPAddress };
            string preferredAddress = preferredAddresses.FirstOrDefault(x => ValnoRa.Base.StringUtils.HasContent(x) && allAddresses.Contains(x));
            if (preferredAddress != null)
            {
                return preferredAddress;
            }

            return allAddresses.FirstOrDefault(x => x.StartsWith("10.0"))
                   ?? allAddresses.FirstOrDefault(x => x.StartsWith("192.168"))
                   ?? allAddresses.FirstOrDefault();
        }

        /// <summary>
        /// Parses Settings.RestartTime as hour and minute, and returns the next time that clock
        /// time occurs. Any parse failure is logged and yields null.
        /// </summary>
        public DateTime? GetRestartDateTime()
        {
            try
            {
                string restartTime = Settings.RestartTime;
                if (!string.IsNullOrEmpty(restartTime))
                {
                    char[] acceptedSeparators = { '.', ':' };
                    // The first '.' or ':' in the text becomes the separator, so "03.30" and
                    // "3:30" both work. If the text has neither, First throws
                    // InvalidOperationException, which the catch logs before returning null.
                    char separator = restartTime.First(x => acceptedSeparators.Contains(x));
                    string[] parts = restartTime.Split(separator);
                    // Exactly two parts are required, so "1:2:3" returns null without logging. A
                    // non-numeric part makes int.Parse throw, which ends in the catch.
                    if (parts.Length == 2)
                    {
                        int hour = int.Parse(parts[0]);
                        int minute = int.Parse(parts[1]);
                        // Out-of-range values such as "24:00" or "12:60" return null, and nothing
                        // is logged.
                        if (hour >= 0 && hour < 24 && minute >= 0 && minute < 60)
                        {
                            DateTime today = DateTime.Now;
                            DateTime restartDateTime = new DateTime(today.Year, today.Month, today.Day, hour, minute, 0);
                            // A time already past today moves to tomorrow. At 23:20, a setting of
                            // "23:15" gives tomorrow 23:15; at 22:00 it gives today 23:15. A time
                            // equal to now is not later, so it stays today.
                            if (DateTime.Now > restartDateTime)
                            {
                                restartDateTime = restartDateTime.AddDays(1);
                            }

                            return restartDateTime;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                return null;
            }
        }

        public DateTime? GetShutdownDateTime()
        {
            // The same "now" is passed to GetNextShutdownDateTime and used in the comparison, so
            // both steps judge against one instant. Only a shutdown strictly in the future is
            // returned.
            DateTime now = DateTime.Now;
            DateTime? nextShutdown = this.GetNextShutdownDateTime(now);
            if (nextShutdown.HasValue && nextShutdown.Value > now)
            {
                return nextShutdown;
            }

            return null;
        }

        /// <summary>
        /// The base core has no slideshow view and returns null. Derived cores override this to
        /// supply one.
        /// </summary>
        public virtual FrameworkElement GetSlideshowView(int slideshowMonitorId, ValnoRa.DiLand.Library.Domain.Display display)
        {
            return null;
        }

        public string GetSoftwareLicenseContent()
        {
            // Takes the first two characters of the current language, so that language must be at
            // least two characters long; a shorter one makes Substring throw
            // ArgumentOutOfRangeException.
            string lang = ValnoRa.Base.Lang.LocManager.CurrentLanguage.Substring(0, 2);
            // Candidate files are tried in order: "License<lang>.txt", then a named Italian or
            // French file for "it" or "fr", then the English file. For "fr" that gives
            // "Licensefr.txt", "LicenseFrench.txt", "LicenseEnglish.txt".
            List<string> fileList = new List<string> { "License" + lang + ".txt" };
            if (string.Equals(lang, "it", StringComparison.OrdinalIgnoreCase))
            {
                fileList.Add("LicenseItalian.txt");
            }

            if (string.Equals(lang, "fr", StringComparison.OrdinalIgnoreCase))
            {
                fileList.Add("LicenseFrench.txt");
            }

            fileList.Add("LicenseEnglish.txt");

            // Files are looked up in the application base directory. The first existing file is
            // read in full; if none exists the result is null.
            string file = fileList.Select(fn => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn)).FirstOrDefault(f => File.Exists(f));
            if (file != null)
            {
                return File.ReadAllText(file);
            }

            return null;
        }

        public string GetSoftwarePrivacyPolicyContent()
        {
            // Follows the same rules as GetSoftwareLicenseContent, except that only French has a
            // named fallback before the English file.
            string lang = ValnoRa.Base.Lang.LocManager.CurrentLanguage.Substring(0, 2);
            List<string> fileList = new List<string> { "PrivacyPolicy" + lang + ".txt" };

            if (string.Equals(lang, "fr", StringComparison.OrdinalIgnoreCase))
            {
                fileList.Add("PrivacyPolicyFrench.txt");
            }

            fileList.Add("PrivacyPolicyEnglish.txt");

            string file = fileList.Select(fn => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn)).FirstOrDefault(f => File.Exists(f));
            if (file != null)
            {
                return File.ReadAllText(file);
            }

            return null;
        }

        public string GetStats()
        {
            // The unit of work is created with its default constructor and disposed once the
            // element is serialized.
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                XElement machineElement = RemoteServiceStatsUtils.GetMachineElement(unitOfWork, false);
                // DisableFormatting writes the XML as one unindented string.
                return machineElement.ToString(SaveOptions.DisableFormatting);
            }
        }

        public List<IdleInfo> GetSystemInfos()
        {
            // Returns one entry, marked as an error when the internet check fails. The check runs
            // synchronously on every call.
            return new List<IdleInfo>
                       {
                           new IdleInfo
                               {
                                   Line1 = "INTERNET",
                                   Error = !ValnoRa.Base.Utils.NetUtils.CheckForInternetConnection()
                               }
                       };
        }

        /// <summary>
        /// Uses the same language order as GetPdfFromDirectory, the current language then "en" then
        /// "fr", but reads and returns the content of "&lt;lang&gt;.txt" instead of its path.
        /// </summary>
        public string GetTextFromDirectory(string id)
        {
            DirectoryInfoEx directory = DiLandApp.Core.FileSystemEntries.TextsDirectory.GetChildDirectory(id);
            foreach (string lang in new[] { ValnoRa.Base.Lang.LocManager.CurrentLanguage, "en", "fr" })
            {
                FileInfoEx file = directory.GetChildFile(lang + ".txt");
                if (file.Exists)
                {
                    return File.ReadAllText(file.FullName);
                }
            }

            return null;
        }

        /// <summary>
        /// The sources are tried in priority order: the LanleDor, then the infrastructure
        /// settings, then an active soft AP, then the Windows hosted network. The LanleDor
        /// gives only a network name, and its password is always empty.
        /// </summary>
        public WiFiDetails GetWiFiDetails()
        {
            WiFiDetails result = new WiFiDetails();
            if (this.LanleDor != null)
            {
                result.SSID = this.LanleDor.GetWifiNetworkName();
                result.Password = string.Empty;
            }
            else if (Settings.WiFiMode == WiFiMode.Normal)
            {
                result.SSID = Settings.WiFiName;
                result.Password = Settings.WiFiPassword;
                // The IXVONO network name is used only when no Wi-Fi name is configured, and then
                // with an empty password.
                if (SystemSettings.IsIxvonoQuickLab && ValnoRa.Base.StringUtils.IsNullOrEmpty(Settings.WiFiName))
                {
                    result.SSID = Settings.IxvonoWiFiName;
                    result.Password = string.Empty;
                }
            }
            else if (this.wiFiSoftAP != null && this.wiFiSoftAP.Active)
            {
                // The soft AP gives its network name and passphrase through out parameters. They
                // are read only while the soft AP is active.
                string ssid;
                this.wiFiSoftAP.GetSsid(out ssid);
                string passphrase;
                this.wiFiSoftAP.GetPassphrase(out passphrase);
                result.SSID = ssid;
                result.Password = passphrase;
            }
            else
            {
                // This branch runs in any mode other than Normal when no soft AP is active. A
                // fresh hosted-network manager is created for each call.
                WlanHostedNetworkManager hnm = new WlanHostedNetworkManager();
                result.SSID = hnm.SSID;
                result.Password = hnm.Password;
            }

            return result;
        }

        /// <summary>
        /// Picks a local IPv4 address, wireless interfaces first. It differs from
        /// GetReceivePhotosFromWiFiIp in two ways: only one configured address is checked, and the
        /// fixed addresses count only in ad hoc mode.
        /// </summary>
        public string GetWifiIp()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            var wifiInterfaces = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            var ethernetInterfaces = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            var networkInterfaces = new List<NetworkInterface>();
            networkInterfaces.AddRange(wifiInterfaces);
            networkInterfaces.AddRange(ethernetInterfaces);

            List<string> allAddresses = new List<string>();
            foreach (var networkInterface in networkInterfaces)
            {
                foreach (var ip in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        allAddresses.Add(ip.Address.ToString());
                    }
                }
            }

            // Only the single address that OrDefault returns is tested. So when a Wi-Fi address is
            // set but absent from every interface, the IXVONO address is never tried here.
            var configuredIp = ValnoRa.Base.StringUtils.OrDefault(Settings.WiFiIpAddress, Settings.IxvonoQuickLabIPAddress);
            if (!string.IsNullOrEmpty(configuredIp) && allAddresses.Contains(configuredIp))
            {
                return configuredIp;
            }

            // The two fixed addresses are considered only in AdHoc mode. In Normal mode the method
            // goes straight to the prefix fallbacks.
            if (Settings.WiFiMode == WiFiMode.AdHoc)
            {
                var commonAdHocAddresses = new[] { "192.168.173.1", "192.168.137.1" };
                foreach (var commonAdHocAddress in commonAdHocAddresses)
                {
                    if (allAddresses.Contains(commonAdHocAddress))
                    {
                        return commonAdHocAddress;
                    }
                }
            }

            var addressStartedWith10 = allAddresses.FirstOrDefault(x => x.StartsWith("10.0"));
            if (addressStartedWith10 != null)
            {
                return addressStartedWith10;
            }

            // After the "10.0" check, a "192.168" address is returned, else the first address of
            // any kind. With no IPv4 address at all, the result is null.
            return allAddresses.FirstOrDefault(x => x.StartsWith("192.168")) ?? allAddresses.FirstOrDefault();
        }

        /// <summary>
        /// A false CanCheckActivation also gives false. So true means only that activation was
        /// checked just now and VerifyActivation reported failure.
        /// </summary>
        public bool HasToDisplayCheckActivation()
        {
            if (SystemSettings.IsBramerenLab)
            {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsHomeClient)
            {
                return false;
            }

            // A licence manager is created and activation is verified on every call. BramerenLab,
            // home clients and demo licences never show the check.
            if (this.CanCheckActivation && !DiLandApp.Core.LicensedFeatures.Demo)
            {
                LicenseManager licenseManager = this.CreateLicenseManager();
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
        /// The result is true only for a non-demo server that is neither AlviVik nor a home client.
        /// BramerenLab additionally needs at least one activation printer.
        /// </summary>
        public bool HasToVerifyOutputProfileAvailability()
        {
            if (DiLandApp.Core.SystemSettings.IsBramerenLab && DomainHelper.NumberOfBramerenLabActivationPrinter == 0)
            {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsHomeClient)
            {
                return false;
            }

            if (!DiLandRepository.Current.IsServer)
            {
                return false;
            }

            if (DiLandApp.Core.LicensedFeatures.Demo)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears both accepted versions and sets the restore flag. It saves before calling
        /// InitializeAfterRestore, so the reset is already stored if that call throws.
        /// </summary>
        public void InitializeToCustomerUsage()
        {
            this.LocalSettings.SoftwareVersionAccepted = string.Empty;
            this.LocalSettings.SoftwarePrivacyPolicyVersionAccepted = string.Empty;
            this.LocalSettings.HasToInitializeAfterRestore = true;
            this.LocalSettings.Save();
            this.InitializeAfterRestore();
        }

        /// <summary>
        /// Debug mode is on when the marker file exists in the application base directory, whatever
        /// it contains. The file system is checked on every call.
        /// </summary>
        public bool IsDebug()
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.Debug.txt"));
        }

        public bool IsWiFiActive()
        {
            // Qualanex needs a network name and the apps option, while infrastructure mode needs
            // only a network name. Ad hoc mode needs Vista or later and either an active soft AP
            // or a hosted network that is both enabled and started.
            if (SystemSettings.IsQualanex && Base.StringUtils.HasContent(Settings.QualanexWiFiName) && Settings.QualanexWiFiAppsEnabled)
            {
                return true;
            }

            if (Settings.WiFiMode == WiFiMode.Normal && !string.IsNullOrEmpty(Settings.WiFiName))
            {
                return true;
            }

            if (ValnoRa.Base.Utils.CommonUtils.IsWindowsVistaOrLater && Settings.WiFiMode == WiFiMode.AdHoc)
            {
                if (this.wiFiSoftAP != null && this.wiFiSoftAP.Active)
                {
                    return true;
                }

                // The hosted network must be both enabled and started, read from a fresh manager.
                // Ad hoc mode before Vista, and any other mode, falls through to false.
                WlanHostedNetworkManager hnm = new WlanHostedNetworkManager();
                return hnm.IsEnabled && hnm.IsStarted;
            }

            return false;
        }

        public void KillExplorer()
        {
            // A system-level shell setting forces the user setting on. This method never sets it
            // back to false.
            if (SystemSettings.RunAsWindowsShell)
            {
                Settings.RunAsWindowsShell = true;
            }

            // Explorer is closed only when shell mode, full screen and Vista or later all hold.
            if (!Settings.RunAsWindowsShell || !this.ShowFullScreen || !ValnoRa.Base.Utils.CommonUtils.IsWindowsVistaOrLater)
            {
                return;
            }

            Process explorer = Process.GetProcesses().FirstOrDefault(pp => pp.ProcessName == "explorer");
            if (explorer == null)
            {
                return;
            }

            // taskkill with /f /im force-ends every explorer.exe process, not only the one found
            // above. The call is not awaited, so isExplorerKilled is set even if taskkill later
            // fails.
            ProcessStartInfo info = new ProcessStartInfo("taskkill.exe", "/f /im explorer.exe")
                          {
                              CreateNoWindow = true,
                              WindowStyle = ProcessWindowStyle.Hidden
                          };
            Process.Start(info);
            this.isExplorerKilled = true;
        }

        public void LoadUnusableGraphics()
        {
            // The list loads only once. Because the guard tests Count, a load that blocked no
            // graphics runs again on the next call.
            if (this.unusableGraphics.Count > 0)
            {
                return;
            }

            this.unusableGraphics.Clear();
            Uri typeUri = new Uri("/ValnoRa.DiLand.WindowsApp;component/Resources/ProtectedGraphics.xml", UriKind.Relative);
            // Reads the embedded ProtectedGraphics.xml resource. A missing Item attribute throws
            // NullReferenceException, which propagates to the caller.
            Stream xmlStream = System.Windows.Application.GetResourceStream(typeUri).Stream;
            XElement graphicsElement = XElement.Load(xmlStream);
            string licenseApplicationId = SystemSettings.LicenseApplicationId;
            foreach (var itemElement in graphicsElement.Descendants("Item"))
            {
                string implementationDate = itemElement.Attribute("ImplementationDate").Value;
                // The application id list is split on commas without trimming, so "A, B" yields "
                // B", which never matches "B".
                var graphicsLicenseApplicationIds = itemElement.Attribute("LicenseApplicationIds").Value.Split(',').ToList();
                var isKnownByApp = graphicsLicenseApplicationIds.Contains(licenseApplicationId);
                // A graphic is usable only if this app's licence id is listed and its
                // implementation date is supported. For example, ids "A,B" with app id "C" add
                // every hash of that item to the blocked list.
                isKnownByApp = isKnownByApp && Features.IsFeatureSupportedByImplementationDate(implementationDate);
                if (!isKnownByApp)
                {
                    string[] hashes = itemElement.Attribute("Hashes").Value.Split(',');
                    foreach (var hash in hashes)
                    {
                        this.unusableGraphics.Add(hash);
                    }
                }
            }

            // Runs only after the whole list is built, so the reset sees every blocked hash.
            this.ResetIsUnusableByLicense();
        }

        /// <summary>
        /// Only F8 is handled, and it centres the cursor on the primary screen. Every other key is
        /// ignored.
        /// </summary>
        public void OnGlobalKeyDown(Key key)
        {
            if (key == Key.F8)
            {
                this.CenterCursorOnPrimaryScreen();
            }
        }

        public void PrepareDemoConfiguration()
        {
            // Each demo directory fills its setting only when the directory exists and the setting
            // is empty, so a value the user chose is kept.
            if (this.FileSystemEntries.DemoPhotosDirectory.Exists && string.IsNullOrEmpty(Settings.FavoriteDirectorySource1))
            {
                Settings.FavoriteDirectorySource1 = this.FileSystemEntries.DemoPhotosDirectory.FullName;
            }

            if (this.FileSystemEntries.DemoEventsDirectory.Exists && string.IsNullOrEmpty(Settings.EventsDirectory))
            {
                Settings.EventsDirectory = this.FileSystemEntries.DemoEventsDirectory.FullName;
            }

            // Settings are saved even when nothing changed.
            Settings.Save();
        }

        public void PrintDiLandWebOrderUnlockReceipt(Order order)
        {
            try
            {
                string language = DiLandApp.Core.Settings.ReceiptLanguage;
                // All three conditions must hold: web process confirmation is enabled, a web
                // unlock printer is named, and its print flag is on. Otherwise nothing prints.
                if (Settings.IsDiLandWebProcessConfirmationEnabled)
                {
                    if (ValnoRa.Base.StringUtils.HasContent(Settings.DiLandWebUnlockOrderReceiptPrinter))
                    {
                        if (Settings.PrintDiLandWebUnlockOrderReceipt)
                        {
                            ReceiptParameters parameters = this.CreateReceiptParameters();
                            // Null footers become empty strings. The special footer uses the
                            // unlock order receipt footer, the same as the other unlock receipts.
                            parameters.Footer = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer, string.Empty);
                            parameters.Footer2 = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer2, string.Empty);
                            parameters.SpecialFooter = ValnoRa.Base.StringUtils.OrDefault(DiLandApp.Core.Settings.UnlockOrderReceiptFooter, string.Empty);
                            IReceiptPrinter printer = this.CreateReceiptPrinterFromString(Settings.DiLandWebUnlockOrderReceiptPrinter);
                            // Uses the barcode unlock layout, like
                            // PrintOrderProcessUnlockBarcodeReceipt, but on the web unlock
                            // printer.
                            printer.PrintOrderProcessUnlockBarcodeReceipt(parameters, order.ToReceiptElement(language));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintOrderEnvelope(Order order, bool forcePrint = false)
        {
            try
            {
                // forcePrint prints even when the envelope setting is off. The envelope goes to
                // the default receipt printer.
                if (Settings.PrintOrderEnvelope || forcePrint)
                {
                    ReceiptParameters parameters = this.CreateReceiptParameters();
                    IReceiptPrinter printer = this.CreateReceiptPrinter();
                    printer.PrintOrderEnvelopeReceipt(parameters, order.ToReceiptElement(DiLandApp.Core.Settings.ReceiptLanguage));
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintOrderProcessConfirmationReceipt(Order order, decimal price)
        {
            try
            {
                string language = DiLandApp.Core.Settings.ReceiptLanguage;
                // Prints only when PrintReceiptOnProcessConfirmation is on, using the order
                // summary layout on the default receipt printer.
                if (Settings.PrintReceiptOnProcessConfirmation)
                {
                    ReceiptParameters parameters = this.CreateReceiptParameters();
                    IReceiptPrinter printer = this.CreateReceiptPrinter();
                    printer.PrintOrderSummaryReceipt(parameters, order.ToReceiptElement(language));
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintOrderProcessUnlockBarcodeReceipt(Order order)
        {
            try
            {
                string language = DiLandApp.Core.Settings.ReceiptLanguage;
                // Unlike the code receipt below, this needs only a non-empty printer name; there
                // is no separate print flag.
                if (ValnoRa.Base.StringUtils.HasContent(Settings.UnlockOrderReceiptPrinter))
                {
                    ReceiptParameters parameters = this.CreateReceiptParameters();
                    parameters.Footer = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer, string.Empty);
                    parameters.Footer2 = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer2, string.Empty);
                    parameters.SpecialFooter = ValnoRa.Base.StringUtils.OrDefault(DiLandApp.Core.Settings.UnlockOrderReceiptFooter, string.Empty);
                    IReceiptPrinter printer = this.CreateReceiptPrinterFromString(Settings.UnlockOrderReceiptPrinter);
                    printer.PrintOrderProcessUnlockBarcodeReceipt(parameters, order.ToReceiptElement(language));
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintOrderProcessUnlockCodeReceipt(Order order, decimal price)
        {
            try
            {
                // Keypress confirmation prints no unlock code receipt at all, whatever the printer
                // settings.
                if (Settings.OrderConfirmationMode == OrderConfirmationMode.Keypress)
                {
                    return;
                }

                string language = DiLandApp.Core.Settings.ReceiptLanguage;
                // Both the print flag and a named printer are required. The price is passed on to
                // the receipt.
                if (Settings.PrintUnlockOrderReceipt && ValnoRa.Base.StringUtils.HasContent(Settings.UnlockOrderReceiptPrinter))
                {
                    ReceiptParameters parameters = this.CreateReceiptParameters();
                    parameters.Footer = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer, string.Empty);
                    parameters.Footer2 = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer2, string.Empty);
                    parameters.SpecialFooter = ValnoRa.Base.StringUtils.OrDefault(DiLandApp.Core.Settings.UnlockOrderReceiptFooter, string.Empty);
                    IReceiptPrinter printer = this.CreateReceiptPrinterFromString(Settings.UnlockOrderReceiptPrinter);
                    printer.PrintOrderProcessUnlockCodeReceipt(parameters, order.ToReceiptElement(language), price);
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintOrderSummaryReceipt(Order order)
        {
            try
            {
                string language = DiLandApp.Core.Settings.ReceiptLanguage;

                ReceiptParameters receiptParameters = this.CreateReceiptParameters();

                // The default printer is created once. PrintReceipt and PrintShopReceipt each
                // print one copy on it, so with both on the customer gets two identical summaries.
                if (Settings.PrintReceipt || Settings.PrintShopReceipt)
                {
                    IReceiptPrinter receiptPrinter = this.CreateReceiptPrinter();
                    if (Settings.PrintReceipt)
                    {
                        receiptPrinter.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
                    }

                    if (Settings.PrintShopReceipt)
                    {
                        receiptPrinter.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
                    }

                    // Extra copies go to a second printer, but only inside the block above. So
                    // they need PrintReceipt or PrintShopReceipt as well. A quantity of zero or
                    // less prints none; with both flags on and a quantity of 2, four receipts
                    // print in total.
                    if (Settings.AdditionalOrderSummaryPrintReceipt && ValnoRa.Base.StringUtils.HasContent(Settings.AdditionalOrderSummaryReceiptPrinter))
                    {
                        IReceiptPrinter additionalReceiptPrinter = this.CreateReceiptPrinterFromString(Settings.AdditionalOrderSummaryReceiptPrinter);
                        for (int i = 0; i < Settings.AdditionalOrderSummaryReceiptQuantity; i++)
                        {
                            additionalReceiptPrinter.PrintOrderSummaryReceipt(receiptParameters, order.ToReceiptElement(language));
                        }
                    }
                }

                // Saving the receipt file does not depend on any print setting. However, it shares
                // the try block, so a printing exception skips the save.
                if (!string.IsNullOrEmpty(DiLandApp.Core.Settings.SaveReceiptsInThisDirectory))
                {
                    this.SaveOrderSummaryReceiptFile(order);
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintSolnovexOrderUnlockReceipt(Order order)
        {
            try
            {
                string language = DiLandApp.Core.Settings.ReceiptLanguage;
                // Needs both a named Solnovex unlock printer and its print flag. The receipt uses
                // the barcode unlock layout with the shared unlock footer.
                if (ValnoRa.Base.StringUtils.HasContent(Settings.SolnovexUnlockOrderReceiptPrinter))
                {
                    if (Settings.PrintSolnovexUnlockOrderReceipt)
                    {
                        ReceiptParameters parameters = this.CreateReceiptParameters();
                        parameters.Footer = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer, string.Empty);
                        parameters.Footer2 = ValnoRa.Base.StringUtils.OrDefault(parameters.Footer2, string.Empty);
                        parameters.SpecialFooter = ValnoRa.Base.StringUtils.OrDefault(DiLandApp.Core.Settings.UnlockOrderReceiptFooter, string.Empty);
                        IReceiptPrinter printer = this.CreateReceiptPrinterFromString(Settings.SolnovexUnlockOrderReceiptPrinter);
                        printer.PrintOrderProcessUnlockBarcodeReceipt(parameters, order.ToReceiptElement(language));
                    }
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        public void PrintSumUpTransactionCompletedReceipt(Order order)
        {
            try
            {
                string language = DiLandApp.Core.Settings.ReceiptLanguage;

                // Prints unconditionally on the default receipt printer; no setting gates this
                // receipt.
                ReceiptParameters receiptParameters = this.CreateReceiptParameters();
                IReceiptPrinter receiptPrinter = this.CreateReceiptPrinter();
                receiptPrinter.PrintSumUpTransactionCompletedReceipt(receiptParameters, order.ToReceiptElement(language));
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }
        #endregion
        #endregion
    }
}
