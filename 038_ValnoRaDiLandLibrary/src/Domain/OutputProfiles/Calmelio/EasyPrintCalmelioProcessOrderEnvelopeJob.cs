/*
 * Produces the Calmelio output for an envelope that holds a single EasyPrint gadget order line.
 * Each sorted page's stored XAML layout is parsed, and every image with a default source is placed
 * into the gadget's print area in pixels. Each page is written as a photo file plus a same-named
 * .msk file, in which the same rectangles are filled black. The photo files, in page order, go
 * with a CalmeLioGadgetOrderInfo built from the order line to the two XML writers that save
 * gadget.xml and gadgetorder.xml. The page files must exist first, because both XML files list
 * them by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
    /// <summary>
    /// Builds a Calmelio order for an EasyPrint gadget: one rendered photo page and one mask per
    /// order page, plus gadget.xml and gadgetorder.xml describing them.
    /// </summary>
    internal class EasyPrintCalmelioProcessOrderEnvelopeJob : CalmelioProcessOrderEnvelopeJob
    {
        #region Constructors
        public EasyPrintCalmelioProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey)
        {
        }
        #endregion

        #region Properties
        protected override bool SupportsPageCreation
        {
            get { return false; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The page images are built first because both XML files need the resulting file list, and
        /// both files share one CalmeLioGadgetOrderInfo so their values agree.
        /// </summary>
        protected override void CreateCalmeLioOrderDirectory(CalmelioOutputProfile outputProfile, OrderEnvelope orderEnvelope, DirectoryInfoEx orderDirectory)
        {
            // Single() requires exactly one order line in the envelope; zero or several throw
            // InvalidOperationException.
            OrderLine orderLine = orderEnvelope.OrderLinesInThisEnvelope.Single();
            ICollection<FileInfoEx> orderFiles = GenerateAndGetOrderFiles(orderLine, orderDirectory);

            CalmeLioGadgetOrderInfo gadgetOrderInfo = GetGadgetOrderInfo(orderLine);

            new XmlFiles.GadgetCalmelioXmlFile(orderLine, gadgetOrderInfo, orderFiles).Save(orderDirectory.GetChildFile("gadget.xml").FullName);
            new XmlFiles.GadgetOrderCalmelioXmlFile(orderLine, gadgetOrderInfo, orderFiles).Save(orderDirectory.GetChildFile("gadgetorder.xml").FullName);
        }
        /// <summary>
        /// Gathers the values that both XML files write. The product must be an EasyPrintProduct:
        /// for any other type the as-cast yields null and GetGadget throws NullReferenceException.
        /// Effect, Text and Format are never set here and stay empty.
        /// </summary>
        protected CalmeLioGadgetOrderInfo GetGadgetOrderInfo(OrderLine orderLine)
        {
            CalmeLioGadgetOrderInfo info = new CalmeLioGadgetOrderInfo();
            EasyPrintProduct easyPrintProduct = orderLine.Product as EasyPrintProduct;
            Com.Calmelio.Gadget gadget = easyPrintProduct.GetGadget();
            OrderEnvelope orderEnvelope = orderLine.OrderEnvelope;

            info.Type = "Gadget";
            info.Number = orderEnvelope.Number;
            info.User = GetEndUser(orderEnvelope.Order);
            info.Product = gadget.Nome;
            info.Color = orderLine.EasyPrintColor;
            info.Size = orderLine.EasyPrintSize;
            info.Graphics = orderLine.EasyPrintGraphics;
            info.Paper = orderLine.EasyPrintPaper;
            info.Quantity = orderLine.Quantity;
            info.Price = orderLine.Price;
            // The unit price comes from the first line of the English order line summary; an empty
            // summary makes First() throw.
            info.UnitPrice = orderLine.GetOrderLineSummary("en").First().UnitPrice;
            info.WorkingCost = orderLine.FixFee;
            // Flag written as the working_cost content: a FixFee of 2.50 gives 1, and a zero or
            // negative fee gives 0.
            info.WorkingCostValue = (orderLine.FixFee > 0) ? 1 : 0;
            info.Pages = orderLine.Pages.Count;

            return info;
        }
        /// <summary>
        /// Places a layout image inside its box's real printable area, in pixels. realRect is the
        /// box's RealRect converted from cm at the gadget DPI, containerRect is the control's
        /// position and size on the layout canvas, and sourceRect is the box's layout area AntRect.
        /// </summary>
        private Rect GetImageRealRect(PageImageControl c, Com.Calmelio.BoxInfo boxInfo, int dpi)
        {
            Rect realRect = new Rect
            {
                X = MeasureUtils.ConvertCmToPixel(boxInfo.RealRect.Left, dpi),
                Y = MeasureUtils.ConvertCmToPixel(boxInfo.RealRect.Top, dpi),
                Width = MeasureUtils.ConvertCmToPixel(boxInfo.RealRect.Width, dpi),
                Height = MeasureUtils.ConvertCmToPixel(boxInfo.RealRect.Height, dpi)
            };
            Rect containerRect = new Rect
            {
                X = Canvas.GetLeft(c),
                Y = Canvas.GetTop(c),
                Width = c.Width,
                Height = c.Height
            };
            Rect sourceRect = new Rect
            {
                X = boxInfo.AntRect.Left,
                Y = boxInfo.AntRect.Top,
                Width = boxInfo.AntRect.Width,
                Height = boxInfo.AntRect.Height
            };
            // Shifting the container by the box origin makes it relative to the box. For example,
            // a control at canvas left 150 in a box whose AntRect.Left is 100 ends up at X 50,
            // while the box itself starts at 0.
            containerRect.X -= sourceRect.X;
            sourceRect.X = 0;
            containerRect.Y -= sourceRect.Y;
            sourceRect.Y = 0;

            Rect reducedRect = SizeUtils.GetReducedRect(sourceRect, realRect, containerRect, false);
            // The reduced rectangle is taken relative to the real area, so the real area's pixel
            // origin is added back to get page coordinates.
            reducedRect.X += realRect.X;
            reducedRect.Y += realRect.Y;

            return reducedRect;
        }
        /// <summary>
        /// Renders each page in sorted order to a photo file named by GetNextFileName and a mask
        /// with the same name and a .msk extension. Only the photo files are returned, in that
        /// order; the XML writers derive the mask names again with the same extension change.
        /// </summary>
        private ICollection<FileInfoEx> GenerateAndGetOrderFiles(OrderLine orderLine, DirectoryInfoEx orderDirectory)
        {
            OrderEnvelope orderEnvelope = orderLine.OrderEnvelope;
            List<FileInfoEx> files = new List<FileInfoEx>();
            int currentPageNumber = -1;
            EasyPrintProduct easyPrintProduct = orderLine.Product as EasyPrintProduct;
            Com.Calmelio.Gadget gadget = easyPrintProduct.GetGadget();

            using (TemporaryContext temporaryContext = new TemporaryContext())
            {
                foreach (OrderPage page in orderLine.GetSortedPages())
                {
                    currentPageNumber++;

                    string fileName = GetNextFileName();
                    FileInfoEx orderFile = orderDirectory.GetChildFile(fileName);
                    FileInfoEx maskFile = orderFile.GetFileWithChangedExtension(".msk");

                    // Every page is sized to the gadget's print area at the gadget DPI, truncated
                    // to whole pixels.
                    Com.Calmelio.Rect normalRect = gadget.AreaStampaOR;
                    FrameworkElement frameworkElement = XamlUtils.ConvertStringToObject<FrameworkElement>(page.Layout);
                    // The parsed layout must contain exactly one Canvas, or Single() throws.
                    Canvas canvas = WindowsUtils.GetVisualChildren<Canvas>(frameworkElement).Single();
                    int width = (int)MeasureUtils.ConvertCmToPixel(normalRect.Width, gadget.DPI);
                    int height = (int)MeasureUtils.ConvertCmToPixel(normalRect.Height, gadget.DPI);

                    using (GadgetOrderPage photoPage = new GadgetOrderPage(width, height))
                    using (GadgetOrderPage maskPage = new GadgetOrderPage(width, height))
                    {
                        foreach (PageImageControl image in WindowsUtils.GetVisualChildren<PageImageControl>(canvas))
                        {
                            // Only images whose source is Default are drawn; others are left out
                            // of both the photo and the mask. A page with no such image still
                            // produces a photo file and a mask file.
                            if (image.PageImageSource == PageImageSource.Default)
                            {
                                CheckStatus(true);

                                // ItemId is parsed as an index into the gadget's BoxInfoO; a
                                // non-numeric id throws FormatException.
                                Com.Calmelio.BoxInfo boxInfo = gadget.BoxInfoO[int.Parse(image.ItemId)];
                                Rect imageRect = GetImageRealRect(image, boxInfo, gadget.DPI);
                                Size size = new Size(imageRect.Width, imageRect.Height);
                                // The stored image is found by matching its GlobalUniqueId to the
                                // control's ImageRefId.
                                OrderLineImage orderLineImage = orderEnvelope.UnitOfWork.FindObject<OrderLineImage>(new DevExpress.Data.Filtering.BinaryOperator("GlobalUniqueId", image.ImageRefId));
                                Rect? crop = null;
                                Size? originalImageSize = null;
                                // A crop is applied only when both crop width and crop height are
                                // positive; otherwise no crop and no original size are passed.
                                if ((image.CropWidth > 0) && (image.CropHeight > 0))
                                {
                                    crop = new Rect(image.CropX, image.CropY, image.CropWidth, image.CropHeight);
                                    originalImageSize = new Size(image.CropOriginalWidth, image.CropOriginalHeight);
                                }

                                FileInfoEx temporaryFile = temporaryContext.GetFile(null);
                                using (IImage resizedImage = orderLineImage.GetImageSourceAsImage(
                                    false,
                                    size,
                                    true,
                                    false,
                                    crop,
                                    originalImageSize))
                                {
                                    // The resized image goes to a temporary JPEG at quality 90,
                                    // which FillImage then reads by path.
                                    resizedImage.Save(temporaryFile.FullName, ImageFileFormat.Jpeg, 90);
                                }

                                photoPage.FillImage(temporaryFile.FullName, (int)imageRect.X, (int)imageRect.Y, (int)imageRect.Width, (int)imageRect.Height);
                                // The mask is blacked out over exactly the same truncated
                                // rectangle as the photo image, so photo and mask stay aligned.
                                maskPage.FillBlack((int)imageRect.X, (int)imageRect.Y, (int)imageRect.Width, (int)imageRect.Height);
                            }
                        }

                        // Both pages are written before the next page starts, and only the photo
                        // file is added to the returned list.
                        photoPage.Save(orderFile.FullName);
                        maskPage.Save(maskFile.FullName);

                        files.Add(orderFile);
                    }
                }
            }

            return files;
        }
        #endregion
    }
}
