/*
 * Defines a product that places photos in a grid of rows and columns on a single page. Grid
 * settings such as rows, columns, orientation, repetitions, spacing and fill colour are kept as
 * custom property values, not as mapped columns, and a new product starts as a vertical 4 by 4
 * grid. Page size and default crop size both start from the default output channel's maximum size,
 * which is swapped when the product's orientation differs from the output's. The crop size is one
 * grid cell, and the accepted photo count follows from the grid size and the repetitions. Page
 * creation is handed to a job that is given the size of the first page.
 */
using System;
using DevExpress.Xpo;

using ValnoRa.Base;
using System.Windows;
using DevExpress.Data.Filtering;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [CreableType("S_Config_Products_PhotoGrid_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class CollageProduct : CompositionProduct
    {
        public CollageProduct(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// The column count is read from the custom properties and falls back to 0 when unset;
        /// validation rejects any value below 1.
        /// </summary>
        [NonPersistent, DomainField("S_Config_Products_MultiPhoto_Columns", DomainFieldType.Integer), Exportable]
        public int Columns
        {
            get { return this.GetCustomPropertyValue("Columns", 0); }
            set { this.SetCustomPropertyValue("Columns", value); }
        }

        /// <summary>
        /// The colour the page takes behind the photos (empty: none).
        /// </summary>
        [NonPersistent, DomainField("S_Config_Products_Collage_ColorToFillPage", DomainFieldType.Color), Exportable]
        public string ColorToFillPage
        {
            get { return GetCustomPropertyValue("ColorToFillPage", string.Empty); }
            set { SetCustomPropertyValue("ColorToFillPage", value); }
        }

        /// <summary>
        /// This is the raw spacing in px units; the editor works with HorizontalSpacingInMm, which
        /// converts to and from this value.
        /// </summary>
        [NonPersistent, Exportable]
        public double HorizontalSpacing
        {
            get { return GetCustomPropertyValue("HorizontalSpacing", 0d); }
            set { SetCustomPropertyValue("HorizontalSpacing", value); }
        }

        [NonPersistent, DomainField("S_Config_Products_MultiPhoto_HorizontalSpacingInMm", DomainFieldType.Double)]
        public double HorizontalSpacingInMm
        {
            get { return MeasureUtils.ConvertPxToMm(HorizontalSpacing); }
            set { HorizontalSpacing = MeasureUtils.ConvertMmToPx(value); }
        }

        [NonPersistent, DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation), Exportable]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        [NonPersistent, DomainField("S_Config_Products_MultiPhoto_Repetitions", DomainFieldType.Integer), Exportable]
        public int Repetitions
        {
            get { return GetCustomPropertyValue("Repetitions", 0); }
            set { SetCustomPropertyValue("Repetitions", value); }
        }

        [NonPersistent, DomainField("S_Config_Products_MultiPhoto_Rows", DomainFieldType.Integer), Exportable]
        public int Rows
        {
            get { return GetCustomPropertyValue("Rows", 0); }
            set { SetCustomPropertyValue("Rows", value); }
        }

        /// <summary>
        /// These flags tell the base class which features it offers for grids: pricing per image
        /// and per order line is on, while hot folders and pricing per page are off.
        /// </summary>
        public override bool SupportsHotFolder
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsPricesPerImage
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsPricesPerOrderLine
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsPricesPerPage
        {
            get
            {
                return false;
            }
        }

        [NonPersistent, Exportable]
        public double VerticalSpacing
        {
            get { return GetCustomPropertyValue("VerticalSpacing", 0d); }
            set { SetCustomPropertyValue("VerticalSpacing", value); }
        }

        [NonPersistent, DomainField("S_Config_Products_MultiPhoto_VerticalSpacingInMm", DomainFieldType.Double)]
        public double VerticalSpacingInMm
        {
            get { return MeasureUtils.ConvertPxToMm(VerticalSpacing); }
            set { VerticalSpacing = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// The defaults are set after base construction, so they overwrite anything the base set
        /// for these keys. This yields a vertical 4 by 4 grid, which holds 16 photos when
        /// Repetitions is 0 or 1.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Orientation = ProductOrientation.Vertically;
            Rows = 4;
            Columns = 4;
        }

        public override bool CanChangeCropOrientation()
        {
            return false;
        }

        /// <summary>
        /// Only page position 0 is sized, because GetRangeOfAvailablePagesPerOrderLine allows
        /// exactly one page. The size is truncated to whole units for the job, so 1200.7 by 1800.2
        /// becomes 1200 by 1800.
        /// </summary>
        public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            var pageSize = GetPageSize(orderLine, 0);
            var processor = new PrepareDalvoVikCollageProductOrderPagesJob(this, orderLine, (int)pageSize.Width, (int)pageSize.Height);
            processor.Execute();
        }

        /// <summary>
        /// Lists the editable custom fields; the spacing is offered through the mm properties, not
        /// the raw px values.
        /// </summary>
        public override string GetCustomFields()
        {
            return "Rows+Columns,Orientation+Repetitions,HorizontalSpacingInMm+VerticalSpacingInMm,ColorToFillPage";
        }

        /// <summary>
        /// The result is the size of one cell, so originalSize is not used. Example: a vertical
        /// channel of 1200x1800 and a vertical product, with 20 of margin across and 20 down, a 4
        /// by 4 grid and spacing of 10 both ways, gives (1180-30)/4 = 287.5 by (1780-30)/4 = 437.5.
        /// </summary>
        public override Size GetDefaultCropSize(Size originalSize)
        {
            //returns the total margin we wish 
            var addedWidth = MarginLeft + MarginRight;
            var addedHeight = MarginTop + MarginBottom;

            ////WARNING: Here we ignore the originalSize and take the size depending on the orientation of the product graphics engine
            bool isOutputVertical = DefaultOutputProfileChannel.IsVertical();
            bool isProductVertical = this.Orientation == ProductOrientation.Vertically;

            Size size = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);

            // The comparison is the same as in GetPageSize, so the grid is always cut from the
            // same oriented page that page creation uses.
            if (isOutputVertical != isProductVertical)
            {
                //we have different orientations, so we apply height to width
                size = SizeUtils.GetInvertedSize(size);
            }

            Size availableSize = new Size(size.Width - addedWidth, size.Height - addedHeight);

            // A grid of n columns has n-1 gaps between them, so only those gaps are taken off the
            // width.
            availableSize.Width = availableSize.Width - ((Columns - 1) * this.HorizontalSpacing);
            availableSize.Height = availableSize.Height - ((Rows - 1) * this.VerticalSpacing);

            return new Size(availableSize.Width / Columns, availableSize.Height / Rows);
        }

        /// <summary>
        /// Size.Empty is enough here because GetDefaultCropSize ignores the size it is given.
        /// </summary>
        public override Size GetDiLandWebDefaultCropSize()
        {
            return this.GetDefaultCropSize(Size.Empty);
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            bool isOutputVertical = DefaultOutputProfileChannel.IsVertical();
            bool isProductVertical = this.Orientation == ProductOrientation.Vertically;

            if (isOutputVertical != isProductVertical)
            {
                //we have different orientations, so we apply height to width
                return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            else
            {
                //we have the same orientation, so we apply width to width
                return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
            }
        }

        /// <summary>
        /// The minimum and maximum are equal, so an order line must have exactly this many photos.
        /// Integer division rounds down: 16 cells with Repetitions 2 gives 8, and with Repetitions
        /// 3 gives 5. A value of 0 or 1 leaves the full cell count.
        /// </summary>
        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            int photos = Rows * Columns;

            if (Repetitions > 1)
            {
                photos /= Repetitions;
            }

            return new Range<int>(photos, photos);
        }

        public override Range<Int32> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(1, 1);
        }

        /// <summary>
        /// Rows and Columns are the divisors in GetDefaultCropSize and the factors in
        /// GetRangeOfAcceptedPhotos, so a value below 1 is reported here.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            if (Rows < 1 || Columns < 1)
            {
                add("S_Config_Products_MultiPhoto_Errors_RowsAndColumns");
            }
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PhotoGrids);
        }

        protected override string GetDefaultIconName()
        {
            return "MultiPhoto.png";
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }
    }
}
