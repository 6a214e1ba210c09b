/*
 * Declares the enums shared by the domain and settings code. DomainFieldType lists the field kinds
 * used by DomainFieldAttribute, and several of its members have the same names as enums declared
 * here. Most other enums tag each member with StringValue text, usually an S_ id of the kind
 * LocManager.GetString looks up in resources. Members without explicit numbers count up from zero,
 * so their order fixes their numeric values.
 */
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region enum DomainFieldType

    /// <summary>
    /// Tipi di campi del dominio.
    /// </summary>
    public enum DomainFieldType
    {
        /// <summary>
        /// Members take the implicit values 0 to 11 in declaration order, so inserting one shifts
        /// every later value wherever these numbers are stored.
        /// </summary>
        String,
        Boolean,
        ProductPaperType,
        Integer,
        FlexyImageStretchMode,
        QuickBookNumberOfPagesMode,
        QuickBookStyle,
        Language,
        ProductNameUnitOfMeasure,
        AutoRedEyeCorrectionMode,
        IxvonoResolution,
        ColorProfile
    }

    #endregion
}

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    #region enum DalvoVikLayoutType

    /// <summary>
    /// Values are explicit and leave gaps (no 2, none from 16 to 19 or from 22 to 29), so casting
    /// an int such as 2 gives an unnamed value instead of an error; keep existing numbers unchanged
    /// when adding members.
    /// </summary>
    public enum DalvoVikLayoutType
    {
        FlexyBookPage = 1,
        FlexyBookCoverAlettaSx = 3,
        FlexyBookCoverBack = 4,
        FlexyBookCoverBandina = 5,
        FlexyBookCoverFront = 6,
        FlexyBookCoverAlettaDx = 7,
        CanvasPage = 8,
        GiftPage = 9,
        GreetingPage = 10,
        Calendar_1_month = 11,
        Calendar_12_months = 12,
        Calendar_6_months = 13,
		Calendar_Images = 14,
		Calendar_Cover = 15,
        Calendar_Style1 = 20,
        Calendar_Style2 = 21,
        Automatic = 30
    }

    #endregion

    #region enum DalvoVikRatio

    public enum DalvoVikRatio
    {
        /// <summary>
        /// Values start at 1, so the default value 0 matches no member. The same holds for
        /// DalvoVikLayoutType.
        /// </summary>
        Square = 1,
        Horizontal = 2,
        Vertical = 3,
        GiftFisso = 4
    }

    #endregion

    #region class ProductOrientation

    /// <summary>
    /// Orientations of a product.
    /// </summary>
    public enum ProductOrientation
    {
        /// <summary>
        /// Each id starts with S_, which LocManager.GetString treats as a resource key; text
        /// without that prefix would be returned unchanged.
        /// </summary>
        [StringValue("S_Config_ProductOrientation_Horizontally")]
        Horizontally,
        [StringValue("S_Config_ProductOrientation_Vertically")]
        Vertically
    } 

    #endregion

    #region class ProductPaperType

    /// <summary>
    /// Paper types of a product.
    /// </summary>
	public enum ProductPaperType
	{
        /// <summary>
        /// Manual is 0, so it is also the value of any ProductPaperType field that was never set.
        /// </summary>
        [StringValue("S_Config_ProductPaperType_Manual")]
        Manual,
        [StringValue("S_Texts_Glossy")]
        Glossy,
        [StringValue("S_Texts_Matte")]
        Matte
	}

    #endregion
    
    #region class ProductNameUnitOfMeasure

    /// <summary>
    /// Units of measure used in product names.
    /// </summary>
    public enum ProductNameUnitOfMeasure
    {
        [StringValue("S_Config_ProductNameUnitOfMeasure_Centimeters")]
        Centimeters,
        [StringValue("S_Config_ProductNameUnitOfMeasure_Inches")]
        Inches
    }

    #endregion

    #region class FlexyImageStretchMode

    /// <summary>
    /// Possibili modalità di stretch per le immagini.
    /// </summary>
    public enum FlexyImageStretchMode
    {
        [StringValue("S_Config_FlexyImageStretchMode_UniformToFill")]
        UniformToFill,
        [StringValue("S_Config_FlexyImageStretchMode_Uniform")]
        Uniform,
        [StringValue("S_Config_FlexyImageStretchMode_Original")]
        Original
    }

    #endregion

    #region enum QuickBookNumberOfPagesMode

    /// <summary>
    /// Modalità con cui viene calcolato il numero di pagine delle QuickBooks.
    /// </summary>
    public enum QuickBookNumberOfPagesMode
    {
        [StringValue("S_Config_QuickBookNumberOfPagesMode_ChoosenByTheUser")]
        ChoosenByTheUser,
        [StringValue("S_Config_QuickBookNumberOfPagesMode_Auto")]
        Auto
    }

    #endregion

    #region enum QuickBookStyle

    /// <summary>
    /// Possible modalità per le QuickBook.
    /// </summary>
    public enum QuickBookStyle
    {
        [StringValue("S_Config_QuickBookStyle_Simple")]
        Simple,
        [StringValue("S_Config_QuickBookStyle_Creative")]
        Creative
    }

    #endregion

    #region enum ProductThemeBackgroundMode

    /// <summary>
    /// The possibile background mode for a product theme.
    /// </summary>
    public enum ProductThemeBackgroundMode
    {
        /// <summary>
        /// The ids use the QuickBookThemeBackgroundMode prefix rather than the enum's own name, so
        /// the resource keys must be spelled that way.
        /// </summary>
        [StringValue("S_Config_QuickBookThemeBackgroundMode_UseOneBackground")]
        UseOneBackground,
        [StringValue("S_Config_QuickBookThemeBackgroundMode_UseAllBackgrounds")]
        UseAllBackgrounds
    }

    #endregion


    #region enum IxvonoResolution

    public enum IxvonoResolution
    {
        /// <summary>
        /// These StringValue texts are literal labels, not S_ ids; passed to LocManager.GetString
        /// they come back unchanged and have no per-language variant.
        /// </summary>
        [StringValue("300 x 300 dpi")]
        Resolution300x300,
        [StringValue("300 x 600 dpi")]
        Resolution300x600
    }

    #endregion


    #region enum PageImagesFillType

    public enum PageImagesFillType
    {
        /// <summary>
        /// Unlike most enums in this file these members carry no StringValue; Auto is 0 and so is
        /// the default.
        /// </summary>
        Auto,
        Empty
    }

    #endregion

    #region enum AutoRedEyeCorrectionMode

    public enum AutoRedEyeCorrectionMode
    {
        /// <summary>
        /// Disabled is 0, so an unset AutoRedEyeCorrectionMode equals Disabled.
        /// </summary>
        [StringValue("S_Config_AutoRedEyeCorrectionMode_Disabled")]
        Disabled,
        [StringValue("S_Config_AutoRedEyeCorrectionMode_EnabledWithPreview")]
        EnabledWithPreview,
        [StringValue("S_Config_AutoRedEyeCorrectionMode_EnabledWithoutPreview")]
        EnabledWithoutPreview
    }

    #endregion
}
