/*
 * Lays out the images of an order line as a grid of retro prints, Rows by Columns cells per page,
 * and stores that layout on the order line as composition XML. Most layout settings are unmapped
 * properties kept as custom property values in pixels, and each has an mm-facing twin that
 * converts through MeasureUtils for editing. CreatePages takes the output page size from the
 * default output profile channel, swapping width and height when the channel's orientation differs
 * from the product's. It then runs the nested job, which fills whole pages, places a cell
 * rectangle and an image per cell, and adds interior cutting lines according to CuttingLinesMode.
 * AfterConstruction gives new instances a 1 by 1 grid and other defaults, and AddValidationErrors
 * rejects grids with fewer than one row or column.
 */
namespace ValnoRa.DiLand.Library.Domain.Products
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    using DevExpress.Xpo;

    using ValnoRa.Base;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Logging;
    using ValnoRa.Base.Utils;
    using ValnoRa.ZenmeNix.Flexy;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;

    /// <summary>
    /// With ParentTable mapping, XPO stores this subclass's persistent members in the parent
    /// class's table, so only CuttingLinesMode, DefaultIconName and the two alignments add mapped
    /// columns; every NonPersistent layout value lives in the custom property store.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_RetroPrintProduct_SingularName")]
    public class RetroPrintProduct : CompositionProduct
    {
        #region Constructors and Destructors

        /// <summary>
        /// Session-bound XPO constructor; defaults for new instances are set in AfterConstruction,
        /// which XPO runs for newly created objects but not for loaded ones.
        /// </summary>
        public RetroPrintProduct(Session session)
            : base(session)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Number of grid columns, read as 0 when never set; the job divides PageWidth by it and
        /// multiplies it into items per page, so validation requires at least 1.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_MultiPhoto_Columns", DomainFieldType.Integer)]
        public Int32 Columns
        {
            get
            {
                return GetCustomPropertyValue<Int32>("Columns", 0);
            }

            set
            {
                SetCustomPropertyValue("Columns", value);
            }
        }

        /// <summary>
        /// Persisted mode for the job's lines: Complete draws a rectangle around every cell plus
        /// the interior lines, None draws nothing, and any other value draws only the interior
        /// lines.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_Products_CuttingLinesMode", DomainFieldType.RetroPrintProductCuttingLinesMode)]
        public RetroPrintProductCuttingLinesMode CuttingLinesMode
        {
            get
            {
                return GetPropertyValue<RetroPrintProductCuttingLinesMode>("CuttingLinesMode");
            }

            set
            {
                SetPropertyValue("CuttingLinesMode", value);
            }
        }

        /// <summary>
        /// Exported with an empty string standing for null; GetDefaultIconName falls back to a
        /// built-in icon when this is null or empty.
        /// </summary>
        [Exportable(Comparable = true, NullValue = "")]
        public string DefaultIconName
        {
            get
            {
                return GetPropertyValue<string>("DefaultIconName");
            }

            set
            {
                SetPropertyValue("DefaultIconName", value);
            }
        }

        /// <summary>
        /// Horizontal gap between cells in pixels, edited through HorizontalSpacingInMm; the grid
        /// positions the job computes come from PageWidth and Columns.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double HorizontalSpacing
        {
            get
            {
                return GetCustomPropertyValue<Double>("HorizontalSpacing", 0);
            }

            set
            {
                SetCustomPropertyValue("HorizontalSpacing", value);
            }
        }

        /// <summary>
        /// Has no storage of its own: the getter converts the stored pixel value to mm, and the
        /// setter converts mm to pixels and writes HorizontalSpacing, so a value set here comes
        /// back through both conversions.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_MultiPhoto_HorizontalSpacingInMm", DomainFieldType.Double)]
        public Double HorizontalSpacingInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(HorizontalSpacing);
            }

            set
            {
                HorizontalSpacing = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Pixel height of every placed image; the job uses it as each image's height and, for
        /// cells wider than tall, to compute the automatic padding.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double ImageHeight
        {
            get
            {
                return GetCustomPropertyValue<Double>("ImageHeight", 0);
            }

            set
            {
                SetCustomPropertyValue("ImageHeight", value);
            }
        }

        /// <summary>
        /// Mm view of ImageHeight, converted on each get and set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_ImageHeightInMm", DomainFieldType.Double)]
        public Double ImageHeightInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(ImageHeight);
            }

            set
            {
                ImageHeight = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Pixel width of every placed image; for tall or square vertical cells the job centers the
        /// image using this width.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double ImageWidth
        {
            get
            {
                return GetCustomPropertyValue<Double>("ImageWidth", 0);
            }

            set
            {
                SetCustomPropertyValue("ImageWidth", value);
            }
        }

        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_ImageWidthInMm", DomainFieldType.Double)]
        public Double ImageWidthInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(ImageWidth);
            }

            set
            {
                ImageWidth = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Picks the job's x formula: Left adds MarginLeft to the column offset, Right anchors the
        /// block to the right edge, and Center is used for any other value.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_Products_HorizontalAlignment", DomainFieldType.ItemHorizontalAlignment)]
        public ItemHorizontalAlignment ItemHorizontalAlignment
        {
            get
            {
                return GetPropertyValue<ItemHorizontalAlignment>("ItemHorizontalAlignment");
            }

            set
            {
                SetPropertyValue("ItemHorizontalAlignment", value);
            }
        }

        /// <summary>
        /// Picks the job's y formula in the same way: Top, Bottom, or Center for anything else.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_Products_VerticalAlignment", DomainFieldType.ItemVerticalAlignment)]
        public ItemVerticalAlignment ItemVerticalAlignment
        {
            get
            {
                return GetPropertyValue<ItemVerticalAlignment>("ItemVerticalAlignment");
            }

            set
            {
                SetPropertyValue("ItemVerticalAlignment", value);
            }
        }

        /// <summary>
        /// Reads as false when never stored, but AfterConstruction sets it to true on new
        /// instances.
        /// </summary>
        [Exportable]
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_MultiPhoto_KeepImageOrientation", DomainFieldType.Boolean)]
        public Boolean KeepImageOrientation
        {
            get
            {
                return GetCustomPropertyValue<Boolean>("KeepImageOrientation", false);
            }

            set
            {
                SetCustomPropertyValue("KeepImageOrientation", value);
            }
        }

        /// <summary>
        /// Reads as Horizontally when never stored, while AfterConstruction sets Vertically;
        /// GetPageSize compares it with the channel orientation, and the job uses it to break ties
        /// for square cells.
        /// </summary>
        [Exportable]
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            get
            {
                return GetCustomPropertyValue<ProductOrientation>("Orientation", ProductOrientation.Horizontally);
            }

            set
            {
                SetCustomPropertyValue("Orientation", value);
            }
        }

        /// <summary>
        /// Left offset of the image inside its cell in pixels; when both PaddingLeft and PaddingTop
        /// are 0 the job replaces both with a computed centering padding.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double PaddingLeft
        {
            get
            {
                return GetCustomPropertyValue<Double>("PaddingLeft", 0);
            }

            set
            {
                SetCustomPropertyValue("PaddingLeft", value);
            }
        }

        /// <summary>
        /// Mm view of PaddingLeft, converted on each get and set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_PaddingLeftInMm", DomainFieldType.Double)]
        public Double PaddingLeftInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(PaddingLeft);
            }

            set
            {
                PaddingLeft = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Top offset of the image inside its cell; see PaddingLeft for the case where both are 0.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double PaddingTop
        {
            get
            {
                return GetCustomPropertyValue<Double>("PaddingTop", 0);
            }

            set
            {
                SetCustomPropertyValue("PaddingTop", value);
            }
        }

        /// <summary>
        /// Mm view of PaddingTop, converted on each get and set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_PaddingTopInMm", DomainFieldType.Double)]
        public Double PaddingTopInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(PaddingTop);
            }

            set
            {
                PaddingTop = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// The job treats this as the height of the whole grid block, not of the output page: with
        /// PageHeight 1200 and Rows 3 each cell is 400 high, while the output page height comes
        /// from the channel.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double PageHeight
        {
            get
            {
                return GetCustomPropertyValue<Double>("PageHeight", 0);
            }

            set
            {
                SetCustomPropertyValue("PageHeight", value);
            }
        }

        /// <summary>
        /// Mm view of PageHeight, converted on each get and set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_PageHeightInMm", DomainFieldType.Double)]
        public Double PageHeightInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(PageHeight);
            }

            set
            {
                PageHeight = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Width of the whole grid block in pixels; with PageWidth 1500 and Columns 3 each cell is
        /// 500 wide.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double PageWidth
        {
            get
            {
                return GetCustomPropertyValue<Double>("PageWidth", 0);
            }

            set
            {
                SetCustomPropertyValue("PageWidth", value);
            }
        }

        /// <summary>
        /// Mm view of PageWidth, converted on each get and set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_PageWidthInMm", DomainFieldType.Double)]
        public Double PageWidthInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(PageWidth);
            }

            set
            {
                PageWidth = MeasureUtils.ConvertMmToPx(value);
            }
        }

        /// <summary>
        /// Number of grid rows, read as 0 when never set; like Columns it is a divisor in the job
        /// and must be at least 1.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_MultiPhoto_Rows", DomainFieldType.Integer)]
        public Int32 Rows
        {
            get
            {
                return GetCustomPropertyValue<Int32>("Rows", 0);
            }

            set
            {
                SetCustomPropertyValue("Rows", value);
            }
        }

        /// <summary>
        /// Of the fixed capability flags that follow, only SupportsPricesPerPage returns true.
        /// </summary>
        public override Boolean SupportsHotFolder
        {
            get
            {
                return false;
            }
        }

        public override Boolean SupportsPricesPerImage
        {
            get
            {
                return false;
            }
        }

        public override Boolean SupportsPricesPerOrderLine
        {
            get
            {
                return false;
            }
        }

        public override Boolean SupportsPricesPerPage
        {
            get
            {
                return true;
            }
        }

        public override Boolean SupportsSortPages
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Vertical gap between cells in pixels, edited through VerticalSpacingInMm.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [Exportable]
        public Double VerticalSpacing
        {
            get
            {
                return GetCustomPropertyValue<Double>("VerticalSpacing", 0);
            }

            set
            {
                SetCustomPropertyValue("VerticalSpacing", value);
            }
        }

        /// <summary>
        /// Mm view of VerticalSpacing, converted on each get and set.
        /// </summary>
        [DevExpress.Xpo.NonPersistent]
        [DomainField("S_Config_Products_MultiPhoto_VerticalSpacingInMm", DomainFieldType.Double)]
        public Double VerticalSpacingInMm
        {
            get
            {
                return MeasureUtils.ConvertPxToMm(VerticalSpacing);
            }

            set
            {
                VerticalSpacing = MeasureUtils.ConvertMmToPx(value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Base defaults are applied first so these assignments win; each goes through the custom
        /// property setters, so a new product starts as a 1 by 1 vertical grid with zero paddings
        /// and complete cutting lines.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            Rows = 1;
            Columns = 1;
            KeepImageOrientation = true;
            HorizontalSpacing = 0;
            VerticalSpacing = 0;
            PaddingLeft = 0;
            PaddingTop = 0;
            Orientation = ProductOrientation.Vertically;
            CuttingLinesMode = RetroPrintProductCuttingLinesMode.Complete;
        }

        /// <summary>
        /// Crop orientation is fixed for this product.
        /// </summary>
        public override Boolean CanChangeCropOrientation()
        {
            return false;
        }

        /// <summary>
        /// numberOfPages, fixedLayout and compositionMode are not used: the job works out the page
        /// count from the images. The page size is taken for position 0 and truncated to whole
        /// pixels before the job is created and executed.
        /// </summary>
        public override void CreatePages(OrderLine orderLine, Int32 numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            Size size = GetPageSize(orderLine, 0);

            PrepareRetroPrintProductOrderPagesJob job = new PrepareRetroPrintProductOrderPagesJob(this, orderLine, (int)size.Width, (int)size.Height);
            job.Execute();
        }

        /// <summary>
        /// Commas separate groups and plus signs join property names inside a group; the mm-facing
        /// properties are listed rather than their pixel counterparts.
        /// </summary>
        public override String GetCustomFields()
        {
            return "PageWidthInMm+PageHeightInMm,ImageWidthInMm+ImageHeightInMm,Orientation+Rows+Columns,ApplyCropByDefault+HorizontalSpacingInMm+VerticalSpacingInMm,PaddingLeftInMm+PaddingTopInMm,ItemHorizontalAlignment+ItemVerticalAlignment,CuttingLinesMode";
        }

        /// <summary>
        /// Returns Size.Empty whatever originalSize is.
        /// </summary>
        public override Size GetDefaultCropSize(Size originalSize)
        {
            return Size.Empty;
        }

        /// <summary>
        /// Delegates to GetDefaultCropSize, so it also yields Size.Empty.
        /// </summary>
        public override Size GetDiLandWebDefaultCropSize()
        {
            return this.GetDefaultCropSize(Size.Empty);
        }

        /// <summary>
        /// orderLine and pagePosition are ignored. For example, a horizontal channel with MaxWidth
        /// 1800 and MaxHeight 1200 on a Vertically oriented product fails the orientation match, so
        /// the result is 1200 by 1800; when the orientations agree the channel's sizes are returned
        /// unchanged.
        /// </summary>
        public override Size GetPageSize(OrderLine orderLine, Int32 pagePosition)
        {
            Boolean sessionIsVertical = this.DefaultOutputProfileChannel.IsVertical();
            Boolean productIsVertical = this.Orientation == ProductOrientation.Vertically;

            if (sessionIsVertical != productIsVertical)
            {
                return new Size(this.DefaultOutputProfileChannel.MaxHeight, this.DefaultOutputProfileChannel.MaxWidth);
            }

            return new Size(this.DefaultOutputProfileChannel.MaxWidth, this.DefaultOutputProfileChannel.MaxHeight);
        }

        /// <summary>
        /// Accepts one photo or more, with Int32.MaxValue as the upper bound.
        /// </summary>
        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            return new Range<int>(
               1,
               Int32.MaxValue);
        }

        /// <summary>
        /// Allows one page or more per order line, with Int32.MaxValue as the upper bound.
        /// </summary>
        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(
                1,
                Int32.MaxValue);
        }

        /// <summary>
        /// Reads the category from the settings object of this product's session.
        /// </summary>
        public override PresentationCategory GetThemePresentationCategoryByProductType()
        {
            Settings settings = Settings.GetSettings(this.Session);

            return settings.RetroPrintThemePresentationCategory;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Base errors are added first; this check only adds a resource key, and saving a 0 row or
        /// 0 column grid would make the job divide by zero.
        /// </summary>
        protected override void AddValidationErrors(Action<String> add)
        {
            base.AddValidationErrors(add);

            if (Rows < 1 || Columns < 1)
            {
                add("S_Config_Products_MultiPhoto_Errors_RowsAndColumns");
            }
        }

        /// <summary>
        /// Places the product under the RetroPrints special category beneath root, creating that
        /// child if it is missing.
        /// </summary>
        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.RetroPrints);
        }

        /// <summary>
        /// A null or empty DefaultIconName falls back to the built-in RetroPrints icon.
        /// </summary>
        protected override String GetDefaultIconName()
        {
            if (this.DefaultIconName.IsNullOrEmpty())
            {
                return "RetroPrints.png";
            }

            return this.DefaultIconName;
        }

        protected override String GetDalvoVikWizardName()
        {
            return "photocreativeforexwizard";
        }

        /// <summary>
        /// step is ignored and a new view instance is returned on every call.
        /// </summary>
        protected override Object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }

        #endregion

        /// <summary>
        /// Builds all pages for one order line when Execute is called; every field is readonly and
        /// set once in the constructor, with width and height being the output page size in whole
        /// pixels.
        /// </summary>
        public class PrepareRetroPrintProductOrderPagesJob : Job
        {
            #region Fields

            private readonly Int32 height;

            private readonly List<OrderLineImage> images;

            private readonly OrderLine orderLine;

            private readonly RetroPrintProduct product;

            private readonly Int32 width;

            #endregion

            #region Constructors and Destructors

            public PrepareRetroPrintProductOrderPagesJob(RetroPrintProduct product, OrderLine orderLine, int width, int height)
            {
                this.product = product;
                this.orderLine = orderLine;
                this.width = width;
                this.height = height;
                // Each job instance gets its own logger.
                this.Logger = LogManager.GetLogger(this);
            }

            #endregion

            #region Methods

            /// <summary>
            /// Images fill cells row by row, in the order GetImages enumerates them, and the last
            /// page is padded so every cell holds an image.
            /// </summary>
            protected override void OnExecute()
            {
                // This local collection is the one used from here on; its last element also
                // supplies the padding copies.
                ICollection<OrderLineImage> images = this.orderLine.GetImages();
                Queue<OrderLineImage> queue = new Queue<OrderLineImage>(images);

                // The composition's safe size comes from the product's SafeMargin.
                ValnoRa.ZenmeNix.Flexy.FlexyComposition composition = new ValnoRa.ZenmeNix.Flexy.FlexyComposition
                                                                       {
                                                                           SafeSize = this.product.SafeMargin
                                                                       };

                var settings = DiLandRepository.Current.DalvoVik;

                // Worked example: Rows 2 and Columns 3 give 6 items per page; 14 images give
                // ceil(14/6) = 3 pages, and (6 - 14 % 6) % 6 = 4 padding copies, making 18 = 3 ×
                // 6. With 12 images the outer % 6 turns 6 into 0.
                Int32 itemsPerPage = product.Rows * product.Columns;
                Int32 pageCount = (Int32)Math.Ceiling((Double)queue.Count / (Double)itemsPerPage);
                Int32 rows = (itemsPerPage - queue.Count % itemsPerPage) % itemsPerPage;
                // With no images both pageCount and the padding count are 0, so images.Last() is
                // never reached and the composition has no pages.
                for (Int32 i = 0; i < rows; i++)
                {
                    queue.Enqueue(images.Last());
                }

                for (Int32 index = 0; index < pageCount; index++)
                {
                    // The output page uses the job's width and height, so the grid block, sized by
                    // PageWidth and PageHeight, may be smaller or larger than the page.
                    FlexyPage page = new FlexyPage(composition, null) { Width = this.width, Height = this.height };

                    // Cell sizes depend only on product settings and are recomputed for each page
                    // with the same result.
                    Double itemWidth = product.PageWidth / product.Columns;
                    Double itemHeight = product.PageHeight / product.Rows;

                    // Collects the grid's bounding box from the first and last cells; the interior
                    // cutting lines are spaced inside it.
                    Rect compositionRange = new Rect();
                    for (Int32 row = 0; row < product.Rows; row++)
                    {
                        for (Int32 col = 0; col < product.Columns; col++)
                        {
                            // The padding above makes the queue length an exact multiple of items
                            // per page, so this Dequeue always finds an item.
                            OrderLineImage image = queue.Dequeue();

                            // Start from the configured paddings; the branch below may replace
                            // both.
                            Double paddingLeft = product.PaddingLeft;
                            Double paddingTop = product.PaddingTop;

                            double x;
                            switch (product.ItemHorizontalAlignment)
                            {
                                case ItemHorizontalAlignment.Left:
                                    x = 0 + product.MarginLeft + (col * itemWidth);
                                    break;

                                case ItemHorizontalAlignment.Right:
                                    // Right alignment puts the grid block's right edge at the
                                    // page's right edge, less MarginRight. Every column is
                                    // shifted by the same MarginRight.
                                    x = page.Width - product.PageWidth - product.MarginRight + (col * itemWidth);
                                    break;

                                // Centers the grid block horizontally: with page width 1800,
                                // PageWidth 1500 and itemWidth 500, column 1 gets x = 900 - 750 +
                                // 500 = 650.
                                case ItemHorizontalAlignment.Center:
                                default:
                                    x = page.Width / 2 - product.PageWidth / 2 + (col * itemWidth);
                                    break;
                            }

                            double y;
                            switch (product.ItemVerticalAlignment)
                            {
                                // Top alignment mirrors Left: MarginTop plus the row offset.
                                case ItemVerticalAlignment.Top:
                                    y = 0 + product.MarginTop + (row * itemHeight);
                                    break;

                                case ItemVerticalAlignment.Bottom:
                                    // Bottom alignment mirrors the Right case. MarginBottom is
                                    // subtracted for every row.
                                    y = page.Height - product.PageHeight - product.MarginBottom + (row * itemHeight);
                                    break;

                                // Centers the grid block vertically in the same way as the
                                // horizontal Center case.
                                case ItemVerticalAlignment.Center:
                                default:
                                    y = page.Height / 2 - product.PageHeight / 2 + (row * itemHeight);
                                    break;
                            }

                            // Tall cells, and square cells on a Vertically oriented product,
                            // center by width; otherwise by height. One padding value is used for
                            // both left and top. For example, itemWidth 500, itemHeight 600 and
                            // ImageWidth 400 give padding (500 - 400) / 2 = 50 on both sides.
                            if (itemWidth < itemHeight || (itemWidth == itemHeight && product.Orientation == ProductOrientation.Vertically))
                            {
                                if (product.PaddingLeft == 0 && product.PaddingTop == 0)
                                {
                                    double padding = (itemWidth - product.ImageWidth) / 2;
                                    paddingLeft = padding;
                                    paddingTop = padding;
                                }
                            }
                            else
                            {
                                if (product.PaddingLeft == 0 && product.PaddingTop == 0)
                                {
                                    double padding = (itemHeight - product.ImageHeight) / 2;
                                    paddingLeft = padding;
                                    paddingTop = padding;
                                }
                            }

                            // The cell rectangle is built for every cell even when not drawn,
                            // because its truncated X and Y feed the image position and the
                            // bounding box.
                            FlexyRectangle cuttingLine = new FlexyRectangle(page, null)
                                                             {
                                                                 X = (int)(x),
                                                                 Y = (int)(y),
                                                                 Width = (int)(itemWidth),
                                                                 Height = (int)(itemHeight),
                                                                 Background = Brushes.Transparent,
                                                                 Stroke = Brushes.Black,
                                                                 StrokeThickness = 0.5,
                                                                 CanMoveAndResize = false,
                                                                 IsHitTestVisible = false
                                                             };

                            // Only Complete mode puts the per-cell outline on the page.
                            if (product.CuttingLinesMode == RetroPrintProductCuttingLinesMode.Complete)
                            {
                                page.Items.Add(cuttingLine);
                            }

                            // The first cell fixes the bounding box origin.
                            if (row == 0 && col == 0)
                            {
                                compositionRange.X = cuttingLine.X;
                                compositionRange.Y = cuttingLine.Y;
                            }

                            // The last cell fixes the far corner: width is its right edge minus
                            // the origin, so the box spans the whole grid.
                            if (row == product.Rows - 1 && col == product.Columns - 1)
                            {
                                compositionRange.Width = (cuttingLine.X + cuttingLine.Width - compositionRange.X);
                                compositionRange.Height = (cuttingLine.Y + cuttingLine.Height - compositionRange.Y);
                            }

                            // The image sits at the cell origin plus padding and takes ImageWidth
                            // by ImageHeight, not the cell size; cropped images use Fill, others
                            // Uniform.
                            FlexyImage img = new FlexyImage(page, null)
                                                 {
                                                     X = (int)(cuttingLine.X + paddingLeft),
                                                     Y = (int)(cuttingLine.Y + paddingTop),
                                                     Width = (int)(product.ImageWidth),
                                                     Height = (int)(product.ImageHeight),
                                                     ImageRefId = image.FlexyImageRefId,
                                                     ImageSource = FlexyImageSource.FlexyImageRef,
                                                     StretchMode = image.ApplyCrop ? ValnoRa.ZenmeNix.Flexy.FlexyImageStretchMode.Fill : ValnoRa.ZenmeNix.Flexy.FlexyImageStretchMode.Uniform
                                                 };

                            page.Items.Add(img);
                        }
                    }

                    // Draws Rows - 1 horizontal and Columns - 1 vertical lines, one pixel thick,
                    // evenly spaced inside the bounding box: a 1200 high box with 3 rows gets
                    // lines at Y + 400 and Y + 800. In Complete mode they overlap the cell
                    // outlines.
                    if (product.CuttingLinesMode != RetroPrintProductCuttingLinesMode.None)
                    {
                        Double stepHeight = compositionRange.Height / product.Rows;
                        for (Int32 i = 1; i < product.Rows; i++)
                        {
                            FlexyRectangle cuttingLine = new FlexyRectangle(page, null)
                                                             {
                                                                 X = (int)(compositionRange.X),
                                                                 Y = (int)(compositionRange.Y + (i * stepHeight)),
                                                                 Width = (int)(compositionRange.Width),
                                                                 Height = 1,
                                                                 Background = Brushes.Transparent,
                                                                 Stroke = Brushes.Black,
                                                                 StrokeThickness = 0.5,
                                                                 CanMoveAndResize = false,
                                                                 IsHitTestVisible = false
                                                             };

                            page.Items.Add(cuttingLine);
                        }

                        Double stepWidth = compositionRange.Width / product.Columns;
                        for (Int32 i = 1; i < product.Columns; i++)
                        {
                            FlexyRectangle cuttingLine = new FlexyRectangle(page, null)
                                                             {
                                                                 X = (int)(compositionRange.X + (i * stepWidth)),
                                                                 Y = (int)(compositionRange.Y),
                                                                 Width = 1,
                                                                 Height = (int)(compositionRange.Height),
                                                                 Background = Brushes.Transparent,
                                                                 Stroke = Brushes.Black,
                                                                 StrokeThickness = 0.5,
                                                                 CanMoveAndResize = false,
                                                                 IsHitTestVisible = false
                                                             };

                            page.Items.Add(cuttingLine);
                        }
                    }

                    // The page is added to the composition after all of its items are in place.
                    composition.Pages.Add(page);
                }

                // The whole composition, all pages included, is serialized and replaces the order
                // line's composition XML in a single assignment.
                this.orderLine.FlexyCompositionXml = composition.GetNode().ToString();
            }

            #endregion
        }
    }
}
