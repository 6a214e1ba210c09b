/*
 * Writes one order envelope as a directory of page images plus an XML order file.
 * CreateOrderDirectory builds an "orders" document with three parts: image URIs, a customer block,
 * and an order holding payment, options and order lines. Everything is written into a ".TMP"
 * directory, and the directory is renamed to its final id only at the end. Prices come from the
 * envelope and its lines. Lines priced per order line become one XML line, and the other lines are
 * split into one XML line per page. AddEndUserAddressElements fills the customer and shipping
 * blocks from the order's stored address XML.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using System.Globalization;
using System.Threading;
using System.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GenericXml {
    internal class QualanexWholesaleLabXmlProcessOrderEnvelopeJob :
        Jobs.TransferOrderCreationProcessOrderEnvelopeJob {
        public QualanexWholesaleLabXmlProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey,destinationDirectory) {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory) {
            var settings = Settings.GetSettings(orderEnvelope.Session);

            GenericXmlOutputProfile op = (GenericXmlOutputProfile) orderEnvelope.OutputProfile;
            // First() throws InvalidOperationException when the envelope has no order lines.
            var line = orderEnvelope.OrderLinesInThisEnvelope.First();
            GenericXmlOutputProfileChannel channel = (GenericXmlOutputProfileChannel) line.OutputProfileChannel;
            // With the "N" format this gives two decimals, a dot separator and no grouping, so
            // 1234.5 is written as "1234.50".
            NumberFormatInfo provider = new NumberFormatInfo()
            {
                NumberDecimalDigits = 2,
                NumberDecimalSeparator = ".",
                NumberGroupSeparator = ""
            };

            var numSeparator = "-";
            // The final directory name is the order date formatted as yyyyMMdd-HHmm, then "-",
            // then the envelope number.
            var new_order_id = String.Join(numSeparator, new string[]{ orderEnvelope.Order.Date.ToString("yyyyMMdd-HHmm"), orderEnvelope.Number });
            // ChangeExtension appends ".TMP" to the id. The rename at the end turns it into the
            // final name, so the final-named directory appears only after all images and the XML
            // exist.
            var tmpDirectory = directory.GetChildDirectory(Path.ChangeExtension(new_order_id, ".TMP"));

            var ordersElem = new XElement("orders");
            var imagesElem = new XElement("images");
            var orderSessionElem = new XElement("ordersession");
            ordersElem.Add(imagesElem, orderSessionElem);

            var customerElem = new XElement("customer");
            // The retailer code is left-padded with zeros to 12 characters. Longer codes are kept
            // as they are, and a null code throws.
            customerElem.Add(new XElement("customerid", op.RetailerCode.PadLeft(12, '0')));
            AddEndUserAddressElements(orderEnvelope, customerElem);

            var orderElem = new XElement("order", new XAttribute("ptid", 300000));
            orderSessionElem.Add(customerElem, orderElem);
            orderElem.Add(new XElement("orderid", orderEnvelope.Number));
            // orderdate is the time the file is written, not the order's own date.
            orderElem.Add(new XElement("orderdate", DateTime.Now.ToString("yyyyMMddHHmmss")));

            var shippingAddressElem = new XElement("shippingaddress");
            AddEndUserAddressElements(orderEnvelope, shippingAddressElem);
            orderElem.Add(shippingAddressElem);

            // The total starts from the envelope price. The output-profiles fee is subtracted only
            // when the service fee is included and FixFee is at least that fee. For example, a
            // price of 30 with a fee of 5 and a FixFee of 5 gives 25.
            var totalAmount = orderEnvelope.Price;
            var outputProfilesFee = orderEnvelope.Order.GetOutputProfilesFee();
            var shippingFee = 0m;
            var expressFee = 0m;
            if (orderEnvelope.Order.ExpressShippingMethod) {
                expressFee = 0m;
                shippingFee += expressFee;
            }
            var shippingFeeProductionCode = op.ShippingFeeProductionCode;
            if (orderEnvelope.IncludeServiceFee && orderEnvelope.FixFee >= outputProfilesFee) {
                totalAmount -= outputProfilesFee;
            }
            totalAmount += shippingFee;
            // Whatever the total holds beyond the sum of the line prices goes to the shipping
            // line. For example, a total of 25 with lines summing to 20 leaves 5.
            var shippingLinePrice = totalAmount - orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.Price);
            // The tax is the lines' VAT plus VAT on the shipping fee at the global settings rate.
            var tax = orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.VatAmount) + CommonUtils.CalcVatAmount(shippingFee, settings.VatRate);
            var currency = "EUR";

            orderElem.Add(new XElement("payment",
                new XAttribute("type", "pay_on_delivery"),
                new XElement("totalamount", totalAmount.ToString("N", provider)),
                new XElement("tax", tax.ToString("N", provider)),
                new XElement("currency", currency)));

            var optionsElem = new XElement("options",
                new XElement("enhancement", "0"),
                new XElement("deliverytype", "outlet"));
            if (expressFee > 0m) {
                optionsElem.Add(new XElement("express", "1"));
            }
            orderElem.Add(optionsElem);

            var imageId = 1;
            var orderLineId = 1;
            // The current UI culture's two-letter code selects which translation of product and
            // variant names is used.
            var language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope) {
                var productName = orderLine.Product.GetTranslatedString(language, "Name", ValnoRa.Base.StringUtils.OrDefault(orderLine.Product.Name, ""));
                var lineChannel = (GenericXmlOutputProfileChannel) orderLine.OutputProfileChannel;
                var pages = orderLine.GetSortedPages();
                var productionCode = lineChannel.GetProductionCode(orderLine);
                var variantName = string.Empty;
                // When both a color and a size are set, the size is checked later and so wins for
                // both the production code and the variant name.
                if (orderLine.Color != null) {
                    productionCode = orderLine.Color.Code;
                    variantName = orderLine.Color.GetTranslatedString(language, "Name", orderLine.Color.Name);
                }
                if (orderLine.Size != null) {
                    productionCode = orderLine.Size.Code;
                    variantName = orderLine.Size.GetTranslatedString(language, "Name", orderLine.Size.Name);
                }
                // Trim removes the trailing space left when there is no variant name.
                productName = (productName + " " + variantName).Trim();

                // In this branch all pages share one XML line: its imageids list every page and
                // the price is split evenly. A quantity of 0 throws DivideByZeroException.
                if (orderLine.Product.SupportsPricesPerOrderLine) {
                    var lineTotal = orderLine.Price;
                    var unitPrice = lineTotal / orderLine.Quantity;
                    var orderLineElem = new XElement("orderline",
                        new XAttribute("id", orderLineId++),
                        new XAttribute("productid", productionCode),
                        new XAttribute("name", productName));
                    orderLineElem.SetAttributeValue("productcode", ValnoRa.Base.StringUtils.OrDefault(orderLine.Product.ProductCode, ""));
                    orderElem.Add(orderLineElem);
                    var imageIdsElem = new XElement("imageids");
                    orderLineElem.Add(imageIdsElem);
                    orderLineElem.Add(new XElement("quantity", orderLine.Quantity));
                    orderLineElem.Add(new XElement("price", unitPrice.ToString("N", provider)));
                    orderLineElem.Add(new XElement("total", lineTotal.ToString("N", provider)));

                    foreach (var page in pages) {
                        var composedFile = page.Compose();
                        // Images are named by a running id across the whole envelope, so id 1
                        // becomes "00000001.jpg". The uri uses dest.Name, so it matches whatever
                        // name was actually created.
                        var dest = tmpDirectory.GetUniqueChildFile(imageId.ToString("00000000") + ".jpg");
                        composedFile.CopyThroughtTo(dest.FullName);
                        imagesElem.Add(new XElement("uri",
                            new XAttribute("id", imageId),
                            new XAttribute("title", dest.Name),
                            dest.Name));
                        imageIdsElem.Add(new XElement("image", new XAttribute("id", imageId)));
                        imageId++;
                    }
                    // Skips the per-page pricing below for this line.
                    continue;
                }

                // Each page is charged the remaining price divided by the remaining prints,
                // rounded to cents with Math.Round's default to-even rule, so rounding leftovers
                // shift onto later pages. For example, a price of 10 over three single prints
                // gives 3.33, then 6.67/2 = 3.335, which rounds to 3.34, then 3.33. The pages add
                // up to 10.00.
                var remainingPrints = orderLine.CountTotalPrints();
                var remainingPrice = orderLine.Price;
                foreach (var page in pages) {
                    var pagePrice = Math.Round(remainingPrice / remainingPrints, 2);
                    var pageTotal = pagePrice * page.Quantity;
                    remainingPrints -= page.Quantity;
                    remainingPrice -= pageTotal;

                    var composedFile = page.Compose();
                    var dest = tmpDirectory.GetUniqueChildFile(imageId.ToString("00000000") + ".jpg");
                    composedFile.CopyThroughtTo(dest.FullName);
                    imagesElem.Add(new XElement("uri",
                        new XAttribute("id", imageId),
                        new XAttribute("title", dest.Name),
                        dest.Name));

                    // Each page gets its own order line, with its own id and a single image
                    // reference.
                    var pageLineElem = new XElement("orderline",
                        new XAttribute("id", orderLineId++),
                        new XAttribute("productid", productionCode),
                        new XAttribute("name", productName));
                    pageLineElem.SetAttributeValue("productcode", ValnoRa.Base.StringUtils.OrDefault(orderLine.Product.ProductCode, ""));
                    orderElem.Add(pageLineElem);
                    pageLineElem.Add(new XElement("imageids", new XElement("image", new XAttribute("id", imageId))));
                    pageLineElem.Add(new XElement("quantity", page.Quantity));
                    pageLineElem.Add(new XElement("price", pagePrice.ToString("N", provider)));
                    pageLineElem.Add(new XElement("total", pageTotal.ToString("N", provider)));
                    imageId++;
                }
            }

            // The shipping line is written only when a shipping production code is set and the
            // leftover amount is positive. It has no image references.
            if (ValnoRa.Base.StringUtils.HasContent(shippingFeeProductionCode) && shippingLinePrice > 0m) {
                var shippingLineElem = new XElement("orderline",
                    new XAttribute("id", orderLineId++),
                    new XAttribute("productid", shippingFeeProductionCode),
                    new XAttribute("name", shippingFeeProductionCode));
                orderElem.Add(shippingLineElem);
                shippingLineElem.Add(new XElement("quantity", 1));
                shippingLineElem.Add(new XElement("price", shippingLinePrice.ToString("N", provider)));
                shippingLineElem.Add(new XElement("total", shippingLinePrice.ToString("N", provider)));
            }

            // The XML file is named by the envelope number and saved inside the temporary
            // directory before the rename.
            var orderFile = tmpDirectory.GetChildFile(orderEnvelope.Number + ".xml").FullName;
            ordersElem.Save(orderFile);

            tmpDirectory.Rename(new_order_id);
        }

        /// <summary>
        /// Parses the order's AddressElement string and appends one child per field, using an empty
        /// string for any missing attribute. A missing FirstName falls back to DeliverTo. A null
        /// address adds nothing, and malformed XML makes XElement.Parse throw.
        /// </summary>
        private void AddEndUserAddressElements(OrderEnvelope orderEnvelope, XElement node) {
            if (orderEnvelope.Order.AddressElement != null) {
                XElement addressElem = XElement.Parse(orderEnvelope.Order.AddressElement);
                var deliverTo = addressElem.GetAttributeValueOrDefault("DeliverTo", string.Empty);
                node.Add(new XElement("firstname", addressElem.GetAttributeValueOrDefault("FirstName", deliverTo)));
                node.Add(new XElement("lastname", addressElem.GetAttributeValueOrDefault("LastName", string.Empty)));
                node.Add(new XElement("street", addressElem.GetAttributeValueOrDefault("Street1", string.Empty)));
                node.Add(new XElement("city", addressElem.GetAttributeValueOrDefault("City", string.Empty)));
                node.Add(new XElement("zip", addressElem.GetAttributeValueOrDefault("PostalCode", string.Empty)));
                node.Add(new XElement("countrycode", addressElem.GetAttributeValueOrDefault("Country", string.Empty)));
                node.Add(new XElement("phone", addressElem.GetAttributeValueOrDefault("Phone", string.Empty)));
                node.Add(new XElement("email", addressElem.GetAttributeValueOrDefault("Email", string.Empty)));
            }
        }
    }
}
