/*
 * Defines a poster product laid out over a configurable number of pages. Each page's size comes
 * from the default output channel and the product's Orientation. NumberOfPages fixes the page
 * count per order line and the number of ID photo card graphics, and it sets the accepted photo
 * range when no such graphics are present. New objects start vertical with one page, and saving
 * raises any page count below 1 to 1. The presentation category and icon depend on whether the
 * channel is a panorama channel.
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
    [CreableType("S_Config_Products_MultiPagePoster_SingularName")]
    public class MultiPagePosterProduct : CompositionProduct
    {
        #region Public Constructors

        public MultiPagePosterProduct(Session session)
            : base(session)
        {
        }

        #endregion

        #region Public Properties

        [NonPersistent]
        [Exportable]
        [DomainField("S_Texts_NumberOfPages", DomainFieldType.Integer)]
        public int NumberOfPages
        {
            // Held as a custom property with 0 as the getter's fallback. AfterConstruction and
            // OnSaving keep stored values at 1 or more.
            get { return GetCustomPropertyValue("NumberOfPages", 0); }
            set { SetCustomPropertyValue("NumberOfPages", value); }
        }

        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        public override bool SupportsDalvoVikDefaultLayouts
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

        #region IDomainObject Members

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New posters start vertical, unlike the Orientation getter's horizontal fallback, and
            // with one page.
            this.Orientation = ProductOrientation.Vertically;
            this.NumberOfPages = 1;
        }

        #endregion

        #region Public Methods

        public override bool CanChangeCropOrientation()
        {
            return true;
        }

        public override bool CanChangeFitOrFill()
        {
            return false;
        }

        public override Job GetCreatePagesJob(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            // Forwards all four arguments unchanged to the base implementation.
            return base.GetCreatePagesJob(orderLine, numberOfPages, fixedLayout, compositionMode);
        }

        public override string GetCustomFields()
        {
            // Besides the two custom properties, SafeMarginInMm is also offered for editing.
            return "NumberOfPages,Orientation,SafeMarginInMm";
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            return originalSize;
        }

        public override int GetNumberOfIDPhotoCardGraphics()
        {
            // One ID photo card graphic per page.
            return this.NumberOfPages;
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            return this.GetDalvoVikPageSize(pagePosition, null);
        }

        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            // With ID photo card graphics, the base range applies. Otherwise 1 to 30 photos per
            // page are allowed, so 4 pages give 4 to 120 photos, and a page count of 0 gives 0 to
            // 0.
            if (context.HasIDPhotoCardGraphics)
            {
                return base.GetRangeOfAcceptedPhotos(context);
            }
            int numberOfPhotos = this.NumberOfPages;
            int min = 1;
            int max = 30;
            return new Range<int>(min * numberOfPhotos, max * numberOfPhotos);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Minimum and maximum are both NumberOfPages, so the page count is fixed; it is 0
            // whenever the getter falls back to its default.
            return new Range<int>(this.NumberOfPages, this.NumberOfPages);
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
        {
            return false;
        }

        #endregion

        #region Protected Methods

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            var channel = this.DefaultOutputProfileChannel;
            // With no default channel the plain collage category is used, as in
            // GetDefaultIconName.
            if (channel != null && channel.IsPanorama)
            {
                return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PanoramicCollages);
            }
            else
            {
                return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Collages);
            }
        }

        protected override string GetDefaultIconName()
        {
            var channel = this.DefaultOutputProfileChannel;
            // Picks one of four icons: panorama channels get the Pano variants and all others the
            // plain ones. Each is split into H for horizontal and V for any other orientation, and
            // a null channel counts as non-panorama.
            if (channel != null && channel.IsPanorama)
            {
                if (this.Orientation == ProductOrientation.Horizontally)
                    return "PanoCollageH.png";
                else
                    return "PanoCollageV.png";
            }
            else
            {
                if (this.Orientation == ProductOrientation.Horizontally)
                    return "CollageH.png";
                else
                    return "CollageV.png";
            }
        }

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            // Swaps the channel's maximum width and height when its IsVertical result differs from
            // a vertical Orientation; for example, a non-vertical 1800 by 1200 channel gives 1200
            // by 1800 for a vertical poster.
            var channelIsVertical = DefaultOutputProfileChannel.IsVertical();
            var paperIsVertical = this.Orientation == ProductOrientation.Vertically;
            if (channelIsVertical != paperIsVertical)
            {
                return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
        }

        protected override string GetDalvoVikWizardName()
        {
            return "photocreativeforexwizard";
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            // A new GadgetPagesView is returned whatever the step.
            return new GadgetPagesView { };
        }

        protected override void OnSaving()
        {
            // Clamps before base.OnSaving runs, so the saved value is never below 1: 0 or -3
            // become 1, while 5 stays 5.
            this.NumberOfPages = Math.Max(1, this.NumberOfPages);
            base.OnSaving();
        }

        #endregion
    }
}
