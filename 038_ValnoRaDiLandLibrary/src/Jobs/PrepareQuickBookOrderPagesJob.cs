/*
 * Builds the page composition for a QuickBook order line and stores it as XML in the line's
 * FlexyCompositionXml. When the order's theme carries a model, PrepareWithModel parses it and
 * fills its photo slots with the order's images in position order. Otherwise OnExecute lays the
 * book out as WPF canvases: AddPages groups images by date taken and places them through AddImages
 * and AddImage, and GetCoverPageCanvas builds the cover with its image and title. Each canvas is
 * then turned into a FlexyPage with images, text, fold, spine and crease lines and page numbers.
 * The field coverImageFlexyRefId must be set before any canvas is built, because AddImage reads
 * and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using System.Windows.Shapes;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using System.Xml.Linq;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Job that prepares one order line's composition; all work runs in OnExecute, and both paths
    /// end by writing the serialized composition back to the order line.
    /// </summary>
    public class PrepareQuickBookOrderPagesJob : Job
    {
        /// <summary>
        /// Font used for titles when there is no theme, or the theme's FontName is null.
        /// </summary>
        private const string DefaultFontFamilyName = "Swis721 Lt BT";

        /// <summary>
        /// Own list built from orderLine.Images when the job is created; every ordering below
        /// starts from it.
        /// </summary>
        private readonly List<OrderLineImage> images;
        private readonly QuickBookProduct product;
        private readonly OrderLine orderLine;

        /// <summary>
        /// Ref id of the lowest-position image. The first AddImage or PrepareWithModel placement of
        /// that image keeps its ref id even in Manual mode, and then clears the field so no later
        /// placement gets that exception.
        /// </summary>
        private string coverImageFlexyRefId;

        public PrepareQuickBookOrderPagesJob(QuickBookProduct product, OrderLine orderLine)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.images = new List<OrderLineImage>(orderLine.Images);
            this.Logger = LogManager.GetLogger(this, default(LoggerInformation));
        }

        protected override void OnExecute()
        {
            // A theme with a non-empty model replaces all canvas building below; PrepareWithModel
            // does the whole job and this method returns.
            if (this.orderLine.QuickBookTheme != null
                && this.orderLine.QuickBookTheme.Model.HasContent())
            {
                this.PrepareWithModel();
                return;
            }

            List<Canvas> pages = new List<Canvas>();
            // The order needs at least one image, because First throws on an empty list.
            var sortedImages = this.images.OrderBy(x => x.Position).ToList();
            var coverImage = sortedImages.First();
            this.coverImageFlexyRefId = coverImage.FlexyImageRefId;
            // Right-to-left books fill pages from the highest position down. Last of the
            // descending list is the same lowest-position image as before: positions 1,2,3 give
            // [3,2,1], and Last is 1.
            if (this.orderLine.IsRightToLeftCulture)
            {
                sortedImages = this.images.OrderByDescending(x => x.Position).ToList();
                coverImage = sortedImages.Last();
            }

            // With a cover page the cover image is taken out so it does not also land on an inner
            // page; without one it stays in the queue and the cover ref-id rule applies where it
            // is first placed.
            if (this.product.HasCoverPage)
            {
                sortedImages.Remove(coverImage);
            }

            Queue<OrderLineImage> imageQueue = new Queue<OrderLineImage>(sortedImages);

            // Builds only the inner canvases; the cover is inserted at index 0 afterwards, so
            // GetCoverPageCanvas can size the cover from the final page count (pages.Count + 1).
            this.AddPages(pages, imageQueue);
            if (this.product.HasCoverPage)
            {
                pages.Insert(0, this.GetCoverPageCanvas(pages, coverImage));
            }

            // MaxNoOfPages is raised to the number of built pages, so the composition never allows
            // fewer pages than it already holds. VariablePagesRemainder is 0 for a double cover
            // and 1 for a single one.
            FlexyComposition composition = new FlexyComposition
            {
                MinNoOfPages = this.product.MinNumberOfPages,
                MaxNoOfPages = Math.Max(this.product.MaxNumberOfPages, pages.Count),
                DefaultLayoutProvider = this.product.GetFlexyLayoutsProvider(),
                VariablePagesRemainder = this.product.IsCoverPageDouble ? 0 : 1,
                DefaultUniformToFill = this.product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.UniformToFill,
                ImageProvider = new FlexyDiLandImageProvider(null),
                IsPageNumberingEnabled = this.product.IsPageNumberingEnabled
            };

            // Simple style turns off shuffling here and, further on, locks each page's layout and
            // each image's position.
            if (this.product.QuickBookStyle == QuickBookStyle.Simple)
            {
                composition.SupportsShuffle = false;
            }

            // pageIndex also counts the cover, so with a cover page index 0 is the cover and 1 is
            // the first inner page.
            int pageIndex = 0;
            foreach (Canvas canvas in pages)
            {
                // Looks up the template page for this index among all pages; its variable flag,
                // layout group, area and provider go straight onto the FlexyPage.
                var tPage = this.orderLine.Product.GetTemplatePageByPosition(pageIndex, pages.Count);
                // Only index 0 is treated as a cover, and only when the product has a cover page.
                var isCoverPage = pageIndex == 0;
                if (!this.product.HasCoverPage)
                {
                    isCoverPage = false;
                }

                // Canvas sizes are truncated to whole pixels for the Flexy page; the lines below
                // still use the unrounded canvas.Width.
                var width = (int)canvas.Width;
                var height = (int)canvas.Height;

                // Covers start out unable to change layout and without auto layout; a single cover
                // overrides both below.
                FlexyPage page = new FlexyPage(composition)
                {
                    Width = width,
                    Height = height,
                    MemberOfVariablePages = tPage.IsVariable,
                    CanChangeLayout = !isCoverPage,
                    LayoutGroup = tPage.GetLayoutGroupId(),
                    IsAutoLayoutApplied = !isCoverPage,
                    LayoutArea = tPage.LayoutArea,
                    LayoutProvider = tPage.LayoutsProvider
                };

                if (isCoverPage)
                {
                    // Double covers get guide lines. Example: width 2000, CoverFlipSize 50 gives
                    // flip lines at 50 and 1950. A spine of 40 gives lines at 980 and 1020; a
                    // spine of 0 gives one centre line at 1000.
                    if (this.product.IsCoverPageDouble)
                    {
                        if (this.product.CoverFlipSize > double.Epsilon)
                        {
                            page.VerticalLines.Add(this.product.CoverFlipSize);
                            page.VerticalLines.Add(width - this.product.CoverFlipSize);
                        }

                        var spineSize = this.product.GetSpineSizeByNumberOfPages(pages.Count);
                        if (spineSize > double.Epsilon)
                        {
                            page.VerticalLines.Add(canvas.Width / 2 - spineSize / 2);
                            page.VerticalLines.Add(canvas.Width / 2 + spineSize / 2);
                        }
                        else
                        {
                            page.VerticalLines.Add(canvas.Width / 2);
                        }
                    }
                    else
                    {
                        // A single cover acts like an inner page for layout; in Simple style it
                        // also gets the cover layout area, though the Simple block below sets
                        // CanChangeLayout back to false.
                        page.CanChangeLayout = true;
                        page.IsAutoLayoutApplied = true;
                        if (this.product.QuickBookStyle == QuickBookStyle.Simple)
                        {
                            page.LayoutArea = this.product.GetCoverLayoutArea(1);
                        }
                    }
                }
                else
                {
                    // A double inner page is a spread, so it gets one fold line at its centre.
                    if (this.product.IsInternalPageDouble)
                    {
                        page.VerticalLines.Add(canvas.Width / 2);
                    }
                }

                //flexy manipulation is here
                var creaseConfiguration = this.product.GetCreaseConfiguration();
                // Each configured position gets CreaseNumOfPerPos lines spaced by the pitch;
                // position and pitch are divided by 10 before ConvertMmToPx, and the output
                // channel's offset is added to every line. Example: two lines per position give y
                // at pos and at pos plus one pitch. CoverPageLayoutArea is set again on every
                // page, so the last page's value is the one kept.
                if (creaseConfiguration.CreaseNumOfCreaseLine > 0)
                {
                    foreach (var pos in creaseConfiguration.CreasePosOfCreaseLine)
                    {
                        for (int i = 0; i < creaseConfiguration.CreaseNumOfPerPos; i++)
                        {
                            double y = MeasureUtils.ConvertMmToPx(pos / 10) + i * MeasureUtils.ConvertMmToPx(creaseConfiguration.CreasePitchOfPerPos / 10);
                            page.CreaseLines.Add(y + this.product.DefaultOutputProfileChannel.GetCreaseOffsetAdjustment());
                        }                        
                    }
                    composition.CoverPageLayoutArea = this.product.GetRightPageLayoutArea(page.LayoutArea);
                }

                if (this.product.IsPageNumberingEnabled)
                {
                    // The number sits at 36 by 60 pixels at 300 dpi, converted to composition
                    // units; the VALNORA_CSP_8x10_75_LF media moves X to 20 pixels. The number is
                    // pageIndex + 1, so a cover page gets number 1.
                    page.PageNumberingPositionX = MeasureUtils.ConvertPixelToPx(36, 300);
                    page.PageNumberingPositionY = MeasureUtils.ConvertPixelToPx(60, 300);
                    if (this.product.DefaultOutputProfileChannel is IxvonoOutputProfileChannel)
                    {
                        var opc = (IxvonoOutputProfileChannel)this.product.DefaultOutputProfileChannel;

                        //10x8
                        if (opc.MediaSize == IxvonoMediaSize.VALNORA_CSP_8x10_75_LF)
                        {
                            page.PageNumberingPositionX = MeasureUtils.ConvertPixelToPx(20, 300);
                        }                        
                    }                    
                    page.PageNumberingPageNumber = pageIndex + 1;
                }

                // Runs after all earlier layout flags, so in Simple style no page can change
                // layout, single covers included.
                if (this.product.QuickBookStyle == QuickBookStyle.Simple)
                {
                    page.CanChangeLayout = false;
                }

                // Border width comes from the theme with a default of 0 mm. Only a positive width
                // sets the composition's default border and each image's border; the composition
                // default is written again on every page with the same values.
                var bw = GetThemeValue(x => x.BorderWidth, MeasureUtils.ConvertMmToPx(0));
                if (bw > 0)
                {
                    composition.DefaultImageBorderBrush = this.GetBorderBrush(Brushes.White);
                    composition.DefaultImageBorderThickness = new Thickness(bw);
                }

                // Only PageImageControl children become FlexyImages. The border Rectangles that
                // AddImage adds are skipped here, because each image's border is carried by its
                // BorderBrush and BorderThickness instead.
                foreach (var item in canvas.Children)
                {
                    PageImageControl imageControl = item as PageImageControl;
                    if (imageControl != null)
                    {
                        Rect boundary = new Rect
                        {
                            X = Canvas.GetLeft(imageControl),
                            Y = Canvas.GetTop(imageControl),
                            Width = imageControl.Width,
                            Height = imageControl.Height,
                        };

                        // Position and size are truncated to int; the angle comes from the layout
                        // rect that AddImages chose.
                        FlexyImage centerImage = new FlexyImage(page)
                        {
                            X = (int)boundary.X,
                            Y = (int)boundary.Y,
                            Width = (int)boundary.Width,
                            Height = (int)boundary.Height,
                            ImageSource = FlexyImageSource.FilePath,
                            ImageRefId = imageControl.ImageRefId,
                            CanMoveAndResize = true,
                            CanDelete = true,
                            Angle = (int)imageControl.Angle
                        };

                        // Simple style fixes images in place and stops them from being deleted.
                        if (this.product.QuickBookStyle == QuickBookStyle.Simple)
                        {
                            centerImage.CanMoveAndResize = false;
                            centerImage.CanDelete = false;
                        }

                        // Uniform stretch is applied per image; UniformToFill is already the
                        // composition default set above.
                        if (this.product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.Uniform)
                        {
                            centerImage.ApplyUniform();
                        }

                        if (bw > 0)
                        {
                            centerImage.BorderBrush = this.GetBorderBrush(Brushes.White);
                            centerImage.BorderThickness = new Thickness(bw);
                        }

                        page.Items.Add(centerImage);
                    }
                }

                // A second pass adds text after all images, so images come first in the page's
                // Items. These TextBlocks are the cover title from GetCoverPageCanvas; their
                // height comes from TitleSize, not from the TextBlock.
                foreach (var item in canvas.Children)
                {
                    TextBlock t = item as TextBlock;
                    if (t != null)
                    {
                        FlexyText tf = new FlexyText(page)
                        {
                            X = (int)Canvas.GetLeft(t),
                            Y = (int)Canvas.GetTop(t),
                            Width = (int)t.Width,
                            Height = (int)this.product.TitleSize,
                            Value = t.Text,
                            FontFamily = new System.Windows.Media.FontFamily(this.GetThemeValue(x => x.FontName, DefaultFontFamilyName)),
                            Foreground = this.GetTextBrush(Brushes.Gray)
                        };

                        page.Items.Add(tf);
                    }
                }



                // Spine
                // 'Spine width' is not calculated by 'isCoverPage' and 'product.IsCoverPageDouble'. 
                // it is thickness of middle dashed line of PDF.
                if (this.product.TitleOnSpine)
                {
                    // Spine text is added only to a double cover with a non-empty title. Its size
                    // is the smallest positive value among TitleSize, spine width and
                    // TextOnSpineSize. Example: 40, 24 and 0 give 24; if all three are 0 no text
                    // is added.
                    double spineWidth = this.product.GetSpineSizeByNumberOfPages(pages.Count);
                    // isCoverPage == true : cover page
                    // product.IsCoverPageDouble == true : middle dashed line exists. The actuall spine is the middle black space of the line.
                    if (isCoverPage && this.product.IsCoverPageDouble && this.orderLine.PhotoBookTitle.HasContent())
                    {
                        double[] arSpineWithPriority = 
                        { 
                            this.product.TitleSize, // if 'title size' is defined and not set spine width, possible overlap occurrs
                            spineWidth, // 'spine width' is this.product.GetSpineWidthByNumberOfPage(pageCount).
                            this.product.TextOnSpineSize
                        };
                        double[] arSpineSize = arSpineWithPriority.Where(x => x > 0).ToArray<double>();

                        double spineTextSize = 0;
                        if (arSpineSize.Length > 0)    
                            spineTextSize = arSpineSize.Min();

                        if (spineTextSize > 0)
                        {
                            // The box is as long as the page is high and centred on the page
                            // midpoint, then turned 90 degrees. Example: page 2000 by 1000 and
                            // size 24 give X 500, Y 488 and width 1000.
                            FlexyText tf = new FlexyText(page)
                            {
                                X = Convert.ToInt32(page.Width/2 - page.Height/2),
                                Y = Convert.ToInt32((page.Height / 2) - (spineTextSize / 2)),
                                Width = page.Height,
                                Height = (int)spineTextSize,
                                Value = this.orderLine.PhotoBookTitle,
                                FontFamily = new System.Windows.Media.FontFamily(this.GetThemeValue(x => x.FontName, DefaultFontFamilyName)),
                                Foreground = this.GetTextBrush(Brushes.Gray),
                                Angle = 90,
                                CanMoveAndResize = false
                            };

                            page.Items.Add(tf);
                        }
                    }
                }

                composition.Pages.Add(page);

                pageIndex++;
            }

            // Only a book with a single cover and single inner pages starts its variable pages on
            // a left page.
            composition.FirstVariablePageIsLeftPage = false;
            if (!this.product.IsCoverPageDouble && !this.product.IsInternalPageDouble)
            {
                composition.FirstVariablePageIsLeftPage = true;
            }

            //set areas with rects for left and right
            FlexyPage firstVariablePage = composition.Pages[1];
            // Left and right layout areas come from Pages[1], so at least two pages must exist;
            // with a cover page, Pages[1] is the first inner page.
            composition.LeftPageLayoutArea = this.product.GetLeftPageLayoutArea(firstVariablePage.LayoutArea);
            composition.RightPageLayoutArea = this.product.GetRightPageLayoutArea(firstVariablePage.LayoutArea);
            composition.SafeSize = this.product.SafeMargin;
            // The barcode area's left edge is moved past the left margin and the cover flip; its
            // top is moved down by the top margin.
            composition.BarcodeAreaRect = new Rect(this.product.BarcodeAreaLeft + this.product.MarginLeft + this.product.CoverFlipSize,
                this.product.BarcodeAreaTop + this.product.MarginTop,
                this.product.BarcodeAreaWidth, this.product.BarcodeAreaHeight);

            // Runs after every area and size above is set, because it works from those values.
            composition.UpdateLayoutArea();

            // Backgrounds are added to the finished pages before the composition is serialized
            // onto the order line.
            DalvoVikHelper.AddBackgrounds(this.orderLine, composition.Pages);
            this.orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }

        private void AddImage(OrderLineImage image, Canvas canvas, Rect destinationRect, double angle = 0)
        {
            var rect = destinationRect;
            // In Manual mode images carry no ref id, except the cover image, which keeps its id on
            // its first placement.
            string flexyImageRefId = image.OrderLine.CompositionCreationMode == CompositionCreationMode.Manual ? string.Empty : image.FlexyImageRefId;
            if (image.FlexyImageRefId == this.coverImageFlexyRefId)
            {
                flexyImageRefId = image.FlexyImageRefId;
                this.coverImageFlexyRefId = null;
            }

            // Each placed image gets a fresh item id; Tag keeps the image's FinalSize, and
            // UniformToFill is used whatever the product's stretch mode.
            var control = new PageImageControl
            {

                ItemId = Guid.NewGuid().ToString(),
                ImageRefId = flexyImageRefId,
                PageImageSource = PageImageSource.Default,
                Stretch = System.Windows.Media.Stretch.UniformToFill,
                Width = rect.Width,
                Height = rect.Height,
                Tag = image.FinalSize,
                Angle = angle
            };

            Canvas.SetTop(control, rect.Y);
            Canvas.SetLeft(control, rect.X);
            canvas.Children.Add(control);

            // A positive theme border adds a stroked Rectangle of the same rect on top of the
            // image; it exists only on the canvas, because OnExecute turns only PageImageControls
            // into Flexy items.
            var bw = GetThemeValue(x => x.BorderWidth, MeasureUtils.ConvertMmToPx(0));
            if (bw > 0)
            {
                var borderRect = new Rectangle
                {
                    Width = rect.Width,
                    Height = rect.Height,
                    Stroke = this.GetBorderBrush(Brushes.White),
                    StrokeThickness = bw
                };

                Canvas.SetTop(borderRect, rect.Y);
                Canvas.SetLeft(borderRect, rect.X);

                canvas.Children.Add(borderRect);
            }
        }

        private void AddImages(TemplatePage tPage, Queue<OrderLineImage> queue, int noOfImages, Canvas canvas, Rect pageRect)
        {
            var layoutProvider = tPage.LayoutsProvider;

            // The single-image path needs three things: exactly one image, a product minimum of
            // one photo per page, and at least one 1-image layout in the template page's group.
            // Anything else goes to the shuffle path.
            bool hasPrebuild1ImageLayouts = this.product.MinNumberOfPhotosPerPage == 1 && layoutProvider.GetLayoutsByNoOfImages(tPage.GetLayoutGroupId(), 1).Count > 0;
            if (noOfImages == 1 && hasPrebuild1ImageLayouts)
            {
                var queueImage = queue.FirstOrDefault();
                if (queueImage != null)
                {
                    if (this.product.QuickBookStyle == QuickBookStyle.Simple)
                    {
                        Rect rectForImage;
                        if (this.product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.Uniform)
                        {
                            // Uniform stretch: the rect takes the image's aspect ratio inside the
                            // template layout area.
                            rectForImage = SizeUtils.GetInnerRect(tPage.LayoutArea.ToWindowsRect(), queueImage.FinalSize);
                            this.AddImage(queue.Dequeue(), canvas, rectForImage);
                        }
                        else
                        {
                            rectForImage = tPage.LayoutArea.ToWindowsRect();
                            // The padded rect is the layout area minus the four page paddings;
                            // GetInnerRect then fits its size into the full layout area.
                            Rect paddingRect = rectForImage;
                            paddingRect.X += this.product.PagePaddingLeft;
                            paddingRect.Y += this.product.PagePaddingTop;
                            paddingRect.Width -= this.product.PagePaddingLeft + this.product.PagePaddingRight;
                            paddingRect.Height -= this.product.PagePaddingTop + this.product.PagePaddingBottom;
                            rectForImage = SizeUtils.GetInnerRect(rectForImage, paddingRect.Size);
                            // If the fitted rect is more than 5 units from square and its
                            // orientation differs from the photo's, the rect is rebuilt from the
                            // photo's own aspect. A near-square rect is kept as it is.
                            if (Math.Abs(rectForImage.Size.Width - rectForImage.Size.Height) > 5)
                            {
                                if (!SizeUtils.HaveSameOrientations(rectForImage.Size, queueImage.FinalSize))
                                {
                                    rectForImage = SizeUtils.GetInnerRect(tPage.LayoutArea.ToWindowsRect(), queueImage.FinalSize);
                                }
                            }

                            this.AddImage(queue.Dequeue(), canvas, rectForImage);
                        }
                    }
                    else
                    {
                        // Non-Simple styles fit the photo's aspect, then shrink by 5% on each
                        // side. Example: 1000 by 800 at (0,0) becomes 900 by 720 at (50,40).
                        double padding = 0.05;
                        var imageRect = SizeUtils.GetInnerRect(tPage.LayoutArea.ToWindowsRect(), queueImage.FinalSize);
                        imageRect.Inflate(imageRect.Width * -padding, imageRect.Height * -padding);
                        this.AddImage(queue.Dequeue(), canvas, imageRect);
                    }
                }
            }
            // Shuffle-mode
            else
            {
                Queue<OrderLineImage> horizontalImagesQueue = new Queue<OrderLineImage>();
                Queue<OrderLineImage> verticalImagesQueue = new Queue<OrderLineImage>();
                // Takes at most noOfImages images from the shared queue and sorts them by
                // orientation. Null entries are still removed from the queue but are not placed.
                for (int i = 0; i < noOfImages; i++)
                {
                    if (queue.Count > 0)
                    {
                        var queueImage = queue.Dequeue();
                        if (queueImage != null)
                        {
                            if (queueImage.IsVertical)
                            {
                                verticalImagesQueue.Enqueue(queueImage);
                            }
                            else
                            {
                                horizontalImagesQueue.Enqueue(queueImage);
                            }
                        }
                    }
                }

                // Prebuilt template layouts are tried first; only when none fits does the layout
                // calculator lay out the images, verticals first, and a null result becomes an
                // empty list.
                var imageRects = this.GetImageRectsPerPage(tPage, pageRect.Width, pageRect.Height, horizontalImagesQueue.Count, verticalImagesQueue.Count);
                if (imageRects.Count == 0)
                {
                    imageRects = this.GetImageRectsPerPageUsingLayoutCalculator(verticalImagesQueue.Union(horizontalImagesQueue).ToList(), tPage.LayoutArea.ToWindowsRect()) ?? new List<ImageRect>();
                }

                foreach (var imageRect in imageRects)
                {
                    var rect = imageRect.Rect;
                    // A landscape or square rect takes a horizontal image while any remain, and
                    // any rect falls back to horizontals once verticals run out. Rects with no
                    // image left stay empty, and images left over once the rects run out are not
                    // placed.
                    var imagesQueue = (rect.Width >= rect.Height && horizontalImagesQueue.Count > 0) || verticalImagesQueue.Count == 0 ? horizontalImagesQueue : verticalImagesQueue;
                    if (imagesQueue.Count > 0)
                    {
                        this.AddImage(imagesQueue.Dequeue(), canvas, rect, imageRect.Angle);
                    }
                }
            }
        }

        /// <summary>
        /// A layout slot: where an image goes on the canvas and the angle carried into its
        /// FlexyImage.
        /// </summary>
        private struct ImageRect
        {
            public Rect Rect;
            public double Angle;
        }

        private void AddPages(ICollection<Canvas> pages, Queue<OrderLineImage> queue)
        {
            // Works out the target page count. Example: 21 ordered pages with a cover give 20,
            // which is clamped to the product's minimum and maximum and made even for single inner
            // pages. A single cover then adds 1.
            int numberOfPages = this.orderLine.QuickBookNumberOfPages;

            if (this.product.HasCoverPage)
            {
                numberOfPages = this.orderLine.QuickBookNumberOfPages - 1;
            }

            numberOfPages = Math.Max(numberOfPages, this.product.MinNumberOfPages);
            numberOfPages = Math.Min(numberOfPages, this.product.MaxNumberOfPages);
            if (!this.product.IsInternalPageDouble)
            {
                if (numberOfPages % 2 != 0)
                {
                    numberOfPages++;
                }
            }

            if (this.product.HasCoverPage)
            {
                if (!this.product.IsCoverPageDouble)
                {
                    numberOfPages++;
                }

                // A single cover with single inner pages in Simple style uses one page per queued
                // image, made odd. Example: 7 images stay 7 and 8 images become 9.
                if (!this.product.IsCoverPageDouble && !this.product.IsInternalPageDouble && this.product.QuickBookStyle == QuickBookStyle.Simple)
                {
                    numberOfPages = queue.Count;
                    if (numberOfPages % 2 == 0)
                    {
                        numberOfPages++;
                    }
                }
            }

            // With one photo per page each image gets its own canvas whatever the target count;
            // otherwise CreateGroups splits the images into at most numberOfPages groups.
            int noOfPhotosPerPage = this.product.ComputedMaxNumberOfPhotosPerPage;
            if (noOfPhotosPerPage == 1)
            {
                foreach (var photo in queue.ToList())
                {
                    // Every inner page uses the template page at position 1 of 10 for its layouts,
                    // whatever its real position.
                    var tPage = this.orderLine.Product.GetTemplatePageByPosition(1, 10);

                    var pageCanvas = this.CreatePageCanvas();
                    pages.Add(pageCanvas);

                    Queue<OrderLineImage> pageQueue = new Queue<OrderLineImage>();
                    pageQueue.Enqueue(photo);

                    this.AddImages(tPage, pageQueue, pageQueue.Count, pageCanvas, new Rect(0, 0, pageCanvas.Width, pageCanvas.Height));
                }
            }
            else
            {
                var groups = this.CreateGroups(queue.ToList(), numberOfPages, this.product.ComputedMinNumberOfPhotosPerPage, noOfPhotosPerPage);
                foreach (var group in groups)
                {
                    var tPage = this.orderLine.Product.GetTemplatePageByPosition(1, 10);

                    var pageCanvas = this.CreatePageCanvas();
                    pages.Add(pageCanvas);

                    var pageQueue = new Queue<OrderLineImage>();
                    foreach (var groupItem in group)
                    {
                        pageQueue.Enqueue(groupItem.Item);
                    }

                    this.AddImages(tPage, pageQueue, pageQueue.Count, pageCanvas, new Rect(0, 0, pageCanvas.Width, pageCanvas.Height));
                }
            }

            // Pads with empty canvases up to the target. The list holds only inner canvases here;
            // a cover canvas is inserted later by OnExecute.
            while (pages.Count < numberOfPages)
            {
                var pageCanvas = this.CreatePageCanvas();
                pages.Add(pageCanvas);                
            }
        }

        private void AddSpineText(Canvas canvas, string text)
        {
            Grid grid = new Grid()
            {
                Width = canvas.Width,
                Height = canvas.Height
            };

            TextBlock t = new TextBlock()
            {
                Text = this.orderLine.PhotoBookTitle,
                FontFamily = new System.Windows.Media.FontFamily(this.GetThemeValue(x => x.FontName, DefaultFontFamilyName)),
                Foreground = this.GetTextBrush(Brushes.Black),
                FontSize = 12,
                TextAlignment = System.Windows.TextAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                RenderTransform = new System.Windows.Media.RotateTransform(90)
            };

            grid.Children.Add(t);
            Canvas.SetTop(grid, 0);
            Canvas.SetLeft(grid, 0);

            canvas.Children.Add(grid);
        }

        private Canvas CreateCoverPageCanvas(int numberOfPages)
        {
            // The cover is sized from position 0 and the total page count passed in.
            var size = this.product.GetPageSizeByPagePosition(0, numberOfPages);
            return new Canvas() { Width = size.Width, Height = size.Height };
        }

        /// <summary>
        /// Wraps each non-null image with its DateTaken and leaves the split into groups, bounded
        /// by the group count and the per-page minimum and maximum, to CreateGroupsByDateTime.
        /// </summary>
        private List<List<CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>>> CreateGroups(List<OrderLineImage> images, int maxNoOfGroups, int minNoOfItemsPerPage, int maxNoOfItemsPerPage)
        {
            List<CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>> items = new List<CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>>();
            foreach (var image in images)
            {
                if (image != null)
                {
                    items.Add(new CreateGroupsByDateTime.GroupableByDateTime<OrderLineImage>(image, image.DateTaken));
                }
            }

            return CreateGroupsByDateTime.Execute(items, maxNoOfGroups, minNoOfItemsPerPage, maxNoOfItemsPerPage);
        }

        private Canvas CreatePageCanvas()
        {
            // Every inner canvas has the size of page position 1.
            var size = this.product.GetPageSizeByPagePosition(1);
            return new Canvas() { Width = size.Width, Height = size.Height };
        }

        /// <summary>
        /// Returns the default when there is no background; otherwise whatever getValue returns.
        /// </summary>
        private T GetBackgroundValue<T>(Func<ProductBackground, T> getValue, ProductBackground background, T defaultValue)
        {
            if (background != null)
            {
                return getValue(background);
            }

            return defaultValue;
        }

        private Brush GetBorderBrush(Brush defaultValue)
        {
            // The colour comes from the order line's default background's BorderColor, with
            // defaultValue passed on to GetBrush as the fallback.
            return this.GetBackgroundValue(x => x.GetBrush(x.BorderColor, defaultValue), this.orderLine.DefaultBackground, defaultValue);
        }

        private Rect GetCoverImageRect(Rect pageRect)
        {
            var values = new[] { this.product.CoverImageWidth, this.product.CoverImageHeight };
            // An explicit cover image rect is used only when both width and height are positive,
            // offset from the boundary's origin.
            if (values.All(x => x > 0))
            {
                return new Rect(pageRect.X + this.product.CoverImageX, pageRect.Y + this.product.CoverImageY, this.product.CoverImageWidth, this.product.CoverImageHeight);
            }

            // The fallback is centred, with 1/1.8 of the width and half the height. Example: 1800
            // by 1200 at (0,0) gives a rect of 1000 by 600 at (400,300).
            var w = pageRect.Width / 1.80;
            var h = pageRect.Height / 2;

            var rect = new Rect(pageRect.X + pageRect.Width / 2 - w / 2, pageRect.Y + pageRect.Height / 2 - h / 2, w, h);
            return rect;
        }

        private Canvas GetCoverPageCanvas(ICollection<Canvas> pages, OrderLineImage image)
        {
            var canvas = this.CreateCoverPageCanvas(pages.Count + 1);

            Rect boundary;
            // On a double cover the front panel is the right-hand part of the canvas: its width is
            // one inner page, or half of an inner spread, inside the inset and flip. Example:
            // canvas 4000, inset 20, single inner page 1900 and flip 0 give leftOffset 2080 and
            // boundary width 1900.
            if (this.product.IsCoverPageDouble)
            {
                double leftOffset = 0;
                double inset = this.product.AdditionalCoverSize;

                var internalSize = this.GetInternalPageSize();
                var internalPageWidth = internalSize.Width;

                if (this.product.IsInternalPageDouble)
                {
                    // halfway back
                    leftOffset = canvas.Width - inset - internalPageWidth / 2;
                }
                else
                {
                    // begin of last page
                    leftOffset = canvas.Width - inset - (internalPageWidth);
                }

                leftOffset -= this.product.CoverFlipSize;
                boundary = new Rect(leftOffset, inset, canvas.Width - leftOffset - inset - this.product.CoverFlipSize, canvas.Height - inset * 2);
                // Right-to-left books move the front panel to the left edge and keep its width.
                if (this.orderLine.IsRightToLeftCulture)
                {
                    boundary.X = 0;
                }
            }
            else
            {
                boundary = new Rect(0, 0, canvas.Width, canvas.Height);
            }

            var imageRect = this.GetCoverImageRect(boundary);
            // Simple style fits the cover rect to the image's aspect ratio.
            if (this.product.QuickBookStyle == QuickBookStyle.Simple)
            {
                imageRect = SizeUtils.GetInnerRect(imageRect, new System.Windows.Size(image.FinalSize.Width, image.FinalSize.Height));
            }

            // The smaller of the gap left of the image and the gap right of it, less
            // AdditionalCoverSize. The title rect is widened by this amount on both sides so it
            // stays centred under the image.
            var snapWidth = Math.Min(imageRect.X - boundary.X, canvas.Width - imageRect.X - imageRect.Width - this.product.AdditionalCoverSize);
            this.AddImage(image, canvas, imageRect);

            if (this.orderLine.PhotoBookTitle.HasContent())
            {
                // The title starts 10 mm below the image, and its height is boundary.Height minus
                // that top minus 5. When that height is not positive, no title is added.
                var titleTop = imageRect.Y + imageRect.Height + MeasureUtils.ConvertMmToPx(10);
                var titleBottomMargin = 5;
                var titleBoundary = boundary.Height - titleTop - titleBottomMargin;
                if (titleBoundary > 0)
                {
                    Rect titleRect = new Rect(imageRect.X - snapWidth, titleTop, imageRect.Width + snapWidth + snapWidth, titleBoundary);

                    var defaultFontFamilyName = this.GetThemeValue(x => x.FontName, DefaultFontFamilyName) ?? DefaultFontFamilyName;
                    TextBlock t = new TextBlock
                    {
                        Text = this.orderLine.PhotoBookTitle,
                        FontFamily = new System.Windows.Media.FontFamily(defaultFontFamilyName),
                        Foreground = this.GetTextBrush(Brushes.Black),
                        FontSize = this.product.TitleSize,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        Width = titleRect.Width,
                        Height = titleRect.Height,
                        TextWrapping = TextWrapping.Wrap
                    };

                    Canvas.SetTop(t, titleRect.Y);
                    Canvas.SetLeft(t, titleRect.X);

                    canvas.Children.Add(t);
                }
            }

            return canvas;
        }

        private string GetFileNameByPagePosition(int position)
        {
            return string.Format("Page-{0:000}.jpg", position + 1);
        }

        private List<ImageRect> GetImageRectsPerPage(TemplatePage tPage, double pageWidth, double pageHeight, int noOfHorizontals, int noOfVerticals)
        {
            // Looks first for a layout with the exact horizontal and vertical counts, then for any
            // layout with total + delta images, for delta from 0 up to the product's maximum.
            // Example: 2 horizontals and 1 vertical with no exact match try 3, 4 and so on.
            var layoutProvider = tPage.LayoutsProvider;

            var imageRects = new List<ImageRect>();
            var layouts = layoutProvider.GetPageLayoutsByNoOfImages(tPage.GetLayoutGroupId(), noOfHorizontals, noOfVerticals);
            int delta;
            for (delta = 0; layouts.Count == 0 && delta <= this.product.ComputedMaxNumberOfPhotosPerPage; delta++)
            {
                layouts = layoutProvider.GetLayoutsByNoOfImages(tPage.GetLayoutGroupId(), (noOfHorizontals + noOfVerticals) + delta);
            }

            FlexyPageLayout layout = null;

            layout = layouts.FirstOrDefault();
            if (layout != null)
            {
                // Only the first matching layout is used. Its FlexyImage items, laid out for the
                // template's area, give the rects and angles.
                var items = layout.GetContent(tPage.LayoutArea).OfType<FlexyImage>();
                foreach (var item in items)
                {
                    var x = item.X;
                    var y = item.Y;
                    var w = item.Width;
                    var h = item.Height;
                    var rect = new Rect(x, y, w, h);
                    ImageRect ir = new ImageRect();
                    ir.Rect = rect;
                    ir.Angle = item.Angle;

                    imageRects.Add(ir);
                }
            }

            return imageRects;
        }

        private List<ImageRect> GetImageRectsPerPageUsingLayoutCalculator(List<OrderLineImage> images, Rect layoutArea)
        {
            var imageRects = new List<ImageRect>();
            var layoutPhotos = new List<LayoutPhoto>();
            foreach (var image in images)
            {
                layoutPhotos.Add(new LayoutPhoto { Width = image.FinalSize.Width, Height = image.FinalSize.Height });
            }

            // The smallest image the calculator may make is 1/60 of the area's shorter side.
            // Example: 1200 by 900 gives 15.
            var minLayoutSize = Math.Min(layoutArea.Width, layoutArea.Height);
            var minImageSize = minLayoutSize / 60;
            var layouts = LayoutCalculator.CalculateLayouts(layoutPhotos, layoutArea, minImageSize);
            // Returns null when the calculator finds no layout; the first layout found is used as
            // it is, with angle 0.
            var result = layouts.FirstOrDefault();
            if (result == null)
            {
                return null;
            }

            foreach (var rect in result.Rects)
            {
                ImageRect ir = new ImageRect();
                ir.Rect = rect;
                ir.Angle = 0;
                imageRects.Add(ir);
            }

            return imageRects;
        }

        private System.Windows.Size GetInternalPageSize()
        {
            // Page position 1 is the inner page size that the double cover's front panel is
            // measured against.
            return this.product.GetPageSizeByPagePosition(1);
        }

        private Brush GetTextBrush(Brush defaultValue)
        {
            // Same lookup as the border brush, but with the background's TextColor.
            return this.GetBackgroundValue(x => x.GetBrush(x.TextColor, defaultValue), this.orderLine.DefaultBackground, defaultValue);
        }

        private T GetThemeValue<T>(Func<QuickBookTheme, T> getValue, T defaultValue)
        {
            // A theme that leaves the value unset (a null font name) gets the default too.
            if (this.orderLine.QuickBookTheme != null)
            {
                // For value types such as BorderWidth the null check always passes, so a theme's 0
                // is returned rather than the default.
                T value = getValue(this.orderLine.QuickBookTheme);
                if (value != null)
                    return value;
            }

            return defaultValue;
        }

        private void PrepareWithModel()
        {
            var data = this.orderLine.QuickBookTheme.Model;
            // The model XML gives the pages and slots, so the page-count, RTL and cover-removal
            // rules of the canvas path do not apply; only the product's settings are copied onto
            // the composition.
            var composition = new FlexyComposition(XElement.Parse(data));
            composition.MinNoOfPages = this.product.MinNumberOfPages;
            composition.MaxNoOfPages = this.product.MaxNumberOfPages;
            composition.DefaultLayoutProvider = this.product.GetFlexyLayoutsProvider();
            composition.VariablePagesRemainder = this.product.IsCoverPageDouble ? 0 : 1;
            composition.DefaultUniformToFill = this.product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.UniformToFill;
            composition.ImageProvider = new FlexyDiLandImageProvider(null);

            // Images are matched to slots in ascending position order; the first one is marked as
            // the cover image for the ref-id rule.
            var sortedImages = this.images.OrderBy(x => x.Position).ToList();
            var coverImage = sortedImages.First();
            this.coverImageFlexyRefId = coverImage.FlexyImageRefId;

            // Foreach selected photo in Photobook, add photo in page
            Queue<OrderLineImage> queue = new Queue<OrderLineImage>(sortedImages);
            foreach (var page in composition.Pages)
            {
                foreach (var flexyPageItem in page.Items.OfType<FlexyImage>())
                {
                    if (flexyPageItem.ImageSource == FlexyImageSource.FilePath)
                    {
                        // Each file-path slot is cleared first, so slots left over after the
                        // images run out stay empty. Images beyond the number of slots are not
                        // placed.
                        flexyPageItem.ImageRefId = string.Empty;
                        if (queue.Count > 0)
                        {
                            var image = queue.Dequeue();
                            // Same ref-id rule as AddImage: empty in Manual mode, except the first
                            // placement of the cover image.
                            string flexyImageRefId = image.OrderLine.CompositionCreationMode == CompositionCreationMode.Manual ? string.Empty : image.FlexyImageRefId;
                            if (image.FlexyImageRefId == this.coverImageFlexyRefId)
                            {
                                flexyImageRefId = image.FlexyImageRefId;
                                this.coverImageFlexyRefId = null;
                            }
                            flexyPageItem.ImageRefId = flexyImageRefId;
                        }
                    }
                }
            }

            // PrepareForModelUsage runs before UpdateLayoutArea, and both run before the
            // backgrounds are added and the composition is serialized.
            composition.PrepareForModelUsage();
            composition.UpdateLayoutArea();
            DalvoVikHelper.AddBackgrounds(this.orderLine, composition.Pages);
            this.orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }
    }
}
