/*
 * Holds the kiosk's settings as one object, built on a FileSettingsBase that takes a file path and
 * supplies Reload and Save. A group of properties marked Ignore is instead copied to and from a
 * database Settings record, reached through Session, by LoadDatabaseSettings and
 * SaveDatabaseSettings. Reload refills the object with FieldsChanged held back and then forces a
 * few values. Upgrade applies per-product defaults to a file older than LatestVersion, stamps it
 * and saves it. IsFieldVisible decides from a handful of mode properties whether a field is shown,
 * and those properties raise FieldsChanged from their setters, so changing one of them can change
 * the answer.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Configuration;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.WindowsApp.Controls;
    using LanleDor;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using WlanManager;

    /// <summary>
    /// Carries two notifications besides the settings. FieldsChanged is raised from the setters of
    /// the mode properties that IsFieldVisible reads. PropertyChanged is raised for TicketChannel
    /// alone, or for every read-write property at once through OnPropertyChangedAll.
    /// LoadDatabaseSettings and SaveDatabaseSettings both pass Session to Settings.GetSettings, so
    /// Session has to be assigned before either of them runs.
    /// </summary>
    public class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Upgrade compares the stored Version with this value, and after running its steps it
        /// stamps the file with this number. A new step added to Upgrade reaches files already
        /// stamped with this number only if the constant is raised above it as well.
        /// </summary>
        public const int LatestVersion = 161007;
        /// <summary>
        /// These are the backing fields for the six properties whose setters raise FieldsChanged:
        /// KioskMode, OrderConfirmationMode, PrintProductSelectionMode, ReceiptPrinter,
        /// ReceiptWindowsPrinterType and WiFiMode. Writing one of these fields directly skips that
        /// event.
        /// </summary>
        private KioskMode _kioskMode;
        private OrderConfirmationMode _orderConfirmationMode;
        private PrintProductSelectionMode _printProductSelectionMode;
        private string _receiptPrinter;
        private ReceiptWindowsPrinterType _receiptWindowsPrinterType;
        private WiFiMode _wiFiMode;
        /// <summary>
        /// Set only for the span of Reload, inside try/finally, so values written during the reload
        /// do not raise FieldsChanged one by one. PropertyChanged is not held back by this flag.
        /// </summary>
        private bool suspendFieldsChanged;
        /// <summary>
        /// Backs TicketChannel, the one property whose setter raises PropertyChanged by name.
        /// LoadDatabaseSettings fills it from the ticket product's default output profile channel,
        /// and SaveDatabaseSettings writes it back there.
        /// </summary>
        private OutputProfileChannel ticketChannel;

        /// <summary>
        /// Raised through OnFieldsChanged by the six mode setters, with this object as sender and
        /// EventArgs.Empty. It is skipped while suspendFieldsChanged is set.
        /// </summary>
        public event EventHandler FieldsChanged;

        /// <summary>
        /// Raised only by TicketChannel's setter and by OnPropertyChangedAll. Assigning any of the
        /// auto-properties raises nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only passes the path on to FileSettingsBase. Nothing in this constructor reads settings
        /// or touches the database.
        /// </summary>
        public AppSettings(string path) : base(path)
        {
        }

        /// <summary>
        /// Clamps EventModePhotoQuantity to at least 1, so a stored 0 or negative count becomes 1
        /// and larger values pass unchanged. Example: -3 gives Math.Max(1, -3) = 1.
        /// </summary>
        public void FixParameters()
        {
            this.EventModePhotoQuantity = Math.Max(1, this.EventModePhotoQuantity);
        }

        /// <summary>
        /// Maps the LowQualityFactor enum to a scale factor: Low gives 0.6, Medium 0.8 and High
        /// 1.0. Any other value, such as an integer cast to the enum that matches none of the three
        /// cases, falls through the switch and gives 0.0.
        /// </summary>
        public double GetLowQualityFactorInDecimal()
        {
            switch (this.LowQualityFactor)
            {
                case LowQualityFactor.Low:
                    return 0.6;

                case LowQualityFactor.Medium:
                    return 0.8;

                case LowQualityFactor.High:
                    return 1.0;
            }
            return 0.0;
        }

        /// <summary>
        /// Resolves Automatic into a concrete kind, and any other stored value is returned as is.
        /// In Automatic mode, Xaml is chosen only when the Xaml folder under the receipts directory
        /// exists, GetFiles("*") on it returns at least one entry, and the printer name is not one
        /// of the two checked below. Every other case yields GdiPlus, even when no GdiPlus folder
        /// exists. IsFieldVisible calls this on every call.
        /// </summary>
        public ReceiptWindowsPrinterType GetReceiptWindowsPrinterTypeToUse()
        {
            if (this.ReceiptWindowsPrinterType == ReceiptWindowsPrinterType.Automatic)
            {
                string receiptPrinter = this.ReceiptPrinter;
                DirectoryInfoEx childDirectory = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory.GetChildDirectory("GdiPlus", false);
                DirectoryInfoEx ex2 = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory.GetChildDirectory("Xaml", false);
                // Existence is tested first, so a missing Xaml folder gives false without being
                // listed. An existing but empty folder also gives false.
                bool flag = ex2.Exists && (ex2.GetFiles("*").Count > 0);
                // The first check is a case-insensitive prefix match and the second a
                // case-insensitive exact match. Either one overrides a usable Xaml folder and
                // sends the choice to GdiPlus. Example: a printer named with the first prefix
                // followed by any model suffix still gets GdiPlus.
                if (receiptPrinter.StartsWith("NII ExD", StringComparison.OrdinalIgnoreCase))
                {
                    flag = false;
                }
                if (receiptPrinter.Equals("TM200PLUS", StringComparison.OrdinalIgnoreCase))
                {
                    flag = false;
                }
                return (flag ? ReceiptWindowsPrinterType.Xaml : ReceiptWindowsPrinterType.GdiPlus);
            }
            return this.ReceiptWindowsPrinterType;
        }

        /// <summary>
        /// Returns the per-day shutdown time for each of the seven DayOfWeek values, even when that
        /// day's string is null or empty; it does not fall back to ShutdownTime in that case.
        /// ShutdownTime is reached only for a value outside the seven, such as an integer cast to
        /// DayOfWeek.
        /// </summary>
        public string GetShutdownTimeAsString(DayOfWeek dayOfWeek)
        {
            DayOfWeek week = dayOfWeek;
            switch (week)
            {
                case DayOfWeek.Sunday:
                    return this.ShutdownTimeOnSunday;

                case DayOfWeek.Monday:
                    return this.ShutdownTimeOnMonday;

                case DayOfWeek.Tuesday:
                    return this.ShutdownTimeOnTuesday;

                case DayOfWeek.Wednesday:
                    return this.ShutdownTimeOnWednesday;

                case DayOfWeek.Thursday:
                    return this.ShutdownTimeOnThursday;

                case DayOfWeek.Friday:
                    return this.ShutdownTimeOnFriday;

                case DayOfWeek.Saturday:
                    return this.ShutdownTimeOnSaturday;
            }
            return this.ShutdownTime;
        }

        /// <summary>
        /// Answers, for a field name, whether that field is shown. The switch matches names
        /// case-sensitively, and any name without a case, including null, gets true. The resolved
        /// printer kind and the existence of the GdiPlus and Xaml receipt folders are worked out
        /// before the switch on every call, so each call reaches the file system even for fields
        /// that do not use them.
        /// </summary>
        public bool IsFieldVisible(string field)
        {
            ReceiptWindowsPrinterType receiptWindowsPrinterTypeToUse = this.GetReceiptWindowsPrinterTypeToUse();
            // exists refers to the GdiPlus folder and flag2 to the Xaml folder. Only existence is
            // tested here, unlike the file count that the Automatic choice uses.
            bool exists = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory.GetChildDirectory("GdiPlus", false).Exists;
            bool flag2 = DiLandApp.Core.FileSystemEntries.ReceiptsDirectory.GetChildDirectory("Xaml", false).Exists;
            string str = field;
            switch (str)
            {
                case "CurrentCulture":
                    // Shown only while SystemSettings.ForceToThisCulture is null or empty, as
                    // StringUtils.IsNullOrEmpty judges it.
                    return StringUtils.IsNullOrEmpty(DiLandApp.Core.SystemSettings.ForceToThisCulture);

                // This field is always hidden on Qualanex. Elsewhere it shows only when print
                // selection goes through subcategories and products.
                case "CanAddMoreProductsInPhotoSelection":
                    if (DiLandApp.Core.SystemSettings.IsQualanex)
                    {
                        return false;
                    }
                    return (this.PrintProductSelectionMode == PrintProductSelectionMode.SubcategoriesProductsAndPrints);

                case "ReceiptWindowsPrinterType":
                    // The selector is shown only for a Windows printer when both receipt folders
                    // exist. With one folder or none it stays hidden, yet
                    // GetReceiptWindowsPrinterTypeToUse still resolves whatever value is stored.
                    return (((this.ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter) && flag2) && exists);

                case "ReceiptMarginInMm":
                case "ReceiptMaxWidthInMm":
                case "ReceiptAdditionalBottomMarginInMm":
                    // Shown only for a Windows printer whose resolved kind is GdiPlus. With
                    // Automatic stored, these margins appear or disappear as files are added to or
                    // removed from the Xaml folder, and the printer name can also flip them.
                    return (this.ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter) && (receiptWindowsPrinterTypeToUse == ReceiptWindowsPrinterType.GdiPlus);

                case "Skin":
                    // Shown only when the skins directory holds at least one subfolder.
                    return (DiLandApp.Core.FileSystemEntries.SkinsDirectory.GetDirectories("*").Count > 0);

                case "ReceiptNetworkPrinterHost":
                case "ReceiptNetworkPrinterPort":
                    // ReceiptPrinterType is derived from the ReceiptPrinter name, so the host,
                    // port, server and serial fields follow the chosen printer name rather than a
                    // separate type setting.
                    return (this.ReceiptPrinterType == ReceiptPrinterType.NetworkPrinter);

                case "ReceiptServerName":
                    return (this.ReceiptPrinterType == ReceiptPrinterType.Server);

                case "ReceiptSerialPortName":
                case "ReceiptSerialPortBaudRate":
                    return (this.ReceiptPrinterType == ReceiptPrinterType.SerialPort);

                case "ReceiptRtfMargin":
                    // This is the opposite of the ReceiptWindowsPrinterType case: the field is
                    // shown for a Windows printer only when neither receipt folder exists.
                    // ReceiptLogo below needs at least one folder, so for a Windows printer
                    // exactly one of ReceiptRtfMargin and ReceiptLogo is visible.
                    return (((this.ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter) && !exists) && !flag2);

                case "ReceiptLogo":
                    return ((this.ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter) && (flag2 || exists));

                case "WiFiMode":
                    // Hidden before Windows Vista. Reload also forces WiFiMode to Normal there, so
                    // after a reload the hidden selector never holds AdHoc.
                    return CommonUtils.IsWindowsVistaOrLater;

                case "WiFiName":
                case "WiFiPassword":
                    // Name and password are shown in Normal mode only. In AdHoc mode IsWiFiActive
                    // asks the hosted network manager instead of reading WiFiName.
                    return (this.WiFiMode == WiFiMode.Normal);

                case "MachineGroup":
                    // Shown only when SystemSettings.MachineGroup is empty, so a group set at the
                    // system level hides this one.
                    return StringUtils.IsNullOrEmpty(DiLandApp.Core.SystemSettings.MachineGroup);

                // The confirmation fields split by OrderConfirmationMode. Password mode shows
                // ProcessConfirmationPassword and PrintUnlockOrderReceipt, while ByOperator and
                // ByBarcode show the operator password, the same pair that
                // HasOrderConfirmationModeWithDelayedProcess and Validate work with. The unlock
                // printer and footer go with Password or ByBarcode, and the timeout and threshold
                // group goes with Password or Keypress.
                case "ProcessConfirmationPassword":
                    return (this.OrderConfirmationMode == OrderConfirmationMode.Password);

                case "ProcessConfirmationByOperatorPassword":
                    return ((this.OrderConfirmationMode == OrderConfirmationMode.ByOperator) || (this.OrderConfirmationMode == OrderConfirmationMode.ByBarcode));

                case "PrintUnlockOrderReceipt":
                    return (this.OrderConfirmationMode == OrderConfirmationMode.Password);

                case "UnlockOrderReceiptPrinter":
                case "UnlockOrderReceiptFooter":
                    return ((this.OrderConfirmationMode == OrderConfirmationMode.Password) || (this.OrderConfirmationMode == OrderConfirmationMode.ByBarcode));

                case "ProcessConfirmationTimeoutInMinutes":
                case "RequiresProcessConfirmationOnBurnOperations":
                case "RequiresProcessConfirmationOnLocalPrinters":
                case "PrintReceiptOnProcessConfirmation":
                case "RequiresProcessConfirmationOnPriceOrAbove":
                    return ((this.OrderConfirmationMode == OrderConfirmationMode.Password) || (this.OrderConfirmationMode == OrderConfirmationMode.Keypress));

                case "ProcessConfirmationCustomText":
                    // Shown for Password, Keypress, ByOperator and ByBarcode, so only a mode
                    // outside those four, such as None, hides the custom text.
                    return ((this.OrderConfirmationMode == OrderConfirmationMode.Password) || (this.OrderConfirmationMode == OrderConfirmationMode.Keypress) || (this.OrderConfirmationMode == OrderConfirmationMode.ByOperator) || (this.OrderConfirmationMode == OrderConfirmationMode.ByBarcode));

                case "StandardModePartialMattePaperType":
                    // Standard and Event kiosk modes each show their own fields. ResetKioskMode
                    // returns to Standard and resets the paper types of both groups.
                    return (this.KioskMode == KioskMode.Standard);

                case "EventModeAllowAllMedia":
                case "EventModeInputFolder":
                case "EventModeProduct":
                case "EventModeProductPaperType":
                case "EventModeUseDefaultFrames":
                case "EventModePhotoQuantity":
                case "EventModeAllowEditPhotos":
                case "EventModeDisplayEventPhotosOnSlideshow":
                case "EventModePartialMattePaperType":
                    return (this.KioskMode == KioskMode.Event);
            }
            // Fields without a case are always shown. A new mode-dependent field needs its own
            // case here, and the property it depends on needs a setter that calls OnFieldsChanged,
            // as the six mode properties have.
            return true;
        }

        /// <summary>
        /// On Qualanex, Wi-Fi counts as active when a network name is set and either the app or
        /// the ad hoc switch is on. The other settings are not consulted there.
        /// </summary>
        public bool IsWiFiActive()
        {
            if (DiLandApp.Core.SystemSettings.IsQualanex)
            {
                return (StringUtils.HasContent(this.QualanexWiFiName) && (this.QualanexWiFiAppsEnabled || this.QualanexWiFiEnabled));
            }
            // Outside Qualanex, Normal mode counts as active as soon as WiFiName is non-empty. No
            // connection state is checked in this branch.
            if ((this.WiFiMode == WiFiMode.Normal) && !string.IsNullOrEmpty(this.WiFiName))
            {
                return true;
            }
            // AdHoc counts only on Vista or later, and only when the hosted network is both
            // enabled and started. A new WlanHostedNetworkManager is created on each call. On
            // earlier Windows, or in any other mode, the result is false.
            if (CommonUtils.IsWindowsVistaOrLater && (this.WiFiMode == WiFiMode.AdHoc))
            {
                WlanHostedNetworkManager manager = new WlanHostedNetworkManager();
                return (manager.IsEnabled && manager.IsStarted);
            }
            return false;
        }

        /// <summary>
        /// Copies the database-stored values from the Settings record for Session into the matching
        /// properties, and SaveDatabaseSettings writes the same set back in the same order. A
        /// property added to one list needs the matching line in the other, or it will load without
        /// saving, or save without loading. Each property copied here carries Ignore.
        /// </summary>
        public void LoadDatabaseSettings()
        {
            Settings settings = Settings.GetSettings(this.Session);
            this.NumberOfMinutsBeforeOrdersAutoUpload = settings.NumberOfMinutsBeforeOrdersAutoUpload;
            this.NumberOfDaysBeforeOrdersElimination = settings.NumberOfDaysBeforeOrdersElimination;
            this.NumberOfDaysBeforeSolnovexOrdersElimination = settings.NumberOfDaysBeforeSolnovexOrdersElimination;
            this.NumberOfDaysBeforePhotoAcquisitionsElimination = settings.NumberOfDaysBeforePhotoAcquisitionsElimination;
            this.BurnRemovableDevicesProductPrice = settings.BurnRemovableDevicesProductPrice;
            this.BurnSelectedPhotosProductPrice = settings.BurnSelectedPhotosProductPrice;
            this.ArchiveToUsbSelectedPhotosProductPrice = settings.ArchiveToUsbSelectedPhotosProductPrice;
            this.LastOrderEnvelopeNumber = settings.LastOrderEnvelopeNumber;
            this.ProductPriceVisualizationMode = settings.ProductPriceVisualizationMode;
            this.EventPhotoTinyWidthInPixel = settings.EventPhotoTinyWidthInPixel;
            this.EventPhotoTinyHeightInPixel = settings.EventPhotoTinyHeightInPixel;
            this.BackupDestinationDirectory = settings.BackupDestinationDirectory;
            this.ExternalRepositoryDirectory = settings.ExternalRepositoryDirectory;
            this.BackupDayTime = settings.BackupDayTime;
            this.BackupOnStartup = settings.BackupOnStartup;
            this.BackupIntervalInHours = settings.BackupIntervalInHours;
            this.RequiresManualConfirmationBeforeOrderTransfer = settings.RequiresManualConfirmationBeforeOrderTransfer;
            this.ArchiveOnUsbEnabled = settings.ArchiveOnUsbEnabled;
            this.ArchiveOnUsbPrice = settings.ArchiveOnUsbPrice;
            this.ArchiveOnDiscEnabled = settings.ArchiveOnDiscEnabled;
            this.ArchiveOnDiscPrice = settings.ArchiveOnDiscPrice;
            this.EanTemplate = settings.EanTemplate;
            this.InTouchKioskCode = settings.InTouchKioskCode;
            this.DefaultExternalEventsDirectory = settings.DefaultExternalEventsDirectory;
            this.ComputerId = settings.ComputerId;
            // This goes through the TicketChannel setter, so this line raises PropertyChanged for
            // TicketChannel in the middle of the load.
            this.TicketChannel = settings.TicketProduct.DefaultOutputProfileChannel;
            this.VatRate = settings.VatRate;
            this.SelvaLorAccountCode = settings.SelvaLorAccountCode;
            this.SelvaLorAccountPassword = settings.SelvaLorAccountPassword;
            // The LanleDor part runs only when the system supports it. Otherwise LanleDorAppleApp,
            // LanleDorAndroidApp and KisNetworkConnectionType keep whatever values they already
            // held.
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                ILanleDor lanleDor = DiLandApp.Core.LanleDor;
                List<LanguageInfos> list = lanleDor.GetSmartphonesApplicationsList("Apple");
                List<LanguageInfos> source = lanleDor.GetSmartphonesApplicationsList("Android");
                // Each list gives the entry marked IsSelected, or its first entry when none is
                // marked. An empty list makes First throw InvalidOperationException, and the
                // properties copied above stay assigned.
                LanguageInfos item = list.FirstOrDefault<LanguageInfos>(delegate (LanguageInfos x) {
                    return x.IsSelected;
                }) ?? list.First<LanguageInfos>();
                LanguageInfos infos3 = source.FirstOrDefault<LanguageInfos>(delegate (LanguageInfos e) {
                    return e.IsSelected;
                }) ?? source.First<LanguageInfos>();
                // Only the names are kept. SaveDatabaseSettings later looks the entries up again
                // by exact name.
                this.LanleDorAppleApp = item.Name;
                this.LanleDorAndroidApp = infos3.Name;
                // The connection type is read from LanleDor as well, and SaveDatabaseSettings
                // hands it back through SetNetworkConnectionType.
                this.KisNetworkConnectionType = lanleDor.GetNetworkConnectionType();
            }
        }

        /// <summary>
        /// Only properties with both a getter and a setter are announced, Session and Version
        /// included. Read-only ones such as ReceiptPrinterType, IsPelrilor and
        /// HasOrderConfirmationModeWithDelayedProcess get no notification here. GetType gives the
        /// runtime type, so properties of a derived class are included too.
        /// </summary>
        public void OnPropertyChangedAll()
        {
            foreach (PropertyInfo info in base.GetType().GetProperties())
            {
                if (info.CanRead && info.CanWrite)
                {
                    this.OnPropertyChanged(info.Name);
                }
            }
        }

        /// <summary>
        /// Reloads through the base class, then corrects two values: WiFiMode goes back to Normal
        /// before Vista, and a stored process confirmation password switches OrderConfirmationMode
        /// to Password. Both corrections go through setters that call OnFieldsChanged, but the flag
        /// is still set at that point, so Reload raises no FieldsChanged at all.
        /// </summary>
        public override void Reload()
        {
            try
            {
                this.suspendFieldsChanged = true;
                base.Reload();
                if (!CommonUtils.IsWindowsVistaOrLater)
                {
                    this.WiFiMode = WiFiMode.Normal;
                }
                // Setting Password keeps the password, because the OrderConfirmationMode setter
                // clears ProcessConfirmationPassword only for the other modes. Example: if the
                // base reload leaves mode Keypress with a non-empty password, the mode becomes
                // Password and the password stays.
                if (!string.IsNullOrEmpty(this.ProcessConfirmationPassword))
                {
                    this.OrderConfirmationMode = OrderConfirmationMode.Password;
                }
            }
            finally
            {
                // Cleared in finally, so a failing base.Reload does not leave FieldsChanged
                // switched off for later edits.
                this.suspendFieldsChanged = false;
            }
        }

        /// <summary>
        /// Returns to Standard kiosk mode and restores the event-mode, device and editing switches.
        /// KioskMode is assigned first, and its setter raises FieldsChanged before the remaining
        /// assignments run. EventModeAllowAllMedia, EventModeInputFolder and EventModeProduct are
        /// left as they are.
        /// </summary>
        public void ResetKioskMode()
        {
            this.KioskMode = KioskMode.Standard;
            this.EventModePartialMattePaperType = default(PartialMattePaperType);
            this.EventModeDisplayEventPhotosOnSlideshow = false;
            // 1 is also the floor that FixParameters enforces for this value.
            this.EventModePhotoQuantity = 1;
            this.EventModeAllowEditPhotos = false;
            this.EventModeProductPaperType = default(ProductPaperType);
            this.EventModeUseDefaultFrames = true;
            this.StandardModePartialMattePaperType = default(PartialMattePaperType);
            this.MemoryCardEnabled = true;
            this.UsbDeviceEnabled = true;
            this.WiaDeviceEnabled = true;
            this.AndroidDeviceEnabled = true;
            this.WindowsPhoneDeviceEnabled = true;
            this.IxvonoPhotoPrintsWifiEnabled = true;
            this.SocialNetworksEnabled = false;
            this.SupportsEffects = true;
            this.SupportsFineRotation = true;
            this.SupportsTexts = true;
            this.SupportsAutoCorrections = true;
            this.SupportsAutoCorrectionsForAll = true;
            this.SupportsManualCorrections = true;
            this.SupportsRedEyes = true;
            // AutoCorrectionMode goes to Disabled while AutoRedEyeCorrectionMode goes to
            // EnabledWithoutPreview. That is the same value Upgrade gives red-eye correction on
            // the oldest files of one product family.
            this.AutoCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
            this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
        }

        /// <summary>
        /// Writes the database-stored properties onto the Settings record for Session, mirroring
        /// LoadDatabaseSettings line for line.
        /// </summary>
        public void SaveDatabaseSettings()
        {
            Dictionary<string, object> parameters;
            Settings settings = Settings.GetSettings(this.Session);
            settings.NumberOfMinutsBeforeOrdersAutoUpload = this.NumberOfMinutsBeforeOrdersAutoUpload;
            settings.NumberOfDaysBeforeOrdersElimination = this.NumberOfDaysBeforeOrdersElimination;
            settings.NumberOfDaysBeforeSolnovexOrdersElimination = this.NumberOfDaysBeforeSolnovexOrdersElimination;
            settings.NumberOfDaysBeforePhotoAcquisitionsElimination = this.NumberOfDaysBeforePhotoAcquisitionsElimination;
            settings.BurnRemovableDevicesProductPrice = this.BurnRemovableDevicesProductPrice;
            settings.BurnSelectedPhotosProductPrice = this.BurnSelectedPhotosProductPrice;
            settings.ArchiveToUsbSelectedPhotosProductPrice = this.ArchiveToUsbSelectedPhotosProductPrice;
            settings.LastOrderEnvelopeNumber = this.LastOrderEnvelopeNumber;
            settings.ProductPriceVisualizationMode = this.ProductPriceVisualizationMode;
            settings.EventPhotoTinyWidthInPixel = this.EventPhotoTinyWidthInPixel;
            settings.EventPhotoTinyHeightInPixel = this.EventPhotoTinyHeightInPixel;
            settings.BackupDestinationDirectory = this.BackupDestinationDirectory;
            settings.ExternalRepositoryDirectory = this.ExternalRepositoryDirectory;
            settings.BackupDayTime = this.BackupDayTime;
            settings.BackupOnStartup = this.BackupOnStartup;
            settings.BackupIntervalInHours = this.BackupIntervalInHours;
            settings.RequiresManualConfirmationBeforeOrderTransfer = this.RequiresManualConfirmationBeforeOrderTransfer;
            settings.ArchiveOnUsbEnabled = this.ArchiveOnUsbEnabled;
            settings.ArchiveOnUsbPrice = this.ArchiveOnUsbPrice;
            settings.ArchiveOnDiscEnabled = this.ArchiveOnDiscEnabled;
            settings.ArchiveOnDiscPrice = this.ArchiveOnDiscPrice;
            settings.EanTemplate = this.EanTemplate;
            settings.InTouchKioskCode = this.InTouchKioskCode;
            settings.DefaultExternalEventsDirectory = this.DefaultExternalEventsDirectory;
            settings.ComputerId = this.ComputerId;
            // The ticket channel is stored on the ticket product's default output profile channel,
            // not on Settings itself.
            settings.TicketProduct.DefaultOutputProfileChannel = this.TicketChannel;
            settings.VatRate = this.VatRate;
            settings.SelvaLorAccountCode = this.SelvaLorAccountCode;
            settings.SelvaLorAccountPassword = this.SelvaLorAccountPassword;
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                ILanleDor lanleDor = DiLandApp.Core.LanleDor;
                parameters = new Dictionary<string, object>();
                // Entries are found by exact, case-sensitive name. When nothing matches, null is
                // stored under the key and no entry is marked. Only the matched entry gets
                // IsSelected set to true; other entries are not cleared here.
                LanguageInfos infos = lanleDor.GetSmartphonesApplicationsList("Apple").FirstOrDefault<LanguageInfos>(delegate (LanguageInfos x) {
                    return string.Equals(x.Name, this.LanleDorAppleApp);
                });
                if (infos != null)
                    infos.IsSelected = true;
                parameters["AppleApplication"] = infos;
                LanguageInfos infos2 = lanleDor.GetSmartphonesApplicationsList("Android").FirstOrDefault<LanguageInfos>(delegate (LanguageInfos x) {
                    return string.Equals(x.Name, this.LanleDorAndroidApp);
                });
                if (infos2 != null)
                    infos2.IsSelected = true;
                parameters["AndroidApplication"] = infos2;
                // The keys "AppleApplication" and "AndroidApplication" are what
                // SetSmartphoneApplications receives. Changing them changes what the LanleDor
                // is handed.
                lanleDor.SetSmartphoneApplications(parameters);
                // Hands back the connection type that LoadDatabaseSettings read, or whatever it
                // has been changed to since.
                lanleDor.SetNetworkConnectionType(this.KisNetworkConnectionType);
            }
        }

        /// <summary>
        /// Applies per-product defaults to a settings file older than LatestVersion, then stamps it
        /// and saves it. Each step therefore runs at most once per file unless Version is lowered
        /// again.
        /// </summary>
        public void Upgrade()
        {
            // Each step runs only if the stored Version is below its threshold, and all of them
            // sit inside this outer check. A file already at LatestVersion skips every step, and
            // so does a file stamped with a higher number. Steps run top to bottom, so where two
            // steps set the same property, the later one wins. For example, a file at Version 2 on
            // a IxvonoPrintTool family product skips the red-eye step (that needs Version below 1),
            // gets ReceiptLanguage "en", and then is stamped 161007.
            if (this.Version < LatestVersion)
            {
                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                {
                    if (this.Version < 1)
                    {
                        this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
                    }
                    if (this.Version < 3)
                    {
                        this.ReceiptLanguage = "en";
                    }
                }
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab && (this.Version < 4))
                {
                    this.CardReaderModel = CardReaderModel.AtechExS3;
                }
                if ((this.Version < 150918) && DiLandApp.Core.SystemSettings.SupportsLanleDor)
                {
                    // The value is assigned as stored, without StringUtils.Hash, unlike the
                    // CalmeLioGDO branch below.
                    this.AdministratorPassword = "<ADMIN_PASSWORD_HASH>";
                }
                if ((this.Version < 160126) && DiLandApp.Core.SystemSettings.SupportsLanleDor)
                {
                    this.UseAppleDevicesAsWPD = true;
                }
                // For a file below Version 3, both CalmeLioGDO steps run and the second writes the
                // administrator password again with the same hash. The block comes after the KIS
                // step, so on a product where both flags hold, this password replaces the one set
                // there.
                if (DiLandApp.Core.SystemSettings.IsCalmeLioGDO)
                {
                    if (this.Version < 3)
                    {
                        this.EndUserInformationsRequired = true;
                        this.EndUserSurnameRequired = true;
                        this.EndUserPhoneRequired = true;
                        this.ShutdownTime = "21:00";
                        this.WaitForPendingOperationsBeforeShutdown = false;
                        this.PrintReceipt = true;
                        this.AdministratorPassword = StringUtils.Hash("<ADMIN_PASSWORD>");
                        this.OperatorPassword = StringUtils.Hash("<OPERATOR_PASSWORD>");
                        this.NumberOfMinutsBeforeOrdersAutoUpload = 15;
                    }
                    if (this.Version < 4)
                    {
                        this.AdministratorPassword = StringUtils.Hash("<ADMIN_PASSWORD>");
                    }
                }
                // Version is raised only after every step has run, and Save writes the file once.
                // If a step throws, Version stays unchanged and nothing is saved, so the whole
                // upgrade runs again on the next call.
                this.Version = LatestVersion;
                base.Save();
            }
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first one. An empty list means the
        /// settings passed. Entries are resource keys, except the machine-code message, which is
        /// literal text.
        /// </summary>
        public ICollection<string> Validate()
        {
            List<string> list = new List<string>();
            // In any other mode the setter has already emptied the password, so this check applies
            // to Password mode alone.
            if ((this.OrderConfirmationMode == OrderConfirmationMode.Password) && string.IsNullOrEmpty(this.ProcessConfirmationPassword))
            {
                list.Add("S_Config_Settings_ProcessConfirmationPasswordIsMandatory");
            }
            // An empty MachineCode passes. Any content must end in a two-character check: the code
            // is split into a body and its last two characters, and the first two characters of
            // StringUtils.Hash(body) must match them, ignoring case. Example: "ABCD12" gives body
            // "ABCD" and check "12", and is valid only if Hash("ABCD") starts with "12" in either
            // case. A code of one or two characters never passes.
            if (StringUtils.HasContent(this.MachineCode))
            {
                bool flag = false;
                if (this.MachineCode.Length > 2)
                {
                    string s = this.MachineCode.Substring(0, this.MachineCode.Length - 2);
                    string a = this.MachineCode.Substring(this.MachineCode.Length - 2, 2);
                    string b = StringUtils.Hash(s).Substring(0, 2);
                    if (string.Equals(b, a, StringComparison.OrdinalIgnoreCase))
                    {
                        flag = true;
                    }
                }
                if (!flag)
                {
                    list.Add("Machine code is not valid!");
                }
            }
            // ByOperator and ByBarcode require the operator password. This check uses the same
            // message key as the Password check above, but the two cannot both fail, since they
            // need different modes.
            if (this.HasOrderConfirmationModeWithDelayedProcess && string.IsNullOrEmpty(this.ProcessConfirmationByOperatorPassword))
            {
                list.Add("S_Config_Settings_ProcessConfirmationPasswordIsMandatory");
            }
            return list;
        }

        /// <summary>
        /// The single place FieldsChanged is raised. Every mode setter goes through it, so
        /// suspendFieldsChanged silences all of them at once.
        /// </summary>
        protected void OnFieldsChanged()
        {
            if (!this.suspendFieldsChanged)
            {
                DelegateUtils.Invoke(this.FieldsChanged, new object[] { this, EventArgs.Empty });
            }
        }

        /// <summary>
        /// Builds a PropertyChangedEventArgs for the given name and hands it, with this object as
        /// sender, to DelegateUtils.Invoke. TicketChannel and OnPropertyChangedAll are its only
        /// callers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            DelegateUtils.Invoke(this.PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
        }

        /// <summary>
        /// The first argument of DomainFieldAttribute is either an S_ resource key or literal text,
        /// an optional second string may follow, and a DomainFieldType value comes last.
        /// DefaultValue records a value in the attribute only.
        /// </summary>
        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_AddNonDigitalOperationsInProductCategories", DomainFieldType.CheckBox)]
        public bool AddNonDigitalOperationsInProductCategories { get; set; }

        [DefaultValue("it"), DomainFieldAttribute("S_Config_Settings_AdministratorLanguage", "S_Config_Settings_AdministratorLanguage_Help", DomainFieldType.LanleDorLanguage)]
        public string AdministratorLanguage { get; set; }

        /// <summary>
        /// Has no attributes, unlike most properties here. Upgrade overwrites it for some products,
        /// in one branch with a value assigned as stored and in another through StringUtils.Hash.
        /// </summary>
        public string AdministratorPassword { get; set; }

        [DomainFieldAttribute("S_Config_Settings_AndroidDeviceEnabled", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool AndroidDeviceEnabled { get; set; }

        /// <summary>
        /// The archive switches and prices are database values. LoadDatabaseSettings and
        /// SaveDatabaseSettings copy them to and from Settings.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_ArchiveOnDiscEnabled", DomainFieldType.CheckBox, ImplementationDate="2016-11"), Ignore]
        public bool ArchiveOnDiscEnabled { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_ArchiveOnDiscPrice", DomainFieldType.Currency, ImplementationDate="2016-11")]
        public decimal ArchiveOnDiscPrice { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ArchiveOnUsbEnabled", "S_Config_Settings_ArchiveOnUsbEnabled_Help", DomainFieldType.CheckBox), Ignore]
        public bool ArchiveOnUsbEnabled { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_ArchiveOnUsbPrice", DomainFieldType.Currency, ImplementationDate="2016-11")]
        public decimal ArchiveOnUsbPrice { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ArchiveToUsbSelectedPhotosProductPrice", DomainFieldType.Currency), Ignore]
        public decimal ArchiveToUsbSelectedPhotosProductPrice { get; set; }

        [DefaultValue(AutoRedEyeCorrectionMode.Disabled), DomainFieldAttribute("S_Config_Settings_AutoCorrectionMode", DomainFieldType.EnumAutoRedEyeCorrectionMode, ImplementationDate="2016-11")]
        public AutoRedEyeCorrectionMode AutoCorrectionMode { get; set; }

        /// <summary>
        /// Its DefaultValue is Disabled, yet both Upgrade, for the oldest files of one product
        /// family, and ResetKioskMode set EnabledWithoutPreview.
        /// </summary>
        [DefaultValue(AutoRedEyeCorrectionMode.Disabled), DomainFieldAttribute("S_Config_Settings_AutoRedEyeCorrectionMode", DomainFieldType.EnumAutoRedEyeCorrectionMode, LanrenexMatic=true)]
        public AutoRedEyeCorrectionMode AutoRedEyeCorrectionMode { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_AvailableLanguages", "S_Config_Settings_AvailableLanguages_Help", DomainFieldType.LanleDorLanguages)]
        public string AvailableLanguages { get; set; }

        [DomainFieldAttribute("S_Config_Settings_AvailableSocialNetworks", DomainFieldType.SocialNetworksSelector), DefaultValue("")]
        public string AvailableSocialNetworks { get; set; }

        /// <summary>
        /// The four backup properties are copied to and from the database Settings record by
        /// LoadDatabaseSettings and SaveDatabaseSettings.
        /// </summary>
        [DomainFieldAttribute("Esegui il backup alle HH.MM (se vuoto non lo esegue)", DomainFieldType.Time), Ignore]
        public string BackupDayTime { get; set; }

        [DomainFieldAttribute("Esegui il backup in questa cartella", DomainFieldType.FolderInput), Ignore]
        public string BackupDestinationDirectory { get; set; }

        [DomainFieldAttribute("Esegui il backup ogni N ore dall'avvio del programma (se 0 non lo esegue)", DomainFieldType.IntegerNumber), Ignore]
        public int BackupIntervalInHours { get; set; }

        [DomainFieldAttribute("Esegui il backup all'avvio del programma", DomainFieldType.CheckBox), Ignore]
        public bool BackupOnStartup { get; set; }

        [DomainFieldAttribute("S_Config_Settings_BluetoothEnabled", "S_Config_Settings_BluetoothEnabled_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool BluetoothEnabled { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_BurnRemovableDevicesProductPrice", "S_Config_Settings_BurnRemovableDevicesProductPrice_Help", DomainFieldType.Currency)]
        public decimal BurnRemovableDevicesProductPrice { get; set; }

        [DomainFieldAttribute("S_Config_Settings_BurnSelectedPhotosFileNamePattern", DomainFieldType.String, ImplementationDate="2016-12"), DefaultValue("")]
        public string BurnSelectedPhotosFileNamePattern { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_BurnSelectedPhotosProductPrice", "S_Config_Settings_BurnSelectedPhotosProductPrice_Help", DomainFieldType.Currency)]
        public decimal BurnSelectedPhotosProductPrice { get; set; }

        [DomainFieldAttribute("S_Config_Settings_BurnStorageDirectory", DomainFieldType.FolderInput), DefaultValue("")]
        public string BurnStorageDirectory { get; set; }

        [DomainFieldAttribute("S_Config_Settings_CanAddMoreProductsInPhotoSelection", DomainFieldType.CheckBox, DiLandOnly=true, ImplementationDate="2016-11"), DefaultValue(false)]
        public bool CanAddMoreProductsInPhotoSelection { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_CanChangeQuantityInPhotoSelection", DomainFieldType.CheckBox, DiLandOnly=true, ImplementationDate="2016-11")]
        public bool CanChangeQuantityInPhotoSelection { get; set; }

        [DomainFieldAttribute("S_Config_Settings_CanSelectLanguage", "S_Config_Settings_CanSelectLanguage_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool CanSelectLanguage { get; set; }

        /// <summary>
        /// DefaultValue names one reader model, and Upgrade switches older quick-lab files to
        /// another.
        /// </summary>
        [DefaultValue(CardReaderModel.AtechXm35u), DomainFieldAttribute("S_Config_Settings_CardReader", "S_Config_Settings_CardReader_Help", DomainFieldType.EnumCardReaderModel)]
        public CardReaderModel CardReaderModel { get; set; }

        /// <summary>
        /// The account code and password are copied to and from Settings like the other Ignore
        /// properties.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_SelvaLorAccountCode", DomainFieldType.String), Ignore]
        public string SelvaLorAccountCode { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SelvaLorAccountPassword", DomainFieldType.String), Ignore]
        public string SelvaLorAccountPassword { get; set; }

        [DomainFieldAttribute("Esegui compattazione dei numeri di foto", DomainFieldType.CheckBox)]
        public bool CompactEventPhotoNumbersAfterPurge { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ComputerId", "S_Config_Settings_ComputerId_Help", DomainFieldType.String), Ignore]
        public string ComputerId { get; set; }

        public string Configuration { get; set; }

        /// <summary>
        /// Hidden by IsFieldVisible while the system settings force a culture.
        /// </summary>
        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_CurrentCulture", DomainFieldType.LanleDorCultureInfo)]
        public string CurrentCulture { get; set; }

        public string CustomCorrections { get; set; }

        [DefaultValue(200)]
        public int CustomerMonitorImageSize { get; set; }

        [DomainFieldAttribute("S_Config_Settings_CustomFontFamily", DomainFieldType.FontFamily, RequiresReboot=true), DefaultValue("")]
        public string CustomFontFamily { get; set; }

        [DomainFieldAttribute("S_Config_Settings_CustomLogo", DomainFieldType.Image, RequiresReboot=true), DefaultValue("")]
        public string CustomLogo { get; set; }

        [DomainFieldAttribute("S_Config_Settings_DefaultExternalEventsDirectory", DomainFieldType.FolderInput), Ignore]
        public string DefaultExternalEventsDirectory { get; set; }

        [DefaultValue(10), DomainFieldAttribute("Wait for N seconds between WiFi activation and AirPrint", DomainFieldType.IntegerNumber)]
        public int DelayBetweenWiFiActivationAndAirPrintInSeconds { get; set; }

        [DomainFieldAttribute("S_Config_Settings_DiscEnabled", "S_Config_Settings_DiscEnabled_Help", DomainFieldType.CheckBox, HiddenInKisCube=true), DefaultValue(true)]
        public bool DiscEnabled { get; set; }

        [DomainFieldAttribute("S_Config_Settings_DiscReader", "S_Config_Settings_DiscReader_Help", DomainFieldType.EnumDiscReaderModel), DefaultValue(DiscReaderModel.Classic)]
        public DiscReaderModel DiscReaderModel { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_DisplayFitOrFillImagesWarning", "S_Config_Settings_DisplayFitOrFillImagesWarning_Help", DomainFieldType.CheckBox)]
        public bool DisplayFitOrFillImagesWarning { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_DisplayOrderEnvelopeNumbers", "S_Config_Settings_DisplayOrderEnvelopeNumbers_Help", DomainFieldType.CheckBox)]
        public bool DisplayOrderEnvelopeNumbers { get; set; }

        [DomainFieldAttribute("S_Config_Settings_DisplayOrderSummary", "S_Config_Settings_DisplayOrderSummary_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool DisplayOrderSummary { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_DisplayPrintingProgress", DomainFieldType.CheckBox)]
        public bool DisplayPrintingProgress { get; set; }

        [DomainFieldAttribute("S_Config_Settings_DisplaySeachProductsOption", DomainFieldType.CheckBox, ImplementationDate="2016-11"), DefaultValue(false)]
        public bool DisplaySeachProductsOption { get; set; }

        [DefaultValue(DisplaysVatAs.Vat), DomainFieldAttribute("S_Config_Settings_DisplaysVatAs", DomainFieldType.EnumDisplaysVatAs)]
        public DisplaysVatAs DisplaysVatAs { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_DisplayTermsAndAgreement", DomainFieldType.CheckBox)]
        public bool DisplayTermsAndAgreement { get; set; }

        /// <summary>
        /// ResetKioskMode sets this back to true along with the device switches.
        /// </summary>
        [DomainFieldAttribute("PhotoPrints", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool IxvonoPhotoPrintsWifiEnabled { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_DisplayTermsAndAgreement", DomainFieldType.CheckBox)]
        public bool IxvonoQuickLabDisplayTermsAndAgreement { get; set; }

        [DomainFieldAttribute("Gateway", DomainFieldType.String), DefaultValue("192.168.192.90")]
        public string IxvonoQuickLabGateway { get; set; }

        [DefaultValue("192.168.192.99"), DomainFieldAttribute("IP", DomainFieldType.String)]
        public string IxvonoQuickLabIPAddress { get; set; }

        [DefaultValue("192.168.192.90"), DomainFieldAttribute("DNS", DomainFieldType.String)]
        public string IxvonoQuickLabPrimaryDNS { get; set; }

        [DomainFieldAttribute("S_Config_Settings_IxvonoQuickLabSetNetwork", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool IxvonoQuickLabSetNetwork { get; set; }

        [DomainFieldAttribute("Subnet Mask", DomainFieldType.String), DefaultValue("255.255.255.0")]
        public string IxvonoQuickLabSubnetMask { get; set; }

        [DomainFieldAttribute("S_Config_Settings_WiFiName", DomainFieldType.String), DefaultValue("0PhotoPrints")]
        public string IxvonoWiFiName { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EanTemplate", "S_Config_Settings_EanTemplate_Help", DomainFieldType.String), Ignore]
        public string EanTemplate { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EasyOfficePath", DomainFieldType.File), DefaultValue("")]
        public string EasyOfficePath { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EditPhotosColumns", DomainFieldType.IntegerNumber)]
        public int EditPhotosColumns { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EditPhotosRows", DomainFieldType.IntegerNumber)]
        public int EditPhotosRows { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_EnableEffects", "S_Config_Settings_EnableEffects_Help", DomainFieldType.CheckBox)]
        public bool EnableEffects { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_EnableHardwareAcceleration", "S_Config_Settings_EnableHardwareAcceleration_Help", DomainFieldType.CheckBox)]
        public bool EnableHardwareAcceleration { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_EndUserEmailRequired", DomainFieldType.CheckBox)]
        public bool EndUserEmailRequired { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_EndUserInformationsRequired", "S_Config_Settings_EndUserInformationsRequired_Help", DomainFieldType.CheckBox)]
        public bool EndUserInformationsRequired { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_EndUserPhoneRequired", "S_Config_Settings_EndUserPhoneRequired_Help", DomainFieldType.CheckBox)]
        public bool EndUserPhoneRequired { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_EndUserRoomNumberRequired", "S_Config_Settings_EndUserRoomNumberRequired_Help", DomainFieldType.CheckBox)]
        public bool EndUserRoomNumberRequired { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_EndUserSurnameRequired", DomainFieldType.CheckBox)]
        public bool EndUserSurnameRequired { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_EventModeAllowAllMedia", DomainFieldType.CheckBox)]
        public bool EventModeAllowAllMedia { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EventModeAllowEditPhotos", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool EventModeAllowEditPhotos { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EventModeDisplayEventPhotosOnSlideshow", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool EventModeDisplayEventPhotosOnSlideshow { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EventModeInputFolder", DomainFieldType.FolderInput)]
        public string EventModeInputFolder { get; set; }

        [DomainFieldAttribute("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.EnumPartialMattePaperType), DefaultValue(default(PartialMattePaperType))]
        public PartialMattePaperType EventModePartialMattePaperType { get; set; }

        /// <summary>
        /// FixParameters raises any value below 1 to 1, and ResetKioskMode sets it to 1. The field
        /// is shown only in Event kiosk mode.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_EventModePhotoQuantity", DomainFieldType.IntegerNumber), DefaultValue(1)]
        public int EventModePhotoQuantity { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EventModeProduct", DomainFieldType.ClassProduct)]
        public string EventModeProduct { get; set; }

        [DefaultValue(default(ProductPaperType)), DomainFieldAttribute("S_Config_Products_ProductPaperType", DomainFieldType.EnumProductPaperType)]
        public ProductPaperType EventModeProductPaperType { get; set; }

        [DomainFieldAttribute("S_Config_UseDefaultFrames", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool EventModeUseDefaultFrames { get; set; }

        [DomainFieldAttribute("Photo number font size (0 = number is not displayed)", DomainFieldType.IntegerNumber), DefaultValue(0x19)]
        public int EventPhotoNumberFontSize { get; set; }

        [DomainFieldAttribute("Altezza foto per slideshow (in pixel)", DomainFieldType.IntegerNumber), Ignore]
        public int EventPhotoTinyHeightInPixel { get; set; }

        [DomainFieldAttribute("Larghezza foto per slideshow (in pixel)", DomainFieldType.IntegerNumber), Ignore]
        public int EventPhotoTinyWidthInPixel { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EventsDirectory", DomainFieldType.FolderInput)]
        public string EventsDirectory { get; set; }

        [DomainFieldAttribute("S_Config_Settings_EventsDirectoryPassword", DomainFieldType.String), DefaultValue("")]
        public string EventsDirectoryPassword { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ExternalRepositoryDirectory", DomainFieldType.FolderInput), Ignore]
        public string ExternalRepositoryDirectory { get; set; }

        [DomainFieldAttribute("S_Config_Settings_FavoriteDirectorySource1", DomainFieldType.FolderInput)]
        public string FavoriteDirectorySource1 { get; set; }

        [DomainFieldAttribute("S_Config_Settings_FavoriteDirectorySource2", DomainFieldType.FolderInput)]
        public string FavoriteDirectorySource2 { get; set; }

        [DomainFieldAttribute("S_Config_Settings_FavoriteDirectorySource3", DomainFieldType.FolderInput)]
        public string FavoriteDirectorySource3 { get; set; }

        /// <summary>
        /// True for ByOperator and ByBarcode. For those two modes Validate requires
        /// ProcessConfirmationByOperatorPassword and IsFieldVisible shows that field, so the three
        /// must change together.
        /// </summary>
        public bool HasOrderConfirmationModeWithDelayedProcess
        {
            get
            {
                if (this.OrderConfirmationMode == OrderConfirmationMode.ByOperator)
                {
                    return true;
                }
                if (this.OrderConfirmationMode == OrderConfirmationMode.ByBarcode)
                {
                    return true;
                }
                return false;
            }
        }

        [DomainFieldAttribute("S_Config_Settings_ImportEventPhotosStrategy", "S_Config_Settings_ImportEventPhotosStrategy_Help", DomainFieldType.EnumImportEventPhotosStrategy), DefaultValue(default(ImportEventPhotosStrategy))]
        public ImportEventPhotosStrategy ImportEventPhotosStrategy { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_InTouchKioskCode", "S_Config_Settings_InTouchKioskCode_Help", DomainFieldType.String)]
        public string InTouchKioskCode { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_IsEditOfMultiPhotosEnabled", DomainFieldType.CheckBox, DiLandOnly=true, ImplementationDate="2016-11")]
        public bool IsEditOfMultiPhotosEnabled { get; set; }

        [DomainFieldAttribute("Moneygram", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool IsMoneygramEnabled { get; set; }

        /// <summary>
        /// The tags are lowercased and split on commas with no trimming. "Pelrilor,photo" matches, but
        /// "photo, pelrilor" does not, because the token keeps its leading space.
        /// </summary>
        public bool IsPelrilor
        {
            get
            {
                return this.ProgramTags.ToLower().Split(new char[] { ',' }).Contains<string>("pelrilor");
            }
        }

        /// <summary>
        /// Any content in SolnovexStoreID counts as configured. No other Solnovex setting is
        /// checked.
        /// </summary>
        public bool IsSolnovexConfigured
        {
            get
            {
                return StringUtils.HasContent(this.SolnovexStoreID);
            }
        }

        /// <summary>
        /// Switches IsFieldVisible between the Standard and Event field groups, which is why its
        /// setter raises FieldsChanged.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_KioskMode", DomainFieldType.EnumKioskMode), DefaultValue(KioskMode.Standard)]
        public KioskMode KioskMode
        {
            get
            {
                return this._kioskMode;
            }
            set
            {
                this._kioskMode = value;
                this.OnFieldsChanged();
            }
        }

        [DefaultValue(false), DomainFieldAttribute("AirPrint", DomainFieldType.CheckBox, FeatureName="AirPrint")]
        public bool KisAirPrintEnabled { get; set; }

        [DefaultValue("01 00 00 00 00"), DomainFieldAttribute("Hotline", DomainFieldType.String)]
        public string KisHotline { get; set; }

        [DomainFieldAttribute("Android App", DomainFieldType.AndroidAppSelector), Ignore]
        public string LanleDorAndroidApp { get; set; }

        [Ignore, DomainFieldAttribute("Apple App", DomainFieldType.AppleAppSelector)]
        public string LanleDorAppleApp { get; set; }

        [DomainFieldAttribute("S_Config_Settings_WiFiName", DomainFieldType.String), DefaultValue("")]
        public string LanleDorWiFiName { get; set; }

        [DomainFieldAttribute("Setup visibility of each memory card", DomainFieldType.EditDeviceAvailability), DefaultValue("")]
        public string KISKioskDevices { get; set; }

        [Ignore, DomainFieldAttribute("Network Connection Type", DomainFieldType.EnumNetworkConnectionType)]
        public ENetworkConnectionType KisNetworkConnectionType { get; set; }

        [DefaultValue("Sample Kiosk Company"), DomainFieldAttribute("S_Config_Settings_KisVatReceiptCompanyName", DomainFieldType.String)]
        public string KisVatReceiptCompanyName { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_KisVatReceiptDisplayMessage", DomainFieldType.CheckBox)]
        public bool KisVatReceiptDisplayMessage { get; set; }

        [DefaultValue("info@samplekiosk.example"), DomainFieldAttribute("S_Config_Settings_KisVatReceiptEmailAddress", DomainFieldType.String)]
        public string KisVatReceiptEmailAddress { get; set; }

        [DefaultValue("it"), DomainFieldAttribute("S_Config_Settings_Language", "S_Config_Settings_Language_Help", DomainFieldType.LanleDorLanguage)]
        public string Language { get; set; }

        [DomainFieldAttribute("S_Config_Settings_LastOrderEnvelopeNumber", "S_Config_Settings_LastOrderEnvelopeNumber_Help", DomainFieldType.IntegerNumber), Ignore]
        public int LastOrderEnvelopeNumber { get; set; }

        [DomainFieldAttribute("S_Config_Settings_LocalNetworkEnabled", "S_Config_Settings_LocalNetworkEnabled_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool LocalNetworkEnabled { get; set; }

        [DefaultValue(LowQualityFactor.Medium), DomainFieldAttribute("S_Config_Settings_LowQualityFactor", "S_Config_Settings_LowQualityFactor_Help", DomainFieldType.EnumLowQualityFactor)]
        public LowQualityFactor LowQualityFactor { get; set; }

        /// <summary>
        /// Validate accepts this when it is empty or when it ends in a two-character hash check.
        /// </summary>
        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_MachineCode", DomainFieldType.String)]
        public string MachineCode { get; set; }

        [DomainFieldAttribute("S_Config_Settings_MachineDescription", DomainFieldType.String), DefaultValue("")]
        public string MachineDescription { get; set; }

        /// <summary>
        /// Hidden when the system settings already give a group.
        /// </summary>
        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_MachineGroup", DomainFieldType.String)]
        public string MachineGroup { get; set; }

        [DomainFieldAttribute("Media Board", DomainFieldType.String), DefaultValue("")]
        public string MediaBoard { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_MemoryCardEnabled", "S_Config_Settings_MemoryCardEnabled_Help", DomainFieldType.CheckBox)]
        public bool MemoryCardEnabled { get; set; }

        [DefaultValue(0), DomainFieldAttribute("S_Config_Settings_MinimumFileSizeInKB", "S_Config_Settings_MinimumFileSizeInKB_Help", DomainFieldType.IntegerNumber)]
        public int MinimumFileSizeInKB { get; set; }

        /// <summary>
        /// The elimination and upload intervals are database values. Upgrade sets the upload
        /// interval to 15 minutes for older files of one product.
        /// </summary>
        [Ignore, DomainFieldAttribute("S_Config_Settings_NumberOfDaysBeforeOrdersElimination", "S_Config_Settings_NumberOfDaysBeforeOrdersElimination_Help", DomainFieldType.IntegerNumber)]
        public int NumberOfDaysBeforeOrdersElimination { get; set; }

        [DomainFieldAttribute("Elimina le sessioni di caricamento dopo i seguenti giorni", DomainFieldType.IntegerNumber), Ignore]
        public int NumberOfDaysBeforePhotoAcquisitionsElimination { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_NumberOfDaysBeforeSolnovexOrdersElimination", DomainFieldType.IntegerNumber)]
        public int NumberOfDaysBeforeSolnovexOrdersElimination { get; set; }

        [DomainFieldAttribute("S_Config_Settings_NumberOfMinutsBeforeOrdersAutoUpload", "S_Config_Settings_NumberOfMinutsBeforeOrdersAutoUpload_Help", DomainFieldType.IntegerNumber), Ignore]
        public int NumberOfMinutsBeforeOrdersAutoUpload { get; set; }

        [DefaultValue(false)]
        public bool OperatorCanOpenOrders { get; set; }

        [DefaultValue(false)]
        public bool OperatorCanSetUpProductPrices { get; set; }

        public string OperatorPassword { get; set; }

        /// <summary>
        /// Assigning any mode other than Password empties ProcessConfirmationPassword before
        /// FieldsChanged is raised, while assigning Password keeps the current password. So setting
        /// the password first and the mode afterwards keeps the password only if the mode is
        /// Password.
        /// </summary>
        [DefaultValue(OrderConfirmationMode.None), DomainFieldAttribute("S_Config_Settings_OrderConfirmationMode", "S_Config_Settings_OrderConfirmationMode_Help", DomainFieldType.EnumOrderConfirmationMode)]
        public OrderConfirmationMode OrderConfirmationMode
        {
            get
            {
                return this._orderConfirmationMode;
            }
            set
            {
                this._orderConfirmationMode = value;
                if (value != OrderConfirmationMode.Password)
                {
                    this.ProcessConfirmationPassword = string.Empty;
                }
                this.OnFieldsChanged();
            }
        }

        [DomainFieldAttribute("S_Config_Settings_OrderMaxNumberOfPrints", "S_Config_Settings_OrderMaxNumberOfPrints_Help", DomainFieldType.IntegerNumber)]
        public int OrderMaxNumberOfPrints { get; set; }

        [DomainFieldAttribute("S_Config_Settings_OrderMaxPrice", "S_Config_Settings_OrderMaxPrice_Help", DomainFieldType.Currency)]
        public decimal OrderMaxPrice { get; set; }

        [DomainFieldAttribute("S_Config_Settings_OrderMinPrice", "S_Config_Settings_OrderMinPrice_Help", DomainFieldType.Currency)]
        public decimal OrderMinPrice { get; set; }

        [DomainFieldAttribute("S_Config_Settings_OrderProcessedMessage", DomainFieldType.Text)]
        public string OrderProcessedMessage { get; set; }

        [DomainFieldAttribute("S_Config_Settings_PhotoSortingStrategy", DomainFieldType.EnumPhotoSortingStrategy), DefaultValue(default(PhotoSortingStrategy))]
        public PhotoSortingStrategy PhotoSortingStrategy { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SolnovexOrderReleaseMode", DomainFieldType.EnumSolnovexOrderReleaseMode), DefaultValue(SolnovexOrderReleaseMode.VerifyPayment)]
        public SolnovexOrderReleaseMode SolnovexOrderReleaseMode { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SolnovexStoreID", DomainFieldType.String), DefaultValue("")]
        public string SolnovexStoreID { get; set; }

        [DomainFieldAttribute("S_Config_Settings_PrintOrderEnvelope", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool PrintOrderEnvelope { get; set; }

        [DefaultValue(PrintProductChangingMode.AllProducts), DomainFieldAttribute("S_Config_Settings_PrintProductChangingMode", "S_Config_Settings_PrintProductChangingMode_Help", DomainFieldType.EnumPrintProductChangingMode)]
        public PrintProductChangingMode PrintProductChangingMode { get; set; }

        /// <summary>
        /// The setter raises FieldsChanged because the visibility of
        /// CanAddMoreProductsInPhotoSelection depends on this mode.
        /// </summary>
        [DefaultValue(PrintProductSelectionMode.PhotosSubcategoriesAndPrints), DomainFieldAttribute("S_Config_Settings_PrintProductSelectionMode", "S_Config_Settings_PrintProductSelectionMode_Help", DomainFieldType.EnumPrintProductSelectionMode)]
        public PrintProductSelectionMode PrintProductSelectionMode
        {
            get
            {
                return this._printProductSelectionMode;
            }
            set
            {
                this._printProductSelectionMode = value;
                this.OnFieldsChanged();
            }
        }

        [DomainFieldAttribute("S_Config_Settings_PrintReceipt", "S_Config_Settings_PrintReceipt_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool PrintReceipt { get; set; }

        [DomainFieldAttribute("S_Config_Settings_PrintReceiptOnProcessConfirmation", "S_Config_Settings_PrintReceiptOnProcessConfirmation_Help", DomainFieldType.CheckBox)]
        public bool PrintReceiptOnProcessConfirmation { get; set; }

        [DomainFieldAttribute("S_Config_Settings_PrintShopReceipt", "S_Config_Settings_PrintShopReceipt_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool PrintShopReceipt { get; set; }

        [DomainFieldAttribute("S_Config_Settings_PrintUnlockOrderReceipt", "S_Config_Settings_PrintUnlockOrderReceipt_Help", DomainFieldType.CheckBox)]
        public bool PrintUnlockOrderReceipt { get; set; }

        /// <summary>
        /// Shares its label key with ProcessConfirmationPassword but is a separate value with its
        /// own DefaultValue. This is the value Validate checks for ByOperator and ByBarcode.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_ProcessConfirmationPassword", DomainFieldType.String), DefaultValue("0000")]
        public string ProcessConfirmationByOperatorPassword { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ProcessConfirmationCustomText", "S_Config_Settings_ProcessConfirmationCustomText_Help", DomainFieldType.Text)]
        public string ProcessConfirmationCustomText { get; set; }

        /// <summary>
        /// No DefaultValue is given. Reload turns a non-empty value into Password mode, and the
        /// OrderConfirmationMode setter clears it for every other mode.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_ProcessConfirmationPassword", "S_Config_Settings_ProcessConfirmationPassword_Help", DomainFieldType.String)]
        public string ProcessConfirmationPassword { get; set; }

        [DefaultValue(0), DomainFieldAttribute("S_Config_Settings_ProcessConfirmationTimeoutInMinutes", "S_Config_Settings_ProcessConfirmationTimeoutInMinutes_Help", DomainFieldType.IntegerNumber)]
        public int ProcessConfirmationTimeoutInMinutes { get; set; }

        [DefaultValue(ProductNameUnitOfMeasure.Centimeters), DomainFieldAttribute("S_Config_Settings_ProductNameUnitOfMeasure", DomainFieldType.EnumProductNameUnitOfMeasure)]
        public ProductNameUnitOfMeasure ProductNameUnitOfMeasure { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_ProductPriceVisualizationMode", "S_Config_Settings_ProductPriceVisualizationMode_Help", DomainFieldType.EnumProductPriceVisualizationMode)]
        public ProductPriceVisualizationMode ProductPriceVisualizationMode { get; set; }

        /// <summary>
        /// IsPelrilor lowercases this and splits it on commas.
        /// </summary>
        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ProgramTags", DomainFieldType.String, RequiresReboot=true)]
        public string ProgramTags { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ProtectedPhotoSourcesPassword", "S_Config_Settings_ProtectedPhotoSourcesPassword_Help", DomainFieldType.String), DefaultValue("")]
        public string ProtectedPhotoSourcesPassword { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ProxyPassword", DomainFieldType.String)]
        public string ProxyPassword { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ProxyUserName", DomainFieldType.String, RequiresReboot=true)]
        public string ProxyUserName { get; set; }

        [DefaultValue(20), DomainFieldAttribute("S_Config_Settings_ReceiptAdditionalBottomMarginInMm", DomainFieldType.IntegerNumber)]
        public int ReceiptAdditionalBottomMarginInMm { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ReceiptDescriptionLine1", "S_Config_Settings_ReceiptDescriptionLine1_Help", DomainFieldType.String)]
        public string ReceiptDescriptionLine1 { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ReceiptDescriptionLine2", "S_Config_Settings_ReceiptDescriptionLine2_Help", DomainFieldType.String)]
        public string ReceiptDescriptionLine2 { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_ReceiptEanCodes", DomainFieldType.CheckBox)]
        public bool ReceiptEanCodes { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ReceiptFooter", "S_Config_Settings_ReceiptFooter_Help", DomainFieldType.String)]
        public string ReceiptFooter { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ReceiptLanguage", DomainFieldType.EnumCultureInfo), DefaultValue("it")]
        public string ReceiptLanguage { get; set; }

        /// <summary>
        /// Shown for a Windows printer when at least one receipt folder exists.
        /// </summary>
        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ReceiptLogo", DomainFieldType.ImageFileNameWithPreview)]
        public string ReceiptLogo { get; set; }

        /// <summary>
        /// The three millimetre settings are shown only when the resolved Windows printer kind is
        /// GdiPlus.
        /// </summary>
        [DefaultValue(8), DomainFieldAttribute("S_Config_Settings_ReceiptMarginInMm", DomainFieldType.IntegerNumber)]
        public int ReceiptMarginInMm { get; set; }

        [DefaultValue(80), DomainFieldAttribute("S_Config_Settings_ReceiptMaxWidthInMm", DomainFieldType.IntegerNumber)]
        public int ReceiptMaxWidthInMm { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ReceiptMessage", DomainFieldType.Text), DefaultValue("")]
        public string ReceiptMessage { get; set; }

        [DefaultValue("192.168.1.87"), DomainFieldAttribute("S_Config_Settings_ReceiptNetworkPrinterHost", DomainFieldType.String)]
        public string ReceiptNetworkPrinterHost { get; set; }

        /// <summary>
        /// Shown with the host only when ReceiptPrinterType resolves to NetworkPrinter.
        /// </summary>
        [DefaultValue(9100), DomainFieldAttribute("S_Config_Settings_ReceiptNetworkPrinterPort", DomainFieldType.IntegerNumber)]
        public int ReceiptNetworkPrinterPort { get; set; }

        /// <summary>
        /// The setter raises FieldsChanged because ReceiptPrinterType and the automatic printer
        /// kind both depend on this name. The DefaultValue is one of the names that
        /// ReceiptPrinterType maps to SerialPort.
        /// </summary>
        [DefaultValue("Custom ESC-POS 2"), DomainFieldAttribute("S_Config_Settings_ReceiptPrinter", "S_Config_Settings_ReceiptPrinter_Help", DomainFieldType.LanleDorWindowsPrinterOrCustomEscPos)]
        public string ReceiptPrinter
        {
            get
            {
                return this._receiptPrinter;
            }
            set
            {
                this._receiptPrinter = value;
                this.OnFieldsChanged();
            }
        }

        /// <summary>
        /// Derived from the ReceiptPrinter name by exact, case-sensitive match: one name gives
        /// Server, one gives NetworkPrinter, three give SerialPort, and any other name, including
        /// null, gives WindowsPrinter. Example: "server" in lower case is treated as a Windows
        /// printer.
        /// </summary>
        public ReceiptPrinterType ReceiptPrinterType
        {
            get
            {
                string str = this.ReceiptPrinter;
                switch (str)
                {
                    case "Server":
                        return ReceiptPrinterType.Server;

                    case "80 Thermal Printer":
                        return ReceiptPrinterType.NetworkPrinter;

                    case "Custom ESC-POS":
                    case "Custom ESC-POS 2":
                    case "Zebra LP 2824":
                        return ReceiptPrinterType.SerialPort;
                }
                return ReceiptPrinterType.WindowsPrinter;
            }
        }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_ReceiptQRCode", DomainFieldType.CheckBox)]
        public bool ReceiptQRCode { get; set; }

        /// <summary>
        /// Shown only for a Windows printer with neither receipt folder present.
        /// </summary>
        [DefaultValue(10), DomainFieldAttribute("S_Config_Settings_ReceiptRtfMargin", "S_Config_Settings_ReceiptRtfMargin_Help", DomainFieldType.IntegerNumber)]
        public int ReceiptRtfMargin { get; set; }

        [DefaultValue(0), DomainFieldAttribute("S_Config_Settings_ReceiptRtfPadding", "", DomainFieldType.IntegerNumber)]
        public int ReceiptRtfPadding { get; set; }

        /// <summary>
        /// Shown with the serial port name only when ReceiptPrinterType resolves to SerialPort.
        /// </summary>
        [DefaultValue(0x2580), DomainFieldAttribute("S_Config_Settings_ReceiptSerialPortBaudRate", "S_Config_Settings_ReceiptSerialPortBaudRate_Help", DomainFieldType.IntegerNumber)]
        public int ReceiptSerialPortBaudRate { get; set; }

        [DefaultValue("COM1"), DomainFieldAttribute("S_Config_Settings_ReceiptSerialPortName", "S_Config_Settings_ReceiptSerialPortName_Help", DomainFieldType.String)]
        public string ReceiptSerialPortName { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ReceiptServerName", "S_Config_Settings_ReceiptServerName_Help", DomainFieldType.String), DefaultValue("")]
        public string ReceiptServerName { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ReceiptTitle", "S_Config_Settings_ReceiptTitle_Help", DomainFieldType.String)]
        public string ReceiptTitle { get; set; }

        /// <summary>
        /// With Automatic, GetReceiptWindowsPrinterTypeToUse decides from the receipt folders and
        /// the printer name. The setter raises FieldsChanged because the margin fields depend on
        /// the outcome.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_ReceiptWindowsPrinterType", DomainFieldType.EnumReceiptWindowsPrinterType), DefaultValue(ReceiptWindowsPrinterType.Automatic)]
        public ReceiptWindowsPrinterType ReceiptWindowsPrinterType
        {
            get
            {
                return this._receiptWindowsPrinterType;
            }
            set
            {
                this._receiptWindowsPrinterType = value;
                this.OnFieldsChanged();
            }
        }

        [DomainFieldAttribute("S_Config_Settings_RemoteConfigurationCode", DomainFieldType.String), DefaultValue("")]
        public string RemoteConfigurationCode { get; set; }

        [DomainFieldAttribute("S_Config_Settings_Repository", DomainFieldType.FolderInput)]
        public string Repository { get; set; }

        [Ignore, DomainFieldAttribute("S_Config_Settings_RequiresManualConfirmationBeforeOrderTransfer", "S_Config_Settings_RequiresManualConfirmationBeforeOrderTransfer_Help", DomainFieldType.CheckBox)]
        public bool RequiresManualConfirmationBeforeOrderTransfer { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_RequiresProcessConfirmationOnBurnOperations", "S_Config_Settings_RequiresProcessConfirmationOnBurnOperations_Help", DomainFieldType.CheckBox)]
        public bool RequiresProcessConfirmationOnBurnOperations { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_RequiresProcessConfirmationOnLocalPrinters", "S_Config_Settings_RequiresProcessConfirmationOnLocalPrinters_Help", DomainFieldType.CheckBox)]
        public bool RequiresProcessConfirmationOnLocalPrinters { get; set; }

        /// <summary>
        /// Shown with the other confirmation options only in Password or Keypress mode.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_RequiresProcessConfirmationOnPriceOrAbove", "S_Config_Settings_RequiresProcessConfirmationOnPriceOrAbove_Help", DomainFieldType.Currency)]
        public decimal RequiresProcessConfirmationOnPriceOrAbove { get; set; }

        [DomainFieldAttribute("S_Config_Settings_RunAsWindowsShell", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool RunAsWindowsShell { get; set; }

        [DefaultValue(AppRunMode.Manual), DomainFieldAttribute("S_Config_Settings_RunMode", "S_Config_Settings_RunMode_Help", DomainFieldType.EnumAppRunMode)]
        public AppRunMode RunMode { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SaveChangesOnEventPhotosAfterEachOrder", "S_Config_Settings_SaveChangesOnEventPhotosAfterEachOrder_Help", DomainFieldType.CheckBox)]
        public bool SaveChangesOnEventPhotosAfterEachOrder { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SaveReceiptsInThisDirectory", DomainFieldType.FolderInput)]
        public string SaveReceiptsInThisDirectory { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_ScannerHotFolder", DomainFieldType.FolderInput)]
        public string ScannerHotFolder { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SelectFitOrFill", "S_Config_Settings_SelectFitOrFill_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool SelectFitOrFill { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SelectPhotosColumns", DomainFieldType.IntegerNumber)]
        public int SelectPhotosColumns { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SelectPhotosRows", DomainFieldType.IntegerNumber)]
        public int SelectPhotosRows { get; set; }

        /// <summary>
        /// The XPO session that LoadDatabaseSettings and SaveDatabaseSettings pass to
        /// Settings.GetSettings.
        /// </summary>
        public DevExpress.Xpo.Session Session { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShowCursor", "S_Config_Settings_ShowCursor_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool ShowCursor { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShowFileNames", "S_Config_Settings_ShowFileNames_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool ShowFileNames { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_ShowPixelInfo", DomainFieldType.CheckBox)]
        public bool ShowPixelInfo { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_ShowPriceList", DomainFieldType.CheckBox)]
        public bool ShowPriceList { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShowRatioHints", "S_Config_Settings_ShowRatioHints_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool ShowRatioHints { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_ShowRawFiles", "S_Config_Settings_ShowRawFiles_Help", DomainFieldType.CheckBox)]
        public bool ShowRawFiles { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShowSubtotal", "S_Config_Settings_ShowSubtotal_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool ShowSubtotal { get; set; }

        /// <summary>
        /// GetShutdownTimeAsString returns this only for a day value outside the seven, so a
        /// weekday whose own time is empty does not fall back to it. Upgrade sets it for one
        /// product.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_ShutdownTime", "S_Config_Settings_ShutdownTime_Help", DomainFieldType.Time)]
        public string ShutdownTime { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnFriday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnFriday { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnMonday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnMonday { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnSaturday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnSaturday { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnSunday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnSunday { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnThursday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnThursday { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnTuesday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnTuesday { get; set; }

        [DomainFieldAttribute("S_Config_Settings_ShutdownTimeOnWednesday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
        public string ShutdownTimeOnWednesday { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_QualanexAirPrintWiFiName", DomainFieldType.String)]
        public string QualanexAirPrintWiFiName { get; set; }

        [DomainFieldAttribute("Qualanex App Ordner", DomainFieldType.FolderInput), DefaultValue(@"C:\pic2kiosk")]
        public string QualanexAppHotFolder { get; set; }

        [DefaultValue(""), DomainFieldAttribute("Qualanex App Gerat name", DomainFieldType.String)]
        public string QualanexAppKioskName { get; set; }

        [DomainFieldAttribute("Qualanex App Enabled", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool QualanexWiFiAppsEnabled { get; set; }

        [DefaultValue(false), DomainFieldAttribute("WiFi Ad-Hoc Enabled", DomainFieldType.CheckBox)]
        public bool QualanexWiFiEnabled { get; set; }

        [DomainFieldAttribute("S_Config_Settings_WiFiName", DomainFieldType.String), DefaultValue("KioskAppNetwork")]
        public string QualanexWiFiName { get; set; }

        /// <summary>
        /// Carries Ignore like the database-copied properties, but neither LoadDatabaseSettings nor
        /// SaveDatabaseSettings touches it.
        /// </summary>
        [Ignore, DomainFieldAttribute("S_Config_Settings_Language", DomainFieldType.LanleDorLanguage)]
        public string SingleLanguage { get; set; }

        /// <summary>
        /// Shown only when the skins directory has at least one subfolder.
        /// </summary>
        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_Skin", DomainFieldType.LanleDorSkin, RequiresReboot=true)]
        public string Skin { get; set; }

        [DefaultValue(0x23), DomainFieldAttribute("S_Config_Settings_SmartphoneSuggestionTimeout", DomainFieldType.IntegerNumber)]
        public int SmartphoneSuggestionTimeout { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SocialNetworksEnabled", "S_Config_Settings_SocialNetworksEnabled_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool SocialNetworksEnabled { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_SoftwareUpdateLabel", DomainFieldType.String)]
        public string SoftwareUpdateLabel { get; set; }

        [DomainFieldAttribute("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.EnumPartialMattePaperType), DefaultValue(default(PartialMattePaperType))]
        public PartialMattePaperType StandardModePartialMattePaperType { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsAutoCorrections", "S_Config_Settings_SupportsAutoCorrections_Help", DomainFieldType.CheckBox)]
        public bool SupportsAutoCorrections { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsAutoCorrectionsForAll", DomainFieldType.CheckBox, DiLandOnly=true)]
        public bool SupportsAutoCorrectionsForAll { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsEffects", "S_Config_Settings_SupportsEffects_Help", DomainFieldType.CheckBox)]
        public bool SupportsEffects { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsFineRotation", "S_Config_Settings_SupportsFineRotation_Help", DomainFieldType.CheckBox)]
        public bool SupportsFineRotation { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsManualCorrections", "S_Config_Settings_SupportsManualCorrections_Help", DomainFieldType.CheckBox)]
        public bool SupportsManualCorrections { get; set; }

        [DomainFieldAttribute("S_Config_Settings_SupportsMultiLanguageConfiguration", "S_Config_Settings_SupportsMultiLanguageConfiguration_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool SupportsMultiLanguageConfiguration { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsRedEyes", "S_Config_Settings_SupportsRedEyes_Help", DomainFieldType.CheckBox)]
        public bool SupportsRedEyes { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_SupportsTexts", DomainFieldType.CheckBox)]
        public bool SupportsTexts { get; set; }

        /// <summary>
        /// The only property here that raises PropertyChanged from its own setter. Because
        /// LoadDatabaseSettings assigns it, a load notifies listeners.
        /// </summary>
        [DomainFieldAttribute("S_Config_Settings_TicketChannel", DomainFieldType.LanleDorOutputProfileChannel), Ignore]
        public OutputProfileChannel TicketChannel
        {
            get
            {
                return this.ticketChannel;
            }
            set
            {
                this.ticketChannel = value;
                this.OnPropertyChanged("TicketChannel");
            }
        }

        [DomainFieldAttribute("S_Config_Settings_Timeout", "S_Config_Settings_Timeout_Help", DomainFieldType.Timeout), DefaultValue(180)]
        public int Timeout { get; set; }

        [DomainFieldAttribute("S_Config_Settings_UnlockOrderReceiptFooter", DomainFieldType.String), DefaultValue("")]
        public string UnlockOrderReceiptFooter { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_UnlockOrderReceiptPrinter", DomainFieldType.LanleDorWindowsPrinter)]
        public string UnlockOrderReceiptPrinter { get; set; }

        [DomainFieldAttribute("S_Config_Settings_UsbDeviceEnabled", "S_Config_Settings_UsbDeviceEnabled_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool UsbDeviceEnabled { get; set; }

        /// <summary>
        /// Upgrade sets this to true for older files on LanleDor systems, matching its
        /// DefaultValue.
        /// </summary>
        [DomainFieldAttribute("Use Apple as WPD", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool UseAppleDevicesAsWPD { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Bio_DarkGlasses", DomainFieldType.CheckBox)]
        public bool ValidateBiometricPropertyDarkGlassesConfidence { get; set; }

        [DefaultValue(true), DomainFieldAttribute("S_Bio_Glasses", DomainFieldType.CheckBox)]
        public bool ValidateBiometricPropertyGlassesConfidence { get; set; }

        [DomainFieldAttribute("S_Config_Settings_VatRate", DomainFieldType.Percentage), Ignore]
        public decimal VatRate { get; set; }

        [DomainFieldAttribute("S_Config_Settings_VerifyBurnOperations", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool VerifyBurnOperations { get; set; }

        [DefaultValue(false), DomainFieldAttribute("S_Config_Settings_VerifyIssuesOnConnectedPrinters", DomainFieldType.CheckBox)]
        public bool VerifyIssuesOnConnectedPrinters { get; set; }

        /// <summary>
        /// The stamp Upgrade compares against LatestVersion. An unset value stays at int's default
        /// of 0, which is below every threshold in Upgrade.
        /// </summary>
        public int Version { get; set; }

        [DomainFieldAttribute("S_Config_Settings_WaitForPendingOperationsBeforeShutdown", "S_Config_Settings_WaitForPendingOperationsBeforeShutdown_Help", DomainFieldType.CheckBox), DefaultValue(false)]
        public bool WaitForPendingOperationsBeforeShutdown { get; set; }

        [DomainFieldAttribute("Elimina dal dispositivo i file dopo l'importazione", DomainFieldType.CheckBox)]
        public bool WiaAcquisitionDeleteFileAfterAcquisition { get; set; }

        [DomainFieldAttribute("Nome dispositivo WIA per importazione automatica", DomainFieldType.String)]
        public string WiaAcquisitionDeviceName { get; set; }

        [DomainFieldAttribute("Nome del gruppo", DomainFieldType.String)]
        public string WiaAcquisitionGroupName { get; set; }

        [DomainFieldAttribute("S_Config_Settings_WiaDeviceEnabled", "S_Config_Settings_WiaDeviceEnabled_Help", DomainFieldType.CheckBox), DefaultValue(true)]
        public bool WiaDeviceEnabled { get; set; }

        [DefaultValue(""), DomainFieldAttribute("S_Config_Settings_WiFiIpAddress", DomainFieldType.LanleDorTcpIpAddress)]
        public string WiFiIpAddress { get; set; }

        /// <summary>
        /// Reload forces Normal before Vista. The setter raises FieldsChanged because
        /// IsFieldVisible shows WiFiName and WiFiPassword only in Normal mode.
        /// </summary>
        [DefaultValue(WiFiMode.Normal), DomainFieldAttribute("S_Config_Settings_WiFiMode", "S_Config_Settings_WiFiMode_Help", DomainFieldType.EnumWiFiMode)]
        public WiFiMode WiFiMode
        {
            get
            {
                return this._wiFiMode;
            }
            set
            {
                this._wiFiMode = value;
                this.OnFieldsChanged();
            }
        }

        [DomainFieldAttribute("S_Config_Settings_WiFiName", DomainFieldType.String), DefaultValue("")]
        public string WiFiName { get; set; }

        [DomainFieldAttribute("S_Config_Settings_WiFiPassword", DomainFieldType.String), DefaultValue("")]
        public string WiFiPassword { get; set; }

        /// <summary>
        /// ResetKioskMode sets this back to true along with the other device switches.
        /// </summary>
        [DefaultValue(true), DomainFieldAttribute("S_Config_Settings_WindowsPhoneDeviceEnabled", DomainFieldType.CheckBox)]
        public bool WindowsPhoneDeviceEnabled { get; set; }
    }
}
