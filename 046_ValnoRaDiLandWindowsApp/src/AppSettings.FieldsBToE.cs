/*
 * Declares one slice of the program's settings class as plain auto-properties: biometric
 * thresholds, photo correction values, burn and disc options, display toggles, skin colours,
 * network fields and web order options. Each property carries metadata rather than logic. A
 * DomainField attribute pairs a label (usually an S_ key, sometimes literal text), and optionally
 * a help key, with a DomainFieldType that selects the kind of value, and most properties also
 * carry a System.ComponentModel DefaultValue. Some use Ignore in place of a DefaultValue, and a
 * few have no DomainField at all. Because every accessor is an auto-property, assigning one raises
 * no PropertyChanged event by itself and checks no range or format.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;
using System.Resources;
using System.Windows;

using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// Impostazioni del programma.
	/// </summary>
	public partial class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged, IFieldsChanged
	{
		#region Properties

		/// <summary>
		/// The nine BiometricWarning thresholds all use the S_Texts_Warning label, so the label
		/// alone does not tell them apart and only the property name does. All nine declare 0,
		/// while the two non-warning thresholds in this file declare 50 and 7.
		/// </summary>
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		[DefaultValue(0)]
		public int BiometricWarningPitchThreshold { get; set; }
		/// <summary>
		/// Attribute order has no meaning in C#, so placing DefaultValue before DomainField here
		/// and after it on neighbouring properties changes nothing.
		/// </summary>
		[DefaultValue(0)]
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		public int BiometricWarningPixelationConfidenceThreshold { get; set; }
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		[DefaultValue(0)]
		public int BiometricWarningQualityThreshold { get; set; }
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		[DefaultValue(0)]
		public int BiometricWarningRedEyeConfidenceThreshold { get; set; }
		[DefaultValue(0)]
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		public int BiometricWarningSharpnessThreshold { get; set; }
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		[DefaultValue(0)]
		public int BiometricWarningSkinReflectionConfidenceThreshold { get; set; }
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		[DefaultValue(0)]
		public int BiometricWarningUnnaturalSkinToneConfidenceThreshold { get; set; }
		[DefaultValue(0)]
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		public int BiometricWarningWashedOutConfidenceThreshold { get; set; }
		[DefaultValue(0)]
		[DomainField("S_Texts_Warning", DomainFieldType.IntegerNumber)]
		public int BiometricWarningYawThreshold { get; set; }
		/// <summary>
		/// DefaultValueAttribute is only metadata, so the runtime does not assign 50 to this
		/// auto-property. A freshly constructed instance holds 0 until something assigns the value.
		/// </summary>
		[DomainField("S_Bio_WashedOut", "S_Bio_Threshold", DomainFieldType.IntegerNumber)]
		[DefaultValue(50)]
		public int BiometricWashedOutConfidenceThreshold { get; set; }
		/// <summary>
		/// This threshold has its own label key and declares 7, separate from
		/// BiometricWarningYawThreshold, which declares 0. The two are independent ints, and
		/// nothing here links them.
		/// </summary>
		[DefaultValue(7)]
		[DomainField("S_Bio_YawThreshold", DomainFieldType.IntegerNumber)]
		public int BiometricYawThreshold { get; set; }
		/// <summary>
		/// BlueCorrectionStep, BrightnessCorrectionStep and ContrastCorrectionStep declare 0 while
		/// DefaultCorrectionStep declares 1. None is derived from another in this code.
		/// </summary>
		[DefaultValue(0)]
		[DomainField("S_Controls_EditPhotoEffects_Blue", DomainFieldType.IntegerNumber)]
		public int BlueCorrectionStep { get; set; }
		/// <summary>
		/// This uses the three-argument DomainField form, whose middle string is a _Help key.
		/// BluetoothName below uses the two-argument form, which has no help key.
		/// </summary>
		[DomainField("S_Config_Settings_BluetoothEnabled", "S_Config_Settings_BluetoothEnabled_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool BluetoothEnabled { get; set; }
		[DomainField("S_Config_Settings_BluetoothName", DomainFieldType.Text)]
		[DefaultValue("")]
		public string BluetoothName { get; set; }
		/// <summary>
		/// This shares the S_Controls_EditPhotoEffects_Brightness label with
		/// DefaultCurveBrightnessCorrectionValue further down, so the two look alike by label but
		/// store separate values.
		/// </summary>
		[DefaultValue(0)]
		[DomainField("S_Controls_EditPhotoEffects_Brightness", DomainFieldType.IntegerNumber)]
		public int BrightnessCorrectionStep { get; set; }
		/// <summary>
		/// Both burn prices use Ignore instead of DefaultValue. As decimals with no declared
		/// default, they start at 0m.
		/// </summary>
		[DomainField("S_Config_Settings_BurnRemovableDevicesProductPrice", "S_Config_Settings_BurnRemovableDevicesProductPrice_Help", DomainFieldType.Decimal)]
		[Ignore]
		public decimal BurnRemovableDevicesProductPrice { get; set; }
		[DomainField("S_Config_Settings_BurnSelectedPhotosFileNamePattern", DomainFieldType.Text, ImplementationDate = "2016-12")]
		[DefaultValue("")]
		public string BurnSelectedPhotosFileNamePattern { get; set; }
		[DomainField("S_Config_Settings_BurnSelectedPhotosProductPrice", "S_Config_Settings_BurnSelectedPhotosProductPrice_Help", DomainFieldType.Decimal)]
		[Ignore]
		public decimal BurnSelectedPhotosProductPrice { get; set; }
		/// <summary>
		/// This is typed Directories, while EasyOfficePath uses Directory. These are two distinct
		/// DomainFieldType members.
		/// </summary>
		[DefaultValue("")]
		[DomainField("S_Config_Settings_BurnStorageDirectory", DomainFieldType.Directories)]
		public string BurnStorageDirectory { get; set; }
		/// <summary>
		/// The camera source brightness, contrast and sharpen values reuse the
		/// S_Config_OutputProfiles_Default labels. Their declared defaults are 5, 0 and 5.
		/// </summary>
		[DefaultValue(5)]
		[DomainField("S_Config_OutputProfiles_DefaultBrightness", DomainFieldType.IntegerNumber)]
		public int CameraPhotoSourceBrightness { get; set; }
		[DefaultValue(0)]
		[DomainField("S_Config_OutputProfiles_DefaultContrast", DomainFieldType.IntegerNumber)]
		public int CameraPhotoSourceContrast { get; set; }
		[DomainField("S_PhotoSources_TabletCamera", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool CameraPhotoSourceEnabled { get; set; }
		[DomainField("S_Config_OutputProfiles_DefaultSharpen", DomainFieldType.IntegerNumber)]
		[DefaultValue(5)]
		public int CameraPhotoSourceSharpen { get; set; }
		[DomainField("S_Config_Settings_CameraUsbWiredConnectionPhotoSourceEnabled", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool CameraUsbWiredConnectionPhotoSourceEnabled { get; set; }
		/// <summary>
		/// Named arguments after the field type set extra DomainField properties. DiLandOnly = true
		/// appears here and on CanChangeQuantityInPhotoSelection.
		/// </summary>
		[DomainField("S_Config_Settings_CanAddMoreProductsInPhotoSelection", DomainFieldType.Boolean, DiLandOnly = true, ImplementationDate = "2016-11")]
		[DefaultValue(false)]
		public bool CanAddMoreProductsInPhotoSelection { get; set; }
		[DomainField("S_Config_Settings_CanChangeAdditionalPriceInOrderSummary", DomainFieldType.Boolean, ImplementationDate = "2021-12")]
		[DefaultValue(false)]
		public bool CanChangeAdditionalPriceInOrderSummary { get; set; }
		[DomainField("S_Config_Settings_CanChangeQuantityInPhotoSelection", DomainFieldType.Boolean, DiLandOnly = true, ImplementationDate = "2016-11")]
		[DefaultValue(true)]
		public bool CanChangeQuantityInPhotoSelection { get; set; }
		[DomainField("S_Config_Settings_CanSelectLanguage", "S_Config_Settings_CanSelectLanguage_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool CanSelectLanguage { get; set; }
		/// <summary>
		/// The property has the same name as its enum type. C#'s rule for a member named like its
		/// type lets the DefaultValue argument still bind to an enum constant. The picker uses the
		/// generic ComboBoxEnum field type, whereas DiscReaderModel below has a dedicated
		/// DomainFieldType member.
		/// </summary>
		[DomainField("S_Config_Settings_CardReader", "S_Config_Settings_CardReader_Help", DomainFieldType.ComboBoxEnum)]
		[DefaultValue(CardReaderModel.AtechExS3C)]
		public CardReaderModel CardReaderModel { get; set; }
		/// <summary>
		/// The SelvaLor account fields carry no DefaultValue, so these strings start as null rather
		/// than empty.
		/// </summary>
		[DomainField("S_Config_Settings_SelvaLorAccountCode", DomainFieldType.Text)]
		[Ignore]
		public string SelvaLorAccountCode { get; set; }
		/// <summary>
		/// This is the only property here with an Exportable attribute, naming a Resources folder
		/// through FileInFolder. Its field type is ImageFile, distinct from the ImagePath used by
		/// CustomLogo, and its label is the literal "Logo" rather than an S_ key.
		/// </summary>
		[DomainField("Logo", DomainFieldType.ImageFile)]
		[Exportable(FileInFolder = "Resources")]
		[Ignore]
		public string SelvaLorAccountLogo { get; set; }
		[DomainField("S_Config_Settings_SelvaLorAccountPassword", DomainFieldType.Text)]
		[Ignore]
		public string SelvaLorAccountPassword { get; set; }
		/// <summary>
		/// The label is a literal Italian sentence rather than an S_ key. With neither DefaultValue
		/// nor Ignore, the flag starts false.
		/// </summary>
		[DomainField("Esegui compattazione dei numeri di foto", DomainFieldType.Boolean)]
		public bool CompactEventPhotoNumbersAfterPurge { get; set; }
		/// <summary>
		/// The automatic and manual composition modes are two independent booleans, both declared
		/// true, so both modes are on together by declared default. Nothing here keeps them
		/// mutually exclusive.
		/// </summary>
		[DefaultValue(true)]
		[DomainField("S_Config_Settings_CompositionCreationModeAuto", DomainFieldType.Boolean)]
		public bool CompositionCreationModeAuto { get; set; }
		[DomainField("S_Config_Settings_CompositionCreationModeManual", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool CompositionCreationModeManual { get; set; }
		/// <summary>
		/// This is Ignore-marked with no declared default, so the string starts null.
		/// </summary>
		[DomainField("S_Config_Settings_ComputerId", "S_Config_Settings_ComputerId_Help", DomainFieldType.Text)]
		[Ignore]
		public string ComputerId { get; set; }
		/// <summary>
		/// Configuration and CustomCorrections carry no attributes at all. Neither has a label, a
		/// field type or a declared default, and both start null.
		/// </summary>
		public string Configuration { get; set; }
		[DomainField("S_Controls_EditPhotoEffects_Contrast", DomainFieldType.IntegerNumber)]
		[DefaultValue(0)]
		public int ContrastCorrectionStep { get; set; }
		[DefaultValue("")]
		[DomainField("S_Config_Settings_CurrentCulture", DomainFieldType.Culture)]
		public string CurrentCulture { get; set; }
		public string CustomCorrections { get; set; }
		/// <summary>
		/// This declares 200 but has no DomainField, so it has a default value without a label or
		/// field type.
		/// </summary>
		[DefaultValue(200)]
		public int CustomerMonitorImageSize { get; set; }
		/// <summary>
		/// RequiresReboot = true is set on the font family, the custom logo and all seven
		/// CustomSkin colour strings that follow.
		/// </summary>
		[DomainField("S_Config_Settings_CustomFontFamily", DomainFieldType.FontFamily, RequiresReboot = true)]
		[DefaultValue("")]
		public string CustomFontFamily { get; set; }
		[DomainField("S_Config_Settings_CustomLogo", DomainFieldType.ImagePath, RequiresReboot = true)]
		[DefaultValue("")]
		public string CustomLogo { get; set; }
		/// <summary>
		/// The colour values are plain strings typed Color and declared empty. The property accepts
		/// any text without checking its format.
		/// </summary>
		[DefaultValue("")]
		[DomainField("S_Config_Settings_CustomSkinBackground", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		public string CustomSkinBackground { get; set; }
		[DefaultValue("")]
		[DomainField("S_Config_Settings_CustomSkinDarkOverBackground", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		public string CustomSkinDarkOverBackground { get; set; }
		[DomainField("S_Config_Settings_CustomSkinForeground", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		[DefaultValue("")]
		public string CustomSkinForeground { get; set; }
		[DomainField("S_Config_Settings_CustomSkinLightOverBackground", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		[DefaultValue("")]
		public string CustomSkinLightOverBackground { get; set; }
		[DomainField("S_Config_Settings_CustomSkinSelection", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		[DefaultValue("")]
		public string CustomSkinSelection { get; set; }
		[DefaultValue("")]
		[DomainField("S_Config_Settings_CustomSkinSelectionContrast", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		public string CustomSkinSelectionContrast { get; set; }
		[DomainField("S_Config_Settings_CustomSkinTitleForeground", DomainFieldType.Color, RequiresReboot = true, ImplementationDate = "2021-06")]
		[DefaultValue("")]
		public string CustomSkinTitleForeground { get; set; }
		[DefaultValue("")]
		[DomainField("S_Config_Settings_DataSafetyInformationController", DomainFieldType.Text)]
		public string DataSafetyInformationController { get; set; }
		[DomainField("S_Texts_Default", DomainFieldType.IntegerNumber)]
		[DefaultValue(1)]
		public int DefaultCorrectionStep { get; set; }
		/// <summary>
		/// The three curve defaults and two levels defaults reuse photo-editor labels.
		/// CurveHighlight and CurveShadow each label two properties, so labels repeat across curve
		/// and levels. All five declare 0.
		/// </summary>
		[DefaultValue(0)]
		[DomainField("S_Controls_EditPhotoEffects_Brightness", DomainFieldType.IntegerNumber, ImplementationDate = "2019-12")]
		public int DefaultCurveBrightnessCorrectionValue { get; set; }
		[DomainField("S_Controls_EditPhotoEffects_CurveHighlight", DomainFieldType.IntegerNumber, ImplementationDate = "2019-12")]
		[DefaultValue(0)]
		public int DefaultCurveHighlightCorrectionValue { get; set; }
		[DefaultValue(0)]
		[DomainField("S_Controls_EditPhotoEffects_CurveShadow", DomainFieldType.IntegerNumber, ImplementationDate = "2019-12")]
		public int DefaultCurveShadowCorrectionValue { get; set; }
		[DomainField("S_Config_Settings_DefaultEanCode", DomainFieldType.Text, ImplementationDate = "2023-08")]
		[Ignore]
		public string DefaultEanCode { get; set; }
		[DomainField("S_Config_Settings_DefaultExternalEventsDirectory", DomainFieldType.Directories)]
		[Ignore]
		public string DefaultExternalEventsDirectory { get; set; }
		[DefaultValue(0)]
		[DomainField("S_Controls_EditPhotoEffects_CurveHighlight", DomainFieldType.IntegerNumber, ImplementationDate = "2019-12")]
		public int DefaultLevelsHighlightCorrectionValue { get; set; }
		[DomainField("S_Controls_EditPhotoEffects_CurveShadow", DomainFieldType.IntegerNumber, ImplementationDate = "2019-12")]
		[DefaultValue(0)]
		public int DefaultLevelsShadowCorrectionValue { get; set; }
		/// <summary>
		/// With no DefaultValue or Ignore, this string starts null. It uses the dedicated
		/// DefaultPrintProduct field type and sits beside DefaultPrintProductQuantity, which
		/// declares 1.
		/// </summary>
		[DomainField("S_Config_Settings_DefaultPrintProduct", DomainFieldType.DefaultPrintProduct)]
		public string DefaultPrintProduct { get; set; }
		[DefaultValue(1)]
		[DomainField("S_Texts_Quantity", DomainFieldType.IntegerNumber)]
		public int DefaultPrintProductQuantity { get; set; }
		/// <summary>
		/// The label is literal English text, not an S_ key. The value is a count of seconds
		/// declared as 4, and as a plain int it accepts negatives without any check here.
		/// </summary>
		[DomainField("Wait for N seconds between WiFi activation and AirPrint", DomainFieldType.IntegerNumber)]
		[DefaultValue(4)]
		public int DelayBetweenWiFiActivationAndAirPrintInSeconds3 { get; set; }
		/// <summary>
		/// The declared default is VerifyPayment. Like DiscReaderModel and DisplaysVatAs, this enum
		/// has its own DomainFieldType member named after it.
		/// </summary>
		[DefaultValue(DiLandWebOrderReleaseMode.VerifyPayment)]
		[DomainField("S_Config_Settings_WebOrderReleaseMode", DomainFieldType.DiLandWebOrderReleaseMode)]
		public DiLandWebOrderReleaseMode DiLandWebOrderReleaseMode { get; set; }
		[DefaultValue(false)]
		[DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
		public bool DiLandWebProcessConfirmationEnabled { get; set; }
		/// <summary>
		/// The barcode, order code and password flags declare false, true and true. They are
		/// separate booleans, so any combination can be stored, including all three false.
		/// </summary>
		[DefaultValue(false)]
		[DomainField("S_Texts_Barcode", DomainFieldType.Boolean)]
		public bool DiLandWebSupportsBarcode { get; set; }
		[DomainField("S_Text_OrderCode", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool DiLandWebSupportsOrderCode { get; set; }
		[DomainField("S_Texts_Password", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool DiLandWebSupportsPassword { get; set; }
		/// <summary>
		/// ComboBoxString holds a free string, unlike the enum pickers, and is declared empty.
		/// </summary>
		[DefaultValue("")]
		[DomainField("S_Texts_Printer", DomainFieldType.ComboBoxString)]
		public string DiLandWebUnlockOrderReceiptPrinter { get; set; }
		/// <summary>
		/// Besides the help key, this sets a further named DomainField flag that no other property
		/// in this file sets.
		/// </summary>
		[DomainField("S_Config_Settings_DiscEnabled", "S_Config_Settings_DiscEnabled_Help", DomainFieldType.Boolean, HiddenInKisCube = true)]
		[DefaultValue(true)]
		public bool DiscEnabled { get; set; }
		[DefaultValue(DiscReaderModel.Classic)]
		[DomainField("S_Config_Settings_DiscReader", "S_Config_Settings_DiscReader_Help", DomainFieldType.DiscReaderModel)]
		public DiscReaderModel DiscReaderModel { get; set; }
		[DomainField("S_Config_Settings_DisplayDataSafety", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool DisplayDataSafety { get; set; }
		[DomainField("S_Config_Settings_DisplayFitOrFillImagesWarning", "S_Config_Settings_DisplayFitOrFillImagesWarning_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool DisplayFitOrFillImagesWarning { get; set; }
		[DomainField("S_Config_Settings_DisplayFlagToReceiveEmailMarketing", DomainFieldType.Boolean, ImplementationDate = "2017-06")]
		[DefaultValue(false)]
		public bool DisplayFlagToReceiveEmailMarketing { get; set; }
		[DefaultValue(true)]
		[DomainField("S_Config_Settings_DisplayIdleView", DomainFieldType.Boolean)]
		public bool DisplayIdleView { get; set; }
		[DomainField("S_Config_Settings_DisplayOrderEnvelopeNumbers", "S_Config_Settings_DisplayOrderEnvelopeNumbers_Help", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool DisplayOrderEnvelopeNumbers { get; set; }
		[DomainField("S_Config_Settings_DisplayOrderOperatorDetailsView", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool DisplayOrderOperatorDetailsView { get; set; }
		[DomainField("S_Config_Settings_DisplayOrderSummary", "S_Config_Settings_DisplayOrderSummary_Help", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool DisplayOrderSummary { get; set; }
		[DomainField("S_Config_Settings_DisplayPrintersOnIdleScreen", DomainFieldType.Boolean, ImplementationDate = "2018-05")]
		[DefaultValue(false)]
		public bool DisplayPrintersOnIdleScreen { get; set; }
		[DomainField("S_Config_Settings_DisplayPrintingProgress", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool DisplayPrintingProgress { get; set; }
		[DefaultValue(false)]
		[DomainField("S_Config_Settings_DisplaySeachProductsOption", DomainFieldType.Boolean, ImplementationDate = "2016-11")]
		public bool DisplaySeachProductsOption { get; set; }
		[DomainField("S_Config_Settings_DisplaysVatAs", DomainFieldType.DisplaysVatAs)]
		[DefaultValue(DisplaysVatAs.Vat)]
		public DisplaysVatAs DisplaysVatAs { get; set; }
		[DomainField("S_Config_Settings_DisplayTermsAndAgreement", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool DisplayTermsAndAgreement { get; set; }
		[DomainField("PhotoPrints", DomainFieldType.Boolean)]
		[DefaultValue(false)]
		public bool IxvonoPhotoPrintsWifiEnabled { get; set; }
		/// <summary>
		/// This reuses the DisplayTermsAndAgreement label but declares true instead of false. Two
		/// properties with the same label therefore hold independent values.
		/// </summary>
		[DomainField("S_Config_Settings_DisplayTermsAndAgreement", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool IxvonoQuickLabDisplayTermsAndAgreement { get; set; }
		/// <summary>
		/// The gateway, IP, DNS and subnet mask fields are Text strings with literal labels and
		/// dotted-quad defaults. The gateway and DNS defaults are the same string, and nothing
		/// checks the format on assignment.
		/// </summary>
		[DomainField("Gateway", DomainFieldType.Text)]
		[DefaultValue("192.168.192.90")]
		public string IxvonoQuickLabGateway { get; set; }
		[DomainField("IP", DomainFieldType.Text)]
		[DefaultValue("192.168.192.99")]
		public string IxvonoQuickLabIPAddress { get; set; }
		[DefaultValue("192.168.192.90")]
		[DomainField("DNS", DomainFieldType.Text)]
		public string IxvonoQuickLabPrimaryDNS { get; set; }
		[DefaultValue(true)]
		[DomainField("S_Config_Settings_IxvonoQuickLabSetNetwork", DomainFieldType.Boolean)]
		public bool IxvonoQuickLabSetNetwork { get; set; }
		[DefaultValue("255.255.255.0")]
		[DomainField("Subnet Mask", DomainFieldType.Text)]
		public string IxvonoQuickLabSubnetMask { get; set; }
		[DomainField("S_Config_Settings_IxvonoWiFiEnabled", DomainFieldType.Boolean)]
		[DefaultValue(true)]
		public bool IxvonoWiFiEnabled { get; set; }
		[DefaultValue("0Direct_Wifi_Kiosk")]
		[DomainField("S_Config_Settings_WiFiName", DomainFieldType.Text)]
		public string IxvonoWiFiName { get; set; }
		/// <summary>
		/// The declared default is a semicolon-separated list of eight source names. The property
		/// stores the whole list as one string, keeping the order and separators as written.
		/// </summary>
		[DomainField("S_Config_Settings_SimplifiedPhotoSources", DomainFieldType.PhotoSources)]
		[DefaultValue("MemoryCard;Usb;Apple;Android;WindowsPhone;Folders;FromFolder;FromPhoto")]
		public string BramerenLabSimplifiedPhotoSources { get; set; }
		/// <summary>
		/// This is Ignore-marked with no declared default, so the string starts null.
		/// </summary>
		[DomainField("S_Config_Settings_EanTemplate", "S_Config_Settings_EanTemplate_Help", DomainFieldType.Text)]
		[Ignore]
		public string EanTemplate { get; set; }
		[DefaultValue("")]
		[DomainField("S_Config_Settings_EasyOfficePath", DomainFieldType.Directory)]
		public string EasyOfficePath { get; set; }
		/// <summary>
		/// This is the only property in this file that sets FeatureName. It is a Boolean field
		/// declared false.
		/// </summary>
		[DefaultValue(false)]
		[DomainField("S_Texts_Enabled", DomainFieldType.Boolean, FeatureName = "EasyPrintPlusIntegration")]
		public bool EasyPrintPlusEnabled { get; set; }
		#endregion
		}
}
