/*
 * Fills an order's lines with pages for a product by choosing page templates and assigning the
 * supplied images, running as a worker thread. When the template type is photoalbum, images are
 * sorted by orientation and templates are matched greedily against an orientation string.
 * Otherwise TrySolve runs a backtracking search over the pages, choosing an image count and a
 * template for each. noOfAvailableErrors is a budget of allowed orientation mismatches that DoWork
 * raises step by step and FindPageTemplateId spends. On success DoWork rebuilds the order lines,
 * places images and default texts with AddImagesToPage and AddTextsToPage, and saves the order.
 */
using System;
using System.Collections;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using ValnoRa.Extensions.Atalasoft.DotImage;

namespace ValnoRa.DiLand.Domain
{
	public class PrepareCompositionWorkerThread : WorkerThread
	{
        /// <summary>
        /// Auto writes image file names and angles into page slots; Manual creates the slots
        /// without them.
        /// </summary>
        public enum CompositionPreparationMode { Auto, Manual }

        /// <summary>
        /// Holds the search state for one page during TrySolve: the chosen template, any fixed
        /// template, a queue of image counts still to try, and Passed, which marks that this page's
        /// options were set up on the current visit.
        /// </summary>
        private class PageInfo
        {
            private string pageTemplateId = string.Empty;
            private Page page = null;
            private string fixedPageTemplateId = string.Empty;
            private ArrayList noOfImages = new ArrayList();
            private bool passed = false;

            public PageInfo(Page page)
		    {
                this.page = page;
            }

            public string PageTemplateId
            {
                get { return pageTemplateId; }
                set { pageTemplateId = value; }
            }

            public Page Page
            {
                get { return page; }
            }

            public string FixedPageTemplateId
            {
                get { return fixedPageTemplateId; }
                set { fixedPageTemplateId = value; }
            }

            public ArrayList NoOfImages
            {
                get { return noOfImages; }
            }

            /// <summary>
            /// Dequeues the next candidate count from the front. An empty queue gives 0, which
            /// TrySolve skips.
            /// </summary>
            public int PopNoOfImages()
            {
                int result = 0;
                if (noOfImages.Count > 0)
                {
                    result = Convert.ToInt32(noOfImages[0]);
                    noOfImages.RemoveAt(0);
                }
                return result;
            }

            public bool Passed
            {
                get { return passed; }
                set { passed = value; }
            }

            /// <summary>
            /// Called when the search backs up past this page, so a later visit rebuilds its
            /// candidate counts from the placed-image total at that time. The chosen template id is
            /// left as it is and is overwritten when the page is solved again.
            /// </summary>
            public void Reset()
            {
                passed = false;
                noOfImages.Clear();
            }

            /// <summary>
            /// Each count is followed by a comma, so [2, 3] gives "2,3,".
            /// </summary>
            public string GetNoOfImagesAsString()
            {
                string result = string.Empty;
                foreach (int i in noOfImages)
                {
                    result += i.ToString() + ",";
                }
                return result;
            }
        }

        private readonly Product product = null;
        private readonly Order order = null;
        private readonly CompositionPreparationMode preparationMode = CompositionPreparationMode.Auto;
        private readonly string fixedPageTemplateId = null;
        private readonly ArrayList images = null;
        private readonly int noOfPages = 0;
        private readonly ArrayList allNoOfImagesPerPage = null;
        private readonly int minNoOfImages = 0;
        private readonly int maxNoOfImages = 0;
        /// <summary>
        /// Rebuilt by every TrySolve call; after a successful solve DoWork reads the PageTemplateId
        /// of each entry.
        /// </summary>
        private PageInfo[] pages = null;
        /// <summary>
        /// Remaining mismatch budget for the current TrySolve. FindPageTemplateId deducts from it,
        /// and backtracking does not give it back.
        /// </summary>
        private int noOfAvailableErrors = 0;
        private readonly TemplateManager tm = null;
        private readonly Random random = new Random();

        /// <summary>
        /// The images list is copied, so DoWork may reorder it or drop images without changing the
        /// caller's list. tm is set before GetNoOfImagesPerPage, which reads templates through it.
        /// min and max stay 0 when there are no templates.
        /// </summary>
        public PrepareCompositionWorkerThread(Product product, Order order, CompositionPreparationMode preparationMode, string fixedPageTemplateId, ArrayList images, int noOfPages)
        {
            this.product = product;
            this.order = order;
            this.preparationMode = preparationMode;
            this.fixedPageTemplateId = fixedPageTemplateId;
            this.images = new ArrayList(images);
            this.tm = product.GetTemplateManager();
            this.noOfPages = noOfPages;
            this.allNoOfImagesPerPage = GetNoOfImagesPerPage();
            SetMinAndMaxNoOfImages(allNoOfImagesPerPage, ref minNoOfImages, ref maxNoOfImages);
        }

        /// <summary>
        /// Takes from images the first entry whose orientation matches the slot, where both are
        /// wider than tall or both are taller than wide; square images or slots never match this
        /// way. Without a match the first entry is used. The chosen image is removed from the list,
        /// so the caller's page list shrinks per slot, and null comes back only for an empty list.
        /// Example: a 300 by 200 slot with images [portrait, landscape] picks the landscape one.
        /// </summary>
        private ICompositionImage FindImageBySize(ArrayList images, int width, int height)
        {
            ICompositionImage result = null;
            foreach (ICompositionImage image in images)
            {
                if (image.Width > image.Height && width > height)
                {
                    result = image;
                }
                else if (image.Width < image.Height && width < height)
                {
                    result = image;
                }

                if (result != null)
                {
                    break;
                }
            }
            if (result == null && images.Count > 0)
            {
                result = images[0] as ICompositionImage;
            }

            if (result != null)
            {
                images.Remove(result);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns up to noOfPageImages images starting at imageStartIdx, stopping early at the end
        /// of images. A NoImages page gets an empty list.
        /// </summary>
        private ArrayList GetPageImages(PageImagesFillType fillType, int noOfPageImages, int imageStartIdx)
        {
            ArrayList pageImages = new ArrayList();
            if (fillType != PageImagesFillType.NoImages)
            {
                for (int i = 0; i < noOfPageImages; i++)
                {
                    int idx = imageStartIdx + i;
                    if (idx >= images.Count)
                    {
                        break;
                    }
                    pageImages.Add(images[idx]);    
                }
            }
            return pageImages;
        }

        /// <summary>
        /// Adds one OrderPageImage per template slot, even when no image is left for it, in which
        /// case the file name is empty. It returns the number of images the page consumes. That is
        /// the template's count only for Fill pages and 0 otherwise, so a non-Fill page shows
        /// images starting at the same index as the next page.
        /// </summary>
        private int AddImagesToPage(OrderLine page, PageTemplate pageTemplate, int imageStartIdx)
        {
            if (pageTemplate.Images != null)
            {
                PageImagesFillType fillType = page.GetPage().Images;
                int noOfPageImages = pageTemplate.GetNoOfImages();
                ArrayList pageImages = GetPageImages(fillType, noOfPageImages, imageStartIdx);
                
                foreach (PageImage pi in pageTemplate.Images)
                {
                    OrderPageImage opi = new OrderPageImage();
                    opi.PageItemId = pi.ItemId;
                    ICompositionImage image = null;
                    if (pageImages.Count > 0)
                    {
                        image = FindImageBySize(pageImages, pi.Width, pi.Height);
                    }

                    if (image == null)
                    {
                        opi.FileName = string.Empty;
                        opi.Angle = 0;
                    }
                    else if (preparationMode == CompositionPreparationMode.Auto)
                    {
                        opi.FileName = image.FileName;
                        opi.Angle = image.Angle;
                    }
                    page.PageImages.Add(opi);
                }
                
                if (fillType == PageImagesFillType.Fill)
                {
                    return noOfPageImages;
                }
            }
            return 0;
        }

        private void AddTextsToPage(OrderLine page, PageTemplate pageTemplate)
        {
            if (pageTemplate.Texts != null)
            {
                foreach (PageText pt in pageTemplate.Texts)
                {
                    OrderPageText opt = new OrderPageText();
                    opt.PageItemId = pt.ItemId;
                    opt.Content = pt.DefaultText;
                    page.PageTexts.Add(opt);
                }
            }
        }

        /// <summary>
        /// Reorders images in place. Portrait images are emitted as they come. Images that are not
        /// taller than wide are held and emitted in pairs when the second of a pair arrives, and an
        /// unpaired one is moved to the end. Example: o1 v1 o2 v2 o3 becomes v1 o1 o2 v2 o3.
        /// </summary>
        private void SortImagesByOrientation()
        {
            ArrayList sortedImages = new ArrayList();
            ICompositionImage singleImage = null;
            foreach (ICompositionImage image in images)
            {
                bool vertical = image.Height > image.Width;
                if (vertical)
                {   // prendo tutte le v
                    sortedImages.Add(image);
                }
                else
                {   // se incontro la prima o la seconda di una coppia
                    if (singleImage == null)
                    {
                        singleImage = image;
                    }
                    else
                    {   // inserisco la coppia
                        sortedImages.Add(singleImage);
                        sortedImages.Add(image);
                        singleImage = null;
                    }
                }
            }
            if (singleImage != null)
            {
                sortedImages.Add(singleImage);
            }

            images.Clear();
            images.AddRange(sortedImages);
        }

        /// <summary>
        /// Encodes the sorted images as a string of v and o letters. It then repeatedly takes the
        /// first template, in GetPageTemplates order, whose PSImages symbol is a prefix of the
        /// string, and removes that prefix. Matching stops when the string is used up or no symbol
        /// fits, so trailing images may get no page. Example: "vvoo" with symbols "vv" and "oo"
        /// yields two templates.
        /// </summary>
        private void PreparePhotoAlbum()
        {
            string imagesData = ""; // o = orizzontale, v = verticale
            SortImagesByOrientation();

            foreach (ICompositionImage image in images)
            {
                imagesData += (image.Height > image.Width) ? "v" : "o";
            }

            ArrayList selectedTemplates = new ArrayList();
            ArrayList allPageTemplates = tm.GetPageTemplates(order.CompositionStyleName, null);
            do
            {
                bool found = false;
                foreach (PageTemplate page in allPageTemplates)
                {
                    string pageTemplateSymbol = page.PSImages;
                    if (imagesData.StartsWith(pageTemplateSymbol))
                    {
                        imagesData = imagesData.Remove(0, pageTemplateSymbol.Length);
                        selectedTemplates.Add(page);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    break;
                }
            }
            while (imagesData.Length > 0);

            int position = 0;
            XpoHelper.ClearCollection(order.OrderLines);
            foreach (PageTemplate page in selectedTemplates)
            {
                OrderLine ol = new OrderLine();
                ol.Product = product;
                ol.Quantity = 1;
                ol.LocalFileName = "Page" + Convert.ToString(Guid.NewGuid()) + ".jpg";
                ol.OrigFileName = ol.LocalFileName;
                ol.PageTemplateId = page.PageTemplateId;
                ol.Position = position;
                order.OrderLines.Add(ol);

                position++;
                // Page creation stops at 60 lines even if more templates were selected.
                if (order.OrderLines.Count == 60)
                {   // non riesco ad inserire oltre 60 pagine per foto
                    break;
                }
            }

            // Images are then placed in page order from index 0, with each Fill page advancing the
            // index; this path adds no texts.
            int imageStartIdx = 0;
            foreach (OrderLine ol in order.OrderLines)
            {
                PageTemplate pageTemplate = tm.GetPageTemplateById(order.CompositionStyleName, ol.PageTemplateId);
                if (pageTemplate != null)
                {
                    imageStartIdx += AddImagesToPage(ol, pageTemplate, imageStartIdx);
                }
            }
            order.Save();
        }

	    /// <summary>
	    /// Photo albums skip the search. Otherwise each failed TrySolve raises the mismatch budget
	    /// by one. Once the budget equals the image count, the last image is dropped and the budget
	    /// restarts at 0. Example: with 3 images the budgets 0, 1, 2 and 3 are tried, then 2 images
	    /// with 0, 1 and 2, and so on. The loop ends on success or when no images remain, in which
	    /// case the order lines are left as they were.
	    /// </summary>
	    protected override void  DoWork()
	    {
	        try
	        {
                if (tm.Template.PSType == "photoalbum")
                {
                    PreparePhotoAlbum();
                    return;
                }

                bool success = false;
                int noOfErrors = 0;
                while (!success && images.Count > 0)
                {
                    success = TrySolve(noOfErrors);
                    if (success)
                    {   // ho trovato la soluzione, compongo
                        XpoHelper.ClearCollection(order.OrderLines);
                        // Creates one line per page, in page order, using the template TrySolve
                        // picked for it.
                        for (int i = 0; i < noOfPages; i++)
                        {
                            OrderLine ol = new OrderLine();
                            ol.Product = product;
                            ol.Quantity = 1;
                            ol.LocalFileName = "Page" + Convert.ToString(Guid.NewGuid()) + ".jpg";
                            ol.OrigFileName = ol.LocalFileName;
                            ol.PageTemplateId = pages[i].PageTemplateId;
                            ol.Position = i;
                            order.OrderLines.Add(ol);
                        }

                        int imageStartIdx = 0;
                        foreach (OrderLine ol in order.OrderLines)
                        {
                            PageTemplate pageTemplate = tm.GetPageTemplateById(order.CompositionStyleName, ol.PageTemplateId);
                            if (pageTemplate != null)
                            {
                                imageStartIdx += AddImagesToPage(ol, pageTemplate, imageStartIdx);
                                AddTextsToPage(ol, pageTemplate);
                            }
                        }
                        order.Save();
                    }
                    else if (noOfErrors == images.Count)
                    {
                        images.RemoveAt(images.Count - 1);
                        noOfErrors = 0;
                    }
                    else
                    {
                        noOfErrors++;
                    }
                }
            }
            catch
            {
                // Any failure empties the order's lines before rethrowing, so no partial
                // composition is left in the collection.
                XpoHelper.ClearCollection(order.OrderLines);
                throw;
            }
	    }

        /// <summary>
        /// Picks a template in the given group that holds noOfImages images for pageImages. Images
        /// and template slots wider than tall are tallied in the first counter and all others in
        /// the second, so both sides are classified the same way. Templates with equal tallies are
        /// collected, and one of them is picked at random. If none matches exactly and budget
        /// remains, a second pass with useErrors set takes a different route.
        /// </summary>
        private string FindPageTemplateId(int noOfImages, string pageTemplateGroup, ArrayList pageImages, bool useErrors)
        {
            ArrayList templates = tm.GetPageTemplatesByNoOfImages(order.CompositionStyleName, noOfImages, pageTemplateGroup);
            ArrayList goodTemplates = new ArrayList();

            int noOfVerticalImages = 0;
            int noOfHorizontalImages = 0;
            foreach (ICompositionImage image in pageImages)
            {
                if (image.Width > image.Height)
                {
                    noOfVerticalImages++;
                }
                else
                {
                    noOfHorizontalImages++;
                }
            }

            foreach (PageTemplate page in templates)
            {
                int noOfTemplateVerticalImages = 0;
                int noOfTemplateHorizontalImages = 0;
                foreach (PageImage image in page.Images)
                {
                    if (image.Width > image.Height)
                    {
                        noOfTemplateVerticalImages++;
                    }
                    else
                    {
                        noOfTemplateHorizontalImages++;
                    }
                }
                if (noOfVerticalImages == noOfTemplateVerticalImages && noOfHorizontalImages == noOfTemplateHorizontalImages)
                {
                    goodTemplates.Add(page);
                }
                else if (useErrors && noOfAvailableErrors > 0)
                {
                    int noOfErrors = Math.Min(Math.Abs(noOfVerticalImages - noOfTemplateVerticalImages), Math.Abs(noOfHorizontalImages - noOfTemplateHorizontalImages));
                    if (noOfErrors <= noOfAvailableErrors)
                    {
                        noOfAvailableErrors -= noOfErrors;
                        return page.PageTemplateId;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            if (goodTemplates.Count > 0)
            {
                int idx = random.Next(goodTemplates.Count);
                if (idx >= goodTemplates.Count)
                {
                    idx = 0;
                }
                return ((PageTemplate)goodTemplates[idx]).PageTemplateId;
            }
            else if (!useErrors && noOfAvailableErrors > 0)
            {
                // Retries once with mismatches allowed. The recursive call has useErrors true, so
                // it cannot recurse again.
                return FindPageTemplateId(noOfImages, pageTemplateGroup, pageImages, true);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds fresh search state for each page position. A fixed template passed to the
        /// constructor applies to every page and takes precedence over a page's own fixed template.
        /// </summary>
        private PageInfo[] GetPages()
        {
            PageInfo[] result = new PageInfo[noOfPages];
            for (int i = 0; i < noOfPages; i++)
            {
                Page p = tm.GetPageByPosition(i, noOfPages);
                result[i] = new PageInfo(p);
                if (fixedPageTemplateId.IsValidString())
                {   // assegno la pagina fissa di default
                    result[i].FixedPageTemplateId = fixedPageTemplateId;
                }
                else if (p.PageTemplateId.IsValidString())
                {   // non ho fisato lo sfondo, ma la pagina ha lo sfondo fisso
                    result[i].FixedPageTemplateId = p.PageTemplateId;
                }
            }
            return result;
        }

        private ArrayList GetNoOfImagesPerPage()
        {
            // trovo il numero di immagini da mettere in ogni pagina
            ArrayList allNoOfImages = new ArrayList();
            // Collects the distinct image counts over all templates of the style, in first-seen
            // order; these are the only counts the search will try.
            ArrayList templates = tm.GetPageTemplates(order.CompositionStyleName, null);
            foreach (PageTemplate pageTemplate in templates)
            {
                int noOfImages = pageTemplate.GetNoOfImages();
                if (!allNoOfImages.Contains(noOfImages))
                {
                    allNoOfImages.Add(noOfImages);
                }
            }
            return allNoOfImages;
        }

        /// <summary>
        /// Lists candidate image counts for the next page, ordered by distance from the rounded
        /// average of remaining images per remaining page, with the higher count first on ties. A
        /// count is kept only if CanInsertNoOfImages accepts it. Example: 10 images left for 4
        /// pages with counts {1,2,3,4} gives average 2, because Convert.ToInt32 rounds 2.5 to even.
        /// The order is then 2, 3, 1, 4, all accepted since the remaining averages 8/3, 7/3, 3 and
        /// 2 lie in 1..4.
        /// </summary>
        private ArrayList CreateNoOfImages(int placedImages, int completedPages)
        {
            ArrayList noOfImages = new ArrayList();

            int imagesToPlace = images.Count - placedImages;
            int pagesToPlace = pages.Length - completedPages;
            int average = Convert.ToInt32(Convert.ToDouble(imagesToPlace) / Convert.ToDouble(pagesToPlace));


            ArrayList noOfImagesList = new ArrayList(allNoOfImagesPerPage);
            int pageCount = 0;
            while (noOfImagesList.Count > 0)
            {
                // Each round tries average plus pageCount, then average minus pageCount; rounds
                // continue until every allowed count has been reached and removed.
                int step = 1;
                for (int i = 1; i <= 2; i++)
                {
                    int thisPageNoOfImages = average + (pageCount * step);
                    if (noOfImagesList.Contains(thisPageNoOfImages))
                    {
                        bool insert = CanInsertNoOfImages(thisPageNoOfImages, imagesToPlace, pagesToPlace);
                        if (insert)
                        {
                            noOfImages.Add(thisPageNoOfImages);
                        }
                        noOfImagesList.Remove(thisPageNoOfImages);
                    }
                    step *= -1;
                }
                pageCount++;
            }

            return noOfImages;
        }

        private void SetMinAndMaxNoOfImages(IList list, ref int min, ref int max)
        {
            // Leaves min and max unchanged for an empty list.
            if (list.Count > 0)
            {
                min = (int)list[0];
                max = (int)list[0];
                foreach (int i in list)
                {
                    if (i > max)
                    {
                        max = i;
                    }
                    if (i < min)
                    {
                        min = i;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a count when the remainder can still be spread. On the last page the count must
        /// use up exactly the remaining images. Otherwise the average over the remaining pages must
        /// lie between the smallest and largest template counts. Example: 7 images over 3 pages
        /// with count 4 leaves 3 images over 2 pages, an average of 1.5, which is accepted with
        /// counts 1 to 4.
        /// </summary>
        private bool CanInsertNoOfImages(int thisPageNoOfImages, int imagesToPlace, int pagesToPlace)
        {
            int remainingImages = imagesToPlace - thisPageNoOfImages;
            int remainingPages = pagesToPlace - 1;
            if (remainingPages > 0)
            {
                double avg = Convert.ToDouble(remainingImages) / Convert.ToDouble(remainingPages);
                return (avg >= minNoOfImages && avg <= maxNoOfImages);
            }
            else
            {
                return (remainingImages == 0);
            }
        }

        /// <summary>
        /// Counts the images used by all pages before pageIdx, counting only Fill pages, which
        /// matches what AddImagesToPage consumes. It is recomputed at each step, so it stays right
        /// after backtracking.
        /// </summary>
        private int GetPlacedImages(int pageIdx)
        {
            int result = 0;
            for (int i = 0; i < pageIdx; i++)
            {
                if (pages[i].Page.Images == PageImagesFillType.Fill)
                {
                    PageTemplate pt = tm.GetPageTemplateById(order.CompositionStyleName, pages[i].PageTemplateId);
                    if (pt != null)
                    {
                        result += pt.GetNoOfImages();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs a depth-first search over pages with backtracking. Each page tries its options in
        /// turn. On success the search moves forward; on failure it resets the page and returns to
        /// the previous one, which resumes with its next option. The result is true once the last
        /// page has a template and false when the first page runs out of options.
        /// </summary>
        private bool TrySolve(int noOfErrors)
        {
            noOfAvailableErrors = noOfErrors;
            pages = GetPages();
            
            int pageIdx = 0;
            while (true)
            {
                PageInfo thisPage = pages[pageIdx];
                int placedImages = GetPlacedImages(pageIdx);
                
                bool found = false;
                bool selectTemplate = true;
                string pageTemplateId = pages[pageIdx].FixedPageTemplateId;
                // A fixed template gives the page a single option, tried on the first visit only,
                // so coming back to the page after a later failure makes it fail and backs up
                // further. A fixed id that resolves to no template falls through to normal
                // selection.
                if (pageTemplateId.IsValidString())
                {
                    PageTemplate pageTemplate = tm.GetPageTemplateById(order.CompositionStyleName, pageTemplateId);
                    if (pageTemplate != null)
                    {
                        if (!thisPage.Passed)
                        {
                            thisPage.Passed = true;
                            if (thisPage.Page.Images == PageImagesFillType.Fill)
                            {
                                int noOfImages = pageTemplate.GetNoOfImages();
                                // Fill pages must leave a remainder that can be spread; other
                                // fixed pages always pass.
                                found = CanInsertNoOfImages(noOfImages, images.Count - placedImages, pages.Length - pageIdx);
                            }
                            else
                            {
                                found = true;
                            }
                        }
                        selectTemplate = false;
                    }
                }

                if (selectTemplate)
                {
                    // Candidate counts are built only on the first visit; later visits continue
                    // the remaining queue.
                    if (!thisPage.Passed)
                    {
                        thisPage.Passed = true;
                        thisPage.NoOfImages.Clear();
                        thisPage.NoOfImages.AddRange(CreateNoOfImages(placedImages, pageIdx));
                    }
                    while (!found && thisPage.NoOfImages.Count > 0)
                    {
                        int noOfImages = thisPage.PopNoOfImages();
                        if (noOfImages > 0)
                        {
                            // The page's images are the next noOfImages images after those already
                            // placed, in the current list order.
                            ArrayList imgs = images.GetRange(placedImages, noOfImages);
                            pageTemplateId = FindPageTemplateId(noOfImages, thisPage.Page.PageTemplateGroup, imgs, false);
                            found = pageTemplateId.IsValidString();
                        }
                    }
                }

                if (found)
                {   // ho trovato il template di pagina
                    thisPage.PageTemplateId = pageTemplateId;
                    if (pageIdx == pages.Length - 1)
                    {   // ho completato tutte le pagine
                        return true;
                    }
                    pageIdx++;
                }
                else
                {
                    if (pageIdx == 0)
                    {   // ho raggiunto la prima pagina e non ci sono soluzioni possibili
                        return false;
                    }
                    thisPage.Reset();
                    pageIdx--;
                }
            }
        }
	}
}
