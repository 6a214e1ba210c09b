/*
 * Writes a Harrier order as a folder holding an Order XML file plus the page images or PDFs it
 * lists. CreateOrderDirectory builds the folder under a temporary ".TMP" name and writes the order
 * header and shipping address. It groups the envelope's order lines into one Section per product
 * and calls GetSectionItems to compose each line's pages and copy or render them into the folder.
 * The XML then lists each resulting file with its quantity and shipping costs. The folder gets its
 * final name only after the XML writer is closed. ConvertToPdf renders pages into a PDF sized from
 * the image pixels and a dpi value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Harrier
{
    internal class HarrierProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        /// <summary>
        /// The "N" format with this culture-independent info gives two decimals, a "." decimal
        /// separator and "," group separators, so 1234.5 is written as "1,234.50" on any machine.
        /// </summary>
        private readonly NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

        public HarrierProcessOrderEnvelopeJob(object orderEnvelopeKey) :
            base(orderEnvelopeKey, null)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            HarrierOutputProfile harrierOutputProfile = (HarrierOutputProfile)orderEnvelope.OutputProfile;
            string orderEnvelopeNumber = orderEnvelope.Number;
            var order = orderEnvelope.Order;
            // The final folder name joins envelope and order number with a dash, for example
            // "E7-42"; the temporary name appends ".TMP" to it, and GetUniqueChildDirectory picks
            // a name not already taken.
            string orderDirectoryName = string.Join("-", orderEnvelopeNumber, order.Number);
            var orderTempDirectory = directory.GetUniqueChildDirectory(Path.ChangeExtension(orderDirectoryName, ".TMP"));
            var orderFile = orderTempDirectory.GetChildFile($"Order_{orderEnvelopeNumber}.xml");

            using (var writer = XmlWriter.Create(orderFile.FullName, new XmlWriterSettings { Indent = true }))
            {
                //Write the XML
                writer.WriteStartDocument();

                writer.WriteStartElement("Order");

                // The separators are quoted literals, so the current culture cannot change the
                // date and time separators.
                writer.WriteElementString("OrderDateUTC", order.Date.ToString("yyyy'-'MM'-'dd HH':'mm':'ss"));
                writer.WriteElementString("AccountNum", harrierOutputProfile.AccountNum.OrDefault());
                writer.WriteElementString("OrderNum", order.Number.ToString());
                writer.WriteElementString("UniqueOrderNumber", orderEnvelopeNumber);
                writer.WriteElementString("IsResubmit", "False");

                writer.WriteStartElement("ShippingAddress");
                // With name-only end-user details the parcel goes to the shop's address while the
                // customer's name and country code are kept; the other branch uses the customer's
                // own address.
                if (harrierOutputProfile.EndUserDetails == HarrierEndUserDetails.FirstNameAndLastName)
                {
                    writer.WriteElementString("Title", string.Empty);
                    writer.WriteElementString("FirstName", order.EndUserFirstName.OrDefault());
                    writer.WriteElementString("LastName", order.EndUserLastName.OrDefault());
                    writer.WriteElementString("ShopName", harrierOutputProfile.ShopName.OrDefault());
                    writer.WriteElementString("AddressLine1", harrierOutputProfile.ShopAddressLine1.OrDefault());
                    writer.WriteElementString("AddressLine2", harrierOutputProfile.ShopAddressLine2.OrDefault());
                    writer.WriteElementString("AddressLine3", harrierOutputProfile.ShopAddressLine3.OrDefault());
                    writer.WriteElementString("City", harrierOutputProfile.ShopCity.OrDefault());
                    writer.WriteElementString("County", harrierOutputProfile.ShopCounty.OrDefault());
                    writer.WriteElementString("PostCode", harrierOutputProfile.ShopPostCode.OrDefault());
                    writer.WriteElementString("CountryCode", order.EndUserCountryCode.OrDefault());
                    writer.WriteElementString("Email", harrierOutputProfile.ShopEmail.OrDefault());
                }
                else
                {
                    writer.WriteElementString("Title", order.EndUserTitle.OrDefault());
                    writer.WriteElementString("FirstName", order.EndUserFirstName.OrDefault());
                    writer.WriteElementString("LastName", order.EndUserLastName.OrDefault());
                    writer.WriteElementString("ShopName", string.Empty);
                    writer.WriteElementString("AddressLine1", order.EndUserAddressLine1.OrDefault());
                    writer.WriteElementString("AddressLine2", order.EndUserAddressLine2.OrDefault());
                    writer.WriteElementString("AddressLine3", order.EndUserAddressLine3.OrDefault());
                    writer.WriteElementString("City", order.EndUserCity.OrDefault());
                    writer.WriteElementString("County", order.EndUserCounty.OrDefault());
                    writer.WriteElementString("PostCode", order.EndUserPostCode.OrDefault());
                    writer.WriteElementString("CountryCode", order.EndUserCountryCode.OrDefault());
                    writer.WriteElementString("Email", order.EndUserEmail.OrDefault());
                }

                // The ShippingMethod element is written only when the order has a shipping method;
                // otherwise it is left out and not written empty.
                if (order.ShippingMethod != null)
                {
                    writer.WriteElementString("ShippingMethod", order.ShippingMethod.Code.OrDefault());
                }

                writer.WriteEndElement();

                // The envelope total uses the same fixed number format as every other amount in
                // the file.
                writer.WriteElementString("OrderTotalAmount", orderEnvelope.Price.ToString("N", formatInfo));

                writer.WriteStartElement("Sections");

                // GroupBy keeps the order in which each product first appears in the sorted lines,
                // so sections follow the envelope's line order. The channel and product code of a
                // section are read from its first line.
                var sections = from x in orderEnvelope.GetSortedOrderLines()
                               group x by x.Product;
                foreach (var section in sections)
                {
                    var orderLine = section.First();
                    // TotalCost is the sum of the Price of every order line in the product group.
                    decimal shippingCost = section.Sum(x => x.Price);
                    var harrierOutputProfileChannel = (HarrierOutputProfileChannel)orderLine.OutputProfileChannel;

                    writer.WriteStartElement("Section");
                    writer.WriteAttributeString("ProductId", harrierOutputProfileChannel.ProductId);
                    writer.WriteAttributeString("ProductCode", orderLine.Product.ProductCode.OrDefault());
                    writer.WriteAttributeString("TotalCost", shippingCost.ToString("N", formatInfo));

                    // Every page file is produced in the temporary folder before its Item element
                    // is written, and only the bare file name goes into the XML.
                    var sectionItems = GetSectionItems(section, orderTempDirectory);
                    foreach (var sectionItem in sectionItems)
                    {
                        writer.WriteStartElement("Item");
                        writer.WriteAttributeString("ItemQty", sectionItem.Quantity.ToString());

                        foreach (var file in sectionItem.Files)
                        {
                            writer.WriteElementString("Image", file.Name);
                        }

                        // Both costs default to zero when there is no shipping method or GetPrice
                        // returns null. Otherwise, with FixFee 2 and Price 0.5 at quantity 3,
                        // ShippingCost is 2.50 and AdditionnalShippingCost is 0.50. At quantity 1
                        // the additional cost stays 0.
                        decimal price = 0;
                        decimal additionnalCost = 0;
                        if (order.ShippingMethod != null)
                        {
                            var tmpPrice = order.ShippingMethod.GetPrice(orderLine.Product, sectionItem.Quantity);
                            if (tmpPrice != null)
                            {
                                price = tmpPrice.FixFee + tmpPrice.Price;
                                if (sectionItem.Quantity > 1)
                                    additionnalCost = tmpPrice.Price;
                            }
                        }
                        writer.WriteElementString("ShippingCost", price.ToString("N", formatInfo));
                        writer.WriteElementString("AdditionnalShippingCost", additionnalCost.ToString("N", formatInfo));

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // An exception while writing leaves the folder under its ".TMP" name, so only a
            // finished order file ever sits under the final name.
            orderTempDirectory.Rename(orderDirectoryName);
        }

        private void ConvertToPdf(string pdfDestination, ICollection<OrderPage> pages, OrderLine orderLine, OutputProfileChannel channel, int bleed_mm, int trimExternalMargin_mm)
        {
            // Only the first page sets the pixel size and therefore the page rectangle. Later
            // pages are scaled into the same size.
            var file = pages.First().Compose();

            var imageSize = ImagingUtils.GetImageSizeInPixel(file.FullName);
            int width = (int)imageSize.Width;
            int height = (int)imageSize.Height;
            Size imageSizeInInches = SizeUtils.GetAdjustedSize(new Size(channel.MaxWidthInInches, channel.MaxHeightInInches), new Size(width, height));

            // The dpi is derived from width alone: 3000 px across a 10 inch width gives 300 dpi. A
            // multi-page PDF uses the channel's fixed X dpi instead.
            double dpi = width / imageSizeInInches.Width;
            if (pages.Count > 1)
            {
                dpi = channel.GetDpiX();
            }

            // Pixels divided by dpi give inches, and times 72 give PDF points: 3000 px at 300 dpi
            // is 720 points.
            float imageWidth = width * 72 / (float)dpi;
            float imageHeight = height * 72 / (float)dpi;
            float bleed = bleed_mm * 2.8464568f; //pixel
            float margin = trimExternalMargin_mm * 2.8464568f; //pixel
            // The page is the image plus the outer margin on each side. Both callers pass 0 for
            // bleed and margin, so the page there equals the image size and no trim marks are
            // drawn.
            var rectangle = new iTextSharp.text.Rectangle(imageWidth + margin * 2, imageHeight + margin * 2);
            using (var stream = new FileStream(pdfDestination, FileMode.Create))
            using (var document = new iTextSharp.text.Document(rectangle))
            {
                using (var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream))
                {
                    document.Open();
                    var directContent = writer.DirectContent;

                    foreach (OrderPage orderPage in pages)
                    {
                        document.NewPage();

                        var orderPageFile = orderPage.Compose();

                        var img = iTextSharp.text.Image.GetInstance(new Uri(orderPageFile.FullName));
                        // Offsetting by margin minus bleed and enlarging by twice the bleed makes
                        // the image overrun the trim box by the bleed on every side.
                        img.SetAbsolutePosition(margin - bleed, margin - bleed);
                        img.SetDpi((int)dpi, (int)dpi);
                        img.ScaleAbsoluteWidth(imageWidth + bleed * 2);
                        img.ScaleAbsoluteHeight(imageHeight + bleed * 2);
                        document.Add(img);

                        // Each corner gets two marks of length margin minus bleed, drawn in the
                        // outer margin at a distance of one margin from the page edges, so they
                        // line up with the trim box.
                        if (trimExternalMargin_mm > 0)
                        {
                            float length = margin - bleed;
                            float space = margin;
                            //Tacca orizzontale e verticale in alto a sx
                            directContent.MoveTo(0, space);
                            directContent.LineTo(length, space);
                            directContent.Stroke();
                            directContent.MoveTo(space, 0);
                            directContent.LineTo(space, length);
                            directContent.Stroke();
                            //Tacca orizzontale e verticale in basso a sx
                            directContent.MoveTo(0, rectangle.Height - space);
                            directContent.LineTo(length, rectangle.Height - space);
                            directContent.Stroke();
                            directContent.MoveTo(space, rectangle.Height);
                            directContent.LineTo(space, rectangle.Height - length);
                            directContent.Stroke();
                            //Tacca orizzontale e verticale in alto a dx
                            directContent.MoveTo(rectangle.Width, space);
                            directContent.LineTo(rectangle.Width - length, space);
                            directContent.Stroke();
                            directContent.MoveTo(rectangle.Width - space, 0);
                            directContent.LineTo(rectangle.Width - space, length);
                            directContent.Stroke();
                            //Tacca orizzontale e verticale in basso a dx
                            directContent.MoveTo(rectangle.Width, rectangle.Height - space);
                            directContent.LineTo(rectangle.Width - length, rectangle.Height - space);
                            directContent.Stroke();
                            directContent.MoveTo(rectangle.Width - space, rectangle.Height);
                            directContent.LineTo(rectangle.Width - space, rectangle.Height - length);
                            directContent.Stroke();
                        }
                    }

                    // The document is closed inside the writer's using block, so the PDF is
                    // finished before the writer and stream are disposed.
                    document.Close();
                }
            }
        }

        private List<SectionItem> GetSectionItems(IEnumerable<OrderLine> orderLines, DirectoryInfoEx directory)
        {
            // The names are built from product id, order line Oid and a two-digit page position,
            // for example "P1_17_03.jpg". The Oid keeps lines of the same product apart.
            Func<string, OrderPage, string> getFileName = (productId, page) =>
                $"{productId}_{page.OrderLine.Oid}_{page.Position:00}.jpg";

            var result = new List<SectionItem>();
            foreach (var orderLine in orderLines)
            {
                var harrierOutputProfileChannel = (HarrierOutputProfileChannel)orderLine.OutputProfileChannel;
                bool asPdf = harrierOutputProfileChannel.AsPdf;

                ICollection<OrderPage> pages = orderLine.GetSortedPages();
                foreach (var page in pages)
                {
                    // The status is checked before every page is composed, so it is seen between
                    // pages and not only once per order line.
                    CheckStatus();

                    // All pages of the line are composed here before any output file is created.
                    page.Compose();
                }

                // When prices apply per order line, the whole line is one item carrying the line
                // quantity. That item is either one multi-page PDF named after the first page or
                // one JPEG per page. Otherwise every page becomes its own item with its own
                // quantity.
                if (orderLine.Product.SupportsPricesPerOrderLine)
                {
                    var item = new SectionItem();
                    result.Add(item);

                    item.Quantity = orderLine.Quantity;

                    if (asPdf)
                    {
                        string fileName = getFileName(harrierOutputProfileChannel.ProductId, pages.First());
                        // This swaps the ".jpg" from the name pattern for ".pdf". At the JPEG
                        // branches the same call leaves the name unchanged.
                        fileName = Path.ChangeExtension(fileName, ".pdf");
                        // GetUniqueChildFile supplies a name that does not clash with files
                        // already in the order folder.
                        var image = directory.GetUniqueChildFile(fileName);
                        ConvertToPdf(image.FullName, pages, orderLine, harrierOutputProfileChannel, 0, 0);
                        item.Files.Add(image);
                    }
                    else
                    {
                        foreach (var page in pages)
                        {
                            string fileName = getFileName(harrierOutputProfileChannel.ProductId, page);
                            fileName = Path.ChangeExtension(fileName, ".jpg");
                            var image = directory.GetUniqueChildFile(fileName);
                            var file = page.Compose();
                            // The composed page is copied, not moved, so the page's own file stays
                            // where it is.
                            file.CopyTo(image.FullName, true);
                            item.Files.Add(image);
                        }
                    }
                }
                else
                {
                    foreach (var page in pages)
                    {
                        var item = new SectionItem();
                        result.Add(item);

                        item.Quantity = page.Quantity;
                        if (asPdf)
                        {
                            string fileName = getFileName(harrierOutputProfileChannel.ProductId, page);
                            fileName = Path.ChangeExtension(fileName, ".pdf");
                            var image = directory.GetUniqueChildFile(fileName);
                            ConvertToPdf(image.FullName, new List<OrderPage> { page }, orderLine, harrierOutputProfileChannel, 0, 0);
                            item.Files.Add(image);
                        }
                        else
                        {
                            string fileName = getFileName(harrierOutputProfileChannel.ProductId, page);
                            fileName = Path.ChangeExtension(fileName, ".jpg");
                            var image = directory.GetUniqueChildFile(fileName);
                            var file = page.Compose();
                            file.CopyTo(image.FullName, true);
                            item.Files.Add(image);
                        }
                    }
                }
            }
            return result;
        }

        private class SectionItem
        {
            /// <summary>
            /// The default of 1 is always overwritten by the line or page quantity before the item
            /// is used.
            /// </summary>
            public int Quantity = 1;
            public List<FileInfoEx> Files = new List<FileInfoEx>();
        }
    }
}
