/*
 * Builds a calendar composition from the Lanrenex graphic selected on the order line and stores it
 * as XML on the order line. OnExecute pairs each graphic page, in order, with the next order-line
 * image sorted by Position. It places that image inside the page's mask rectangle and lays the
 * graphic's full-page background image over it. It then adds month grids styled by the page's
 * MoreInfo. A single-page workflow gets all twelve months on each page. Otherwise, pages after the
 * first get consecutive months.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.ZenmeNix.Flexy.Calendars;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PrepareDalvoVikGraphicCalendarProductOrderPagesJob : Job
    {
        private readonly int height;
        private readonly List<OrderLineImage> images;
        private readonly int numberOfPages;
        private readonly OrderLine orderLine;
        private readonly Product product;
        private readonly int width;

        public PrepareDalvoVikGraphicCalendarProductOrderPagesJob(Product product, OrderLine orderLine, int numberOfPages, int width, int height)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.numberOfPages = numberOfPages; 
            this.width = width;
            this.height = height;

            this.Logger = LogManager.GetLogger(this);
        }

        protected override void OnExecute()
        {
            LanrenexWorkflow workflow = this.product.GetDalvoVikWorkflow();
            FlexyLayoutsProvider layoutsProvider = this.product.GetFlexyLayoutsProvider();
            // Images are taken in ascending Position order, one per graphic page. Dequeue throws
            // InvalidOperationException if the graphic has more pages than the order line has
            // images.
            Queue<OrderLineImage> images = new Queue<OrderLineImage>(orderLine.Images.OrderBy(x => x.Position));
            List<OrderLineImage> imagesBack = new List<OrderLineImage>(images);
            var composition = new FlexyComposition();

            int numberOfImages = imagesBack.Count;
            // This is integer division, so 13 images over 12 pages gives 1. A numberOfPages of
            // zero throws DivideByZeroException.
            int numberOfDaysInImage = numberOfImages / numberOfPages;
            DalvoVikReader reader = DiLandRepository.Current.DalvoVik;
            LanrenexGraphic graphic = reader.GetGraphicByID(this.orderLine.LanrenexGraphicID);
            TemplatePage[] templatePages = this.product.GetTemplatePages();
            // Page dimensions come from this inner size rather than directly from width and
            // height.
            Size safeSize = SizeUtils.GetInnerSize(
                new Size(this.width, this.height),
                new Size(500, 500));

            int pageIndex = 0;
            int month = 1;

            foreach (LanrenexGraphicPage graphicPage in graphic.Pages)
            {
                var image = images.Dequeue();
                pageIndex++;

                var page = new FlexyPage(composition, null) { Width = (int)safeSize.Width, Height = (int)safeSize.Height };
                var flexyImage = new FlexyImage(page, null) { CanDelete = false, CanMoveAndResize = false };
                // MaskRect holds four dash-separated integers in the order top, bottom, left,
                // right. int.Parse throws FormatException on anything non-numeric. For example,
                // "100-700-50-450" gives a frame at X 40, Y 90 of size 420x620 once the 10-unit
                // offset is applied on every side.
                string[] position = graphicPage.MaskRect.Split('-');
                int top = int.Parse(position[0]);
                int bottom = int.Parse(position[1]);
                int left = int.Parse(position[2]);
                int right = int.Parse(position[3]);
                double offset = 10;

                flexyImage.X = (int)(left - offset);
                flexyImage.Y = (int)(top - offset);
                flexyImage.Width = (int)(right - left + offset * 2);
                flexyImage.Height = (int)(bottom - top + offset * 2);
                flexyImage.ImageSource = FlexyImageSource.OrderLine;
                flexyImage.ImageRefId = image.FlexyImageRefId;
                page.Items.Add(flexyImage);

                // The page is added to the composition before its remaining items. Items added
                // afterwards still belong to it because the page object itself is stored.
                composition.Pages.Add(page);
                // The background image id joins the graphic id and the one-based page index, so
                // page 3 of graphic "G7" uses "G7-3". It is added after the photo, so it follows
                // it in the item list. It ignores hit testing so the photo underneath can still be
                // reached.
                var flexyImageDalvoVikBackground = new FlexyImage(page, null)
                    {
                        X = 0,
                        Y = 0,
                        Width = page.Width,
                        Height = page.Height,
                        ImageRefId = graphic.GraphicID + "-" + pageIndex,
                        ImageSource = FlexyImageSource.LanrenexCalendar,
                        IsHitTestVisible = false
                    };
                page.Items.Add(flexyImageDalvoVikBackground);

                // In a one-page workflow every page gets months 1 to 12, each covering the whole
                // page. Their placement comes from the style, and no Region is set.
                if (workflow.PagesMin == 1)
                {
                    for (int i = 1; i <= 12; i++)
                    {
                        var flexyMonthNumbers = new FlexyMonth(page, null)
                        {
                            X = 0,
                            Y = 0,
                            Width = page.Width,
                            Height = page.Height,
                            DalvoVikStyle = graphicPage.MoreInfo,
                            UseDalvoVikStylePosition = true,
                            Month = i,
                            Year = this.orderLine.CalendarYear,
                            Culture = orderLine.ProductCulture,
                            IsHitTestVisible = false
                        };
                        page.Items.Add(flexyMonthNumbers);
                    }
                }
                else
                {
                    // The first page never gets a month, and the counter advances only when a
                    // month is placed. A later page without MoreInfo therefore does not consume a
                    // month. For example, styled pages 2 to 13 receive months 1 to 12.
                    if (pageIndex > 1 && graphicPage.MoreInfo.HasContent())
                    {
                        var flexyMonthNumbers = new FlexyMonth(page, null)
                        {
                            X = 0,
                            Y = 0,
                            Width = page.Width,
                            Height = page.Height,
                            DalvoVikStyle = graphicPage.MoreInfo,
                            UseDalvoVikStylePosition = true,
                            Month = month,
                            Year = this.orderLine.CalendarYear,
                            Culture = orderLine.ProductCulture,
                            Region = orderLine.CalendarRegion,
                            IsHitTestVisible = false
                        };
                        page.Items.Add(flexyMonthNumbers);
                        month++;
                    }
                }
            }
            this.orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }
        /// <summary>
        /// Fills each image slot of the layout within a width by height rectangle. A slot wider
        /// than tall takes the first horizontal image, and a square or taller slot takes the first
        /// vertical one. If no image matches, it takes whatever image is first. Each used image is
        /// removed from the list so it is not placed twice. Non-image items, and slots left empty
        /// once the list runs out, are still added to the page.
        /// </summary>
        private void AddImages(FlexyPage page, List<OrderLineImage> queue, FlexyPageLayout layout)
        {
            var rect = new FlexyRect(0, 0, width, height);
            foreach (FlexyPageItem item in layout.GetContent(rect))
            {
                FlexyImage image = item as FlexyImage;
                if (image != null)
                {
                    OrderLineImage orderLineImage = null;
                    if (item.Width > item.Height)
                    {
                        orderLineImage = queue.FirstOrDefault(x => x.IsHorizontal);
                    }
                    else
                    {
                        orderLineImage = queue.FirstOrDefault(x => x.IsVertical);
                    }

                    if (orderLineImage == null)
                        orderLineImage = queue.FirstOrDefault();

                    if (orderLineImage != null)
                    {
                        image.ImageRefId = orderLineImage.FlexyImageRefId;
                        image.ImageSource = FlexyImageSource.OrderLine;
                        queue.Remove(orderLineImage);
                    }
                }
                page.Items.Add(item);
            }
        }

        private string GetFileNameByPagePosition(int position)
        {
            // Converts the zero-based position to a one-based number padded to at least three
            // digits. Position 0 gives "Page-001.jpg" and position 999 gives "Page-1000.jpg".
            return String.Format("Page-{0:000}.jpg", position + 1);
        }
    }
}
