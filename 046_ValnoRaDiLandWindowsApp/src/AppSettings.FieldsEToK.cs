/*
 * Declares part of the AppSettings partial class as a set of kiosk settings, mostly
 * auto-properties. Their attributes carry a label key, a field type, and optionally a help key, a
 * FeatureName or a product flag, plus DefaultValue, Encrypted and Ignore markers for whatever code
 * reads them. A few read-only properties derive answers from stored values: the order-confirmation
 * checks build on each other, HasSinglePhotoSource reads KioskMode and the per-mode source lists,
 * and the program-tag checks read ProgramTags. KioskMode is the one property here with a
 * hand-written setter, and it calls OnFieldsChanged; assigning any auto-property raises nothing.
 */
using System;
using System.Linq;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.AtalasoftTools;
using System.Windows.Forms;
using System.ComponentModel;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using LanleDor;

namespace ValnoRa.DiLand.WindowsApp
{
    public partial class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider, INotifyPropertyChanged, IFieldsChanged
    {
        #region SessionAttributes

        /// <summary>
        /// DefaultValue from System.ComponentModel is metadata only and never assigns the
        /// auto-property itself. Both EasyPrintPlus fields carry the FeatureName
        /// "EasyPrintPlusIntegration", so keep that string identical on both if they are to stay in
        /// one feature.
        /// </summary>
        [DefaultValue("")]
        [DomainField("S_Config_OrderableObjects_Icon", DomainFieldType.EasyPrintPlusProgramIcon, FeatureName = "EasyPrintPlusIntegration")]
        public string EasyPrintPlusProgramIcon { get; set; }

        [DefaultValue("")]
        [DomainField("S_Texts_Name", DomainFieldType.TextualValue, FeatureName = "EasyPrintPlusIntegration")]
        public string EasyPrintPlusProgramName { get; set; }

        /// <summary>
        /// EditPhotosColumns and EditPhotosRows have no DefaultValue attribute, unlike most numeric
        /// fields in this class, so the attribute supplies no starting value for them.
        /// </summary>
        [DomainField("S_Config_Settings_EditPhotosColumns", DomainFieldType.NumericValue)]
        public int EditPhotosColumns { get; set; }

        [DomainField("S_Config_Settings_EditPhotosRows", DomainFieldType.NumericValue)]
        public int EditPhotosRows { get; set; }
        
        /// <summary>
        /// Start of the EmailPhotoSource settings, which continue through the POP3 fields and the
        /// subject below.
        /// </summary>
        [DomainField("S_Config_Settings_EmailPhotoSourceEmail", DomainFieldType.TextualValue)]
        [DefaultValue("")]
        public string EmailPhotoSourceEmail { get; set; }
        
        /// <summary>
        /// Uses the same S_Texts_Enabled label key as FlashAirEnabled, so the label key alone does
        /// not tell the two fields apart; the property name does.
        /// </summary>
        [DomainField("S_Texts_Enabled", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EmailPhotoSourceEnabled { get; set; }

        [DomainField("S_Texts_Logo", DomainFieldType.LogoFileValue)]
        [DefaultValue("")]
        public string EmailPhotoSourceLogo { get; set; }

        /// <summary>
        /// The setter stores any int, so 0 or a negative day count is kept as given; the default
        /// offered by the attribute is 7.
        /// </summary>
        [DomainField("S_Config_Settings_EmailPhotoSourceNumberOfDaysBeforeEmailsElimination", DomainFieldType.NumericValue)]
        [DefaultValue(7)]
        public int EmailPhotoSourceNumberOfDaysBeforeEmailsElimination { get; set; }
        
        /// <summary>
        /// Host, password and user name are marked Encrypted, but the port and the UseSsl flag are
        /// not. Any handling of Encrypted is left to the code that reads the attribute.
        /// </summary>
        [Encrypted]
        [DomainField("S_Config_FtpUploadProfile_ServerHost", DomainFieldType.TextualValue)]
        [DefaultValue("")]
        public string EmailPhotoSourcePop3Host { get; set; }

        
        [DomainField("S_Texts_Password", DomainFieldType.PasswordValue)]
        [Encrypted]
        [DefaultValue("")]
        public string EmailPhotoSourcePop3Password { get; set; }

        
        /// <summary>
        /// A stored 0, which is also the default, is kept as is. This property never turns 0 into a
        /// real port number.
        /// </summary>
        [DomainField("S_Config_FtpUploadProfile_ServerPort", DomainFieldType.NumericValue)]
        [DefaultValue(0)]
        public int EmailPhotoSourcePop3Port { get; set; }

        [DomainField("S_Texts_UserName", DomainFieldType.TextualValue)]
        [Encrypted]
        [DefaultValue("")]
        public string EmailPhotoSourcePop3Username { get; set; }

        /// <summary>
        /// Defaults to true, unlike most of the on/off flags in this group.
        /// </summary>
        [DomainField("S_Texts_UseSsl", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EmailPhotoSourcePop3UseSsl { get; set; }

        [DomainField("S_Texts_EmailSubject", DomainFieldType.TextualValue)]
        [DefaultValue("")]
        public string EmailPhotoSourceSubject { get; set; }

        /// <summary>
        /// The only field in this file with IxvonoOnly set; compare DiLandOnly on
        /// IsEditOfMultiPhotosEnabled below.
        /// </summary>
        [DomainField("S_Config_Settings_EnableIxvonoPrintersLog", DomainFieldType.LogicValue, IxvonoOnly = true)]
        [DefaultValue(true)]
        public bool EnableIxvonoPrintersLog { get; set; }
        
        /// <summary>
        /// A second string argument to DomainField is a help key next to the label key, as on
        /// EnableHardwareAcceleration and the end-user fields below.
        /// </summary>
        [DomainField("S_Config_Settings_EnableEffects", "S_Config_Settings_EnableEffects_Help", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EnableEffects { get; set; }
        
        [DomainField("S_Config_Settings_EnableHardwareAcceleration", "S_Config_Settings_EnableHardwareAcceleration_Help", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EnableHardwareAcceleration { get; set; }
        
        /// <summary>
        /// All three EndOrderImage fields carry FeatureName "EndOrderImage" and none has a
        /// DefaultValue, so the attribute gives them no starting value.
        /// </summary>
        [DomainField("S_Config_Settings_EndOrderImage", DomainFieldType.DocumentValue, FeatureName="EndOrderImage")]
        public string EndOrderImage { get; set; }
        
        [DomainField("S_Config_Settings_EndOrderImageEnabled", DomainFieldType.LogicValue, FeatureName="EndOrderImage")]
        public bool EndOrderImageEnabled { get; set; }
        
        [DomainField("S_Config_Settings_EndOrderImageMessage", DomainFieldType.TextualValueMultiLines, FeatureName="EndOrderImage")]
        public string EndOrderImageMessage { get; set; }

        [DomainField("S_Config_Settings_EndUserCardRequired", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EndUserCardRequired { get; set; }

        [DomainField("S_Config_Settings_EndUserEmailRequired", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EndUserEmailRequired { get; set; }

        /// <summary>
        /// EndUserInformationsRequired defaults to true, while every specific end-user requirement
        /// flag (card, email, phone, room number, surname) defaults to false.
        /// </summary>
        [DomainField("S_Config_Settings_EndUserInformationsRequired", "S_Config_Settings_EndUserInformationsRequired_Help", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EndUserInformationsRequired { get; set; }

        [DomainField("S_Config_Settings_EndUserPhoneRequired", "S_Config_Settings_EndUserPhoneRequired_Help", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EndUserPhoneRequired { get; set; }

        [DomainField("S_Config_Settings_EndUserRoomNumberRequired", "S_Config_Settings_EndUserRoomNumberRequired_Help", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EndUserRoomNumberRequired { get; set; }

        [DomainField("S_Config_Settings_EndUserSurnameRequired", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EndUserSurnameRequired { get; set; }
        
        [DomainField("S_Config_Settings_EventModeAllowAllMedia", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EventModeAllowAllMedia { get; set; }
        
        [DomainField("S_Config_Settings_EventModeAllowEditPhotos", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EventModeAllowEditPhotos { get; set; }
        
        [DomainField("S_Config_Settings_EventModeDisplayEventPhotosOnSlideshow", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool EventModeDisplayEventPhotosOnSlideshow { get; set; }

        [DomainField("S_Config_Settings_DisplayIdleView", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EventModeDisplayIdleView { get; set; }

        [DomainField("S_Config_Settings_EventModeInputFolder", DomainFieldType.DirectoryValue)]
        public string EventModeInputFolder { get; set; }
        
        /// <summary>
        /// The setters do not compare the two bounds. The default pair is a minimum of 1 and a
        /// maximum of 0.
        /// </summary>
        [DomainField("S_Config_Settings_EventModeMaxQuantityPerProduct", DomainFieldType.NumericValue)]
        [DefaultValue(0)]
        public int EventModeMaxQuantityPerProduct { get; set; }

        [DomainField("S_Config_Settings_EventModeMinQuantityPerProduct", DomainFieldType.NumericValue)]
        [DefaultValue(1)]
        public int EventModeMinQuantityPerProduct { get; set; }

        /// <summary>
        /// Enum settings pair a combo-box DomainFieldType with a DefaultValue given as an enum
        /// member, here PartialMattePaperType.Disabled.
        /// </summary>
        [DomainField("S_Config_IxvonoOutputProfile_PartialMattePaperType", DomainFieldType.PartialMattePaperTypeComboBox)]
        [DefaultValue(PartialMattePaperType.Disabled)]
        public PartialMattePaperType EventModePartialMattePaperType { get; set; }

        [DomainField("S_Texts_CopiesToPrintForEachPhoto", DomainFieldType.NumericValue)]
        [DefaultValue(1)]
        public int EventModePhotoQuantity { get; set; }

        [DomainField("S_Config_Settings_EventModeProduct", DomainFieldType.TextualProductSelection)]
        public string EventModeProduct { get; set; }

        [DomainField("S_Config_Products_ProductPaperType", DomainFieldType.ProductPaperTypeComboBox)]
        [DefaultValue(ProductPaperType.Manual)]
        public ProductPaperType EventModeProductPaperType { get; set; }

        /// <summary>
        /// Semicolon-separated list that HasSinglePhotoSource counts when KioskMode is Event; see
        /// that property for how empty and trailing-semicolon values are counted.
        /// </summary>
        [DomainField("S_Config_Settings_SimplifiedPhotoSources", DomainFieldType.PhotoGridCheckBox, ImplementationDate = "2020-03")]
        [DefaultValue("")]
        public string EventModeSimplifiedPhotoSources { get; set; }

        [DomainField("S_Config_UseDefaultFrames", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool EventModeUseDefaultFrames { get; set; }

        /// <summary>
        /// The label is literal text rather than a resource key. The default size offered is 25.
        /// </summary>
        [DomainField("Photo number font size (0 = number is not displayed)", DomainFieldType.NumericValue)]
        [DefaultValue(25)]
        public int EventPhotoNumberFontSize { get; set; }

        /// <summary>
        /// EventPhotoTinyHeightInPixel and EventPhotoTinyWidthInPixel each carry both DomainField
        /// and Ignore. The attributes are listed in a different order on each, but C# gives
        /// attribute order no meaning.
        /// </summary>
        [DomainField("Altezza foto per slideshow (in pixel)", DomainFieldType.NumericValue)]
        [Ignore]
        public int EventPhotoTinyHeightInPixel { get; set; }

        [Ignore]
        [DomainField("Larghezza foto per slideshow (in pixel)", DomainFieldType.NumericValue)]
        public int EventPhotoTinyWidthInPixel { get; set; }

        [DomainField("S_Config_Settings_EventsDirectory", DomainFieldType.DirectoryValue)]
        public string EventsDirectory { get; set; }

        [DomainField("S_Config_Settings_EventsDirectoryPassword", DomainFieldType.TextualValue)]
        [DefaultValue("")]
        public string EventsDirectoryPassword { get; set; }

        /// <summary>
        /// Shares the label key S_Config_OrderableObjects_Icon with EasyPrintPlusProgramIcon and
        /// ExternalProgramIcon; each of the three uses a different DomainFieldType.
        /// </summary>
        [DomainField("S_Config_OrderableObjects_Icon", DomainFieldType.EventsPhotoSourceIcon, ImplementationDate="2020-02")]
        public string EventsPhotoSourceIcon { get; set; }

        [DomainField("S_Config_OrderableObjects_Name", DomainFieldType.TextualValue, ImplementationDate="2020-02")]
        public string EventsPhotoSourceName { get; set; }

        /// <summary>
        /// ExternalProgramIcon, ExternalProgramName and ExternalProgramPath share FeatureName
        /// "ExternalProgram" and all default to "".
        /// </summary>
        [DomainField("S_Config_OrderableObjects_Icon", DomainFieldType.ExternalProgramIcon, FeatureName="ExternalProgram")]
        [DefaultValue("")]
        public string ExternalProgramIcon { get; set; }

        [DomainField("S_Texts_Name", DomainFieldType.TextualValue, FeatureName="ExternalProgram")]
        [DefaultValue("")]
        public string ExternalProgramName { get; set; }

        [DomainField("S_Texts_Path", DomainFieldType.FileValue, FeatureName="ExternalProgram")]
        [DefaultValue("")]
        public string ExternalProgramPath { get; set; }

        [DomainField("S_Config_Settings_ExternalRepositoryDirectory", DomainFieldType.DirectoryValue)]
        [Ignore]
        public string ExternalRepositoryDirectory { get; set; }

        /// <summary>
        /// These flag defaults are set independently of FaceCorrectionMode, whose own default is
        /// Disabled.
        /// </summary>
        [DomainField("S_Config_Settings_FaceCorrectionLuminanceProcess", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool FaceCorrectionLuminanceProcess { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionLuminanceProcessStrength", DomainFieldType.NumericValue)]
        [DefaultValue(150)]
        public int FaceCorrectionLuminanceProcessStrength { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionLuminanceProcessUpperLimit", DomainFieldType.NumericValue)]
        [DefaultValue(180)]
        public int FaceCorrectionLuminanceProcessUpperLimit { get; set; }

        /// <summary>
        /// Enum setting whose DefaultValue is AutoRedEyeCorrectionMode.Disabled, paired with its
        /// combo-box field type.
        /// </summary>
        [DomainField("S_Config_Settings_FaceCorrection", DomainFieldType.AutoRedEyeCorrectionModeComboBox)]
        [DefaultValue(AutoRedEyeCorrectionMode.Disabled)]
        public AutoRedEyeCorrectionMode FaceCorrectionMode { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionSkinColorProcess", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool FaceCorrectionSkinColorProcess { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionSmoothingProcess", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool FaceCorrectionSmoothingProcess { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionSmoothingProcessColorGamut", DomainFieldType.NumericValue)]
        [DefaultValue(0)]
        public int FaceCorrectionSmoothingProcessColorGamut { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionSmoothingProcessFilter", DomainFieldType.NumericValue)]
        [DefaultValue(50)]
        public int FaceCorrectionSmoothingProcessFilter { get; set; }

        [DomainField("S_Config_Settings_FaceCorrectionSmoothingProcessStrength", DomainFieldType.NumericValue)]
        [DefaultValue(1)]
        public int FaceCorrectionSmoothingProcessStrength { get; set; }
                
        /// <summary>
        /// Four numbered favourite-directory fields with no DefaultValue attribute.
        /// </summary>
        [DomainField("S_Config_Settings_FavoriteDirectorySource1", DomainFieldType.DirectoryValue)]
        public string FavoriteDirectorySource1 { get; set; }

        [DomainField("S_Config_Settings_FavoriteDirectorySource2", DomainFieldType.DirectoryValue)]
        public string FavoriteDirectorySource2 { get; set; }
        
        [DomainField("S_Config_Settings_FavoriteDirectorySource3", DomainFieldType.DirectoryValue)]
        public string FavoriteDirectorySource3 { get; set; }

        [DomainField("S_Config_Settings_FavoriteDirectorySource4", DomainFieldType.DirectoryValue)]
        public string FavoriteDirectorySource4 { get; set; }

        /// <summary>
        /// Pairs by name with FavoriteDirectorySource4; the other three favourite directories have
        /// no delete flag in this file.
        /// </summary>
        [DomainField("S_Config_Settings_FavoriteDirectorySourceDeletePrintedFiles", DomainFieldType.LogicValue)]
        public bool FavoriteDirectorySource4DeletePrintedFiles { get; set; }

        /// <summary>
        /// FlashAir settings: a card name with a fixed default, an enable flag that reuses the
        /// S_Texts_Enabled key, and a by-date flag that defaults to true.
        /// </summary>
        [DomainField("S_Config_Settings_FlashAirCardName", DomainFieldType.TextualValue)]
        [DefaultValue("AlviVikFlashAir")]
        public string FlashAirCardName { get; set; }

        [DomainField("S_Texts_Enabled", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool FlashAirEnabled { get; set; }

        [DomainField("S_Config_Settings_FlashAirGetPhotosByDate", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool FlashAirGetPhotosByDate { get; set; }

        [DomainField("S_Config_Settings_GalleryDirectorySource", DomainFieldType.DirectoryValue)]
        public string GalleryDirectorySource { get; set; }

        /// <summary>
        /// Gamma and green correction steps both default to 0 and reuse the EditPhotoEffects label
        /// keys.
        /// </summary>
        [DomainField("S_Controls_EditPhotoEffects_Gamma", DomainFieldType.NumericValue)]
        [DefaultValue(0)]
        public int GammaCorrectionStep { get; set; }

        /// <summary>
        /// Carries no attributes at all, so unlike its neighbours it has no label, field type or
        /// DefaultValue metadata.
        /// </summary>
        public string GetRenewalInfoFlags { get; set; }

        [DomainField("S_Controls_EditPhotoEffects_Green", DomainFieldType.NumericValue)]
        [DefaultValue(0)]
        public int GreenCorrectionStep { get; set; }

        /// <summary>
        /// True only for ByOperator and ByBarcode; every other OrderConfirmationMode, ByCreditCard
        /// included, gives false. HasToOpenOrdersRequested builds on this result.
        /// </summary>
        public bool HasOrderConfirmationModeWithDelayedProcess
        {
            get
            {
                if (OrderConfirmationMode == OrderConfirmationMode.ByOperator) return true;
                if (OrderConfirmationMode == OrderConfirmationMode.ByBarcode) return true;
                return false;
            }
        }

        /// <summary>
        /// True when the customer has only one place to pick photos from. SendAndPrint always
        /// counts as single. Event and Museum count their own semicolon-separated source lists. Any
        /// other case returns false unless the BramerenLab list below has one entry.
        /// </summary>
        public bool HasSinglePhotoSource
        {
            get
            {
                // SendAndPrint returns before any source list is read, whatever the lists hold.
                if (KioskMode == KioskMode.SendAndPrint) return true;
                if (KioskMode == KioskMode.Event)
                {
                    // String.Split on "" returns one empty element, so a list that reaches Split
                    // as "" counts as a single source. "a" gives Length 1, "a;b" gives 2 and falls
                    // through, and "a;" also gives 2 because of the empty trailing entry.
                    if (StringUtils.OrDefault(EventModeSimplifiedPhotoSources, "").Split(';').Length == 1) return true;
                }
                if (KioskMode == KioskMode.Museum)
                {
                    // Same counting rule as the Event branch, applied to the museum list.
                    if (StringUtils.OrDefault(MuseumModeSimplifiedPhotoSources, "").Split(';').Length == 1) return true;
                }
                // This check is not tied to KioskMode. It is reached whenever the earlier checks
                // did not return, including Event or Museum with several sources. An Event kiosk
                // with "a;b" still returns true when the BramerenLab list holds one entry.
                if (DiLandApp.Core.SystemSettings.IsBramerenLab)
                {
                    if (StringUtils.OrDefault(BramerenLabSimplifiedPhotoSources, "").Split(';').Length == 1) return true;
                }

                // Reached for Standard, for any mode not tested above, and for Event or Museum
                // lists with two or more entries when the BramerenLab branch did not return.
                return false;
            }
        }

        [DomainField("S_Config_Settings_HasToPingAndUploadStats", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool HasToPingAndUploadStats { get; set; }

        /// <summary>
        /// True for ByCreditCard, ByOperator and ByBarcode. ByCreditCard is tested here and the
        /// other two come from HasOrderConfirmationModeWithDelayedProcess. For example, ByBarcode
        /// returns true through the second line, and any mode outside the three returns false.
        /// </summary>
        public bool HasToOpenOrdersRequested
        {
            get
            {
                if (OrderConfirmationMode == OrderConfirmationMode.ByCreditCard) return true;
                return HasOrderConfirmationModeWithDelayedProcess;
            }
        }

        /// <summary>
        /// IdleScreenBackground uses the ImageFileValue field type and defaults to "".
        /// </summary>
        [DefaultValue("")]
        [DomainField("S_Config_Settings_IdleScreenBackground", DomainFieldType.ImageFileValue, ImplementationDate="2018-09")]
        public string IdleScreenBackground { get; set; }

        [DefaultValue("")]
        [DomainField("S_Config_Settings_IDPhotoCardDefaultLogo", DomainFieldType.BackgroundForSinglePhoto)]
        public string IDPhotoCardDefaultLogo { get; set; }

        [DomainField("S_Config_Settings_AlviVikWiFiEnabled", DomainFieldType.LogicValue)]
        [DefaultValue(true)]
        public bool AlviVikWiFiEnabled { get; set; }

        /// <summary>
        /// Enum setting with a help key; its default is ImportOnlyNewPhotos.
        /// </summary>
        [DomainField("S_Config_Settings_ImportEventPhotosStrategy", "S_Config_Settings_ImportEventPhotosStrategy_Help", DomainFieldType.ImportEventPhotosStrategyComboBox)]
        [DefaultValue(ImportEventPhotosStrategy.ImportOnlyNewPhotos)]
        public ImportEventPhotosStrategy ImportEventPhotosStrategy { get; set; }

        [Ignore]
        [DomainField("S_Config_Settings_InTouchKioskCode", "S_Config_Settings_InTouchKioskCode_Help", DomainFieldType.TextualValue)]
        public string InTouchKioskCode { get; set; }

        /// <summary>
        /// Both conditions are required. The stored DiLandWebProcessConfirmationEnabled flag has no
        /// effect here while DomainHelper.IsSelvaLorEnabled() returns false.
        /// </summary>
        public bool IsDiLandWebProcessConfirmationEnabled
	    {
            get
            {
                return DomainHelper.IsSelvaLorEnabled() && DiLandWebProcessConfirmationEnabled;
            }
	    }

        /// <summary>
        /// Carries DiLandOnly, the counterpart of IxvonoOnly on EnableIxvonoPrintersLog above.
        /// </summary>
        [DomainField("S_Config_Settings_IsEditOfMultiPhotosEnabled", DomainFieldType.LogicValue, DiLandOnly = true, ImplementationDate = "2016-11")]
        [DefaultValue(false)]
        public bool IsEditOfMultiPhotosEnabled { get; set; }

        /// <summary>
        /// Delegates to HasProgramTag with a lowercase tag, whereas IsPelrilor below splits
        /// ProgramTags itself.
        /// </summary>
        public bool IsValnetix => HasProgramTag("valnetix");

        /// <summary>
        /// The label is the literal text "Moneygram" rather than a resource key.
        /// </summary>
        [DomainField("Moneygram", DomainFieldType.LogicValue)]
        [DefaultValue(false)]
        public bool IsMoneygramEnabled { get; set; }

        /// <summary>
        /// ProgramTags is lowercased and split on commas with no trimming. "Pelrilor,other"
        /// matches, but "other, pelrilor" does not, because of the leading space. Tags are matched
        /// whole, so "pelrilor2" does not match either.
        /// </summary>
        public bool IsPelrilor => (from s in ProgramTags.ToLower().Split(',') where s == "pelrilor" select s).Contains("pelrilor");

        /// <summary>
        /// Only the store id is checked. Any other Solnovex value may be empty while this still
        /// reports true.
        /// </summary>
        public bool IsSolnovexConfigured => StringUtils.HasContent(SolnovexStoreId);

        /// <summary>
        /// Enum setting that defaults to DisplayAllPrinters; the multi-line custom message below is
        /// stored separately and also defaults to "".
        /// </summary>
        [DomainField("S_Config_Settings_IssuesOnPrintingPrintersBehavior", DomainFieldType.IssuesOnPrintingPrintersBehaviorComboBox)]
        [DefaultValue(IssuesOnPrintingPrintersBehavior.DisplayAllPrinters)]
        public IssuesOnPrintingPrintersBehavior IssuesOnPrintingPrintersBehavior { get; set; }

        [DomainField("S_Config_Settings_IssuesOnPrintingPrintersBehaviorCustomMessage", DomainFieldType.TextualValueMultiLines)]
        [DefaultValue("")]
        public string IssuesOnPrintingPrintersBehaviorCustomMessage { get; set; }

        /// <summary>
        /// KioskMode is read by HasSinglePhotoSource and is the only property in this file with an
        /// explicit backing field and setter.
        /// </summary>
        [DomainField("S_Config_Settings_KioskMode", DomainFieldType.KioskModeComboBox)]
        [DefaultValue(KioskMode.Standard)]
        public KioskMode KioskMode
        {
            get { return _kioskMode; }
            set
            {
                // The value is stored before OnFieldsChanged runs, so anything reading KioskMode
                // during that call sees the new mode. OnFieldsChanged is called on every
                // assignment, even when the value is unchanged, because the setter makes no
                // equality check.
                _kioskMode = value;
                OnFieldsChanged();
            }
        }

        /// <summary>
        /// Uses FeatureName "AirPrint" with a literal label and defaults to false.
        /// </summary>
        [DomainField("AirPrint", DomainFieldType.LogicValue, FeatureName = "AirPrint")]
        [DefaultValue(false)]
        public bool KisAirPrintEnabled { get; set; }

        [DomainField("Hotline", DomainFieldType.TextualValue)]
        [DefaultValue("01 00 00 00 00")]
        public string KisHotline { get; set; }

        /// <summary>
        /// LanleDorAndroidApp and LanleDorAppleApp carry both a DomainField with a store-specific
        /// field type and Ignore.
        /// </summary>
        [DomainField("Android App", DomainFieldType.AndroidAppValue)]
        [Ignore]
        public string LanleDorAndroidApp { get; set; }
        
        [DomainField("Apple App", DomainFieldType.AppleAppValue)]
        [Ignore]
        public string LanleDorAppleApp { get; set; }

        [DomainField("S_Config_Settings_WiFiName", DomainFieldType.TextualValue)]
        [DefaultValue("")]
        public string LanleDorWiFiName { get; set; }
        
        /// <summary>
        /// The label is literal English text. The CameraSelection field type keeps its data in a
        /// single string that defaults to "".
        /// </summary>
        [DomainField("Setup visibility of each memory card", DomainFieldType.CameraSelection)]
        [DefaultValue("")]
        public string KISKioskDevices { get; set; }

        /// <summary>
        /// Enum setting marked Ignore and, unlike the other enum settings in this file, given no
        /// DefaultValue attribute.
        /// </summary>
        [DomainField("Network Connection Type", DomainFieldType.NetworkConnectionTypeComboBox)]
        [Ignore]
        public ENetworkConnectionType KisNetworkConnectionType { get; set; }

        #endregion
    }
}
