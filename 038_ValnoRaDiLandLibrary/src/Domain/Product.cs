using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A product of the catalogue: how its pages are made from the customer's photos, what sizes,
    /// papers and options it offers, which output profile channel produces it and how it is priced.
    /// The kinds of product derive from it; most of their settings are custom properties.
    /// </summary>
    public abstract class Product : GenericProduct
    {
        protected Product(Session session)
            : base(session)
        { }

        #region Persistent properties

        [Association("AdditionalPrintOutputProfileChannel")]
        public OutputProfileChannel AdditionalPrintOutputProfileChannel
        {
            get { return GetPropertyValue<OutputProfileChannel>("AdditionalPrintOutputProfileChannel"); }
            set { SetPropertyValue("AdditionalPrintOutputProfileChannel", value); }
        }

        [Association, Aggregated]
        public XPCollection<ProductAlias> Aliases
        {
            get { return GetCollection<ProductAlias>("Aliases"); }
        }

        [Association, Aggregated]
        public XPCollection<GenericCompositionProductPage> GenericCompositionProductPages
        {
            get { return GetCollection<GenericCompositionProductPage>("GenericCompositionProductPages"); }
        }

        [Exportable]
        public PresentationCategory IDPhotoCardGraphicPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("IDPhotoCardGraphicPresentationCategory"); }
            set { SetPropertyValue("IDPhotoCardGraphicPresentationCategory", value); }
        }

        [Association, Aggregated]
        public XPCollection<ProductProperty> ProductProperties
        {
            get { return GetCollection<ProductProperty>("ProductProperties"); }
        }

        [Association("AutoOutputProfileChannel")]
        public OutputProfileChannel AutoOutputProfileChannel
        {
            get { return GetPropertyValue<OutputProfileChannel>("AutoOutputProfileChannel"); }
            set { SetPropertyValue("AutoOutputProfileChannel", value); }
        }

        [Exportable]
        public PresentationCategory ColorPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("ColorPresentationCategory"); }
            set { SetPropertyValue("ColorPresentationCategory", value); }
        }

        [Exportable]
        [Association("DefaultOutputProfileChannel")]
        public OutputProfileChannel DefaultOutputProfileChannel
        {
            get { return GetPropertyValue<OutputProfileChannel>("DefaultOutputProfileChannel"); }
            set { SetPropertyValue("DefaultOutputProfileChannel", value); }
        }

        public StandardProductFrame DefaultHorizontalFrame
        {
            get { return GetPropertyValue<StandardProductFrame>("DefaultHorizontalFrame"); }
            set { SetPropertyValue("DefaultHorizontalFrame", value); }
        }

        public StandardProductFrame DefaultVerticalFrame
        {
            get { return GetPropertyValue<StandardProductFrame>("DefaultVerticalFrame"); }
            set { SetPropertyValue("DefaultVerticalFrame", value); }
        }

        [Exportable]
        public PresentationCategory FramePresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("FramePresentationCategory"); }
            set { SetPropertyValue("FramePresentationCategory", value); }
        }

        [Exportable]
        public bool IsComposition
        {
            get { return GetPropertyValue<bool>("IsComposition"); }
            set { SetPropertyValue("IsComposition", value); }
        }

        public bool IsSystem
        {
            get { return GetPropertyValue<bool>("IsSystem"); }
            set { SetPropertyValue("IsSystem", value); }
        }

        /// <summary>
        /// The product's EAN code (Ean), printed on receipts.
        /// </summary>
        public string EanCode
        {
            get { return Ean; }
        }

        /// <summary>
        /// The fonts the product's texts may use: those of the repository's Fonts directory.
        /// </summary>
        public List<System.Windows.Media.FontFamily> GetFontFamilies()
        {
            return System.Windows.Media.Fonts.GetFontFamilies(new Uri(DiLandRepository.Current.FontsDirectory.FullName.EnsureSuffix("\\")).AbsoluteUri).ToList();
        }

        [Exportable]
        public PresentationCategory MultiPageGadgetThemePresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("MultiPageGadgetThemePresentationCategory"); }
            set { SetPropertyValue("MultiPageGadgetThemePresentationCategory", value); }
        }

        /// <summary>
        /// The pages of multi-page gifts (their own products and the retailers').
        /// </summary>
        [Association, Aggregated]
        public XPCollection<MultiPageGiftProductPage> MultiPageGiftProductPages
        {
            get { return GetCollection<MultiPageGiftProductPage>("MultiPageGiftProductPages"); }
        }

        [Association, Aggregated]
        public XPCollection<ProductPresentationLink> PresentationLinks
        {
            get { return GetCollection<ProductPresentationLink>("PresentationLinks"); }
        }

        [Association, Aggregated]
        public XPCollection<Product3DView> Product3DViews
        {
            get { return GetCollection<Product3DView>("Product3DViews"); }
        }

        [Exportable]
        public PresentationCategory QuickBookThemePresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("QuickBookThemePresentationCategory"); }
            set { SetPropertyValue("QuickBookThemePresentationCategory", value); }
        }

        [Association]
        public RetailerConfiguration RetailerConfiguration
        {
            get { return GetPropertyValue<RetailerConfiguration>("RetailerConfiguration"); }
            set { SetPropertyValue("RetailerConfiguration", value); }
        }

        [Association]
        [Aggregated]
        public XPCollection<GadgetProductPage> GadgetProductPages
        {
            get { return GetCollection<GadgetProductPage>("GadgetProductPages"); }
        }

        [Association, Aggregated]
        public XPCollection<ShippingMethodPrice> ShippingMethodPrices
        {
            get { return GetCollection<ShippingMethodPrice>("ShippingMethodPrices"); }
        }

        [Exportable]
        public PresentationCategory SizePresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("SizePresentationCategory"); }
            set { SetPropertyValue("SizePresentationCategory", value); }
        }

        [Exportable]
        public SpecialPresentationCategory SpecialPresentationCategory
        {
            get { return GetPropertyValue<SpecialPresentationCategory>("SpecialPresentationCategory"); }
            set { SetPropertyValue("SpecialPresentationCategory", value); }
        }

        [Association, Aggregated]
        public XPCollection<ProductVisibility> Visibilities
        {
            get { return GetCollection<ProductVisibility>("Visibilities"); }
        }

        #endregion

        #region Custom properties

        [Exportable, NonPersistent]
        public bool AlvovexCutExtention
        {
            get { return GetCustomPropertyValue<bool>("AlvovexCutExtention", false); }
            set { SetCustomPropertyValue("AlvovexCutExtention", value); }
        }

        [Exportable, NonPersistent]
        public bool AlvovexCutHole
        {
            get { return GetCustomPropertyValue<bool>("AlvovexCutHole", false); }
            set { SetCustomPropertyValue("AlvovexCutHole", value); }
        }

        [Exportable, NonPersistent]
        public bool AlvovexCutInverse
        {
            get { return GetCustomPropertyValue<bool>("AlvovexCutInverse", false); }
            set { SetCustomPropertyValue("AlvovexCutInverse", value); }
        }

        [Exportable, NonPersistent]
        public double AlvovexCutMinSize
        {
            get { return GetCustomPropertyValue<double>("AlvovexCutMinSize", 0d); }
            set { SetCustomPropertyValue("AlvovexCutMinSize", value); }
        }

        [Exportable, NonPersistent]
        public bool AlvovexCutOptimization
        {
            get { return GetCustomPropertyValue<bool>("AlvovexCutOptimization", false); }
            set { SetCustomPropertyValue("AlvovexCutOptimization", value); }
        }

        [Exportable, NonPersistent]
        public double AlvovexCutSpace
        {
            get { return GetCustomPropertyValue<double>("AlvovexCutSpace", 0d); }
            set { SetCustomPropertyValue("AlvovexCutSpace", value); }
        }

        [Exportable, NonPersistent]
        public double AlvovexCutThreshold
        {
            get { return GetCustomPropertyValue<double>("AlvovexCutThreshold", 0d); }
            set { SetCustomPropertyValue("AlvovexCutThreshold", value); }
        }

        [Exportable, NonPersistent]
        public bool ApplyCropByDefault
        {
            get { return GetCustomPropertyValue<bool>("ApplyCropByDefault", false); }
            set { SetCustomPropertyValue("ApplyCropByDefault", value); }
        }

        [Exportable, NonPersistent]
        public double BarcodeAreaHeightInMm
        {
            get { return GetCustomPropertyValue<double>("BarcodeAreaHeightInMm", 0d); }
            set { SetCustomPropertyValue("BarcodeAreaHeightInMm", value); }
        }

        [Exportable, NonPersistent]
        public double BarcodeAreaLeftInMm
        {
            get { return GetCustomPropertyValue<double>("BarcodeAreaLeftInMm", 0d); }
            set { SetCustomPropertyValue("BarcodeAreaLeftInMm", value); }
        }

        [Exportable, NonPersistent]
        public double BarcodeAreaTopInMm
        {
            get { return GetCustomPropertyValue<double>("BarcodeAreaTopInMm", 0d); }
            set { SetCustomPropertyValue("BarcodeAreaTopInMm", value); }
        }

        [Exportable, NonPersistent]
        public double BarcodeAreaWidthInMm
        {
            get { return GetCustomPropertyValue<double>("BarcodeAreaWidthInMm", 0d); }
            set { SetCustomPropertyValue("BarcodeAreaWidthInMm", value); }
        }

        [Exportable, NonPersistent]
        public string BarcodeType
        {
            get { return GetCustomPropertyValue<string>("BarcodeType", "EAN13"); }
            set { SetCustomPropertyValue("BarcodeType", value); }
        }

        /// <summary>
        /// The ';'-separated two-letter region codes a calendar offers; empty offers them all.
        /// </summary>
        [Exportable, NonPersistent]
        public string CalendarRegions
        {
            get { return GetCustomPropertyValue<string>("CalendarRegions", null); }
            set { SetCustomPropertyValue("CalendarRegions", value); }
        }

        /// <summary>
        /// The ';'-separated culture names the product is offered in; empty offers them all.
        /// </summary>
        [Exportable, NonPersistent]
        public string ProductCultures
        {
            get { return GetCustomPropertyValue<string>("ProductCultures", null); }
            set { SetCustomPropertyValue("ProductCultures", value); }
        }

        [Exportable, NonPersistent]
        public double BindingAreaHeightInMm
        {
            get { return GetCustomPropertyValue<double>("BindingAreaHeightInMm", 0d); }
            set { SetCustomPropertyValue("BindingAreaHeightInMm", value); }
        }

        [Exportable, NonPersistent]
        public double BindingAreaLeftInMm
        {
            get { return GetCustomPropertyValue<double>("BindingAreaLeftInMm", 0d); }
            set { SetCustomPropertyValue("BindingAreaLeftInMm", value); }
        }

        [Exportable, NonPersistent]
        public double BindingAreaTopInMm
        {
            get { return GetCustomPropertyValue<double>("BindingAreaTopInMm", 0d); }
            set { SetCustomPropertyValue("BindingAreaTopInMm", value); }
        }

        [Exportable, NonPersistent]
        public double BindingAreaWidthInMm
        {
            get { return GetCustomPropertyValue<double>("BindingAreaWidthInMm", 0d); }
            set { SetCustomPropertyValue("BindingAreaWidthInMm", value); }
        }

        [Exportable, NonPersistent]
        public int DalvoVikWorkflowID
        {
            get { return GetCustomPropertyValue<int>("DalvoVikWorkflowID", 0); }
            set { SetCustomPropertyValue("DalvoVikWorkflowID", value); }
        }

        /// <summary>
        /// How the product's price is shown in the catalogue; Default takes the setting's mode.
        /// </summary>
        [Exportable, NonPersistent]
        public ProductPriceVisualizationMode PriceVisualizationMode
        {
            get { return GetCustomPropertyValue<ProductPriceVisualizationMode>("PriceVisualizationMode", ProductPriceVisualizationMode.Default); }
            set { SetCustomPropertyValue("PriceVisualizationMode", value); }
        }

        [Exportable, NonPersistent]
        public string DefaultOutputProfileChannelName
        {
            get { return GetCustomPropertyValue<string>("DefaultOutputProfileChannelName", null); }
            set { SetCustomPropertyValue("DefaultOutputProfileChannelName", value); }
        }

        [Exportable, NonPersistent]
        public string DefaultOutputProfileName
        {
            get { return GetCustomPropertyValue<string>("DefaultOutputProfileName", null); }
            set { SetCustomPropertyValue("DefaultOutputProfileName", value); }
        }

        [Exportable, NonPersistent]
        public ProductDesignMode DesignMode
        {
            get { return GetCustomPropertyValue<ProductDesignMode>("DesignMode", ProductDesignMode.Simple); }
            set { SetCustomPropertyValue("DesignMode", value); }
        }

        [Exportable, NonPersistent]
        public string Ean
        {
            get { return GetCustomPropertyValue<string>("Ean", null); }
            set { SetCustomPropertyValue("Ean", value); }
        }

        [Exportable, NonPersistent]
        public FlexyImageStretchMode FlexyImageStretchMode
        {
            get { return GetCustomPropertyValue<FlexyImageStretchMode>("FlexyImageStretchMode", FlexyImageStretchMode.UniformToFill); }
            set { SetCustomPropertyValue("FlexyImageStretchMode", value); }
        }

        [Exportable, NonPersistent]
        public string GS1DataMatrix240
        {
            get { return GetCustomPropertyValue<string>("GS1DataMatrix240", null); }
            set { SetCustomPropertyValue("GS1DataMatrix240", value); }
        }

        [Exportable, NonPersistent]
        public bool IsAvailableInChangeProductList
        {
            get { return GetCustomPropertyValue<bool>("IsAvailableInChangeProductList", true); }
            set { SetCustomPropertyValue("IsAvailableInChangeProductList", value); }
        }

        [Exportable, NonPersistent]
        public bool IsDefaultPrintProduct
        {
            get { return GetCustomPropertyValue<bool>("IsDefaultPrintProduct", false); }
            set { SetCustomPropertyValue("IsDefaultPrintProduct", value); }
        }

        [Exportable, NonPersistent]
        public bool IsRightToLeftCulture
        {
            get { return GetCustomPropertyValue<bool>("IsRightToLeftCulture", false); }
            set { SetCustomPropertyValue("IsRightToLeftCulture", value); }
        }

        [Exportable, NonPersistent]
        public bool ManageFreeNumberOfImages
        {
            get { return GetCustomPropertyValue<bool>("ManageFreeNumberOfImages", false); }
            set { SetCustomPropertyValue("ManageFreeNumberOfImages", value); }
        }

        [Exportable, NonPersistent]
        public double MarginBottomInMm
        {
            get { return GetCustomPropertyValue<double>("MarginBottomInMm", 0d); }
            set { SetCustomPropertyValue("MarginBottomInMm", value); }
        }

        [Exportable, NonPersistent]
        public double MarginLeftInMm
        {
            get { return GetCustomPropertyValue<double>("MarginLeftInMm", 0d); }
            set { SetCustomPropertyValue("MarginLeftInMm", value); }
        }

        [Exportable, NonPersistent]
        public double MarginRightInMm
        {
            get { return GetCustomPropertyValue<double>("MarginRightInMm", 0d); }
            set { SetCustomPropertyValue("MarginRightInMm", value); }
        }

        [Exportable, NonPersistent]
        public double MarginTopInMm
        {
            get { return GetCustomPropertyValue<double>("MarginTopInMm", 0d); }
            set { SetCustomPropertyValue("MarginTopInMm", value); }
        }

        [Exportable, NonPersistent]
        public bool MergeAllPages
        {
            get { return GetCustomPropertyValue<bool>("MergeAllPages", false); }
            set { SetCustomPropertyValue("MergeAllPages", value); }
        }

        [Exportable, NonPersistent]
        public int MinNoOfProductionPages
        {
            get { return GetCustomPropertyValue<int>("MinNoOfProductionPages", 0); }
            set { SetCustomPropertyValue("MinNoOfProductionPages", value); }
        }

        [Exportable, NonPersistent]
        public ProductOutputProfileChannelMode OutputProfileChannelMode
        {
            get { return GetCustomPropertyValue<ProductOutputProfileChannelMode>("OutputProfileChannelMode", ProductOutputProfileChannelMode.Fixed); }
            set { SetCustomPropertyValue("OutputProfileChannelMode", value); }
        }

        [Exportable, NonPersistent]
        public OutputProfileType OutputProfileType
        {
            get { return GetCustomPropertyValue<OutputProfileType>("OutputProfileType", default(OutputProfileType)); }
            set { SetCustomPropertyValue("OutputProfileType", value); }
        }

        [Exportable, NonPersistent]
        public PaperMediaType PaperMediaType
        {
            get { return GetCustomPropertyValue<PaperMediaType>("PaperMediaType", PaperMediaType.Normal); }
            set { SetCustomPropertyValue("PaperMediaType", value); }
        }

        [Exportable, NonPersistent]
        public PartialMattePaperType PartialMattePaperType
        {
            get { return GetCustomPropertyValue<PartialMattePaperType>("PartialMattePaperType", PartialMattePaperType.Disabled); }
            set { SetCustomPropertyValue("PartialMattePaperType", value); }
        }

        [Exportable, NonPersistent]
        public decimal PercentageDiscount
        {
            get { return GetCustomPropertyValue<decimal>("PercentageDiscount", 0m); }
            set { SetCustomPropertyValue("PercentageDiscount", value); }
        }

        [Exportable, NonPersistent]
        public bool PrintInReverseOrder
        {
            get { return GetCustomPropertyValue<bool>("PrintInReverseOrder", false); }
            set { SetCustomPropertyValue("PrintInReverseOrder", value); }
        }

        [Exportable, NonPersistent]
        public bool PrintsUsingPartialMatte
        {
            get { return GetCustomPropertyValue<bool>("PrintsUsingPartialMatte", false); }
            set { SetCustomPropertyValue("PrintsUsingPartialMatte", value); }
        }

        [Exportable, NonPersistent]
        public ProductPriority Priority
        {
            get { return GetCustomPropertyValue<ProductPriority>("Priority", ProductPriority.Normal); }
            set { SetCustomPropertyValue("Priority", value); }
        }

        [Exportable, NonPersistent]
        public ProductPaperType ProductPaperType
        {
            get { return GetCustomPropertyValue<ProductPaperType>("ProductPaperType", ProductPaperType.Manual); }
            set { SetCustomPropertyValue("ProductPaperType", value); }
        }

        [Exportable, NonPersistent]
        public string ProductPaperTypes
        {
            get { return GetCustomPropertyValue<string>("ProductPaperTypes", null); }
            set { SetCustomPropertyValue("ProductPaperTypes", value); }
        }

        [Exportable, NonPersistent]
        public double SafeMarginInMm
        {
            get { return GetCustomPropertyValue<double>("SafeMarginInMm", 0d); }
            set { SetCustomPropertyValue("SafeMarginInMm", value); }
        }

        [Exportable, NonPersistent]
        public bool UsePrintImageOnlyForPositioning
        {
            get { return GetCustomPropertyValue<bool>("UsePrintImageOnlyForPositioning", false); }
            set { SetCustomPropertyValue("UsePrintImageOnlyForPositioning", value); }
        }

        [Exportable, NonPersistent]
        public decimal VatRate
        {
            get { return GetCustomPropertyValue<decimal>("VatRate", -1m); }
            set { SetCustomPropertyValue("VatRate", value); }
        }

        #endregion

        #region Computed properties

        public double BarcodeAreaHeight { get { return MeasureUtils.ConvertMmToPx(BarcodeAreaHeightInMm); } }
        public double BarcodeAreaLeft { get { return MeasureUtils.ConvertMmToPx(BarcodeAreaLeftInMm); } }
        public double BarcodeAreaTop { get { return MeasureUtils.ConvertMmToPx(BarcodeAreaTopInMm); } }
        public double BarcodeAreaWidth { get { return MeasureUtils.ConvertMmToPx(BarcodeAreaWidthInMm); } }
        public double BindingAreaHeight { get { return MeasureUtils.ConvertMmToPx(BindingAreaHeightInMm); } }
        public double BindingAreaLeft { get { return MeasureUtils.ConvertMmToPx(BindingAreaLeftInMm); } }
        public double BindingAreaTop { get { return MeasureUtils.ConvertMmToPx(BindingAreaTopInMm); } }
        public double BindingAreaWidth { get { return MeasureUtils.ConvertMmToPx(BindingAreaWidthInMm); } }

        public abstract ProductCreationMode CreationMode { get; }

        public virtual bool CopyAllFilesBeforePreview { get { return false; } }

        public virtual CoverPhotoStrategy CoverPhotoStrategy { get { return CoverPhotoStrategy.MoveToFirstPosition; } }

        public virtual bool DefaultCreativeLayoutForOnePhotoIsBorderless { get { return false; } }

        public virtual bool RequiresEditOfCoverPhoto { get { return false; } }

        public virtual bool RequiresSelectionOfCoverPhoto { get { return false; } }

        public string FullName
        {
            get { return GetFullName(PaperType.Undefined); }
        }

        public bool HasColors { get { return HasChildren(ColorPresentationCategory); } }
        public bool HasMultiPageGadgetThemes { get { return HasChildren(MultiPageGadgetThemePresentationCategory); } }
        public bool HasFrames { get { return HasChildren(FramePresentationCategory); } }
        public string OutputProfileChannelName { get { return DefaultOutputProfileChannel == null ? string.Empty : DefaultOutputProfileChannel.Name; } }
        public bool HasSizes { get { return HasChildren(SizePresentationCategory); } }

        public virtual string IxvonoCategory { get { return GetCustomPropertyValue<string>("IxvonoCategory", string.Empty); } }

        public bool IsPassportPhoto { get { return this is Products.IPassportPhotoProduct; } }

        public double MarginBottom { get { return MeasureUtils.ConvertMmToPx(MarginBottomInMm); } }
        public double MarginLeft { get { return MeasureUtils.ConvertMmToPx(MarginLeftInMm); } }
        public double MarginRight { get { return MeasureUtils.ConvertMmToPx(MarginRightInMm); } }
        public double MarginTop { get { return MeasureUtils.ConvertMmToPx(MarginTopInMm); } }

        public virtual bool PrintWithBlankRearOnDuplexChannels { get { return false; } }

        public double SafeMargin { get { return MeasureUtils.ConvertMmToPx(SafeMarginInMm); } }

        #endregion

        #region Capabilities

        public virtual bool AlwaysCanChangeQuantity { get { return false; } }
        public virtual bool DisplayPreviewComposition { get { return true; } }
        public virtual bool IsDynamicCalendar { get { return false; } }
        public virtual bool RequiresSingleText { get { return false; } }
        public virtual bool ShowCopies { get { return false; } }
        public virtual bool Supports3DViews { get { return false; } }
        public virtual bool SupportsAutoMinQuantityAndIncrement { get { return false; } }
        public virtual bool SupportsBio { get { return false; } }
        public virtual bool SupportsColors { get { return false; } }

        public virtual bool CanChangeBackgroundFromPhoto { get { return false; } }
        public virtual bool SupportsDalvoVikDefaultLayouts { get { return true; } }
        public virtual bool SupportsDalvoVikFlexyGraphics { get { return false; } }
        /// <summary>
        /// True when the product's pages are edited in the Flexy composition editor.
        /// </summary>
        public virtual bool SupportsFlexy { get { return false; } }

        /// <summary>
        /// Compositions (books, gadgets) have a cover chosen among covers (its
        /// CoverPresentationCategory).
        /// </summary>
        public virtual bool SupportsCovers { get { return this.IsComposition; } }

        public virtual bool SupportsGenericCompositionProductPages { get { return false; } }

        /// <summary>
        /// The weight of one piece, in grams, for the price of home shipping.
        /// </summary>
        public int Weight
        {
            get { return GetCustomPropertyValue<int>("Weight"); }
            set { SetCustomPropertyValue("Weight", value); }
        }
        public virtual bool SupportsDalvoVikFlexyLayoutMode { get { return false; } }
        public virtual bool SupportsFrames { get { return false; } }
        public virtual bool SupportsGadgetProductPage { get { return true; } }

        public virtual bool SupportsPagingInCompositionPreview { get { return true; } }
        public virtual bool SupportsGraphics { get { return true; } }
        public virtual bool SupportsHotFolder { get { return true; } }
        public virtual bool SupportsIDPhotoCardGraphic { get { return false; } }
        public virtual bool SupportsIDPhotoCardGraphicThemes { get { return false; } }
        public virtual bool SupportsIDPhotoCardGraphics { get { return false; } }
        public virtual bool SupportsMargins { get { return true; } }
        public virtual bool SupportsMultiPageGadgetThemes { get { return false; } }
        public virtual bool SupportsPartialMatte { get { return true; } }
        public virtual bool SupportsPercMargin { get { return false; } }
        public virtual bool SupportsPassportPhotosBiometricData { get { return false; } }
        public virtual bool SupportsPreviewUIElement { get { return false; } }
        public virtual bool SupportsPricesPerImage { get { return false; } }
        public virtual bool SupportsPricesPerOrderLine { get { return false; } }
        public virtual bool SupportsPricesPerPage { get { return false; } }
        public virtual bool SupportsQuickBookThemes { get { return true; } }
        public virtual bool SupportsSingleText { get { return false; } }
        public virtual bool SupportsSizes { get { return false; } }
        public virtual bool SupportsSortPages { get { return true; } }
        public virtual bool SupportsTexts { get { return false; } }
        public virtual bool UsePageSize { get { return false; } }

        /// <summary>
        /// The passport photo's face is found and cropped automatically.
        /// </summary>
        [Exportable, NonPersistent]
        public bool ApplyFaceMatic
        {
            get { return GetCustomPropertyValue("ApplyFaceMatic", false); }
            set { SetCustomPropertyValue("ApplyFaceMatic", value); }
        }

        /// <summary>
        /// An order with a line of the product must be archived on USB.
        /// </summary>
        [Exportable, NonPersistent]
        public bool AutoArchiveOnUsb
        {
            get { return GetCustomPropertyValue("AutoArchiveOnUsb", false); }
            set { SetCustomPropertyValue("AutoArchiveOnUsb", value); }
        }

        /// <summary>
        /// An order with a line of the product always gets its index prints.
        /// </summary>
        [Exportable, NonPersistent]
        public bool AutoIndexPrint
        {
            get { return GetCustomPropertyValue("AutoIndexPrint", false); }
            set { SetCustomPropertyValue("AutoIndexPrint", value); }
        }

        /// <summary>
        /// Whether the customer must (Yes), may (Optional) or does not (No) give the photo book a
        /// title.
        /// </summary>
        [Exportable, NonPersistent]
        public YesNoOptional RequiresPhotoBookTitle
        {
            get { return GetCustomPropertyValue("RequiresPhotoBookTitle", YesNoOptional.No); }
            set { SetCustomPropertyValue("RequiresPhotoBookTitle", value); }
        }

        /// <summary>
        /// The quantity a new line of the product starts with.
        /// </summary>
        [Exportable, NonPersistent]
        public int MinimumQuantity
        {
            get { return GetCustomPropertyValue("MinimumQuantity", 1); }
            set { SetCustomPropertyValue("MinimumQuantity", value); }
        }

        /// <summary>
        /// The step by which the quantity of a line of the product goes up or down.
        /// </summary>
        [Exportable, NonPersistent]
        public int QuantityIncrementationStep
        {
            get { return GetCustomPropertyValue("QuantityIncrementationStep", 1); }
            set { SetCustomPropertyValue("QuantityIncrementationStep", value); }
        }

        /// <summary>
        /// The photos of its lines go on index prints when it fits the settings' maximum size, as
        /// GetNoOfIndexPrints asks.
        /// </summary>
        public bool SupportsIndexPrint
        {
            get { return FitsInMaxSize(Settings.GetSettings(Session).IndexPrintMaxSizeInMm); }
        }

        [Exportable, NonPersistent]
        public string PartialMatteHorizontalImage
        {
            get { return GetCustomPropertyValue<string>("PartialMatteHorizontalImage", null); }
            set { SetCustomPropertyValue("PartialMatteHorizontalImage", value); }
        }

        [Exportable, NonPersistent]
        public string PartialMatteVerticalImage
        {
            get { return GetCustomPropertyValue<string>("PartialMatteVerticalImage", null); }
            set { SetCustomPropertyValue("PartialMatteVerticalImage", value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Whether an ID card graphic fits the product's pages.
        /// </summary>
        public virtual bool AcceptIDPhotoCardGraphic(IDPhotoCardGraphic graphic) { return false; }

        /// <summary>
        /// Where the photo of the page (0 is the first) lies on the gift's preview: that of the
        /// product's multi-page gift page of that number (1 is the first); null when it has none.
        /// </summary>
        public virtual GiftPositionData GetGiftPositionData(OrderLine orderLine, int page)
        {
            var giftPage = GetMultiPageGiftProductPage(page);
            return giftPage != null ? giftPage.GetGiftPositionData(orderLine, page) : null;
        }

        /// <summary>
        /// The layout area of a page when the order line decides it; null leaves the template's.
        /// By default the product's own layout area of that page (GetLayoutArea).
        /// </summary>
        public virtual FlexyRect? GetLayoutAreaByOrderLine(OrderLine orderLine, int page, double width, double height) { return GetLayoutArea(page, width, height); }

        /// <summary>
        /// The partial matte image of the photo's orientation.
        /// </summary>
        public string GetPartialMatteFileByOrientation(double width, double height)
        {
            return width > height ? PartialMatteHorizontalImage : PartialMatteVerticalImage;
        }

        /// <summary>
        /// Where, in pixels of the composed file, the print lies after PostCompose: the whole page
        /// unless a product places it.
        /// </summary>
        public virtual Rect GetPostComposePrintRect()
        {
            var channel = DefaultOutputProfileChannel;
            return channel == null ? Rect.Empty : new Rect(0, 0, channel.MaxWidthInPixels, channel.MaxHeightInPixels);
        }

        /// <summary>
        /// The product's prices in every price list, as exported data.
        /// </summary>
        public XElement GetPricesExpNode()
        {
            var files = new List<ExportDataJobFileInfo>();
            return new XElement("Product",
                new XAttribute("Sys_Oid", GlobalUniqueId),
                new XAttribute("Name", Name.OrDefault("")),
                new XAttribute("ProductCode", ProductCode.OrDefault("")),
                Visibilities.Select(x => x.GetExpNode(files, false)));
        }

        /// <summary>
        /// Makes price the single price of the product in the price list for the photo source.
        /// </summary>
        public void SetPrice(PriceList priceList, decimal price, decimal fixFee, PhotoSource photoSource, bool overrideServerProductPrices)
        {
            var visibility = GetVisibility(priceList, photoSource);
            visibility.DeleteAllPrices();
            visibility.Prices.Add(new ProductPrice(Session) { FromQuantity = 1, Price = price, FixFee = fixFee });
            visibility.OverrideServerProductPrices = overrideServerProductPrices;
        }

        /// <summary>
        /// The background of the pages the product composes by itself: plain white.
        /// </summary>
        protected string GetOrderPageBackground()
        {
            return XamlUtils.ConvertObjectToString(new System.Windows.Controls.Border { Background = System.Windows.Media.Brushes.White });
        }

        /// <summary>
        /// The photo's frame on the gift's preview: the frame image, with the photo in its hole.
        /// </summary>
        protected GiftPositionData GetProductFrameGiftPositionData(OrderLine orderLine, int page)
        {
            var frame = orderLine.GetImageByPagePosition(page).ProductFrame as StandardProductFrame;
            if (frame == null || !frame.FrameFile.Exists)
            {
                return null;
            }
            var frameImage = ImagingUtils.GetBitmapImageOrNull(frame.FrameFile.FullName, true);
            return new GiftPositionData
            {
                BackgroundImage = frameImage,
                OverlayImage = frameImage,
                HolePositionBasedOnBackgroundImage = new Rect(frame.ImageX, frame.ImageY, frame.ImageWidth, frame.ImageHeight)
            };
        }

        /// <summary>
        /// A dashed line over the crop where the channel's production tolerance ends.
        /// </summary>
        protected FrameworkElement GetProductionToleranceInsideCropElement(Size parentElementSize, OutputProfileChannel channel)
        {
            if (channel == null || channel.MaxWidth <= 0 || channel.MaxHeight <= 0)
            {
                return null;
            }
            double scaleX = parentElementSize.Width / channel.MaxWidth, scaleY = parentElementSize.Height / channel.MaxHeight;
            var rectangle = new System.Windows.Shapes.Rectangle
            {
                Width = Math.Max(0, parentElementSize.Width - (channel.ToleranceLeft + channel.ToleranceRight) * scaleX),
                Height = Math.Max(0, parentElementSize.Height - (channel.ToleranceTop + channel.ToleranceBottom) * scaleY),
                Stroke = System.Windows.Media.Brushes.Red,
                StrokeDashArray = new System.Windows.Media.DoubleCollection { 4, 4 }
            };
            System.Windows.Controls.Canvas.SetLeft(rectangle, channel.ToleranceLeft * scaleX);
            System.Windows.Controls.Canvas.SetTop(rectangle, channel.ToleranceTop * scaleY);
            var canvas = new System.Windows.Controls.Canvas { Width = parentElementSize.Width, Height = parentElementSize.Height };
            canvas.Children.Add(rectangle);
            return canvas;
        }

        protected bool HasValidPresentationCategory(PresentationCategory category)
        {
            return category != null && !category.IsDeleted;
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.Priority = ProductPriority.Normal;
            this.IsAvailableInChangeProductList = true;
            // A new product made by composition takes the composition order flow; import may overwrite it.
            this.IsComposition = CreationMode == ProductCreationMode.Composition;
        }

        public virtual bool AlwaysApplyWhiteBorders() { return false; }

        /// <summary>
        /// Gives the product a replication id when it has none (products made before ids existed).
        /// </summary>
        public void ApplyReplicationId()
        {
            if (ReplicationId == Guid.Empty)
            {
                ReplicationId = Guid.NewGuid();
            }
        }

        public virtual bool CanChangeCropOrientation() { return true; }

        public virtual bool CanChangeFitOrFill() { return false; }

        public virtual int ConvertCurrentFlexyPageToSpread(int currentFlexyPage) { return currentFlexyPage; }

        /// <summary>
        /// Makes the line's pages through the product's page preparation job; a composition it
        /// made then gets the product's default items (a calendar's months, a card's text).
        /// </summary>
        public virtual void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            string previousXml = orderLine.FlexyCompositionXml;
            GetCreatePagesJob(orderLine, numberOfPages, fixedLayout, compositionMode).Execute();
            if (orderLine.FlexyCompositionXml.HasContent() && orderLine.FlexyCompositionXml != previousXml)
            {
                var composition = orderLine.GetFlexyComposition();
                ApplyDefaultItemsOnComposition(orderLine, composition);
                orderLine.FlexyCompositionXml = composition.GetNode().ToString();
            }
        }

        /// <summary>
        /// The line's order pages from its edited composition: one for each page, at its position
        /// (composed from that page), with the page's Welsalio gloss.
        /// </summary>
        public virtual List<OrderPage> CreatePagesFromFlexy(FlexyComposition composition)
        {
            return composition.Pages.Select((page, position) => new OrderPage(Session)
            {
                FileName = position.ToString("0000") + ".jpg",
                Position = position,
                Layout = XamlUtils.ConvertObjectToString(new System.Windows.Controls.Viewbox { Child = new System.Windows.Controls.Canvas { Background = System.Windows.Media.Brushes.White, Width = page.Width, Height = page.Height } }),
                ApplyWelsalioGloss = page.ApplyWelsalioGloss
            }).ToList();
        }

        /// <summary>
        /// Links the product into the category, after its last item.
        /// </summary>
        public ProductPresentationLink CreatePresentationLink(PresentationCategory category)
        {
            var link = new ProductPresentationLink(Session) { Product = this, Position = category.GetNextChildPosition() };
            category.AddChild(link);
            return link;
        }

        public virtual bool DuplexOnLongEdge(Size size) { return true; }

        public virtual int GetArchiveOnUsbMaxSize(OrderLine orderLine) { return 0; }

        public virtual Size GetBookControlSize() { return Size.Empty; }

        public virtual ICollection<int> GetBookPagesByOrderLinePagePosition(OrderLine orderLine, int position) { return new[] { position }; }

        /// <summary>
        /// The job that makes a line's pages: a composition of DalvoVik Flexy pages for the products
        /// laid out in that mode, else pages of the theme's layouts.
        /// </summary>
        public virtual Job GetCreatePagesJob(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            if (GetProductFlexyLayoutMode() == ProductFlexyLayoutMode.DalvoVikFlexy)
            {
                Size size = GetDalvoVikPageSize(0, orderLine);
                return new PrepareDalvoVikFlexyProductOrderPagesJob(this, orderLine, numberOfPages, size.Width, size.Height);
            }
            return new PrepareOrderPagesJob(this, orderLine.GetLayoutsProvider(), orderLine, compositionMode, fixedLayout, numberOfPages);
        }

        public virtual string GetCropHelpMessage() { return null; }

        public virtual string GetCustomFields() { return String.Empty; }

        /// <summary>
        /// The category the product goes into in the catalogue: its automatic one under root, else
        /// root.
        /// </summary>
        public PresentationCategory GetDefaultCategory(PresentationCategory root)
        {
            return GetDefaultAutoCategory(root) ?? root;
        }

        public virtual Size GetCoverPhotoCropSize() { return Size.Empty; }

        public virtual Size GetDefaultCropSize(Size originalSize) { return Size.Empty; }

        public virtual FlexyEditPageMode GetDefaultFlexyEditPageMode() { return FlexyEditPageMode.Easy; }

        /// <summary>
        /// The frame of the product's frames category that fits a photo of the given orientation.
        /// </summary>
        public StandardProductFrame GetDefaultFrameByOrientation(int width, int height)
        {
            var frames = GetFramePresentationCategory().GetAllChildrenByType<StandardProductFrame>(false);
            return frames.FirstOrDefault(x => (x.FrameWidth >= x.FrameHeight) == (width >= height)) ?? frames.FirstOrDefault();
        }

        public virtual Size GetDiLandWebDefaultCropSize() { return Size.Empty; }

        public virtual DuplexPrintingFlipMode GetDuplexPrintingFlipMode(OrderLine orderLine) { return DuplexPrintingFlipMode.OnLongEdge; }

        public virtual Size GetElementSize() { return Size.Empty; }

        public virtual string GetExportPassportPhotosProductNameByOrderLine(OrderLine orderLine) { return NameInCentimetersOrInches; }

        public virtual Rect GetFaceRectToApply(double pixelWidth, double pixelHeight, Rect faceRect, Props passportPhotoParams) { return faceRect; }

        /// <summary>
        /// The group the product is listed under in the product filters and the price list: its
        /// kind of product.
        /// </summary>
        public virtual string GetFilterGroupName() { return CreableTypeName; }

        public virtual FrameworkElement GetFixedElementByBookPosition(OrderLine orderLine, int position) { return null; }

        /// <summary>
        /// The layouts of the product's library that fit a page of the given size.
        /// </summary>
        public FlexyLayoutsProvider GetFlexyLayoutsProviderBySize(double width, double height)
        {
            return new DalvoVikFlexyLayoutsProvider(DiLandRepository.Current.DalvoVik.GetFlexyLayouts(), (int)width, (int)height);
        }

        /// <summary>
        /// The layouts that fit the product's first page.
        /// </summary>
        public FlexyLayoutsProvider GetFlexyLayoutsProvider()
        {
            Size size = GetDalvoVikPageSize(0);
            return GetFlexyLayoutsProviderBySize(size.Width, size.Height);
        }

        /// <summary>
        /// Copies the shipping method prices of the source product onto this one.
        /// </summary>
        public void CopyShippingMethodPricesFrom(Product source)
        {
            foreach (var price in ShippingMethodPrices.ToList())
            {
                price.Delete();
            }
            foreach (var price in source.ShippingMethodPrices)
            {
                new ShippingMethodPrice(Session) { Product = this, ShippingMethod = price.ShippingMethod, FromQuantity = price.FromQuantity, Price = price.Price, FixFee = price.FixFee };
            }
        }

        public ICollection<ShippingMethod> GetAllShippingMethods()
        {
            return new XPCollection<ShippingMethod>(Session).ToList();
        }

        /// <summary>
        /// The first price tier of the product in the price list for the photo source; null when it has none.
        /// </summary>
        public ProductPrice GetPrice(PriceList priceList, PhotoSource photoSource)
        {
            var visibility = Visibilities.FirstOrDefault(x => x.PriceList == priceList && x.PhotoSource == photoSource);
            return visibility == null ? null : visibility.Prices.OrderBy(x => x.FromQuantity).FirstOrDefault();
        }

        public bool IsValidProductFrame(ProductFrame frame)
        {
            return frame != null && SupportsFrames;
        }

        /// <summary>
        /// The product's frames category, made when missing.
        /// </summary>
        public PresentationCategory GetFramePresentationCategory()
        {
            if (FramePresentationCategory == null)
            {
                FramePresentationCategory = new PresentationCategory(Session);
            }
            return FramePresentationCategory;
        }

        /// <summary>
        /// The product's name with the paper type, as receipts and printer queues show it.
        /// </summary>
        public string GetFullName(PaperType paperType)
        {
            string result = NameInCentimetersOrInches.OrDefault(Name.OrDefault(""));
            if (paperType != PaperType.Undefined)
            {
                result += " " + ValnoRa.Base.Lang.LocManager.GetString(EnumUtils.GetStringValue(paperType));
            }
            return result;
        }

        public virtual FrameworkElement GetGadgetPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height) { return pageElement; }

        public FrameworkElement GetGadgetPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height, int page) { return GetGadgetPreviewElement(orderLine, pageElement, width, height); }

        public virtual PresentationCategory GetIDPhotoCardPresentationCategory() { return null; }

        public virtual FrameworkElement GetInsideCropElement(Size parentElementSize, OutputProfileChannel channel) { return null; }

        public virtual int GetLannelixVariableAmountValue() { return 0; }

        /// <summary>
        /// The layouts of the product's pages in the theme (the first theme of the templates
        /// without one).
        /// </summary>
        public LayoutsProvider GetLayoutsProvider(ProductTheme theme)
        {
            var themes = TemplateHelper.GetTemplates().SelectMany(x => x.Themes).ToList();
            TemplateTheme templateTheme = themes.FirstOrDefault(x => theme != null && String.Equals(x.Name, theme.Name, StringComparison.OrdinalIgnoreCase)) ?? themes.FirstOrDefault();
            return new LayoutsProvider(templateTheme == null ? new IProductPageLayout[0] : templateTheme.Layouts.Cast<IProductPageLayout>());
        }

        public virtual Size GetLowQualitySize() { return Size.Empty; }

        public virtual int GetMaxNumberOfImagesByAvailablePages(int pages) { return pages; }

        /// <summary>
        /// The product's name followed by its aliases, as imports look products up by.
        /// </summary>
        public string[] GetNameAndAliases()
        {
            return new[] { Name }.Concat(Aliases.Select(x => x.Alias)).Where(x => x.HasContent()).ToArray();
        }

        /// <summary>
        /// The channels of the product's default channel ready for the prints; none without a
        /// default channel.
        /// </summary>
        public IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            return DefaultOutputProfileChannel == null ? Enumerable.Empty<ReadyToPrintOutputProfileChannel>()
                : DefaultOutputProfileChannel.GetReadyToPrintOutputProfileChannels(noOfRequiredPrints, paperType);
        }

        /// <summary>
        /// How many index prints a line of the product gets for the given number of photos, as
        /// the settings decide.
        /// </summary>
        public int GetNoOfIndexPrints(int noOfImages)
        {
            var settings = Settings.GetSettings(Session);
            if (!settings.IndexPrintEnabled || noOfImages == 0 || noOfImages < settings.IndexPrintMinNoOfPhotos || !FitsInMaxSize(settings.IndexPrintMaxSizeInMm))
            {
                return 0;
            }
            int perPrint = Math.Max(1, settings.IndexPrintRows * settings.IndexPrintColumns);
            return (noOfImages + perPrint - 1) / perPrint;
        }

        public virtual int GetNumberOfIDPhotoCardGraphics() { return 0; }

        /// <summary>
        /// The pages a line is priced on: its pages plus its index prints, or, for products whose
        /// pages come from the photos, the pages the photos make.
        /// </summary>
        public int GetNumberOfPagesToPrice(OrderLine orderLine)
        {
            return orderLine.CountTotalPagesQuantityIncluded();
        }

        public virtual FrameworkElement GetOverlayElementByPagePosition(OrderLine orderLine, int position) { return null; }

        public virtual Thickness GetPagePadding(int pagePosition) { return new Thickness(0); }

        public virtual Rect GetPageRectByBookPagePosition(OrderLine orderLine, int position) { return Rect.Empty; }

        public virtual int GetPagesByNumberOfImages(int noOfImages) { return noOfImages; }

        /// <summary>
        /// The photo as the product shows it while the end user chooses it; null when the product
        /// has no preview of its own.
        /// </summary>
        public virtual FrameworkElement GetPreviewUIElement(System.Windows.Media.Imaging.BitmapSource source, Size requestedSize, PhotoItemData data) { return null; }

        /// <summary>
        /// The size of a page of the line, in device-independent pixels: the channel's size by
        /// default.
        /// </summary>
        public virtual Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            OutputProfileChannel channel = orderLine != null && orderLine.OutputProfileChannel != null ? orderLine.OutputProfileChannel : DefaultOutputProfileChannel;
            return channel == null ? Size.Empty : new Size(channel.MinWidth, channel.MinHeight);
        }

        /// <summary>
        /// The paper types the product is offered on: those set on it, else its channel's.
        /// </summary>
        public ICollection<PaperType> GetPaperTypes()
        {
            var result = new List<PaperType>();
            foreach (string name in (ProductPaperTypes ?? String.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PaperType paperType;
                if (Enum.TryParse(name.Trim(), true, out paperType) && !result.Contains(paperType))
                {
                    result.Add(paperType);
                }
            }
            if (result.Count == 0 && DefaultOutputProfileChannel != null)
            {
                result.AddRange(DefaultOutputProfileChannel.GetPaperTypes());
            }
            if (result.Count == 0)
            {
                result.Add(PaperType.Undefined);
            }
            return result;
        }

        public decimal GetPercentageDiscount() { return PercentageDiscount; }

        public virtual IEnumerable<ProductCompositionAction> GetProductCompositionActions() { return new ProductCompositionAction[0]; }

        public virtual ProductFlexyLayoutMode GetProductFlexyLayoutMode() { return default(ProductFlexyLayoutMode); }

        public virtual string GetProductNameByOrderLine(OrderLine orderLine) { return null; }

        public virtual Range<int> GetRangeOfAcceptedPages(OrderLineContext context, int noOfImages) { return GetRangeOfAvailablePagesPerOrderLine(); }

        public virtual Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context) { return new Range<int>(1, Int32.MaxValue); }

        public virtual Range<int> GetRangeOfAvailablePagesPerOrderLine() { return new Range<int>(1, 1); }

        /// <summary>
        /// The stencils a composition editor shows around a page (0 is the first): those of the
        /// product's multi-page gift page of that number (1 is the first); null when it has none.
        /// </summary>
        public virtual FlexyCompositionPreviewData GetFlexyCompositionPreviewData(OrderLine orderLine, int page, int numberOfPages)
        {
            var giftPage = GetMultiPageGiftProductPage(page);
            return giftPage != null ? giftPage.GetFlexyCompositionPreviewData(orderLine) : null;
        }

        /// <summary>
        /// The multi-page gift page of an editor's page (0 is the first; the gift pages count from 1).
        /// </summary>
        protected MultiPageGiftProductPage GetMultiPageGiftProductPage(int page)
        {
            return MultiPageGiftProductPages.FirstOrDefault(x => x.Page == page + 1);
        }

        /// <summary>
        /// Whether the composition editor warns about pages left empty.
        /// </summary>
        public virtual bool HasToCheckForFlexyCompositionEmptyPages() { return true; }

        /// <summary>
        /// Another product better suited to that number of photos, or null to keep this one.
        /// </summary>
        public virtual Product SuggestProductByNumberOfSelectedPhotos(int numberOfPhotos) { return null; }

        /// <summary>
        /// Called before the product is given to photos. Photos are not drawn in their product's
        /// colour in this version, so there is no brush to prepare.
        /// </summary>
        public void ApplyProductBrush() { }

        /// <summary>
        /// The texts offered for the single text: the custom field SingleTextPresetValues, one per
        /// line.
        /// </summary>
        public List<string> GetSingleTextPresetValues()
        {
            var values = GetCustomPropertyValue<string>("SingleTextPresetValues");
            return values == null ? new List<string>() : values.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Whether an order line of the product may have more or fewer pages.
        /// </summary>
        public bool IsLengthVariable()
        {
            var range = GetRangeOfAvailablePagesPerOrderLine();
            return range.Minimum != range.Maximum;
        }

        public virtual string GetSelectPhotosInitialMessage() { return null; }

        /// <summary>
        /// The spreads the composition editor pages through: one for each page, titled with its
        /// number.
        /// </summary>
        public virtual List<SpreadInfo> GetSpreads(OrderLine orderLine, FlexyComposition composition)
        {
            return composition.Pages.Select((page, i) => new SpreadInfo(ValnoRa.Base.Lang.LocManager.GetString("S_Config_Products_Spreads_OnePage", i + 1), new[] { i })).ToList();
        }

        /// <summary>
        /// The template page for a page of a line: the one at its position; past them (or before
        /// them) the last one, as the variable pages of a book repeat it.
        /// </summary>
        public TemplatePage GetTemplatePageByPosition(int position, int noOfPages)
        {
            TemplatePage[] pages = GetTemplatePages();
            return position >= 0 && position < pages.Length ? pages[position] : pages.LastOrDefault();
        }

        /// <summary>
        /// The templates of the product's pages, one for each page of a line (its fewest): sized,
        /// laid out and typed by the product's page rules, with the layouts that fit the layout
        /// area, then adjusted by SetTemplatePageProperties.
        /// </summary>
        public virtual TemplatePage[] GetTemplatePages()
        {
            var pages = new List<TemplatePage>();
            for (int i = 0; i < Math.Max(1, GetRangeOfAvailablePagesPerOrderLine().Minimum); i++)
            {
                Size size = GetDalvoVikPageSize(i);
                FlexyRect layoutArea = GetLayoutArea(i, size.Width, size.Height);
                var page = new TemplatePage
                {
                    Width = size.Width,
                    Height = size.Height,
                    DalvoVikLayoutType = GetDalvoVikLayoutType(i),
                    DalvoVikBackgroundType = DalvoVikBackgroundType.FlexyBookPage,
                    LayoutArea = layoutArea,
                    BackgroundArea = GetBackgroundArea(i, size.Width, size.Height),
                    LayoutsProvider = GetFlexyLayoutsProviderBySize(layoutArea.Width, layoutArea.Height)
                };
                SetTemplatePageProperties(page, i);
                pages.Add(page);
            }
            return pages.ToArray();
        }

        public virtual PresentationCategory GetThemePresentationCategoryByProductType() { return null; }

        public virtual int GetTotalBookPages(OrderLine orderLine) { return orderLine.Pages.Count; }

        public virtual FrameworkElement GetUpsellPreviewElement(FrameworkElement pageElement) { return pageElement; }

        /// <summary>
        /// The VAT rate of the product, or the settings' rate when the product sets none.
        /// </summary>
        public decimal GetVatRate()
        {
            return VatRate >= 0 ? VatRate : Settings.GetSettings(Session).VatRate;
        }

        /// <summary>
        /// The product's visibility in the price list for the photo source, made when missing.
        /// </summary>
        public ProductVisibility GetVisibility(PriceList priceList, PhotoSource photoSource)
        {
            var result = Visibilities.FirstOrDefault(x => x.PriceList == priceList && x.PhotoSource == photoSource);
            if (result == null)
            {
                result = new ProductVisibility(Session) { PriceList = priceList, PhotoSource = photoSource };
                Visibilities.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Whether a line with the given number of photos gets the advertising print.
        /// </summary>
        public bool HasToIncludeAdvertisingPrint(int noOfImages)
        {
            var settings = Settings.GetSettings(Session);
            return noOfImages > 0 && noOfImages >= settings.AdvertisingMinNoOfPhotos && FitsInMaxSize(settings.AdvertisingMaxSizeInMm);
        }

        public virtual void PostCompose(OrderLine orderLine, FileInfoEx file) { }

        public virtual void PostComposePage(OrderPage orderPage, FileInfoEx file) { }

        public virtual bool ShowGadgetPreviewBackground(OrderLine orderLine) { return true; }

        protected virtual void ApplyDefaultItemsOnComposition(OrderLine orderLine, FlexyComposition composition) { }

        protected virtual FlexyRect GetBackgroundArea(int page, double width, double height) { return new FlexyRect(0, 0, (int)width, (int)height); }

        protected virtual PresentationCategory GetDefaultAutoCategory(PresentationCategory root) { return null; }

        protected virtual DalvoVikLayoutType GetDalvoVikLayoutType(int page) { return DalvoVikLayoutType.FlexyBookPage; }

        protected virtual Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null) { return GetPageSize(orderLine, pagePosition); }

        public Size GetDalvoVikPageSizePublic(int pagePosition, OrderLine orderLine) { return GetDalvoVikPageSize(pagePosition, orderLine); }

        protected virtual string GetDalvoVikWizardName() { return null; }

        /// <summary>
        /// The DalvoVik workflow of the product: the one set on it, else the best one for its wizard
        /// and size.
        /// </summary>
        public LanrenexWorkflow GetDalvoVikWorkflow()
        {
            var reader = DiLandRepository.Current.DalvoVik;
            if (DalvoVikWorkflowID != 0)
            {
                return reader.GetWorkflowByID(DalvoVikWorkflowID);
            }
            Size size = GetDalvoVikPageSize(0);
            return reader.FindBestWorkflow(GetDalvoVikWizardName(), (int)size.Width, (int)size.Height);
        }

        protected virtual FlexyRect GetLayoutArea(int page, double width, double height) { return new FlexyRect(0, 0, (int)width, (int)height); }

        /// <summary>
        /// The view that composes this product's pages at that step (GadgetPagesView, BookPagesView...);
        /// null when the product has none.
        /// </summary>
        public object GetTemplateCompositionMode(TemplateCompositionModeStep step) { return GetTemplateCompositionModeInternal(step); }

        protected virtual object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step) { return null; }

        protected virtual void SetTemplatePageProperties(TemplatePage tPage, int page) { }

        /// <summary>
        /// Whether the product's largest side, from its channel, stays within maxSizeInMm (0: any).
        /// </summary>
        private bool FitsInMaxSize(int maxSizeInMm)
        {
            if (maxSizeInMm <= 0 || DefaultOutputProfileChannel == null)
            {
                return true;
            }
            return Math.Max(DefaultOutputProfileChannel.MaxWidthInMm, DefaultOutputProfileChannel.MaxHeightInMm) <= maxSizeInMm;
        }

        #endregion

        #region Order creation (040): the product's further option categories and rules

        public PresentationCategory BackgroundPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("BackgroundPresentationCategory"); }
            set { SetPropertyValue("BackgroundPresentationCategory", value); }
        }

        public PresentationCategory CoverBackgroundPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("CoverBackgroundPresentationCategory"); }
            set { SetPropertyValue("CoverBackgroundPresentationCategory", value); }
        }

        public PresentationCategory CoverPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("CoverPresentationCategory"); }
            set { SetPropertyValue("CoverPresentationCategory", value); }
        }

        public PresentationCategory QuickBookModelPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("QuickBookModelPresentationCategory"); }
            set { SetPropertyValue("QuickBookModelPresentationCategory", value); }
        }

        public PresentationCategory ThemePresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("ThemePresentationCategory"); }
            set { SetPropertyValue("ThemePresentationCategory", value); }
        }

        /// <summary>
        /// A text shown with the prices when the product has several price tiers.
        /// </summary>
        public string PriceDescription
        {
            get { return GetCustomPropertyValue<string>("PriceDescription", null); }
            set { SetCustomPropertyValue("PriceDescription", value); }
        }

        public bool HasCovers { get { return HasChildren(CoverPresentationCategory); } }
        public bool HasQuickBookThemes { get { return HasChildren(QuickBookThemePresentationCategory); } }
        public bool HasThemes { get { return HasChildren(ThemePresentationCategory); } }

        public virtual bool IsDuplex { get { return false; } }
        public virtual bool IsPerforated { get { return DefaultOutputProfileChannel != null && DefaultOutputProfileChannel.IsPaperMediaTypePerforated; } }
        public bool IsPhotoAlbum { get { return this is Products.PhotoAlbumProduct; } }
        public virtual bool SupportsCoverBackgrounds { get { return false; } }
        public virtual bool SupportsDefaultBackgrounds { get { return false; } }

        /// <summary>
        /// A product that accepts no photos at all (text only).
        /// </summary>
        public bool SupportsNoImage { get { return GetRangeOfAcceptedPhotos(null).Minimum == 0; } }

        /// <summary>
        /// A layout is chosen for all the selected photos together only where they go on one page.
        /// </summary>
        public virtual bool CanSelectLayout() { return GetRangeOfAvailablePagesPerOrderLine().Maximum == 1; }

        public bool GetDefaultApplyCrop() { return ApplyCropByDefault; }

        public Range<int> GetEffectiveRangeOfAcceptedPhotos(OrderLineContext context = null) { return GetRangeOfAcceptedPhotos(context); }

        /// <summary>
        /// The slitter of the product's IXVONO channel (0: none).
        /// </summary>
        public int GetSlitter()
        {
            var channel = DefaultOutputProfileChannel as OutputProfiles.Ixvono.IxvonoOutputProfileChannel;
            return channel == null ? 0 : channel.Slitter;
        }

        public bool IsValidQuickBookTheme(QuickBookTheme theme) { return theme != null && !theme.IsDeleted; }

        #endregion

        #region Private Methods

        private static bool HasChildren(PresentationCategory category)
        {
            return category != null && category.Children.Count > 0;
        }

        #endregion
    }
}
