/*
 * Builds a Flexy page composition for one order line and stores it on the order line as XML.
 * OnExecute walks the product's template pages in order, creating one FlexyPage per template and
 * filling it from a single remainingImages list, so earlier pages take images first. Each page
 * picks a layout provider, then places images through a default layout, an ID photo card layout, a
 * FullImages placement, a date-grouped layout match, or a fallback chain of layout calculator,
 * layout lookup and grid. After the template pages, dummy pages may be appended, backgrounds are
 * added to every page, and the composition is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using System.Windows;
using System.Globalization;
using MultiPartPhotoStandProduct = ValnoRa.DiLand.Library.Domain.Products.MultiPartPhotoStandProduct;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// A job that runs once per order line; all inputs come through the constructor and the only
    /// output is the FlexyCompositionXml written at the end of OnExecute.
    /// </summary>
    public class PrepareDalvoVikFlexyProductOrderPagesJob : Job
    {
        private readonly double height;
        private readonly List<OrderLineImage> images;
        /// <summary>
        /// Divisor for the initial images-per-page average; because that is integer division, a
        /// value of zero makes OnExecute throw DivideByZeroException.
        /// </summary>
        private readonly int numberOfPages;
        private readonly OrderLine orderLine;
        private readonly Product product;
        /// <summary>
        /// Page width and height passed in; pages are built with them cast to int, and they also
        /// select the order line's layout provider by size.
        /// </summary>
        private readonly double width;

        /// <summary>
        /// Only stores the arguments and creates a logger; no work happens until the job executes.
        /// </summary>
        public PrepareDalvoVikFlexyProductOrderPagesJob(Product product, OrderLine orderLine, int numberOfPages, double width, double height)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.numberOfPages = numberOfPages;
            this.width = width;
            this.height = height;
            Logger = LogManager.GetLogger(this);
        }

        /// <summary>
        /// Builds every page in sequence, sharing the composition, remainingImages and
        /// numberOfPagesWithoutImages across iterations, so page N's choices depend on what pages
        /// before it consumed.
        /// </summary>
        protected override void OnExecute()
        {
            // Placeholder entries marked IsNoImage are dropped and the rest are sorted by
            // Position, which fixes the order in which images land on pages.
            var images =
                orderLine.Images.Where(x => !x.IsNoImage).OrderBy(x => x.Position).ToList();
            // Working copy that the placement steps consume; every image placed is removed from it
            // so the next page starts with the rest.
            var remainingImages = new List<OrderLineImage>(images);

            // Settings shared by every page; MultiPartPhotoStandImagesSizes is null for any
            // product that is not a MultiPartPhotoStandProduct because of the as-cast with ?.
            // access.
            var composition = new FlexyComposition
                                  {
                                      DefaultLayoutProvider = orderLine.Product.GetFlexyLayoutsProvider(),
                                      DefaultUniformToFill =
                                          orderLine.Product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.UniformToFill,
                                      SafeSize = product.SafeMargin,
                                      BindingAreaRect = new Rect(product.BindingAreaLeft, product.BindingAreaTop, product.BindingAreaWidth, product.BindingAreaHeight),
                                      MultiPartPhotoStandImagesSizes = (product as MultiPartPhotoStandProduct)?.GetImagesEndPositions(),
                                      ImageProvider = new FlexyDiLandImageProvider()
                                  };

            // Starting value only, for example 10 images over 4 pages gives 2; most branches below
            // overwrite it before it is used.
            int averageImagesPerPage = remainingImages.Count / numberOfPages;

            TemplatePage[] pages = product.GetTemplatePages();
            // Counts pages that will take no images; it is decremented as such pages are passed so
            // the per-page calculation below only counts the ones still ahead.
            int numberOfPagesWithoutImages = pages.Count(x => x.Images == PageImagesFillType.Empty);
            // pageNo is zero-based and currentPageNo one-based; both are incremented at the top of
            // the loop, so the first template page is 0 and 1 respectively.
            int pageNo = -1;
            int currentPageNo = 0;

            foreach (TemplatePage templatePage in pages)
            {
                currentPageNo++;
                pageNo++;
                var page = new FlexyPage(composition)
                               {
                                   Width = (int)width,
                                   Height = (int)height,
                                   MemberOfVariablePages = templatePage.IsVariable,
                                   LayoutGroup = templatePage.GetLayoutGroupId(),
                                   IsAutoLayoutApplied = true,
                                   LayoutArea = templatePage.LayoutArea,
                                   BackgroundArea = templatePage.BackgroundArea
                               };

                // The product-specific page size is fetched for every page but only replaces the
                // constructor size for MultiPageGiftProduct and MultiPartPhotoStandProduct.
                var pageSize = product.GetDalvoVikPageSizePublic(pageNo, orderLine);

                if (product is MultiPageGiftProduct || product is MultiPartPhotoStandProduct)
                {
                    page.Width = (int)pageSize.Width;
                    page.Height = (int)pageSize.Height;
                }

                var flexyLayoutsProvider = templatePage.LayoutsProvider;
                // When the order line's provider for this size is an SL or IDPhotoCardGraphic
                // provider it replaces the template's provider; shuffling is then switched off for
                // the whole composition, not just this page, and auto layout is disabled on this
                // page.
                var flexyLayoutsProviderFromOrderLineProduct = orderLine.GetFlexyLayoutsProviderBySize(width, height);

                if (flexyLayoutsProviderFromOrderLineProduct is SLFlexyLayoutsProvider ||
                    flexyLayoutsProviderFromOrderLineProduct is IDPhotoCardGraphicFlexyLayoutsProvider)
                {
                    flexyLayoutsProvider = flexyLayoutsProviderFromOrderLineProduct;
                    if (flexyLayoutsProviderFromOrderLineProduct is SLFlexyLayoutsProvider)
                    {
                        composition.SupportsShuffle = false;
                        page.IsAutoLayoutApplied = false;
                    }
                    else if (flexyLayoutsProviderFromOrderLineProduct is IDPhotoCardGraphicFlexyLayoutsProvider)
                    {
                        composition.SupportsShuffle = false;
                        page.IsAutoLayoutApplied = false;
                    }
                }

                // A non-null layout area from the product overrides the template's area, and the
                // provider is then looked up again by that area's size, replacing any choice made
                // above.
                var layoutArea = orderLine.Product.GetLayoutAreaByOrderLine(orderLine, pageNo, width, height);
                if (layoutArea != null)
                {
                    page.LayoutArea = layoutArea.Value;
                    flexyLayoutsProvider = orderLine.GetFlexyLayoutsProviderBySize((int)page.LayoutArea.Width,
                                                                                   (int)page.LayoutArea.Height);
                }

                // Marks that this page needs no automatic filling; several independent rules below
                // can set it.
                bool layoutIsSet = false;
                {
                    // A template default layout is used only when the product allows it and the
                    // provider knows the id; AddImages consumes images from remainingImages, and
                    // an unknown id falls through to automatic filling.
                    if (product.SupportsDalvoVikDefaultLayouts && !string.IsNullOrEmpty(templatePage.DefaultLayoutId))
                    {
                        var flexyPageLayout = flexyLayoutsProvider.GetLayoutById(templatePage.DefaultLayoutId);
                        if (flexyPageLayout != null)
                        {
                            AddImages(page, remainingImages, flexyPageLayout);
                            layoutIsSet = true;
                        }
                    }

                    // Pages declared Empty get no images and leave the count of image-free pages
                    // ahead.
                    if (templatePage.Images == PageImagesFillType.Empty)
                    {
                        layoutIsSet = true;
                        numberOfPagesWithoutImages--;
                    }

                    var hasFullImagesObjectTag = product.HasObjectTag("FullImages");

                    // Products that manage a free number of images leave their pages unfilled here
                    // unless they carry the FullImages object tag.
                    if (product.ManageFreeNumberOfImages && !hasFullImagesObjectTag)
                    {
                        layoutIsSet = true;
                        numberOfPagesWithoutImages--;
                    }

                    if (!layoutIsSet)
                    {
                        // Pages still to fill, counting the current one, since it is only added to
                        // the composition at the end of the iteration; for example 10 template
                        // pages, 3 already added and 2 empty pages still ahead gives 5.
                        var currentNoOfImagesPerPage =
                            pages.Length - composition.Pages.Count - numberOfPagesWithoutImages;
                        var minNoOfImagesPerPage = 1;
                        // Upper bound is at least 8, or more when images per remaining page exceed
                        // that; for example 30 images over 3 pages gives ceil(10) = 10.
                        var maxNoOfImagesPerPage = Math.Max(8,
                                                            Convert.ToInt32(Math.Ceiling(remainingImages.Count*1.0/
                                                                                         currentNoOfImagesPerPage)));

                        // For SL providers the bounds come from the smallest and largest image
                        // counts among its layouts instead.
                        if (flexyLayoutsProvider is SLFlexyLayoutsProvider)
                        {
                            minNoOfImagesPerPage = flexyLayoutsProvider.GetPageLayouts().Min(x => x.NumberOfImages);
                            maxNoOfImagesPerPage = flexyLayoutsProvider.GetPageLayouts().Max(x => x.NumberOfImages);
                        }

                        ICollection<FlexyPageLayout> layouts = null;
                        // IDPhotoCardGraphic providers skip grouping: all their layouts are
                        // filtered to this page, and the average becomes remaining images over
                        // pages left, for example 12 images with numberOfPages 4 on page 2 gives
                        // 12 / 3 = 4.
                        if (flexyLayoutsProvider is IDPhotoCardGraphicFlexyLayoutsProvider)
                        {
                            var pt = flexyLayoutsProvider.GetPageLayouts();
                            pt = FlexyLayoutsProvider.FilterLayoutsByPage(pt, currentPageNo);
                            layouts = pt.ToList();

                            averageImagesPerPage = remainingImages.Count / (numberOfPages - currentPageNo + 1);
                        }
                        else
                        {

                            // Images are grouped by date taken into at most as many groups as
                            // pages remain; only the first group is used, and its size and
                            // orientation mix decide this page's layout.
                            var groups = CreateGroups(remainingImages, currentNoOfImagesPerPage, minNoOfImagesPerPage,
                                                              maxNoOfImagesPerPage);
                            if (groups != null && groups.Count > 0)
                            {
                                var first = groups.First();
                                var imagesFromThisGroups = first.Select(x => x.Item).ToList();
                                averageImagesPerPage = imagesFromThisGroups.Count;

                                averageImagesPerPage = Math.Min(averageImagesPerPage, remainingImages.Count);

                                // Only strictly wider images count as landscape, so squares count
                                // as portraits; a first group of 3 with 2 wide images asks for
                                // layouts with 2 landscape and 1 portrait slot.
                                var landscapes = imagesFromThisGroups.Count(x => x.FinalSize.Width > x.FinalSize.Height);
                                var portraits = imagesFromThisGroups.Count() - landscapes;

                                layouts = flexyLayoutsProvider.GetPageLayoutsByNoOfImagesExact(
                                    templatePage.GetLayoutGroupId(),
                                    landscapes, portraits);
                                layouts = FlexyLayoutsProvider.FilterLayoutsByPage(layouts, currentPageNo);
                                // When no layout matches the exact orientation mix, the broader
                                // GetPageLayoutsByNoOfImages query is tried for these provider
                                // kinds before giving up.
                                if (layouts.Count == 0)
                                {
                                    if (flexyLayoutsProvider is IDPhotoCardGraphicFlexyLayoutsProvider ||
                                        flexyLayoutsProvider is SLFlexyLayoutsProvider)

                                    {
                                        layouts = flexyLayoutsProvider.GetPageLayoutsByNoOfImages(
                                            templatePage.GetLayoutGroupId(),
                                            landscapes, portraits);
                                        layouts = FlexyLayoutsProvider.FilterLayoutsByPage(layouts, currentPageNo);
                                    }
                                }
                            }
                        }

                        // Placement priority: the order line's ID photo card layout by its GUID,
                        // then the FullImages placement, then the layouts found above, then the
                        // fallback chain that works on the first averageImagesPerPage images.
                        if (orderLine.IDPhotoCardGraphic != null)
                        {
                            var layout = flexyLayoutsProvider.GetLayoutById(orderLine.IDPhotoCardGraphic.FlexyGlobalUniqueId.ToString());
                            if (layout != null)
                                AddImages(page, remainingImages, layout);
                        }
                        else if (hasFullImagesObjectTag)
                        {
                            AddFullImages(page, remainingImages);
                        }
                        else
                            if (layouts.HasElementsT())
                            {
                                var layout = ChooseLayout(layouts, page);
                                if (layout != null)
                                    AddImages(page, remainingImages, layout);
                            }
                            else if (remainingImages.Count > 0)
                            {
                                // Fallback chain: layout calculator when the feature is on, then a
                                // provider layout with at least that many slots, then a plain
                                // grid; the images are removed from remainingImages only when one
                                // of these steps succeeds.
                                var imagesForThisPage = remainingImages.Take(averageImagesPerPage).ToList();

                                if (!layoutIsSet && DomainFeatures.LayoutCalculator)
                                {
                                    layoutIsSet = AddImagesToPageUsingLayoutCalculator(page, imagesForThisPage);
                                }

                                if (!layoutIsSet)
                                {
                                    layouts = flexyLayoutsProvider.GetPageLayoutsByNoOfImagesOrMore(
                                        templatePage.GetLayoutGroupId(),
                                        averageImagesPerPage);
                                    layouts = FlexyLayoutsProvider.FilterLayoutsByPage(layouts, currentPageNo);
                                    if (layouts.HasElementsT())
                                    {
                                        var layout = ChooseLayout(layouts, page);
                                        if (layout != null)
                                        {
                                            // Removal happens before AddImages here because
                                            // AddImages is given imagesForThisPage rather than
                                            // remainingImages, so it would not remove them from
                                            // the shared list.
                                            remainingImages.RemoveAll(x => imagesForThisPage.Contains(x));
                                            AddImages(page, imagesForThisPage, layout);
                                            layoutIsSet = true;
                                        }
                                    }
                                }

                                if (!layoutIsSet)
                                {
                                    layoutIsSet = AddImagesToPageUsingGrid(page, imagesForThisPage);
                                }

                                if (layoutIsSet)
                                {
                                    remainingImages.RemoveAll(x => imagesForThisPage.Contains(x));
                                }
                            }
                    }
                }

                // Draws divider lines for multi-part photo stands from a semicolon-separated list
                // of positions; commas are turned into dots so parsing works with the invariant
                // culture.
                if (product is MultiPartPhotoStandProduct && composition.MultiPartPhotoStandImagesSizes.HasContent())
                {
                    var m = (MultiPartPhotoStandProduct)product;
                    var images2 =
                        composition.MultiPartPhotoStandImagesSizes.Split(new[] { ';' },
                                                                         StringSplitOptions.RemoveEmptyEntries);
                    // Every entry except the last gives a 1-wide dark gray line at the position
                    // minus 0.5, so "300;600;900" yields lines at x = 299 and x = 599; the lines
                    // cannot be moved or hit-tested.
                    for (int i = 0; i < images2.Length - 1; i++)
                    {
                        var d = double.Parse(images2[i].Replace(",", "."), CultureInfo.InvariantCulture) - 0.5;
                        var r = new FlexyRectangle(page) { X = (int)d, Y = 0, Width = 1, Height = page.Height, Background = Brushes.Transparent, Stroke = Brushes.DarkGray, StrokeThickness = 0.5, CanMoveAndResize = false, IsHitTestVisible = false };
                        page.Items.Add(r);
                    }
                }

                // Adding the page only here keeps composition.Pages.Count equal to the number of
                // earlier pages during the next iteration's calculation.
                composition.Pages.Add(page);
            }

            // The output profile channel decides duplex; for a SingleSidePhotoCardProduct on a
            // duplex channel one extra dummy page with locked background and layout is appended.
            var flexyComposition = orderLine.OutputProfileChannel;
            if (flexyComposition.IsDuplex)
            {
                bool isSingleSidePhotoCardProduct = product is SingleSidePhotoCardProduct;
                if (isSingleSidePhotoCardProduct)
                {
                    var page = new FlexyPage(composition)
                                   {
                                       CanChangeBackground = false,
                                       CanChangeLayout = false,
                                       Width = (int)width,
                                       Height = (int)height,
                                       MemberOfVariablePages = false,
                                       IsAutoLayoutApplied = true,
                                       IsDummy = true
                                   };
                    composition.Pages.Add(page);
                }
            }

            // Pads with dummy pages up to the product's minimum page count, for example 5 pages
            // with a minimum of 8 adds pages 6, 7 and 8; nothing is added when the count is
            // already reached.
            for (int i = composition.Pages.Count + 1; i <= product.MinNoOfProductionPages; i++)
            {
                var page = new FlexyPage(composition)
                               {
                                   Width = (int)width,
                                   Height = (int)height,
                                   MemberOfVariablePages = false,
                                   IsAutoLayoutApplied = true,
                                   IsDummy = true
                               };
                composition.Pages.Add(page);
            }

            // Backgrounds are applied after all pages exist so dummy pages receive them as well.
            DalvoVikHelper.AddBackgrounds(orderLine, composition.Pages);

            // The whole composition is serialized into the order line, which is the job's only
            // persistent result.
            orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }
        /// <summary>
        /// Places the first queued image over the full layout area of the page; it does not remove
        /// the image from the queue, and an empty queue adds nothing.
        /// </summary>
        private void AddFullImages(FlexyPage page, List<OrderLineImage> queue)
        {
            var image = queue.FirstOrDefault();
            if (image != null)
            {
                FlexyRect layoutArea = page.LayoutArea;
                var fittedRect = SizeUtils.GetInnerRect(layoutArea.ToWindowsRect(), image.FinalSize);
                var rect = page.LayoutArea.ToWindowsRect();

                var flexyImage = new FlexyImage(page)
                {
                    ImageRefId = image.FlexyImageRefId,
                    ImageSource = FlexyImageSource.OriginalImageAlways,
                    X = (int)rect.X,
                    Y = (int)rect.Y,
                    Width = (int)rect.Width,
                    Height = (int)rect.Height
                };
                page.Items.Add(flexyImage);
            }
        }


        /// <summary>
        /// Fills a page from a layout: the layout's background replaces the page's when present,
        /// and images are taken from the queue and removed as they are placed.
        /// </summary>
        private void AddImages(FlexyPage page, List<OrderLineImage> queue, FlexyPageLayout layout)
        {
            IList<FlexyPageItem> layoutItems = layout.GetContent(page.LayoutArea);
            page.Background = layout.GetBackground() ?? page.Background;
            // A single-item layout, other than an ID photo card layout, is not used for its item;
            // the first queued image is instead fitted to the page's layout area; with an empty
            // queue nothing is added at all.
            if (layoutItems.Count == 1 && !(layout is IDPhotoCardGraphicFlexyPageLayout))
            {
                var image = queue.FirstOrDefault();

                if (image != null)
                {
                    FlexyRect area = page.LayoutArea;
                    var fittedRect = SizeUtils.GetInnerRect(area.ToWindowsRect(), image.FinalSize);

                    // A coefficient of -0.05 shrinks each side by 5 percent of the size, so a
                    // fitted 1000 by 800 rectangle becomes 900 by 720, moved in by 50 and 40;
                    // borderless products use the whole layout area unshrunk.
                    double coefficient = -0.05;

                    if (product.DefaultCreativeLayoutForOnePhotoIsBorderless)
                    {
                        coefficient = 0;
                        fittedRect = page.LayoutArea.ToWindowsRect();
                    }

                    fittedRect.Inflate(fittedRect.Width * coefficient, fittedRect.Height * coefficient);

                    var flexyImage = new FlexyImage(page)
                    {
                        ImageRefId = image.FlexyImageRefId,
                        ImageSource = FlexyImageSource.OriginalImageAlways,
                        X = (int)fittedRect.X,
                        Y = (int)fittedRect.Y,
                        Width = (int)fittedRect.Width,
                        Height = (int)fittedRect.Height
                    };
                    queue.Remove(image);
                    page.Items.Add(flexyImage);

                    if (product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.Uniform)
                        flexyImage.ApplyUniform();
                    return;
                }
            }
            else
            {
                // Non-image items and non-user images are copied to the page as they are; user
                // image slots are filled from the queue first.
                foreach (var layoutItem in layoutItems)
                {
                    var layoutImage = layoutItem as FlexyImage;
                    if (layoutImage != null && layoutImage.IsUserImage)
                    {
                        OrderLineImage image = null;
                        // A slot wider than tall takes the first horizontal image, any other slot
                        // the first vertical one; when none matches, the first queued image is
                        // used regardless of orientation.
                        if (layoutItem.Width > layoutItem.Height)
                        {
                            image = queue.FirstOrDefault(x => x.IsHorizontal);
                        }
                        else
                        {
                            image = queue.FirstOrDefault(x => x.IsVertical);
                        }

                        if (image == null)
                        {
                            image = queue.FirstOrDefault();
                        }

                        if (image != null)
                        {
                            layoutImage.ImageRefId = image.FlexyImageRefId;
                            layoutImage.ImageSource = FlexyImageSource.OriginalImageAlways;
                            queue.Remove(image);
                        }

                        layoutImage.Parent = page;

                        if (product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.Uniform)
                        {
                            layoutImage.ApplyUniform();
                        }

                        // A user slot that still has no image reference after filling is left off
                        // the page.
                        if (StringUtils.IsNullOrEmpty(layoutImage.ImageRefId))
                        {
                            continue;
                        }
                    }
                    page.Items.Add(layoutItem);
                }
            }
        }

        /// <summary>
        /// Lays images out in an even grid over the layout area, in row order, each image fitted
        /// inside its cell by its aspect ratio; it always returns true.
        /// </summary>
        private bool AddImagesToPageUsingGrid(FlexyPage page, List<OrderLineImage> images)
        {
            var area = page.LayoutArea;

            // Adds rows until rows times columns holds all images, with columns derived from
            // square cells of height area.Height / rows; for a 1200 by 400 area and 5 images, 1
            // row gives 3 columns, then 2 rows give 6 columns, so cells become 200 by 200.
            var noOfRows = 1;
            var noOfColumns = 1;
            double windowSide = area.Height;
            while (true)
            {
                windowSide = area.Height / noOfRows;
                noOfColumns = Convert.ToInt32(area.Width / windowSide);
                if (noOfRows * noOfColumns >= images.Count)
                    break;
                noOfRows++;
            }

            var size = new Size(area.Width / noOfColumns, area.Height / noOfRows);
            var x = area.X;
            var y = area.Y;

            var q = new Queue<OrderLineImage>(images);

            for (int j = 0; j < noOfRows; j++)
            {
                x = area.X;
                for (int i = 0; i < noOfColumns; i++)
                {
                    if (q.Count == 0)
                        return true;

                    var image = q.Dequeue();
                    var rect = SizeUtils.GetInnerRect(new Rect(x, y, size.Width, size.Height), image.FinalSize);
                    var flexyImage = new FlexyImage(page)
                    {
                        ImageRefId = image.FlexyImageRefId,
                        ImageSource = FlexyImageSource.OriginalImageAlways,
                        X = (int)rect.X,
                        Y = (int)rect.Y,
                        Width = (int)rect.Width,
                        Height = (int)rect.Height
                    };
                    page.Items.Add(flexyImage);
                    // Cell offsets advance by the int-truncated cell size, so fractional cell
                    // sizes accumulate small gaps across a row.
                    x += (int)size.Width;

                }

                y += (int)size.Height;
            }

            return true;
        }

        /// <summary>
        /// Asks LayoutCalculator for layouts of the images' final sizes in the page's layout area
        /// and assigns each image a rectangle from the first result; returns false when no layout
        /// comes back so the caller can try the next method.
        /// </summary>
        private bool AddImagesToPageUsingLayoutCalculator(FlexyPage page, List<OrderLineImage> images)
        {
            var layoutPhotos = new List<LayoutPhoto>();
            foreach (var image in images)
            {
                layoutPhotos.Add(new LayoutPhoto
                                     {Width = image.FinalSize.Width, Height = image.FinalSize.Height});
            }

            {

                var area = page.LayoutArea;
                var size = new Rect(area.X, page.LayoutArea.Y, page.LayoutArea.Width, page.LayoutArea.Height);
                var collections = LayoutCalculator.CalculateLayouts(layoutPhotos, size, 0);
                var group = collections.FirstOrDefault();
                if (group == null)
                    return false; // next page layout is used to position images

                var tmpImages = images.ToList();
                var rects = group.Rects.ToList();

                //step 2: paste images on rects
                foreach (var image in images)
                {
                    const double tolerance = 0.03;

                    // An image takes the first rectangle whose aspect ratio is within 0.03 of its
                    // own, for example a 1500 by 1000 image matches a 300 by 200 rectangle but not
                    // 400 by 300; otherwise it takes the closest ratio.
                    var rect = rects.FirstOrDefault(x => Math.Abs(x.Width / x.Height - (double) image.FinalSize.Width/(double) image.FinalSize.Height) < tolerance);
                    // Rect is a struct, so FirstOrDefault on no match returns an empty Rect with
                    // zero width, which is what these checks detect.
                    if (rect.Width == 0) // kada nije utvrdjena najbolja razmera pokusava se sa najslicnijim
                        rect = rects.OrderBy(x => Math.Abs(x.Width / x.Height - (double)image.FinalSize.Width / (double)image.FinalSize.Height)).FirstOrDefault();
                    if (rect.Width != 0) // kada se i na osnovu najslicnije razmere nije nasla veza pece taj image
                    {
                        // Removing the used rectangle ensures no two images share one.
                        rects.Remove(rect);
                        var flexyImage = new FlexyImage(page)
                        {
                            ImageRefId = image.FlexyImageRefId,
                            ImageSource = FlexyImageSource.OriginalImageAlways,
                            X = (int)rect.X,
                            Y = (int)rect.Y,
                            Width = (int)rect.Width,
                            Height = (int)rect.Height
                        };
                        page.Items.Add(flexyImage);
                    }
                }

                // Pages laid out this way have borders and shadows switched off.
                page.IgnoreBordersAndShadows = true;
                return true;
            }
        }

        /// <summary>
        /// Scores each layout by the bounding box its image items cover on this page's layout area,
        /// then picks at random between the two best, for example between 900 and 800 when the
        /// scores are 900, 800 and 500; the collection must not be empty or First throws.
        /// </summary>
        private FlexyPageLayout ChooseLayout(ICollection<FlexyPageLayout> layouts, FlexyPage page)
        {
            return layouts.OrderByDescending(x =>
            {
                {
                    var imagesArea = 0.0;
                    var minX = double.MaxValue;
                    var minY = double.MaxValue;
                    var maxX = double.MinValue;
                    var maxY = double.MinValue;

                    foreach (FlexyImage image in x.GetContent(page.LayoutArea).OfType<FlexyImage>())
                    {
                        imagesArea += image.Width * image.Height;
                        minX = Math.Min(minX, image.X);
                        minY = Math.Min(minY, image.Y);
                        maxX = Math.Max(maxX, image.X + image.Width);
                        maxY = Math.Max(maxY, image.Y + image.Height);
                    }

                    imagesArea = (maxX - minX) * (maxY - minY);
                        // Workaround - count layout area occupied by images instead of sum of images area - should work for layouts that fill smaller area than template

                    return imagesArea;
                }
            }).Take(2).OrderBy(x => Guid.NewGuid().ToString()).First();
        }

        /// <summary>
        /// Wraps each non-null image with its date taken and lets CreateGroupsByDateTime split them
        /// into at most maxNoOfGroups groups within the given per-page bounds; the caller uses only
        /// the first group.
        /// </summary>
        private List<List<CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>>> CreateGroups(List<OrderLineImage> images, int maxNoOfGroups,
                                                                             int minNoOfItemsPerPage,
                                                                             int maxNoOfItemsPerPage)
        {
            var groupable = new List<CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>>();
            foreach (var image in images)
            {
                if (image != null)
                    groupable.Add(new CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>(image, image.DateTaken));
            }
            return CreateGroupsByDateTime.Execute(groupable, maxNoOfGroups, minNoOfItemsPerPage,
                                                  maxNoOfItemsPerPage);
        }


        /// <summary>
        /// Formats a zero-based position as a one-based, three-digit file name, so position 0 gives
        /// Page-001.jpg.
        /// </summary>
        private string GetFileNameByPagePosition(int position)
        {
            return string.Format("Page-{0:000}.jpg", position + 1);
        }
    }
}
