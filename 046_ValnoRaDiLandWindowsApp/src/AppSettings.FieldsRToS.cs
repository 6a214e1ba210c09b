/*
 * Holds one slice of the application settings as attributed properties that drive editing and
 * persistence. Each DomainFieldAttribute gives a label resource key, an optional help key and a
 * DomainFieldType that selects the kind of value or editor. DefaultValue records the expected
 * value when none is stored. Most members are plain auto-properties. Three store into a backing
 * field and then call OnFieldsChanged on every assignment. One read-only property combines
 * KioskMode with the send-and-print photo source, and the XPO Session is exposed beside the
 * settings without a DomainFieldAttribute.
 */
using System.ComponentModel;

using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.DiLand.Library.Domain;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.WindowsApp {
	public partial class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged, IFieldsChanged {
		/// <summary>
		/// DefaultValueAttribute is only metadata and does not assign 10 to this auto-property; the
		/// int starts at 0 unless code that reads the attribute applies it. The same holds for
		/// every DefaultValue in this class.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_ReceiptRtfMargin", "S_Config_Settings_ReceiptRtfMargin_Help", DomainFieldType.Integer)]
		[DefaultValue(10)]
		public int ReceiptRtfMargin { get; set; }

		/// <summary>
		/// Passes an empty help key through the three-argument overload instead of using the
		/// label-and-type overload the other fields use.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_ReceiptRtfPadding", "", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int ReceiptRtfPadding { get; set; }

		/// <summary>
		/// The baud rate and the port name on the next property together describe the serial
		/// connection, with defaults of 9600 and COM1.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_ReceiptSerialPortBaudRate", "S_Config_Settings_ReceiptSerialPortBaudRate_Help", DomainFieldType.Integer)]
		[DefaultValue(9600)]
		public int ReceiptSerialPortBaudRate { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ReceiptSerialPortName", "S_Config_Settings_ReceiptSerialPortName_Help", DomainFieldType.String)]
		[DefaultValue("COM1")]
		public string ReceiptSerialPortName { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ReceiptServerName", DomainFieldType.String)]
		[DefaultValue("")]
		public string ReceiptServerName { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ReceiptTitle", "S_Config_Settings_ReceiptTitle_Help", DomainFieldType.String)]
		[DefaultValue("")]
		public string ReceiptTitle { get; set; }

		/// <summary>
		/// The setter writes _receiptWindowsPrinterType and then calls OnFieldsChanged, so every
		/// assignment raises it, even one that repeats the current value.
		/// default(ReceiptWindowsPrinterType) is the enum's zero value.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_ReceiptWindowsPrinterType", DomainFieldType.Option_ReceiptWindowsPrinterType)]
		[DefaultValue(default(ReceiptWindowsPrinterType))]
		public ReceiptWindowsPrinterType ReceiptWindowsPrinterType { get { return _receiptWindowsPrinterType; } set { _receiptWindowsPrinterType = value; OnFieldsChanged(); } }
	
		/// <summary>
		/// The red, saturation and sharpen correction steps reuse label keys from the photo effects
		/// editor and all default to 0.
		/// </summary>
		[DomainFieldAttribute("S_Controls_EditPhotoEffects_Red", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int RedCorrectionStep { get; set; }

		[DomainFieldAttribute("S_Config_Settings_RemainingPrintsWarningLevel", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int RemainingPrintsWarningLevel { get; set; }

		[DomainFieldAttribute("S_Config_Settings_RemoteConfigurationCode", DomainFieldType.String)]
		[DefaultValue("")]
		public string RemoteConfigurationCode { get; set; }

		/// <summary>
		/// With no DefaultValue, this string auto-property stays null until a value is assigned.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_Repository", DomainFieldType.Directory)]
		public string Repository { get; set; }

		/// <summary>
		/// Carries Ignore instead of a DefaultValue. The four email-photo fields further down are
		/// marked the same way.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_RequiresManualConfirmationBeforeOrderTransfer", "S_Config_Settings_RequiresManualConfirmationBeforeOrderTransfer_Help", DomainFieldType.Boolean)]
		[Ignore]
		public bool RequiresManualConfirmationBeforeOrderTransfer { get; set; }

		[DomainFieldAttribute("S_Config_Settings_RequiresProcessConfirmationOnBurnOperations", "S_Config_Settings_RequiresProcessConfirmationOnBurnOperations_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool RequiresProcessConfirmationOnBurnOperations { get; set; }

		[DomainFieldAttribute("S_Config_Settings_RequiresProcessConfirmationOnLocalPrinters", "S_Config_Settings_RequiresProcessConfirmationOnLocalPrinters_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool RequiresProcessConfirmationOnLocalPrinters { get; set; }

		/// <summary>
		/// Money fields are held as decimal. With no DefaultValue this one starts at 0m.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_RequiresProcessConfirmationOnPriceOrAbove", "S_Config_Settings_RequiresProcessConfirmationOnPriceOrAbove_Help", DomainFieldType.Money)]
		public decimal RequiresProcessConfirmationOnPriceOrAbove { get; set; }

		/// <summary>
		/// Time fields are plain strings, so nothing in this property checks their format.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_RestartTime", DomainFieldType.Time)]
		public string RestartTime { get; set; }

		/// <summary>
		/// FeatureName ties the field to a named feature, as SendReceiptByEmail does further down.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_RotateAllPhotosHorizontallyAfterLoading", DomainFieldType.Boolean, FeatureName = "PJP")]
		[DefaultValue(false)]
		public bool RotateAllPhotosHorizontallyAfterLoading { get; set; }

		[DomainFieldAttribute("S_Config_Settings_RunAsWindowsShell", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool RunAsWindowsShell { get; set; }

		/// <summary>
		/// Unlike the enum defaults written as default(...), this one names AppRunMode.Manual
		/// explicitly.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_RunMode", "S_Config_Settings_RunMode_Help", DomainFieldType.Option_AppRunMode)]
		[DefaultValue(AppRunMode.Manual)]
		public AppRunMode RunMode { get; set; }

		[DomainFieldAttribute("S_Controls_EditPhotoEffects_Saturation", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int SaturationCorrectionStep { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SaveAsPdfDpi", DomainFieldType.Real)]
		[DefaultValue(150)]
		public int SaveAsPdfDpi { get; set; }

		/// <summary>
		/// FileSelect and Directory fields store their paths as strings with no default, so they
		/// stay null until set.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SaveAsPdfWatermark", DomainFieldType.FileSelect)]
		public string SaveAsPdfWatermark { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SaveChangesOnEventPhotosAfterEachOrder", "S_Config_Settings_SaveChangesOnEventPhotosAfterEachOrder_Help", DomainFieldType.Boolean)]
		public bool SaveChangesOnEventPhotosAfterEachOrder { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SaveReceiptsInThisDirectory", DomainFieldType.Directory)]
		public string SaveReceiptsInThisDirectory { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SaveXmlReceiptsInThisDirectory", DomainFieldType.Directory)]
		public string SaveXmlReceiptsInThisDirectory { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ScannerHotFolder", DomainFieldType.Directory, ImplementationDate = "2019-03")]
		[DefaultValue("")]
		public string ScannerHotFolder { get; set; }

		[DomainFieldAttribute("S_PhotoSources_SelectDirectory", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool SelectDirectoryPhotoSourceEnabled { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SelectFitOrFill", "S_Config_Settings_SelectFitOrFill_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool SelectFitOrFill { get; set; }

		/// <summary>
		/// Neither the column count nor the row count has a DefaultValue, so both start at 0.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SelectPhotosColumns", DomainFieldType.Integer)]
		public int SelectPhotosColumns { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SelectPhotosRows", DomainFieldType.Integer)]
		public int SelectPhotosRows { get; set; }

		/// <summary>
		/// Labelled with the fill-images key and defaulting to true.
		/// </summary>
		[DomainFieldAttribute("S_Views_SelectFitOrFill_FillImages", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool SendAndPrintModeApplyCrop { get; set; }

		[DomainFieldAttribute("S_Config_Products_SendAndPrintModeMaxNumberOfPhotos", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int SendAndPrintModeMaxNumberOfPhotos { get; set; }

		/// <summary>
		/// Shares its label key with StandardModePartialMattePaperType, so the two fields show the
		/// same caption. Only the property name tells the send-and-print value from the
		/// standard-mode one.
		/// </summary>
		[DomainFieldAttribute("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.Option_PartialMattePaperType)]
		[DefaultValue(default(PartialMattePaperType))]
		public PartialMattePaperType SendAndPrintModePartialMattePaperType { get; set; }

		/// <summary>
		/// This default feeds SendAndPrintWithOrderConfirmation below. With defaults applied, that
		/// property is true whenever KioskMode is SendAndPrint.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SendAndPrintModePhotoSource", DomainFieldType.Option_SendAndPrintModePhotoSource)]
		[DefaultValue(SendAndPrintModePhotoSource.WiFiWithoutApp)]
		public SendAndPrintModePhotoSource SendAndPrintModePhotoSource { get; set; }

		/// <summary>
		/// A Product field whose value is stored as a string.
		/// </summary>
		[DomainFieldAttribute("S_Config_Products_SingularName", DomainFieldType.Product)]
		public string SendAndPrintModeProduct { get; set; }

		[DomainFieldAttribute("S_Config_Products_ProductPaperType", DomainFieldType.Option_ProductPaperType)]
		[DefaultValue(default(ProductPaperType))]
		public ProductPaperType SendAndPrintModeProductPaperType { get; set; }

		/// <summary>
		/// Copies printed per photo in send-and-print mode, defaulting to 1.
		/// </summary>
		[DomainFieldAttribute("S_Texts_CopiesToPrintForEachPhoto", DomainFieldType.Integer)]
		[DefaultValue(1)]
		public int SendAndPrintModeQuantity { get; set; }

		/// <summary>
		/// Computed from two other settings, with no attribute and no setter, so it cannot be
		/// assigned directly.
		/// </summary>
		public bool SendAndPrintWithOrderConfirmation {
			get {
				// Both conditions must hold. For example, KioskMode.SendAndPrint with source
				// OnlineFileTransfer gives true. The same source under any other kiosk mode gives
				// false, and so does SendAndPrint with any source other than the two listed.
				return KioskMode == KioskMode.SendAndPrint && (SendAndPrintModePhotoSource == SendAndPrintModePhotoSource.OnlineFileTransfer || SendAndPrintModePhotoSource == SendAndPrintModePhotoSource.WiFiWithoutApp);
			}
		}

		/// <summary>
		/// The bio-passport and passport email fields reuse only two generic label keys, Enabled
		/// and Price, so their captions match and just the property names tell them apart.
		/// </summary>
		[DomainFieldAttribute("S_Texts_Enabled", DomainFieldType.Boolean)]
		[Ignore]
		public bool SendBioPassportPhotosViaEmailEnabled { get; set; }

		[DomainFieldAttribute("S_Texts_Price", DomainFieldType.Money)]
		[Ignore]
		public decimal SendBioPassportPhotosViaEmailPrice { get; set; }

		[DomainFieldAttribute("S_Texts_Enabled", DomainFieldType.Boolean)]
		[Ignore]
		public bool SendPassportPhotosViaEmailEnabled { get; set; }

		[DomainFieldAttribute("S_Texts_Price", DomainFieldType.Money)]
		[Ignore]
		public decimal SendPassportPhotosViaEmailPrice { get; set; }

		/// <summary>
		/// Enabled by the named feature and off by default.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SendReceiptByEmail", DomainFieldType.Boolean, FeatureName = "SendReceiptByEmail")]
		[DefaultValue(false)]
		public bool SendReceiptByEmail { get; set; }

		/// <summary>
		/// The only XPO type on this slice, and unlike the settings around it it carries no
		/// DomainFieldAttribute.
		/// </summary>
		public Session Session { get; set; }

		[DomainFieldAttribute("S_Controls_EditPhotoEffects_Sharpen", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int SharpenCorrectionStep { get; set; }

		/// <summary>
		/// Shop identity fields. ShopCity and ShopPostalCode further down have no
		/// DomainFieldAttribute, while the other shop fields do.
		/// </summary>
		[DomainFieldAttribute("S_CardTexts_AddressLine1", DomainFieldType.String)]
		public string ShopAddressLine1 { get; set; }

		[DomainFieldAttribute("S_CardTexts_AddressLine2", DomainFieldType.String)]
		public string ShopAddressLine2 { get; set; }

		public string ShopCity { get; set; }

		[DomainFieldAttribute("S_Views_EndUserInformation_EndUserEmail", DomainFieldType.String)]
		public string ShopEmail { get; set; }

		/// <summary>
		/// An Image field whose value is kept as a string.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_Logo", DomainFieldType.Image)]
		public string ShopLogo { get; set; }

		[DomainFieldAttribute("S_Texts_Name", DomainFieldType.String)]
		public string ShopName { get; set; }

		[DomainFieldAttribute("S_CardTexts_Telephone", DomainFieldType.String)]
		public string ShopPhone { get; set; }

		public string ShopPostalCode { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowCursor", "S_Config_Settings_ShowCursor_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool ShowCursor { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowFileNames", "S_Config_Settings_ShowFileNames_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool ShowFileNames { get; set; }

		/// <summary>
		/// Besides ImplementationDate, this field sets HiddenInSnapLabPlus to true.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_ShowPdfFiles", DomainFieldType.Boolean, ImplementationDate = "2020-09", HiddenInSnapLabPlus = true)]
		[DefaultValue(false)]
		public bool ShowPdfFiles { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowPixelInfo", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool ShowPixelInfo { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowPriceList", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool ShowPriceList { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowRatioHints", "S_Config_Settings_ShowRatioHints_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool ShowRatioHints { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowRawFiles", "S_Config_Settings_ShowRawFiles_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool ShowRawFiles { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowSubtotal", "S_Config_Settings_ShowSubtotal_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool ShowSubtotal { get; set; }

		[DomainFieldAttribute("S_Config_Settings_ShowTakenDates", DomainFieldType.Boolean, ImplementationDate = "2020-01")]
		[DefaultValue(false)]
		public bool ShowTakenDates { get; set; }

		/// <summary>
		/// A general shutdown time followed by one field per weekday. The seven weekday fields
		/// share a single help key.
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

		/// <summary>
		/// The six fields from here onward pass literal captions rather than S_ resource keys as
		/// their labels.
		/// </summary>
		[DomainFieldAttribute("AirPrint Wi-Fi Name", DomainFieldType.String)]
		[DefaultValue("")]
		public string QualanexAirPrintWiFiName { get; set; }

		/// <summary>
		/// The only Directory field in this slice with a non-empty default path.
		/// </summary>
		[DomainFieldAttribute("Qualanex App Ordner", DomainFieldType.Directory)]
		[DefaultValue(@"C:\pic2kiosk")]
		public string QualanexAppHotFolder { get; set; }

		[DomainFieldAttribute("Qualanex App Gerat name", DomainFieldType.String)]
		[DefaultValue("")]
		public string QualanexAppKioskName { get; set; }

		[DomainFieldAttribute("Qualanex App Enabled", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool QualanexWiFiAppsEnabled { get; set; }

		[DomainFieldAttribute("Wi-Fi Without App", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool QualanexWiFiEnabled { get; set; }

		[DomainFieldAttribute("Qualanex App Wi-Fi Name", DomainFieldType.String)]
		[DefaultValue("KioskAppNetwork")]
		public string QualanexWiFiName { get; set; }

		/// <summary>
		/// A MultipleCheckBoxList field that keeps all the selected entries in a single string,
		/// empty by default.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SimplifiedPhotoSources", DomainFieldType.MultipleCheckBoxList, ImplementationDate = "2020-03")]
		[DefaultValue("")]
		public string SimplifiedPhotoSources { get; set; }

		[DomainFieldAttribute("S_Config_Settings_Language", DomainFieldType.Option_Language)]
		[Ignore]
		public string SingleLanguage { get; set; }

		/// <summary>
		/// RequiresReboot is set to true for this field only.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_Skin", DomainFieldType.Option_String, RequiresReboot = true)]
		[DefaultValue("")]
		public string Skin { get; set; }

		[DomainFieldAttribute("S_Texts_Barcode", DomainFieldType.Boolean)]
		public bool SLServerSupportsBarcode { get; set; }

		/// <summary>
		/// Follows the same pattern as ReceiptWindowsPrinterType: it writes
		/// slServerSupportsCreditCard, then calls OnFieldsChanged.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SLServerUnlockModeSupportsCreditCard", DomainFieldType.Boolean)]
		public bool SLServerSupportsCreditCard { get { return slServerSupportsCreditCard; } set { slServerSupportsCreditCard = value; OnFieldsChanged(); } }

		/// <summary>
		/// Shares its label key with the Boolean above but takes an option enum. It also calls
		/// OnFieldsChanged after storing slServerUnlockModeSupportsCreditCard.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SLServerUnlockModeSupportsCreditCard", DomainFieldType.Option_SLServerUnlockModeSupportsCreditCardMode)]
		public SLServerUnlockModeSupportsCreditCardMode SLServerUnlockModeSupportsCreditCard { get { return slServerUnlockModeSupportsCreditCard; } set { slServerUnlockModeSupportsCreditCard = value; OnFieldsChanged(); } }

		[DomainFieldAttribute("S_Config_Settings_SmartphoneCablesEnabled", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool SmartphoneCablesEnabled { get; set; }

		/// <summary>
		/// Defaults to 35. The unit is not given here.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SmartphoneSuggestionTimeout", DomainFieldType.Integer)]
		[DefaultValue(35)]
		public int SmartphoneSuggestionTimeout { get; set; }
		
		/// <summary>
		/// The SMTP group starts here. Password, server host and user name are marked Encrypted,
		/// while display name, from-address and port are not.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_SmtpFromDisplayName", DomainFieldType.String)]
		[DefaultValue("")]
		public string SmtpFromDisplayName { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SmtpFromEmail", DomainFieldType.String)]
		[DefaultValue("")]
		public string SmtpFromEmail { get; set; }

		/// <summary>
		/// A Password field with an empty default.
		/// </summary>
		[DomainFieldAttribute("S_Texts_Password", DomainFieldType.Password)]
		[DefaultValue("")]
		[Encrypted]
		public string SmtpPassword { get; set; }

		/// <summary>
		/// Reuses the FTP upload profile's port and host label keys for SMTP. The port defaults to
		/// 0.
		/// </summary>
		[DomainFieldAttribute("S_Config_FtpUploadProfile_ServerPort", DomainFieldType.Integer)]
		[DefaultValue(0)]
		public int SmtpPort { get; set; }

		[DomainFieldAttribute("S_Config_FtpUploadProfile_ServerHost", DomainFieldType.String)]
		[DefaultValue("")]
		[Encrypted]
		public string SmtpServer { get; set; }

		[DomainFieldAttribute("S_Texts_UserName", DomainFieldType.String)]
		[DefaultValue("")]
		[Encrypted]
		public string SmtpUserName { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SocialNetworksEnabled", "S_Config_Settings_SocialNetworksEnabled_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool SocialNetworksEnabled { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SoftwareUpdateLabel", DomainFieldType.String)]
		[DefaultValue("")]
		public string SoftwareUpdateLabel { get; set; }

		[DomainFieldAttribute("S_Config_Settings_SortPhotosEnabled", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool SortPhotosEnabled { get; set; }

		/// <summary>
		/// Shares its label key with SendAndPrintModePartialMattePaperType, as noted there.
		/// </summary>
		[DomainFieldAttribute("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.Option_PartialMattePaperType)]
		[DefaultValue(default(PartialMattePaperType))]
		public PartialMattePaperType StandardModePartialMattePaperType { get; set; }

		/// <summary>
		/// A StripePaymentMethods field whose selected methods are kept in one string, empty by
		/// default.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_StripeAdditionalPaymentMethods", "S_Config_Settings_StripeAdditionalPaymentMethods_Help", DomainFieldType.StripePaymentMethods)]
		[DefaultValue("")]
		public string StripeAdditionalPaymentMethods { get; set; }

		/// <summary>
		/// The default is a lowercase three-letter currency code.
		/// </summary>
		[DomainFieldAttribute("S_Config_Settings_StripeCurrency", "S_Config_Settings_StripeCurrency_Help", DomainFieldType.Option_StripeCurrency)]
		[DefaultValue("eur")]
		public string StripeCurrency { get; set; }
	}
}
