/*
 * Exports one order envelope for the Lannelix lab. CreateOrderDirectory first refreshes the lab
 * file and checks the order. It then composes every page of every envelope line, copies each page
 * into a directory named after the envelope number, writes order.xml, and finally tries to start
 * an external program. The XML puts header data from the output profile and order together with
 * one OrderLine per envelope line. Each line holds either one composition item or one item per
 * page. Item pricing changes RemainingPriceToUse on the shared OrderProductPrice objects, so the
 * order in which lines and pages are visited decides how a discounted total is split across items.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix
{
    /// <summary>
    /// Writes one order directory per envelope: a JPEG per composed page plus order.xml in the
    /// Lannelix production-order format.
    /// </summary>
    class LannelixProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        /// <summary>
        /// The separators are quoted literals, so the culture cannot replace them. Hours use a
        /// 24-hour clock, and the fraction is always written as a literal .000 instead of real
        /// milliseconds.
        /// </summary>
        private const string dateTimePattern = @"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'000";
        private readonly string referenceDate;

        public LannelixProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory)
        {
            // Taken once, when the job is created, and reused for the root Created element and for
            // Created and Modified on every OrderLine, so all of them carry the same time even if
            // processing happens later.
            referenceDate = DateTime.Now.ToString(dateTimePattern);
        }
        
        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            LannelixOutputProfile outputProfile = (LannelixOutputProfile)orderEnvelope.OutputProfile;
            outputProfile.UpdateLannelixLabFile();
            
            Order order = orderEnvelope.Order;
            outputProfile.VerifyOrderPreProcessParameters(order);
            // CreateOrderXml parses this string with XElement.Parse, so the order cannot be
            // exported without it.
            if (String.IsNullOrEmpty(order.LannelixOrderPricingElement))
                throw new ApplicationException(); //errore xpo di oggetti non salvati

            string orderNumber = orderEnvelope.Number;
            DirectoryInfoEx orderDirectory = directory.GetChildDirectory(orderNumber);
            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                foreach (OrderPage orderPage in orderLine.GetSortedPages())
                {
                    // Each composed page is copied under the name of its GlobalUniqueId with a
                    // .jpg extension, which is the same name GetOrderItem and
                    // GetCompositionOrderItem write into FileName. The copy overwrites any
                    // existing file of that name.
                    FileInfoEx jpegFile = orderPage.Compose();
                    string name = Path.ChangeExtension(orderPage.GlobalUniqueId.ToString(), ".jpg");
                    FileInfoEx newJpegFile = orderDirectory.GetUniqueChildFile(name);
                    jpegFile.CopyTo(newJpegFile.FullName, true);
                }
            }

            // Called only after every page image has been copied, so order.xml is written into a
            // directory that already holds its images.
            CreateOrderXml(outputProfile, orderEnvelope, orderNumber, orderDirectory.GetChildFile("order.xml").FullName);

            // Runs last, after order.xml is saved; any failure to start the program is logged and
            // does not fail the job.
            StartPixBoxTA2();
        }

        
        private void CreateOrderXml(LannelixOutputProfile outputProfile, OrderEnvelope envelope, string orderNumber, string path)
        {
            List<XElement> orderLines = new List<XElement>();
            orderLines = GetOrderLines(envelope);

            XDeclaration dec = new XDeclaration("1.0", "UTF-8", "yes");
            XDocument doc = new XDocument(dec);            
            // Null children are skipped by LINQ to XML, so when an order has no promotion the
            // element is simply left out. The pricing and promotion strings are parsed as XML, and
            // malformed text throws here before anything is saved. Delivery data comes from the
            // output profile, while the account and billing names come from the order's end-user
            // name.
            doc.Add(
                new XElement("ProductionOrder",
                        new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),                        
                        new XElement("OrderID", Guid.NewGuid()),
                        new XElement("OrderNumber", orderNumber),
                        new XElement("DomainName", "Lanrenex-Lannelix"),
                        new XElement("DomainID", outputProfile.DomainID),
                        new XElement("AccountLastName", envelope.Order.PurgedEndUserName),
                        new XElement("AccountFirstName", string.Empty),
                        new XElement("AccountEmail", string.Empty),
                        new XElement("AccountMobilePhoneNumber", string.Empty),
                        new XElement("DeliveryAddress",
                            new XAttribute("DropOffPointPartnerID", outputProfile.DropOffPointPartnerID),
                            new XAttribute("DropOffPointID", outputProfile.DropOffPointID),
                            new XElement("LastName", outputProfile.LastName),
                            new XElement("FirstName", outputProfile.FirstName),
                            new XElement("Line1", outputProfile.AddressLine1),
                            new XElement("City", outputProfile.City),
                            new XElement("ZipCode", outputProfile.ZipCode),
                            new XElement("CountryISO3", outputProfile.CountryISO3)),
                        new XElement("BillingAddress",
                            new XElement("LastName", envelope.Order.PurgedEndUserName),
                            new XElement("FirstName", string.Empty),
                            new XElement("CountryISO3", outputProfile.CountryISO3)),
                        new XElement("CurrencyISO", "EUR"),
                        new XElement("LanguageISO", GetLanguageISO(envelope.Order.UserLanguage)),
                        new XElement("DeliveryMethod",
                            new XAttribute("DeliveryMethodID", "3"), "Pickup"),
                        new XElement("PaymentMethod",
                            new XAttribute("OnlinePayment", "false")),
                        new XElement("PointOfSaleID", outputProfile.PointOfSaleID),
                        new XElement("PointOfSaleName", "Lannelix by smartphoto – Kiosks"),
                        new XElement("OrderDate", envelope.Order.Date.ToString(dateTimePattern)),
                        new XElement("ReferenceDate", envelope.Order.Date.ToString(dateTimePattern)),
                        new XElement("Created", referenceDate),
                        new XElement("SoftwareVersion", new AssemblyInformation(Assembly.GetEntryAssembly()).InformationalVersion),
                        new XElement("SoftwareType", "LANRENEX"),// Protocol 1.3.1 / Guardandolo, il tag non è facoltativo
                        GetOrderPromotion(envelope.Order),
                        XElement.Parse(envelope.Order.LannelixOrderPricingElement),
                        orderLines));

            // Saved with the UTF-8 declaration built above, replacing any order.xml already at
            // that path.
            doc.Save(path);
        }

        /// <summary>
        /// A composition becomes one item priced for the whole line quantity, listing each page
        /// image in sorted order. Non-composition lines instead get one item per page from
        /// GetOrderItem.
        /// </summary>
        private XElement GetCompositionOrderItem(OrderLine line)
        {
            XElement orderItem = new XElement("OrderItem");
            orderItem.Add(new XElement("OrderItemID", Guid.NewGuid()));
            orderItem.Add(new XElement("Quantity", line.Quantity));
            orderItem.Add(new XElement("FreeAmount", "0"));
            orderItem.Add(new XElement("BaseAmount", "0"));
            orderItem.Add(new XElement("VariableAmount", line.Product.GetLannelixVariableAmountValue()));
            orderItem.Add(GetOrderItemPricing(line, line.Quantity));

            foreach (OrderPage page in line.GetSortedPages())
            {
                string pageName = Path.ChangeExtension(page.GlobalUniqueId.ToString(), ".jpg");
                orderItem.Add(new XElement("ImageFile", new XElement("FileName", pageName)));
            }

            return orderItem;
        }

        /// <summary>
        /// The match is exact and case-sensitive. For example, "fr" gives "fr", while "FR", "it",
        /// null or an empty string all fall back to "en".
        /// </summary>
        private string GetLanguageISO(string language)
        {
            string[] values = { "en", "nl", "fr", "de" };
            if(!string.IsNullOrEmpty(language) && values.Contains(language))
                return language;
         
            return values.First();
        }

        /// <summary>
        /// Builds one item per page, priced for that page's own quantity. The channel is cast to
        /// LannelixOutputProfileChannel, so the line must belong to a Lannelix channel. A matte
        /// option is added for matte paper, and a white-border option when the channel flag is set;
        /// each option is added separately.
        /// </summary>
        private XElement GetOrderItem(OrderPage page)
        {
            Guid guid = page.GlobalUniqueId;
            string pageNumber = Path.ChangeExtension(guid.ToString(), ".jpg");
            string originalFileName = page.FileName;

            XElement orderItem = new XElement("OrderItem");
            orderItem.Add(new XElement("OrderItemID", Guid.NewGuid()));
            orderItem.Add(new XElement("Description", pageNumber));
            orderItem.Add(new XElement("Quantity", page.Quantity));
            orderItem.Add(new XElement("FreeAmount", "0"));
            orderItem.Add(new XElement("BaseAmount", "0"));
            orderItem.Add(new XElement("VariableAmount", page.OrderLine.Product.GetLannelixVariableAmountValue()));
            orderItem.Add(GetOrderItemPricing(page.OrderLine, page.Quantity));
            
            if (page.OrderLine.PaperType == PaperType.Matte)
                orderItem.Add(new XElement("OrderItemOptionID", new XAttribute("Idref", "OptionMatte")));

            LannelixOutputProfileChannel outputProfile = (LannelixOutputProfileChannel)page.OrderLine.OutputProfileChannel;
            if(outputProfile.OptionWhiteBorder)
                orderItem.Add(new XElement("OrderItemOptionID", new XAttribute("Idref", "OptionWhiteBorder")));

            orderItem.Add(new XElement("ImageFile",
                new XElement("FileName", pageNumber),
                new XElement("OriginalFileName", originalFileName)
                ));

            return orderItem;
        }

        /// <summary>
        /// Uses the first OrderProductPrice that matches product, paper type and line guid, and
        /// returns null when none matches, so the caller leaves the pricing element out. Calls with
        /// the same match share RemainingPriceToUse.
        /// </summary>
        private XElement GetOrderItemPricing(OrderLine orderLine, int quantity)
        {
            foreach (OrderProductPrice orderProductPrice in orderLine.Order.OrderProductPrices)
            {
                if (orderProductPrice.Product == orderLine.Product && orderProductPrice.PaperType == orderLine.PaperType && orderLine.CurrentOrderLineGuid == orderProductPrice.CurrentOrderLineGuid)
                {
                    // A negative remainder while a discount exists is taken as not yet started, so
                    // it is set to the line's discounted Price; without a discount, a negative
                    // remainder leaves every item at full price.
                    if (orderProductPrice.RemainingPriceToUse < 0 && orderProductPrice.Discount > 0)
                        orderProductPrice.RemainingPriceToUse = orderProductPrice.Price;
                    
                    decimal price = orderProductPrice.UnitPrice * quantity;
                    decimal priceWithoutDiscount = orderProductPrice.UnitPrice * quantity;

                    // Uses up the discounted total item by item. For example, with UnitPrice 0.50
                    // and Price 3.00, a first item of quantity 4 costs 2.00 and leaves 1.00. A
                    // second item of quantity 4 is capped at 1.00 and leaves 0, and later items
                    // are priced 0. PriceWODiscount always stays at UnitPrice times quantity.
                    if (orderProductPrice.RemainingPriceToUse >= 0)
                    {
                        if (orderProductPrice.RemainingPriceToUse >= price)
                            orderProductPrice.RemainingPriceToUse -= price;
                        else
                        {
                            price = orderProductPrice.RemainingPriceToUse;
                            orderProductPrice.RemainingPriceToUse = 0;
                        }
                    }

                    XElement orderItemPricing = new XElement("OrderItemPricing", "");
                    orderItemPricing.Add(new XAttribute("Party", "Consumer"));                    
                    orderItemPricing.Add(new XAttribute("Price", LannelixUtils.FormatDecimal(price)));
                    orderItemPricing.Add(new XAttribute("PriceWODiscount", LannelixUtils.FormatDecimal(priceWithoutDiscount)));
                    orderItemPricing.Add(new XAttribute("VatRate", LannelixUtils.FormatDecimal(orderProductPrice.VatRate)));
                    orderItemPricing.Add(new XAttribute("UnitPrice", LannelixUtils.FormatDecimal(orderProductPrice.UnitPrice)));
                    orderItemPricing.Add(new XAttribute("VariableUnitPrice", LannelixUtils.FormatDecimal(0)));

                    return orderItemPricing;
                }
            }

            return null;
        }

        /// <summary>
        /// Every OrderLine gets a fresh ID, the channel's product ID and code, the shared
        /// referenceDate, and line pricing ahead of its items. A missing pricing match leaves the
        /// pricing element out.
        /// </summary>
        private XElement GetOrderLine(OrderLine line)
        {
            LannelixOutputProfileChannel outputProfile = (LannelixOutputProfileChannel)line.OutputProfileChannel;

            XElement orderLine = new XElement("OrderLine");
            orderLine.Add(new XAttribute("Modality", "Normal"));
            orderLine.Add(new XElement("OrderLineID", Guid.NewGuid()));
            orderLine.Add(new XElement("ProductID", outputProfile.ProductID));
            orderLine.Add(new XElement("ProductCode", outputProfile.ProductCode));
            orderLine.Add(new XElement("Created", referenceDate));
            orderLine.Add(new XElement("Modified", referenceDate));
            orderLine.Add(GetOrderLinePricing(line));

            if (line.Product.IsComposition)
            {
                orderLine.Add(GetCompositionOrderItem(line));
            }
            else
            {
                foreach (OrderPage page in line.GetSortedPages())
                    orderLine.Add(GetOrderItem(page));
            }

            return orderLine;
        }

        /// <summary>
        /// Matches on product, paper type and line guid, as item pricing does;
        /// PriceWODiscount adds the discount back onto the price.
        /// </summary>
        private XElement GetOrderLinePricing(OrderLine orderLine)
        {
            foreach (OrderProductPrice orderProductPrice in orderLine.Order.OrderProductPrices)
            {
                if (orderProductPrice.Product == orderLine.Product && orderProductPrice.PaperType == orderLine.PaperType && orderLine.CurrentOrderLineGuid == orderProductPrice.CurrentOrderLineGuid)
                {
                    XElement orderLinePricing = new XElement("OrderLinePricing", "");
                    orderLinePricing.Add(new XAttribute("Party", "Consumer"));
                    orderLinePricing.Add(new XAttribute("Price", LannelixUtils.FormatDecimal(orderProductPrice.Price)));
                    orderLinePricing.Add(new XAttribute("PriceWODiscount", LannelixUtils.FormatDecimal(orderProductPrice.Price + orderProductPrice.Discount)));
                    orderLinePricing.Add(new XAttribute("VatRate", LannelixUtils.FormatDecimal(orderProductPrice.VatRate)));
                    orderLinePricing.Add(new XAttribute("UnitPrice", LannelixUtils.FormatDecimal(orderProductPrice.UnitPrice)));
                    orderLinePricing.Add(new XAttribute("VariableUnitPrice", LannelixUtils.FormatDecimal(0)));

                    // For example, a Price of 3.00 with a Discount of 1.00 writes PriceWODiscount
                    // 4.00 and an OrderLineAdvantage of 1.00. With no discount, the advantage
                    // element is left out.
                    if (orderProductPrice.Discount > 0)
                        orderLinePricing.Add(new XElement("OrderLineAdvantage", new XAttribute("AdvantageAmount", LannelixUtils.FormatDecimal(orderProductPrice.Discount))));

                    return orderLinePricing;
                }
            }

            return null;
        }

        /// <summary>
        /// Visits lines in the same order as the image copy loop in CreateOrderDirectory, so item
        /// pricing uses up remainders in that order.
        /// </summary>
        private List<XElement> GetOrderLines(OrderEnvelope envelope)
        {
            List<XElement> orderLines = new List<XElement>();
            foreach(OrderLine orderLine in envelope.OrderLinesInThisEnvelope)
                orderLines.Add(GetOrderLine(orderLine));

            return orderLines;
        }

        /// <summary>
        /// Returns null when the order has no promotion text; the XML constructor in CreateOrderXml
        /// then leaves the element out.
        /// </summary>
        private XElement GetOrderPromotion(Order order)
        {
            if (!String.IsNullOrEmpty(order.LannelixOrderPromotionElement))
                return XElement.Parse(order.LannelixOrderPromotionElement);

            return null;
        }

        private void StartPixBoxTA2()
        {
            try
            {
                // The path is fixed, and the program is started only if the file exists; otherwise
                // nothing happens.
                string path = @"C:\zero\exes\PixBoxTA2.exe";
                if (File.Exists(path))
                    System.Diagnostics.Process.Start(path);
            }
            catch(Exception ex)
            {
                Logger.Error("Errore in StartPixBoxTA2", ex);
            }
        }
    }
}
