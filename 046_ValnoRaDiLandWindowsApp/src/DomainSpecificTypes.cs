/*
 * Defines the option sets used by the application's configuration and display. Most members carry
 * a StringValue attribute from ValnoRa.Base.ComponentModel holding either a key with an S_Config_
 * or S_Texts_ prefix or, for the card reader models other than None, a literal model name.
 * DemoType, InitialFlexyEditPageMode, ImportLanrenexZeroConfigurationStrategy,
 * PhotoSourcesToDisplay and ReceiptPrinterType carry no attribute. Apart from AppRunMode, numbers
 * come from declaration order starting at 0, so inserting or reordering members shifts the value
 * of every later member.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    using ValnoRa.Base.ComponentModel;

    /// <summary>
    /// This is the only enum here with explicit values; Manual is 0 and therefore also
    /// default(AppRunMode).
    /// </summary>
    public enum AppRunMode
    {
        [StringValue("S_Config_AppRunMode_Manual")]
        Manual = 0,

        [StringValue("S_Config_AppRunMode_Auto")]
        Auto = 1,
        
        [StringValue("S_Config_AppRunMode_ShellReplacement")]
        ShellReplacement = 2,
    }

    /// <summary>
    /// These members have no StringValue attribute, so no text is attached to them; Standard is 0.
    /// </summary>
    public enum DemoType
    {
        Standard,
        Creative
    }

    /// <summary>
    /// Values run 0 to 3 in declaration order, with Classic as the default.
    /// </summary>
    public enum DiscReaderModel
    {
        [StringValue("S_Config_DiscReaderModel_Classic")]
        Classic, //'S_Config_DiscReaderModel_Classic'
        [StringValue("S_Config_DiscReaderModel_VerticalSlotIn")]
        VerticalSlotIn, //'S_Config_DiscReaderModel_VerticalSlotIn'
        [StringValue("S_Config_DiscReaderModel_HorizontalSlotIn")]
        HorizontalSlotIn, //'S_Config_DiscReaderModel_HorizontalSlotIn'
        [StringValue("S_Config_DiscReaderModel_HorizontalSlotInWithTray")]
        HorizontalSlotInWithTray //'S_Config_DiscReaderModel_HorizontalSlotInWithTray'
    }

    /// <summary>
    /// Values follow declaration order: AtechXm35u is 0, Generic2 is 6, None is 7, and AtechExS3,
    /// declared after None, is 8.
    /// </summary>
    public enum CardReaderModel
    {
        [StringValue("Atech XM-35U")]
        AtechXm35u, //'Atech XM-35U'
        [StringValue("Atech XM-5U (Kiosk 32)")]
        AtechXm5u, //'Atech XM-5U (Kiosk 32)'
        [StringValue("Atech DR-7")]
        AtechDr7, //'Atech DR-7'
        [StringValue("Atech EX-3U")]
        AtechEx3u, //'Atech EX-3U'
        [StringValue("ImageDevice")]
        ImageDevice, //'ImageDevice'
        [StringValue("Generic 1")]
        Generic1, //'Generic 1'
        [StringValue("Generic 2")]
        Generic2,
        /// <summary>
        /// None is not the zero member, so an uninitialised CardReaderModel holds AtechXm35u rather
        /// than None.
        /// </summary>
        [StringValue("S_Config_CardReaderModel_None")]
        None,
        [StringValue("Atech EX-S3")]
        AtechExS3 //'Atech EX-S3'
    }

    public enum KioskMode
    {
        [StringValue("S_Config_KioskMode_Standard")]
        Standard,
        [StringValue("S_Config_KioskMode_Event")]
        Event
    }

    /// <summary>
    /// None is 0 and so the default value; ByBarcode is 5.
    /// </summary>
    public enum OrderConfirmationMode
    {
        [StringValue("S_Config_OrderConfirmationMode_None")]
        None, //'S_Config_OrderConfirmationMode_None'
        [StringValue("S_Config_OrderConfirmationMode_Password")]
        Password, //'S_Config_OrderConfirmationMode_Password'
        [StringValue("S_Config_OrderConfirmationMode_Delayed")]
        Delayed, //'S_Config_OrderConfirmationMode_Delayed'
        [StringValue("S_Config_OrderConfirmationMode_Keypress")]
        Keypress, //'S_Config_OrderConfirmationMode_Keypress'
        [StringValue("S_Config_OrderConfirmationMode_ByOperator")]
        ByOperator, //'S_Config_OrderConfirmationMode_ByOperator'
        [StringValue("S_Config_OrderConfirmationMode_ByBarcode")]
        ByBarcode //'S_Config_OrderConfirmationMode_ByBarcode'
    }

    /// <summary>
    /// Disabled is 0, the default value.
    /// </summary>
    public enum AutoRedEyeCorrectionMode
    {
        [StringValue("S_Config_AutoRedEyeCorrectionMode_Disabled")]
        Disabled, //'Tiltott'
        [StringValue("S_Config_AutoRedEyeCorrectionMode_EnabledWithPreview")]
        EnabledWithPreview, //'Engedélyezett - Automatikus javítás az előnézeti ablakban'
        [StringValue("S_Config_AutoRedEyeCorrectionMode_EnabledWithoutPreview")]
        EnabledWithoutPreview //'Engedélyezett - Automatikus, viszont manuális időigényes javítási lehetőség'

    }

    public enum InitialFlexyEditPageMode
    {
        Default,
        Creative
    }

    /// <summary>
    /// These members have no attached text; Auto is 0 and therefore the default strategy.
    /// </summary>
    public enum ImportLanrenexZeroConfigurationStrategy
    {
        Auto,
        Manual,
        Never
    }

    /// <summary>
    /// Values run from None = 0 to High = 3 in declaration order.
    /// </summary>
    public enum LowQualityFactor
    {
        [StringValue("S_Config_LowQualityFactor_None")]
        None, //'None'
        [StringValue("S_Config_LowQualityFactor_Low")]
        Low, //'Alacsony'
        [StringValue("S_Config_LowQualityFactor_Medium")]
        Medium, //'Közepes'
        [StringValue("S_Config_LowQualityFactor_High")]
        High, //'Magas'
    }

    public enum PhotoSourcesToDisplay
    {
        All,
        OnlyFolders
    }

    /// <summary>
    /// VerifyPayment is 0. The key on OrderRelease uses the S_Config_OrderConfirmationMode_ prefix
    /// rather than this enum's own name.
    /// </summary>
    public enum SolnovexOrderReleaseMode
    {
        [StringValue("S_Config_SolnovexOrderReleaseMode_VerifyPayment")]
        VerifyPayment, //'S_Config_SolnovexOrderReleaseMode_VerifyPayment'
        [StringValue("S_Config_OrderConfirmationMode_OrderRelease")]
        OrderRelease //'S_Config_OrderConfirmationMode_OrderRelease'
    }

    public enum PrintProductChangingMode
    {
        [StringValue("S_Config_PrintProductChangingMode_AllProducts")]
        AllProducts,
        [StringValue("S_Config_PrintProductChangingMode_OnlyProductsInCurrentCategory")]
        OnlyProductsInCurrentCategory,
        [StringValue("S_Config_PrintProductChangingMode_OnlyProductsOfSameOutputProfile")]
        OnlyProductsOfSameOutputProfile
    }

    /// <summary>
    /// PhotosSubcategoriesAndPrints is 0 and the default.
    /// </summary>
    public enum PrintProductSelectionMode
    {
        [StringValue("S_Config_PrintProductSelectionMode_PhotosSubcategoriesAndPrints")]
        PhotosSubcategoriesAndPrints, //'[[[Fotók - Alkategóriák - Nyomatok]]]'
        [StringValue("S_Config_PrintProductSelectionMode_SubcategoriesPhotosAndProducts")]
        SubcategoriesPhotosAndProducts,        //'[[[Alkategóriák - Fotók - Termékek]]]'
        [StringValue("S_Config_PrintProductSelectionMode_SubcategoriesProductsAndPrints")]
        SubcategoriesProductsAndPrints        //'[[[Alkategóriák - Termékek - Nyomatok]]]'
    }

    public enum ProductNameUnitOfMeasure
    {
        [StringValue("S_Config_ProductNameUnitOfMeasure_Centimeters")]
        Centimeters,
        [StringValue("S_Config_ProductNameUnitOfMeasure_Inches")]
        Inches,
    }

    /// <summary>
    /// These are the only S_Texts_ keys in this file; every other key uses S_Config_.
    /// </summary>
    public enum DisplaysVatAs
    {
        [StringValue("S_Texts_VatAmount")]
        Vat,
        [StringValue("S_Texts_TaxAmount")]
        Tax
    }

    /// <summary>
    /// Four members with no attached text; SerialPort is 0.
    /// </summary>
    public enum ReceiptPrinterType
    {
        SerialPort,
        WindowsPrinter,
        Server,
        NetworkPrinter
        
    }

    /// <summary>
    /// Normal is 0 and the default.
    /// </summary>
    public enum WiFiMode
    {
        [StringValue("S_Config_WiFiMode_Normal")]
        Normal,
        [StringValue("S_Config_WiFiMode_AdHoc")]
        AdHoc
    }
}
