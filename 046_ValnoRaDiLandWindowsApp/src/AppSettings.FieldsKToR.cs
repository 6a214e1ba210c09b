/*
 * A block of application settings, each stored in a property whose DomainFieldAttribute gives a
 * label key, an optional help key and an editor type, and sometimes flags such as RequiresReboot,
 * FeatureName, SLProOnly or IxvonoOnly, next to a declared DefaultValueAttribute. Most members are
 * plain auto-properties. The OrderConfirmationMode, PrintProductSelectionMode and ReceiptPrinter
 * setters write a backing field and then raise OnFieldsChanged. The OrderConfirmationMode setter
 * also resets ProcessConfirmationPassword and possibly SupportsLocalPayment before raising it.
 * ReceiptPrinterType and SolnovexSettingsHash have no storage and are recomputed from other
 * settings on every read, so they follow those settings without any extra notification.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    using System;

    public partial class AppSettings : ValnoRa.Base.Configuration.FileSettingsBase, ValnoRa.DiLand.Library.Domain.IValidable, ValnoRa.DiLand.Library.Domain.IDomainFieldsController, ValnoRa.DiLand.Library.Domain.ISessionProvider, System.ComponentModel.INotifyPropertyChanged, ValnoRa.DiLand.Library.Domain.IFieldsChanged
    {
        /// <summary>
        /// The two-argument DomainFieldAttribute form gives only a label key and an editor type;
        /// fields that also show help text, such as Language, pass a help key as the second
        /// argument.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_KisVatReceiptCompanyName", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        [System.ComponentModel.DefaultValueAttribute("Sample Company")]
        public string KisVatReceiptCompanyName { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_KisVatReceiptDisplayMessage", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool KisVatReceiptDisplayMessage { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_KisVatReceiptEmailAddress", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        [System.ComponentModel.DefaultValueAttribute("info@sample-company.example")]
        public string KisVatReceiptEmailAddress { get; set; }
        
        /// <summary>
        /// DefaultValueAttribute only records metadata and does not itself assign the property; the
        /// declared true takes effect only where code reads the attribute and applies it.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_KisWiFiEnabled", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool KisWiFiEnabled { get; set; }

        /// <summary>
        /// Here DefaultValueAttribute comes before DomainFieldAttribute; attribute order on a
        /// member carries no meaning, so both orders used in this file are equivalent.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("it")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_Language", "S_Config_Settings_Language_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.LanguageSelection)]
        public string Language { get; set; }

        /// <summary>
        /// Carries IgnoreAttribute together with a DomainFieldAttribute and declares no
        /// DefaultValueAttribute.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_LastOrderEnvelopeNumber", "S_Config_Settings_LastOrderEnvelopeNumber_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        public int LastOrderEnvelopeNumber { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_LocalNetworkEnabled", "S_Config_Settings_LocalNetworkEnabled_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool LocalNetworkEnabled { get; set; }
        
        /// <summary>
        /// The default is written with the WindowsApp namespace prefix to name the enum type
        /// unambiguously, since the property and its type share the name LowQualityFactor.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_LowQualityFactor", "S_Config_Settings_LowQualityFactor_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.LowQualityFactor)]
        [System.ComponentModel.DefaultValueAttribute(WindowsApp.LowQualityFactor.Medium)]
        public LowQualityFactor LowQualityFactor { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MachineCode", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string MachineCode { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MachineDescription", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string MachineDescription { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MachineGroup", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string MachineGroup { get; set; }

        /// <summary>
        /// The label here is literal text rather than an S_ resource key, as it also is for
        /// NumberOfDaysBeforePhotoAcquisitionsElimination, SolnovexToken and PrintOrderEnvelopeA4.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Media Board", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string MediaBoard { get; set; }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MemoryCardEnabled", "S_Config_Settings_MemoryCardEnabled_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool MemoryCardEnabled { get; set; }

        /// <summary>
        /// The declared default of 0 equals an unassigned int, so an instance holds the same value
        /// whether or not defaults are applied.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MinimumFileSizeInKB", "S_Config_Settings_MinimumFileSizeInKB_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int MinimumFileSizeInKB { get; set; }

        /// <summary>
        /// Unlike the neighbouring string fields, no DefaultValueAttribute is declared, so no
        /// default directory exists for it.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MuseumModeExportOrderDirectory", ValnoRa.DiLand.Library.Domain.DomainFieldType.FolderPath)]
        public string MuseumModeExportOrderDirectory { get; set; }

        /// <summary>
        /// Several choices are held in one semicolon-separated string for a MultipleChoice editor;
        /// the declared default holds two entries split by ';'.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("MuseumModeQRCode;MuseumModeUserId")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_SimplifiedPhotoSources", ValnoRa.DiLand.Library.Domain.DomainFieldType.MultipleChoice)]
        public string MuseumModeSimplifiedPhotoSources { get; set; }
        
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MuseumModeUserIdDirectory", ValnoRa.DiLand.Library.Domain.DomainFieldType.FolderPath)]
        public string MuseumModeUserIdDirectory { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MuseumModeUserIdNumberOfZeros", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        [System.ComponentModel.DefaultValueAttribute(8)]
        public int MuseumModeUserIdNumberOfZeros { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_MuseumModeUserIdPrefix", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        [System.ComponentModel.DefaultValueAttribute("5")]
        public string MuseumModeUserIdPrefix { get; set; }

        /// <summary>
        /// This retention and auto-upload group all carry IgnoreAttribute and declare no
        /// DefaultValueAttribute.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_NumberOfDaysBeforeOrdersElimination", "S_Config_Settings_NumberOfDaysBeforeOrdersElimination_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        public int NumberOfDaysBeforeOrdersElimination { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Elimina le sessioni di caricamento dopo i seguenti giorni", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        public int NumberOfDaysBeforePhotoAcquisitionsElimination { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_NumberOfDaysBeforeSolnovexOrdersElimination", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        public int NumberOfDaysBeforeSolnovexOrdersElimination { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_NumberOfMinutsBeforeOrdersAutoUpload", "S_Config_Settings_NumberOfMinutsBeforeOrdersAutoUpload_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        public int NumberOfMinutsBeforeOrdersAutoUpload { get; set; }
        
        /// <summary>
        /// ImplementationDate and SLProOnly are named attribute properties; the three
        /// OneOrderPhotoSource fields set both to the same values.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OneOrderPhotoSourceArchiveDirectory", ValnoRa.DiLand.Library.Domain.DomainFieldType.FolderPath, ImplementationDate = "2023-06", SLProOnly = true)]
        public string OneOrderPhotoSourceArchiveDirectory { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OneOrderPhotoSourceSourceDirectory", ValnoRa.DiLand.Library.Domain.DomainFieldType.FolderPath, ImplementationDate = "2023-06", SLProOnly = true)]
        public string OneOrderPhotoSourceSourceDirectory { get; set; }

        [System.ComponentModel.DefaultValueAttribute("yyyy-MM-dd-HHmm")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OneOrderPhotoSourceSubdirectory", ValnoRa.DiLand.Library.Domain.DomainFieldType.String, ImplementationDate = "2023-06", SLProOnly = true)]
        public string OneOrderPhotoSourceSubdirectory { get; set; }

        /// <summary>
        /// FeatureName is set to a value matching the property name, and the label key comes from
        /// the S_PhotoSources group rather than S_Config_Settings.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_PhotoSources_OnlineFileTransfer2", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean, FeatureName = "OnlineFileTransfer")]
        public bool OnlineFileTransfer { get; set; }

        /// <summary>
        /// OperatorCanOpenOrders, OperatorCanSetUpProductPrices and OperatorPassword carry no
        /// DomainFieldAttribute, so none of them gets label or editor metadata.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OperatorCanOpenOrders { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OperatorCanSetUpProductPrices { get; set; }

        public string OperatorPassword { get; set; }

        /// <summary>
        /// The declared default None is not Password, so applying it through this setter also
        /// clears ProcessConfirmationPassword.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(OrderConfirmationMode.None)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OrderConfirmationMode", "S_Config_Settings_OrderConfirmationMode_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.OrderConfirmationMode)]
        public OrderConfirmationMode OrderConfirmationMode
        {
            get { return _orderConfirmationMode; }
            set
            {
                // The backing field is written before the checks, so anything they or the
                // OnFieldsChanged handlers read back through the getter already sees the new mode.
                _orderConfirmationMode = value;
                // Any mode other than Password wipes the password to an empty string. Switching
                // from Password to None and back to Password leaves it empty, so it has to be
                // entered again.
                if (value != OrderConfirmationMode.Password)
                {
                    ProcessConfirmationPassword = string.Empty;
                }
                // SupportsLocalPayment is forced off whenever SupportsLocalPaymentVisible is
                // false, so a hidden option cannot stay enabled. Moving back to a state where it
                // is visible does not switch it on again.
                if (!SupportsLocalPaymentVisible)
                {
                    SupportsLocalPayment = false;
                }
                // Raised last, after the dependent fields are adjusted, so listeners see a
                // consistent set of values. No comparison with the old mode is made, so it fires
                // even when the same value is assigned again.
                OnFieldsChanged();
            }
        }

        /// <summary>
        /// No DefaultValueAttribute is declared here or on OrderMaxPrice and OrderMinPrice, so
        /// these limits start at zero unless something assigns them.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OrderMaxNumberOfPrints", "S_Config_Settings_OrderMaxNumberOfPrints_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int OrderMaxNumberOfPrints { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OrderMaxPrice", "S_Config_Settings_OrderMaxPrice_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Decimal)]
        public decimal OrderMaxPrice { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OrderMinPrice", "S_Config_Settings_OrderMinPrice_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Decimal)]
        public decimal OrderMinPrice { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_OrderProcessedMessage", ValnoRa.DiLand.Library.Domain.DomainFieldType.MultiLine)]
        public string OrderProcessedMessage { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PassportPhotosDefault", ValnoRa.DiLand.Library.Domain.DomainFieldType.PrintTreeList)]
        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        public string PassportPhotosDefault { get; set; }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PassportPhotosWithDedicatedScreen", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean, FeatureName="PassportPhotosWithDedicatedScreen")]
        public bool PassportPhotosWithDedicatedScreen { get; set; }

        /// <summary>
        /// Uses the short DefaultValue spelling of the same attribute class; C# accepts both names
        /// for it.
        /// </summary>
        [System.ComponentModel.DefaultValue(ValnoRa.DiLand.Library.Domain.PhotoSortingStrategy.Default)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PhotoSortingStrategy", ValnoRa.DiLand.Library.Domain.DomainFieldType.PhotoSortingStrategy)]
        public ValnoRa.DiLand.Library.Domain.PhotoSortingStrategy PhotoSortingStrategy { get; set; }

        /// <summary>
        /// RequiresReboot = true is also set on ProgramTags, ProtectInternalData and ProxyUserName,
        /// but not on ProxyPassword.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PJP", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean, FeatureName = "PJP", RequiresReboot = true)]
        public bool PJP { get; set; }
        
        /// <summary>
        /// Shares its label key with PrintSolnovexUnlockOrderReceipt, but the two are separate
        /// switches holding separate values.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Enabled", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool PrintDiLandWebUnlockOrderReceipt { get; set; }

        /// <summary>
        /// Marked with EncryptedAttribute but has no DomainFieldAttribute, unlike SolnovexStoreId
        /// and SolnovexStoreDownloaderKey. SolnovexSoftwareLicense is in the same situation.
        /// </summary>
        [ValnoRa.Base.ComponentModel.EncryptedAttribute()]
        public string SolnovexMacAddress { get; set; }

        [System.ComponentModel.DefaultValue(WindowsApp.SolnovexOrderReleaseMode.VerifyPayment)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_SolnovexOrderReleaseMode", ValnoRa.DiLand.Library.Domain.DomainFieldType.SolnovexOrderReleaseMode)]
        public SolnovexOrderReleaseMode SolnovexOrderReleaseMode { get; set; }

        /// <summary>
        /// Has no setter or storage: the value is rebuilt from the store id, the downloader key and
        /// the token each time it is read.
        /// </summary>
        public string SolnovexSettingsHash
        {
            // The id and key go through OrDefault with an empty fallback, and the token is passed
            // as is; string.Join writes a null element as an empty string. Example: id "A", key
            // "K", token "T" join to "A,K,T" before hashing. Because the parts keep their order
            // around commas, changing any one of them, or swapping two, changes the hash.
            get { return Base.StringUtils.Hash(string.Join(",", new string[] { Base.StringUtils.OrDefault(SolnovexStoreId, ""), Base.StringUtils.OrDefault(SolnovexStoreDownloaderKey, ""), SolnovexToken })); }
        }

        [ValnoRa.Base.ComponentModel.EncryptedAttribute()]
        public string SolnovexSoftwareLicense { get; set; }

        [ValnoRa.Base.ComponentModel.EncryptedAttribute()]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_SolnovexStoreDownloaderKey", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string SolnovexStoreDownloaderKey { get; set; }

        /// <summary>
        /// Part of the SolnovexSettingsHash input, as are SolnovexStoreDownloaderKey and
        /// SolnovexToken, so editing any of the three changes that hash.
        /// </summary>
        [ValnoRa.Base.ComponentModel.EncryptedAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_SolnovexStoreID", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string SolnovexStoreId { get; set; }

        /// <summary>
        /// SolnovexSupportsBarcode, SolnovexSupportsOrderCode and SolnovexSupportsPassword take
        /// their labels from generic S_Texts/S_Text keys rather than settings keys.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Barcode", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SolnovexSupportsBarcode { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Text_OrderCode", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool SolnovexSupportsOrderCode { get; set; }

        [System.ComponentModel.DefaultValueAttribute(true)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Password", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool SolnovexSupportsPassword { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.Base.ComponentModel.EncryptedAttribute()]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("Token", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string SolnovexToken { get; set; }

        /// <summary>
        /// Uses the ReceiptPrinterAvailablePrinters editor type and has no setter logic;
        /// ReceiptPrinterType reads only ReceiptPrinter, not this value.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Printer", ValnoRa.DiLand.Library.Domain.DomainFieldType.ReceiptPrinterAvailablePrinters)]
        public string SolnovexUnlockOrderReceiptPrinter { get; set; }

        /// <summary>
        /// Not recomputed: unlike SolnovexSettingsHash it simply keeps whatever string was last
        /// assigned, and it carries no attributes.
        /// </summary>
        public string SolnovexValidTokenConnectionCalledHash { get; set; }
        
        /// <summary>
        /// No DefaultValueAttribute is declared, while PrintOrderEnvelopeA4 below declares true.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintOrderEnvelope", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool PrintOrderEnvelope { get; set; }
        
        /// <summary>
        /// Uses the three-argument form with an empty help key and the literal label "A4".
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("A4", "", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool PrintOrderEnvelopeA4 { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintOrderEnvelopeForSelvaLorOrders", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean, ImplementationDate = "2019-04")]
        public bool PrintOrderEnvelopeForSelvaLorOrders { get; set; }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Texts_Enabled", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool PrintSolnovexUnlockOrderReceipt { get; set; }

        [System.ComponentModel.DefaultValueAttribute(PrintProductChangingMode.AllProducts)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintProductChangingMode", "S_Config_Settings_PrintProductChangingMode_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.PrintProductChangingMode)]
        public PrintProductChangingMode PrintProductChangingMode { get; set; }

        /// <summary>
        /// Like OrderConfirmationMode, this uses a backing field so the setter can raise
        /// OnFieldsChanged after storing the value.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintProductSelectionMode", "S_Config_Settings_PrintProductSelectionMode_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.PrintProductSelectionMode)]
        [System.ComponentModel.DefaultValueAttribute(WindowsApp.PrintProductSelectionMode.PhotosSubcategoriesAndPrints)]
        public PrintProductSelectionMode PrintProductSelectionMode
        {
            get { return _printProductSelectionMode; }
            set
            {
                _printProductSelectionMode = value;
                // Called on every assignment, since the setter does no comparison with the
                // previous value.
                OnFieldsChanged();
            }
        }

        /// <summary>
        /// PrintReceipt, PrintShopReceipt and PrintUnlockOrderReceipt are separate flags;
        /// PrintReceiptOnProcessConfirmation and PrintUnlockOrderReceipt declare no default.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintReceipt", "S_Config_Settings_PrintReceipt_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool PrintReceipt { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintReceiptOnProcessConfirmation", "S_Config_Settings_PrintReceiptOnProcessConfirmation_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool PrintReceiptOnProcessConfirmation { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintShopReceipt", "S_Config_Settings_PrintShopReceipt_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool PrintShopReceipt { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_PrintUnlockOrderReceipt", "S_Config_Settings_PrintUnlockOrderReceipt_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool PrintUnlockOrderReceipt { get; set; }

        /// <summary>
        /// Uses the same label key as ProcessConfirmationPassword below, yet it is a different
        /// property and the OrderConfirmationMode setter does not reset it.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("0000")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProcessConfirmationPassword", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ProcessConfirmationByOperatorPassword { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProcessConfirmationCustomText", "S_Config_Settings_ProcessConfirmationCustomText_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.MultiLine)]
        public string ProcessConfirmationCustomText { get; set; }
        
        /// <summary>
        /// Reset to an empty string when OrderConfirmationMode is set to anything but Password;
        /// assigning it afterwards is not blocked by this property itself.
        /// </summary>
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProcessConfirmationPassword", "S_Config_Settings_ProcessConfirmationPassword_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ProcessConfirmationPassword { get; set; }

        [System.ComponentModel.DefaultValueAttribute(0)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProcessConfirmationTimeoutInMinutes", "S_Config_Settings_ProcessConfirmationTimeoutInMinutes_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int ProcessConfirmationTimeoutInMinutes { get; set; }

        [System.ComponentModel.DefaultValueAttribute(WindowsApp.ProductNameUnitOfMeasure.Centimeters)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProductNameUnitOfMeasure", ValnoRa.DiLand.Library.Domain.DomainFieldType.ProductNameUnitOfMeasure)]
        public ProductNameUnitOfMeasure ProductNameUnitOfMeasure { get; set; }

        [ValnoRa.Base.ComponentModel.IgnoreAttribute()]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProductPriceVisualizationMode", "S_Config_Settings_ProductPriceVisualizationMode_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.ProductPriceVisualizationMode)]
        public ValnoRa.DiLand.Library.Domain.ProductPriceVisualizationMode ProductPriceVisualizationMode { get; set; }
        
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProgramTags", ValnoRa.DiLand.Library.Domain.DomainFieldType.String, RequiresReboot = true)]
        public string ProgramTags { get; set; }
        
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProtectedPhotoSourcesPassword", "S_Config_Settings_ProtectedPhotoSourcesPassword_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ProtectedPhotoSourcesPassword { get; set; }

        [System.ComponentModel.DefaultValueAttribute(true)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProtectInternalData", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean, RequiresReboot = true)]
        public bool ProtectInternalData { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProxyPassword", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ProxyPassword { get; set; }

        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ProxyUserName", ValnoRa.DiLand.Library.Domain.DomainFieldType.String, RequiresReboot = true)]
        public string ProxyUserName { get; set; }

        [System.ComponentModel.DefaultValueAttribute(20)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptAdditionalBottomMarginInMm", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int ReceiptAdditionalBottomMarginInMm { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptDescriptionLine1", "S_Config_Settings_ReceiptDescriptionLine1_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ReceiptDescriptionLine1 { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptDescriptionLine2", "S_Config_Settings_ReceiptDescriptionLine2_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ReceiptDescriptionLine2 { get; set; }

        [System.ComponentModel.DefaultValueAttribute(true)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptEanCodes", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool ReceiptEanCodes { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptFooter", "S_Config_Settings_ReceiptFooter_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ReceiptFooter { get; set; }

        /// <summary>
        /// In this file only this footer has IxvonoOnly = true; ReceiptFooter above has no such
        /// flag.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptFooter2", ValnoRa.DiLand.Library.Domain.DomainFieldType.String, IxvonoOnly = true)]
        public string ReceiptFooter2 { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptGS1DataMatrix", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool ReceiptGS1DataMatrix { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptGS1DataMatrix91", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ReceiptGS1DataMatrix91 { get; set; }

        /// <summary>
        /// Uses the UiLanguageSelection editor type while Language uses LanguageSelection, although
        /// both declare the same default.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("it")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptLanguage", ValnoRa.DiLand.Library.Domain.DomainFieldType.UiLanguageSelection)]
        public string ReceiptLanguage { get; set; }

        /// <summary>
        /// Holds a path string for an ImageFile editor and is empty by default.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_Logo", ValnoRa.DiLand.Library.Domain.DomainFieldType.ImageFile)]
        public string ReceiptLogo { get; set; }

        [System.ComponentModel.DefaultValueAttribute(8)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptMarginInMm", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int ReceiptMarginInMm { get; set; }

        [System.ComponentModel.DefaultValueAttribute(80)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptMaxWidthInMm", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int ReceiptMaxWidthInMm { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptMessage", ValnoRa.DiLand.Library.Domain.DomainFieldType.MultiLine)]
        public string ReceiptMessage { get; set; }

        [System.ComponentModel.DefaultValueAttribute("192.168.1.87")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptNetworkPrinterHost", ValnoRa.DiLand.Library.Domain.DomainFieldType.String)]
        public string ReceiptNetworkPrinterHost { get; set; }

        [System.ComponentModel.DefaultValueAttribute(9100)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptNetworkPrinterPort", ValnoRa.DiLand.Library.Domain.DomainFieldType.Integer)]
        public int ReceiptNetworkPrinterPort { get; set; }

        [System.ComponentModel.DefaultValueAttribute("")]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptPrinter", "S_Config_Settings_ReceiptPrinter_Help", ValnoRa.DiLand.Library.Domain.DomainFieldType.ReceiptPrinter)]
        public string ReceiptPrinter
        {
            get { return _receiptPrinter; }
            set
            {
                _receiptPrinter = value;
                // Raised on every assignment. ReceiptPrinterType derives from this value on read,
                // so it needs no separate update here.
                OnFieldsChanged();
            }
        }

        /// <summary>
        /// Turns the ReceiptPrinter name into a connection type on each read; nothing is cached.
        /// </summary>
        public ReceiptPrinterType ReceiptPrinterType
        {
            get
            {
                // A null ReceiptPrinter matches no case, not even the empty one. It falls to
                // default and reports WindowsPrinter rather than None.
                switch (ReceiptPrinter)
                {
                    // Matching is exact and case-sensitive: "server" does not equal "Server" and
                    // falls to the default branch.
                    case "Server": return ReceiptPrinterType.Server;
                    case "80 Thermal Printer": return ReceiptPrinterType.NetworkPrinter;
                    // Three fixed names map to SerialPort. Any other serial model needs its own
                    // case here, or it is treated as a Windows printer.
                    case "Custom ESC-POS": case "Custom ESC-POS 2": case "Zebra LP 2824": return ReceiptPrinterType.SerialPort;
                    // Only the exact empty string means no printer; it is also the declared
                    // default of ReceiptPrinter.
                    case "": return ReceiptPrinterType.None;
                    // Any other text is taken as the name of a Windows printer, including names
                    // with a different case or extra spaces.
                    default: return ReceiptPrinterType.WindowsPrinter;
                }
            }
        }

        /// <summary>
        /// ReceiptQRCode, ReceiptGS1DataMatrix and ReceiptEanCodes are independent switches; of the
        /// three, only ReceiptEanCodes defaults to true.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(false)]
        [ValnoRa.DiLand.Library.Domain.DomainFieldAttribute("S_Config_Settings_ReceiptQRCode", ValnoRa.DiLand.Library.Domain.DomainFieldType.Boolean)]
        public bool ReceiptQRCode { get; set; }
        
    }
}
