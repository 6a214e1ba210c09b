/*
 * Defines a one-page package print product built from ID photo card graphics. Its page size comes
 * from the default output channel's maximum dimensions, swapped when the channel's orientation
 * differs from the product's Orientation. That same size decides which graphics the product
 * accepts and is handed to the page preparation job. The product reports itself visible only when
 * its graphic category is valid and holds at least one accepted graphic, and then only if the base
 * rule also agrees.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using System.Windows;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_IDPhotoCardPackagePrint_SingularName")]
    public class IDPhotoCardPackagePrintProduct : CompositionProduct
    {
        #region Public Constructors

        public IDPhotoCardPackagePrintProduct(Session session)
            : base(session)
        {
        }

        #endregion

        #region Public Properties

        public override bool ComputedVisible
        {
            get
            {
                // Visibility needs three things in order: a valid category, at least one child
                // graphic that passes AcceptIDPhotoCardGraphic, and the base class check. The base
                // check runs only after the first two succeed.
                var category = this.IDPhotoCardGraphicPresentationCategory;
                if (!this.HasValidPresentationCategory(category)) return false;
                var graphics = category.GetAllChildrenByType<IDPhotoCardGraphic>(false);
                if (!graphics.Any(x => this.AcceptIDPhotoCardGraphic(x))) return false;
                return base.ComputedVisible;
            }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            // Held as a custom property because the property is NonPersistent; Horizontally is the
            // fallback value passed to the getter.
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        public override bool SupportsIDPhotoCardGraphic
        {
            get { return true; }
        }

        public override bool SupportsIDPhotoCardGraphics
        {
            get { return true; }
        }

        public override bool SupportsDalvoVikFlexyLayoutMode
        {
            get { return false; }
        }

        public override bool SupportsPricesPerOrderLine
        {
            get { return false; }
        }

        public override bool SupportsPricesPerPage
        {
            get { return true; }
        }

        public override bool SupportsQuickBookThemes
        {
            get { return false; }
        }

        public override bool SupportsSortPages
        {
            get { return false; }
        }

        public override bool UsePageSize
        {
            get { return true; }
        }

        #endregion

        #region Public Methods

        public override bool AcceptIDPhotoCardGraphic(IDPhotoCardGraphic graphic)
        {
            // Position 0 stands for every page, since GetDalvoVikPageSize here ignores the
            // position. The graphic must share the page's orientation and match its ratio within
            // the 0.05 tolerance argument; a 900 by 600 graphic has the same 3:2 ratio as an 1800
            // by 1200 page.
            var pageSize = this.GetDalvoVikPageSize(0);
            var pageSizeD = new Size((double)graphic.Width, (double)graphic.Height);
            return SizeUtils.HaveSameOrientations(pageSize, pageSizeD) && SizeUtils.HasSameRatio(pageSize, pageSizeD, 0.05);
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Stores the orientation explicitly on a new object instead of relying on the getter's
            // fallback.
            Orientation = ProductOrientation.Horizontally;
        }

        public override bool CanChangeFitOrFill()
        {
            return false;
        }

        public override Job GetCreatePagesJob(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            var pagesRange = this.GetRangeOfAvailablePagesPerOrderLine();
            // The job receives only this product, the order line and the page width and height.
            // The numberOfPages, fixedLayout and compositionMode arguments are not passed on.
            var size = GetDalvoVikPageSize(0, orderLine);
            return new PrepareIDPhotoCardPackagePrintProductOrderPagesJob(this, orderLine, size.Width, size.Height);
        }

        public override string GetCustomFields()
        {
            return "Orientation";
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            return originalSize;
        }

        public override PresentationCategory GetIDPhotoCardPresentationCategory()
        {
            return this.IDPhotoCardGraphicPresentationCategory;
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            return this.GetDalvoVikPageSize(pagePosition, null);
        }

        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            // Accepts one photo or more with no practical ceiling, while the page range below
            // fixes a single page that holds them.
            return new Range<int>(1, int.MaxValue);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Exactly one page per order line.
            return new Range<int>(1, 1);
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
        {
            return false;
        }

        #endregion

        #region Protected Methods

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PackagePrints);
        }

        protected override string GetDefaultIconName()
        {
            return "PackagePrint.png";
        }

        /// <summary>
        /// Every page position uses the FlexyBookPage layout type.
        /// </summary>
        protected override DalvoVikLayoutType GetDalvoVikLayoutType(int page)
        {
            return DalvoVikLayoutType.FlexyBookPage;
        }

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            // The width and height are swapped when the channel's IsVertical result disagrees with
            // a vertical Orientation; neither argument affects the result.
            var channelIsVertical = DefaultOutputProfileChannel.IsVertical();
            var paperIsVertical = Orientation == ProductOrientation.Vertically;
            if (channelIsVertical != paperIsVertical)
            {
                return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
        }

        protected override string GetDalvoVikWizardName()
        {
            return "photogcwizard";
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            // A new GadgetPagesView is returned whatever the step.
            return new GadgetPagesView { };
        }

        #endregion
    }
}
