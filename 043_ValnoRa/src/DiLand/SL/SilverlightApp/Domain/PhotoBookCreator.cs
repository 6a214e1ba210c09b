/*
 * Builds a photo book as a FlexyComposition, creating pages in order from the product's templates.
 * Page 0 gets a centred cover photo with the order's title below it. Each later page gets a layout
 * chosen by image count and filled from a working copy of the photo list that shrinks as photos
 * are placed. The style decides between one locked image per page and image counts sized from
 * photo groups. When all pages exist, Simple books may have images stretched to the product
 * margins, and backgrounds are added last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using System.Windows.Media;
using System.Windows;
using ValnoRa.DiLand.SL.ServerInterface;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    class PhotoBookCreator
    {
        public static FlexyComposition Get(Product product, CompositionOrderItem orderItem, List<PhotoItem> photos, List<TemplatePage> tPages, PhotoItem cover, QuickBookStyle style)
        {
            // Photos are placed in Position, then Name, order; attachedPhotos is the copy that
            // pages take photos from.
            List<PhotoItem> originalpPhotos = photos.OrderBy(x => x.Position).ThenBy(x => x.Name).ToList();
            List<PhotoItem> attachedPhotos = new List<PhotoItem>(originalpPhotos);
            
            // The book has twice NumberOfPages pages, e.g. 12 gives indices 0 to 23 with 0 as the
            // cover; the total goes with each index to the template lookup.
            int noOfPages = orderItem.NumberOfPages * 2;

            FlexyComposition composition = new FlexyComposition()
            {
                DefaultLayoutProvider = product.GetFlexyLayoutsProvider(),
                ImageProvider = new MyFlexyImageProvider(null),
                FontProvider = new MyFlexyFontProvider(null),
                DefaultUniformToFill = (product.FlexyImageStretchMode == FlexyImageStretchMode.UniformToFill),
            };

            // These flags go onto every placed image, the cover included.
            bool imageCanDelete = true;
            bool imageCanMoveAndResize = true;

            // Simple locks images in place and puts one photo on every non-cover page.
            if (style == QuickBookStyle.Simple)
                imageCanDelete = imageCanMoveAndResize = false;

            for (int i = 0; i < noOfPages; i++)
            {
                var template = product.GetTemplatePageByPosition(i, noOfPages);

                FlexyPage page = new FlexyPage(composition)
                {
                    Width = template.Width,
                    Height = template.Height,
                    MemberOfVariablePages = style != QuickBookStyle.Simple && template.IsVariable,
                    LayoutGroup = template.GetLayoutGroupId(),

                    IsAutoLayoutApplied = true,
                    LayoutArea = template.LayoutArea,
                    BackgroundArea = template.BackgroundArea,
                };

                int col = 1;
                if (i == 0)
                {
                    // An explicit cover wins, otherwise the first photo in order is used, and
                    // First throws if the list is empty. Remove keeps it from being placed again;
                    // a cover not in the list leaves the list unchanged.
                    PhotoItem photo = cover ?? attachedPhotos.First();
                    attachedPhotos.Remove(photo);

                    FlexyRect pageRect = new FlexyRect(0, 0, template.Width, template.Height);
                    // On an 1800 by 1200 page the cover image is 1000 by 600 at (400, 300).
                    FlexyRect rect = GetCoverImageRect(pageRect);
                    var image = new FlexyImage(page)
                    {
                        X = rect.X, Y = rect.Y, Width = rect.Width, Height = rect.Height,
                        ImageRefId = photo.FlexyImageRefId,
                        ImageSource = FlexyImageSource.UserImage,
                        CanDelete = imageCanDelete, CanMoveAndResize = imageCanMoveAndResize,
                    };
                    page.Items.Add(image);

                    // The title band starts 100 below the image: in the example top is 1000, the
                    // band is 200 high and the text gets (200 / 3) * 2 = 132.
                    int top = rect.Y + rect.Height + 100;
                    FlexyRect titleRect = new FlexyRect(pageRect.X, top, pageRect.Width, pageRect.Height - top);
                    string fontName = "Arial";
                    FlexyText text = new FlexyText(page)
                    {
                        Value = orderItem.PhotoBookTitle,
                        FontFamily = new FontFamily(fontName), Foreground = Brushes.Black,
                        Width = titleRect.Width, Height = (titleRect.Height / 3) * 2, X = titleRect.X, Y = titleRect.Y
                    };
                    page.Items.Add(text);
                }
                else
                {
                    if (style == QuickBookStyle.Simple)
                    {
                        col = 1;
                    }
                    else
                    {
                        // Pages are added at the end of each pass, so Pages.Count equals i and
                        // pagesLeft includes the current page, e.g. index 5 of 24 leaves 19.
                        int pagesLeft = noOfPages - composition.Pages.Count;

                        var q = FlexyCompositionCreator.CreateGroups(attachedPhotos, pagesLeft, 9);
                        if (q != null && q.Count > 0)
                        {   
                            // The first group's size becomes this page's image count; with no
                            // groups col stays 1.
                            col = q.First().Count;
                        }
                    }

                    ICollection<FlexyPageLayout> pageLayouts = null;
                    // Raises col until the provider has a layout for that many images, up to 20;
                    // if none is found the page is added without images.
                    do
                    {
                        pageLayouts = template.LayoutsProvider.GetLayoutsByNoOfImages(template.GetLayoutGroupId(), col);
                        if (pageLayouts != null && pageLayouts.Count > 0)
                            break;

                        col++;
                    } while (col <= 20);

                    if (pageLayouts != null && pageLayouts.Count > 0)
                    {
                        // Each layout is scored by the area of the box enclosing all its images
                        // within this page's LayoutArea, so layouts covering more of the page rank
                        // first.
                        var q1 = pageLayouts.OrderByDescending(x =>
                        {
                            double globalArea = 0, minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue,
                                   maxY = double.MinValue;
                            foreach (FlexyImage image in x.GetContent(page.LayoutArea).OfType<FlexyImage>())
                            {
                                globalArea += image.Width * image.Height;
                                minX = Math.Min(minX, image.X);
                                minY = Math.Min(minY, image.Y);
                                maxX = Math.Max(maxX, image.X + image.Width);
                                maxY = Math.Max(maxY, image.Y + image.Height);
                            }

                            globalArea = (maxX - minX) * (maxY - minY);

                            return globalArea;
                        });

                        // Orders the top two by random GUID and takes the first, so the page gets
                        // either of the two best-scoring layouts; a single candidate is always
                        // chosen.
                        var q2 = q1.Take(2).OrderBy(x => Guid.NewGuid().ToString());
                        FlexyPageLayout l1 = q2.First();

                        FlexyCompositionCreator.AddImages(page, attachedPhotos, l1, imageCanDelete, imageCanMoveAndResize);
                    }
                }

                composition.Pages.Add(page);
            }

            // For Simple books with Original stretch, each image on non-cover pages fills the
            // product size minus its margins, converted from mm with 300 as the resolution, and
            // sits at the top-left margin.
            if (style == QuickBookStyle.Simple)
            {
                if (product.FlexyImageStretchMode == FlexyImageStretchMode.Original)
                {
                    foreach (var page in composition.Pages.Skip(1))
                        foreach (var image in page.Items.OfType<FlexyImage>())
                        {
                            int bottom = ValnoRa.Base.Utils.MeasureUtils.ConvertMmToPixel(product.MarginBottomInMm, 300);
                            int left = ValnoRa.Base.Utils.MeasureUtils.ConvertMmToPixel(product.MarginLeftInMm, 300);
                            int top = ValnoRa.Base.Utils.MeasureUtils.ConvertMmToPixel(product.MarginTopInMm, 300);
                            int right = ValnoRa.Base.Utils.MeasureUtils.ConvertMmToPixel(product.MarginRightInMm, 300);
                            image.Width = product.Width - right - left;
                            image.Height = product.Height - bottom - top;

                            image.X = left;
                            image.Y = top;
                        }
                }
            }

            // Backgrounds are added only once every page is in the composition.
            FlexyCompositionCreator.AddBackgrounds(orderItem, composition.Pages);
            
            return composition;
        }

        /// <summary>
        /// Convert.ToInt32 rounds the width to the nearest integer, while the integer halvings
        /// truncate.
        /// </summary>
        private static FlexyRect GetCoverImageRect(FlexyRect pageRect)
        {
            int w = Convert.ToInt32(pageRect.Width / 1.8);
            int h = pageRect.Height/2;
            return new FlexyRect(pageRect.X + pageRect.Width/2 - w/2, pageRect.Y + pageRect.Height/2 - h/2, w, h);
        }
    }
}
