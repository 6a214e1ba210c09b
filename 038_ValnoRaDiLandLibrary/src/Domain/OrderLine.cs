/*
 * Persists one line of a customer order as a DevExpress XPO object and turns its product choice,
 * images and options into printable pages, prices and receipt or API data. Pages come either from
 * the product's own preparation (CreatePages, which may append advertising and index prints) or
 * from a stored Flexy composition (CreatePagesFromFlexyComposition), and GetQueueOfPagesToPrint,
 * GetGroupsOfPages and SaveToPdf read them back for output. Pricing flows from the static
 * GetOrderLineSummary, which prefers prices stored on the order and otherwise queries the price
 * list, through GetSingleOrderLineSummary into UpdatePrice, which OnSaving runs on every save of a
 * line that is not deleted. Processing state lives in the persisted Status and IsPaused, which
 * Suspend and Resume change, while DryLabStatus is an in-memory value recomputed either from live
 * objects or from pre-fetched query rows.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Configuration;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Utils;
    using ValnoRa.ZenmeNix.Flexy;
    using ValnoRa.DiLand.Library.Controls;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.Library.Utils;
    using iTextSharp.text;
    using iTextSharp.text.pdf;
    using Image = System.Drawing.Image;
    using TextAlignment = System.Windows.TextAlignment;

    /// <summary>
    /// Most properties store their value through GetPropertyValue and SetPropertyValue keyed by a
    /// string, and each key here equals its property name, so a renamed property needs its key
    /// string changed with it to keep reading the same stored value.
    /// </summary>
    public class OrderLine : DomainObject
    {
        /// <summary>
        /// Static and shared by every order line: CreateIndexPrints falls back to this logo only
        /// when the settings name no logo or the named file does not exist; while it is null or
        /// points to a missing file, index prints get no logo.
        /// </summary>
        public static FileInfoEx DefaultIndexPrintLogoFile = null;
        public static HashSet<int> OrderLinesToSuspend = new HashSet<int>();

        /// <summary>
        /// Guard for CreatePages(int, ...): it is set to true before any page is built, so a second
        /// call on the same instance does nothing, even if the first call failed partway.
        /// </summary>
        public bool pagesCreated;
        /// <summary>
        /// Resolves the cache folder only on first access, reading Order and Oid at that moment;
        /// with the default thread-safety mode, Lazy also keeps and rethrows any exception the
        /// factory threw, for example when Order was still null on the first access.
        /// </summary>
        private readonly Lazy<DirectoryInfoEx> lazyCachedPagesDirectory;
        /// <summary>
        /// In-memory only; it is not stored through GetPropertyValue, so every loaded instance
        /// starts with the enum default until RefreshDryLabStatus or RefreshDryLabStatusDB assigns
        /// it.
        /// </summary>
        private DryLabStatus dryLabStatus;

        public OrderLine(Session session)
            : base(session)
        {
            // Only a factory is stored here; Order and Oid are not read during construction, when
            // they may not yet be assigned.
            this.lazyCachedPagesDirectory = new Lazy<DirectoryInfoEx>(
                () => this.Order.Directory.GetChildDirectory("C").GetChildDirectory(this.Oid.ToString()));
        }

        #region Properties

        /// <summary>
        /// Added to the unit price of every summary row in GetOrderLineSummary(string), but only
        /// when it is greater than zero.
        /// </summary>
        [Exportable]
        public decimal AdditionalUnitPrice
        {
            get => this.GetPropertyValue<decimal>("AdditionalUnitPrice");
            set => this.SetPropertyValue("AdditionalUnitPrice", value);
        }

        [Exportable]
        public string ANTSEPhotoCode
        {
            get => this.GetPropertyValue<string>("ANTSEPhotoCode");
            set => this.SetPropertyValue("ANTSEPhotoCode", value);
        }

        [Exportable]
        public string ANTSFNPEPhotoCode
        {
            get => this.GetPropertyValue<string>("ANTSFNPEPhotoCode");
            set => this.SetPropertyValue("ANTSFNPEPhotoCode", value);
        }

        /// <summary>
        /// Marked NonPersistent, so the value set through SetPropertyValue lives only on this
        /// instance in memory and is not written to the database.
        /// </summary>
        [NonPersistent]
        public bool ApplyAutoCorrection
        {
            get => this.GetPropertyValue<bool>("ApplyAutoCorrection");
            set => this.SetPropertyValue("ApplyAutoCorrection", value);
        }

        [Exportable]
        public bool ArchivePassportPhotosOnUsb
        {
            get => this.GetPropertyValue<bool>("ArchivePassportPhotosOnUsb");
            set => this.SetPropertyValue("ArchivePassportPhotosOnUsb", value);
        }

        /// <summary>
        /// Path pattern: the order's directory, then a child folder "C", then a folder named after
        /// this line's Oid; ClearCache deletes it.
        /// </summary>
        public DirectoryInfoEx CachedPagesDirectory => this.lazyCachedPagesDirectory.Value;

        [Exportable]
        public int CalendarMonth
        {
            get => this.GetPropertyValue<int>("CalendarMonth");
            set => this.SetPropertyValue("CalendarMonth", value);
        }

        [Exportable]
        public string CalendarMonthStyleId
        {
            get => this.GetPropertyValue<string>("CalendarMonthStyleId");
            set => this.SetPropertyValue("CalendarMonthStyleId", value);
        }

        [Exportable]
        public string CalendarRegion
        {
            get => this.GetPropertyValue<string>("CalendarRegion");
            set => this.SetPropertyValue("CalendarRegion", value);
        }

        [Exportable]
        public string CalendarStyleId
        {
            get => this.GetPropertyValue<string>("CalendarStyleId");
            set => this.SetPropertyValue("CalendarStyleId", value);
        }

        [Exportable]
        public int CalendarYear
        {
            get => this.GetPropertyValue<int>("CalendarYear");
            set => this.SetPropertyValue("CalendarYear", value);
        }

        [Exportable]
        public int CandidateEnvelopeNumber
        {
            get => this.GetPropertyValue<int>("CandidateEnvelopeNumber");
            set => this.SetPropertyValue("CandidateEnvelopeNumber", value);
        }

        /// <summary>
        /// Paused and Created are the two resumable states; Resume checks this and ComputedIsPaused
        /// uses the same pair.
        /// </summary>
        public bool CanResume => this.Status == OrderLineStatus.Paused || this.Status == OrderLineStatus.Created;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads (Processing and the profile allows
        /// suspension) or Pending: a Pending line can be suspended whatever its profile says, and
        /// OutputProfileChannel is only dereferenced when the status is Processing.
        /// </summary>
        public bool CanSuspend => this.Status == OrderLineStatus.Processing &&
                                  this.OutputProfileChannel.OutputProfile.CanSuspendProcessingOrderLines ||
                                  this.Status == OrderLineStatus.Pending;

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public ProductColor Color
        {
            get => this.GetPropertyValue<ProductColor>("Color");
            set => this.SetPropertyValue("Color", value);
        }

        [Exportable]
        public CompositionCreationMode CompositionCreationMode
        {
            get => this.GetPropertyValue<CompositionCreationMode>("CompositionCreationMode");
            set => this.SetPropertyValue("CompositionCreationMode", value);
        }

        /// <summary>
        /// The Status setter raises a change notification for this property, because its value
        /// depends only on Status.
        /// </summary>
        public bool ComputedIsPaused => this.Status == OrderLineStatus.Paused ||
                                        this.Status == OrderLineStatus.Created;

        public string ComputedStatus
        {
            // Builds a status label from Status, then appends printing progress from the first
            // printer queue document. Example: Processing with three pages of which two have
            // EpsonSureLabPrinted set gives the processing label followed by " (2/3)". Each read
            // reloads the collection and every page from the database, so a binding that reads
            // this often issues queries each time.
            get
            {
                var result = "";

                if (this.Status == OrderLineStatus.Processing)
                {
                    result = "In stampa";
                }
                else
                {
                    result = this.ComputedIsPaused ? "In pausa" : "In coda";
                }

                // Reload so that progress written elsewhere is seen; without it the counts could
                // stay at the values loaded earlier.
                this.PrinterQueueDocuments.Reload();
                if (this.PrinterQueueDocuments.Count > 0)
                {
                    // Only the first document is counted; further documents for this line do not
                    // contribute to the progress fraction.
                    var printerQueueDocument = this.PrinterQueueDocuments.FirstOrDefault();
                    if (printerQueueDocument != null)
                    {
                        var pages = printerQueueDocument.Pages;
                        pages.ForEach(x => x.Reload());
                        // Numerator is the number of pages flagged EpsonSureLabPrinted,
                        // denominator all pages of that document.
                        result += " (" + pages.Count(x => x.EpsonSureLabPrinted) + "/" + pages.Count() + ")";
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Not marked Exportable, unlike most product options on this line.
        /// </summary>
        public ProductCover Cover
        {
            get => this.GetPropertyValue<ProductCover>("Cover");
            set => this.SetPropertyValue("Cover", value);
        }

        /// <summary>
        /// Part of the key used by GetOrderLineSummary to match stored OrderProductPrices on the
        /// order, together with Product and PaperType.
        /// </summary>
        public Guid CurrentOrderLineGuid
        {
            get => this.GetPropertyValue<Guid>("CurrentOrderLineGuid");
            set => this.SetPropertyValue("CurrentOrderLineGuid", value);
        }

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public ProductBackground DefaultBackground
        {
            get => this.GetPropertyValue<ProductBackground>("DefaultBackground");
            set => this.SetPropertyValue("DefaultBackground", value);
        }

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public ProductBackground DefaultCoverBackground
        {
            get => this.GetPropertyValue<ProductBackground>("DefaultCoverBackground");
            set => this.SetPropertyValue("DefaultCoverBackground", value);
        }

        [Exportable]
        public string Description
        {
            get => this.GetPropertyValue<string>("Description");
            set => this.SetPropertyValue("Description", value);
        }

        public string IxvonoProductFullName
        {
            // Picks a display name in priority order: the Solnovex name if it has content;
            // otherwise, in IxvonoQuickLab mode with a product, the product's IxvonoCategory
            // joined to ProductFullName; otherwise ProductFullName alone.
            get
            {
                if (this.SolnovexProductNameInCentimetersOrInches.HasContent())
                {
                    return this.SolnovexProductNameInCentimetersOrInches;
                }

                if (DomainGlobal.IsIxvonoQuickLab && this.Product != null)
                {
                    // Trim removes the leading space that remains when IxvonoCategory is empty.
                    // Example: category "Prints" and full name "Print 10x15 x 24" give "Prints
                    // Print 10x15 x 24".
                    return (this.Product.IxvonoCategory + " " + this.ProductFullName).Trim();
                }

                return this.ProductFullName;
            }
        }

        public DryLabStatus DryLabStatus
        {
            get
            {
                return this.dryLabStatus;
            }

            // Raises DryLabStatus only on an actual change, so repeated refreshes with the same
            // result do not notify bindings.
            set
            {
                if (this.dryLabStatus != value)
                {
                    this.dryLabStatus = value;
                    this.OnPropertyChanged("DryLabStatus");
                }
            }
        }

        [Exportable]
        public string EasyPrintColor
        {
            get => this.GetPropertyValue<string>("EasyPrintColor");
            set => this.SetPropertyValue("EasyPrintColor", value);
        }

        [Exportable]
        public string EasyPrintGraphics
        {
            get => this.GetPropertyValue<string>("EasyPrintGraphics");
            set => this.SetPropertyValue("EasyPrintGraphics", value);
        }

        [Exportable]
        public string EasyPrintPaper
        {
            get => this.GetPropertyValue<string>("EasyPrintPaper");
            set => this.SetPropertyValue("EasyPrintPaper", value);
        }

        [Exportable]
        public string EasyPrintSize
        {
            get => this.GetPropertyValue<string>("EasyPrintSize");
            set => this.SetPropertyValue("EasyPrintSize", value);
        }

        [Exportable]
        public decimal EffectivePrice
        {
            get => this.GetPropertyValue<decimal>("EffectivePrice");
            set => this.SetPropertyValue("EffectivePrice", value);
        }

        [Exportable]
        public int EffectiveQuantity
        {
            get => this.GetPropertyValue<int>("EffectiveQuantity");
            set => this.SetPropertyValue("EffectiveQuantity", value);
        }

        [GenericXmlAttribute(null)]
        [Exportable]
        public decimal FixFee
        {
            get => this.GetPropertyValue<decimal>("FixFee");
            set => this.SetPropertyValue("FixFee", value);
        }

        /// <summary>
        /// Unlimited-size XML that GetFlexyComposition parses; CountTotalPages,
        /// CreatePagesFromFlexyComposition, GetFilesToExportUsedInFlexyComposition and SaveToPdf
        /// all depend on it.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        [Exportable]
        public string FlexyCompositionXml
        {
            get => this.GetPropertyValue<string>("FlexyCompositionXml");
            set => this.SetPropertyValue("FlexyCompositionXml", value);
        }

        /// <summary>
        /// A line in Processing reports -1, which sorts before every Position of zero or more in an
        /// ascending sort; any other status reports Position unchanged.
        /// </summary>
        public int GridPosition => this.Status == OrderLineStatus.Processing ? -1 : this.Position;

        public bool HasToResetSetMiniLabSerialNo
        {
            get => this.GetPropertyValue<bool>("HasToResetSetMiniLabSerialNo");
            set => this.SetPropertyValue("HasToResetSetMiniLabSerialNo", value);
        }

        [Association]
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public IDPhotoCardGraphic IDPhotoCardGraphic
        {
            get => this.GetPropertyValue<IDPhotoCardGraphic>("IDPhotoCardGraphic");
            set => this.SetPropertyValue("IDPhotoCardGraphic", value);
        }

        public string AlviVikDescription
        {
            // Uses the product's order-line-specific name, with the product's
            // NameInCentimetersOrInches passed to OrDefault as the fallback; a line without a
            // product gives an empty string.
            get
            {
                if (this.Product != null)
                {
                    return this.Product.GetProductNameByOrderLine(this).OrDefault(this.Product.NameInCentimetersOrInches);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Aggregated, so in XPO the images are owned by and deleted with this line; on import the
        /// collection is replaced rather than merged.
        /// </summary>
        [Aggregated]
        [Exportable(ImportStrategy = CollectionImportStrategy.Replace)]
        [Association]
        public XPCollection<OrderLineImage> Images => this.GetCollection<OrderLineImage>("Images");

        /// <summary>
        /// Holds a property string parsed by Props.Parse in
        /// GetInternationalPassportPhotosParamsDesc, which reads the keys Country and Document.
        /// </summary>
        [Size(500)]
        [Exportable]
        public string InternationalPassportPhotosParams
        {
            get => this.GetPropertyValue<string>("InternationalPassportPhotosParams");
            set => this.SetPropertyValue("InternationalPassportPhotosParams", value);
        }

        public bool IsItemProduct
        {
            get => this.GetPropertyValue<bool>("IsItemProduct");
            set => this.SetPropertyValue("IsItemProduct", value);
        }

        /// <summary>
        /// Set together with Status by Suspend and Resume; GetDryLabStatus and the DB variant read
        /// it to report Paused.
        /// </summary>
        public bool IsPaused
        {
            get => this.GetPropertyValue<bool>("IsPaused");
            set => this.SetPropertyValue("IsPaused", value);
        }

        public bool IsProcessed
        {
            // Triggers a refresh through the order first, without reloading, and then compares the
            // cached DryLabStatus, so reading it has side effects on cached state.
            get
            {
                this.Order.RefreshDryLabStatus(false);
                return this.DryLabStatus == DryLabStatus.Processed;
            }
        }

        public string IsProcessedAsString
        {
            get
            {
                if (!this.IsProcessed)
                {
                    return LocManager.GetString("S_Texts_No");
                }

                return LocManager.GetString("S_Texts_Yes");
            }
        }

        /// <summary>
        /// Only Normal and IndexPrint lines count; lines of any other special type are left out of
        /// receipts.
        /// </summary>
        public bool IsReceiptLine =>
            this.SpecialType == OrderLineSpecialType.Normal ||
            this.SpecialType == OrderLineSpecialType.IndexPrint;

        /// <summary>
        /// AfterConstruction sets ReprocessedOn to DateTime.MinValue and PrepareToReprocess sets it
        /// to the current time, so any later value marks the line as reprocessed.
        /// </summary>
        public bool IsReprocessed => this.ReprocessedOn > DateTime.MinValue;

        /// <summary>
        /// Determines whether is right to left culture.
        /// </summary>
        /// <returns>A value indicating whether it is right to left culture.</returns>
        public bool IsRightToLeftCulture
        {
            get
            {
                // The order's culture is checked first; either the order or the product being
                // right to left is enough, and a missing order or product is simply skipped.
                if (this.Order != null && this.Order.IsRightToLeftCulture)
                {
                    return true;
                }

                if (this.Product != null && this.Product.IsRightToLeftCulture)
                {
                    return true;
                }

                return false;
            }
        }

        [Exportable]
        public bool IsUsingDefaultPrintProduct
        {
            get => this.GetPropertyValue<bool>("IsUsingDefaultPrintProduct");
            set => this.SetPropertyValue("IsUsingDefaultPrintProduct", value);
        }

        /// <summary>
        /// When true, GetDryLabStatus returns Processed before any other check, and the DB variant
        /// does so for lines without an envelope.
        /// </summary>
        public bool ItemProductProcessed
        {
            get => this.GetPropertyValue<bool>("ItemProductProcessed");
            set => this.SetPropertyValue("ItemProductProcessed", value);
        }

        [Association]
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public MultiPageGadgetTheme MultiPageGadgetTheme
        {
            get => this.GetPropertyValue<MultiPageGadgetTheme>("MultiPageGadgetTheme");
            set => this.SetPropertyValue("MultiPageGadgetTheme", value);
        }

        [Exportable]
        public int LanrenexFlexyGraphicID
        {
            get => this.GetPropertyValue<int>("LanrenexFlexyGraphicID");
            set => this.SetPropertyValue("LanrenexFlexyGraphicID", value);
        }

        [Exportable]
        public int LanrenexFlexyThemeID
        {
            get => this.GetPropertyValue<int>("LanrenexFlexyThemeID");
            set => this.SetPropertyValue("LanrenexFlexyThemeID", value);
        }

        [Exportable]
        public int LanrenexGraphicID
        {
            get => this.GetPropertyValue<int>("LanrenexGraphicID");
            set => this.SetPropertyValue("LanrenexGraphicID", value);
        }

        [Exportable]
        public int LanrenexThemeID
        {
            get => this.GetPropertyValue<int>("LanrenexThemeID");
            set => this.SetPropertyValue("LanrenexThemeID", value);
        }

        [Association]
        public Order Order
        {
            get => this.GetPropertyValue<Order>("Order");
            set => this.SetPropertyValue("Order", value);
        }

        [Association]
        public OrderEnvelope OrderEnvelope
        {
            get => this.GetPropertyValue<OrderEnvelope>("OrderEnvelope");
            set => this.SetPropertyValue("OrderEnvelope", value);
        }

        public string OrderPriceIfFirstOrderLine
        {
            get
            {
                // The order price is shown only on the Normal line with the lowest Position, so
                // across the order's lines it appears once; the value is the whole order's Price
                // formatted as currency in the current culture.
                var isFirstOrderLine = (from x in this.Order.Lines
                                        where x.SpecialType == OrderLineSpecialType.Normal
                                        orderby x.Position
                                        select x).FirstOrDefault() == this;

                if (isFirstOrderLine)
                {
                    return this.Order.Price.ToString("C");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int OriginalOrderNumber
        {
            get => this.GetPropertyValue<int>("OriginalOrderNumber");
            set => this.SetPropertyValue("OriginalOrderNumber", value);
        }

        /// <summary>
        /// XML with OrderPage elements; CountTotalPagesQuantityIncluded reads their Quantity and
        /// CreatePagesFromFlexyComposition also reads FlexyPageId and the AlvovexCut attributes.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string OriginalOrderPages
        {
            get => this.GetPropertyValue<string>("OriginalOrderPages");
            set => this.SetPropertyValue("OriginalOrderPages", value);
        }

        [Association]
        public OutputProfileChannel OutputProfileChannel
        {
            get => this.GetPropertyValue<OutputProfileChannel>("OutputProfileChannel");
            set => this.SetPropertyValue("OutputProfileChannel", value);
        }

        public string OutputProfileChannelParameter
        {
            get => this.GetPropertyValue<string>("OutputProfileChannelParameter");
            set => this.SetPropertyValue("OutputProfileChannelParameter", value);
        }

        /// <summary>
        /// Aggregated, so pages belong to this line and are deleted with it;
        /// CreatePagesFromFlexyComposition also deletes pages it removes.
        /// </summary>
        [Aggregated]
        [Exportable(ImportStrategy = CollectionImportStrategy.Replace)]
        [Association]
        public XPCollection<OrderPage> Pages => this.GetCollection<OrderPage>("Pages");

        [GenericXmlAttribute(null)]
        [Exportable]
        public PaperType PaperType
        {
            get => this.GetPropertyValue<PaperType>("PaperType");
            set => this.SetPropertyValue("PaperType", value);
        }

        [GenericXmlAttribute(null)]
        [Exportable]
        public PartialMattePaperType PartialMattePaperType
        {
            get => this.GetPropertyValue<PartialMattePaperType>("PartialMattePaperType");
            set => this.SetPropertyValue("PartialMattePaperType", value);
        }

        [Exportable]
        public string PhotoAlbumBackground
        {
            get => this.GetPropertyValue<string>("PhotoAlbumBackground");
            set => this.SetPropertyValue("PhotoAlbumBackground", value);
        }

        [Exportable]
        public string PhotoAlbumCover
        {
            get => this.GetPropertyValue<string>("PhotoAlbumCover");
            set => this.SetPropertyValue("PhotoAlbumCover", value);
        }

        [Exportable]
        public string PhotoBookTitle
        {
            get => this.GetPropertyValue<string>("PhotoBookTitle");
            set => this.SetPropertyValue("PhotoBookTitle", value);
        }

        [Exportable]
        public string CalmelioGraphics
        {
            get => this.GetPropertyValue<string>("CalmelioGraphics");
            set => this.SetPropertyValue("CalmelioGraphics", value);
        }

        [Exportable]
        public string PictureplixProductFormat
        {
            get => this.GetPropertyValue<string>("PictureplixProductFormat");
            set => this.SetPropertyValue("PictureplixProductFormat", value);
        }

        [Exportable]
        public string PictureplixProductStyle
        {
            get => this.GetPropertyValue<string>("PictureplixProductStyle");
            set => this.SetPropertyValue("PictureplixProductStyle", value);
        }

        /// <summary>
        /// Order key for GetSortedPages and GridPosition; CreatePages renumbers pages from zero
        /// when the product left every Position at zero.
        /// </summary>
        public int Position
        {
            get => this.GetPropertyValue<int>("Position");
            set => this.SetPropertyValue("Position", value);
        }

        /// <summary>
        /// Overwritten by UpdatePrice on each save while a Product is set; PriceWithoutVat and
        /// VatAmount derive from it.
        /// </summary>
        [GenericXmlAttribute(null)]
        [Exportable]
        public decimal Price
        {
            get => this.GetPropertyValue<decimal>("Price");
            set => this.SetPropertyValue("Price", value);
        }

        /// <summary>
        /// Treats Price as the amount including VAT and subtracts the VatAmount that
        /// CommonUtils.CalcVatAmount computes from Price and VatRate.
        /// </summary>
        public decimal PriceWithoutVat => this.Price - this.VatAmount;

        /// <summary>
        /// Aggregated collection of print jobs for this line; ComputedStatus, Suspend,
        /// ResetSetMiniLabSerialNo and ResumeNonReallyPrintedPages work on it.
        /// </summary>
        [Aggregated]
        [Association]
        public XPCollection<PrinterQueueDocument> PrinterQueueDocuments => this.GetCollection<PrinterQueueDocument>("PrinterQueueDocuments");

        [Exportable]
        public string SolnovexProductName
        {
            get => this.GetPropertyValue<string>("SolnovexProductName");
            set => this.SetPropertyValue("SolnovexProductName", value);
        }

        public string SolnovexProductNameInCentimetersOrInches
        {
            // Empty when there is no Solnovex name; otherwise the stored name is returned as is
            // when names are shown in inches, or passed through DomainHelper.RenameToCentimeters.
            get
            {
                if (this.SolnovexProductName.HasContent())
                {
                    if (DomainHelper.ShowNameInInches)
                    {
                        return this.SolnovexProductName;
                    }

                    return DomainHelper.RenameToCentimeters(this.SolnovexProductName);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// For orders marked FromSolnovex, ToReceiptElements writes this value as the line total
        /// instead of the computed price.
        /// </summary>
        [Exportable]
        public decimal SolnovexTotal
        {
            get => this.GetPropertyValue<decimal>("SolnovexTotal");
            set => this.SetPropertyValue("SolnovexTotal", value);
        }

        public bool ProcessedThroughtDocuments
        {
            get => this.GetPropertyValue<bool>("ProcessedThroughtDocuments");
            set => this.SetPropertyValue("ProcessedThroughtDocuments", value);
        }

        [Association]
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public Product Product
        {
            get => this.GetPropertyValue<Product>("Product");
            set => this.SetPropertyValue("Product", value);
        }

        [Exportable]
        public string ProductCulture
        {
            get => this.GetPropertyValue<string>("ProductCulture");
            set => this.SetPropertyValue("ProductCulture", value);
        }

        public string ProductFullName
        {
            // Builds the display name: localized product name, the localized paper type unless the
            // media is SuperMatte or the paper type is Undefined, then a bracketed list of size
            // code, color code and every ProductProperty ValueCode. Without a product, Description
            // is used. Example: name "Print 10x15", paper "Glossy", size code "A", no color, one
            // property " " gives "Print 10x15 Glossy [A]" and then " x " with the summary
            // quantity.
            get
            {
                string productFullName = string.Empty;

                if (this.Product != null)
                {
                    productFullName = LocManager.GetString(this.Product.NameInCentimetersOrInches);

                    if (this.Product.PaperMediaType != PaperMediaType.SuperMatte && this.PaperType != PaperType.Undefined)
                    {
                        productFullName += " " + LocManager.GetString(EnumUtils.GetStringValue(this.PaperType));
                    }

                    var pieces = new List<string>();

                    if (this.Size != null)
                    {
                        pieces.Add(this.Size.GetCodeOrName());
                    }

                    if (this.Color != null)
                    {
                        pieces.Add(this.Color.GetCodeOrName());
                    }

                    // ProductProperties must parse as XML and each ProductProperty element must
                    // carry a ValueCode attribute, or reading Value on the missing attribute
                    // throws.
                    if (ProductProperties.HasContent())
                    {
                        var doc = System.Xml.Linq.XElement.Parse(this.ProductProperties);
                        foreach (var node in doc.Descendants("ProductProperty"))
                        {
                            pieces.Add(node.Attribute("ValueCode").Value);
                        }
                    }

                    // Trimming and dropping empty entries means a blank code adds no stray comma;
                    // when every piece is empty, no brackets are written at all.
                    pieces = pieces.Select(x => x.Trim()).Where(x => x.HasContent()).ToList();
                    if (pieces.Count > 0)
                    {
                        productFullName += " [" + string.Join(", ", pieces.ToArray()) + "]";
                    }

                    productFullName = productFullName.Trim();
                }
                else if (this.Description.HasContent())
                {
                    productFullName = this.Description;
                }

                // Runs the full pricing path on every read to get the quantity, so this getter
                // costs a price-list lookup each time.
                var quantity = this.GetSingleOrderLineSummary("it").Quantity;
                return productFullName + " x " + quantity;
            }
        }

        public string ProductionRetailerServerCode
        {
            get => this.GetPropertyValue<string>("ProductionRetailerServerCode");
            set => this.SetPropertyValue("ProductionRetailerServerCode", value);
        }

        public string ProductionRetailerServerDescription
        {
            get
            {
                // Empty when there is no code; otherwise the code wrapped in parentheses, for
                // example "(R12)".
                if (!this.ProductionRetailerServerCode.HasContent())
                {
                    return string.Empty;
                }

                return $"({this.ProductionRetailerServerCode})";
            }
        }

        public string ProductionRetailerServerReplicationId
        {
            get => this.GetPropertyValue<string>("ProductionRetailerServerReplicationId");
            set => this.SetPropertyValue("ProductionRetailerServerReplicationId", value);
        }

        /// <summary>
        /// XML with ProductProperty elements carrying ValueCode, parsed on each read by
        /// ProductFullName and GetProductOptionsSuffix.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string ProductProperties
        {
            get => this.GetPropertyValue<string>("ProductProperties");
            set => this.SetPropertyValue("ProductProperties", value);
        }

        [Size(SizeAttribute.Unlimited)]
        [Exportable]
        public string ProductSingleText
        {
            get => this.GetPropertyValue<string>("ProductSingleText");
            set => this.SetPropertyValue("ProductSingleText", value);
        }

        /// <summary>
        /// Defaults to 1 in AfterConstruction; the price lookup uses it as the order-line quantity,
        /// and CreatePagesFromFlexyComposition copies it onto every page for products priced per
        /// order line.
        /// </summary>
        [GenericXmlAttribute(null)]
        [Exportable]
        public int Quantity
        {
            get => this.GetPropertyValue<int>("Quantity");
            set => this.SetPropertyValue("Quantity", value);
        }

        /// <summary>
        /// The operator's notes on the line.
        /// </summary>
        public string Notes
        {
            get => this.GetPropertyValue<string>("Notes");
            set => this.SetPropertyValue("Notes", value);
        }

        [Exportable]
        public int QuickBookNumberOfPages
        {
            get => this.GetPropertyValue<int>("QuickBookNumberOfPages");
            set => this.SetPropertyValue("QuickBookNumberOfPages", value);
        }

        [Association]
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public QuickBookTheme QuickBookTheme
        {
            get => this.GetPropertyValue<QuickBookTheme>("QuickBookTheme");
            set => this.SetPropertyValue("QuickBookTheme", value);
        }

        /// <summary>
        /// DateTime.MinValue means never reprocessed; see IsReprocessed.
        /// </summary>
        public DateTime ReprocessedOn
        {
            get => this.GetPropertyValue<DateTime>("ReprocessedOn");
            set => this.SetPropertyValue("ReprocessedOn", value);
        }

        [Exportable]
        public decimal ShippingCost
        {
            get => this.GetPropertyValue<decimal>("ShippingCost");
            set => this.SetPropertyValue("ShippingCost", value);
        }

        [Association]
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public ShippingMethod ShippingMethod
        {
            get => this.GetPropertyValue<ShippingMethod>("ShippingMethod");
            set => this.SetPropertyValue("ShippingMethod", value);
        }

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.AsExportedLink)]
        public ProductSize Size
        {
            get => this.GetPropertyValue<ProductSize>("Size");
            set => this.SetPropertyValue("Size", value);
        }

        [Exportable]
        public OrderLineSpecialType SpecialType
        {
            get => this.GetPropertyValue<OrderLineSpecialType>("SpecialType");
            set => this.SetPropertyValue("SpecialType", value);
        }

        public OrderLineStatus Status
        {
            get => this.GetPropertyValue<OrderLineStatus>("Status");
            // The two derived properties are notified here because their getters read Status and
            // would otherwise show stale values in bound views.
            set
            {
                this.SetPropertyValue("Status", value);
                this.OnPropertyChanged("ComputedIsPaused");
                this.OnPropertyChanged("ComputedStatus");
            }
        }

        /// <summary>
        /// False when the line has no output channel; otherwise the channel's profile decides.
        /// </summary>
        public bool SupportsPrintingProgress => this.OutputProfileChannel != null && this.OutputProfileChannel.OutputProfile.SupportsPrintingProgress;

        [Size(200)]
        [Exportable]
        public string Texture
        {
            get => this.GetPropertyValue<string>("Texture");
            set => this.SetPropertyValue("Texture", value);
        }

        public ProductTheme Theme
        {
            get => this.GetPropertyValue<ProductTheme>("Theme");
            set => this.SetPropertyValue("Theme", value);
        }

        /// <summary>
        /// Plain auto-property marked NonPersistent, held only in memory on this instance.
        /// </summary>
        [NonPersistent]
        public Guid Token { get; set; }

        /// <summary>
        /// Goes through CountTotalImages, so each read reloads the images and sums their quantities
        /// rather than counting entries.
        /// </summary>
        public int TotalImages => this.CountTotalImages();

        /// <summary>
        /// Written by UpdatePrice from the summary; for lines without a product it is the unit
        /// price reported directly by GetOrderLineSummary(string).
        /// </summary>
        [GenericXmlAttribute(null)]
        public decimal UnitPrice
        {
            get => this.GetPropertyValue<decimal>("UnitPrice");
            set => this.SetPropertyValue("UnitPrice", value);
        }

        /// <summary>
        /// Computed on every read from the current Price and VatRate; nothing is cached.
        /// </summary>
        public decimal VatAmount => CommonUtils.CalcVatAmount(this.Price, this.VatRate);

        /// <summary>
        /// UpdatePrice copies the product's VAT rate here on every save while a Product is set.
        /// </summary>
        [Exportable]
        public decimal VatRate
        {
            get => this.GetPropertyValue<decimal>("VatRate");
            set => this.SetPropertyValue("VatRate", value);
        }

        #endregion

        public static ICollection<OrderLineSummary> GetOrderLineSummary(
            Order order, string language, Product p, PaperType paperType, Guid currentOrderLineGuid, PriceList priceList, PhotoSource photoSource, int orderQuantity, int noOfPages, int noOfImages, OrderLine orderLine)
        {
            // Builds price rows for one product: first a description, then either rows copied from
            // prices stored on the order or rows looked up in the price list, and finally the
            // product's percentage discount applied to each row. orderLine may be null, in which
            // case no options suffix or Solnovex name is added.
            var result = new List<OrderLineSummary>();

            // Fallback name is the first of OrderSummaryName and NameInCentimetersOrInches that
            // has content, or null when neither has; it is only used when no translation exists.
            var pData = new[] { p.OrderSummaryName, p.NameInCentimetersOrInches };
            var defaultName = pData.FirstOrDefault(x => x.HasContent());

            string description = p.GetTranslatedString(language, "Name", defaultName);

            // A non-null order-line-specific name from the product replaces the translated name
            // before options and paper type are appended.
            String productNameMod = p.GetProductNameByOrderLine(orderLine);
            if (productNameMod != null)
            {
                description = productNameMod;
            }
            if (orderLine != null)
            {
                description += orderLine.GetProductOptionsSuffix(language);
            }

            // Counts for pricing dimensions the product does not support are neutralised before
            // any lookup: quantity is forced to 1, pages and images to 0. Example: a product
            // without per-page prices asked with noOfPages 20 is priced with 0 pages.
            if (!p.SupportsPricesPerOrderLine)
            {
                orderQuantity = 1;
            }

            if (!p.SupportsPricesPerPage)
            {
                noOfPages = 0;
            }

            if (!p.SupportsPricesPerImage)
            {
                noOfImages = 0;
            }

            // Paper type text is appended unless it is Undefined or the product's media is
            // SuperMatte, the same rule ProductFullName follows.
            if (paperType != PaperType.Undefined && p.PaperMediaType != PaperMediaType.SuperMatte)
            {
                description += " " + LocManager.GetString(EnumUtils.GetStringValue(paperType));
            }

            // When a Solnovex name is present, it replaces everything built above, including the
            // options suffix and the paper type.
            if (orderLine != null && orderLine.SolnovexProductNameInCentimetersOrInches.HasContent())
            {
                description = orderLine.SolnovexProductNameInCentimetersOrInches;
            }

            // Stays false unless a stored price matched and was used; in that case the price-list
            // branch is skipped entirely.
            bool isOrderProductPricePresent = false;
            // cerca un OrderProductPrice solo se il prodotto ha le visibilità con OverrideServerProductPrices = false
            if (order.OrderProductPrices.Count > 0)
            {
                foreach (var orderProductPrice in order.OrderProductPrices)
                {
                    // A stored price must match product reference, paper type and
                    // CurrentOrderLineGuid; each matching entry adds its own row, so several
                    // matches give several rows.
                    if (orderProductPrice.Product == p && orderProductPrice.PaperType == paperType && orderProductPrice.CurrentOrderLineGuid == currentOrderLineGuid)
                    {
                        // When the visibility for this price list and photo source overrides
                        // server prices, the stored row is ignored and, if no other stored row is
                        // used, the price list supplies the prices.
                        var visibility = p.GetVisibility(priceList, photoSource);
                        if (!visibility.OverrideServerProductPrices)
                        {
                            result.Add(new OrderLineSummary
                            {
                                Product = p,
                                PaperType = paperType,
                                Description = description,
                                UnitPrice = orderProductPrice.UnitPrice,
                                FixFee = orderProductPrice.FixFee,
                                Quantity = orderProductPrice.Quantity,
                                ServiceFee = orderProductPrice.ServiceFee,
                                Discount = orderProductPrice.Discount,
                                JustCalculatedPrice = orderProductPrice.Price,
                                NumberOfPages = orderProductPrice.NumberOfPages,
                                CurrentOrderLineGuid = orderProductPrice.CurrentOrderLineGuid
                            });

                            isOrderProductPricePresent = true;
                        }
                    }
                }
            }

            if (!isOrderProductPricePresent)
            {
                if (p.SupportsPricesPerOrderLine)
                {
                    // Per-order-line pricing: the quantity lookup may return several rows, but the
                    // page and image lookups with the true flag are read with Single, so each must
                    // return exactly one row or InvalidOperationException is thrown.
                    var rows = priceList.GetProductPriceByQuantity2(p, photoSource, ProductPriceType.PerOrderLineQuantity, orderQuantity, false);
                    var pageData = priceList.GetProductPriceByQuantity2(p, photoSource, ProductPriceType.PerPageQuantity, noOfPages, true).Single();
                    var imageData = priceList.GetProductPriceByQuantity2(p, photoSource, ProductPriceType.PerImageQuantity, noOfImages, true).Single();
                    foreach (var row in rows)
                    {
                        // Page and image prices are added to the unit price and the service fee is
                        // the largest of the three. Example: row unit price 5.00, page price 0.50,
                        // image price 0.20 give a unit price of 5.70.
                        result.Add(new OrderLineSummary
                        {
                            Product = p,
                            PaperType = paperType,
                            Description = description,
                            UnitPrice = row.UnitPrice + pageData.Price + imageData.Price,
                            FixFee = row.FixFee,
                            ShippingCost = DomainHelper.GetShippingCostByProduct(order.ShippingMethod, p, orderQuantity),
                            Quantity = row.Quantity,
                            ServiceFee = Math.Max(row.ServiceFee, Math.Max(pageData.ServiceFee, imageData.ServiceFee)),
                            NumberOfPages = noOfPages
                        });
                    }
                }
                else
                {
                    // Per-page pricing: rows come from the page count and the image price goes
                    // into the fixed fee rather than the unit price; shipping cost uses each row's
                    // own quantity instead of orderQuantity.
                    var dataRows = priceList.GetProductPriceByQuantity2(p, photoSource, ProductPriceType.PerPageQuantity, noOfPages, false);
                    var imageData = priceList.GetProductPriceByQuantity2(p, photoSource, ProductPriceType.PerImageQuantity, noOfImages, true).Single();
                    foreach (var dataRow in dataRows)
                    {
                        result.Add(new OrderLineSummary
                        {
                            Product = p,
                            PaperType = paperType,
                            Description = description,
                            UnitPrice = dataRow.UnitPrice,
                            FixFee = dataRow.FixFee + imageData.Price,
                            ShippingCost = DomainHelper.GetShippingCostByProduct(order.ShippingMethod, p, dataRow.Quantity),
                            Quantity = dataRow.Quantity,
                            ServiceFee = Math.Max(dataRow.ServiceFee, imageData.ServiceFee)
                        });
                    }
                }
            }

            // applica l'eventuale sconto percentuale indicato sulla singola tipologia di prodotti
            foreach (var item in result)
            {
                // Every row whose product has a positive percentage discount gets it applied; a
                // zero or negative discount leaves the row untouched.
                if (item.Product != null)
                {
                    decimal percentageDiscount = item.Product.GetPercentageDiscount();
                    if (percentageDiscount > 0)
                    {
                        item.ApplyPercentageDiscount(percentageDiscount);
                    }
                }
            }

            return result;
        }

        public static void SuspendProcessingOrderLines()
        {
            // Uses its own UnitOfWork and commits once after all lines; an exception anywhere, for
            // example a line without an output channel, leaves the using block before the commit,
            // so no change from this call is saved.
            using (var session = new UnitOfWork())
            {
                // The false argument selects orders by the printed status of their printer queue
                // documents, as DomainHelper defines it.
                var orders = DomainHelper.GetOrdersByPrinterQueueDocumentsPrintedStatus(session, false);
                foreach (var order in orders)
                {
                    // ToList takes a snapshot, so the loop is unaffected if suspending a line
                    // changes order.Lines.
                    foreach (var line in order.Lines.ToList())
                    {
                        line.OutputProfileChannel.OutputProfile.SuspendProcessingOrderLine(line);
                    }
                }

                session.CommitChanges();
            }
        }

        /// <summary>
        /// Adds a solnovex order line image.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="quantity">The quantity.</param>
        public void AddSolnovexOrderLineImage(string path, int quantity)
        {
            // Copies the source file into the order's full images folder under the same file name,
            // then adds it as the last image of this line.
            var imageFile = new FileInfoEx(path);
            imageFile.CopyThroughtTo(this.Order.FullImagesDirectory.GetChildFile(imageFile.Name).FullName);

            // Dimensions are read from the source path given by the caller, not from the copy.
            var imageSize = ImagingUtils.GetImageSizeInPixel(imageFile.FullName);
            // Crop values are all zero with ApplyCrop and IsDefaultCropChanged set to true;
            // Position equals the current image count, so with three images the new one gets
            // Position 3.
            var orderLineImage = new OrderImageOrderLineImage(this.Session)
            {
                FileName = imageFile.Name,
                Quantity = quantity,
                OriginalFileName = imageFile.Name,
                Width = (int)imageSize.Width,
                Height = (int)imageSize.Height,
                ApplyCrop = true,
                CropX = 0,
                CropY = 0,
                CropWidth = 0,
                CropHeight = 0,
                IsDefaultCropChanged = true,
                Position = this.Images.Count
            };

            this.Images.Add(orderLineImage);
        }

        public override void AfterConstruction()
        {
            // Runs for newly created objects only, so loaded lines keep their stored values.
            base.AfterConstruction();

            this.Quantity = 1;
            this.ReprocessedOn = DateTime.MinValue;

            var now = DateTime.Now;
            this.CalendarRegion = string.Empty;
            // Calendar year rolls forward after May. Example: a line created in July gets next
            // year; one created in March gets the current year.
            this.CalendarYear = now.Month > 5 ? now.Year + 1 : now.Year;
            this.CalendarMonth = 1;
            // Records the two-letter language of the creating thread's culture; this value, not
            // the product, decides the calendar override below.
            this.ProductCulture = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

            // For "he" both calendar values are replaced: month 9 of the current year, whatever
            // the month of creation.
            if (this.ProductCulture.Equals("he"))
            {
                this.CalendarMonth = 9;
                this.CalendarYear = now.Year;
            }

            this.EffectiveQuantity = -1;
        }

        public bool CanPurgeIfEmpty()
        {
            // Only lines whose product is an IDPhotoCardProduct are kept when empty; every other
            // line may be purged.
            if (this.Product is IDPhotoCardProduct)
            {
                return false;
            }

            return true;
        }

        public bool CanSuspendProcessing()
        {
            // Delegates to HasDocumentsToPrint, which queries all documents to print in the
            // session.
            return this.HasDocumentsToPrint();
        }

        /// <summary>
        /// Clear the cache.
        /// </summary>
        public void ClearCache()
        {
            // Every exception is swallowed, including one from resolving CachedPagesDirectory, so
            // a missing order or a locked folder does not reach the caller.
            try
            {
                this.CachedPagesDirectory.SafeDelete();
            }
            catch
            {
                // ignore this error
            }
        }

        public int CountTotalImages()
        {
            // Reload before summing so quantities changed elsewhere are counted. Example: two
            // images with quantities 3 and 1 give 4, not 2.
            this.Images.Reload();
            return this.Images.Sum(x => x.Quantity);
        }

        public int CountTotalPages()
        {
            // With Flexy XML the count comes from freshly parsing the composition, not from the
            // stored Pages, which may be out of step until CreatePagesFromFlexyComposition runs.
            if (this.FlexyCompositionXml.HasContent())
            {
                var flexyComposition = this.GetFlexyComposition();
                return flexyComposition.Pages.Count;
            }

            return this.Pages.Count;
        }

        public int CountTotalPagesQuantityIncluded()
        {
            // Stored pages win: their quantities are summed. Only when there are none is
            // OriginalOrderPages used.
            if (this.Pages.Count > 0)
            {
                return this.Pages.Sum(page => page.Quantity);
            }

            var total = 0;
            if (this.OriginalOrderPages.HasContent())
            {
                var doc = XElement.Parse(this.OriginalOrderPages);
                foreach (var node in doc.Descendants("OrderPage"))
                {
                    // A missing attribute casts to null and is skipped, as are zero and negative
                    // values; a non-numeric value makes the cast throw. Example: quantities 2,
                    // none and 0 give a total of 2.
                    var quantity = (int?)node.Attribute("Quantity");
                    if (quantity.HasValue && quantity.Value > 0)
                    {
                        total += quantity.Value;
                    }
                }
            }

            return total;
        }

        public int CountTotalPrints()
        {
            // Throws when the line has no output channel; the count is the length of the queue, so
            // it already includes page quantities.
            var isDuplex = this.OutputProfileChannel.IsDuplex;
            var pagesToPrint = this.GetQueueOfPagesToPrint(isDuplex);
            return pagesToPrint.Count;
        }

        /// <summary>
        /// Makes the pages as the product makes them by itself: its fewest pages, no fixed layout.
        /// </summary>
        public void CreatePages()
        {
            // Goes through the same once-only guard as the overload, so it does nothing if pages
            // were already created on this instance.
            this.CreatePages(this.Product.GetRangeOfAvailablePagesPerOrderLine().Minimum, null, CompositionPreparationMode.Auto);
        }

        /// <summary>
        /// Crea le pagine (se non ha già delle pagine).
        /// </summary>
        /// <param name="numberOfPages">The number of pages.</param>
        /// <param name="fixedLayout">Fixed layout.</param>
        /// <param name="preparationMode">Mode.</param>
        public void CreatePages(int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode preparationMode)
        {
            // A second call on the same instance returns here without touching Pages.
            if (!this.pagesCreated)
            {
                var settings = Settings.GetSettings(this.Session);
                this.pagesCreated = true;

                var addProductPrint = true;
                var addIndexPrints = true;

                // Compared by reference with the settings' index print product: the index print
                // line itself skips the product's pages, while any other line skips index prints
                // when the order already has an index print line.
                if (this.Product == settings.IndexPrintProduct)
                {
                    // Skip normal product preparation,
                    // because index print has its own.
                    addProductPrint = false;
                }
                else
                {
                    // Search if an index print is included
                    // in this order line.
                    if (this.Order.Lines.Any(x => x.Product == settings.IndexPrintProduct))
                    {
                        // Skip index print preparation,
                        // because it has its own.
                        addIndexPrints = false;
                    }
                }

                // Create product print only if this order line is not an index print.
                if (addProductPrint)
                {
                    // The product builds and adds the pages; numberOfPages, fixedLayout and
                    // preparationMode are passed through unchanged.
                    this.Product.CreatePages(this, numberOfPages, fixedLayout, preparationMode);

                    // All is true on an empty collection, in which case the loop does nothing.
                    // Example: three pages all at Position 0 become 0, 1 and 2 in collection
                    // order.
                    if (this.Pages.All(x => x.Position == 0))
                    {
                        // imposta la posizione rispettando l'ordine pagina
                        // nel caso non sia stata ancora valorizzata nella creazione delle pagine
                        int pos = 0;
                        foreach (var page in this.Pages)
                        {
                            page.Position = pos++;
                        }
                    }

                    // On AlvovexOutputProfile set extra parameters in each page.
                    if (this.Product.DefaultOutputProfileChannel is AlvovexOutputProfileChannel)
                    {
                        // The test is on the product's default channel, not on this line's
                        // OutputProfileChannel; when it matches, every page gets the same copy of
                        // the product's cut settings.
                        var argsObj = new OrderPage.AlvovexCutParametersObject
                        {
                            AlvovexCutHole = this.Product.AlvovexCutHole,
                            AlvovexCutInverse = this.Product.AlvovexCutInverse,
                            AlvovexCutExtention = this.Product.AlvovexCutExtention,
                            AlvovexCutOptimization = this.Product.AlvovexCutOptimization,
                            AlvovexCutThreshold = this.Product.AlvovexCutThreshold,
                            AlvovexCutSpace = this.Product.AlvovexCutSpace,
                            AlvovexCutMinSize = this.Product.AlvovexCutMinSize
                        };

                        foreach (var page in this.Pages)
                        {
                            page.UpdateAlvovexCutParametersFromObj(argsObj);
                        }
                    }
                }

                // Runs even for the index print line; the advertising page goes after the highest
                // existing Position. Example: pages at 0 to 4 put the advertising page at 5.
                if (settings.AdvertisingEnabled && settings.AdvertisingFile.HasContent() && this.Product.HasToIncludeAdvertisingPrint(this.Images.Count))
                {
                    int position = 0;
                    if (this.Pages.Count > 0)
                    {
                        position = this.Pages.Max(x => x.Position) + 1;
                    }

                    // Yields nothing when the advertising file does not exist, so no page is added
                    // and position is left unused.
                    foreach (var advertisingPage in this.CreateAdvertisingPrints())
                    {
                        advertisingPage.Position = position++;
                        this.Pages.Add(advertisingPage);
                    }
                }

                // Create index prints only if this order line is not an index print
                // and there are no other order lines with index prints.
                if (addIndexPrints)
                {
                    // Uses the number of image entries, not their summed quantities, to decide how
                    // many index prints the product wants.
                    var imagesQuantity = this.Images.Count;
                    if (this.Order.IncludeIndexPrints && this.Product.GetNoOfIndexPrints(imagesQuantity) > 0)
                    {
                        int position = 0;
                        if (this.Pages.Count > 0)
                        {
                            position = this.Pages.Max(x => x.Position) + 1;
                        }

                        // Index prints follow everything already on the line, including the
                        // advertising page. Example: pages 0 to 4 and an advertising page at 5 put
                        // two index prints at 6 and 7.
                        foreach (var indexPrint in this.CreateIndexPrints(this.Images.ToList()))
                        {
                            indexPrint.Position = position++;
                            this.Pages.Add(indexPrint);
                        }
                    }
                }
            }
        }

        public void CreatePagesFromFlexyComposition()
        {
            // Without composition XML the existing pages stay as they are.
            if (!this.FlexyCompositionXml.HasContent())
            {
                return;
            }

            // Re-reads the collection from the database before its contents are captured and
            // removed.
            this.Pages.Reload();
            this.Pages.DeleteObjectOnRemove = true;

            // Salva le quantità e le regole knfcut stabilite sui layout originali
            var quantitiesMap = new Dictionary<string, int>();
            var alvovexCutArgsMap = new Dictionary<int, OrderPage.AlvovexCutParametersObject>();

            // Quantities are keyed by FlexyPageId, while AlvovexCut settings are keyed by page index.
            // Each attribute that is missing falls back to the product default.
            int position = 0;
            if (this.OriginalOrderPages.HasContent())
            {
                var doc = XElement.Parse(this.OriginalOrderPages);
                position = 0;
                foreach (var node in doc.Descendants("OrderPage"))
                {
                    // XElement's explicit casts return null for a missing attribute, so a page
                    // without FlexyPageId or Quantity is skipped for quantities but still gets cut
                    // settings below.
                    var flexyPageId = (string)node.Attribute("FlexyPageId");
                    var quantity = (int?)node.Attribute("Quantity");
                    // Only positive quantities with an id are kept; a later node with the same
                    // FlexyPageId overwrites an earlier one.
                    if (flexyPageId.HasContent() && quantity.HasValue && quantity.Value > 0)
                    {
                        quantitiesMap[flexyPageId] = quantity.Value;
                    }

                    // Every OrderPage node gets an entry at its index, with product defaults for
                    // each missing attribute.
                    alvovexCutArgsMap[position] = new OrderPage.AlvovexCutParametersObject
                    {
                        AlvovexCutHole = (bool?)node.Attribute("AlvovexCutHole") ?? this.Product.AlvovexCutHole,
                        AlvovexCutInverse = (bool?)node.Attribute("AlvovexCutInverse") ?? this.Product.AlvovexCutInverse,
                        AlvovexCutExtention = (bool?)node.Attribute("AlvovexCutExtention") ?? this.Product.AlvovexCutExtention,
                        AlvovexCutOptimization = (bool?)node.Attribute("AlvovexCutOptimization") ?? this.Product.AlvovexCutOptimization,
                        AlvovexCutThreshold = (double?)node.Attribute("AlvovexCutThreshold") ?? this.Product.AlvovexCutThreshold,
                        AlvovexCutSpace = (double?)node.Attribute("AlvovexCutSpace") ?? this.Product.AlvovexCutSpace,
                        AlvovexCutMinSize = (double?)node.Attribute("AlvovexCutMinSize") ?? this.Product.AlvovexCutMinSize
                    };

                    position++;
                }
            }

            // The position counter is reset so that AlvovexCut settings from the current pages are
            // keyed 0..n-1 again. These entries overwrite the ones read from OriginalOrderPages at
            // the same index, so the live pages win.
            position = 0;

            // ToList is needed because pages are removed from the collection inside the loop.
            foreach (var page in this.Pages.ToList())
            {
                if (page.FlexyPageId.HasContent())
                {
                    // Live quantities are taken as they are, with no check for positive values,
                    // and overwrite those read from OriginalOrderPages.
                    quantitiesMap[page.FlexyPageId] = page.Quantity;
                }

                alvovexCutArgsMap[position] = page.AlvovexCutParameters;
                position++;

                // With DeleteObjectOnRemove set above, removing a page here also deletes it. The
                // quantity and AlvovexCut values are therefore captured before the removal.
                this.Pages.Remove(page);
            }

            var composition = this.GetFlexyComposition();
            {
                // The product builds brand-new page objects from the composition; their quantities
                // and cut settings are then filled in from the maps.
                var pages = this.Product.CreatePagesFromFlexy(composition);

                position = 0;
                foreach (var page in pages)
                {
                    // Quantity precedence: products priced per order line get the line's Quantity
                    // on every page; otherwise products priced per page take a saved quantity
                    // matched by FlexyPageId; otherwise the composition's default stays. A
                    // RetailerProduct with a saved entry is then overridden again. Example: line
                    // Quantity 3 and a saved entry of 5 give 3 for an ordinary product and 5 for a
                    // RetailerProduct.
                    if (this.Product.SupportsPricesPerOrderLine)
                    {
                        page.Quantity = this.Quantity;
                    }
                    else if (this.Product.SupportsPricesPerPage && page.FlexyPageId.HasContent() && quantitiesMap.ContainsKey(page.FlexyPageId))
                    {
                        page.Quantity = quantitiesMap[page.FlexyPageId];
                    }

                    // for RetailerProduct, if there are some quantities in original order page layout, take they,
                    // otherwise use default qty value from composition
                    if (this.Product is RetailerProduct && quantitiesMap.Count > 0 && page.FlexyPageId.HasContent() && quantitiesMap.ContainsKey(page.FlexyPageId))
                    {
                        page.Quantity = quantitiesMap[page.FlexyPageId];
                    }

                    // on AlvovexOutputProfile is possible set extra parameters in each page
                    if (alvovexCutArgsMap.ContainsKey(position))
                    {
                        // Cut settings are matched by index, not by id: new page k takes the
                        // settings of old page k, and pages beyond the old count fall back to the
                        // product defaults.
                        page.UpdateAlvovexCutParametersFromObj(alvovexCutArgsMap[position]);
                    }
                    else
                    {
                        page.UpdateAlvovexCutParametersFromObj(new OrderPage.AlvovexCutParametersObject
                        {
                            AlvovexCutHole = this.Product.AlvovexCutHole,
                            AlvovexCutInverse = this.Product.AlvovexCutInverse,
                            AlvovexCutExtention = this.Product.AlvovexCutExtention,
                            AlvovexCutOptimization = this.Product.AlvovexCutOptimization,
                            AlvovexCutThreshold = this.Product.AlvovexCutThreshold,
                            AlvovexCutSpace = this.Product.AlvovexCutSpace,
                            AlvovexCutMinSize = this.Product.AlvovexCutMinSize
                        });
                    }

                    position++;
                    this.Pages.Add(page);
                }
            }
        }

        public DryLabStatus GetDryLabStatusDB(ICollection<OrderPrintingStatusQueryRow> thisLineRows)
        {
            // the first item is just a sample (coming from the same query)
            var firstRow = thisLineRows.FirstOrDefault();
            // All rows come from one query for this line, so line and envelope fields are read
            // from the first row only; no rows at all means Processed.
            if (firstRow == null)
            {
                return DryLabStatus.Processed;
            }

            // A zero envelope id means the line has no envelope; the line's own flags then decide,
            // checked in the order processed, status value 1, paused, and otherwise Ready.
            if (firstRow.OE_Oid == 0)
            {
                // caso di riga ordine in regime di scontrino
                if (firstRow.OL_ItemProductProcessed)
                {
                    return DryLabStatus.Processed;
                }
                else if (firstRow.OL_Status == 1)
                {
                    return DryLabStatus.Processing;
                }
                else if (firstRow.OL_IsPaused)
                {
                    return DryLabStatus.Paused;
                }
                else
                {
                    return DryLabStatus.Ready;
                }
            }
            else if (firstRow.OE_Status == 2 || firstRow.OE_Status == 1)
            {
                // se l'ordine è in uno stato Queued/Processing è evidente che non sono ancora processati
                return DryLabStatus.Processing;
            }
            else
            {
                // con l'ordine pronto, se ci sono documenti da stampare
                // si tratta di un ordine in corso di stampa
                if (this.HasDocumentsToPrintDB(thisLineRows))
                {
                    if (firstRow.OL_IsPaused)
                    {
                        return DryLabStatus.Paused;
                    }

                    return DryLabStatus.Processing;
                }
                else
                {
                    return DryLabStatus.Processed;
                }
            }
        }

        public Dictionary<FlexyImage, FileInfoEx> GetFilesToExportUsedInFlexyComposition()
        {
            // Maps each Flexy image of the composition to the file the image provider exports for
            // it; without composition XML the map is empty.
            var result = new Dictionary<FlexyImage, FileInfoEx>();
            var collection = new List<FlexyImage>();

            if (this.FlexyCompositionXml.IsNullOrEmpty())
            {
                return result;
            }

            var composition = this.GetFlexyComposition();

            foreach (var page in composition.Pages)
            {
                // Collects images placed on every page plus every page background that is an
                // image.
                collection.AddRange(page.Items.OfType<FlexyImage>());
                if (page.Background is FlexyImage)
                {
                    collection.Add(page.Background as FlexyImage);
                }
            }

            foreach (var image in collection)
            {
                // Images without content or with source None are skipped, as are those for which
                // the provider returns no file.
                if (image.HasContent() && image.ImageSource != FlexyImageSource.None)
                {
                    var imageRef = image.GetFlexyImageRef();
                    var imageSource = imageRef.ImageSource.ToString();
                    var file = composition.ImageProvider.GetFileToExport(imageRef.ImageRefId, imageRef.ImageSource);
                    if (file != null)
                    {
                        result.Add(image, file);
                    }
                }
            }

            return result;
        }

        public FlexyComposition GetFlexyComposition()
        {
            // Parses the XML anew on each call, so every caller gets its own composition object;
            // changes to it are not saved unless written back to FlexyCompositionXml.
            FlexyComposition composition = null;
            if (string.IsNullOrEmpty(this.FlexyCompositionXml))
            {
                composition = new FlexyComposition();
            }
            else
            {
                var doc = XElement.Parse(this.FlexyCompositionXml);
                composition = new FlexyComposition(doc);
            }

            // Images resolve through the line's order, and layouts default to the product's
            // providers; Product must not be null here.
            composition.ImageProvider = new FlexyDiLandImageProvider(this.Order);
            composition.DefaultLayoutProvider = this.Product.GetFlexyLayoutsProvider();

            // Each page gets the layouts of the product's template page for its position and the
            // page count, or the product default when there is none. Example: three pages ask for
            // positions 0, 1 and 2, each with count 3.
            for (int i = 0; i < composition.Pages.Count; i++)
            {
                var templatePage = this.Product.GetTemplatePageByPosition(i, composition.Pages.Count);
                composition.Pages[i].LayoutProvider = templatePage != null ?
                    templatePage.LayoutsProvider : this.Product.GetFlexyLayoutsProvider();
            }

            return composition;
        }

        /// <summary>
        /// Get Flexy layout provider, look first for matching QuickBook themes (using width & height),
        /// after current Product (using width & height).
        /// </summary>
        /// <param name="width">The width of image, in cm.</param>
        /// <param name="height">The height of image, in cm.</param>
        /// <returns>The layout provider.</returns>
        public FlexyLayoutsProvider GetFlexyLayoutsProviderBySize(double width, double height)
        {
            // The theme's SL folder is used only when the name has content and the folder exists;
            // otherwise the theme's graphics of the requested size are tried, and finally the
            // product's provider.
            var quickBoookTheme = this.QuickBookTheme;
            if (quickBoookTheme != null)
            {
                if (quickBoookTheme.SLTheme.HasContent())
                {
                    // Search for SL themes defined on theme node
                    var dir = DiLandRepository.Current.SLThemesDirectory.GetChildDirectory(quickBoookTheme.SLTheme, false);
                    if (dir.Exists)
                    {
                        // found on themes
                        return new SLFlexyLayoutsProvider(dir.FullName, width, height);
                    }
                }

                // The second access goes back through the property rather than the local; both
                // read the same value.
                var graphics = this.QuickBookTheme.GetIDPhotoCardGraphicsBySize(width, height).ToList();
                if (this.Product != null)
                {
                    // With a product, only graphics whose ProductLibrary equals the product's,
                    // ignoring case, are kept; without a product every graphic of that size stays.
                    graphics = graphics.Where(x =>
                        string.Equals(x.ProductLibrary.OrDefault(), this.Product.ProductLibrary.OrDefault(), StringComparison.OrdinalIgnoreCase)).ToList();
                }

                if (graphics.Count > 0)
                {
                    // found on IDPhotoCardGraphics
                    return new IDPhotoCardGraphicFlexyLayoutsProvider(graphics, width, height);
                }
            }

            // Search current product
            return this.Product.GetFlexyLayoutsProviderBySize(width, height);
        }

        public List<GroupOfPages> GetGroupsOfPages()
        {
            // Splits the sorted pages with DistributedChunk using the profile's per-order limit
            // and labels each chunk with a suffix.
            var groups = new List<GroupOfPages>();
            var pages = this.GetSortedPages();

            int outputPagesLimit = this.OutputProfileChannel.OutputProfile.MaximumPrintsPerPhisicalOrder;
            // A limit of 0 means no limit, so all pages go into one group.
            if (outputPagesLimit == 0)
            {
                outputPagesLimit = int.MaxValue;
            }

            var groupsOfPagesArray = pages.DistributedChunk(outputPagesLimit);
            var idx = 1;
            foreach (var pagesGroup in groupsOfPagesArray)
            {
                // The suffix is empty for a single group; with three groups they are "_01of03",
                // "_02of03" and "_03of03".
                var suffix = groupsOfPagesArray.Count > 1 ? $"_{idx:00}of{(groupsOfPagesArray.Count):00}" : string.Empty;
                groups.Add(new GroupOfPages
                {
                    Pages = pagesGroup.ToList(),
                    Suffix = suffix
                });
                idx++;
            }

            return groups;
        }

        public FileInfoEx GetIDPhotoCardFile()
        {
            // The file name is built from this line's ReplicationId inside the order's full images
            // folder.
            return this.Order.FullImagesDirectory.GetChildFile($"IDPhotoCard_{this.ReplicationId}.rawImage.png");
        }

        public OrderLineImage GetImageByPagePosition(int page)
        {
            // The index is into images sorted by Position; an index equal to or above the count
            // returns null, while a negative index is not guarded and throws.
            var images = this.GetImages().ToList();
            if (images.Count <= page)
            {
                return null;
            }

            var image = images[page];
            if (image == null)
            {
                return null;
            }

            return image;
        }

        public ICollection<OrderLineImage> GetImages()
        {
            // Sorts a copy by Position; List.Sort is not stable, so images with equal Position may
            // come out in either order.
            var list = new List<OrderLineImage>(this.Images);
            list.Sort((a, b) => a.Position - b.Position);
            return list;
        }

        public ICollection<OrderLineImage> GetImagesSortedByOriginalName()
        {
            var list = new List<OrderLineImage>(this.Images);
            // Sorts a copy by OriginalName using AlphanumNameComparer.CompareStrings instead of
            // plain string order.
            list.Sort((a, b) => AlphanumNameComparer.CompareStrings(a.OriginalName, b.OriginalName));
            return list;
        }

        public string GetInternationalPassportPhotosParamsDesc()
        {
            // The result starts with a space and missing keys become empty strings. Example:
            // Country "Italy" and no Document give " Italy ".
            if (this.InternationalPassportPhotosParams.HasContent())
            {
                var props = Props.Parse(this.InternationalPassportPhotosParams);
                var countryName = props.GetProperty<string>("Country", string.Empty);
                var documentName = props.GetProperty<string>("Document", string.Empty);
                return $" {countryName} {documentName}";
            }

            return string.Empty;
        }

        public LayoutsProvider GetLayoutsProvider()
        {
            // Theme may be null; the product decides what that means.
            return this.Product.GetLayoutsProvider(this.Theme);
        }

        public ICollection<OrderLineSummary> GetOrderLineSummary(string language)
        {
            if (this.Product != null)
            {
                // The image count passed on is the sum of image quantities. Example: images with
                // quantities 10 and 5 give 15.
                var quantity = this.Images.Sum(image => image.Quantity);
                var pages = this.Product.GetNumberOfPagesToPrice(this);
                // When the product reports no pages to price, the page count is derived from that
                // image quantity instead.
                if (pages == 0)
                {
                    pages = this.Product.GetPagesByNumberOfImages(quantity);
                }

                if (this.Order.IncludeIndexPrintsDefaultMode)
                {
                    // Index prints are counted from the number of image entries, not their
                    // quantities, and only in the order's default index-print mode.
                    pages += this.Product.GetNoOfIndexPrints(this.Images.Count);
                }

                var result = OrderLine.GetOrderLineSummary(
                    this.Order, language, this.Product, this.PaperType, this.CurrentOrderLineGuid, this.Order.PriceList, this.Order.PhotoSource, this.Quantity, pages, quantity, this);
                if (this.AdditionalUnitPrice > 0)
                {
                    // Added after the static method returned, that is, after its percentage
                    // discount step.
                    result.ForEach(x => x.UnitPrice += this.AdditionalUnitPrice);
                }

                return result;
            }
            else
            {
                // Used for gadgets, which do not have a Product.
                return
                    new List<OrderLineSummary>
                    {
                            new OrderLineSummary
                            {
                                // A line without a product returns one row built from its stored
                                // Description, UnitPrice and Quantity.
                                Description = this.Description,
                                UnitPrice = this.UnitPrice,
                                Quantity = this.Quantity
                            }
                    };
            }
        }

        public List<PrinterQueueDocumentPage> GetPrinterQueueDocumentPagesOfThisOrderLine()
        {
            var result = new List<PrinterQueueDocumentPage>();
            // Pages for this line may sit in documents attached to other lines of the same order,
            // so every line's documents are scanned and pages are kept by their OrderLine
            // reference.
            foreach (var orderLine in this.Order.Lines.ToList())
            {
                foreach (var queueItem in orderLine.PrinterQueueDocuments.ToList())
                {
                    foreach (var page in queueItem.Pages.ToList())
                    {
                        if (page.OrderLine == this)
                        {
                            result.Add(page);
                        }
                    }
                }
            }

            return result;
        }

        public int GetPrinterQueueDocumentPriority()
        {
            // Priority orders and high-priority products both get 0; every other line takes one
            // newly issued value from DomainHelper.
            if (this.Order.PriorityOrder)
            {
                return 0;
            }

            if (this.Product != null && this.Product.Priority == ProductPriority.High)
            {
                return 0;
            }

            return DomainHelper.GetNewPrinterQueueDocumentPriorities(1).Dequeue();
        }

        public string GetProductOptionsSuffix(string language = null)
        {
            string value = string.Empty;

            // For Qualanex wholesale channels with a language set, only the translated size is
            // shown, or the color if there is no size. The property codes are never appended in
            // this case.
            if (language != null && this.OutputProfileChannel is QualanexWholesaleLabOutputProfileChannel)
            {
                if (this.Size != null)
                {
                    return " (" + this.Size.GetTranslatedString(language, "Name", this.Size.Name) + ")";
                }
                else if (this.Color != null)
                {
                    return " (" + this.Color.GetTranslatedString(language, "Name", this.Color.Name) + ")";
                }
            }

            // General form: a leading space before the size code, the color code and each trimmed
            // ValueCode. Example: size "20x30", color "Red" and one property "Matt" give " 20x30
            // Red Matt".
            if (this.Size != null)
            {
                value += " " + this.Size.GetCodeOrName();
            }

            if (this.Color != null)
            {
                value += " " + this.Color.GetCodeOrName();
            }

            if (this.ProductProperties.HasContent())
            {
                var doc = System.Xml.Linq.XElement.Parse(this.ProductProperties);
                foreach (var node in doc.Descendants("ProductProperty"))
                {
                    // Each ProductProperty element must carry ValueCode, or Value is read on a
                    // null attribute and throws.
                    value += " " + node.Attribute("ValueCode").Value.Trim();
                }
            }

            return value;
        }

        /// <summary>
        /// Creates and returns a queue of pages, repeating the pages considering quantity.
        /// </summary>
        /// <returns>The queue of pages.</returns>
        /// <param name="isDuplex">True when output prints in duplex mode.</param>
        public Queue<OrderPage> GetQueueOfPagesToPrint(bool isDuplex = false)
        {
            var queue = new Queue<OrderPage>();

            // Se prodotto a duplex non considera qta minima prodotto (imposta a 1) e svolge il seguente procedimento
            // preso dall'algoritmo della legatura per avere un ordine pagine diverso dal comportamento predefinito.
            if (isDuplex || this.Product.SupportsPricesPerOrderLine || (this.OutputProfileChannel != null && this.OutputProfileChannel.IsDuplex))
            {
                // copia temporanea da usare, per evitare di alterare le quantità
                var prodottoDuplex = new List<OrderPage>();
                // A copy of the sorted pages is used so the loop below does not depend on the
                // collection.
                prodottoDuplex.AddRange(this.GetSortedPages());

                // duplex, gestione in coppia di pagine
                var firstQuantity = prodottoDuplex.FirstOrDefault()?.Quantity ?? 0;
                // When every page has the first page's quantity, the whole set is repeated as a
                // block. Example: pages A, B, C with quantity 2 give A, B, C, A, B, C. Mixed
                // quantities fall through to the per-page form below. With no pages the queue
                // stays empty.
                if (prodottoDuplex.All(x => x.Quantity == firstQuantity))
                {
                    for (int q = 0; q < firstQuantity; q++)
                    {
                        foreach (var page in prodottoDuplex)
                        {
                            queue.Enqueue(page);
                        }
                    }

                    return queue;
                }
            }

            // Each page is repeated back to back. Example: A with quantity 2 and B with quantity 1
            // give A, A, B; pages with zero or negative quantity add nothing.
            foreach (var page in this.GetSortedPages())
            {
                for (int q = 0; q < page.Quantity; q++)
                {
                    queue.Enqueue(page);
                }
            }

            return queue;
        }

        public OrderLineSummary GetSingleOrderLineSummary(string language)
        {
            // Merges the rows of GetOrderLineSummary into one through OrderLineSummary.Compress.
            return OrderLineSummary.Compress(this.GetOrderLineSummary(language));
        }

        public IList<OrderPage> GetSortedPages()
        {
            // Pages with equal Position are ordered by FileName.
            return this.Pages.OrderBy(x => x.Position).ThenBy(x => x.FileName).ToList();
        }

        public IList<OrderPage> GetSortedPagesForOutput()
        {
            // Only Position is reversed; pages sharing a Position keep ascending FileName order.
            if (this.Product.PrintInReverseOrder)
            {
                return this.Pages.OrderByDescending(x => x.Position).ThenBy(x => x.FileName).ToList();
            }
            else
            {
                return this.Pages.OrderBy(x => x.Position).ThenBy(x => x.FileName).ToList();
            }
        }

        public bool HasDocumentsToPrint()
        {
            // Loads every document to print in the session and looks for one belonging to this
            // line by Oid, so the cost grows with all pending documents, not just this line's.
            return PrinterQueueDocument.GetDocumentsToPrint(this.Session, null).Any(x => x.OrderLine.Oid == this.Oid);
        }

        public bool HasDocumentsToPrintDB(ICollection<OrderPrintingStatusQueryRow> thisLineRows)
        {
            // the first item is just a sample (coming from the same query)
            var firstRow = thisLineRows.FirstOrDefault();
            if (firstRow == null)
            {
                return false;
            }

            // Rows without a printer page id carry no page data, so when no row has one there is
            // nothing to print.
            if (thisLineRows.All(x => x.PD_Oid == 0))
            {
                return false;
            }

            // A row counts as pending on the first matching check; the last check looks at the
            // general Printed flag of every row, so a row with a device-specific flag set still
            // counts while Printed is false.
            foreach (var row in thisLineRows)
            {
                // epson sure lab
                if (row.EpsonSureLabPageID != 0 && !row.EpsonSureLabPrinted)
                {
                    return true;
                }

                // IXVONO
                if (row.IxvonoInitialRemainingPrints > 0 && !row.IxvonoPrinted)
                {
                    return true;
                }

                // printer driver
                if (!string.IsNullOrEmpty(row.PrinterDriverJobId) && !row.PrinterDriverPrinted)
                {
                    return true;
                }

                // qualsiasi altro device supportato
                if (!row.Printed)
                {
                    return true;
                }
            }

            return false;
        }

        public void PrepareToReprocess()
        {
            // With the envelope link cleared, GetDryLabStatus takes its no-envelope branch, and
            // IsReprocessed becomes true.
            this.ReprocessedOn = DateTime.Now;
            this.CandidateEnvelopeNumber = 0;
            this.OrderEnvelope = null;
        }

        public void Process(OutputProfileChannel channelToUse = null)
        {
            // A channel passed here is stored on the line before the order processes it, so the
            // change persists when the session is saved.
            if (channelToUse != null)
            {
                this.OutputProfileChannel = channelToUse;
            }

            this.Order.Process(this);
        }

        public void RefreshDryLabStatus(bool reload)
        {
            // Recomputes from live objects; the DryLabStatus setter notifies only if the value
            // changed.
            this.DryLabStatus = this.GetDryLabStatus(reload);
        }

        public void RefreshDryLabStatusDB(ICollection<OrderPrintingStatusQueryRow> thisLineRows)
        {
            this.DryLabStatus = this.GetDryLabStatusDB(thisLineRows);
        }

        public void RefreshProps()
        {
            // Lets callers re-notify the derived status text when printer pages changed without
            // going through the Status setter.
            this.OnPropertyChanged("ComputedIsPaused");
            this.OnPropertyChanged("ComputedStatus");
        }

        public void ResetSetMiniLabSerialNo()
        {
            // Only documents that still have pages to print take part.
            var printQueueDocsWithToPrintPages = this.PrinterQueueDocuments.Where(x => x.GetPagesToPrint().Count > 0).ToList();

            // get pages of printing docs or printed but unconfirmed (!Printed: the last printed doc can be already "fully printed")
            var allPages = printQueueDocsWithToPrintPages.SelectMany(x => x.GetPagesToPrint()).OrderBy(x => x.SetMiniLabSerialNo).ToList();
            if (allPages.Count > 0)
            {
                var setMiniLabSerialNo = 1;
                foreach (var page in allPages)
                {
                    page.SetMiniLabSerialNo = setMiniLabSerialNo++;
                }
            }
        }

        public void Resume()
        {
            // Outside Paused and Created this does nothing.
            if (this.CanResume)
            {
                this.IsPaused = false;
                // Setting Status also raises change notifications for ComputedIsPaused and
                // ComputedStatus.
                this.Status = OrderLineStatus.Pending;
            }
        }

        public void ResumeNonReallyPrintedPages()
        {
            foreach (var printerQueueDocument in this.PrinterQueueDocuments)
            {
                // Documents reported as really printed are left alone entirely.
                if (!printerQueueDocument.IsReallyPrinted())
                {
                    foreach (var page in printerQueueDocument.Pages)
                    {
                        // The lookup is locked on the shared set itself; continue leaves the lock
                        // normally, because lock releases the monitor in a finally block.
                        lock (DomainHelper.PrintedPrinterQueueDocumentPages)
                        {
                            if (DomainHelper.PrintedPrinterQueueDocumentPages.Contains(page.Oid))
                            {
                                continue;
                            }
                        }

                        // Only pages marked printed but not really printed are reset, which makes
                        // them pending again.
                        if (page.Printed && !page.IsReallyPrinted)
                        {
                            page.Printed = false;
                        }
                    }
                }
            }
        }

        public void SaveToPdf(string path, int dpi, FileInfoEx watermarkFile, Action<int> onProgress, Action checkStatus)
        {
            // Renders each Flexy page to a temporary image at the channel's maximum size and
            // quality, optionally stamps the watermark on it, then adds it as a full-page image to
            // a new PDF. checkStatus is called before each page and onProgress after it; temporary
            // files belong to TemporaryContext and go when it is disposed.
            var oc = this.OutputProfileChannel;
            using (var tempCtx = new TemporaryContext())
            {
                var composition = this.GetFlexyComposition();

                using (var fs = new FileStream(path, FileMode.Create))
                {
                    using (var doc = new Document())
                    {
                        using (var writer = PdfWriter.GetInstance(doc, fs))
                        {
                            doc.Open();
                            var content = writer.DirectContent;

                            int pageIndex = 0;
                            foreach (var page in composition.Pages)
                            {
                                checkStatus();

                                var file = tempCtx.GetFile(null);
                                page.RenderToFile(
                                    file.FullName,
                                    new Size(oc.MaxWidth, oc.MaxHeight),
                                    oc.GetDpiX(),
                                    oc.GetDpiX(),
                                    oc.GetJpegQuality());

                                if (watermarkFile != null)
                                {
                                    // The rendered file is read into memory first, so GDI+ does
                                    // not hold the file open and img.Save can overwrite it below.
                                    using (var ms = new MemoryStream(File.ReadAllBytes(file.FullName)))
                                    {
                                        using (var img = Image.FromStream(ms))
                                        {
                                            using (var wmImg = Image.FromFile(watermarkFile.FullName))
                                            {
                                                using (var g = System.Drawing.Graphics.FromImage(img))
                                                {
                                                    const int wmImgMargin = 30;
                                                    // The watermark area is the image inset by 30 pixels
                                                    // on every side; SizeUtils.GetInnerRect places the
                                                    // watermark's own size inside it.
                                                    var wmRect = SizeUtils.GetInnerRect(
                                                        new Rect(wmImgMargin, wmImgMargin, img.Width - (wmImgMargin * 2), img.Height - (wmImgMargin * 2)),
                                                        new Size(wmImg.Width, wmImg.Height));

                                                    g.DrawImage(wmImg, new System.Drawing.Rectangle(
                                                        (int)wmRect.Left,
                                                        (int)wmRect.Top,
                                                        (int)wmRect.Width,
                                                        (int)wmRect.Height));

                                                    // Overwrites the rendered file as JPEG, so the
                                                    // watermark becomes part of the image added to the
                                                    // PDF.
                                                    img.Save(file.FullName, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                }
                                            }
                                        }
                                    }
                                }

                                var imagesSource = new List<string>();
                                imagesSource.Add(file.FullName);

                                foreach (var imageFile in imagesSource)
                                {
                                    var imageSize = ImagingUtils.GetImageSizeInPixel(imageFile);
                                    var pixelWidth = (int)imageSize.Width;
                                    var pixelHeight = (int)imageSize.Height;

                                    var realSize = SizeUtils.GetAdjustedSize(
                                        new Size(oc.MaxWidthInInches, oc.MaxHeightInInches),
                                        new Size(pixelWidth, pixelHeight));

                                    // PDF points are 1/72 inch, so pixels times 72 divided by dpi
                                    // give the page size. Example: 3000 pixels at dpi 300 give 720
                                    // points, which is 10 inches.
                                    var imgWidthInPoints = (float)(pixelWidth * 72) / dpi;
                                    var imgHeightInPoints = (float)(pixelHeight * 72) / dpi;
                                    var imgRect = new Rectangle(imgWidthInPoints, imgHeightInPoints);

                                    // The page size is set before NewPage so each PDF page matches
                                    // its own image exactly.
                                    doc.SetPageSize(imgRect);
                                    doc.NewPage();

                                    var pdfImage = iTextSharp.text.Image.GetInstance(imageFile);
                                    pdfImage.SetAbsolutePosition(0, 0);
                                    pdfImage.SetDpi(dpi, dpi);
                                    pdfImage.ScaleAbsoluteWidth(imgWidthInPoints);
                                    pdfImage.ScaleAbsoluteHeight(imgHeightInPoints);

                                    doc.Add(pdfImage);
                                }

                                pageIndex++;

                                // Integer division. Example: three pages report 33, 66 and 100;
                                // with no pages the loop never runs and nothing is divided.
                                onProgress(100 * pageIndex / composition.Pages.Count);
                            }

                            doc.Close();
                        }
                    }
                }
            }
        }

        public void Suspend()
        {
            // Does nothing unless CanSuspend allows it.
            if (this.CanSuspend)
            {
                // Documents are reloaded so the profile sees their current state before deciding.
                this.PrinterQueueDocuments.ForEach(x => x.Reload());
                // Documents are marked paused only when the profile reports success, but the line
                // itself is paused in either case.
                if (this.OutputProfileChannel.OutputProfile.SuspendProcessingOrderLine(this))
                {
                    this.PrinterQueueDocuments.ForEach(x => x.IsPaused = true);
                }

                this.IsPaused = true;
                this.Status = OrderLineStatus.Paused;
            }
        }

        public XElement ToApiNode()
        {
            // The element's content is filled by CopyPropertiesForApi.
            var result = new XElement("Line");
            this.CopyPropertiesForApi(result);
            return result;
        }

        // metodo analogo al metodo ToReceiptNode() di Order, 
        // richiamato nella generazione delle ricevute nella gestione delle buste (UseEnvelopes)
        public ICollection<XElement> ToReceiptElements(string language)
        {
            // Produces one Line element per summary row; each element repeats this line's file
            // list, theme and paper type.
            var lineElement = new List<XElement>();
            var list = this.GetOrderLineSummary(language);
            foreach (var item in list)
            {
                string productName, themeName, fullProductName, productBarcodeType, productEan, productGS1DataMatrix240;
                productName = string.Empty;
                themeName = string.Empty;
                productBarcodeType = string.Empty;
                productEan = string.Empty;
                productGS1DataMatrix240 = string.Empty;

                if (item.Product != null)
                {
                    // QuickBookTheme wins over MultiPageGadgetTheme; rows without a product get no
                    // theme, name or barcode data.
                    if (this.QuickBookTheme != null)
                    {
                        themeName = this.QuickBookTheme.Name.OrDefault();
                    }
                    else if (this.MultiPageGadgetTheme != null)
                    {
                        themeName = this.MultiPageGadgetTheme.Name.OrDefault();
                    }

                    fullProductName = (item.Description.OrDefault() + " " + themeName).Trim();
                    productName = fullProductName;
                    productBarcodeType = item.Product.BarcodeType.ToString();
                    productEan = item.Product.Ean.OrDefault();
                    productGS1DataMatrix240 = item.Product.GS1DataMatrix240.OrDefault();
                }

                // the "Vat" rate is stored at the time the order is created, taking it from the product.
                decimal lineVatAmount = CommonUtils.CalcVatAmount(item.Price, this.VatRate);
                // The VAT amount uses the line's stored VatRate applied to the row's price.
                decimal lineTotalAmount = item.Price;

                // For Solnovex orders, VAT is zero and the total is SolnovexTotal. PriceWithoutVat
                // below still uses item.Price, so it can differ from the total.
                if (this.Order != null && this.Order.FromSolnovex)
                {
                    lineVatAmount = 0;
                    lineTotalAmount = this.SolnovexTotal;
                }

                decimal lineTotalNoVatAmount = item.Price - lineVatAmount;

                List<XElement> lineFileElement = new List<XElement>();
                // Only images of type OrderImageOrderLineImage are listed, and the same list is
                // written into every row element.
                foreach (var imageItem in this.Images.OfType<OrderImageOrderLineImage>())
                {
                    var imageFileElement = new XElement("File");
                    imageFileElement.SetAttributeValue("Name", imageItem.Name);
                    imageFileElement.SetAttributeValue("OriginalName", imageItem.OriginalName);
                    imageFileElement.SetAttributeValue("Quantity", imageItem.Quantity);
                    lineFileElement.Add(imageFileElement);
                }

                lineElement.Add(
                    new XElement("Line",
                        new XElement("Files", lineFileElement),
                        new XAttribute("Category", item.Product != null ? item.Product.IxvonoCategory : string.Empty),
                        new XAttribute("Product", item.Description.OrDefault()),
                        new XAttribute("Theme", themeName),
                        new XAttribute("ProductName", productName),
                        new XAttribute("ProductCode", item.ProductCode.OrDefault()),
                        new XAttribute("PaperType", this.PaperType.ToString()),
                        new XAttribute("BarcodeType", productBarcodeType),
                        new XAttribute("GS1DataMatrix240", productGS1DataMatrix240),
                        new XAttribute("EanCode", productEan),
                        new XAttribute("Quantity", item.Quantity),
                        new XAttribute("FixFee", item.FixFee),
                        new XAttribute("ShippingCost", item.ShippingCost),
                        new XAttribute("ServiceFee", item.ServiceFee),
                        new XAttribute("UnitPrice", item.UnitPrice),
                        new XAttribute("Discount", item.Discount),
                        new XAttribute("PriceWithoutVat", lineTotalNoVatAmount),
                        new XAttribute("VatAmount", lineVatAmount),
                        new XAttribute("Price", lineTotalAmount)));
            }

            return lineElement;
        }

        public void UpdatePrice()
        {
            if (this.Product != null)
            {
                // Prices are always taken in "en"; the language only affects descriptions, which
                // are not stored here.
                var summary = this.GetSingleOrderLineSummary("en");

                // qui va' bene settare il prezzo unitario perché se è a quantità pari a zero il prezzo viene salvato nel campo Price
                this.UnitPrice = summary.UnitPrice;
                this.Price = summary.Price;
                // VAT rate comes from the product at each save, not from the summary.
                this.VatRate = this.Product.GetVatRate();
                this.FixFee = summary.FixFee;
                this.ShippingCost = summary.ShippingCost;
            }
        }

        protected override void OnSaving()
        {
            // Every save of a non-deleted line reprices it when a Product is set, so Price,
            // UnitPrice, FixFee and ShippingCost written directly are replaced; lines without a
            // product keep their stored values.
            base.OnSaving();
            if (!this.IsDeleted)
            {
                this.UpdatePrice();
            }
        }

        private IEnumerable<OrderPage> CreateAdvertisingPrints()
        {
            // An iterator: nothing runs, including reading settings, until the caller enumerates
            // it.
            var settings = Settings.GetSettings(this.Session);
            var file = DiLandRepository.Current.Directory.GetChildDirectory("Resources").GetChildFile(settings.AdvertisingFile);
            // A missing file yields no page at all.
            if (file.Exists)
            {
                var image = new PageImageControl();
                image.PageImageSource = PageImageSource.File;
                image.ItemId = Guid.NewGuid().ToString();
                image.ImageRefId = file.FullName;
                image.Stretch = Stretch.Uniform;
                image.AdjustOrientation = true;
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                image.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // Position is left to the caller; the layout is the serialized image control
                // filling the page.
                var page = new OrderPage(this.Session)
                {
                    FileName = "Advertising.jpg",
                    Layout = image.ConvertObjectToString(),
                    SpecialType = OrderPageSpecialType.AdvertisingPrint,
                    Quantity = 1
                };

                yield return page;
            }
        }

        private IEnumerable<OrderPage> CreateIndexPrints(ICollection<OrderLineImage> images)
        {
            // Each index print holds up to rows times columns thumbnails, and images are split
            // into chunks of that size.
            var settings = Settings.GetSettings(this.Session);

            int rows = settings.IndexPrintRows;
            int columns = settings.IndexPrintColumns;
            int noOfIndexPrints = rows * columns;

            var result = new List<OrderPage>();

            int count = 0;
            int pageNumber = 0;
            var imagesToUse = images.Split(noOfIndexPrints);
            foreach (var pageImages in imagesToUse)
            {
                pageNumber++;

                var page = new UniformGrid
                {
                    Rows = rows,
                    Columns = columns,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch
                };
                var control = new IndexPrintControl { Content = page };
                control.Header = settings.IndexPrintHeader;
                // Footer shows the order date and page n of the total chunk count. Example:
                // "05/03/2024 - 2/3" style text built from the date in day/month/year form.
                control.Footer = string.Format("{0:dd/MM/yyyy} - {1}/{2}", this.Order.Date, pageNumber, imagesToUse.Count);

                if (!string.IsNullOrEmpty(settings.IndexPrintLogo))
                {
                    var logoFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(settings.IndexPrintLogo);
                    if (logoFile.Exists)
                    {
                        control.Logo = new System.Windows.Media.Imaging.BitmapImage
                        {
                            UriSource = new Uri(logoFile.FullName, UriKind.Absolute)
                        };
                    }
                }

                // The static default logo is only tried when the settings gave none or the
                // configured file was missing.
                if (control.Logo == null && DefaultIndexPrintLogoFile != null && DefaultIndexPrintLogoFile.Exists)
                {
                    control.Logo = new System.Windows.Media.Imaging.BitmapImage
                    {
                        UriSource = new Uri(DefaultIndexPrintLogoFile.FullName, UriKind.Absolute)
                    };
                }

                foreach (var image in pageImages)
                {
                    count++;

                    var grid = new Grid { Margin = new Thickness(1) };

                    var pageImage = new PageImageControl();
                    pageImage.ItemId = Guid.NewGuid().ToString();
                    // Thumbnails reference images by GlobalUniqueId rather than by file name.
                    pageImage.ImageRefId = Convert.ToString(image.GlobalUniqueId);
                    pageImage.Stretch = Stretch.Uniform;
                    pageImage.Margin = new Thickness(MeasureUtils.ConvertCmToPx(0.1));
                    // Each thumbnail is decoded at a fraction of the page. Example: 4 rows and 5
                    // columns give ratios 0.25 and 0.2.
                    pageImage.DecodeHeightRatio = 1d / Convert.ToDouble(page.Rows);
                    pageImage.DecodeWidthRatio = 1d / Convert.ToDouble(page.Columns);
                    pageImage.AdjustOrientation = true;
                    pageImage.SuggestedImageWidth = 1500;
                    pageImage.SuggestedImageHeight = 1000;

                    grid.Children.Add(pageImage);

                    if (settings.IndexPrintImageLabel != IndexPrintImageLabel.None)
                    {
                        // The progressive number runs across all index prints. Example: with 12
                        // cells per page, the second page starts at 13.
                        var text = new TextBlock
                        {
                            Text = settings.IndexPrintImageLabel == IndexPrintImageLabel.Progressive ? count.ToString() : image.Name,
                            Background = System.Windows.Media.Brushes.White,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                            FontFamily = new System.Windows.Media.FontFamily("Springsteel"),
                            FontSize = 6,
                            Padding = new Thickness(1),
                            TextWrapping = System.Windows.TextWrapping.Wrap,
                            TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                        };

                        grid.Children.Add(text);
                    }

                    page.Children.Add(grid);
                }

                // The file name uses the count before the page is added, so names run
                // IndexPrint_00.jpg, IndexPrint_01.jpg and so on; Position is set by the caller.
                result.Add(new OrderPage(this.Session)
                {
                    Layout = control.ConvertObjectToString(),
                    Quantity = 1,
                    FileName = string.Format("IndexPrint_{0:00}.jpg", result.Count),
                    IsIndexPrint = true
                });
            }

            return result;
        }

        private DryLabStatus GetDryLabStatus(bool reload)
        {
            // Checked before any reload, so an item product already processed is Processed without
            // touching the database.
            if (this.ItemProductProcessed)
            {
                return DryLabStatus.Processed;
            }

            if (reload)
            {
                this.Reload();
            }

            // Without an envelope the line's own state decides: Pending is Processing, paused is
            // Paused, and anything else is Ready.
            if (this.OrderEnvelope == null)
            {
                if (this.Status == OrderLineStatus.Pending)
                {
                    return DryLabStatus.Processing;
                }

                if (this.IsPaused)
                {
                    return DryLabStatus.Paused;
                }

                return DryLabStatus.Ready;
            }

            if (reload)
            {
                this.OrderEnvelope.Reload();
            }

            // A queued or processing envelope makes the line Processing whatever its documents
            // say.
            if (this.OrderEnvelope.Status == OrderEnvelopeStatus.Processing || this.OrderEnvelope.Status == OrderEnvelopeStatus.Queued)
            {
                return DryLabStatus.Processing;
            }
            else if (this.HasDocumentsToPrint())
            {
                if (this.IsPaused)
                {
                    return DryLabStatus.Paused;
                }

                return DryLabStatus.Processing;
            }
            else
            {
                return DryLabStatus.Processed;
            }
        }

        /// <summary>
        /// One chunk of pages from GetGroupsOfPages with the file suffix for that chunk;
        /// ComposeAllPages calls Compose on each page in list order and throws if Pages was never
        /// set.
        /// </summary>
        public class GroupOfPages
        {
            public List<OrderPage> Pages
            {
                get;
                set;
            }

            public string Suffix
            {
                get;
                set;
            }

            public void ComposeAllPages()
            {
                this.Pages.ForEach(x => x.Compose());
            }
        }
    }
}
