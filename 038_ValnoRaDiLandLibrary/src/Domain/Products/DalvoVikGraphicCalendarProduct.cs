/*
 * Defines a calendar product whose page count and physical size come from the DalvoVik workflow,
 * optionally adjusted to the first page background of a linked graphic. CreatePages reads the
 * first page's pixel size and passes it, with the workflow's minimum page count, to a preparation
 * job that it runs at once. GetPageSize turns workflow millimetres into pixels, and both the photo
 * range and the page range come from PagesMin and PagesMax.
 */
using System.Windows;
using System.Windows.Controls;

using System.Linq;

using DevExpress.Xpo;

using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.ZenmeNix.Flexy.Controls;
using ValnoRa.DiLand.Library.Jobs;

using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [CreableType("Calendario non creativo")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DalvoVikGraphicCalendarProduct : CompositionProduct
    {
        public DalvoVikGraphicCalendarProduct(Session session)
            : base(session)
        {
        }

        public override bool SupportsHotFolder 
        {
            get { return false; } 
        }

        public override bool CanChangeCropOrientation()
        {
            return true;
        }

        public override bool CanChangeFitOrFill()
        {
            return false;
        }

        /// <summary>
        /// Flexy pages map one-to-one to spreads, so page 3 is spread 3.
        /// </summary>
        public override int ConvertCurrentFlexyPageToSpread(int currentFlexyPage)
        {
            return currentFlexyPage;
        }

        public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
        {
            // Only PagesMin is passed on, so pages are prepared at the workflow minimum.
            var pagesRange = GetDalvoVikWorkflow();

            // Page 0's size stands for every page, since GetPageSize never reads pagePosition.
            var pageSize = GetPageSize(orderLine, 0);
            // The int casts drop fractions, so 1181.9 px becomes 1181.
            var job = new PrepareDalvoVikGraphicCalendarProductOrderPagesJob(this, orderLine, pagesRange.PagesMin, (int)pageSize.Width, (int)pageSize.Height);
            job.Execute();
           
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            return originalSize;
        }

        public override FlexyEditPageMode GetDefaultFlexyEditPageMode()
        {
            return FlexyEditPageMode.EditCrop;
        }

        public override FrameworkElement GetGadgetPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height)
        {
            // The Viewbox scales the page to whatever space it is given; width and height are not
            // read.
            return new Viewbox{Child = pageElement};
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            var workflow = GetDalvoVikWorkflow();

            var size = new Size(workflow.DimW, workflow.DimH);

            // Any ID of zero or below skips the lookup and keeps the workflow's DimW and DimH.
            if (orderLine.LanrenexGraphicID > 0)
            {
                var reader = DiLandRepository.Current.DalvoVik;
                var lanrenexGraphic = reader.GetGraphicByID(orderLine.LanrenexGraphicID);
                // Only the first page's background is read, so it sets the size of the whole
                // calendar.
                FileInfoEx backgroundImageFile = reader.GetFile(lanrenexGraphic.Pages.First().Background);
                var bitmapSize = ImagingUtils.GetImageSizeInPixel(backgroundImageFile.FullName);
                size = Base.SizeUtils.GetAdjustedSize(size, bitmapSize);
            }

            // Values stay in millimetres until here and become pixels only after any adjustment.
            return new Size(
                MeasureUtils.ConvertMmToPx(size.Width),
                MeasureUtils.ConvertMmToPx(size.Height));
        }

        public override Base.Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            // The accepted photo limits are the same as the page limits.
            return GetRangeOfAvailablePagesPerOrderLine();
        }

        public override Base.Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            LanrenexWorkflow pagesRangeOfDalvovik = GetDalvoVikWorkflow();
            return new Base.Range<int>(pagesRangeOfDalvovik.PagesMin, pagesRangeOfDalvovik.PagesMax);
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }
    }
}
