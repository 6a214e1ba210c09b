/*
 * Builds the pages of an order line by choosing a layout for each product page and filling its
 * image slots. The constructor sorts the line's images by Position. It also derives the set of
 * allowed images-per-page counts, with their min and max, from the layouts of every page's group.
 * OnExecute runs TrySolve, a backtracking search over the pages, raising an error budget and then
 * dropping trailing images until it succeeds. The solved layouts then become OrderPage objects
 * with image references written into their XAML.
 */
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PrepareOrderPagesJob : Job
    {
        #region Fields

        private readonly Product product;
        private readonly OrderLine orderLine;
        private readonly CompositionPreparationMode preparationMode;
        private readonly IProductPageLayout fixedLayout;
        /// <summary>
        /// Picks among equally matching templates, so two runs on the same input can give different
        /// layouts.
        /// </summary>
        private readonly Random random = new Random();
        private readonly int noOfPages;
        /// <summary>
        /// Distinct NumberOfImages values over all layouts of every page's layout group;
        /// CreateNoOfImages draws candidates from a copy.
        /// </summary>
        private readonly ArrayList allNoOfImagesPerPage;
        /// <summary>
        /// Bounds used by CanInsertNoOfImages; both stay 0 when no layout exists.
        /// </summary>
        private readonly int minNoOfImages;
        private readonly int maxNoOfImages;
        private readonly List<OrderLineImage> images;
        /// <summary>
        /// Per-page search state; replaced by a fresh array at the start of each TrySolve, so
        /// nothing carries over between attempts.
        /// </summary>
        private PageInfo[] pages;
        /// <summary>
        /// Error budget of the current TrySolve attempt; while positive, FindPageTemplateId may
        /// return a layout that ignores image orientations.
        /// </summary>
        private int noOfAvailableErrors;
        private readonly LayoutsProvider theme;

        #endregion

        #region Constructors

        public PrepareOrderPagesJob(Product product, LayoutsProvider theme, OrderLine orderLine, CompositionPreparationMode preparationMode, IProductPageLayout fixedLayout, int noOfPages)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.preparationMode = preparationMode;
            this.fixedLayout = fixedLayout;
            this.theme = theme;
            this.images = new List<OrderLineImage>(orderLine.Images);
            // Images are placed in ascending Position order; each page takes the images right
            // after those used by earlier Auto pages.
            this.images.Sort(delegate(OrderLineImage a, OrderLineImage b) { return a.Position - b.Position; });
            this.noOfPages = noOfPages;
            // GetPages must run first because GetNoOfImagesPerPage reads this.pages, and the min
            // and max come from its result.
            this.pages = GetPages();
            this.allNoOfImagesPerPage = GetNoOfImagesPerPage();
            SetMinAndMaxNoOfImages(allNoOfImagesPerPage, out minNoOfImages, out maxNoOfImages);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the first image whose orientation matches the slot (both landscape or both
        /// portrait), otherwise the first remaining one, and removes it so it isn't placed twice on
        /// a page. Square slots or images never match and get the fallback. Returns null only for
        /// an empty list.
        /// </summary>
        private OrderLineImage FindImageBySize(ArrayList images, int width, int height)
        {
            OrderLineImage image = null;
            foreach (OrderLineImage candidate in images)
            {
                if ((candidate.Width > candidate.Height) && (width > height))
                    image = candidate;
                else if ((candidate.Width < candidate.Height) && (width < height))
                    image = candidate;

                if (image != null)
                    break;
            }

            if (image == null && images.Count > 0)
                image = images[0] as OrderLineImage;

            if (image != null)
            {
                images.Remove(image);
                return image;
            }
            return null;
        }

        /// <summary>
        /// Returns the sorted images from imageStartIdx on, cut short at the list's end; for
        /// example 5 images, start 3 and 4 slots give images 3 and 4. An Empty page gets none.
        /// </summary>
        private ArrayList GetPageImages(PageImagesFillType fillType, int noOfPageImages, int imageStartIdx)
        {
            ArrayList pageImages = new ArrayList();
            if (fillType != PageImagesFillType.Empty)
            {
                for (int i = 0; i < noOfPageImages; i++)
                {
                    int index = imageStartIdx + i;
                    if (index >= images.Count)
                        break;
                    pageImages.Add(images[index]);
                }
            }
            return pageImages;
        }

        /// <summary>
        /// Controls without a set Width or Height take the next image in order, while sized
        /// controls go through FindImageBySize. Once the page's images run out, the remaining
        /// controls stay unassigned.
        /// </summary>
        private int AddImagesToPage(OrderPage page, String layout, PageImagesFillType fillType, IProductPageLayout pageTemplate, int imageStartIdx)
        {
            if (pageTemplate.NumberOfImages > 0)
            {
                int noOfImages = pageTemplate.NumberOfImages;
                ArrayList pageImages = GetPageImages(fillType, noOfImages, imageStartIdx);
                DependencyObject pageLayoutObj = XamlUtils.ConvertStringToObject<DependencyObject>(layout);
                foreach (PageImageControl imageControl in WindowsUtils.GetVisualChildren<PageImageControl>(pageLayoutObj))
                {
                    if (!imageControl.ImageRefId.IsValid())
                    {
                        OrderLineImage image = null;
                        if (pageImages.Count > 0)
                        {
                            if (Double.IsNaN(imageControl.Width) || Double.IsNaN(imageControl.Height))
                            {
                                image = (OrderLineImage)pageImages[0];
                                pageImages.RemoveAt(0);
                            }
                            else
                                image = FindImageBySize(pageImages, (Int32)imageControl.Width, (Int32)imageControl.Height);

                            // In other modes the image is still taken off the local list but
                            // neither counted nor referenced.
                            if (preparationMode == CompositionPreparationMode.Auto)
                            {
                                image.NumberOfUsages = image.NumberOfUsages + 1;
                                imageControl.ImageRefId = image.GlobalUniqueId.ToString();
                            }
                        }
                    }
                }
                page.Layout = XamlUtils.ConvertObjectToString(pageLayoutObj);
                // Only Auto pages advance the image index; other fill types consume nothing,
                // matching GetPlacedImages.
                if (fillType == PageImagesFillType.Auto)
                    return noOfImages;
            }
            return 0;
        }

        /// <summary>
        /// Each failed attempt raises the budget by one; when the budget equals the image count and
        /// still fails, the last image is dropped and the budget restarts at 0. With 3 images,
        /// budgets 0 to 3 are tried before falling back to 2 images. An empty image list always
        /// succeeds.
        /// </summary>
        protected override void OnExecute()
        {
            try
            {
                bool success = false;
                int noOfErrors = 0;
                while (!success)
                {
                    success = TrySolve(noOfErrors);
                    if (success)
                    {
                        int imageStartIdx = 0;
                        // imageStartIdx advances by the same rule GetPlacedImages used in the
                        // search, so each page receives the images its template was chosen for.
                        for (int p = 0; p < noOfPages; p++)
                        {
                            int position = p + 1;
                            // Position is zero-based while the name uses the one-based number,
                            // e.g. Pagina_1 for position 0.
                            OrderPage orderPage = new OrderPage(orderLine.Session)
                            {
                                FileName = "Pagina_" + position.ToString(),
                                Position = p
                            };
                            IProductPageLayout pageTemplate = pages[p].PageTemplateId;
                            orderPage.Layout = pageTemplate.Content;
                            orderPage.Background = pageTemplate.Background;
                            imageStartIdx += AddImagesToPage(orderPage, pageTemplate.Content, pages[p].Page.Images, pageTemplate, imageStartIdx);
                            orderLine.Pages.Add(orderPage);
                        }
                    }
                    else if (noOfErrors == this.images.Count)
                    {
                        this.images.RemoveAt(this.images.Count - 1);
                        noOfErrors = 0;
                    }
                    else
                        noOfErrors++;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Counts the page images by orientation (wider than tall is horizontal, anything else is
        /// vertical) and keeps layouts whose HorizontalImages and VerticalImages equal those
        /// counts. Two landscape images and one portrait image match only a 2/1 layout. One match
        /// is picked at random.
        /// </summary>
        private IProductPageLayout FindPageTemplateId(TemplatePage tp,
            int noOfImages,
            string styleId,
            string pageTemplateGroup, 
            IEnumerable<OrderLineImage> pageImages,
            bool useErrors)
        {
            ArrayList pageTemplates = new ArrayList(theme.GetLayoutsByNoOfImages(tp.LayoutGroupId, noOfImages).ToList());
            ArrayList matchingPageTemplates = new ArrayList();
            int orientationHorizontalImages = 0;
            int orientationVerticalImages = 0;
            foreach (OrderLineImage pageImage in pageImages)
            {
                if (pageImage.Width > pageImage.Height)
                    orientationHorizontalImages++;
                else
                    orientationVerticalImages++;
            }

            foreach (IProductPageLayout pageTemplate in pageTemplates)
            {
                int templateHorizontalImages = pageTemplate.HorizontalImages;
                int templateVerticalImages = pageTemplate.VerticalImages;
                if (orientationHorizontalImages == templateHorizontalImages && orientationVerticalImages == templateVerticalImages)
                    matchingPageTemplates.Add(pageTemplate);
                else if (useErrors && noOfAvailableErrors > 0)
                {
                    int errors = Math.Min(Math.Abs(orientationHorizontalImages - templateHorizontalImages),
                        Math.Abs(orientationVerticalImages - templateVerticalImages));
                    if (errors <= noOfAvailableErrors)
                    {
                        noOfAvailableErrors -= errors;
                        return pageTemplate;
                    }
                    return null;
                }
            }
            if (matchingPageTemplates.Count > 0)
            {
                int randomIndex = random.Next(matchingPageTemplates.Count);
                if (randomIndex >= matchingPageTemplates.Count)
                    randomIndex = 0;
                return (IProductPageLayout)matchingPageTemplates[randomIndex];
            }
            // With no match, a positive budget falls back to a random layout of the group
            // regardless of the requested count; GetPlacedImages then counts that layout's own
            // NumberOfImages. The budget isn't reduced here.
            if (noOfAvailableErrors > 0)
                return theme.GetRandomLayout(tp.LayoutGroupId, 0);
            return null;
        }

        /// <summary>
        /// A fixed layout given to the job is pinned on every page.
        /// </summary>
        private PageInfo[] GetPages()
        {
            PageInfo[] pageInfos = new PageInfo[noOfPages];
            for (int i = 0; i < noOfPages; i++)
            {
                TemplatePage page = orderLine.Product.GetTemplatePageByPosition(i, noOfPages);
                pageInfos[i] = new PageInfo(page);
                if (fixedLayout != null)
                    pageInfos[i].FixedPageTemplateId = fixedLayout;
            }
            return pageInfos;
        }

        private ArrayList GetNoOfImagesPerPage()
        {
            ArrayList res = new ArrayList();
            foreach (PageInfo p in this.pages)
            {
                ICollection<IProductPageLayout> layouts = theme.GetPageLayouts(p.Page.LayoutGroupId);
                foreach (IProductPageLayout l in layouts)
                {
                    int n = l.NumberOfImages;
                    if (!res.Contains(n))
                        res.Add(n);
                }
            }
            return res;
        }

        /// <summary>
        /// Orders allowed counts by distance from the average of remaining images per remaining
        /// page, above before below: average, +1, -1, +2, -2. Counts failing CanInsertNoOfImages
        /// are dropped. For example, 10 images over 4 pages give 2.5, which Convert.ToInt32 rounds
        /// to 2; with counts and bounds 1 to 4 the list is 2, 3, 1, 4.
        /// </summary>
        private ArrayList CreateNoOfImages(int placedImages, int completedPages)
        {
            ArrayList arrayList = new ArrayList();
            int placingImages = images.Count - placedImages;
            int placingPages = pages.Length - completedPages;
            int average = Convert.ToInt32(Convert.ToDouble(placingImages) / Convert.ToDouble(placingPages));
            ArrayList noOfImages = new ArrayList(allNoOfImagesPerPage);
            int step = 0;
            while (noOfImages.Count > 0)
            {
                int sign = 1;
                // At step 0 both passes test the average; the second finds it already removed.
                for (int i = 1; i <= 2; i++)
                {
                    int currentNoOfImages = average + step * sign;
                    if (noOfImages.Contains(currentNoOfImages))
                    {
                        bool canInsert = CanInsertNoOfImages(currentNoOfImages, placingImages, placingPages);
                        if (canInsert)
                            arrayList.Add(currentNoOfImages);
                        noOfImages.Remove(currentNoOfImages);
                    }
                    sign *= -1;
                }
                step += 1;
            }
            return arrayList;
        }

        private void SetMinAndMaxNoOfImages(IList list, out int min, out int max)
        {
            min = 0;
            max = 0;
            if (list.Count > 0)
            {
                min = (Int32)list[0];
                max = (Int32)list[0];
                foreach (Int32 item in list)
                {
                    if (item > max)
                        max = item;
                    if (item < min)
                        min = item;
                }
            }
        }

        /// <summary>
        /// A count is accepted only if the images it leaves average within the min and max over the
        /// remaining pages; on the last page it must use up exactly the remaining images. For
        /// example, 7 images, 3 pages and bounds 1 to 4: a count of 4 leaves 3 images over 2 pages,
        /// 1.5 each, so it is accepted.
        /// </summary>
        private bool CanInsertNoOfImages(int thisPageNoOfImages, int imagesToPlace, int pagesToPlace)
        {
            int restOfImagesToPlace = imagesToPlace - thisPageNoOfImages;
            int restOfPagesToInsert = pagesToPlace - 1;
            if (restOfPagesToInsert > 0)
            {
                double restAverage = Convert.ToDouble(restOfImagesToPlace) / Convert.ToDouble(restOfPagesToInsert);
                return restAverage >= minNoOfImages && restAverage <= maxNoOfImages;
            }
            return restOfImagesToPlace == 0;
        }

        /// <summary>
        /// Sums the templates chosen for earlier pages; only Auto pages consume images and a page
        /// without a template adds nothing. The result is where pageIdx's images start.
        /// </summary>
        private int GetPlacedImages(int pageIdx)
        {
            int placedImages = 0;
            for (int i = 0; i < pageIdx; i++)
            {
                if (pages[i].Page.Images == PageImagesFillType.Auto)
                {
                    IProductPageLayout pageTemplateId = pages[i].PageTemplateId;
                    if (pageTemplateId != null)
                        placedImages += pageTemplateId.NumberOfImages;
                }
            }
            return placedImages;
        }

        /// <summary>
        /// Depth-first over pages: a page that gets a template moves forward, and one out of
        /// options is reset so the previous page tries its next option. Returns false when the
        /// first page has none left.
        /// </summary>
        private bool TrySolve(Int32 noOfErrors)
        {
            this.noOfAvailableErrors = noOfErrors;
            this.pages = GetPages();
            int pageIdx = 0;
            // With no images every page gets a random layout of its group, indexed from 1.
            if (this.images.Count == 0)
            {
                int i = 0;
                foreach (PageInfo pageInfo in this.pages)
                {
                    i++;
                    pageInfo.PageTemplateId = theme.GetRandomLayout(pageInfo.Page.LayoutGroupId, i);
                }
                return true;
            }
            do
            {
                PageInfo pageInfo = this.pages[pageIdx];
                int placedImages = GetPlacedImages(pageIdx);
                bool isPageTemplateSet = false;
                bool setupPageRightAway = true;

                IProductPageLayout fixedLayoutId = pages[pageIdx].FixedPageTemplateId;
                // A fixed layout is judged only on the first visit. Auto pages accept it if the
                // rest stays feasible, and other pages always do. On a backtracking revisit it has
                // no alternative, so the search steps back further.
                if (fixedLayoutId != null)
                {
                    IProductPageLayout fixedLayout = fixedLayoutId;
                    if (fixedLayout != null)
                    {
                        if (!pageInfo.Passed)
                        {
                            pageInfo.Passed = true;
                            if (pageInfo.Page.Images == PageImagesFillType.Auto)
                            {
                                int fixedNoOfImages = fixedLayout.NumberOfImages;
                                isPageTemplateSet = CanInsertNoOfImages(fixedNoOfImages, this.images.Count - placedImages,
                                    this.pages.Length - pageIdx);
                            }
                            else
                            {
                                isPageTemplateSet = true;
                            }
                        }
                        setupPageRightAway = false;
                    }
                }

                if (setupPageRightAway)
                {
                    // Candidates are computed only on first entry; a return through backtracking
                    // continues with those left.
                    if (!pageInfo.Passed)
                    {
                        pageInfo.Passed = true;
                        pageInfo.NoOfImages.Clear();
                        pageInfo.NoOfImages.AddRange(CreateNoOfImages(placedImages, pageIdx));
                    }
                    while (true)
                    {
                        // 0 means no candidate is left, which leaves isPageTemplateSet false and
                        // causes a step back.
                        int pageNoOfImages = pageInfo.PopNoOfImages();
                        if (pageNoOfImages > 0)
                        {
                            // Templates are matched against the orientations of exactly the images
                            // this page would receive.
                            List<OrderLineImage> pageImages = this.images.GetRange(placedImages, pageNoOfImages);
                            fixedLayoutId = FindPageTemplateId(pageInfo.Page, pageNoOfImages,
                                        pageInfo.StyleId, pageInfo.Page.LayoutGroupId, pageImages, false);
                            isPageTemplateSet = fixedLayoutId != null;
                        }
                        if (!isPageTemplateSet && pageInfo.NoOfImages.Count > 0)
                            continue;
                        break;
                    }
                }

                if (isPageTemplateSet)
                {
                    pageInfo.PageTemplateId = fixedLayoutId;
                    if (pageIdx == this.pages.Length - 1)
                        return true;
                    pageIdx++;
                    continue;
                }
                if (pageIdx == 0)
                    return false;
                // Clearing the candidates makes them recomputed from the new placed count when the
                // search comes forward again.
                pageInfo.Reset();
                pageIdx--;
            }
            while (true);
        }
        
        #endregion

        #region Nested

        /// <summary>
        /// Search state of one page: chosen and fixed template, a queue of candidate image counts,
        /// and whether the page was entered since its last reset.
        /// </summary>
        class PageInfo
        {
            #region Fields

            private IProductPageLayout pageTemplateId;
            private readonly TemplatePage page;
            private IProductPageLayout fixedPageTemplateId;
            private readonly ArrayList noOfImages = new ArrayList();
            private bool passed;

            #endregion

            #region Constructors

            public PageInfo(TemplatePage page)
            {
                this.page = page;
            }

            #endregion

            #region Properties

            public IProductPageLayout PageTemplateId
            {
                get { return pageTemplateId; }
                set { pageTemplateId = value; }
            }

            public TemplatePage Page
            {
                get { return page; }
            }

            public String StyleId
            {
                get;
                set;
            }

            public IProductPageLayout FixedPageTemplateId
            {
                get { return fixedPageTemplateId; }
                set { fixedPageTemplateId = value; }
            }

            public ArrayList NoOfImages
            {
                get { return noOfImages; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Takes from the front, so candidates are tried in CreateNoOfImages order.
            /// </summary>
            public Int32 PopNoOfImages()
            {
                int noOfImages = 0;
                if (this.noOfImages.Count > 0)
                {
                    noOfImages = Convert.ToInt32(this.noOfImages[0]);
                    this.noOfImages.RemoveAt(0);
                }
                return noOfImages;
            }

            public bool Passed
            {
                get { return passed; }
                set { passed = value; }
            }

            public void Reset()
            {
                this.passed = false;
                this.noOfImages.Clear();
            }

            /// <summary>
            /// Each count is followed by a comma, e.g. "2,3," for candidates 2 and 3.
            /// </summary>
            public String GetNoOfImagesAsString()
            {
                String result = String.Empty;
                foreach (Int32 no in noOfImages)
                    result += no.ToString() + ",";
                return result;
            }

            #endregion
        }

        #endregion
    }
}
