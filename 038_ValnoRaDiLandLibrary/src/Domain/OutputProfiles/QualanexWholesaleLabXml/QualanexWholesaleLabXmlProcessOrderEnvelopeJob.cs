/*
 * Builds the delivery folder for one order envelope. Each page image is composed into a temporary
 * directory, and an XML order document is written beside it listing images, customer, shipping
 * address, payment totals and order lines; the directory is then renamed to its final archive
 * name. CreateOrderDirectory does all this in one pass and calls AddEndUserAddressElements to fill
 * the same address fields into two nodes. Image ids and order line ids are counters shared by all
 * order lines, so each uri in the images list matches an image id referenced from an order line.
 */
using System;
using System.Linq;

using System.IO;
using System.Xml.Linq;
using System.Threading;
using System.Globalization;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLabXml {
    internal class QualanexWholesaleLabXmlProcessOrderEnvelopeJob : Jobs.TransferOrderCreationProcessOrderEnvelopeJob {       

        public QualanexWholesaleLabXmlProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory) {
        }

        /// <summary>
        /// Needs at least one order line in the envelope, since First() throws
        /// InvalidOperationException on an empty sequence; the profile and every line's channel
        /// must be the Qualanex types or the casts throw InvalidCastException.
        /// </summary>
        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory) {
            Session session = orderEnvelope.Session;

            Settings settings = Settings.GetSettings(session);

            QualanexWholesaleLabXmlOutputProfile outputProfile = (QualanexWholesaleLabXmlOutputProfile)orderEnvelope.OutputProfile;
            OrderLine firstOrderLine = orderEnvelope.OrderLinesInThisEnvelope.First();
            QualanexWholesaleLabXmlOutputProfileChannel outputProfileChannel = (QualanexWholesaleLabXmlOutputProfileChannel)firstOrderLine.OutputProfileChannel;

            // This gives a fixed "." decimal separator and two decimals whatever the thread
            // culture. The group separator is empty, so 1234.5 is written as "1234.50".
            NumberFormatInfo nf = new NumberFormatInfo();
            nf.NumberDecimalDigits = 2;
            nf.NumberDecimalSeparator = ".";
            nf.NumberGroupSeparator = "";

            var slash = "-";
            // The archive name is the order date in "yyyyMMdd-HHmm" form, a "-", then the envelope
            // number, so envelope 42 gives "yyyyMMdd-HHmm-42".
            var archiveName = string.Join(slash, new[] { orderEnvelope.Order.Date.ToString("yyyyMMdd-HHmm"), orderEnvelope.Number });
            // Images and the XML are written under this .TMP name first; the final archive name
            // only appears with the rename at the very end.
            var tempdir = directory.GetChildDirectory(Path.ChangeExtension(archiveName, ".TMP"));

            var xorders = new XElement("orders");
            var ximages = new XElement("images");
            var xordersession = new XElement("ordersession");
            // The root holds the images list first, then the order session; uri elements are
            // appended to ximages later, while order lines are processed.
            xorders.Add(new object[] { ximages, xordersession });

            var xcustomer = new XElement("customer");
            var xcustomerid = outputProfile.CustomerID;
            // PadLeft fills to twelve characters with leading zeros, so "4711" becomes
            // "000000004711"; longer IDs are left as they are.
            xcustomer.Add(new XElement("customerid", xcustomerid.PadLeft(12, '0')));

            // The same end-user address is written into the customer node here and into the
            // shipping address below.
            AddEndUserAddressElements(orderEnvelope, xcustomer);

            var xorder = new XElement("order", new XAttribute("ptid", 300000));
            xordersession.Add(new object[] { xcustomer, xorder });

            xorder.Add(new XElement("orderid", orderEnvelope.Number));
            // This is the local time when the XML is generated, not the order date used in the
            // archive name.
            xorder.Add(new XElement("orderdate", DateTime.Now.ToString("yyyyMMddHHmmss")));

            var xshippingaddress = new XElement("shippingaddress");
            AddEndUserAddressElements(orderEnvelope, xshippingaddress);
            xorder.Add(xshippingaddress);

            decimal orderImagesPrice = orderEnvelope.Price;
            decimal outputProfilesFee = orderEnvelope.Order.GetOutputProfilesFee();

            decimal totalShippingPrice = 0m;
            decimal expressShippingPrice = 0m;

            if (orderEnvelope.Order.ExpressShippingMethod) {
                expressShippingPrice = 0m;
                totalShippingPrice += expressShippingPrice;
            }

            var shippingProductNumber = outputProfile.ShippingFeeProductNumber;
            // When the service fee is included and the fixed fee covers at least the output
            // profiles fee, that fee is taken off the images price; for example, Price 30.00 and
            // profiles fee 2.00 give 28.00.
            if (orderEnvelope.IncludeServiceFee && orderEnvelope.FixFee >= outputProfilesFee) {
                orderImagesPrice -= outputProfilesFee;
            }

            orderImagesPrice += totalShippingPrice;

            decimal totalOrderLinesPrice = orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.Price - x.VatAmount);

            // What is left of the envelope price after all line prices are removed; 28.00 against
            // lines summing to 25.00 leaves 3.00, which becomes the shipping fee line below when
            // positive.
            decimal orderImagesPriceGross = orderImagesPrice - orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.Price);
            decimal priceCalcCheck = orderImagesPriceGross - totalShippingPrice;

            // Line VAT amounts plus VAT computed on the shipping price at the configured rate.
            decimal totalTaxes = orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.VatAmount) + CommonUtils.CalcVatAmount(totalShippingPrice, settings.VatRate);

            var totalPriceCurrency = "EUR";

            // Amounts use "N" with nf, so they always carry two decimals and a "." separator,
            // whatever the thread culture.
            xorder.Add(new XElement("payment", new object[] { new XAttribute("type", "pay_on_delivery"), new XElement("totalamount", orderImagesPrice.ToString("N", nf)), new XElement("tax", totalTaxes.ToString("N", nf)), new XElement("currency", totalPriceCurrency) }));


            var xoptions = new XElement("options", new XElement("enhancement", "0"), new XElement("deliverytype", "outlet"));

            if (expressShippingPrice > 0) {
                xoptions.Add(new XElement("express", "1"));
            }

            xorder.Add(xoptions);

            var imageid = 1;
            var orderlineid = 1;

            // The UI culture's two-letter language picks the translated product, color and size
            // names, while the summary call below asks for "en".
            var currCultureCode = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope) {
                var productSummary = orderLine.GetSingleOrderLineSummary("en");
                var productName = orderLine.Product.GetTranslatedString(currCultureCode, "Name", StringUtils.OrDefault(orderLine.Product.Name, ""));

                var orderLineOutputProfileChannel = (QualanexWholesaleLabXmlOutputProfileChannel)orderLine.OutputProfileChannel;

                var orderPages = orderLine.GetSortedPages();

                // The product id starts as the channel code; a color replaces it, and a size
                // replaces it again, also replacing the color name in the suffix. A line with
                // color Red and size A4 gets the size code and the name "Product A4".
                string productId = orderLineOutputProfileChannel.Code;
                string summaryColor = string.Empty;

                if (orderLine.Color != null) {
                    productId = orderLine.Color.Code;
                    summaryColor = orderLine.Color.GetTranslatedString(currCultureCode, "Name", orderLine.Color.Name);
                }
                if (orderLine.Size != null) {
                    productId = orderLine.Size.Code;
                    summaryColor = orderLine.Size.GetTranslatedString(currCultureCode, "Name", orderLine.Size.Name);
                }

                productName = (productName + " " + summaryColor).Trim();

                // Two layouts: with prices per order line, one orderline element per order line
                // lists all its images; otherwise each page becomes its own orderline and the line
                // price is split over the pages.
                if (orderLine.Product.SupportsPricesPerOrderLine) {
                    decimal xorderLinePriceTotal = orderLine.Price;
                    // Unit price is the line total divided by quantity, e.g. 12.00 for 4 gives
                    // 3.00; a zero quantity throws DivideByZeroException.
                    decimal xorderLinePriceModified = xorderLinePriceTotal / orderLine.Quantity;

                    XElement xorderLine = new XElement("orderline",
                        new XAttribute("id", orderlineid++),
                        new XAttribute("productid", productId),
                        new XAttribute("name", productName)
                        );

                    xorder.Add(xorderLine);
                    XElement ximageids = new XElement("imageids");
                    xorderLine.Add(ximageids);

                    xorderLine.Add(new XElement("quantity", orderLine.Quantity));
                    xorderLine.Add(new XElement("price", xorderLinePriceModified.ToString("N", nf)));
                    xorderLine.Add(new XElement("total", xorderLinePriceTotal.ToString("N", nf)));

                    foreach (var contentPage in orderPages) {
                        var composedImage = contentPage.Compose();
                        // Files are named from the eight-digit image id, so image 3 is
                        // "00000003.jpg".
                        var composedImageFileName = tempdir.GetUniqueChildFile(imageid.ToString("00000000") + ".jpg");
                        composedImage.CopyThroughtTo(composedImageFileName.FullName);

                        // The uri id equals the id added to this line's imageids, linking image
                        // list and order line.
                        var jobXImage = new XElement("uri", new XAttribute("id", imageid), new XAttribute("title", composedImageFileName.Name), composedImageFileName.Name);
                        ximages.Add(jobXImage);
                        ximageids.Add(new XElement("image", new XAttribute("id", imageid)));
                        imageid++;
                    }
                } else {
                    // The price is spread by print count: each page gets the remaining price
                    // divided by the remaining prints, rounded to cents, times its quantity.
                    int pagesCount = orderLine.CountTotalPrints();
                    decimal orderLinePriceRemainder = orderLine.Price;

                    foreach (OrderPage orderPage in orderPages) {
                        // Tracing 10.00 over three pages of one print each: 10/3 rounds to 3.33,
                        // leaving 6.67; 6.67/2 = 3.335 rounds to even, 3.34, leaving 3.33; the
                        // last page gets 3.33, so the totals add back to 10.00.
                        decimal orderLinePriceTotal = Math.Round(orderLinePriceRemainder/pagesCount, 2);
                        decimal orderLinePriceModified = orderLinePriceTotal;
                        decimal orderLinePriceUnit = orderLinePriceModified * orderPage.Quantity;

                        // Shrinking both the count and the remainder makes the last page absorb
                        // any rounding difference.
                        pagesCount -= orderPage.Quantity;
                        orderLinePriceRemainder -= orderLinePriceUnit;

                        var composedImage = orderPage.Compose();
                        var composedImageFileName = tempdir.GetUniqueChildFile(imageid.ToString("00000000") + ".jpg");
                        composedImage.CopyThroughtTo(composedImageFileName.FullName);

                        var jobXImage = new XElement("uri", new XAttribute("id", imageid), new XAttribute("title", composedImageFileName.Name), composedImageFileName.Name);
                        ximages.Add(jobXImage);

                        XElement xorderLine = new XElement("orderline",
                            new XAttribute("id", orderlineid++),
                            new XAttribute("productid", productId),
                            new XAttribute("name", productName)
                            );

                        // Each per-page orderline references exactly the one image composed for
                        // it.
                        xorderLine.Add(new XElement("imageids", new XElement("image", new XAttribute("id", imageid))));

                        xorderLine.Add(new XElement("quantity", orderPage.Quantity));
                        xorderLine.Add(new XElement("price", orderLinePriceModified.ToString("N", nf)));
                        xorderLine.Add(new XElement("total", orderLinePriceUnit.ToString("N", nf)));

                        xorder.Add(xorderLine);
                        imageid++;
                    }
                }
            }

            // A shipping fee line is written only when a product number is set and the price
            // remainder is above zero; it has quantity 1 and that remainder as both price and
            // total.
            if (StringUtils.HasContent(shippingProductNumber) && orderImagesPriceGross > 0m) {
                var orderLine = new XElement("orderline",
                        new XAttribute("id", orderlineid++),
                        new XAttribute("productid", shippingProductNumber),
                        new XAttribute("name", shippingProductNumber)
                        );
                xorder.Add(orderLine);

                orderLine.Add(new XElement("quantity", 1));
                orderLine.Add(new XElement("price", orderImagesPriceGross.ToString("N", nf)));
                orderLine.Add(new XElement("total", orderImagesPriceGross.ToString("N", nf)));
                ++imageid;
            }

            // The XML is named after the envelope number and saved only after all images are in
            // the directory.
            var orderPath = tempdir.GetChildFile(orderEnvelope.Number + ".xml").FullName;
            xorders.Save(orderPath);

            // Renaming last means a directory under the archive name already holds both the images
            // and the XML.
            tempdir.Rename(archiveName);
        }

        /// <summary>
        /// Parses the order's address XML and reads attributes from its root element; FirstName
        /// falls back to DeliverTo, and every other field falls back to an empty string. A null
        /// AddressElement adds nothing, and malformed XML makes XElement.Parse throw XmlException.
        /// </summary>
        private void AddEndUserAddressElements(OrderEnvelope orderEnvelope, XElement node) {
            string endUserAddress = orderEnvelope.Order.AddressElement;
            if (endUserAddress != null) {
                XElement xendUserAddress = XElement.Parse(endUserAddress);

                var name = xendUserAddress.GetAttributeValueOrDefault("DeliverTo", String.Empty);

                node.Add(new XElement("firstname", xendUserAddress.GetAttributeValueOrDefault("FirstName", name)));
                node.Add(new XElement("lastname", xendUserAddress.GetAttributeValueOrDefault("LastName", string.Empty)));
                node.Add(new XElement("street", xendUserAddress.GetAttributeValueOrDefault("Street1", string.Empty)));
                node.Add(new XElement("city", xendUserAddress.GetAttributeValueOrDefault("City", string.Empty)));
                node.Add(new XElement("zip", xendUserAddress.GetAttributeValueOrDefault("PostalCode", string.Empty)));
                node.Add(new XElement("countrycode", xendUserAddress.GetAttributeValueOrDefault("Country", string.Empty)));
                node.Add(new XElement("phone", xendUserAddress.GetAttributeValueOrDefault("Phone", string.Empty)));
                node.Add(new XElement("email", xendUserAddress.GetAttributeValueOrDefault("Email", string.Empty)));
            }
        }

        private void AddShopAddressElements(QualanexWholesaleLabXmlOutputProfile outputProfile, XElement node) {
        }
    }
}
