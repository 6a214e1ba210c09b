/*
 * Turns an order envelope holding one photo album order line into a Calmelio order directory. It
 * writes an order.xml with customer, end user and price, and a products/photoalbum folder with
 * exported images and a product.xml that describes every page. CreateCalmeLioOrderDirectory stores
 * the line in the orderLine field first, and the XML helpers read that field, so they can only run
 * after it is set. Each default page photo is rendered from the page's XAML layout into a numbered
 * JPEG and kept with its page index and pixel rectangle. That number links its fileList entry to
 * the image placed on its page in pageList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio.XmlFiles;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
	    internal class PhotoAlbumCalmelioProcessOrderEnvelopeJob : CalmelioProcessOrderEnvelopeJob
	    {
	        /// <summary>
	        /// One exported image. Number is both the fileList "num" and the "local:" reference,
	        /// Page is the zero-based index in GetSortedPages order, and Rect is the position and
	        /// pixel size at 254 dpi.
	        /// </summary>
	        private class PhotoAlbumPageImage
	        {
	            public string FileName { get; set; }
	            public int Number { get; set; }
	            public bool OnOverlay { get; set; }
	            public int Page { get; set; }
	            public Rect Rect { get; set; }
	        }

	        /// <summary>
	        /// Set at the start of CreateCalmeLioOrderDirectory for each run. CreateOrderFile, the
	        /// cover and background helpers and GetPhotoAlbumBackgroundInRgb all read it.
	        /// </summary>
	        private OrderLine orderLine;

	        /// <summary>
	        /// Picks the background that AddPage draws, and whether photos are shifted for the
	        /// spine and given the alpha mask.
	        /// </summary>
	        private enum PageType
	        {
	            Cover = 0, InternalCover = 1, Page = 2
	        }

	        public PhotoAlbumCalmelioProcessOrderEnvelopeJob(object orderEnvelopeKey) : base(orderEnvelopeKey){}

	        protected override bool SupportsPageCreation
	        {
	            get { return false; }
	        }

	        /// <summary>
	        /// Adds 40 for each started block of 16 pages beyond 32, with integer division. For
	        /// example, 32 gives 0, 33 and 47 give 40, 48 gives 80, and 64 gives 120.
	        /// </summary>
	        public int GetSpineSize(int noOfPages)
	        {
	            int spineSize = 0;
	            if (noOfPages > 32)
	            {
	                spineSize = ((noOfPages - 32)/16 + 1) * 40;
	            }

	            return spineSize;
	        }

	        private void CreateOrderFile(FileInfoEx orderFile, CalmelioOutputProfile outputProfile)
	        {
	            var xsiNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
	            var ns = XNamespace.Get("http://www.calmelio.com/xml/easyprint_order");
	            // The order total is split over the line quantity, so a zero quantity throws
	            // DivideByZeroException.
	            decimal unitPrice = orderLine.Order.Price/Convert.ToDecimal(orderLine.Quantity);

	            var orderXmlFile = new CalmelioXmlFile("order", Encoding.UTF8, ns);
	            orderXmlFile.AddAttributeValue("type", "EP5");
	            orderXmlFile.AddAttributeValue("version", "1");
	            orderXmlFile.AddRawContent(new XAttribute(XNamespace.Xmlns + "xsi", xsiNamespace.NamespaceName));
	            orderXmlFile.AddRawContent(new XAttribute(xsiNamespace + "schemaLocation",
	                                                      "http://www.calmelio.com/xml/easyprint_order easyprint_order.xsd"));
	            orderXmlFile.AddElementValue("id", orderLine.OrderEnvelope.Number);
	            orderXmlFile.AddElementValue("revision", 1);
	            // The quoted separators keep '-' and ':' literal whatever the culture. zzz writes
	            // the UTC offset as hours and minutes.
	            orderXmlFile.AddElementValue("date", orderLine.Order.Date.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'sszzz"));
	            orderXmlFile.AddRawContent(new XElement("software",
	                                                    new XAttribute("version", GetClientVersion()),
	                                                    "Diland"));
	            orderXmlFile.AddRawContent(new XElement("customer", 
	                new XAttribute("group", outputProfile.Group), 
	                new XAttribute("number", outputProfile.Number), outputProfile.ShopName));
	            orderXmlFile.AddElementValue("endUser", this.GetEndUser(orderLine.Order));
	            orderXmlFile.BeginElement("detail");
	            orderXmlFile.BeginElement("product");
	            orderXmlFile.AddAttributeValue("id", "photoalbum");
	            orderXmlFile.AddAttributeValue("quantity", orderLine.Quantity);
	            orderXmlFile.AddRawContent(new XElement("price",
	                                                    new XAttribute("quantity", orderLine.Quantity),
	                                                    orderXmlFile.GetFormattedCurrency(unitPrice, 2)
	                                           ));
	            // The two EndElement calls close "product" and then "detail", in reverse order of
	            // the BeginElement calls.
	            orderXmlFile.EndElement();
	            orderXmlFile.EndElement();
	            orderXmlFile.Save(orderFile.FullName);
	        }

	        protected override void CreateCalmeLioOrderDirectory(CalmelioOutputProfile outputProfile, 
	                                                            OrderEnvelope orderEnvelope, 
	                                                            DirectoryInfoEx orderDirectory)
	        {
	            // Single throws if the envelope holds no order line or more than one. The field
	            // must be set here because CreateOrderFile and the page helpers read it.
	            orderLine = orderEnvelope.OrderLinesInThisEnvelope.Single();
	            var productsDir = orderDirectory.GetChildDirectory("products");
	            var orderFile = orderDirectory.GetChildFile("order.xml");

	            var photoAlbumDir = productsDir.GetChildDirectory("photoalbum");
	            var photoAlbumImagesDir = photoAlbumDir.GetChildDirectory("images");
	            var photoAlbumXmlFile = photoAlbumDir.GetChildFile("product.xml");

	            // step: creates the order.xml file
	            this.CreateOrderFile(orderFile, outputProfile);

	            // Images: needs to be renamed and saved in the correct folder.
	            List<PhotoAlbumPageImage> imagesList = PrepareAndGetImages(orderLine, orderEnvelope, 
	                                                                       photoAlbumImagesDir, outputProfile.ShopName);
	            // The text image is added last with the fixed number 13. Sorting moves it between
	            // images 12 and 14, so fileList is in number order.
	            imagesList = imagesList.OrderBy(x => x.Number).ToList();

	            var ns = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
	            XNamespace xsiNamespace = XNamespace.Get("http://www.calmelio.com/xml/easyprint_product");
	            var productXmlFile = new CalmelioXmlFile("product", Encoding.UTF8, xsiNamespace);
	            productXmlFile.AddAttributeValue("type", "EP5");
	            productXmlFile.AddAttributeValue("version", "1");
	            productXmlFile.AddRawContent(new XAttribute(XNamespace.Xmlns + "xsi", ns.NamespaceName));
	            productXmlFile.AddRawContent(new XAttribute(ns + "schemaLocation",
	                                                        "http://www.calmelio.com/xml/easyprint_product easyprint_product.xsd"));
	            productXmlFile.AddRawContent(new XElement("software",
	                                                      new XAttribute("version", GetClientVersion()),
	                                                      "Diland"));
	            productXmlFile.AddRawContent(new XElement("model",
	                                                      new XAttribute("type", "book"), "photoalbum"));
	            this.AddOption(productXmlFile, "formato", "27x20");
	            // The cast throws InvalidCastException unless the product is a PhotoAlbumProduct.
	            // Paper type 0 maps to one paper name and any other value to the other.
	            this.AddOption(productXmlFile, "carta", ((PhotoAlbumProduct) orderLine.Product).PhotoAlbumPaperType == 0
	                                                        ? "Lucida HD"
	                                                        : "Opaca");
	            this.AddOption(productXmlFile, "copertina", orderLine.PhotoAlbumCover);
	            this.AddOption(productXmlFile, "sfondo", orderLine.PhotoAlbumBackground);
	            this.AddOption(productXmlFile, "etichetta", outputProfile.ShopName);

	            productXmlFile.BeginElement("fileList");
	            int i = 1;
	            foreach (var image in imagesList)
	            {
	                productXmlFile.BeginElement("file");
	                // "num" is the image number, which pages reference through "local:".
	                productXmlFile.AddAttributeValue("num", image.Number);
	                productXmlFile.AddElementValue("name", image.FileName);
	                productXmlFile.AddElementValue("originalName", image.FileName);
	                productXmlFile.AddElementValue("type", "Reduced");
	                productXmlFile.EndElement();
	            }
	            productXmlFile.EndElement();
	            productXmlFile.BeginElement("pageList");

	            // pages
	            IList<OrderPage> pagesList = orderLine.GetSortedPages();
	            // Each sorted page after the first counts as two printed pages. For example, 21
	            // pages give 40, which is over 32, so the spine is 40.
	            int spineSize = this.GetSpineSize((pagesList.Count-1)*2);

	            Size coverSize = PhotoAlbumConsts.CoverPageSizeInPixel;
	            Size compullerPageSize = PhotoAlbumConsts.InternalPageSizeInPixel;
	            // Page 0 is the cover, widened by the spine. The images on its right half are
	            // moved by the same amount inside AddPage.
	            AddPage(PageType.Cover, productXmlFile, 0, (int) coverSize.Width + spineSize, (int) coverSize.Height,
	                    imagesList, spineSize);
	            AddPage(PageType.InternalCover, productXmlFile, 1, (int) compullerPageSize.Width,
	                    (int) compullerPageSize.Height, imagesList, 0);

	            int x;
	            // Indices 2 to Count-2 are ordinary pages. Indices 1 and Count-1 are written as
	            // internal covers.
	            for (x = 2; x < pagesList.Count - 1; x++)
	            {
	                AddPage(PageType.Page, productXmlFile, x, (int) compullerPageSize.Width, (int) compullerPageSize.Height,
	                        imagesList, 0);
	            }

	            AddPage(PageType.InternalCover, productXmlFile, pagesList.Count - 1, (int) compullerPageSize.Width,
	                    (int) compullerPageSize.Height, imagesList, 0);

	            productXmlFile.EndElement();
	            productXmlFile.Save(photoAlbumXmlFile.FullName);
	        }

	        private void AddColorBackground(CalmelioXmlFile f, int width, int height, string color)
	        {
	            f.BeginElement("shape");
	            f.AddAttributeValue("type", "Rectangle");
	            f.AddAttributeValue("width", width);
	            f.AddAttributeValue("height", height);
	            f.AddAttributeValue("color", color);
	            f.BeginElement("position");
	            f.AddAttributeValue("x", 0);
	            f.AddAttributeValue("y", 0);
	            f.AddAttributeValue("anchor", "TopLeft");
	            f.EndElement();
	            f.EndElement();
	        }

	        private void AddCoverBackground(CalmelioXmlFile f, int coverWidth, int spineSize)
	        {
	            // The subtraction and halving are done in integer arithmetic before the sign flip.
	            // For example, a coverWidth of 6000 gives (440/2)*-1 = -220, so the base image
	            // starts 220 pixels left of the page edge.
	            double x = (6440 - coverWidth)/2*-1;
	            this.AddImageBackground(f, "server:base " + orderLine.PhotoAlbumCover + ".png", (int) x);
	        }

	        private void AddCoverOverlay(CalmelioXmlFile f, int spineSize)
	        {
	            // The spine width is scaled by 1/10 and added to 10. For example, spine 0 selects
	            // the 10 mm image, 40 selects 14 and 80 selects 18. The "Cover 3" match ignores
	            // case.
	            int mm = 10 + spineSize/10;
	            string color = "bianco";
	            if (orderLine.PhotoAlbumCover.Equals("Cover 3", StringComparison.OrdinalIgnoreCase))
	            {
	                color = "nero";
	            }
	            this.AddImageBackground(f, string.Format("server:costa {0} mm {1}.png", mm, color), 0);
	        }

	        private void AddImage(CalmelioXmlFile f, PhotoAlbumPageImage image, bool addAlphaChannel)
	        {
	            f.BeginElement("image");
	            f.AddAttributeValue("ref", "local:" + image.Number);
	            // The text image has a zero-size Rect, so it gets no resize element. Photos carry
	            // their saved pixel size.
	            if (image.Rect.Width > 0 && image.Rect.Height > 0)
	            {
	                f.BeginElement("resize");
	                f.AddAttributeValue("width", (int) image.Rect.Width);
	                f.AddAttributeValue("height", (int) image.Rect.Height);
	                f.EndElement();
	            }
	            // Only photos on the cover pass true, which adds the server-side mask as a grey
	            // alpha channel.
	            if (addAlphaChannel)
	            {
	                // Qui devo agire solo per le cover.
	                f.BeginElement("addAlphaChannel");
	                f.AddAttributeValue("ref", "server:maschera.png");
	                f.AddAttributeValue("channel", "Gray");
	                f.AddAttributeValue("invert", "false");
	                f.EndElement();
	            }

	            f.BeginElement("position");
	            f.AddAttributeValue("x", (int) image.Rect.X);
	            f.AddAttributeValue("y", (int) image.Rect.Y);
	            f.AddAttributeValue("anchor", "TopLeft");
	            f.EndElement();
	            f.EndElement();
	        }

	        private void AddImageBackground(CalmelioXmlFile f, string imageRef, int x)
	        {
	            f.BeginElement("image");
	            f.AddAttributeValue("ref", imageRef);
	            f.BeginElement("position");
	            f.AddAttributeValue("x", x);
	            f.AddAttributeValue("y", 0);
	            f.AddAttributeValue("anchor", "TopLeft");
	            f.EndElement();
	            f.EndElement();
	        }

	        private void AddInternalCoverBackground(CalmelioXmlFile f)
	        {
	            // The match is case-sensitive. Any value other than exactly "nero" selects the
	            // white endpaper, and a null background throws NullReferenceException.
	            if (orderLine.PhotoAlbumBackground.Equals("nero"))
	            {
	                this.AddImageBackground(f, "server:risguardo nero.png", 0);
	            }
	            else
	            {
	                this.AddImageBackground(f, "server:risguardo bianco.png", 0);
	            }
	        }

	        private void AddOption(CalmelioXmlFile f, string name, object value)
	        {
	            f.BeginElement("option");
	            f.AddAttributeValue("name", name);
	            f.AddAttributeValue("value", value);
	            f.EndElement();
	        }

	        private void AddPage(PageType pageType, CalmelioXmlFile f, int pageNumber, int width, int height, 
	                             ICollection<PhotoAlbumPageImage> images, int spineSize)
	        {
	            // Matches on the zero-based page index that PrepareAndGetImages assigned. Both
	            // depend on GetSortedPages returning the same order.
	            List<PhotoAlbumPageImage> pageImages = images.Where(x => x.Page == pageNumber).ToList();

	            f.BeginElement("page");
	            // i numeri di pagina partono da 1 (da manuale), quelli del workflow da 0.
	            f.AddAttributeValue("num", pageNumber + 1);
	            f.AddAttributeValue("type", "Double");
	            f.AddAttributeValue("width", width);
	            f.AddAttributeValue("height", height);
	            f.AddAttributeValue("dpi", 254);
	            // per la cover
	            if (pageType == PageType.Cover)
	            {
	                this.AddCoverBackground(f, width, spineSize);
	            }
	            else if (pageType == PageType.InternalCover)
	            {
	                this.AddInternalCoverBackground(f);
	            }
	            else
	            {
	                this.AddColorBackground(f, width, height, GetPhotoAlbumBackgroundInRgb());
	            }

	            // Elements are written in this order: background, photos, the cover spine overlay,
	            // then overlay images such as the text image.
	            foreach (var image in pageImages.Where(x => x.OnOverlay == false))
	            {
	                // Calcolo solo per la cover.
	                if (pageType == PageType.Cover)
	                {
	                    // This overwrites the stored Rect of the list item. That happens once,
	                    // because AddPage runs for page 0 only once per directory.
	                    image.Rect = this.ShiftRectPerSpineSize(image.Rect, new Size(width, height), spineSize);
	                    this.AddImage(f, image, addAlphaChannel : true);
	                }
	                else
	                {
	                    this.AddImage(f, image, false);
	                }
	            }

	            if (pageType == PageType.Cover)
	            {
	                this.AddCoverOverlay(f, spineSize);
	            }
	            foreach (var image in pageImages.Where(x => x.OnOverlay))
	            {
	                this.AddImage(f, image, false);
	            }
	            f.EndElement();
	        }

	        private string GetPhotoAlbumBackgroundInRgb()
	        {
	            // The same exact, case-sensitive "nero" test as the internal cover background.
	            // Everything else is written as white.
	            if (orderLine.PhotoAlbumBackground.Equals("nero"))
	            {
	                return "rgb(0,0,0)";
	            }
	            return "rgb(255,255,255)";
	        }

	        private List<PhotoAlbumPageImage> PrepareAndGetImages(OrderLine orderLine, OrderEnvelope orderEnvelope, 
	                                                              DirectoryInfoEx imagesDir, string shopName)
	        {
	            List <PhotoAlbumPageImage> list = new List<PhotoAlbumPageImage>();
	            int idx = 0;
	            // Starts at -1 and is incremented at the top of each page, so the first sorted
	            // page gets index 0, which is the cover in CreateCalmeLioOrderDirectory.
	            int pageIdx = -1;
	            foreach (OrderPage page in orderLine.GetSortedPages())
	            {
	                this.CheckStatus(true);
	                pageIdx++;
	                var pageLayout = XamlUtils.ConvertStringToObject<FrameworkElement>(page.Layout);
	                // Single requires exactly one Canvas among the layout's visual children and
	                // throws otherwise. Only that canvas's PageImageControls are exported.
	                var picturesCanvas = pageLayout.GetVisualChildren<Canvas>().Single();
	                var images = picturesCanvas.GetVisualChildren<PageImageControl>();
	                foreach (PageImageControl image in images)
	                {
	                    this.CheckStatus(true);
	                    // Images from other sources are neither saved nor listed, so they do not
	                    // appear in product.xml.
	                    if (image.PageImageSource == PageImageSource.Default)
	                    {
	                        idx++;
	                        // Number 13 is reserved for the text image added after the loop. The
	                        // twelfth photo gets 12, and the thirteenth photo gets 14.jpg.
	                        if (idx == 13)
	                        {
	                            idx++;
	                        }
	                        FileInfoEx imageFile = imagesDir.GetChildFile(idx + ".jpg");
	                        // Size and position are converted at 254, the same value written as
	                        // each page's "dpi".
	                        var size = new Size
	                                       {
	                                           Width = image.Width.ConvertPxToPixel(254),
	                                           Height = image.Height.ConvertPxToPixel(254)
	                                       };
	                        int x = (int) Canvas.GetLeft(image).ConvertPxToPixel(254);
	                        int y = (int) Canvas.GetTop(image).ConvertPxToPixel(254);

	                        // The layout control links to its OrderLineImage by GlobalUniqueId. If
	                        // no object is found, the next call throws NullReferenceException.
	                        var orderLineImage =
	                            orderEnvelope.UnitOfWork.FindObject<OrderLineImage>(
	                                new BinaryOperator("GlobalUniqueId", image.ImageRefId));
	                        Rect? cropRect = null;
	                        Size? cropOriginalSize = null;

	                        // Cropping applies only when both crop dimensions are positive.
	                        // Otherwise both crop arguments stay null.
	                        if (image.CropWidth > 0 && image.CropHeight > 0)
	                        {
	                            cropRect = new Rect(image.CropX, image.CropY, image.CropWidth, image.CropHeight);
	                            cropOriginalSize = new Size(image.CropOriginalWidth, image.CropOriginalHeight);
	                        }
	                        using (IImage imageToSave = orderLineImage.GetImageSourceAsImage(false, size, true, false,
	                                                                                         cropRect, cropOriginalSize))
	                        {
	                            imageToSave.Save(imageFile.FullName, ImageFileFormat.Jpeg, 90);
	                            // The Rect takes the saved image's pixel size rather than the
	                            // converted control size, so the resize element matches the JPEG
	                            // on disk.
	                            list.Add(new PhotoAlbumPageImage
	                                         {
	                                             OnOverlay = false,
	                                             Number = idx,
	                                             FileName = imageFile.Name,
	                                             Page = pageIdx,
	                                             Rect =
	                                                 new Rect(x, y, imageToSave.PixelWidth,
	                                                          imageToSave.PixelHeight)
	                                         });
	                        }
	                        // This runs after the using block has disposed the image, once for
	                        // each exported photo.
	                        CommonUtils.CollectGC();
	                    }
	                }
	            }
	            // Immagine del report
	            idx++;
	            FileInfoEx f = imagesDir.GetChildFile("text.png");
	            CalmelioGdiPlusHelper.CreatePhotoAlbumText("PhotoAlbum distribuito da " + StringUtils.Left(shopName, 25),
	                                                      "prodotto da Photosì",
	                                                      f.FullName);
	            // The text image is always on page 0 as an overlay, with the reserved number 13
	            // and a zero-size Rect at a fixed position. AddPage therefore draws it above the
	            // cover's spine image.
	            list.Add(new PhotoAlbumPageImage
	                         {
	                             OnOverlay = true,
	                             Number = 13,
	                             FileName = f.Name,
	                             Page = 0,
	                             Rect = new Rect(PhotoAlbumConsts.TextInfoImagePosition, new Size(0, 0))
	                         });
	            return list;
	        }

	        private Rect ShiftRectPerSpineSize(Rect origRect, Size containerSize, int spineSize)
	        {
	            // Rect is a struct, so the caller's value is only changed through the returned
	            // copy.
	            Rect newRect = origRect;
	            // Only rectangles that start right of the centre move. For example, with width
	            // 5000 and spine 40, an X of 3000 becomes 3040, while an X of 1000 stays the same.
	            if (newRect.X > containerSize.Width/2)
	            {
	                newRect.X += spineSize;
	            }
	            return newRect;
	        }
	    }
}
