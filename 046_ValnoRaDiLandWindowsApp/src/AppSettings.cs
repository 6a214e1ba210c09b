/*
 * Holds the application's file-backed settings as a partial class derived from FileSettingsBase,
 * built from a path passed to the base constructor. Most members are auto-properties tagged with
 * DomainFieldAttribute metadata. Each tag holds a caption key, sometimes a help key, and a field
 * type that selects the kind of editor. Some tags also carry FeatureName, Bio, LanrenexMatic or
 * ImplementationDate values, and many properties add a System.ComponentModel.DefaultValue. That
 * attribute is only metadata: it never assigns the property itself, so some caller that reads it
 * has to apply it. Change notification is uneven: assigning an auto-property raises nothing, while
 * the ANTSService setter calls OnFieldsChanged so that FieldsChanged listeners hear of the change.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library;
using System;
using System.IO;
using System.Windows.Markup;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
  public partial class AppSettings : FileSettingsBase, Library.Domain.IValidable, Library.Domain.IDomainFieldsController, Library.Domain.ISessionProvider, System.ComponentModel.INotifyPropertyChanged, Library.Domain.IFieldsChanged
  {
    /// <summary>
    /// This is a const, so any assembly that reads it copies the number in at compile time. Those
    /// callers only see a changed value after they are rebuilt.
    /// </summary>
    public const int LatestVersion = 230412;
    private bool slServerSupportsCreditCard;
    private SLServerUnlockModeSupportsCreditCardMode slServerUnlockModeSupportsCreditCard;
    private bool suspendFieldsChanged;
    /// <summary>
    /// Backing store for ANTSService. Writing this field directly skips the FieldsChanged
    /// notification that the property setter raises.
    /// </summary>
    private Library.Domain.ANTSService _antsService;

    /// <summary>
    /// Passes the settings file path to FileSettingsBase together with a fixed false second
    /// argument. No property is set here, so each auto-property holds its CLR default (false, 0,
    /// null or the enum's zero value) until something assigns it, whatever its DefaultValue says.
    /// </summary>
    public AppSettings(string path)
      : base(path, false)
    {
    }

    /// <summary>
    /// The delegate type is plain EventHandler, so the signature names no field. Handlers re-read
    /// the settings they depend on.
    /// </summary>
    public event EventHandler FieldsChanged;

    /// <summary>
    /// Required by INotifyPropertyChanged. The auto-properties here do not raise it when assigned,
    /// so bindings to them do not refresh by themselves.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private KioskMode _kioskMode;
    private OrderConfirmationMode _orderConfirmationMode;
    private PrintProductSelectionMode _printProductSelectionMode;
    private string _receiptPrinter;
    private Library.Domain.OutputProfileChannel ticketChannel;
    private Library.Domain.ReceiptWindowsPrinterType _receiptWindowsPrinterType;
    private WiFiMode _wiFiMode;

    /// <summary>
    /// The three AdditionalOrderSummary properties share the FeatureName
    /// AdditionalOrderSummaryPrintReceipt, which ties the printer and quantity fields to this
    /// switch.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AdditionalOrderSummaryPrintReceipt", Library.Domain.DomainFieldType.Bool, FeatureName = "AdditionalOrderSummaryPrintReceipt"), System.ComponentModel.DefaultValue(false)]
    public bool AdditionalOrderSummaryPrintReceipt { get; set; }

    /// <summary>
    /// The ComboEditableWithAutoComplete field type offers choices but still accepts typed text.
    /// The DefaultValue is an empty string, yet the property starts as null until something assigns
    /// it.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Printer", Library.Domain.DomainFieldType.ComboEditableWithAutoComplete, FeatureName="AdditionalOrderSummaryPrintReceipt"), System.ComponentModel.DefaultValue("")]
    public string AdditionalOrderSummaryReceiptPrinter { get; set; }

    /// <summary>
    /// DefaultValue 1 stands for one copy. If nothing applies that default, the int starts at 0,
    /// and no range check runs on assignment, so zero or negative quantities are accepted here.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Quantity", Library.Domain.DomainFieldType.Int, FeatureName="AdditionalOrderSummaryPrintReceipt"), System.ComponentModel.DefaultValue(1)]
    public int AdditionalOrderSummaryReceiptQuantity { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AddNonDigitalOperationsInProductCategories", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(false)]
    public bool AddNonDigitalOperationsInProductCategories { get; set; }

    /// <summary>
    /// AdHocWiFiName and AdHocWiFiPassword both use the plain Text field type. The password is
    /// therefore edited as ordinary text, not with the Password type that the ANTS credentials use.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_WiFiName", Library.Domain.DomainFieldType.Text, ImplementationDate = "2021-11"), System.ComponentModel.DefaultValue("")]
    public string AdHocWiFiName { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_WiFiPassword", Library.Domain.DomainFieldType.Text, ImplementationDate = "2021-11"), System.ComponentModel.DefaultValue("")]
    public string AdHocWiFiPassword { get; set; }

    /// <summary>
    /// Uses the overload that also takes a help key. The DefaultValue is the language code it, and
    /// ComboEditable also accepts a typed code that is not in the offered list.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AdministratorLanguage", "S_Config_Settings_AdministratorLanguage_Help", Library.Domain.DomainFieldType.ComboEditable), System.ComponentModel.DefaultValue("it")]
    public string AdministratorLanguage { get; set; }

    /// <summary>
    /// Has no DomainFieldAttribute and no DefaultValue, so code that builds fields from those tags
    /// finds no metadata for it. It is a plain string that starts as null.
    /// </summary>
    public string AdministratorPassword { get; set; }

    /// <summary>
    /// Each Advertising property is marked IgnoreAttribute and has no DefaultValue, so they start
    /// at false, null or 0.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Enabled", Library.Domain.DomainFieldType.Bool), IgnoreAttribute]
    public bool AdvertisingEnabled { get; set; }
    /// <summary>
    /// Among these properties, this is the one with Exportable metadata, which names Resources as
    /// its FileInFolder. The value itself is a file name string.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_DigitalSignageImage_SingularName", Library.Domain.DomainFieldType.FileName)]
    [ValnoRa.DiLand.Library.Domain.Exportable(FileInFolder = "Resources")]
    [IgnoreAttribute]
    public string AdvertisingFile { get; set; }

    /// <summary>
    /// An int with no lower bound enforced. It reuses a caption key from the index print parameters
    /// as its label.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_IndexPrintParams_MaxSizeInMm", Library.Domain.DomainFieldType.Int)]
    [IgnoreAttribute]
    public int AdvertisingMaxSizeInMm { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_IndexPrintParams_MinNoOfPhotos", Library.Domain.DomainFieldType.Int)]
    [IgnoreAttribute]
    public int AdvertisingMinNoOfPhotos { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AlwaysDeleteAllOrders", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(false)]
    public bool AlwaysDeleteAllOrders { get; set; }

    /// <summary>
    /// AndroidCablesEnabled and AppleCablesEnabled use the literal words Android and Apple as
    /// captions instead of S_ keys. Both have DefaultValue true, while their CLR default is false.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Android", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(true)]
    public bool AndroidCablesEnabled { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AndroidDeviceEnabled", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(true)]
    public bool AndroidDeviceEnabled { get; set; }


    /// <summary>
    /// Every ANTS member below is marked IgnoreAttribute. Several reuse the same caption keys
    /// (S_Texts_UserName, S_Texts_Password, S_Config_Settings_ANTSFNPStationCode), so an editor
    /// built from the tags shows identical labels for different properties.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ANTSEnabled", Library.Domain.DomainFieldType.Bool)]
    [IgnoreAttribute]
    public bool ANTSEnabled { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ANTSFNPStationCode", Library.Domain.DomainFieldType.Text)]
    [IgnoreAttribute]
    public string ANTSFNPStationCode { get; set; }

    /// <summary>
    /// Uses the Text field type for a token, while the ANTS password fields use Password. Both
    /// kinds are stored as plain strings on this object.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ANTSFNPToken", Library.Domain.DomainFieldType.Text)]
    [IgnoreAttribute]
    public string ANTSFNPToken { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Password", Library.Domain.DomainFieldType.Password), IgnoreAttribute]
    public string ANTSFNPv2_Password { get; set; }    

    /// <summary>
    /// Shares its caption key with ANTSFNPStationCode but uses the ANTSFNPStationCode field type
    /// instead of Text, so the two properties get different editors.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ANTSFNPStationCode", Library.Domain.DomainFieldType.ANTSFNPStationCode), IgnoreAttribute]
    public string ANTSFNPv2_StationCode { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_UserName", Library.Domain.DomainFieldType.Text), IgnoreAttribute]
    public string ANTSFNPv2_UserName { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Password", Library.Domain.DomainFieldType.Password)]
    [IgnoreAttribute]
    public string ANTSPassword { get; set; }

    /// <summary>
    /// A Money field held as a decimal, so prices keep exact decimal cents without binary rounding.
    /// No sign or range check is made.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ANTSPrice", Library.Domain.DomainFieldType.Money)]
    [IgnoreAttribute]
    public decimal ANTSPrice { get; set; }

    /// <summary>
    /// Unlike the auto-properties around it, this property has an explicit setter so that
    /// assignment notifies FieldsChanged.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Service", Library.Domain.DomainFieldType.ANTSService)]
    [IgnoreAttribute]
    public Library.Domain.ANTSService ANTSService
    {
      get
      {
        return this._antsService;
      }
      set
      {
        // The value is stored before notifying, so handlers that read ANTSService inside
        // FieldsChanged see the new value.
        this._antsService = value;
        // No equality check comes first, so assigning the same service again still raises
        // FieldsChanged.
        this.OnFieldsChanged();
      }
    }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_UserName", Library.Domain.DomainFieldType.Text)]
    [IgnoreAttribute]
    public string ANTSUserName { get; set; }

    /// <summary>
    /// ANTSv2UserName and ANTSv2Password form their own credential pair. They are kept apart from
    /// ANTSUserName and ANTSPassword and from the ANTSFNPv2 pair.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Password", Library.Domain.DomainFieldType.Password)]
    [IgnoreAttribute]
    public string ANTSv2Password { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_UserName", Library.Domain.DomainFieldType.Text)]
    [IgnoreAttribute]
    public string ANTSv2UserName { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Apple", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(true)]
    public bool AppleCablesEnabled { get; set; }

    /// <summary>
    /// The Bio = true flag sets this pair apart from ArchivePassportPhotosOnUsbEnabled and its
    /// price. Those share the FeatureName ArchivePassportPhotosOnUsb but lack the flag.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveBioPassportPhotosOnUsbEnabled", Library.Domain.DomainFieldType.Bool, FeatureName = "ArchivePassportPhotosOnUsb", Bio = true)]
    [IgnoreAttribute]
    public bool ArchiveBioPassportPhotosOnUsbEnabled { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveBioPassportPhotosOnUsbPrice", Library.Domain.DomainFieldType.Money, FeatureName = "ArchivePassportPhotosOnUsb", Bio = true)]
    [IgnoreAttribute]
    public decimal ArchiveBioPassportPhotosOnUsbPrice { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveOnDiscEnabled", Library.Domain.DomainFieldType.Bool, ImplementationDate = "2016-11")]
    [IgnoreAttribute]
    public bool ArchiveOnDiscEnabled { get; set; }
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveOnDiscPrice", Library.Domain.DomainFieldType.Money, ImplementationDate = "2016-11")]
    [IgnoreAttribute]
    public decimal ArchiveOnDiscPrice { get; set; }

    /// <summary>
    /// Among the archive switches, this one is the only one that passes a help key as well as a
    /// caption key.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveOnUsbEnabled", "S_Config_Settings_ArchiveOnUsbEnabled_Help", Library.Domain.DomainFieldType.Bool)]
    [IgnoreAttribute]
    public bool ArchiveOnUsbEnabled { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveOnUsbPrice", Library.Domain.DomainFieldType.Money, ImplementationDate = "2016-11")]
    [IgnoreAttribute]
    public decimal ArchiveOnUsbPrice { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchivePassportPhotosOnUsbEnabled", Library.Domain.DomainFieldType.Bool, FeatureName = "ArchivePassportPhotosOnUsb"), IgnoreAttribute]
    public bool ArchivePassportPhotosOnUsbEnabled { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchivePassportPhotosOnUsbPrice", Library.Domain.DomainFieldType.Money, FeatureName = "ArchivePassportPhotosOnUsb"), IgnoreAttribute]
    public decimal ArchivePassportPhotosOnUsbPrice { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ArchiveToUsbSelectedPhotosProductPrice", Library.Domain.DomainFieldType.Money)]
    [IgnoreAttribute]
    public decimal ArchiveToUsbSelectedPhotosProductPrice { get; set; }

    /// <summary>
    /// LanrenexMatic = true marks this field, as it does AutoRedEyeCorrectionMode. The DefaultValue
    /// is AutoCorrectionLevel.Medium.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AutoCorrectionDefaultLevel", Library.Domain.DomainFieldType.AutoCorrectionLevel, LanrenexMatic = true, ImplementationDate = "2021-05"), System.ComponentModel.DefaultValue(AutoCorrectionLevel.Medium)]
    public AutoCorrectionLevel AutoCorrectionDefaultLevel { get; set; }

    /// <summary>
    /// Declared with the AutoRedEyeCorrectionMode enum and field type, the same as the
    /// AutoRedEyeCorrectionMode property, but without the LanrenexMatic flag. Both default to
    /// Disabled.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AutoCorrectionMode", Library.Domain.DomainFieldType.AutoRedEyeCorrectionMode, ImplementationDate = "2016-11"), System.ComponentModel.DefaultValue(AutoRedEyeCorrectionMode.Disabled)]
    public AutoRedEyeCorrectionMode AutoCorrectionMode { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AutoEnqueueExportDataForLocalClients", Library.Domain.DomainFieldType.Bool, ImplementationDate = "2019-02"), System.ComponentModel.DefaultValue(false)]
    public bool AutoEnqueueExportDataForLocalClients { get; set; }

    /// <summary>
    /// AutoExportStatsDaily, Weekly and Monthly are independent booleans, so any mix of them can be
    /// on at once. AutoExportStatsDirectory has no DefaultValue and starts as null.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Daily", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(false)]
    public bool AutoExportStatsDaily { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Directory", Library.Domain.DomainFieldType.Directory)]
    public string AutoExportStatsDirectory { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Monthly", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(false)]
    public bool AutoExportStatsMonthly { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Weekly", Library.Domain.DomainFieldType.Bool), System.ComponentModel.DefaultValue(false)]
    public bool AutoExportStatsWeekly { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AutoRedEyeCorrectionMode", Library.Domain.DomainFieldType.AutoRedEyeCorrectionMode, LanrenexMatic = true), System.ComponentModel.DefaultValue(AutoRedEyeCorrectionMode.Disabled)]
    public AutoRedEyeCorrectionMode AutoRedEyeCorrectionMode { get; set; }
    /// <summary>
    /// All languages are held in one string with the LanguageList field type. The empty
    /// DefaultValue and a null starting value are two distinct states that readers may meet.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AvailableLanguages", "S_Config_Settings_AvailableLanguages_Help", Library.Domain.DomainFieldType.LanguageList), System.ComponentModel.DefaultValue("")]
    public string AvailableLanguages { get; set; }

    /// <summary>
    /// A TextArray field kept as a single string. The separator between items is not fixed by this
    /// property.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_AvailableSocialNetworks", Library.Domain.DomainFieldType.TextArray), System.ComponentModel.DefaultValue("")]
    public string AvailableSocialNetworks { get; set; }

    /// <summary>
    /// The backup settings carry literal Italian captions in the attribute instead of S_ keys. This
    /// caption describes an HH.MM time and says an empty value means no backup, but the string
    /// format is not checked on assignment.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Esegui il backup alle HH.MM (se vuoto non lo esegue)", Library.Domain.DomainFieldType.String)]
    [IgnoreAttribute]
    public string BackupDayTime { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Esegui il backup in questa cartella", Library.Domain.DomainFieldType.Directory)]
    [IgnoreAttribute]
    public string BackupDestinationDirectory { get; set; }

    /// <summary>
    /// The caption says 0 disables interval backups. Nothing here rejects a negative value.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Esegui il backup ogni N ore dall'avvio del programma (se 0 non lo esegue)", Library.Domain.DomainFieldType.Int)]    
    [IgnoreAttribute]
    public int BackupIntervalInHours { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Esegui il backup all'avvio del programma", Library.Domain.DomainFieldType.Bool)]
    [IgnoreAttribute]
    public bool BackupOnStartup { get; set; }

    /// <summary>
    /// Reuses an output-profile caption key for a batch-printing switch.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_OutputProfiles_PrintOrderSeparatorPages", Library.Domain.DomainFieldType.Bool)]
    [IgnoreAttribute]
    public bool BatchPrintingPrintOrderSeparatorPages { get; set; }

    /// <summary>
    /// Many biometric checks come in pairs: a main threshold with its own DefaultValue, plus a
    /// BiometricWarning property further down that defaults to 0. For example,
    /// BiometricBackgroundDeltaThreshold defaults to 10 and
    /// BiometricWarningBackgroundDeltaThreshold to 0.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_BackgroundDeltaThreshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(10)]
    public int BiometricBackgroundDeltaThreshold { get; set; }

    /// <summary>
    /// Most main thresholds share the help key S_Bio_Threshold, and this one and most that follow
    /// default to 50.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_BackgroundUniformity", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricBackgroundUniformityThreshold { get; set; }
    /// <summary>
    /// Blink and Glasses default to 20, below the common 50.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_Blink", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(20)]
    public int BiometricBlinkConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_Contrast", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricContrastThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_DarkGlasses", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricDarkGlassesConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_IcaoExpression", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricExpressionThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_FaceDarkness", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricFaceDarknessConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_Glasses", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(20)]
    public int BiometricGlassesConfidenceThreshold { get; set; }

    /// <summary>
    /// GlassesReflection, like Quality, defaults to 40.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_GlassesReflection", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(40)]
    public int BiometricGlassesReflectionConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_BackgroundGrayscaleDensity", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricGrayscaleDensityThreshold { get; set; }

    /// <summary>
    /// Has its own help key instead of the shared S_Bio_Threshold, and defaults to 8.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_LeftRightBackgroundDeltaDifference", "S_Bio_LeftRightBackgroundDeltaDifference_HelpMessage", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(8)]
    public int BiometricLeftRightBackgroundDeltaDifference { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_LookingAway", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricLookingAwayConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_MouthOpen", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricMouthOpenConfidenceThreshold { get; set; }

    /// <summary>
    /// Like BackgroundDelta, this threshold passes no help key. It defaults to 20.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_PitchThreshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(20)]
    public int BiometricPitchThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_Pixelation", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricPixelationConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_Quality", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(40)]
    public int BiometricQualityThreshold { get; set; }

    /// <summary>
    /// Among the main biometric thresholds, this is the one whose DefaultValue is 0.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_RedEye", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricRedEyeConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_Sharpness", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricSharpnessThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_SkinReflection", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricSkinReflectionConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Bio_UnnaturalSkinTone", "S_Bio_Threshold", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(50)]
    public int BiometricUnnaturalSkinToneConfidenceThreshold { get; set; }

    /// <summary>
    /// Every warning threshold uses the caption S_Texts_Warning and DefaultValue 0. Their labels
    /// are identical, and only the property name ties each one to its main threshold.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningBackgroundDeltaThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningBackgroundUniformityThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningBlinkConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningContrastThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningDarkGlassesConfidenceThreshold { get; set; }


    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningFaceDarknessConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningGlassesConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningGlassesReflectionConfidenceThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningGrayscaleDensityThreshold { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningLeftRightBackgroundDeltaDifference { get; set; }

    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningLookingAwayConfidenceThreshold { get; set; }

    /// <summary>
    /// Like every biometric value here, this is a plain int with no range check when assigned.
    /// </summary>
    [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Warning", Library.Domain.DomainFieldType.Int), System.ComponentModel.DefaultValue(0)]
    public int BiometricWarningMouthOpenConfidenceThreshold { get; set; }
  }
}
