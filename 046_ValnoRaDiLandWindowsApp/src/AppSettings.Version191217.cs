/*
 * Holds the kiosk application's settings in one object, and the values come from three places.
 * Most properties live in the settings file handled by FileSettingsBase. One group is copied to
 * and from a database Settings record through Session. A few values are read from and written to
 * the LanleDor interface when the system settings support it. Attributes on each property give a
 * label key, a field type and a default, and IsFieldVisible decides per field name whether a field
 * is shown, based on the current modes. Reload, Upgrade, FixParameters, LoadDatabaseSettings and
 * SaveDatabaseSettings are separate public calls and none calls another, so the caller decides
 * their order.
 */
namespace ValnoRa.DiLand.WindowsApp
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.IO;
   using System.Linq;
   using ValnoRa.Base;
   using ValnoRa.Base.Collections;
   using ValnoRa.Base.Configuration;
   using ValnoRa.Base.ExtensionsMethod;
   using ValnoRa.Base.Imaging;
   using ValnoRa.Base.Utils;
   using ValnoRa.DiLand.Library;
   using ValnoRa.DiLand.Library.Domain;
   using ValnoRa.DiLand.Library.Jobs;
   using ValnoRa.DiLand.Library.Modules.FlashAir;
   using ValnoRa.DiLand.Library.Modules.Solnovex;
   using ValnoRa.DiLand.WindowsApp.Exception;
   using ValnoRa.DiLand.WindowsApp.Preff;
   using LanleDor;
   using ReceiptBR = ValnoRa.DiLand.Library.ReceiptBuildersAndReaders;
   using ComponentModel = ValnoRa.Base.ComponentModel;

   /// <summary>
   /// Adds validation (Validate), per-field visibility (IsFieldVisible) and a Session for database
   /// access on top of the file settings base. There are two change signals. FieldsChanged is
   /// raised by the setters of the properties that visibility depends on. PropertyChanged is raised
   /// only by TicketChannel's setter and by OnPropertyChangedAll. Assigning an auto-implemented
   /// property raises neither.
   /// </summary>
   public class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged
   {

      /// <summary>
      /// Target value for Version. Upgrade runs its steps only while Version is below this value,
      /// then stores it and saves. Raising it therefore makes every existing file pass through
      /// Upgrade once more. The final block of Upgrade, gated on this constant itself, runs on each
      /// such pass.
      /// </summary>
      public const int LatestVersion = 191217;

      /// <summary>
      /// Backing store for SLServerSupportsCreditCard. It is an explicit field so the setter can
      /// call OnFieldsChanged, because SumUpParametersVisible, and through it IsFieldVisible, reads
      /// this value.
      /// </summary>
      private bool slServerSupportsCreditCard;

      /// <summary>
      /// Backing store for SLServerUnlockModeSupportsCreditCard. SumUpParametersVisible reads it,
      /// but only while OrderConfirmationMode is SLServer, so its setter also raises FieldsChanged.
      /// </summary>
      private SLServerUnlockModeSupportsCreditCardMode slServerUnlockModeSupportsCreditCard;

      /// <summary>
      /// True only while Reload runs, and cleared again in Reload's finally block. While it is set,
      /// OnFieldsChanged returns at once, so no setter that calls it raises FieldsChanged, whether
      /// called from base.Reload or from the corrections Reload applies afterwards.
      /// </summary>
      private bool suspendFieldsChanged;

      /// <summary>
      /// Backing store for TicketChannel. Its setter raises PropertyChanged rather than
      /// FieldsChanged. The persisted copy lives in the database Settings record, under
      /// TicketProduct.
      /// </summary>
      private OutputProfileChannel ticketChannel;

      /// <summary>
      /// Backing fields for the other setters that raise FieldsChanged. IsFieldVisible reads each
      /// of these values, directly or through ReceiptPrinterType, so a FieldsChanged listener can
      /// ask for visibility again after any of them changes.
      /// </summary>
      private ANTSService _antsService;
      private KioskMode _kioskMode;
      private OrderConfirmationMode _orderConfirmationMode;
      private PrintProductSelectionMode _printProductSelectionMode;
      private String _receiptPrinter;
      private ReceiptWindowsPrinterType _receiptWindowsPrinterType;
      private WiFiMode _wiFiMode;

      /// <summary>
      /// Only forwards the path to FileSettingsBase. DefaultValue attributes assign nothing by
      /// themselves, so auto-implemented properties hold their type defaults unless the base class
      /// applies the attribute values.
      /// </summary>
      public AppSettings(string path)
         : base(path)
      {
      }

      #region Events

      /// <summary>
      /// Raised through OnFieldsChanged, with this object as sender and EventArgs.Empty, by the
      /// setters of ANTSService, KioskMode, OrderConfirmationMode, PrintProductSelectionMode,
      /// ReceiptPrinter, ReceiptWindowsPrinterType, SLServerSupportsCreditCard,
      /// SLServerUnlockModeSupportsCreditCard and WiFiMode. It fires on every assignment, even when
      /// the new value equals the old one, and never while Reload runs.
      /// </summary>
      public event EventHandler FieldsChanged;

      /// <summary>
      /// Only TicketChannel's setter and OnPropertyChangedAll raise this event. A binding to any
      /// other property sees a change only after OnPropertyChangedAll is called.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      #endregion

      #region Properties

      /// <summary>
      /// This switch, the printer name and the copy count below share the FeatureName
      /// AdditionalOrderSummaryPrintReceipt, so they are grouped under one feature. The count
      /// defaults to 1.
      /// </summary>
      [DefaultValue(false), DomainField("S_Config_Settings_AdditionalOrderSummaryPrintReceipt", DomainFieldType.Boolean, FeatureName = "AdditionalOrderSummaryPrintReceipt")]
      public bool AdditionalOrderSummaryPrintReceipt
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Texts_Printer", DomainFieldType.PrinterName, FeatureName = "AdditionalOrderSummaryPrintReceipt")]
      public string AdditionalOrderSummaryReceiptPrinter
      {
         get;
         set;
      }

      [DomainField("S_Texts_Quantity", DomainFieldType.Int32, FeatureName = "AdditionalOrderSummaryPrintReceipt"), DefaultValue(1)]
      public int AdditionalOrderSummaryReceiptQuantity
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_AddNonDigitalOperationsInProductCategories", DomainFieldType.Boolean), DefaultValue(false)]
      public bool AddNonDigitalOperationsInProductCategories
      {
         get;
         set;
      }
      [DefaultValue("it"), DomainField("S_Config_Settings_AdministratorLanguage", "S_Config_Settings_AdministratorLanguage_Help", DomainFieldType.Language)]
      public string AdministratorLanguage
      {
         get;
         set;
      }

      /// <summary>
      /// Carries no DomainField or DefaultValue attribute. Upgrade overwrites it with fixed values
      /// for some product flags, and the IsCalmeLioGDO branch stores the output of Hash rather than
      /// the plain text.
      /// </summary>
      public string AdministratorPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_AlwaysDeleteAllOrders", DomainFieldType.Boolean), DefaultValue(false)]
      public bool AlwaysDeleteAllOrders
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("Android", DomainFieldType.Boolean)]
      public bool AndroidCablesEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_AndroidDeviceEnabled", DomainFieldType.Boolean), DefaultValue(true)]
      public bool AndroidDeviceEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// First of the ANTS values kept in the database Settings record. LoadDatabaseSettings reads
      /// them and SaveDatabaseSettings writes them: ANTSEnabled, ANTSPrice, ANTSService and every
      /// user name, password, station code and token field. Each keeps its name on the record
      /// except the v2 pair, which the record spells ANTSv2_UserName and ANTSv2_Password.
      /// </summary>
      [DomainField("S_Config_Settings_ANTSEnabled", DomainFieldType.Boolean), ComponentModel.Ignore]
      public bool ANTSEnabled
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Config_Settings_ANTSFNPStationCode", DomainFieldType.String)]
      public string ANTSFNPStationCode
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ANTSFNPToken", DomainFieldType.String), ComponentModel.Ignore]
      public string ANTSFNPToken
      {
         get;
         set;
      }

      /// <summary>
      /// IsFieldVisible shows this field only when ANTSService is Fnpv2, together with
      /// ANTSFNPv2_UserName and ANTSFNPv2_StationCode.
      /// </summary>
      [DomainField("S_Texts_Password", DomainFieldType.Password), ComponentModel.Ignore]
      public string ANTSFNPv2_Password
      {
         get;
         set;
      }

      /// <summary>
      /// Shares its label key with ANTSFNPStationCode but uses the dedicated ANTSFNPStationCode
      /// field type instead of String. The two are separate fields of the database Settings record
      /// and are never copied into each other.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_ANTSFNPStationCode", DomainFieldType.ANTSFNPStationCode)]
      public string ANTSFNPv2_StationCode
      {
         get;
         set;
      }

      [DomainField("S_Texts_UserName", DomainFieldType.String), ComponentModel.Ignore]
      public string ANTSFNPv2_UserName
      {
         get;
         set;
      }

      [DomainField("S_Texts_Password", DomainFieldType.Password), ComponentModel.Ignore]
      public string ANTSPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ANTSPrice", DomainFieldType.Decimal), ComponentModel.Ignore]
      public decimal ANTSPrice
      {
         get;
         set;
      }

      /// <summary>
      /// Chooses which ANTS credential fields IsFieldVisible shows. PriroTiaSiWeb shows
      /// ANTSUserName and ANTSPassword, PriroTiaSiWebv2 shows the v2 pair, Fnp shows the station
      /// code and token, and Fnpv2 shows the three FNPv2 fields. Any other value hides all of them.
      /// The setter raises FieldsChanged, including when LoadDatabaseSettings assigns the stored
      /// value.
      /// </summary>
      [DomainField("S_Texts_Service", DomainFieldType.ANTSService), ComponentModel.Ignore]
      public ANTSService ANTSService
      {
         get
         {
            return _antsService;
         }

         set
         {
            _antsService = value;
            OnFieldsChanged();
         }
      }
      [ComponentModel.Ignore, DomainField("S_Texts_UserName", DomainFieldType.String)]
      public string ANTSUserName
      {
         get;
         set;
      }
      [DomainField("S_Texts_Password", DomainFieldType.Password), ComponentModel.Ignore]
      public string ANTSv2Password
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Texts_UserName", DomainFieldType.String)]
      public string ANTSv2UserName
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("Apple", DomainFieldType.Boolean)]
      public bool AppleCablesEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// The Bio flag and the FeatureName ArchivePassportPhotosOnUsb mark this as the biometric
      /// counterpart of ArchivePassportPhotosOnUsbEnabled. Its enable flag and its price are both
      /// copied to and from the database Settings record.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_ArchiveBioPassportPhotosOnUsbEnabled", DomainFieldType.Boolean, FeatureName = "ArchivePassportPhotosOnUsb", Bio = true)]
      public bool ArchiveBioPassportPhotosOnUsbEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ArchiveBioPassportPhotosOnUsbPrice", DomainFieldType.Decimal, FeatureName = "ArchivePassportPhotosOnUsb", Bio = true), ComponentModel.Ignore]
      public decimal ArchiveBioPassportPhotosOnUsbPrice
      {
         get;
         set;
      }

      /// <summary>
      /// ArchiveOnDiscEnabled and ArchiveOnDiscPrice are loaded from and saved to the database
      /// Settings record together with the other archive and burn prices.
      /// </summary>
      [DomainField("S_Config_Settings_ArchiveOnDiscEnabled", DomainFieldType.Boolean, ImplementationDate = "2016-11"), ComponentModel.Ignore]
      public bool ArchiveOnDiscEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ArchiveOnDiscPrice", DomainFieldType.Decimal, ImplementationDate = "2016-11"), ComponentModel.Ignore]
      public decimal ArchiveOnDiscPrice
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed like the other archive settings. LoadDatabaseSettings and
      /// SaveDatabaseSettings copy ArchiveOnUsbEnabled and ArchiveOnUsbPrice under the same names.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_ArchiveOnUsbEnabled", "S_Config_Settings_ArchiveOnUsbEnabled_Help", DomainFieldType.Boolean)]
      public bool ArchiveOnUsbEnabled
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Config_Settings_ArchiveOnUsbPrice", DomainFieldType.Decimal, ImplementationDate = "2016-11")]
      public decimal ArchiveOnUsbPrice
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ArchivePassportPhotosOnUsbEnabled", DomainFieldType.Boolean, FeatureName = "ArchivePassportPhotosOnUsb"), ComponentModel.Ignore]
      public bool ArchivePassportPhotosOnUsbEnabled
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Config_Settings_ArchivePassportPhotosOnUsbPrice", DomainFieldType.Decimal, FeatureName = "ArchivePassportPhotosOnUsb")]
      public decimal ArchivePassportPhotosOnUsbPrice
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed price, copied by LoadDatabaseSettings and SaveDatabaseSettings next to the
      /// two burn product prices.
      /// </summary>
      [DomainField("S_Config_Settings_ArchiveToUsbSelectedPhotosProductPrice", DomainFieldType.Decimal), ComponentModel.Ignore]
      public decimal ArchiveToUsbSelectedPhotosProductPrice
      {
         get;
         set;
      }

      /// <summary>
      /// Uses the same AutoRedEyeCorrectionMode enum as AutoRedEyeCorrectionMode and
      /// FaceCorrectionMode. ResetKioskMode sets it to Disabled. Upgrade sets it to
      /// EnabledWithoutPreview on LanleDor-capable systems and back to Disabled on IsPrintTool
      /// systems, depending on the stored version.
      /// </summary>
      [DefaultValue(AutoRedEyeCorrectionMode.Disabled), DomainField("S_Config_Settings_AutoCorrectionMode", DomainFieldType.AutoEffectCorrectionMode, ImplementationDate = "2016-11")]
      public AutoRedEyeCorrectionMode AutoCorrectionMode
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_AutoEnqueueExportDataForLocalClients", DomainFieldType.Boolean, ImplementationDate = "2019-02"), DefaultValue(false)]
      public bool AutoEnqueueExportDataForLocalClients
      {
         get;
         set;
      }

      /// <summary>
      /// ResetKioskMode first sets this to Disabled and then to EnabledWithoutPreview when
      /// SystemSettings.IsIxvonoQuickLab is true. Upgrade changes it for PrintTool-family,
      /// IsPrintTool and IsDSTmini products.
      /// </summary>
      [DefaultValue(AutoRedEyeCorrectionMode.Disabled), DomainField("S_Config_Settings_AutoRedEyeCorrectionMode", DomainFieldType.AutoEffectCorrectionMode, LanrenexMatic = true)]
      public AutoRedEyeCorrectionMode AutoRedEyeCorrectionMode
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_AvailableLanguages", "S_Config_Settings_AvailableLanguages_Help", DomainFieldType.AvailableLanguages), DefaultValue("")]
      public string AvailableLanguages
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_AvailableSocialNetworks", DomainFieldType.AvailableSocialNetworks), DefaultValue("")]
      public string AvailableSocialNetworks
      {
         get;
         set;
      }

      /// <summary>
      /// BackupDayTime, BackupDestinationDirectory, BackupIntervalInHours and BackupOnStartup are
      /// among the values copied to and from the database Settings record. Their labels are literal
      /// text rather than S_ resource keys.
      /// </summary>
      [DomainField("Esegui il backup alle HH.MM (se vuoto non lo esegue)", DomainFieldType.Time), ComponentModel.Ignore]
      public string BackupDayTime
      {
         get;
         set;
      }

      [DomainField("Esegui il backup in questa cartella", DomainFieldType.Directory), ComponentModel.Ignore]
      public string BackupDestinationDirectory
      {
         get;
         set;
      }

      [DomainField("Esegui il backup ogni N ore dall'avvio del programma (se 0 non lo esegue)", DomainFieldType.Int32), ComponentModel.Ignore]
      public int BackupIntervalInHours
      {
         get;
         set;
      }

      [DomainField("Esegui il backup all'avvio del programma", DomainFieldType.Boolean), ComponentModel.Ignore]
      public bool BackupOnStartup
      {
         get;
         set;
      }

      /// <summary>
      /// Start of the biometric thresholds. Each check has a main threshold with its own default
      /// here, and a BiometricWarning counterpart further down that defaults to 0. For older files
      /// Upgrade overwrites six of the main values: mouth open, glasses reflection, skin
      /// reflection, yaw, left-right background delta and red eye.
      /// </summary>
      [DefaultValue(10), DomainField("S_Bio_BackgroundDeltaThreshold", DomainFieldType.Int32)]
      public int BiometricBackgroundDeltaThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_BackgroundUniformity", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricBackgroundUniformityThreshold
      {
         get;
         set;
      }

      [DefaultValue(20), DomainField("S_Bio_Blink", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricBlinkConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_Contrast", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricContrastThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_DarkGlasses", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricDarkGlassesConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_IcaoExpression", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricExpressionThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_FaceDarkness", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricFaceDarknessConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(20), DomainField("S_Bio_Glasses", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricGlassesConfidenceThreshold
      {
         get;
         set;
      }

      [DomainField("S_Bio_GlassesReflection", "S_Bio_Threshold", DomainFieldType.Int32), DefaultValue(40)]
      public int BiometricGlassesReflectionConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_BackgroundGrayscaleDensity", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricGrayscaleDensityThreshold
      {
         get;
         set;
      }

      /// <summary>
      /// Defaults to 8 here, but Upgrade writes 3 into files below its biometric threshold step. An
      /// upgraded file and a fresh default can therefore differ.
      /// </summary>
      [DefaultValue(8), DomainField("S_Bio_LeftRightBackgroundDeltaDifference", "S_Bio_LeftRightBackgroundDeltaDifference_HelpMessage", DomainFieldType.Int32)]
      public int BiometricLeftRightBackgroundDeltaDifference
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_LookingAway", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricLookingAwayConfidenceThreshold
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets this to 90 and BiometricGlassesReflectionConfidenceThreshold to 80 for older
      /// files. Those are above the defaults of 50 and 40 declared here.
      /// </summary>
      [DefaultValue(50), DomainField("S_Bio_MouthOpen", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricMouthOpenConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(20), DomainField("S_Bio_PitchThreshold", DomainFieldType.Int32)]
      public int BiometricPitchThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_Pixelation", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricPixelationConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(40), DomainField("S_Bio_Quality", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricQualityThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Bio_RedEye", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricRedEyeConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_Sharpness", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricSharpnessThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_SkinReflection", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricSkinReflectionConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_UnnaturalSkinTone", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricUnnaturalSkinToneConfidenceThreshold
      {
         get;
         set;
      }

      /// <summary>
      /// Start of the warning counterparts. Each defaults to 0, carries the shared S_Texts_Warning
      /// label and pairs by name with the main threshold of the same check.
      /// </summary>
      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningBackgroundDeltaThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningBackgroundUniformityThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningBlinkConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningContrastThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningDarkGlassesConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningFaceDarknessConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningGlassesConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningGlassesReflectionConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningGrayscaleDensityThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningLeftRightBackgroundDeltaDifference
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningLookingAwayConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningMouthOpenConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningPitchThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningPixelationConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningQualityThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningRedEyeConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningSharpnessThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningSkinReflectionConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningUnnaturalSkinToneConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningWashedOutConfidenceThreshold
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Texts_Warning", DomainFieldType.Int32)]
      public int BiometricWarningYawThreshold
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Bio_WashedOut", "S_Bio_Threshold", DomainFieldType.Int32)]
      public int BiometricWashedOutConfidenceThreshold
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade also writes 7 here for older files, so this is the one overwritten biometric value
      /// that matches its declared default.
      /// </summary>
      [DefaultValue(7), DomainField("S_Bio_YawThreshold", DomainFieldType.Int32)]
      public int BiometricYawThreshold
      {
         get;
         set;
      }

      /// <summary>
      /// GetCorrectionStep reads this property by name through reflection. It builds the name from
      /// the effect's text plus "CorrectionStep" and casts the value to int. Renaming this
      /// property, or changing its type, breaks that lookup.
      /// </summary>
      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Blue", DomainFieldType.Int32)]
      public int BlueCorrectionStep
      {
         get;
         set;
      }

      /// <summary>
      /// Defaults to true. Upgrade turns it off on IxvonoQuickLab systems whose file is older than
      /// that step's threshold.
      /// </summary>
      [DomainField("S_Config_Settings_BluetoothEnabled", "S_Config_Settings_BluetoothEnabled_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool BluetoothEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// Found by name in GetCorrectionStep, like the other CorrectionStep properties. A value of 0
      /// or less makes that method fall back to DefaultCorrectionStep.
      /// </summary>
      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Brightness", DomainFieldType.Int32)]
      public int BrightnessCorrectionStep
      {
         get;
         set;
      }

      /// <summary>
      /// BurnRemovableDevicesProductPrice and BurnSelectedPhotosProductPrice are database-backed
      /// and copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [DomainField("S_Config_Settings_BurnRemovableDevicesProductPrice", "S_Config_Settings_BurnRemovableDevicesProductPrice_Help", DomainFieldType.Decimal), ComponentModel.Ignore]
      public decimal BurnRemovableDevicesProductPrice
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_BurnSelectedPhotosFileNamePattern", DomainFieldType.String, ImplementationDate = "2016-12")]
      public string BurnSelectedPhotosFileNamePattern
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_BurnSelectedPhotosProductPrice", "S_Config_Settings_BurnSelectedPhotosProductPrice_Help", DomainFieldType.Decimal), ComponentModel.Ignore]
      public decimal BurnSelectedPhotosProductPrice
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_BurnStorageDirectory", DomainFieldType.Directory)]
      public string BurnStorageDirectory
      {
         get;
         set;
      }

      [DefaultValue(5), DomainField("S_Config_OutputProfiles_DefaultBrightness", DomainFieldType.Int32)]
      public int CameraPhotoSourceBrightness
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Config_OutputProfiles_DefaultContrast", DomainFieldType.Int32)]
      public int CameraPhotoSourceContrast
      {
         get;
         set;
      }

      /// <summary>
      /// Defaults to false. Upgrade turns this, CameraUsbWiredConnectionPhotoSourceEnabled and
      /// SelectDirectoryPhotoSourceEnabled on for IsAlviVik systems with older files.
      /// </summary>
      [DomainField("S_PhotoSources_TabletCamera", DomainFieldType.Boolean), DefaultValue(false)]
      public bool CameraPhotoSourceEnabled
      {
         get;
         set;
      }

      [DefaultValue(5), DomainField("S_Config_OutputProfiles_DefaultSharpen", DomainFieldType.Int32)]
      public int CameraPhotoSourceSharpen
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_CameraUsbWiredConnectionPhotoSourceEnabled", DomainFieldType.Boolean), DefaultValue(false)]
      public bool CameraUsbWiredConnectionPhotoSourceEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_CanAddMoreProductsInPhotoSelection", DomainFieldType.Boolean, DiLandOnly = true, ImplementationDate = "2016-11"), DefaultValue(false)]
      public bool CanAddMoreProductsInPhotoSelection
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_CanChangeQuantityInPhotoSelection", DomainFieldType.Boolean, DiLandOnly = true, ImplementationDate = "2016-11"), DefaultValue(true)]
      public bool CanChangeQuantityInPhotoSelection
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_CanSelectLanguage", "S_Config_Settings_CanSelectLanguage_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool CanSelectLanguage
      {
         get;
         set;
      }

      /// <summary>
      /// Defaults to AtechExS3C. Upgrade sets AtechExS3 on IxvonoQuickLab systems below version 4,
      /// and None on IsAlviVik systems whose file is older than that step's threshold.
      /// </summary>
      [DomainField("S_Config_Settings_CardReader", "S_Config_Settings_CardReader_Help", DomainFieldType.CardReaderModel), DefaultValue(CardReaderModel.AtechExS3C)]
      public CardReaderModel CardReaderModel
      {
         get;
         set;
      }

      /// <summary>
      /// SelvaLorAccountCode and SelvaLorAccountPassword are copied to and from the database
      /// Settings record under the same names.
      /// </summary>
      [DomainField("S_Config_Settings_SelvaLorAccountCode", DomainFieldType.String), ComponentModel.Ignore]
      public string SelvaLorAccountCode
      {
         get;
         set;
      }


      [ComponentModel.Ignore, DomainField("S_Config_Settings_SelvaLorAccountPassword", DomainFieldType.String)]
      public string SelvaLorAccountPassword
      {
         get;
         set;
      }
      [DomainField("Esegui compattazione dei numeri di foto", DomainFieldType.Boolean)]
      public bool CompactEventPhotoNumbersAfterPurge
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed identifier, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_ComputerId", "S_Config_Settings_ComputerId_Help", DomainFieldType.String)]
      public string ComputerId
      {
         get;
         set;
      }

      public string Configuration
      {
         get;
         set;
      }

      /// <summary>
      /// Found by name in GetCorrectionStep through reflection, so keep the name and the int type.
      /// </summary>
      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Contrast", DomainFieldType.Int32)]
      public int ContrastCorrectionStep
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_CurrentCulture", DomainFieldType.Culture)]
      public string CurrentCulture
      {
         get;
         set;
      }

      public string CustomCorrections
      {
         get;
         set;
      }

      [DefaultValue(200)]
      public int CustomerMonitorImageSize
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_CustomFontFamily", DomainFieldType.FontFamily, RequiresReboot = true)]
      public string CustomFontFamily
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_CustomLogo", DomainFieldType.File, RequiresReboot = true)]
      public string CustomLogo
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_DataSafetyInformationController", DomainFieldType.String)]
      public string DataSafetyInformationController
      {
         get;
         set;
      }

      /// <summary>
      /// Fallback multiplier in GetCorrectionStep for a step of ±1 whose own CorrectionStep
      /// property is 0 or less. Values below 1 count as 1. Example: with this at 3 and
      /// BrightnessCorrectionStep at 0, a step of -1 becomes -3; with this at 0 it stays -1.
      /// </summary>
      [DefaultValue(1), DomainField("S_Texts_Default", DomainFieldType.Int32)]
      public int DefaultCorrectionStep
      {
         get;
         set;
      }

      /// <summary>
      /// The last block of Upgrade resets this and the two curve values below to 0 on every version
      /// upgrade, whatever the file held.
      /// </summary>
      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Brightness", DomainFieldType.Int32, ImplementationDate = "2019-12")]
      public int DefaultCurveBrightnessCorrectionValue
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_CurveHighlight", DomainFieldType.Int32, ImplementationDate = "2019-12")]
      public int DefaultCurveHighlightCorrectionValue
      {
         get;
         set;
      }

      [DomainField("S_Controls_EditPhotoEffects_CurveShadow", DomainFieldType.Int32, ImplementationDate = "2019-12"), DefaultValue(0)]
      public int DefaultCurveShadowCorrectionValue
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed directory, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_DefaultExternalEventsDirectory", DomainFieldType.Directory)]
      public string DefaultExternalEventsDirectory
      {
         get;
         set;
      }

      /// <summary>
      /// Reuses the curve label keys. Unlike the three DefaultCurve values, the levels values are
      /// not reset by Upgrade.
      /// </summary>
      [DomainField("S_Controls_EditPhotoEffects_CurveHighlight", DomainFieldType.Int32, ImplementationDate = "2019-12"), DefaultValue(0)]
      public int DefaultLevelsHighlightCorrectionValue
      {
         get;
         set;
      }

      [DomainField("S_Controls_EditPhotoEffects_CurveShadow", DomainFieldType.Int32, ImplementationDate = "2019-12"), DefaultValue(0)]
      public int DefaultLevelsShadowCorrectionValue
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DefaultPrintProduct", DomainFieldType.ProductName)]
      public string DefaultPrintProduct
      {
         get;
         set;
      }

      [DomainField("S_Texts_Quantity", DomainFieldType.Int32), DefaultValue(1)]
      public int DefaultPrintProductQuantity
      {
         get;
         set;
      }
      [DomainField("Wait for N seconds between WiFi activation and AirPrint", DomainFieldType.Int32), DefaultValue(4)]
      public int DelayBetweenWiFiActivationAndAirPrintInSeconds3
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DiscEnabled", "S_Config_Settings_DiscEnabled_Help", DomainFieldType.Boolean, HiddenInKisCube = true), DefaultValue(true)]
      public bool DiscEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DiscReader", "S_Config_Settings_DiscReader_Help", DomainFieldType.DiscReaderModel), DefaultValue(DiscReaderModel.Classic)]
      public DiscReaderModel DiscReaderModel
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayDataSafety", DomainFieldType.Boolean), DefaultValue(false)]
      public bool DisplayDataSafety
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayFitOrFillImagesWarning", "S_Config_Settings_DisplayFitOrFillImagesWarning_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool DisplayFitOrFillImagesWarning
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayFlagToReceiveEmailMarketing", DomainFieldType.Boolean, ImplementationDate = "2017-06"), DefaultValue(false)]
      public bool DisplayFlagToReceiveEmailMarketing
      {
         get;
         set;
      }

      /// <summary>
      /// FixParameters sets this to false whenever AlviVikOneScreen is true, so a value of true
      /// entered in the file does not survive that call.
      /// </summary>
      [DomainField("S_Config_Settings_DisplayIdleView", DomainFieldType.Boolean), DefaultValue(true)]
      public bool DisplayIdleView
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayOrderEnvelopeNumbers", "S_Config_Settings_DisplayOrderEnvelopeNumbers_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool DisplayOrderEnvelopeNumbers
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayOrderOperatorDetailsView", DomainFieldType.Boolean), DefaultValue(true)]
      public bool DisplayOrderOperatorDetailsView
      {
         get;
         set;
      }

      /// <summary>
      /// Forced to false by FixParameters together with DisplayIdleView while AlviVikOneScreen is
      /// true.
      /// </summary>
      [DomainField("S_Config_Settings_DisplayOrderSummary", "S_Config_Settings_DisplayOrderSummary_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool DisplayOrderSummary
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets this to true on IxvonoQuickLab systems and on IsSLServer systems when their
      /// file is older than the matching step.
      /// </summary>
      [DomainField("S_Config_Settings_DisplayPrintersOnIdleScreen", DomainFieldType.Boolean, ImplementationDate = "2018-05"), DefaultValue(false)]
      public bool DisplayPrintersOnIdleScreen
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayPrintingProgress", DomainFieldType.Boolean), DefaultValue(false)]
      public bool DisplayPrintingProgress
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade turns this on for IsQualanex systems with older files.
      /// </summary>
      [DomainField("S_Config_Settings_DisplaySeachProductsOption", DomainFieldType.Boolean, ImplementationDate = "2016-11"), DefaultValue(false)]
      public bool DisplaySeachProductsOption
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplaysVatAs", DomainFieldType.DisplaysVatAs), DefaultValue(DisplaysVatAs.Vat)]
      public DisplaysVatAs DisplaysVatAs
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayTermsAndAgreement", DomainFieldType.Boolean), DefaultValue(false)]
      public bool DisplayTermsAndAgreement
      {
         get;
         set;
      }

      /// <summary>
      /// ResetKioskMode sets this back to true.
      /// </summary>
      [DomainField("PhotoPrints", DomainFieldType.Boolean), DefaultValue(true)]
      public bool IxvonoPhotoPrintsWifiEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayTermsAndAgreement", DomainFieldType.Boolean), DefaultValue(true)]
      public bool IxvonoQuickLabDisplayTermsAndAgreement
      {
         get;
         set;
      }

      [DomainField("Gateway", DomainFieldType.String), DefaultValue("192.168.192.90")]
      public string IxvonoQuickLabGateway
      {
         get;
         set;
      }

      [DomainField("IP", DomainFieldType.String), DefaultValue("192.168.192.99")]
      public string IxvonoQuickLabIPAddress
      {
         get;
         set;
      }

      [DomainField("DNS", DomainFieldType.String), DefaultValue("192.168.192.90")]
      public string IxvonoQuickLabPrimaryDNS
      {
         get;
         set;
      }

      /// <summary>
      /// Controls whether the QuickLab network values around it are applied. Upgrade turns it off
      /// for IsIxvonoIAM systems with older files.
      /// </summary>
      [DomainField("S_Config_Settings_IxvonoQuickLabSetNetwork", DomainFieldType.Boolean), DefaultValue(true)]
      public bool IxvonoQuickLabSetNetwork
      {
         get;
         set;
      }

      [DomainField("Subnet Mask", DomainFieldType.String), DefaultValue("255.255.255.0")]
      public string IxvonoQuickLabSubnetMask
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_IxvonoWiFiEnabled", DomainFieldType.Boolean), DefaultValue(true)]
      public bool IxvonoWiFiEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_WiFiName", DomainFieldType.String), DefaultValue("0PhotoPrints")]
      public string IxvonoWiFiName
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed template, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [DomainField("S_Config_Settings_EanTemplate", "S_Config_Settings_EanTemplate_Help", DomainFieldType.String), ComponentModel.Ignore]
      public string EanTemplate
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EasyOfficePath", DomainFieldType.FilePath), DefaultValue("")]
      public string EasyOfficePath
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EditPhotosColumns", DomainFieldType.Int32)]
      public int EditPhotosColumns
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EditPhotosRows", DomainFieldType.Int32)]
      public int EditPhotosRows
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EnableEffects", "S_Config_Settings_EnableEffects_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool EnableEffects
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EnableHardwareAcceleration", "S_Config_Settings_EnableHardwareAcceleration_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool EnableHardwareAcceleration
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets EndUserInformationsRequired, EndUserSurnameRequired and EndUserPhoneRequired
      /// to true on IsCalmeLioGDO systems below version 3. It does not touch this e-mail flag.
      /// </summary>
      [DomainField("S_Config_Settings_EndUserCardRequired", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EndUserCardRequired
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EndUserEmailRequired", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EndUserEmailRequired
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EndUserInformationsRequired", "S_Config_Settings_EndUserInformationsRequired_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool EndUserInformationsRequired
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EndUserPhoneRequired", "S_Config_Settings_EndUserPhoneRequired_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EndUserPhoneRequired
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_EndUserRoomNumberRequired", "S_Config_Settings_EndUserRoomNumberRequired_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EndUserRoomNumberRequired
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EndUserSurnameRequired", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EndUserSurnameRequired
      {
         get;
         set;
      }

      /// <summary>
      /// The EventMode fields are shown by IsFieldVisible only while KioskMode is Event.
      /// ResetKioskMode resets only some of them; this flag, EventModeInputFolder, the min and max
      /// quantities and EventModeDisplayIdleView keep their values.
      /// </summary>
      [DomainField("S_Config_Settings_EventModeAllowAllMedia", DomainFieldType.Boolean), DefaultValue(true)]
      public bool EventModeAllowAllMedia
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EventModeAllowEditPhotos", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EventModeAllowEditPhotos
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EventModeDisplayEventPhotosOnSlideshow", DomainFieldType.Boolean), DefaultValue(false)]
      public bool EventModeDisplayEventPhotosOnSlideshow
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_DisplayIdleView", DomainFieldType.Boolean), DefaultValue(true)]
      public bool EventModeDisplayIdleView
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EventModeInputFolder", DomainFieldType.Directory)]
      public string EventModeInputFolder
      {
         get;
         set;
      }

      /// <summary>
      /// FixParameters raises a negative value to 0 and keeps it independent of
      /// EventModeMinQuantityPerProduct. Example: -2 becomes 0, and 5 stays 5.
      /// </summary>
      [DomainField("S_Config_Settings_EventModeMaxQuantityPerProduct", DomainFieldType.Int32), DefaultValue(0)]
      public int EventModeMaxQuantityPerProduct
      {
         get;
         set;
      }

      /// <summary>
      /// FixParameters raises values below 1 to 1. Example: 0 and -3 both become 1, and 2 stays 2.
      /// </summary>
      [DefaultValue(1), DomainField("S_Config_Settings_EventModeMinQuantityPerProduct", DomainFieldType.Int32)]
      public int EventModeMinQuantityPerProduct
      {
         get;
         set;
      }

      [DefaultValue(PartialMattePaperType.No), DomainField("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.IxvonoPartialMattePaperType)]
      public PartialMattePaperType EventModePartialMattePaperType
      {
         get;
         set;
      }

      /// <summary>
      /// FixParameters keeps this at 1 or more, and ResetKioskMode sets it to 1.
      /// </summary>
      [DefaultValue(1), DomainField("S_Config_Settings_EventModePhotoQuantity", DomainFieldType.Int32)]
      public int EventModePhotoQuantity
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EventModeProduct", DomainFieldType.EventModeProduct)]
      public string EventModeProduct
      {
         get;
         set;
      }

      [DefaultValue(ProductPaperType.Classic), DomainField("S_Config_Products_ProductPaperType", DomainFieldType.ProductPaperType)]
      public ProductPaperType EventModeProductPaperType
      {
         get;
         set;
      }

      /// <summary>
      /// Semicolon-separated list. HasSinglePhotoSource counts its entries in Event mode, and
      /// ResetKioskMode empties it.
      /// </summary>
      [DefaultValue(""), DomainField("S_Config_Settings_SimplifiedPhotoSources", DomainFieldType.SimplifiedPhotoSources, ImplementationDate = "2020-03")]
      public string EventModeSimplifiedPhotoSources
      {
         get;
         set;
      }

      [DomainField("S_Config_UseDefaultFrames", DomainFieldType.Boolean), DefaultValue(true)]
      public bool EventModeUseDefaultFrames
      {
         get;
         set;
      }

      [DefaultValue(25), DomainField("Photo number font size (0 = number is not displayed)", DomainFieldType.Int32)]
      public int EventPhotoNumberFontSize
      {
         get;
         set;
      }

      /// <summary>
      /// The tiny width and height are copied to and from the database Settings record.
      /// </summary>
      [DomainField("Altezza foto per slideshow (in pixel)", DomainFieldType.Int32), ComponentModel.Ignore]
      public int EventPhotoTinyHeightInPixel
      {
         get;
         set;
      }

      [DomainField("Larghezza foto per slideshow (in pixel)", DomainFieldType.Int32), ComponentModel.Ignore]
      public int EventPhotoTinyWidthInPixel
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_EventsDirectory", DomainFieldType.Directory)]
      public string EventsDirectory
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_EventsDirectoryPassword", DomainFieldType.String)]
      public string EventsDirectoryPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_OrderableObjects_Icon", DomainFieldType.EventsPhotoSourceIcon, ImplementationDate = "2020-02")]
      public string EventsPhotoSourceIcon
      {
         get;
         set;
      }

      [DomainField("S_Config_OrderableObjects_Name", DomainFieldType.String, ImplementationDate = "2020-02")]
      public string EventsPhotoSourceName
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_OrderableObjects_Icon", DomainFieldType.ExternalProgramIcon, FeatureName = "ExternalProgram")]
      public string ExternalProgramIcon
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Texts_Name", DomainFieldType.String, FeatureName = "ExternalProgram")]
      public string ExternalProgramName
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Texts_Path", DomainFieldType.FilePath, FeatureName = "ExternalProgram")]
      public string ExternalProgramPath
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed directory, copied next to BackupDestinationDirectory.
      /// </summary>
      [DomainField("S_Config_Settings_ExternalRepositoryDirectory", DomainFieldType.Directory), ComponentModel.Ignore]
      public string ExternalRepositoryDirectory
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_FaceCorrectionLuminanceProcess", DomainFieldType.Boolean), DefaultValue(true)]
      public bool FaceCorrectionLuminanceProcess
      {
         get;
         set;
      }

      [DefaultValue(150), DomainField("S_Config_Settings_FaceCorrectionLuminanceProcessStrength", DomainFieldType.Int32)]
      public int FaceCorrectionLuminanceProcessStrength
      {
         get;
         set;
      }

      [DefaultValue(180), DomainField("S_Config_Settings_FaceCorrectionLuminanceProcessUpperLimit", DomainFieldType.Int32)]
      public int FaceCorrectionLuminanceProcessUpperLimit
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets this to Disabled on every product whose file is older than that step, along
      /// with setting SumUpOrderMinPrice.
      /// </summary>
      [DefaultValue(AutoRedEyeCorrectionMode.Disabled), DomainField("S_Config_Settings_FaceCorrection", DomainFieldType.AutoEffectCorrectionMode)]
      public AutoRedEyeCorrectionMode FaceCorrectionMode
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("S_Config_Settings_FaceCorrectionSkinColorProcess", DomainFieldType.Boolean)]
      public bool FaceCorrectionSkinColorProcess
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_FaceCorrectionSmoothingProcess", DomainFieldType.Boolean)]
      public bool FaceCorrectionSmoothingProcess
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Config_Settings_FaceCorrectionSmoothingProcessColorGamut", DomainFieldType.Int32)]
      public int FaceCorrectionSmoothingProcessColorGamut
      {
         get;
         set;
      }

      [DefaultValue(50), DomainField("S_Config_Settings_FaceCorrectionSmoothingProcessFilter", DomainFieldType.Int32)]
      public int FaceCorrectionSmoothingProcessFilter
      {
         get;
         set;
      }

      [DefaultValue(1), DomainField("S_Config_Settings_FaceCorrectionSmoothingProcessStrength", DomainFieldType.Int32)]
      public int FaceCorrectionSmoothingProcessStrength
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_FavoriteDirectorySource1", DomainFieldType.Directory)]
      public string FavoriteDirectorySource1
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_FavoriteDirectorySource2", DomainFieldType.Directory)]
      public string FavoriteDirectorySource2
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_FavoriteDirectorySource3", DomainFieldType.Directory)]
      public string FavoriteDirectorySource3
      {
         get;
         set;
      }

      [DefaultValue("AlviVikFlashAir"), DomainField("S_Config_Settings_FlashAirCardName", DomainFieldType.String)]
      public string FlashAirCardName
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
      public bool FlashAirEnabled
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_FlashAirGetPhotosByDate", DomainFieldType.Boolean)]
      public bool FlashAirGetPhotosByDate
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_GalleryDirectorySource", DomainFieldType.Directory)]
      public string GalleryDirectorySource
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Gamma", DomainFieldType.Int32)]
      public int GammaCorrectionStep
      {
         get;
         set;
      }

      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Green", DomainFieldType.Int32)]
      public int GreenCorrectionStep
      {
         get;
         set;
      }

      /// <summary>
      /// True only for ByOperator and ByBarcode. It feeds HasToOpenOrdersRequested, and it decides
      /// when Validate requires ProcessConfirmationByOperatorPassword and when IsFieldVisible shows
      /// that field.
      /// </summary>
      public bool HasOrderConfirmationModeWithDelayedProcess
      {
         get
         {
            if (OrderConfirmationMode == OrderConfirmationMode.ByOperator)
            {
               return true;
            }

            if (OrderConfirmationMode == OrderConfirmationMode.ByBarcode)
            {
               return true;
            }
            return false;
         }
      }

      /// <summary>
      /// True when the kiosk has exactly one photo source. That is always the case in SendAndPrint
      /// mode. In Event mode it holds when EventModeSimplifiedPhotoSources has one
      /// semicolon-separated entry. Every other mode returns false.
      /// </summary>
      public bool HasSinglePhotoSource
      {
         get
         {
            if (KioskMode == KioskMode.SendAndPrint)
            {
               return true;
            }
            if (KioskMode == KioskMode.Event)
            {
               // An empty or null list becomes "" here, which splits into one element, so it also
               // counts as a single source. Example: "a" gives 1 (true), while "a;b" and "a;" both
               // give 2 (false).
               if (StringUtils.OrDefault(EventModeSimplifiedPhotoSources, "").Split(';').Length == 1)
               {
                  return true;
               }
            }
            return false;
         }
      }

      /// <summary>
      /// True for ByCreditCard, and also for the two delayed modes ByOperator and ByBarcode through
      /// HasOrderConfirmationModeWithDelayedProcess.
      /// </summary>
      public bool HasToOpenOrdersRequested
      {
         get
         {
            if (OrderConfirmationMode == OrderConfirmationMode.ByCreditCard)
            {
               return true;
            }
            return HasOrderConfirmationModeWithDelayedProcess;
         }
      }

      [DefaultValue(true), DomainField("S_Config_Settings_HasToPingAndUploadStats", DomainFieldType.Boolean)]
      public bool HasToPingAndUploadStats
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_IdleScreenBackground", DomainFieldType.MediaFilePath, ImplementationDate = "2018-09"), DefaultValue("")]
      public string IdleScreenBackground
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_IDPhotoCardDefaultLogo", DomainFieldType.IDPhotoCardLogo), DefaultValue("")]
      public string IDPhotoCardDefaultLogo
      {
         get;
         set;
      }

      public bool AlviVikAutoProcess
      {
         get;
         set;
      }

      /// <summary>
      /// Computed on each read, so it follows PassportPhotosHotFolder at once. FixParameters reads
      /// it to switch off DisplayIdleView and DisplayOrderSummary. OnPropertyChangedAll skips it
      /// because it has no setter.
      /// </summary>
      public bool AlviVikOneScreen
      {
         get
         {
            return PassportPhotosHotFolder.HasContent();
         }
      }

      [DomainField("S_Config_Settings_AlviVikWiFiEnabled", DomainFieldType.Boolean), DefaultValue(true)]
      public bool AlviVikWiFiEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ImportEventPhotosStrategy", "S_Config_Settings_ImportEventPhotosStrategy_Help", DomainFieldType.ImportEventPhotosStrategy), DefaultValue(ImportEventPhotosStrategy.OnlyTheNewones)]
      public ImportEventPhotosStrategy ImportEventPhotosStrategy
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_InTouchKioskCode", "S_Config_Settings_InTouchKioskCode_Help", DomainFieldType.String), ComponentModel.Ignore]
      public string InTouchKioskCode
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_IsEditOfMultiPhotosEnabled", DomainFieldType.Boolean, DiLandOnly = true, ImplementationDate = "2016-11"), DefaultValue(false)]
      public bool IsEditOfMultiPhotosEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// Delegates to HasProgramTag with a lowercase tag, so the comparison rules described there
      /// apply.
      /// </summary>
      public bool IsValnetix
      {
         get
         {
            return HasProgramTag("valnetix");
         }
      }

      [DomainField("Moneygram", DomainFieldType.Boolean), DefaultValue(false)]
      public bool IsMoneygramEnabled
      {
         get;
         set;
      }

      public bool IsPelrilor
      {
         get
         {
            // Same test as HasProgramTag("pelrilor"), written inline. Example: "Pelrilor" matches
            // after lowercasing, but "x, Pelrilor" yields " pelrilor" with a leading space and
            // does not.
            return ProgramTags.ToLower().Split(',').Contains("pelrilor");
         }
      }
      /// <summary>
      /// Only checks that a store ID is present. GetSolnovexStoreId also needs the ID to parse as
      /// an integer.
      /// </summary>
      public bool IsSolnovexConfigured
      {
         get
         {
            return SolnovexStoreId.HasContent();
         }
      }

      /// <summary>
      /// The setter raises FieldsChanged. IsFieldVisible uses this mode to show the EventMode,
      /// SendAndPrintMode and StandardMode fields, and HasSinglePhotoSource and Validate read it
      /// too. ResetKioskMode sets it back to Standard.
      /// </summary>
      [DomainField("S_Config_Settings_KioskMode", DomainFieldType.KioskMode), DefaultValue(KioskMode.Standard)]
      public KioskMode KioskMode
      {
         get
         {
            return _kioskMode;
         }

         set
         {
            _kioskMode = value;
            OnFieldsChanged();
         }
      }

      /// <summary>
      /// Upgrade sets this on LanleDor-capable systems. One step turns it on, and a later step sets
      /// it to whether the system is Windows Vista or later.
      /// </summary>
      [DomainField("AirPrint", DomainFieldType.Boolean, FeatureName = "AirPrint"), DefaultValue(false)]
      public bool KisAirPrintEnabled
      {
         get;
         set;
      }

      [DomainField("Hotline", DomainFieldType.String), DefaultValue("01 23 45 67 89")]
      public string KisHotline
      {
         get;
         set;
      }

      /// <summary>
      /// Filled by LoadDatabaseSettings from the LanleDor interface's Android application list, and
      /// written back by name in SaveDatabaseSettings. Both happen only when
      /// SystemSettings.SupportsLanleDor is true; otherwise the value is left as it was.
      /// </summary>
      [DomainField("Android App", DomainFieldType.LanleDorAndroidApp), ComponentModel.Ignore]
      public string LanleDorAndroidApp
      {
         get;
         set;
      }

      /// <summary>
      /// Same round trip as LanleDorAndroidApp, using the interface's Apple application list.
      /// </summary>
      [DomainField("Apple App", DomainFieldType.LanleDorAppleApp), ComponentModel.Ignore]
      public string LanleDorAppleApp
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_WiFiName", DomainFieldType.String), DefaultValue("")]
      public string LanleDorWiFiName
      {
         get;
         set;
      }
      [DomainField("Setup visibility of each memory card", DomainFieldType.KISKioskDevices), DefaultValue("")]
      public string KISKioskDevices
      {
         get;
         set;
      }
      /// <summary>
      /// Read from and written to the LanleDor interface, not the database record, and only when
      /// SupportsLanleDor is true.
      /// </summary>
      [DomainField("Network Connection Type", DomainFieldType.LanleDorNetworkConnectionType), ComponentModel.Ignore]
      public ENetworkConnectionType KisNetworkConnectionType
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_KisVatReceiptCompanyName", DomainFieldType.String), DefaultValue("PriroTia")]
      public string KisVatReceiptCompanyName
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_KisVatReceiptDisplayMessage", DomainFieldType.Boolean), DefaultValue(false)]
      public bool KisVatReceiptDisplayMessage
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_KisVatReceiptEmailAddress", DomainFieldType.String), DefaultValue("info@prirotia.com")]
      public string KisVatReceiptEmailAddress
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_KisWiFiEnabled", DomainFieldType.Boolean), DefaultValue(true)]
      public bool KisWiFiEnabled
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_Language", "S_Config_Settings_Language_Help", DomainFieldType.Language), DefaultValue("it")]
      public string Language
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed counter, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_LastOrderEnvelopeNumber", "S_Config_Settings_LastOrderEnvelopeNumber_Help", DomainFieldType.Int32)]
      public int LastOrderEnvelopeNumber
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_LocalNetworkEnabled", "S_Config_Settings_LocalNetworkEnabled_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool LocalNetworkEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// GetLowQualityFactorInDecimal turns this into a number: Low 0.4, Medium 0.8, High 1.
      /// </summary>
      [DefaultValue(LowQualityFactor.Medium), DomainField("S_Config_Settings_LowQualityFactor", "S_Config_Settings_LowQualityFactor_Help", DomainFieldType.LowQualityFactor)]
      public LowQualityFactor LowQualityFactor
      {
         get;
         set;
      }

      /// <summary>
      /// Validate accepts an empty code. A non-empty code must end in two check characters that
      /// equal the first two characters of Hash() of the rest, compared without regard to case.
      /// </summary>
      [DomainField("S_Config_Settings_MachineCode", DomainFieldType.String), DefaultValue("")]
      public string MachineCode
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_MachineDescription", DomainFieldType.String)]
      public string MachineDescription
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_MachineGroup", DomainFieldType.String)]
      public string MachineGroup
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("Media Board", DomainFieldType.String)]
      public string MediaBoard
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_MemoryCardEnabled", "S_Config_Settings_MemoryCardEnabled_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool MemoryCardEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_MinimumFileSizeInKB", "S_Config_Settings_MinimumFileSizeInKB_Help", DomainFieldType.Int32), DefaultValue(0)]
      public int MinimumFileSizeInKB
      {
         get;
         set;
      }

      /// <summary>
      /// Kept in the database Settings record through LoadDatabaseSettings and
      /// SaveDatabaseSettings. On AlviVik, at least 1 is stored.
      /// </summary>
      [DomainField("S_Config_Settings_NumberOfDaysBeforeOrdersElimination", "S_Config_Settings_NumberOfDaysBeforeOrdersElimination_Help", DomainFieldType.Int32), ComponentModel.Ignore]
      public int NumberOfDaysBeforeOrdersElimination
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed day count, copied next to the order elimination delays.
      /// </summary>
      [DomainField("Elimina le sessioni di caricamento dopo i seguenti giorni", DomainFieldType.Int32), ComponentModel.Ignore]
      public int NumberOfDaysBeforePhotoAcquisitionsElimination
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_NumberOfDaysBeforeSolnovexOrdersElimination", DomainFieldType.Int32), ComponentModel.Ignore]
      public int NumberOfDaysBeforeSolnovexOrdersElimination
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed. Upgrade sets it to 15 on IsCalmeLioGDO systems below version 3.
      /// </summary>
      [DomainField("S_Config_Settings_NumberOfMinutsBeforeOrdersAutoUpload", "S_Config_Settings_NumberOfMinutsBeforeOrdersAutoUpload_Help", DomainFieldType.Int32), ComponentModel.Ignore]
      public int NumberOfMinutsBeforeOrdersAutoUpload
      {
         get;
         set;
      }

      [DomainField("S_PhotoSources_OnlineFileTransfer", DomainFieldType.Boolean, FeatureName = "OnlineFileTransfer"), DefaultValue(false)]
      public bool OnlineFileTransfer
      {
         get;
         set;
      }

      [DefaultValue(false)]
      public bool OperatorCanOpenOrders
      {
         get;
         set;
      }

      [DefaultValue(false)]
      public bool OperatorCanSetUpProductPrices
      {
         get;
         set;
      }

      /// <summary>
      /// Carries no attributes. Upgrade stores a Hash() result here on IsCalmeLioGDO systems below
      /// version 3.
      /// </summary>
      public string OperatorPassword
      {
         get;
         set;
      }

      /// <summary>
      /// The setter raises FieldsChanged, because many visibility rules in IsFieldVisible and the
      /// SumUpParametersVisible test depend on this mode.
      /// </summary>
      [DefaultValue(OrderConfirmationMode.None), DomainField("S_Config_Settings_OrderConfirmationMode", "S_Config_Settings_OrderConfirmationMode_Help", DomainFieldType.ProcessConfirmationMode)]
      public OrderConfirmationMode OrderConfirmationMode
      {
         get
         {
            return _orderConfirmationMode;
         }

         set
         {
            _orderConfirmationMode = value;
            // Any mode other than Password discards the confirmation password, including one just
            // loaded. Reload switches back to Password if a password is still present afterwards.
            // So the order in which these two values are assigned decides whether the password
            // survives.
            if (value != OrderConfirmationMode.Password)
            {
               ProcessConfirmationPassword = String.Empty;
            }
            OnFieldsChanged();
         }
      }

      [DomainField("S_Config_Settings_OrderMaxNumberOfPrints", "S_Config_Settings_OrderMaxNumberOfPrints_Help", DomainFieldType.Int32)]
      public int OrderMaxNumberOfPrints
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_OrderMaxPrice", "S_Config_Settings_OrderMaxPrice_Help", DomainFieldType.Decimal)]
      public decimal OrderMaxPrice
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_OrderMinPrice", "S_Config_Settings_OrderMinPrice_Help", DomainFieldType.Decimal)]
      public decimal OrderMinPrice
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_OrderProcessedMessage", DomainFieldType.Text)]
      public string OrderProcessedMessage
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed choice, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Config_Settings_PassportPhotosDefault", DomainFieldType.PassportPhotosDefault)]
      public string PassportPhotosDefault
      {
         get;
         set;
      }

      /// <summary>
      /// Never shown in the settings form. Any content turns AlviVikOneScreen on.
      /// </summary>
      [DomainField("S_Config_Settings_PassportPhotosHotFolder", DomainFieldType.Directory), DefaultValue("")]
      public string PassportPhotosHotFolder
      {
         get;
         set;
      }

      [DefaultValue(PhotoSortingStrategy.ReverseOrder), DomainField("S_Config_Settings_PhotoSortingStrategy", DomainFieldType.PhotoSortingStrategy)]
      public PhotoSortingStrategy PhotoSortingStrategy
      {
         get;
         set;
      }
      /// <summary>
      /// Shares the FeatureName PJP with RotateAllPhotosHorizontallyAfterLoading, and carries
      /// RequiresReboot.
      /// </summary>
      [DefaultValue(false), DomainField("S_Config_Settings_PJP", DomainFieldType.Boolean, FeatureName = "PJP", RequiresReboot = true)]
      public bool PJP
      {
         get;
         set;
      }

      /// <summary>
      /// EnsureSolnovexMachineData fills this only when it is empty. GetSolnovexStoreId passes it
      /// into the SolnovexStoreId it builds.
      /// </summary>
      [ComponentModel.Encrypted]
      public string SolnovexMacAddress
      {
         get;
         set;
      }

      [DefaultValue(SolnovexOrderReleaseMode.VerifyPayment), DomainField("S_Config_Settings_SolnovexOrderReleaseMode", DomainFieldType.SolnovexOrderReleaseMode)]
      public SolnovexOrderReleaseMode SolnovexOrderReleaseMode
      {
         get;
         set;
      }

      public string SolnovexSettingsHash
      {
         get
         {
            // The store ID and downloader key go through StringUtils.OrDefault with an empty
            // fallback, and string.Join writes a null token as empty. The hash therefore changes
            // whenever any of the three values changes. Example: ID "12", key "" and token "t"
            // hash the text "12,,t".
            return StringUtils.Hash(string.Join(",", StringUtils.OrDefault(SolnovexStoreId, ""), StringUtils.OrDefault(SolnovexStoreDownloaderKey, ""), SolnovexToken));
         }
      }

      /// <summary>
      /// Filled by EnsureSolnovexMachineData from the license manager's computer code only while it
      /// is empty, then passed into SolnovexStoreId.
      /// </summary>
      [ComponentModel.Encrypted]
      public string SolnovexSoftwareLicense
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("Store Downloader Key", DomainFieldType.String), ComponentModel.Encrypted]
      public string SolnovexStoreDownloaderKey
      {
         get;
         set;
      }

      /// <summary>
      /// Must be non-empty for IsSolnovexConfigured, and must also parse as an int for
      /// GetSolnovexStoreId to return a value.
      /// </summary>
      [DomainField("Store ID", DomainFieldType.String), DefaultValue(""), ComponentModel.Encrypted]
      public string SolnovexStoreId
      {
         get;
         set;
      }

      [DomainField("S_Texts_Barcode", DomainFieldType.Boolean), DefaultValue(false)]
      public bool SolnovexSupportsBarcode
      {
         get;
         set;
      }

      [DomainField("S_Text_OrderCode", DomainFieldType.Boolean), DefaultValue(true)]
      public bool SolnovexSupportsOrderCode
      {
         get;
         set;
      }

      [DomainField("S_Texts_Password", DomainFieldType.Boolean), DefaultValue(true)]
      public bool SolnovexSupportsPassword
      {
         get;
         set;
      }

      [DefaultValue(""), ComponentModel.Encrypted, DomainField("Token", DomainFieldType.String)]
      public string SolnovexToken
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Texts_Printer", DomainFieldType.PrinterName)]
      public string SolnovexUnlockOrderReceiptPrinter
      {
         get;
         set;
      }

      public string SolnovexValidTokenConnectionCalledHash
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Config_Settings_PrintOrderEnvelope", DomainFieldType.Boolean)]
      public bool PrintOrderEnvelope
      {
         get;
         set;
      }

      [DomainField("A4", "", DomainFieldType.Boolean), DefaultValue(true)]
      public bool PrintOrderEnvelopeA4
      {
         get;
         set;
      }

      /// <summary>
      /// IsFieldVisible hides this field on PrintTool-family products and shows it everywhere else.
      /// </summary>
      [DomainField("S_Config_Settings_PrintOrderEnvelopeForSelvaLorOrders", DomainFieldType.Boolean, ImplementationDate = "2019-04"), DefaultValue(false)]
      public bool PrintOrderEnvelopeForSelvaLorOrders
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
      public bool PrintSolnovexUnlockOrderReceipt
      {
         get;
         set;
      }

      [DefaultValue(PrintProductChangingMode.AllProducts), DomainField("S_Config_Settings_PrintProductChangingMode", "S_Config_Settings_PrintProductChangingMode_Help", DomainFieldType.PrintProductChangingMode)]
      public PrintProductChangingMode PrintProductChangingMode
      {
         get;
         set;
      }

      /// <summary>
      /// The setter raises FieldsChanged, because IsFieldVisible shows
      /// CanAddMoreProductsInPhotoSelection only in SubcategoriesProductsAndPrints mode. Upgrade
      /// sets that mode on IsCalmeLioGDO systems with older files.
      /// </summary>
      [DomainField("S_Config_Settings_PrintProductSelectionMode", "S_Config_Settings_PrintProductSelectionMode_Help", DomainFieldType.PrintProductSelectionMode), DefaultValue(PrintProductSelectionMode.PhotosSubcategoriesAndPrints)]
      public PrintProductSelectionMode PrintProductSelectionMode
      {
         get
         {
            return _printProductSelectionMode;
         }

         set
         {
            _printProductSelectionMode = value;
            OnFieldsChanged();
         }
      }

      /// <summary>
      /// When this or PrintShopReceipt is true, Validate requires a non-empty ReceiptPrinter.
      /// </summary>
      [DomainField("S_Config_Settings_PrintReceipt", "S_Config_Settings_PrintReceipt_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool PrintReceipt
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_PrintReceiptOnProcessConfirmation", "S_Config_Settings_PrintReceiptOnProcessConfirmation_Help", DomainFieldType.Boolean)]
      public bool PrintReceiptOnProcessConfirmation
      {
         get;
         set;
      }
      [DefaultValue(false), DomainField("S_Config_Settings_PrintShopReceipt", "S_Config_Settings_PrintShopReceipt_Help", DomainFieldType.Boolean)]
      public bool PrintShopReceipt
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_PrintUnlockOrderReceipt", "S_Config_Settings_PrintUnlockOrderReceipt_Help", DomainFieldType.Boolean)]
      public bool PrintUnlockOrderReceipt
      {
         get;
         set;
      }

      /// <summary>
      /// Validate requires this when the confirmation mode is ByOperator or ByBarcode.
      /// IsFieldVisible also shows it for ByCreditCard, where it is not required.
      /// </summary>
      [DefaultValue("0000"), DomainField("S_Config_Settings_ProcessConfirmationPassword", DomainFieldType.String)]
      public string ProcessConfirmationByOperatorPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ProcessConfirmationCustomText", "S_Config_Settings_ProcessConfirmationCustomText_Help", DomainFieldType.Text)]
      public string ProcessConfirmationCustomText
      {
         get;
         set;
      }
      /// <summary>
      /// Validate requires this in Password mode. The OrderConfirmationMode setter clears it for
      /// every other mode, and Reload switches the mode to Password when it is non-empty.
      /// </summary>
      [DomainField("S_Config_Settings_ProcessConfirmationPassword", "S_Config_Settings_ProcessConfirmationPassword_Help", DomainFieldType.String)]
      public string ProcessConfirmationPassword
      {
         get;
         set;
      }

      /// <summary>
      /// IsFieldVisible shows this only in Password and Keypress modes.
      /// </summary>
      [DefaultValue(0), DomainField("S_Config_Settings_ProcessConfirmationTimeoutInMinutes", "S_Config_Settings_ProcessConfirmationTimeoutInMinutes_Help", DomainFieldType.Int32)]
      public int ProcessConfirmationTimeoutInMinutes
      {
         get;
         set;
      }

      [DefaultValue(ProductNameUnitOfMeasure.Centimeters), DomainField("S_Config_Settings_ProductNameUnitOfMeasure", DomainFieldType.ProductNameUnitOfMeasure)]
      public ProductNameUnitOfMeasure ProductNameUnitOfMeasure
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [DomainField("S_Config_Settings_ProductPriceVisualizationMode", "S_Config_Settings_ProductPriceVisualizationMode_Help", DomainFieldType.ProductPriceVisualizationMode), ComponentModel.Ignore]
      public ProductPriceVisualizationMode ProductPriceVisualizationMode
      {
         get;
         set;
      }

      /// <summary>
      /// Comma-separated list read by HasProgramTag and IsPelrilor.
      /// </summary>
      [DefaultValue(""), DomainField("S_Config_Settings_ProgramTags", DomainFieldType.String, RequiresReboot = true)]
      public string ProgramTags
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ProtectedPhotoSourcesPassword", "S_Config_Settings_ProtectedPhotoSourcesPassword_Help", DomainFieldType.String), DefaultValue("")]
      public string ProtectedPhotoSourcesPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ProtectInternalData", DomainFieldType.Boolean, RequiresReboot = true), DefaultValue(true)]
      public bool ProtectInternalData
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ProxyPassword", DomainFieldType.String)]
      public string ProxyPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ProxyUserName", DomainFieldType.String, RequiresReboot = true)]
      public string ProxyUserName
      {
         get;
         set;
      }

      /// <summary>
      /// The three receipt size fields are shown only when ReceiptPrinterType is WindowsPrinter and
      /// the Windows printer type in use is Custom.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptAdditionalBottomMarginInMm", DomainFieldType.Int32), DefaultValue(20)]
      public int ReceiptAdditionalBottomMarginInMm
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ReceiptDescriptionLine1", "S_Config_Settings_ReceiptDescriptionLine1_Help", DomainFieldType.String), DefaultValue("")]
      public string ReceiptDescriptionLine1
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptDescriptionLine2", "S_Config_Settings_ReceiptDescriptionLine2_Help", DomainFieldType.String), DefaultValue("")]
      public string ReceiptDescriptionLine2
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ReceiptEanCodes", DomainFieldType.Boolean), DefaultValue(true)]
      public bool ReceiptEanCodes
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptFooter", "S_Config_Settings_ReceiptFooter_Help", DomainFieldType.String), DefaultValue("")]
      public string ReceiptFooter
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptFooter2", DomainFieldType.String, IxvonoOnly = true), DefaultValue("")]
      public string ReceiptFooter2
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptGS1DataMatrix", DomainFieldType.Boolean), DefaultValue(false)]
      public bool ReceiptGS1DataMatrix
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptGS1DataMatrix91", DomainFieldType.String), DefaultValue("")]
      public string ReceiptGS1DataMatrix91
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptLanguage", DomainFieldType.ReceiptLanguage), DefaultValue("it")]
      public string ReceiptLanguage
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_Logo", DomainFieldType.ReceiptLogo)]
      public string ReceiptLogo
      {
         get;
         set;
      }

      [DefaultValue(8), DomainField("S_Config_Settings_ReceiptMarginInMm", DomainFieldType.Int32)]
      public int ReceiptMarginInMm
      {
         get;
         set;
      }

      [DefaultValue(80), DomainField("S_Config_Settings_ReceiptMaxWidthInMm", DomainFieldType.Int32)]
      public int ReceiptMaxWidthInMm
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptMessage", DomainFieldType.Text), DefaultValue("")]
      public string ReceiptMessage
      {
         get;
         set;
      }

      /// <summary>
      /// The host and the port below are shown only when ReceiptPrinterType is NetworkPrinter.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptNetworkPrinterHost", DomainFieldType.String), DefaultValue("192.168.1.87")]
      public string ReceiptNetworkPrinterHost
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptNetworkPrinterPort", DomainFieldType.Int32), DefaultValue(9100)]
      public int ReceiptNetworkPrinterPort
      {
         get;
         set;
      }

      /// <summary>
      /// Holds either a printer name or one of the special names that ReceiptPrinterType maps. The
      /// setter raises FieldsChanged because several receipt fields depend on it. Upgrade clears
      /// any name starting with "Custom " on IxvonoQuickLab systems with older files.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptPrinter", "S_Config_Settings_ReceiptPrinter_Help", DomainFieldType.ReceiptPrinter), DefaultValue("")]
      public string ReceiptPrinter
      {
         get
         {
            return _receiptPrinter;
         }
         set
         {
            this._receiptPrinter = value;
            this.OnFieldsChanged();
         }
      }
      public ReceiptPrinterType ReceiptPrinterType
      {
         get
         {
            // Maps fixed names to printer kinds. "Server" gives Server, "80 Thermal Printer" gives
            // NetworkPrinter, the two Custom ESC-POS names and "Zebra LP 2824" give SerialPort,
            // and "" gives None. Any other text is treated as a Windows printer name.
            switch (ReceiptPrinter)
            {
               case "Server":
                  return ReceiptPrinterType.Server;

               case "80 Thermal Printer":
                  return ReceiptPrinterType.NetworkPrinter;

               case "Custom ESC-POS":
               case "Custom ESC-POS 2":
               case "Zebra LP 2824":
                  return ReceiptPrinterType.SerialPort;

               case "":
                  return ReceiptPrinterType.None;
            }

            // A null ReceiptPrinter matches no case, because case "" compares against the empty
            // string, so it also ends here and yields WindowsPrinter.
            return ReceiptPrinterType.WindowsPrinter;
         }
      }

      [DomainField("S_Config_Settings_ReceiptQRCode", DomainFieldType.Boolean), DefaultValue(false)]
      public bool ReceiptQRCode
      {
         get;
         set;
      }

      /// <summary>
      /// Shown only when ReceiptPrinterType is WindowsPrinter and the Windows printer type in use
      /// is RTF.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptRtfMargin", "S_Config_Settings_ReceiptRtfMargin_Help", DomainFieldType.Int32), DefaultValue(10)]
      public int ReceiptRtfMargin
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ReceiptRtfPadding", "", DomainFieldType.Int32), DefaultValue(0)]
      public int ReceiptRtfPadding
      {
         get;
         set;
      }

      /// <summary>
      /// The baud rate and port name are shown only for the SerialPort printer type.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptSerialPortBaudRate", "S_Config_Settings_ReceiptSerialPortBaudRate_Help", DomainFieldType.Int32), DefaultValue(9600)]
      public int ReceiptSerialPortBaudRate
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptSerialPortName", "S_Config_Settings_ReceiptSerialPortName_Help", DomainFieldType.String), DefaultValue("COM1")]
      public string ReceiptSerialPortName
      {
         get;
         set;
      }

      /// <summary>
      /// Shown only when ReceiptPrinterType is Server.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptServerName", DomainFieldType.String), DefaultValue("")]
      public string ReceiptServerName
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ReceiptTitle", "S_Config_Settings_ReceiptTitle_Help", DomainFieldType.String), DefaultValue("")]
      public string ReceiptTitle
      {
         get;
         set;
      }

      /// <summary>
      /// The setter raises FieldsChanged. IsFieldVisible passes this, together with ReceiptPrinter,
      /// to GetReceiptWindowsPrinterTypeToUse and compares the result with Custom and RTF.
      /// </summary>
      [DomainField("S_Config_Settings_ReceiptWindowsPrinterType", DomainFieldType.ReceiptWindowsPrinterType), DefaultValue(ReceiptWindowsPrinterType.Regular)]
      public ReceiptWindowsPrinterType ReceiptWindowsPrinterType
      {
         get
         {
            return _receiptWindowsPrinterType;
         }
         set
         {
            this._receiptWindowsPrinterType = value;
            this.OnFieldsChanged();
         }
      }

      /// <summary>
      /// Found by name in GetCorrectionStep through reflection, like the other CorrectionStep
      /// properties.
      /// </summary>
      [DomainField("S_Controls_EditPhotoEffects_Red", DomainFieldType.Int32), DefaultValue(0)]
      public int RedCorrectionStep
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_RemainingPrintsWarningLevel", DomainFieldType.Int32), DefaultValue(0)]
      public int RemainingPrintsWarningLevel
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_RemoteConfigurationCode", DomainFieldType.String), DefaultValue("")]
      public string RemoteConfigurationCode
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_Repository", DomainFieldType.Directory)]
      public string Repository
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed flag, copied by LoadDatabaseSettings and SaveDatabaseSettings.
      /// </summary>
      [DomainField("S_Config_Settings_RequiresManualConfirmationBeforeOrderTransfer", "S_Config_Settings_RequiresManualConfirmationBeforeOrderTransfer_Help", DomainFieldType.Boolean), ComponentModel.Ignore]
      public bool RequiresManualConfirmationBeforeOrderTransfer
      {
         get;
         set;
      }

      /// <summary>
      /// This flag, RequiresProcessConfirmationOnLocalPrinters, PrintReceiptOnProcessConfirmation
      /// and RequiresProcessConfirmationOnPriceOrAbove are shown only in Password and Keypress
      /// modes.
      /// </summary>
      [DomainField("S_Config_Settings_RequiresProcessConfirmationOnBurnOperations", "S_Config_Settings_RequiresProcessConfirmationOnBurnOperations_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool RequiresProcessConfirmationOnBurnOperations
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_RequiresProcessConfirmationOnLocalPrinters", "S_Config_Settings_RequiresProcessConfirmationOnLocalPrinters_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool RequiresProcessConfirmationOnLocalPrinters
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_RequiresProcessConfirmationOnPriceOrAbove", "S_Config_Settings_RequiresProcessConfirmationOnPriceOrAbove_Help", DomainFieldType.Decimal)]
      public decimal RequiresProcessConfirmationOnPriceOrAbove
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_RestartTime", DomainFieldType.Time)]
      public string RestartTime
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("S_Config_Settings_RotateAllPhotosHorizontallyAfterLoading", DomainFieldType.Boolean, FeatureName = "PJP")]
      public bool RotateAllPhotosHorizontallyAfterLoading
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_RunAsWindowsShell", DomainFieldType.Boolean), DefaultValue(false)]
      public bool RunAsWindowsShell
      {
         get;
         set;
      }

      [DefaultValue(AppRunMode.Manual), DomainField("S_Config_Settings_RunMode", "S_Config_Settings_RunMode_Help", DomainFieldType.AppRunMode)]
      public AppRunMode RunMode
      {
         get;
         set;
      }

      /// <summary>
      /// Found by name in GetCorrectionStep through reflection.
      /// </summary>
      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Saturation", DomainFieldType.Int32)]
      public int SaturationCorrectionStep
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SaveChangesOnEventPhotosAfterEachOrder", "S_Config_Settings_SaveChangesOnEventPhotosAfterEachOrder_Help", DomainFieldType.Boolean)]
      public bool SaveChangesOnEventPhotosAfterEachOrder
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SaveReceiptsInThisDirectory", DomainFieldType.Directory)]
      public string SaveReceiptsInThisDirectory
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SaveXmlReceiptsInThisDirectory", DomainFieldType.Directory)]
      public string SaveXmlReceiptsInThisDirectory
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ScannerHotFolder", DomainFieldType.Directory, ImplementationDate = "2019-03"), DefaultValue("")]
      public string ScannerHotFolder
      {
         get;
         set;
      }

      [DomainField("S_PhotoSources_SelectDirectory", DomainFieldType.Boolean), DefaultValue(false)]
      public bool SelectDirectoryPhotoSourceEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SelectFitOrFill", "S_Config_Settings_SelectFitOrFill_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool SelectFitOrFill
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_SelectPhotosColumns", DomainFieldType.Int32)]
      public int SelectPhotosColumns
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SelectPhotosRows", DomainFieldType.Int32)]
      public int SelectPhotosRows
      {
         get;
         set;
      }
      /// <summary>
      /// The SendAndPrintMode fields are shown only while KioskMode is SendAndPrint. ResetKioskMode
      /// restores each of them to the value it assigns.
      /// </summary>
      [DomainField("S_Views_SelectFitOrFill_FillImages", DomainFieldType.Boolean), DefaultValue(true)]
      public bool SendAndPrintModeApplyCrop
      {
         get;
         set;
      }
      [DomainField("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.IxvonoPartialMattePaperType), DefaultValue(PartialMattePaperType.No)]
      public PartialMattePaperType SendAndPrintModePartialMattePaperType
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SendAndPrintModePhotoSource", DomainFieldType.SendAndPrintModePhotoSource), DefaultValue(SendAndPrintModePhotoSource.WiFiWithoutApp)]
      public SendAndPrintModePhotoSource SendAndPrintModePhotoSource
      {
         get;
         set;
      }

      /// <summary>
      /// Validate reports S_Messages_PleaseVerifyTheInput when KioskMode is SendAndPrint and this
      /// is empty.
      /// </summary>
      [DomainField("S_Config_Products_SingularName", DomainFieldType.ProductName)]
      public string SendAndPrintModeProduct
      {
         get;
         set;
      }

      [DefaultValue(ProductPaperType.Classic), DomainField("S_Config_Products_ProductPaperType", DomainFieldType.ProductPaperType)]
      public ProductPaperType SendAndPrintModeProductPaperType
      {
         get;
         set;
      }

      [DomainField("S_Texts_Quantity", DomainFieldType.Int32), DefaultValue(1)]
      public int SendAndPrintModeQuantity
      {
         get;
         set;
      }

      /// <summary>
      /// The e-mail flags and prices for passport photos, both normal and biometric, are copied to
      /// and from the database Settings record.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
      public bool SendBioPassportPhotosViaEmailEnabled
      {
         get;
         set;
      }

      [DomainField("S_Texts_Price", DomainFieldType.Decimal), ComponentModel.Ignore]
      public decimal SendBioPassportPhotosViaEmailPrice
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
      public bool SendPassportPhotosViaEmailEnabled
      {
         get;
         set;
      }

      [DomainField("S_Texts_Price", DomainFieldType.Decimal), ComponentModel.Ignore]
      public decimal SendPassportPhotosViaEmailPrice
      {
         get;
         set;
      }

      /// <summary>
      /// Session through which LoadDatabaseSettings and SaveDatabaseSettings fetch the Settings
      /// record. It has to be assigned before either of them is called.
      /// </summary>
      public DevExpress.Xpo.Session Session
      {
         get;
         set;
      }

      /// <summary>
      /// Found by name in GetCorrectionStep through reflection.
      /// </summary>
      [DefaultValue(0), DomainField("S_Controls_EditPhotoEffects_Sharpen", DomainFieldType.Int32)]
      public int SharpenCorrectionStep
      {
         get;
         set;
      }

      /// <summary>
      /// The shop name, address lines, phone, e-mail and logo are all copied to and from the
      /// database Settings record.
      /// </summary>
      [DomainField("S_CardTexts_AddressLine1", DomainFieldType.String)]
      public string ShopAddressLine1
      {
         get;
         set;
      }

      [DomainField("S_CardTexts_AddressLine2", DomainFieldType.String)]
      public string ShopAddressLine2
      {
         get;
         set;
      }

      [DomainField("S_Views_EndUserInformation_EndUserEmail", DomainFieldType.String)]
      public string ShopEmail
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_Logo", DomainFieldType.Logo)]
      public string ShopLogo
      {
         get;
         set;
      }
      [DomainField("S_Texts_Name", DomainFieldType.String)]
      public string ShopName
      {
         get;
         set;
      }

      [DomainField("S_CardTexts_Telephone", DomainFieldType.String)]
      public string ShopPhone
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowCursor", "S_Config_Settings_ShowCursor_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool ShowCursor
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowFileNames", "S_Config_Settings_ShowFileNames_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool ShowFileNames
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowPixelInfo", DomainFieldType.Boolean), DefaultValue(false)]
      public bool ShowPixelInfo
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ShowPriceList", DomainFieldType.Boolean), DefaultValue(false)]
      public bool ShowPriceList
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowRatioHints", "S_Config_Settings_ShowRatioHints_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool ShowRatioHints
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowRawFiles", "S_Config_Settings_ShowRawFiles_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool ShowRawFiles
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowSubtotal", "S_Config_Settings_ShowSubtotal_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool ShowSubtotal
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShowTakenDates", DomainFieldType.Boolean, ImplementationDate = "2020-01"), DefaultValue(false)]
      public bool ShowTakenDates
      {
         get;
         set;
      }

      /// <summary>
      /// GetShutdownTimeAsString returns this only for a DayOfWeek value outside Sunday to
      /// Saturday. Each real day returns its own property below, even when that property is empty.
      /// </summary>
      [DomainField("S_Config_Settings_ShutdownTime", "S_Config_Settings_ShutdownTime_Help", DomainFieldType.Time)]
      public string ShutdownTime
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShutdownTimeOnFriday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnFriday
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_ShutdownTimeOnMonday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnMonday
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShutdownTimeOnSaturday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnSaturday
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShutdownTimeOnSunday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnSunday
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShutdownTimeOnThursday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnThursday
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShutdownTimeOnTuesday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnTuesday
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_ShutdownTimeOnWednesday", "S_Config_Settings_ShutdownTimePerDay_Help", DomainFieldType.Time)]
      public string ShutdownTimeOnWednesday
      {
         get;
         set;
      }
      [DomainField("AirPrint Wi-Fi Name", DomainFieldType.String), DefaultValue("")]
      public string QualanexAirPrintWiFiName
      {
         get;
         set;
      }

      [DomainField("Qualanex App Ordner", DomainFieldType.Directory), DefaultValue("C:\\pic2kiosk")]
      public string QualanexAppHotFolder
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("Qualanex App Gerat name", DomainFieldType.String)]
      public string QualanexAppKioskName
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("Qualanex App Enabled", DomainFieldType.Boolean)]
      public bool QualanexWiFiAppsEnabled
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("Wi-Fi Without App", DomainFieldType.Boolean)]
      public bool QualanexWiFiEnabled
      {
         get;
         set;
      }

      [DefaultValue("KioskAppNetwork"), DomainField("Qualanex App Wi-Fi Name", DomainFieldType.String)]
      public string QualanexWiFiName
      {
         get;
         set;
      }

      /// <summary>
      /// ResetKioskMode empties this. It shares its label key with EventModeSimplifiedPhotoSources,
      /// but only the Event-mode copy is read by HasSinglePhotoSource.
      /// </summary>
      [DefaultValue(""), DomainField("S_Config_Settings_SimplifiedPhotoSources", DomainFieldType.SimplifiedPhotoSources, ImplementationDate = "2020-03")]
      public string SimplifiedPhotoSources
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Config_Settings_Language", DomainFieldType.Language)]
      public string SingleLanguage
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_Skin", DomainFieldType.SkinName, RequiresReboot = true)]
      public string Skin
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets this to true on every product whose file is older than that step.
      /// </summary>
      [DomainField("S_Texts_Barcode", DomainFieldType.Boolean)]
      public bool SLServerSupportsBarcode
      {
         get;
         set;
      }

      /// <summary>
      /// When true, SumUpParametersVisible returns true whatever the confirmation mode is, and the
      /// setter raises FieldsChanged so the SumUp fields can appear.
      /// </summary>
      [DomainField("S_Config_Settings_SLServerUnlockModeSupportsCreditCard", DomainFieldType.Boolean)]
      public bool SLServerSupportsCreditCard
      {
         get
         {
            return slServerSupportsCreditCard;
         }

         set
         {
            slServerSupportsCreditCard = value;
            OnFieldsChanged();
         }
      }

      /// <summary>
      /// Shown only in SLServer mode. Together with that mode, the value Local makes
      /// SumUpParametersVisible true.
      /// </summary>
      [DomainField("S_Config_Settings_SLServerUnlockModeSupportsCreditCard", DomainFieldType.SLServerUnlockModeSupportsCreditCardMode)]
      public SLServerUnlockModeSupportsCreditCardMode SLServerUnlockModeSupportsCreditCard
      {
         get
         {
            return slServerUnlockModeSupportsCreditCard;
         }
         set
         {
            slServerUnlockModeSupportsCreditCard = value;
            OnFieldsChanged();
         }
      }
      [DomainField("S_Config_Settings_SmartphoneCablesEnabled", DomainFieldType.Boolean), DefaultValue(true)]
      public bool SmartphoneCablesEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SmartphoneSuggestionTimeout", DomainFieldType.Int32), DefaultValue(35)]
      public int SmartphoneSuggestionTimeout
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SocialNetworksEnabled", "S_Config_Settings_SocialNetworksEnabled_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool SocialNetworksEnabled
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_SoftwareUpdateLabel", DomainFieldType.String), DefaultValue("")]
      public string SoftwareUpdateLabel
      {
         get;
         set;
      }

      [DomainField("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.IxvonoPartialMattePaperType), DefaultValue(PartialMattePaperType.No)]
      public PartialMattePaperType StandardModePartialMattePaperType
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("Client Id", DomainFieldType.String)]
      public string SumUpClientId
      {
         get;
         set;
      }

      [DomainField("Client Secret", DomainFieldType.String), ComponentModel.Ignore]
      public string SumUpClientSecret
      {
         get;
         set;
      }

      /// <summary>
      /// Zero means no upper limit in IsInSumUpPriceRange. Any other value is an inclusive maximum.
      /// </summary>
      [DomainField("S_Config_Settings_SumUpOrderMaxPrice", DomainFieldType.Decimal)]
      public decimal SumUpOrderMaxPrice
      {
         get;
         set;
      }

      /// <summary>
      /// IsInSumUpPriceRange treats anything below 1 as 1. Upgrade sets this to 5 on every product
      /// whose file is older than that step.
      /// </summary>
      [DomainField("S_Config_Settings_SumUpOrderMinPrice", DomainFieldType.Decimal)]
      public decimal SumUpOrderMinPrice
      {
         get;
         set;
      }

      /// <summary>
      /// True in ByCreditCard mode, in SLServer mode with the unlock mode Local, or whenever
      /// SLServerSupportsCreditCard is set. Example: SLServer mode with a non-Local unlock mode and
      /// SLServerSupportsCreditCard false gives false. IsFieldVisible uses this for all eight SumUp
      /// fields.
      /// </summary>
      public bool SumUpParametersVisible
      {
         get
         {
            if (OrderConfirmationMode == OrderConfirmationMode.ByCreditCard)
            {
               return true;
            }
            if (OrderConfirmationMode == OrderConfirmationMode.SLServer && SLServerUnlockModeSupportsCreditCard == SLServerUnlockModeSupportsCreditCardMode.Local)
            {
               return true;
            }
            if (SLServerSupportsCreditCard)
            {
               return true;
            }
            return false;
         }
      }
      [DomainField("S_Texts_Password", DomainFieldType.Password), ComponentModel.Ignore]
      public string SumUpPassword
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SumUpPaymentErrorMessage", DomainFieldType.Text)]
      public string SumUpPaymentErrorMessage
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Texts_UserName", DomainFieldType.String)]
      public string SumUpUsername
      {
         get;
         set;
      }

      /// <summary>
      /// Has no storage of its own; it reads and writes VatRate. The SumUp field and VatRate
      /// therefore always show the same number, and only VatRate is copied to the database record.
      /// </summary>
      [DomainField("S_Config_Settings_VatRate", DomainFieldType.VatRate), ComponentModel.Ignore]
      public decimal SumUpVatRate
      {
         get
         {
            return this.VatRate;
         }

         set
         {
            this.VatRate = value;
         }
      }

      [DefaultValue(true), DomainField("S_Config_Settings_SupportsAddDateStamp", DomainFieldType.Boolean, FeatureName = "SupportsAddDateStamp")]
      public bool SupportsAddDateStamp
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_SupportsAutoCorrections", "S_Config_Settings_SupportsAutoCorrections_Help", DomainFieldType.Boolean)]
      public bool SupportsAutoCorrections
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_SupportsAutoCorrectionsForAll", DomainFieldType.Boolean, DiLandOnly = true)]
      public bool SupportsAutoCorrectionsForAll
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_SupportsEffects", "S_Config_Settings_SupportsEffects_Help", DomainFieldType.Boolean)]
      public bool SupportsEffects
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_SupportsFineRotation", "S_Config_Settings_SupportsFineRotation_Help", DomainFieldType.Boolean)]
      public bool SupportsFineRotation
      {
         get;
         set;
      }
      [DefaultValue(true), DomainField("S_Config_Settings_SupportsManualCorrections", "S_Config_Settings_SupportsManualCorrections_Help", DomainFieldType.Boolean)]
      public bool SupportsManualCorrections
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SupportsMultiLanguageConfiguration", "S_Config_Settings_SupportsMultiLanguageConfiguration_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool SupportsMultiLanguageConfiguration
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_SupportsOrderWithMoreThanOneOutputProfile", DomainFieldType.Boolean, ImplementationDate = "2018-04")]
      public bool SupportsOrderWithMoreThanOneOutputProfile
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SupportsOrderWithMoreThanOneProduct", DomainFieldType.Boolean, ImplementationDate = "2018-04"), DefaultValue(true)]
      public bool SupportsOrderWithMoreThanOneProduct
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_SupportsRedEyes", "S_Config_Settings_SupportsRedEyes_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool SupportsRedEyes
      {
         get;
         set;
      }
      [DefaultValue(true), DomainField("S_Config_Settings_SupportsTexts", DomainFieldType.Boolean)]
      public bool SupportsTexts
      {
         get;
         set;
      }

      [DomainField("Telegram", DomainFieldType.Boolean, FeatureName = "WhatsApp"), DefaultValue(false)]
      public bool TelegramEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// Loaded from and saved to the DefaultOutputProfileChannel of the database record's
      /// TicketProduct. Its setter raises PropertyChanged for "TicketChannel", not FieldsChanged.
      /// </summary>
      [DomainField("S_Config_Settings_TicketChannel", DomainFieldType.OutputProfileChannel), ComponentModel.Ignore]
      public OutputProfileChannel TicketChannel
      {
         get
         {
            return ticketChannel;
         }

         set
         {
            this.ticketChannel = value;
            this.OnPropertyChanged("TicketChannel");
         }
      }

      [DomainField("S_Config_Settings_Timeout", "S_Config_Settings_Timeout_Help", DomainFieldType.TimeoutType), DefaultValue(180)]
      public int Timeout
      {
         get;
         set;
      }

      /// <summary>
      /// The UKePassport enable flag, price, license code and template are database-backed. The
      /// license code maps to UKePassportLicenseCodeProtected on the record.
      /// </summary>
      [ComponentModel.Ignore, DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
      public bool UKePassportEnabled
      {
         get;
         set;
      }

      [DomainField("S_Texts_LicenseCode", DomainFieldType.String), ComponentModel.Ignore]
      public string UKePassportLicenseCode
      {
         get;
         set;
      }

      [ComponentModel.Ignore, DomainField("S_Texts_Price", DomainFieldType.Decimal)]
      public decimal UKePassportPrice
      {
         get;
         set;
      }

      /// <summary>
      /// LoadDatabaseSettings passes the stored template through StringUtils.OrDefault, with a
      /// fixed report file name as the fallback.
      /// </summary>
      [DomainField("S_Config_Settings_UKePassportTemplate", DomainFieldType.UKePassportTemplate), ComponentModel.Ignore]
      public string UKePassportTemplate
      {
         get;
         set;
      }

      /// <summary>
      /// This footer and UnlockOrderReceiptPrinter are shown in Password, ByBarcode and SLServer
      /// modes.
      /// </summary>
      [DefaultValue(""), DomainField("S_Config_Settings_UnlockOrderReceiptFooter", DomainFieldType.String)]
      public string UnlockOrderReceiptFooter
      {
         get;
         set;
      }

      [DefaultValue(""), DomainField("S_Config_Settings_UnlockOrderReceiptPrinter", DomainFieldType.PrinterName)]
      public string UnlockOrderReceiptPrinter
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_UpsellEnabled", DomainFieldType.Boolean), DefaultValue(false)]
      public bool UpsellEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_UsbDeviceEnabled", "S_Config_Settings_UsbDeviceEnabled_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool UsbDeviceEnabled
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets this to true on LanleDor-capable systems with older files.
      /// </summary>
      [DefaultValue(true), DomainField("Use Apple as WPD", DomainFieldType.Boolean)]
      public bool UseAppleDevicesAsWPD
      {
         get;
         set;
      }

      [DefaultValue(false), DomainField("S_Config_Settings_UseEmbeddedColorProfile", DomainFieldType.Boolean, ImplementationDate = "2020-03")]
      public bool UseEmbeddedColorProfile
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Bio_DarkGlasses", DomainFieldType.Boolean)]
      public bool ValidateBiometricPropertyDarkGlassesConfidence
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Bio_Glasses", DomainFieldType.Boolean)]
      public bool ValidateBiometricPropertyGlassesConfidence
      {
         get;
         set;
      }

      /// <summary>
      /// Database-backed rate. SumUpVatRate reads and writes this same value.
      /// </summary>
      [DomainField("S_Config_Settings_VatRate", DomainFieldType.VatRate), ComponentModel.Ignore]
      public decimal VatRate
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_Config_Settings_VerifyBurnOperations", DomainFieldType.Boolean)]
      public bool VerifyBurnOperations
      {
         get;
         set;
      }

      /// <summary>
      /// On IxvonoQuickLab, Upgrade first sets this to true and then to false for files older than
      /// both thresholds, so such a file ends with false.
      /// </summary>
      [DomainField("S_Config_Settings_VerifyIssuesOnConnectedPrinters", DomainFieldType.Boolean), DefaultValue(false)]
      public bool VerifyIssuesOnConnectedPrinters
      {
         get;
         set;
      }

      /// <summary>
      /// Version of the stored settings. Upgrade compares it with LatestVersion and sets it to
      /// LatestVersion before saving.
      /// </summary>
      public int Version
      {
         get;
         set;
      }

      /// <summary>
      /// Upgrade sets this to false on IsCalmeLioGDO systems below version 3.
      /// </summary>
      [DomainField("S_Config_Settings_WaitForPendingOperationsBeforeShutdown", "S_Config_Settings_WaitForPendingOperationsBeforeShutdown_Help", DomainFieldType.Boolean), DefaultValue(false)]
      public bool WaitForPendingOperationsBeforeShutdown
      {
         get;
         set;
      }

      [DomainField("WhatsApp", DomainFieldType.Boolean, FeatureName = "WhatsApp"), DefaultValue(false)]
      public bool WhatsAppEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_WhatsAppPhoneNumber", DomainFieldType.String, FeatureName = "WhatsApp"), DefaultValue("")]
      public string WhatsAppPhoneNumber
      {
         get;
         set;
      }

      [DomainField("Elimina dal dispositivo i file dopo l'importazione", DomainFieldType.Boolean)]
      public bool WiaAcquisitionDeleteFileAfterAcquisition
      {
         get;
         set;
      }

      [DomainField("Nome dispositivo WIA per importazione automatica", DomainFieldType.String)]
      public string WiaAcquisitionDeviceName
      {
         get;
         set;
      }

      [DomainField("Nome del gruppo", DomainFieldType.String)]
      public string WiaAcquisitionGroupName
      {
         get;
         set;
      }
      [DomainField("S_Config_Settings_WiaDeviceEnabled", "S_Config_Settings_WiaDeviceEnabled_Help", DomainFieldType.Boolean), DefaultValue(true)]
      public bool WiaDeviceEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_WiFiIpAddress", DomainFieldType.IPAddress), DefaultValue("")]
      public string WiFiIpAddress
      {
         get;
         set;
      }

      /// <summary>
      /// The setter raises FieldsChanged because WiFiName and WiFiPassword are shown only in Normal
      /// mode. Reload forces Normal on systems older than Windows Vista.
      /// </summary>
      [DefaultValue(WiFiMode.Normal), DomainField("S_Config_Settings_WiFiMode", "S_Config_Settings_WiFiMode_Help", DomainFieldType.WiFiMode)]
      public WiFiMode WiFiMode
      {
         get
         {
            return _wiFiMode;
         }

         set
         {
            _wiFiMode = value;
            OnFieldsChanged();
         }
      }
      /// <summary>
      /// Shown together with WiFiPassword only while WiFiMode is Normal.
      /// </summary>
      [DefaultValue(""), DomainField("S_Config_Settings_WiFiName", DomainFieldType.String)]
      public string WiFiName
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_WiFiPassword", DomainFieldType.String), DefaultValue("")]
      public string WiFiPassword
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("S_PhotoSources_WiFiWithApp", DomainFieldType.Boolean)]
      public bool WiFiWithAppEnabled
      {
         get;
         set;
      }

      [DefaultValue(true), DomainField("Windows Phone", DomainFieldType.Boolean)]
      public bool WindowsPhoneCablesEnabled
      {
         get;
         set;
      }

      [DomainField("S_Config_Settings_WindowsPhoneDeviceEnabled", DomainFieldType.Boolean), DefaultValue(true)]
      public bool WindowsPhoneDeviceEnabled
      {
         get;
         set;
      }
      #endregion

      #region Other Methods

      /// <summary>
      /// Fills in the Solnovex MAC address and licence code only while they are empty, so values
      /// already stored are kept.
      /// </summary>
      public void EnsureSolnovexMachineData()
      {
         // Both values later go into the SolnovexStoreId built by GetSolnovexStoreId.
         SolnovexMacAddress = StringUtils.OrDefault(SolnovexMacAddress, StringUtils.OrDefault(DiLandApp.Core.GetMacAddress(), ""));
         SolnovexSoftwareLicense = StringUtils.OrDefault(SolnovexSoftwareLicense, DiLandApp.Core.CreateLicenseManager().GetComputerCode());
      }

      /// <summary>
      /// Pulls the Event-mode quantities into range and applies the one-screen overrides. It
      /// changes values in memory only and does not call Save. Example: photo quantity 0, minimum
      /// -1 and maximum -5 become 1, 1 and 0.
      /// </summary>
      public void FixParameters()
      {
         EventModePhotoQuantity = Math.Max(1, EventModePhotoQuantity);
         EventModeMinQuantityPerProduct = Math.Max(1, EventModeMinQuantityPerProduct);
         EventModeMaxQuantityPerProduct = Math.Max(0, EventModeMaxQuantityPerProduct);
         // While the passport hot folder has content, the idle view and the order summary are both
         // switched off, whatever the file held.
         if (AlviVikOneScreen)
         {
            DisplayIdleView = false;
            DisplayOrderSummary = false;
         }
      }

      /// <summary>
      /// Scales a unit step of +1 or -1 by the configured step for that effect. Any other value is
      /// returned unchanged.
      /// </summary>
      public double GetCorrectionStep(ImageEffect effect, double value)
      {
         // Only exact ±1 inputs are scaled. Example: 0.5 and 2 pass straight through to the final
         // return.
         if (value == -1 || value == 1)
         {
            var name = effect.ToString() + "CorrectionStep";
            // Builds a property name such as BrightnessCorrectionStep from the effect's text. If
            // no public property has that name, the value is returned unchanged.
            var prop = GetType().GetProperty(name);
            if (prop != null)
            {
               // The property must be an int, as every CorrectionStep property here is. Another
               // type would make this cast throw.
               var v = (int)prop.GetValue(this, null);
               if (v > 0)
               {
                  // A positive per-effect step wins. Example: with SharpenCorrectionStep at 4, an
                  // input of -1 returns -4.
                  return value * v;
               }
               // A per-effect value of 0 or less falls back to DefaultCorrectionStep, floored at
               // 1. Example: 0 and 0 turn +1 into +1.
               return value * Math.Max(1, DefaultCorrectionStep);
            }
         }
         return value;
      }

      /// <summary>
      /// Converts LowQualityFactor to a multiplier: Low 0.4, Medium 0.8, High 1.
      /// </summary>
      public double GetLowQualityFactorInDecimal()
      {
         switch (LowQualityFactor)
         {
            case LowQualityFactor.Low:
               return 0.4;
            case LowQualityFactor.Medium:
               return 0.8;
            case LowQualityFactor.High:
               return 1;
         }
         // Reached for any enum value other than those three, and gives 0.
         return 0;
      }

      /// <summary>
      /// Returns null when no store ID is set or when it does not parse as an int. Otherwise it
      /// bundles the ID with the downloader key, token, MAC address and license.
      /// </summary>
      public SolnovexStoreId GetSolnovexStoreId()
      {
         if (!IsSolnovexConfigured)
         {
            return null;
         }
         int id;
         // Example: "42" gives 42, while "12a", an empty text or a number too large for an int
         // fails TryParse and gives null.
         if (int.TryParse(SolnovexStoreId, out id))
         {
            return new SolnovexStoreId(id, SolnovexStoreDownloaderKey, SolnovexToken, SolnovexMacAddress, SolnovexSoftwareLicense);
         }
         return null;
      }

      /// <summary>
      /// Maps each day to its own shutdown time property. An empty value for a day is returned as
      /// it is, without falling back to ShutdownTime.
      /// </summary>
      public string GetShutdownTimeAsString(DayOfWeek dayOfWeek)
      {
         switch (dayOfWeek)
         {
            case DayOfWeek.Sunday:
               return ShutdownTimeOnSunday;

            case DayOfWeek.Monday:
               return ShutdownTimeOnMonday;

            case DayOfWeek.Tuesday:
               return ShutdownTimeOnTuesday;

            case DayOfWeek.Wednesday:
               return ShutdownTimeOnWednesday;

            case DayOfWeek.Thursday:
               return ShutdownTimeOnThursday;

            case DayOfWeek.Friday:
               return ShutdownTimeOnFriday;

            case DayOfWeek.Saturday:
               return ShutdownTimeOnSaturday;
         }

         // Reached only for a DayOfWeek outside the seven named days.
         return ShutdownTime;
      }

      /// <summary>
      /// Tags are compared after lowercasing and splitting on commas, without trimming, so the tag
      /// passed in must be lowercase. Example: "Alpha,Valnetix" matches "valnetix", but "Alpha,
      /// Valnetix" does not.
      /// </summary>
      public bool HasProgramTag(string tag)
      {
         return ProgramTags.ToLower().Split(',').Contains(tag);
      }

      /// <summary>
      /// Returns whether the named field should be shown. The answer is based on the current modes,
      /// the receipt printer and system-wide settings. Any name not listed, including an unknown
      /// one, is visible.
      /// </summary>
      public bool IsFieldVisible(string field)
      {
         // Computed once before the switch, although only the receipt margin and RTF cases use it.
         var receiptPrinterType = DiLandApp.Core.GetReceiptWindowsPrinterTypeToUse(ReceiptPrinter, ReceiptWindowsPrinterType);
         switch (field)
         {
            // This field is always hidden here. Its content still drives AlviVikOneScreen.
            case "PassportPhotosHotFolder":
               return false;
            case "ANTSUserName":
            case "ANTSPassword":
               return ANTSService == ValnoRa.DiLand.Library.Domain.ANTSService.PriroTiaSiWeb;
            case "ANTSv2UserName":
            case "ANTSv2Password":
               return ANTSService == ValnoRa.DiLand.Library.Domain.ANTSService.PriroTiaSiWebv2;
            case "ANTSFNPStationCode":
            case "ANTSFNPToken":
               return ANTSService == ValnoRa.DiLand.Library.Domain.ANTSService.Fnp;
            case "ANTSFNPv2_UserName":
            case "ANTSFNPv2_Password":
            case "ANTSFNPv2_StationCode":
               return ANTSService == ValnoRa.DiLand.Library.Domain.ANTSService.Fnpv2;
            case "HasToPingAndUploadStats":
               // Shown only on PrintTool-family products and hidden on all others.
               return DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct;
            case "PrintOrderEnvelopeForSelvaLorOrders":
               if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
               {
                  return false;
               }
               // Leaves the switch and reaches the final return true, so this field is visible on
               // every product outside the PrintTool family.
               break;
            case "Skin":
               // Shown only when the skins directory contains at least one subdirectory.
               return DiLandApp.Core.FileSystemEntries.SkinsDirectory.GetDirectories("*").Count > 0;
            case "CurrentCulture":
               // Hidden whenever the system settings force a culture.
               return DiLandApp.Core.SystemSettings.ForceToThisCulture.IsNullOrEmpty();
            // Never shown on Qualanex. Elsewhere it is shown only in
            // SubcategoriesProductsAndPrints selection mode.
            case "CanAddMoreProductsInPhotoSelection":
               if (!DiLandApp.Core.SystemSettings.IsQualanex)
               {
                  return this.PrintProductSelectionMode == PrintProductSelectionMode.SubcategoriesProductsAndPrints;
               }
               return false;
            case "ReceiptMarginInMm":
            case "ReceiptMaxWidthInMm":
            case "ReceiptAdditionalBottomMarginInMm":
               // Example: a Windows printer whose effective type is Custom shows the margins,
               // while a network printer or an RTF Windows printer hides them.
               if (this.ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter)
               {
                  return receiptPrinterType == ReceiptWindowsPrinterType.Custom;
               }
               return false;
            case "ReceiptNetworkPrinterPort":
            case "ReceiptNetworkPrinterHost":
               return this.ReceiptPrinterType == ReceiptPrinterType.NetworkPrinter;
            case "ReceiptServerName":
               return this.ReceiptPrinterType == ReceiptPrinterType.Server;
            case "ReceiptSerialPortName":
            case "ReceiptSerialPortBaudRate":
               return this.ReceiptPrinterType == ReceiptPrinterType.SerialPort;
            case "ReceiptRtfMargin":
               if (this.ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter)
               {
                  return receiptPrinterType == ReceiptWindowsPrinterType.RTF;
               }
               return false;
            case "WiFiMode":
               // Hidden on systems older than Windows Vista, where Reload also forces Normal.
               return CommonUtils.IsWindowsVistaOrLater;
            case "WiFiName":
            case "WiFiPassword":
               return this.WiFiMode == WiFiMode.Normal;
            // Always shown on Qualanex and PrintTool-family products. On others it is shown only
            // while the system settings leave MachineGroup empty.
            case "MachineGroup":
               if (!DiLandApp.Core.SystemSettings.IsQualanex)
               {
                  if (!DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                  {
                     return DiLandApp.Core.SystemSettings.MachineGroup.IsNullOrEmpty();
                  }
                  return true;
               }
               return true;
            case "ProcessConfirmationPassword":
               // Matches Validate, which requires this password only in Password mode.
               return OrderConfirmationMode == OrderConfirmationMode.Password;
            case "ProcessConfirmationByOperatorPassword":
               // Shown for ByOperator and ByBarcode, and also for ByCreditCard.
               if (!HasOrderConfirmationModeWithDelayedProcess)
               {
                  return OrderConfirmationMode == OrderConfirmationMode.ByCreditCard;
               }
               return true;
            case "PrintUnlockOrderReceipt":
               return OrderConfirmationMode == OrderConfirmationMode.Password;
            case "UnlockOrderReceiptPrinter":
            case "UnlockOrderReceiptFooter":
               // Shown in Password, ByBarcode and SLServer modes, and hidden in the rest.
               if (OrderConfirmationMode != OrderConfirmationMode.Password && OrderConfirmationMode != OrderConfirmationMode.ByBarcode)
               {
                  return this.OrderConfirmationMode == OrderConfirmationMode.SLServer;
               }
               return true;
            case "ProcessConfirmationTimeoutInMinutes":
               // Shown only in Password and Keypress modes.
               if (OrderConfirmationMode != OrderConfirmationMode.Password)
               {
                  return this.OrderConfirmationMode == OrderConfirmationMode.Keypress;
               }
               return true;
            case "RequiresProcessConfirmationOnBurnOperations":
            case "RequiresProcessConfirmationOnLocalPrinters":
            case "PrintReceiptOnProcessConfirmation":
            case "RequiresProcessConfirmationOnPriceOrAbove":
               if (OrderConfirmationMode != OrderConfirmationMode.Password)
               {
                  return this.OrderConfirmationMode == OrderConfirmationMode.Keypress;
               }
               return true;
            case "ProcessConfirmationCustomText":
               // Shown in Password, Keypress, ByOperator, ByBarcode and SLServer modes, and hidden
               // in the rest.
               if (OrderConfirmationMode != OrderConfirmationMode.Password && OrderConfirmationMode != OrderConfirmationMode.Keypress && OrderConfirmationMode != OrderConfirmationMode.ByOperator && OrderConfirmationMode != OrderConfirmationMode.ByBarcode)
               {
                  return this.OrderConfirmationMode == OrderConfirmationMode.SLServer;
               }
               return true;
            case "StandardModePartialMattePaperType":
               // Shown only in Standard kiosk mode.
               return this.KioskMode == KioskMode.Standard;
            case "EventModeSimplifiedPhotoSources":
            case "EventModeAllowAllMedia":
            case "EventModeInputFolder":
            case "EventModeProduct":
            case "EventModeProductPaperType":
            case "EventModeUseDefaultFrames":
            case "EventModePhotoQuantity":
            case "EventModeAllowEditPhotos":
            case "EventModeDisplayEventPhotosOnSlideshow":
            case "EventModePartialMattePaperType":
            case "EventModeMinQuantityPerProduct":
            case "EventModeMaxQuantityPerProduct":
            case "EventModeDisplayIdleView":
               return this.KioskMode == KioskMode.Event;
            case "SendAndPrintModeProduct":
            case "SendAndPrintModeQuantity":
            case "SendAndPrintModeProductPaperType":
            case "SendAndPrintModePartialMattePaperType":
            case "SendAndPrintModePhotoSource":
            case "SendAndPrintModeApplyCrop":
               return this.KioskMode == KioskMode.SendAndPrint;
            case "SupportsOrderWithMoreThanOneOutputProfile":
               return DiLandApp.Core.SystemSettings.SupportsOrderWithMoreThanOneOutputProfile;
            case "SupportsOrderWithMoreThanOneProduct":
               return DiLandApp.Core.SystemSettings.SupportsOrderWithMoreThanOneProduct;
            case "SumUpClientId":
            case "SumUpClientSecret":
            case "SumUpUsername":
            case "SumUpPassword":
            case "SumUpPaymentErrorMessage":
            case "SumUpVatRate":
            case "SumUpOrderMinPrice":
            case "SumUpOrderMaxPrice":
               // All SumUp fields follow the single SumUpParametersVisible test.
               return SumUpParametersVisible;
            case "SLServerUnlockModeSupportsCreditCard":
               return this.OrderConfirmationMode == OrderConfirmationMode.SLServer;
            default:
               // Every field not named above is visible.
               return true;
         }
         // Reached only through a break inside the switch, which here means the
         // PrintOrderEnvelopeForSelvaLorOrders case off the PrintTool family.
         return true;
      }

      /// <summary>
      /// The minimum is floored at 1, and a maximum of 0 means no upper limit. Example: with
      /// minimum 5 and maximum 50, 4.99 fails while 5 and 50 pass. With both at 0, 0.5 fails and 1
      /// or 1000 passes.
      /// </summary>
      public bool IsInSumUpPriceRange(decimal price)
      {
         return price >= Math.Max(1, SumUpOrderMinPrice) && (SumUpOrderMaxPrice == 0 || price <= SumUpOrderMaxPrice);
      }

      /// <summary>
      /// Copies the database-backed values from the Settings record into this object, and reads the
      /// LanleDor choices when they are supported. SaveDatabaseSettings writes the same list back,
      /// so a new database-backed setting needs a line in both methods.
      /// </summary>
      public void LoadDatabaseSettings()
      {
         // Uses the Session property, which must already be set.
         var set = Settings.GetSettings(Session);
         NumberOfMinutsBeforeOrdersAutoUpload = set.NumberOfMinutsBeforeOrdersAutoUpload;
         NumberOfDaysBeforeOrdersElimination = set.NumberOfDaysBeforeOrdersElimination;
         NumberOfDaysBeforeSolnovexOrdersElimination = set.NumberOfDaysBeforeSolnovexOrdersElimination;
         NumberOfDaysBeforePhotoAcquisitionsElimination = set.NumberOfDaysBeforePhotoAcquisitionsElimination;
         BurnRemovableDevicesProductPrice = set.BurnRemovableDevicesProductPrice;
         BurnSelectedPhotosProductPrice = set.BurnSelectedPhotosProductPrice;
         ArchiveToUsbSelectedPhotosProductPrice = set.ArchiveToUsbSelectedPhotosProductPrice;
         LastOrderEnvelopeNumber = set.LastOrderEnvelopeNumber;
         ProductPriceVisualizationMode = set.ProductPriceVisualizationMode;
         EventPhotoTinyWidthInPixel = set.EventPhotoTinyWidthInPixel;
         EventPhotoTinyHeightInPixel = set.EventPhotoTinyHeightInPixel;
         BackupDestinationDirectory = set.BackupDestinationDirectory;
         ExternalRepositoryDirectory = set.ExternalRepositoryDirectory;
         BackupDayTime = set.BackupDayTime;
         BackupOnStartup = set.BackupOnStartup;
         BackupIntervalInHours = set.BackupIntervalInHours;
         RequiresManualConfirmationBeforeOrderTransfer = set.RequiresManualConfirmationBeforeOrderTransfer;
         ArchiveOnUsbEnabled = set.ArchiveOnUsbEnabled;
         ArchiveOnUsbPrice = set.ArchiveOnUsbPrice;
         ArchivePassportPhotosOnUsbEnabled = set.ArchivePassportPhotosOnUsbEnabled;
         ArchivePassportPhotosOnUsbPrice = set.ArchivePassportPhotosOnUsbPrice;
         SendPassportPhotosViaEmailEnabled = set.SendPassportPhotosViaEmailEnabled;
         SendPassportPhotosViaEmailPrice = set.SendPassportPhotosViaEmailPrice;
         SendBioPassportPhotosViaEmailEnabled = set.SendBioPassportPhotosViaEmailEnabled;
         ShopName = set.ShopName;
         ShopAddressLine1 = set.ShopAddressLine1;
         ShopAddressLine2 = set.ShopAddressLine2;
         ShopPhone = set.ShopPhone;
         ShopEmail = set.ShopEmail;
         ShopLogo = set.ShopLogo;
         SendBioPassportPhotosViaEmailPrice = set.SendBioPassportPhotosViaEmailPrice;
         ANTSEnabled = set.ANTSEnabled;
         ANTSPrice = set.ANTSPrice;
         // This assignment raises FieldsChanged unless Reload is running.
         ANTSService = set.ANTSService;
         ANTSUserName = set.ANTSUserName;
         ANTSPassword = set.ANTSPassword;
         ANTSv2UserName = set.ANTSv2_UserName;
         ANTSv2Password = set.ANTSv2_Password;
         ANTSFNPStationCode = set.ANTSFNPStationCode;
         ANTSFNPToken = set.ANTSFNPToken;
         ANTSFNPv2_UserName = set.ANTSFNPv2_UserName;
         ANTSFNPv2_Password = set.ANTSFNPv2_Password;
         ANTSFNPv2_StationCode = set.ANTSFNPv2_StationCode;
         UKePassportEnabled = set.UKePassportEnabled;
         // An empty stored template becomes the fixed report file name in memory, and
         // SaveDatabaseSettings then writes that name back.
         UKePassportTemplate = StringUtils.OrDefault(set.UKePassportTemplate, "UKePassportReport.xaml");
         UKePassportPrice = set.UKePassportPrice;
         UKePassportLicenseCode = set.UKePassportLicenseCodeProtected;
         ArchiveBioPassportPhotosOnUsbEnabled = set.ArchiveBioPassportPhotosOnUsbEnabled;
         ArchiveBioPassportPhotosOnUsbPrice = set.ArchiveBioPassportPhotosOnUsbPrice;
         ArchiveOnDiscEnabled = set.ArchiveOnDiscEnabled;
         ArchiveOnDiscPrice = set.ArchiveOnDiscPrice;
         EanTemplate = set.EanTemplate;
         InTouchKioskCode = set.InTouchKioskCode;
         DefaultExternalEventsDirectory = set.DefaultExternalEventsDirectory;
         ComputerId = set.ComputerId;
         // Assigning through the property raises PropertyChanged for TicketChannel.
         TicketChannel = set.TicketProduct.DefaultOutputProfileChannel;
         VatRate = set.VatRate;
         SelvaLorAccountCode = set.SelvaLorAccountCode;
         SelvaLorAccountPassword = set.SelvaLorAccountPassword;
         PassportPhotosDefault = set.PassportPhotosDefault;
         SumUpClientId = set.SumUpClientId;
         SumUpClientSecret = set.SumUpClientSecret;
         SumUpUsername = set.SumUpUsername;
         SumUpPassword = set.SumUpPasswordProtected;

         // The KIS app choice and connection type come from the LanleDor, not from the
         // database record.
         if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
         {
            var api = DiLandApp.Core.LanleDor;

            var apple = api.GetSmartphonesApplicationsList("Apple");
            var android = api.GetSmartphonesApplicationsList("Android");

            // Takes the entry marked IsSelected or, failing that, the first one. First requires
            // each list to hold at least one entry.
            LanguageInfos selectedApple = apple.FirstOrDefault(x => x.IsSelected) ?? apple.First();
            LanguageInfos selectedAndroid = android.FirstOrDefault(x => x.IsSelected) ?? android.First();

            LanleDorAppleApp = selectedApple.Name;
            LanleDorAndroidApp = selectedAndroid.Name;
            KisNetworkConnectionType = api.GetNetworkConnectionType();
         }
      }

      /// <summary>
      /// Raises PropertyChanged once for every public property with both a getter and a setter.
      /// Read-only values such as ReceiptPrinterType, HasSinglePhotoSource and AlviVikOneScreen get
      /// no notification.
      /// </summary>
      public void OnPropertyChangedAll()
      {
         foreach (var prop in GetType().GetProperties())
         {
            if (prop.CanRead && prop.CanWrite)
            {
               this.OnPropertyChanged(prop.Name);
            }
         }
      }

      /// <summary>
      /// Reloads through the base class with FieldsChanged muted, then applies two corrections.
      /// </summary>
      public override void Reload()
      {
         try
         {
            // Muted before base.Reload, so no setter that calls OnFieldsChanged raises
            // FieldsChanged during the reload.
            suspendFieldsChanged = true;
            base.Reload();
            // Before Windows Vista, only Normal mode is allowed.
            if (!CommonUtils.IsWindowsVistaOrLater)
            {
               this.WiFiMode = WiFiMode.Normal;
            }
            // A surviving confirmation password forces Password mode. The OrderConfirmationMode
            // setter keeps the password in that mode.
            if (!String.IsNullOrEmpty(ProcessConfirmationPassword))
            {
               this.OrderConfirmationMode = OrderConfirmationMode.Password;
            }
         }
         finally
         {
            // Runs even if the reload throws, so FieldsChanged is never left muted.
            suspendFieldsChanged = false;
         }
      }

      /// <summary>
      /// Returns to Standard kiosk mode and restores the mode-related defaults it lists. The
      /// QuickLab branch then adjusts two of them.
      /// </summary>
      public void ResetKioskMode()
      {
         // Assigned first and outside Reload, so FieldsChanged fires for this change.
         this.KioskMode = KioskMode.Standard;

         EventModePartialMattePaperType = PartialMattePaperType.No;
         EventModeDisplayEventPhotosOnSlideshow = false;
         EventModePhotoQuantity = 1;
         EventModeAllowEditPhotos = false;
         EventModeProductPaperType = ProductPaperType.Classic;
         EventModeUseDefaultFrames = true;
         EventModeSimplifiedPhotoSources = String.Empty;
         EventModeProduct = String.Empty;
         StandardModePartialMattePaperType = PartialMattePaperType.No;
         SendAndPrintModePartialMattePaperType = PartialMattePaperType.No;
         SendAndPrintModePhotoSource = SendAndPrintModePhotoSource.WiFiWithoutApp;
         SendAndPrintModeProduct = String.Empty;
         SendAndPrintModeProductPaperType = ProductPaperType.Classic;
         SendAndPrintModeQuantity = 1;
         SendAndPrintModeApplyCrop = true;
         MemoryCardEnabled = true;
         UsbDeviceEnabled = true;
         WiaDeviceEnabled = true;
         AndroidDeviceEnabled = true;
         WindowsPhoneDeviceEnabled = true;
         IxvonoPhotoPrintsWifiEnabled = true;
         SocialNetworksEnabled = true;
         SimplifiedPhotoSources = String.Empty;
         SupportsEffects = true;
         SupportsFineRotation = true;
         SupportsTexts = true;
         SupportsAutoCorrections = true;
         SupportsAutoCorrectionsForAll = true;
         SupportsManualCorrections = true;
         SupportsRedEyes = true;
         AutoCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
         AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
         // On IsIxvonoQuickLab systems the red-eye mode ends as EnabledWithoutPreview and social
         // networks as off, overriding the values set just above.
         if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
         {
            AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
            SocialNetworksEnabled = false;
         }
      }
      /// <summary>
      /// Writes the database-backed values into the Settings record from the Session, and pushes
      /// the LanleDor choices when supported. This method makes no commit call of its own.
      /// </summary>
      public void SaveDatabaseSettings()
      {
         Settings set = Settings.GetSettings(Session);
         set.NumberOfMinutsBeforeOrdersAutoUpload = NumberOfMinutsBeforeOrdersAutoUpload;
         set.NumberOfDaysBeforeOrdersElimination = NumberOfDaysBeforeOrdersElimination;

         // On AlviVik the stored elimination delay is at least 1 day, while the in-memory value
         // stays as entered. Example: 0 is stored as 1, and 5 stays 5.
         if (DiLandApp.Core.SystemSettings.IsAlviVik)
         {
            set.NumberOfDaysBeforeOrdersElimination = Math.Max(1, NumberOfDaysBeforeOrdersElimination);
         }

         set.NumberOfDaysBeforeSolnovexOrdersElimination = NumberOfDaysBeforeSolnovexOrdersElimination;
         set.NumberOfDaysBeforePhotoAcquisitionsElimination = NumberOfDaysBeforePhotoAcquisitionsElimination;
         set.BurnRemovableDevicesProductPrice = BurnRemovableDevicesProductPrice;
         set.BurnSelectedPhotosProductPrice = BurnSelectedPhotosProductPrice;
         set.ArchiveToUsbSelectedPhotosProductPrice = ArchiveToUsbSelectedPhotosProductPrice;
         set.LastOrderEnvelopeNumber = LastOrderEnvelopeNumber;
         set.ProductPriceVisualizationMode = ProductPriceVisualizationMode;
         set.EventPhotoTinyWidthInPixel = EventPhotoTinyWidthInPixel;
         set.EventPhotoTinyHeightInPixel = EventPhotoTinyHeightInPixel;
         set.BackupDestinationDirectory = BackupDestinationDirectory;
         set.ExternalRepositoryDirectory = ExternalRepositoryDirectory;
         set.BackupDayTime = BackupDayTime;
         set.BackupOnStartup = BackupOnStartup;
         set.BackupIntervalInHours = BackupIntervalInHours;
         set.RequiresManualConfirmationBeforeOrderTransfer = RequiresManualConfirmationBeforeOrderTransfer;
         set.ArchiveOnUsbEnabled = ArchiveOnUsbEnabled;
         set.ArchiveOnUsbPrice = ArchiveOnUsbPrice;
         set.ArchivePassportPhotosOnUsbEnabled = ArchivePassportPhotosOnUsbEnabled;
         set.ArchivePassportPhotosOnUsbPrice = ArchivePassportPhotosOnUsbPrice;
         set.SendPassportPhotosViaEmailEnabled = SendPassportPhotosViaEmailEnabled;
         set.SendPassportPhotosViaEmailPrice = SendPassportPhotosViaEmailPrice;
         set.SendBioPassportPhotosViaEmailEnabled = SendBioPassportPhotosViaEmailEnabled;
         set.ShopName = ShopName;
         set.ShopAddressLine1 = ShopAddressLine1;
         set.ShopAddressLine2 = ShopAddressLine2;
         set.ShopPhone = ShopPhone;
         set.ShopEmail = ShopEmail;
         set.ShopLogo = ShopLogo;
         set.SendBioPassportPhotosViaEmailPrice = SendBioPassportPhotosViaEmailPrice;
         set.ANTSEnabled = ANTSEnabled;
         set.ANTSPrice = ANTSPrice;
         set.ANTSService = ANTSService;
         set.ANTSUserName = ANTSUserName;
         set.ANTSPassword = ANTSPassword;
         set.ANTSv2_UserName = ANTSv2UserName;
         set.ANTSv2_Password = ANTSv2Password;
         set.ANTSFNPStationCode = ANTSFNPStationCode;
         set.ANTSFNPToken = ANTSFNPToken;
         set.ANTSFNPv2_UserName = ANTSFNPv2_UserName;
         set.ANTSFNPv2_Password = ANTSFNPv2_Password;
         set.ANTSFNPv2_StationCode = ANTSFNPv2_StationCode;
         set.UKePassportEnabled = UKePassportEnabled;
         set.UKePassportTemplate = UKePassportTemplate;
         set.UKePassportPrice = UKePassportPrice;
         set.UKePassportLicenseCodeProtected = UKePassportLicenseCode;
         set.ArchiveBioPassportPhotosOnUsbEnabled = ArchiveBioPassportPhotosOnUsbEnabled;
         set.ArchiveBioPassportPhotosOnUsbPrice = ArchiveBioPassportPhotosOnUsbPrice;
         set.ArchiveOnDiscEnabled = ArchiveOnDiscEnabled;
         set.ArchiveOnDiscPrice = ArchiveOnDiscPrice;
         set.EanTemplate = EanTemplate;
         set.InTouchKioskCode = InTouchKioskCode;
         set.DefaultExternalEventsDirectory = DefaultExternalEventsDirectory;
         set.ComputerId = ComputerId;
         // Writes the channel into the record's TicketProduct, the same place LoadDatabaseSettings
         // reads it from.
         set.TicketProduct.DefaultOutputProfileChannel = TicketChannel;
         set.VatRate = VatRate;
         set.SelvaLorAccountCode = SelvaLorAccountCode;
         set.SelvaLorAccountPassword = SelvaLorAccountPassword;
         set.PassportPhotosDefault = PassportPhotosDefault;
         set.SumUpClientId = SumUpClientId;
         set.SumUpClientSecret = SumUpClientSecret;
         set.SumUpUsername = SumUpUsername;
         set.SumUpPasswordProtected = SumUpPassword;

         // Writes the app choices and the connection type back to the LanleDor interface,
         // mirroring the read in LoadDatabaseSettings.
         if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
         {
            var api = DiLandApp.Core.LanleDor;
            var data = new Dictionary<string, object>();

            var apple = api.GetSmartphonesApplicationsList("Apple");
            // Picks the app whose name equals LanleDorAppleApp exactly. A name the interface
            // does not list selects nothing, and that platform is left unchanged.
            LanguageInfos selectedApple = apple.FirstOrDefault(x => string.Equals(x.Name, this.LanleDorAppleApp));
            if (selectedApple != null)
               selectedApple.IsSelected = true;
            data["AppleApplication"] = selectedApple;

            var android = api.GetSmartphonesApplicationsList("Android");
            LanguageInfos selectedAndroid = android.FirstOrDefault(x => string.Equals(x.Name, this.LanleDorAndroidApp));
            if (selectedAndroid != null)
               selectedAndroid.IsSelected = true;
            data["AndroidApplication"] = selectedAndroid;

            // The dictionary keys AppleApplication and AndroidApplication may hold null when no
            // name matched.
            api.SetSmartphoneApplications(data);
            api.SetNetworkConnectionType(this.KisNetworkConnectionType);
         }
      }

      /// <summary>
      /// Runs version-gated changes once per file. Steps run in code order, so a later step can
      /// overwrite an earlier one for the same property. The method then stores LatestVersion and
      /// saves.
      /// </summary>
      public void Upgrade()
      {
         if (Version < LatestVersion)
         {
            // Example: a file at version 0 on a PrintTool-family product gets
            // AutoRedEyeCorrectionMode EnabledWithoutPreview here. If IsPrintTool is also true,
            // the later IsPrintTool step sets it back to Disabled.
            if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
            {
               if (Version < 1)
               {
                  this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
               }
               if (Version < 3)
               {
                  ReceiptLanguage = "en";
               }
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
               if (Version < 4)
               {
                  this.CardReaderModel = CardReaderModel.AtechExS3;
               }
               if (Version < 170918)
               {
                  VerifyIssuesOnConnectedPrinters = true;
               }
               if (Version < 180108)
               {
                  if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                  {
                     VerifyIssuesOnConnectedPrinters = false;
                  }
               }
               // Clears receipt printer names starting with "Custom ", which ReceiptPrinterType
               // would otherwise map to SerialPort for the two Custom ESC-POS names.
               if (Version < 171006)
               {
                  if (ReceiptPrinter.StartsWith("Custom "))
                  {
                     ReceiptPrinter = "";
                  }
               }
            }

            // Overwrites AdministratorPassword with a fixed value on LanleDor-capable systems.
            if (Version < 150918)
            {
               if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
               {
                  AdministratorPassword = "<ADMINISTRATOR_PASSWORD_HASH>";
               }
            }

            if (Version < 160126)
            {
               if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
               {
                  UseAppleDevicesAsWPD = true;
               }
            }

            // IsCalmeLioGDO files below version 3 get required end-user fields, a shutdown time,
            // Hash-stored passwords and a 15-minute auto-upload. Below version 4 the administrator
            // password is replaced again.
            if (DiLandApp.Core.SystemSettings.IsCalmeLioGDO)
            {
               if (Version < 3)
               {
                  EndUserInformationsRequired = true;
                  EndUserSurnameRequired = true;
                  EndUserPhoneRequired = true;
                  ShutdownTime = "21:00";
                  WaitForPendingOperationsBeforeShutdown = false;
                  AdministratorPassword = "<ADMINISTRATOR_PASSWORD>".Hash();
                  OperatorPassword = "<OPERATOR_PASSWORD>".Hash();
                  NumberOfMinutsBeforeOrdersAutoUpload = 15;
               }
               if (Version < 4)
               {
                  AdministratorPassword = "<ADMINISTRATOR_PASSWORD>".Hash();
               }
               if (Version < 180307)
               {
                  PrintProductSelectionMode = PrintProductSelectionMode.SubcategoriesProductsAndPrints;
               }
            }

            // The LanleDor steps set AirPrint and Windows Phone defaults, the auto-correction mode
            // and the remote connection type.
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
               if (Version < 161117)
               {
                  KisAirPrintEnabled = true;
                  WindowsPhoneDeviceEnabled = true;
               }
               if (Version < 170310)
               {
                  AutoCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
                  KisAirPrintEnabled = CommonUtils.IsWindowsVistaOrLater;
               }
               // This step writes to the LanleDor itself, not to a property of this object.
               if (Version < 170624)
               {
                  DiLandApp.Core.LanleDor.SetNetworkConnectionType(LanleDor.ENetworkConnectionType.RemoteCMD);
               }
            }
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
               if (Version < 181022)
               {
                  this.CardReaderModel = CardReaderModel.None;
               }
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
               if (Version < 180906)
               {
                  BluetoothEnabled = false;
                  DisplayPrintersOnIdleScreen = true;
               }
            }

            // Applies to every product whose file is older than this step.
            if (Version < 181005)
            {
               SumUpOrderMinPrice = 5;
               FaceCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
            }

            // Only IsPrintTool systems have both auto modes switched off here.
            if (Version < 181114)
            {
               if (DiLandApp.Core.SystemSettings.IsPrintTool)
               {
                  this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
                  AutoCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
               }
            }

            if (Version < 181126)
            {
               if (DiLandApp.Core.SystemSettings.IsQualanex)
               {
                  DisplaySeachProductsOption = true;
               }
            }

            if (Version < 190111)
            {
               if (DiLandApp.Core.SystemSettings.IsIxvonoIAM)
               {
                  IxvonoQuickLabSetNetwork = false;
               }
            }

            if (Version < 190522)
            {
               if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
               {
                  SupportsOrderWithMoreThanOneOutputProfile = true;
               }
               if (DiLandApp.Core.SystemSettings.IsSLServer)
               {
                  DisplayPrintersOnIdleScreen = true;
               }
            }
            if (Version < 190606)
            {
               SLServerSupportsBarcode = true;
            }
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
               if (Version < 190805)
               {
                  CameraPhotoSourceEnabled = true;
                  CameraUsbWiredConnectionPhotoSourceEnabled = true;
                  SelectDirectoryPhotoSourceEnabled = true;
               }
            }
            if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
            {
               if (Version < 190817)
               {
                  this.ShowSubtotal = false;
               }
            }
            // Applies to every product. These values replace whatever the file held for the six
            // thresholds.
            if (Version < 190918)
            {
               this.BiometricMouthOpenConfidenceThreshold = 90;
               this.BiometricGlassesReflectionConfidenceThreshold = 80;
               this.BiometricSkinReflectionConfidenceThreshold = 50;
               this.BiometricYawThreshold = 7;
               this.BiometricLeftRightBackgroundDeltaDifference = 3;
               this.BiometricRedEyeConfidenceThreshold = 0;
            }
            if (DiLandApp.Core.SystemSettings.IsDSTmini)
            {
               if (Version < 191023)
               {
                  this.AutoRedEyeCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
               }
            }
            // Inside the outer check this condition always holds, so every upgrade resets the
            // three curve defaults to 0.
            if (Version < LatestVersion)
            {
               this.DefaultCurveBrightnessCorrectionValue = 0;
               this.DefaultCurveHighlightCorrectionValue = 0;
               this.DefaultCurveShadowCorrectionValue = 0;
            }
            // Storing LatestVersion before saving means the next call finds nothing to do.
            Version = LatestVersion;
            this.Save();
         }
      }

      /// <summary>
      /// Collects message keys, or a literal text for the machine code, for each invalid
      /// combination. An empty list means nothing was found. The two password checks cover disjoint
      /// modes, so their shared key appears at most once.
      /// </summary>
      public ICollection<string> Validate()
      {
         var result = new List<string>();
         if (OrderConfirmationMode == OrderConfirmationMode.Password && String.IsNullOrEmpty(ProcessConfirmationPassword))
         {
            result.Add("S_Config_Settings_ProcessConfirmationPasswordIsMandatory");
         }
         // An empty machine code is accepted, and any non-empty one is checked.
         if (this.MachineCode.HasContent())
         {
            bool ok = false;
            if (this.MachineCode.Length > 2)
            {
               // Splits off the last two characters as a check value. Example: "ABCDxy" compares
               // "xy" with the first two characters of "ABCD".Hash(), ignoring case. A code of one
               // or two characters always fails.
               var firstPart = this.MachineCode.Substring(0, this.MachineCode.Length - 2);
               var lastPart = this.MachineCode.Substring(this.MachineCode.Length - 2, 2);
               var lastPartCalculated = firstPart.Hash().Substring(0, 2);
               if (string.Equals(lastPartCalculated, lastPart, StringComparison.OrdinalIgnoreCase))
               {
                  ok = true;
               }
            }
            if (!ok)
            {
               result.Add("Machine code is not valid!");
            }
         }
         // Applies only in ByOperator and ByBarcode modes, even though IsFieldVisible also shows
         // the field for ByCreditCard.
         if (HasOrderConfirmationModeWithDelayedProcess && String.IsNullOrEmpty(ProcessConfirmationByOperatorPassword))
         {
            result.Add("S_Config_Settings_ProcessConfirmationPasswordIsMandatory");
         }
         // SendAndPrint mode needs a product to print.
         if (KioskMode == KioskMode.SendAndPrint && SendAndPrintModeProduct.IsNullOrEmpty())
         {
            result.Add("S_Messages_PleaseVerifyTheInput");
         }
         // A receipt of either kind needs a receipt printer name.
         if (PrintReceipt || PrintShopReceipt)
         {
            if (ReceiptPrinter.IsNullOrEmpty())
            {
               result.Add("S_Texts_ReceiptPrinterIsNotConfigured");
            }
         }
         return result;
      }

      /// <summary>
      /// Raises FieldsChanged through DelegateUtils.Invoke with this object and EventArgs.Empty,
      /// unless Reload is running.
      /// </summary>
      protected void OnFieldsChanged()
      {
         if (suspendFieldsChanged)
         {
            return;
         }
         DelegateUtils.Invoke(this.FieldsChanged, new object[] { this, EventArgs.Empty });
      }

      /// <summary>
      /// Raises PropertyChanged through DelegateUtils.Invoke. It is private, so outside callers use
      /// OnPropertyChangedAll to refresh bindings.
      /// </summary>
      private void OnPropertyChanged(string propertyName)
      {
         DelegateUtils.Invoke(this.PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
      }
      #endregion
   }
}
