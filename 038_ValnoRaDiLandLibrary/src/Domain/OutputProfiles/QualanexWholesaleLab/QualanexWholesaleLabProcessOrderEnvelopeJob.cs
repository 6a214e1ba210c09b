/*
 * Builds the lab order package for one order envelope. A temporary directory named from the order
 * date, shop code and envelope number receives sequentially numbered JPG or PDF files for every
 * order line. An "orders" XML is built alongside, holding customer, shipping address, payment,
 * options, images and order lines, and is saved into that directory. A separate OrderInfo.xml is
 * written to the parent directory. The temporary directory is renamed to its final name as the
 * very last step. Fees come from the envelope, the order and the lab of the first line's channel,
 * and line prices are either taken whole per order line or spread page by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using ValnoRa.Base.Utils;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base;
using System.Xml;

using ValnoRa.DiLand.Library.Domain.Products;

using IText = iTextSharp.text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Windows;
using System.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab
{
    /// <summary>
    /// Specialises the base envelope job by overriding CreateOrderDirectory; everything else,
    /// including when that method runs, comes from the base class.
    /// </summary>
    class QualanexWholesaleLabProcessOrderEnvelopeJob : Jobs.TransferOrderCreationProcessOrderEnvelopeJob
    {
        /// <summary>
        /// Forwards the envelope key to the base job; the second base argument is always null here.
        /// </summary>
        public QualanexWholesaleLabProcessOrderEnvelopeJob(Object orderEnvelopeKey)
            : base(orderEnvelopeKey, null)
        {
        }

        /// <summary>
        /// Requires at least one order line, because First throws on an empty sequence. The output
        /// profile and every line's channel must also be the wholesale-lab types, or the casts
        /// throw. Files and the order XML are written into the .TMP directory first and the rename
        /// runs last, so a directory under the final name exists only once everything has been
        /// written into it.
        /// </summary>
        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            // Settings are read only for VatRate, used when computing the tax on the shipping fee.
            Settings settings = Settings.GetSettings(orderEnvelope.Session);

            QualanexWholesaleLabOutputProfile outputProfile = (QualanexWholesaleLabOutputProfile)orderEnvelope.OutputProfile;
            // Lab-dependent values for the whole envelope (customer number, fixed and express
            // fees, shipping product, currency) come from the first line's channel only. Each
            // line's own channel is still read later for its code, PDF flag and pixel sizes.
            OrderLine anOrderLine = orderEnvelope.OrderLinesInThisEnvelope.First();
            QualanexWholesaleLabOutputProfileChannel anOutputProgfileChannel = (QualanexWholesaleLabOutputProfileChannel)anOrderLine.OutputProfileChannel;

            // A fresh NumberFormatInfo keeps the default group separator "," with groups of three,
            // so "N" with two decimals and a "." separator formats 1234.5 as "1,234.50".
            System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo();
            numberFormatInfo.NumberDecimalDigits = 2;
            numberFormatInfo.NumberDecimalSeparator = ".";

            String separator = "-";
            // Joins the order date as yyyyMMdd-HHmm, the shop code and the envelope number with
            // "-". For shop code "S1" and number "42", this gives "<yyyyMMdd>-<HHmm>-S1-42".
            String fileNamePart = String.Join(separator, new String[]
            {
                orderEnvelope.Order.Date.ToString("yyyyMMdd-HHmm"),
                outputProfile.ShopCode,
                orderEnvelope.Number
            });
            String fileName = fileNamePart + ".zip";
            // ChangeExtension replaces whatever follows the last dot, so "…-S1-42" becomes
            // "…-S1-42.TMP". A dot inside the shop code or number would cut the name there, while
            // the rename at the end uses the full fileNamePart.
            DirectoryInfoEx lab = directory.GetChildDirectory(System.IO.Path.ChangeExtension(fileNamePart, ".TMP"));


            // The images element collects one uri per written file as lines are processed, and
            // ordersession holds the customer and the order; children appear in the order they are
            // added.
            XElement ordersNode = new XElement("orders");
            XElement imagesNode = new XElement("images");
            XElement sessionNode = new XElement("ordersession");
            ordersNode.Add(imagesNode, sessionNode);


            XElement customerNode = new XElement("customer");
            String customerId = outputProfile.GetCustomerNumberByLab(anOutputProgfileChannel.Lab);


            // Pads the lab's customer number with zeros to 12 characters, so "4711" becomes
            // "000000004711". Longer values are kept whole, and a null value throws here.
            customerNode.Add(new XElement("customerid", customerId.PadLeft(12, '0')));
            // Adds the shop's address fields after customerid; the customer element gets nothing
            // more when the profile has no ShopDetails.
            this.AddShopAddressElements(outputProfile, customerNode);


            XElement orderNode = new XElement("order", new XAttribute("ptid", 300000));
            sessionNode.Add(customerNode, orderNode);


            orderNode.Add(new XElement("orderid", orderEnvelope.Number));
            // Uses the current local time, not the order's date, so this value can differ from the
            // timestamp in the directory name.
            orderNode.Add(new XElement("orderdate", DateTime.Now.ToString("yyyyMMddHHmmss")));


            XElement addresseeNode = new XElement("shippingaddress");
            // Fills the shipping address with the end user's name, phone and email, leaving the
            // other address fields empty.
            this.AddEndUserAddressElements(orderEnvelope, addresseeNode);
            orderNode.Add(addresseeNode);


            // totalAmount starts from the envelope price and is adjusted below. Example: price 50,
            // order profile fee 2, lab fixed fee 5, express fee 3 gives a shipping fee of 8 and,
            // when the profile fee is subtracted, a total of 50 - 2 + 8 = 56.
            Decimal totalAmount = orderEnvelope.Price;
            Decimal amountToSubtractForEnvelopeFee = orderEnvelope.Order.GetOutputProfilesFee();
            Decimal amountToAddForShippingFee = OutputProfileFixFee.GetFixFeeByCode(anOutputProgfileChannel.Lab);

            Decimal amoundOfExpressFee = 0;
            // The express fee is looked up only for express orders, and it is folded into the
            // shipping fee, so every later use of the shipping fee includes it.
            if (orderEnvelope.Order.ExpressShippingMethod)
            {
                amoundOfExpressFee = outputProfile.GetExpressShippingFeeByLab(anOutputProgfileChannel.Lab);
                amountToAddForShippingFee += amoundOfExpressFee;
            }

            string shippingProductNumber = outputProfile.GetShippingFeeProductNumber(anOutputProgfileChannel.Lab);

            // The profile fee is removed only when the envelope includes a service fee and its
            // FixFee is at least that fee; otherwise the full envelope price stays in the total.
            if (orderEnvelope.IncludeServiceFee && orderEnvelope.FixFee >= amountToSubtractForEnvelopeFee)
            {
                //в марте было изменение по закрытию ордера и расчетной надо вычитать сервис фее
                totalAmount -= amountToSubtractForEnvelopeFee; 
            }

            totalAmount += amountToAddForShippingFee;

            //вычек дб БЕЗ учета НДС. Поэтому вычисляем суммы заново:
            Decimal amountForInvoice = orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.Price-x.VatAmount);

            // Whatever the total holds beyond the line prices counts as fees. With the numbers
            // above, lines sum to 48, so the fees are 56 - 48 = 8; subtracting the shipping fee of
            // 8 leaves a service fee of 0. The service fee becomes negative when the total falls
            // short of lines plus shipping.
            Decimal amountToAddForServiceFee = totalAmount - orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.Price);
            Decimal justServiceFee = amountToAddForServiceFee - amountToAddForShippingFee;

            // The tax sums the lines' VAT and the VAT on the shipping fee at the configured rate;
            // justServiceFee adds no VAT to it.
            Decimal amountToAddVatToServiceAndShippingFees = orderEnvelope.OrderLinesInThisEnvelope.Sum(x => x.VatAmount) + 
                CommonUtils.CalcVatAmount(amountToAddForShippingFee, settings.VatRate);

            // BY DEFAULT EUR
            String currency = "EUR";
            // Ordinal, case-sensitive comparison: only an exact match of the lab string switches
            // the currency.
            if (String.Equals(anOutputProgfileChannel.Lab, "ZIGZAG"))
            {
                currency = "TL";
            }

            // The payment type is fixed, and the amounts use the dot-decimal, comma-grouped format
            // set up above.
            orderNode.Add(new XElement("payment",
                new XAttribute("type", "pay_on_delivery"),
                  new XElement("totalamount", totalAmount.ToString("N", numberFormatInfo)),
                  new XElement("tax", amountToAddVatToServiceAndShippingFees.ToString("N", numberFormatInfo)),
                  new XElement("currency", currency)
            ));

            XElement options = new XElement("options",
                new XElement("enhancement", 0),
                new XElement("deliverytype", "outlet")
            );

            // The express flag depends on a positive fee, not on the order's express setting, so
            // an express order whose lab fee is 0 gets no flag.
            if (amoundOfExpressFee > 0)
            {
                options.Add(new XElement("express", "1"));
            }

            orderNode.Add(options);

            // num numbers every orderline element in this order, the shipping line included.
            // fileUriNumber is both the image id and the eight-digit file name (1 becomes
            // "00000001.jpg"), shared across lines so ids stay unique within the envelope.
            int num = 1;
            int fileUriNumber = 1;
            // OrderInfo is built in parallel with the order XML and saved to the parent directory.
            // Decimal attribute values are written in XML's culture-independent number form.
            XElement orderInfoXml = new XElement("OrderInfo",
                new XAttribute("LabCode", anOutputProgfileChannel.Lab),
                new XAttribute("ShopCode", outputProfile.ShopCode)
                );
            orderInfoXml.Add(new XAttribute("EndUserName", StringUtils.OrDefault(orderEnvelope.Order.EndUserName, "")));
            orderInfoXml.Add(new XAttribute("EndUserPhone", StringUtils.OrDefault(orderEnvelope.Order.EndUserPhone, "")));
            orderInfoXml.Add(new XAttribute("EndUserEmail", StringUtils.OrDefault(orderEnvelope.Order.EndUserEmail, "")));
            orderInfoXml.Add(new XAttribute("ShippingFee", amountToAddForShippingFee));
            orderInfoXml.Add(new XAttribute("ServiceFee", justServiceFee));
            orderInfoXml.Add(new XAttribute("Price", totalAmount));
            orderInfoXml.Add(new XAttribute("InvoicePrice", amountForInvoice));

            // Product, colour and size names are translated with the current UI language, while
            // the line summary below is always requested for "en".
            String localeString = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                var orderLineSummary = orderLine.GetSingleOrderLineSummary("en");
                Product product = orderLine.Product;
                String name = product.GetTranslatedString(localeString, "Name", StringUtils.OrDefault(product.Name, ""));

                QualanexWholesaleLabOutputProfileChannel outputProfileChannel = (QualanexWholesaleLabOutputProfileChannel)orderLine.OutputProfileChannel;
                IList<OrderPage> sortedPages = orderLine.GetSortedPages();

                // The product id starts as the channel code, is replaced by the colour code if
                // there is a colour, and then by the size code if there is a size. For colour "C1"
                // and size "S2" the id is "S2" and the name ends with the size's name.
                String productId = outputProfileChannel.Code;
                String sizeName = String.Empty;
                if (orderLine.Color != null)
                {
                    productId = orderLine.Color.Code;
                    sizeName = orderLine.Color.GetTranslatedString(localeString, "Name", orderLine.Color.Name);
                }
                if (orderLine.Size != null)
                {
                    productId = orderLine.Size.Code;
                    sizeName = orderLine.Size.GetTranslatedString(localeString, "Name", orderLine.Size.Name);
                }
                name = (name + " " + sizeName).Trim();

                // Products priced per order line get one orderline element carrying all of the
                // line's images. Otherwise every page becomes its own orderline with its own share
                // of the price.
                if (orderLine.Product.SupportsPricesPerOrderLine)
                {
                    Decimal totalCost = orderLine.Price;
                    // Example: price 30 for quantity 4 gives unit price 7.5, written as "7.50". A
                    // quantity of 0 throws a DivideByZeroException.
                    Decimal unitPrice = (totalCost / orderLine.Quantity);

                    XElement orderLineNode = new XElement("orderline",
                        new XAttribute("id", num++),
                        new XAttribute("productid", productId),
                        new XAttribute("name", name));
                    orderNode.Add(orderLineNode);

                    // The imageids element is added before quantity and price, and each branch
                    // below fills it with the ids of the files it writes.
                    XElement imageIds = new XElement("imageids");
                    orderLineNode.Add(imageIds);

                    orderLineNode.Add(new XElement("quantity", orderLine.Quantity));
                    orderLineNode.Add(new XElement("price", unitPrice.ToString("N", numberFormatInfo)));
                    orderLineNode.Add(new XElement("total", totalCost.ToString("N", numberFormatInfo)));

                    // All sorted pages go into one PDF, named after the first page, with zero
                    // bleed and margin so no crop marks are drawn. The PDF is first written to the
                    // parent directory, then copied into the lab directory under the next
                    // sequential number, giving the line a single uri.
                    if (outputProfileChannel.AsPdf)
                    {
                        OrderPage aPage = sortedPages.First();
                        // Example: line Oid "123" and page position 4 give "123_04", so the PDF is
                        // "123_04.pdf" unless GetUniqueChildFile picks another name.
                        String fileNameWithoutExtension = aPage.OrderLine.Oid + "_" + aPage.Position.ToString("00");
                        String pdfPath = Path.ChangeExtension(fileNameWithoutExtension, ".pdf");

                        //extract photo and move it in the separate place
                        FileInfoEx sourceMailPhotoLocalFileEx = directory.GetUniqueChildFile(pdfPath);
                        ConvertToPdf(sourceMailPhotoLocalFileEx.FullName, sortedPages, orderLine, outputProfileChannel, 0, 0);

                        //copy link to output file
                        FileInfoEx outputFile = lab.GetUniqueChildFile(fileUriNumber.ToString("00000000") + ".pdf");
                        sourceMailPhotoLocalFileEx.CopyThroughtTo(outputFile.FullName);

                        XElement uriNode = new XElement("uri", new XAttribute("id", fileUriNumber), new XAttribute("title", outputFile.Name), outputFile.Name);
                        imagesNode.Add(uriNode);

                        imageIds.Add(new XElement("image", new XAttribute("id", fileUriNumber)));

                        fileUriNumber++;
                    }
                    else if (orderLine.Product is MultiPartPhotoStandProduct)
                    {
                        // The montage is written straight into the lab directory under the next
                        // number, so it needs no copy step like the other branches.
                        MultiPartPhotoStandProduct mpp = (MultiPartPhotoStandProduct)orderLine.Product;

                        // All the parts of a photo stand are montaged into one jpg, which gets a
                        // single uri and image id.
                        FileInfoEx sourceMailPhotoLocalFileEx = lab.GetUniqueChildFile(fileUriNumber.ToString("00000000") + ".jpg");

                        List<string> montageParameters = new List<string>();

                        foreach (OrderPage aPage in sortedPages)
                        {
                            // Each page is composed and passed to the montage in sorted order, so
                            // the parts are placed in page order.
                            montageParameters.Add( aPage.Compose().FullName);
                        }

                        List<string> additionalMontageParameters = new List<string> { string.Format("-geometry +0+0") };

                        ImagingUtils.MagickMontage(montageParameters, sourceMailPhotoLocalFileEx.FullName, additionalMontageParameters);

                        // The arguments force the montage to exactly the channel's maximum pixel
                        // width and height, set its density to the channel's horizontal dpi, and
                        // give the cut lines drawn below a black one-pixel stroke.
                        List<string> additionalConvertParameters = new List<string>
                        {
                            String.Format("-resize {0}x{1}! -density {2} -units pixelsperinch -stroke black -strokewidth 1",
                                outputProfileChannel.MaxWidthInPixels.ToString(numberFormatInfo),
                                outputProfileChannel.MaxHeightInPixels.ToString(numberFormatInfo),
                                outputProfileChannel.GetDpiX())
                        };

                        // Part widths in mm are separated by ';', with empty entries dropped. A
                        // comma decimal is turned into a dot before the culture-independent parse,
                        // and anything unparsable throws a FormatException.
                        var cuts = mpp.ImagesSizesInMm.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        double currentXOffset = 0;
                        // The loop stops before the last width, so n parts get n-1 lines. Each
                        // line sits at the running sum of the widths so far, converted to pixels
                        // at the channel dpi. For "100;50;100" the lines fall at the pixel offsets
                        // of 100 mm and 150 mm, each shifted left by half a pixel, running the
                        // full channel height.
                        for (int cutIndex = 0; cutIndex < cuts.Length - 1; ++cutIndex)
                        {
                            currentXOffset += MeasureUtils.ConvertPxToPixel(MeasureUtils.ConvertMmToPx(double.Parse(cuts[cutIndex].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)), outputProfileChannel.GetDpiX());
                            additionalConvertParameters.Add(String.Format("-draw \"line {0},0 {0},{1}\"", (currentXOffset - 0.5).ToString(numberFormatInfo), outputProfileChannel.MaxHeightInPixels.ToString(numberFormatInfo)));
                        }

                        // Converts in place: input and output are the same file.
                        ImagingUtils.Magick(sourceMailPhotoLocalFileEx.FullName, sourceMailPhotoLocalFileEx.FullName, additionalConvertParameters);

                        XElement uriNode = new XElement("uri", new XAttribute("id", fileUriNumber), new XAttribute("title", sourceMailPhotoLocalFileEx.Name), sourceMailPhotoLocalFileEx.Name);
                        imagesNode.Add(uriNode);
                        imageIds.Add(new XElement("image", new XAttribute("id", fileUriNumber)));

                        fileUriNumber++;
                    }
                    else
                    {

                        // Each composed page is copied under its own number, and all of the page
                        // ids are listed under this one orderline.
                        foreach (OrderPage aPage in sortedPages)
                        {
                            FileInfoEx sourceFile = aPage.Compose();
                            FileInfoEx outputFile = lab.GetUniqueChildFile(fileUriNumber.ToString("00000000") + ".jpg");
                            sourceFile.CopyThroughtTo(outputFile.FullName);

                            XElement uriNode = new XElement("uri", new XAttribute("id", fileUriNumber), new XAttribute("title", outputFile.Name), outputFile.Name);
                            imagesNode.Add(uriNode);
                            imageIds.Add(new XElement("image", new XAttribute("id", fileUriNumber)));

                            fileUriNumber++;
                        }
                    }
                }
                else
                {

                    // The remaining cost is spread over the remaining prints and rounded to two
                    // decimals (Math.Round on decimal rounds halves to even), so rounding
                    // leftovers fall on later pages. Price 10 over three single-print pages gives
                    // 3.33, then 6.67 / 2 = 3.335, which rounds to 3.34, then 3.33; the pages sum
                    // to 10. Zero total prints throws on division.
                    int totalNumberOfPrints = orderLine.CountTotalPrints();
                    Decimal accumulatingTotalCost = orderLine.Price;
                    foreach (OrderPage aPage in sortedPages)
                    {
                        Decimal totalCost = Math.Round(accumulatingTotalCost / totalNumberOfPrints, 2);
                        Decimal unitPrice = totalCost;
                        Decimal pageTotalPrice = unitPrice * aPage.Quantity;
                        totalNumberOfPrints -= aPage.Quantity;
                        accumulatingTotalCost -= pageTotalPrice;

                        FileInfoEx sourceFile = aPage.Compose();
                        FileInfoEx outputFile = lab.GetUniqueChildFile(fileUriNumber.ToString("00000000") + ".jpg");
                        sourceFile.CopyThroughtTo(outputFile.FullName);

                        XElement uriNode = new XElement("uri", new XAttribute("id", fileUriNumber), new XAttribute("title", outputFile.Name), outputFile.Name);

                        imagesNode.Add(uriNode);

                        XElement orderLineNode = new XElement("orderline",
                            new XAttribute("id", num++),
                            new XAttribute("productid", productId),
                            new XAttribute("name", name));
                        orderNode.Add(orderLineNode);

                        // Each page line references only the image written for that page.
                        orderLineNode.Add(new XElement("imageids", new XElement("image", new XAttribute("id", fileUriNumber))));
                        orderLineNode.Add(new XElement("quantity", aPage.Quantity));
                        orderLineNode.Add(new XElement("price", unitPrice.ToString("N", numberFormatInfo)));
                        orderLineNode.Add(new XElement("total", pageTotalPrice.ToString("N", numberFormatInfo)));

                        fileUriNumber++;
                    }
                }

                // OrderInfo gets one Line per order line in both pricing modes, using the
                // untranslated product name and the summary's quantity, unit price, fix fee and
                // page count.
                XElement orderLineNodeForOrderInfo = new XElement("Line");
                orderLineNodeForOrderInfo.Add(new XAttribute("Code", productId));
                orderLineNodeForOrderInfo.Add(new XAttribute("Description", StringUtils.OrDefault(product.Name, "")));
                orderLineNodeForOrderInfo.Add(new XAttribute("PaperType", orderLine.PaperType));
                orderLineNodeForOrderInfo.Add(new XAttribute("Quantity", orderLineSummary.Quantity));
                orderLineNodeForOrderInfo.Add(new XAttribute("UnitPrice", orderLineSummary.UnitPrice));
                orderLineNodeForOrderInfo.Add(new XAttribute("FixFee", orderLineSummary.FixFee));
                orderLineNodeForOrderInfo.Add(new XAttribute("Pages", orderLineSummary.NumberOfPages));
                orderLineNodeForOrderInfo.Add(new XAttribute("Price", orderLine.Price));
                orderLineNodeForOrderInfo.Add(new XAttribute("TaxAmountTotal", orderLine.VatAmount));
                orderLineNodeForOrderInfo.Add(new XAttribute("TaxRate", orderLine.VatRate));
                orderInfoXml.Add(orderLineNodeForOrderInfo);
            }

            // The extra orderline is priced with all fees beyond the line prices (shipping plus
            // any service part), not the shipping fee alone, and it has no imageids element.
            if (StringUtils.HasContent(shippingProductNumber) && amountToAddForServiceFee > 0)
            {
                XElement orderLineNode = new XElement("orderline",
                           new XAttribute("id", num++),
                           new XAttribute("productid", shippingProductNumber),
                           new XAttribute("name", shippingProductNumber));
                orderNode.Add(orderLineNode);

                orderLineNode.Add(new XElement("quantity", 1));
                orderLineNode.Add(new XElement("price", amountToAddForServiceFee.ToString("N", numberFormatInfo)));
                orderLineNode.Add(new XElement("total", amountToAddForServiceFee.ToString("N", numberFormatInfo)));

                fileUriNumber++;
            }


            // A zero or negative service fee adds no OrderInfo line.
            if (justServiceFee > 0)
            {
                XElement orderLineNodeForOrderInfo = new XElement("Line");
                orderLineNodeForOrderInfo.SetAttributeValue("Code", "ServiceFee");
                orderLineNodeForOrderInfo.SetAttributeValue("Description", "ServiceFee");
                orderLineNodeForOrderInfo.SetAttributeValue("Quantity", 1);
                orderLineNodeForOrderInfo.SetAttributeValue("UnitPrice", justServiceFee);
                orderLineNodeForOrderInfo.SetAttributeValue("Price", justServiceFee);
                orderInfoXml.Add(orderLineNodeForOrderInfo);
            }

            // The OrderInfo shipping line includes any express fee, since that was added into the
            // shipping fee.
            if (amountToAddForShippingFee > 0)
            {
                XElement orderLineNodeForOrderInfo = new XElement("Line");
                orderLineNodeForOrderInfo.SetAttributeValue("Code", "ShippingFee");
                orderLineNodeForOrderInfo.SetAttributeValue("Description", "ShippingFee");
                orderLineNodeForOrderInfo.SetAttributeValue("Quantity", 1);
                orderLineNodeForOrderInfo.SetAttributeValue("UnitPrice", amountToAddForShippingFee);
                orderLineNodeForOrderInfo.SetAttributeValue("Price", amountToAddForShippingFee);
                orderInfoXml.Add(orderLineNodeForOrderInfo);
            }


            // The order XML is named after the envelope number and placed inside the .TMP
            // directory, so it is renamed along with the images.
            String orderFullPath = lab.GetChildFile(orderEnvelope.Number + ".xml").FullName;


            // For labs whose name starts with a fixed prefix (ignoring case), the XML is written
            // as UTF-8 without a byte order mark. Other labs use XElement.Save's default file
            // settings.
            if (StringUtils.OrDefault(anOutputProgfileChannel.Lab, "").StartsWith("Allcop", StringComparison.OrdinalIgnoreCase))
            {
                using (XmlTextWriter writer = new XmlTextWriter(orderFullPath, new UTF8Encoding(false)))
                {
                    ordersNode.Save(writer);
                }
            }
            else
            {
                ordersNode.Save(orderFullPath);
            }

            // OrderInfo.xml goes to the parent directory, outside the directory that gets renamed.
            orderInfoXml.Save(directory.GetChildFile("OrderInfo.xml").FullName);

            // Renaming to the name without an extension is the last step, after every file and
            // both XML documents have been saved.
            lab.Rename(fileNamePart);
        }


        /// <summary>
        /// Writes the same child elements, in the same order, as the shop address. The full
        /// end-user name goes into firstname, and only phone and email are also filled.
        /// </summary>
        private void AddEndUserAddressElements(OrderEnvelope orderEnvelope, XElement node)
        {
            node.Add(new XElement("firstname", StringUtils.OrDefault(orderEnvelope.Order.EndUserName, "")));
            node.Add(new XElement("lastname", string.Empty));
            node.Add(new XElement("street", string.Empty));
            node.Add(new XElement("city", string.Empty));
            node.Add(new XElement("zip", string.Empty));
            node.Add(new XElement("countrycode", string.Empty));
            node.Add(new XElement("phone", StringUtils.OrDefault(orderEnvelope.Order.EndUserPhone, "")));
            node.Add(new XElement("email", StringUtils.OrDefault(orderEnvelope.Order.EndUserEmail, "")));
        }

        /// <summary>
        /// ShopDetails is parsed as XML, and the first Address element at any depth supplies the
        /// fields, with missing attributes written as empty. Malformed XML or a document without
        /// any Address element throws. An empty value returns early and adds nothing.
        /// </summary>
        private void AddShopAddressElements(QualanexWholesaleLabOutputProfile outputProfile, XElement node)
        {
            if (StringUtils.IsNullOrEmpty(outputProfile.ShopDetails))
            {
                return;
            }

            XElement shopDetailsXml = XElement.Parse(outputProfile.ShopDetails);
            XElement billToNode = shopDetailsXml.Descendants("Address").First();

            node.Add(new XElement("firstname", XLinqUtils.GetAttributeValueOrDefault(billToNode, "FirstName", string.Empty)));
            node.Add(new XElement("lastname", XLinqUtils.GetAttributeValueOrDefault(billToNode, "LastName", string.Empty)));
            node.Add(new XElement("street", XLinqUtils.GetAttributeValueOrDefault(billToNode, "Street", string.Empty)));
            node.Add(new XElement("city", XLinqUtils.GetAttributeValueOrDefault(billToNode, "City", string.Empty)));
            node.Add(new XElement("zip", XLinqUtils.GetAttributeValueOrDefault(billToNode, "Zip", string.Empty)));
            node.Add(new XElement("countrycode", XLinqUtils.GetAttributeValueOrDefault(billToNode, "Country", string.Empty)));
            node.Add(new XElement("phone", XLinqUtils.GetAttributeValueOrDefault(billToNode, "Phone", string.Empty)));
            node.Add(new XElement("email", XLinqUtils.GetAttributeValueOrDefault(billToNode, "Email", string.Empty)));
        }

        #region PDF Creation

        /// <summary>
        /// Every order page becomes one PDF page. The page size and dpi come from the first
        /// composed page fitted into the channel's size in inches, and bleed enlarges the image
        /// past its trim area. Crop marks are drawn only when the external margin is above zero.
        /// </summary>
        private void ConvertToPdf(string pdfDestination, ICollection<OrderPage> pages, OrderLine orderLine, OutputProfileChannel channel, int bleed_mm, int trimExternalMargin_mm)
        {
            Product product = orderLine.Product;

            FileInfoEx targetFile = pages.First().Compose();
            // Example: a first page 3000 px wide whose adjusted channel width is 10 in gives 300
            // dpi, so its width is 3000 × 72 / 300 = 720 points. The height uses the same dpi.
            System.Windows.Size compositionSize = ImagingUtils.GetImageSizeInPixel(targetFile.FullName);
            int imageWidthInPixel = (int)compositionSize.Width;
            int imageHeightInPixel = (int)compositionSize.Height;

            System.Windows.Size adjustedChannelSize = SizeUtils.GetAdjustedSize(new System.Windows.Size(channel.MaxWidthInInches, channel.MaxHeightInInches), new System.Windows.Size(imageWidthInPixel, imageHeightInPixel));

            Double dpiX = imageWidthInPixel / adjustedChannelSize.Width;

            float imageWidthInPoints = (imageWidthInPixel * 72) / (float)dpiX;
            float imageHeightInPoints = (imageHeightInPixel * 72) / (float)dpiX;

            // Bleed and margin in mm are scaled by a fixed factor into points. With both at 0, as
            // the only call here passes, the page equals the image size and the image sits at the
            // origin.
            float bleedValue_Points = bleed_mm * 2.8464568f;
            float trimOffsetValue_Points = trimExternalMargin_mm * 2.8464568f;

            IText.Rectangle pageSize = new IText.Rectangle(imageWidthInPoints + (trimOffsetValue_Points * 2), imageHeightInPoints + (trimOffsetValue_Points * 2));

            // The document is closed explicitly inside the usings, so it is finished before the
            // writer and the file stream are disposed.
            using (var stream = new FileStream(pdfDestination, FileMode.Create))
            {
                using (var document = new Document(pageSize))
                {
                    using (var writer = PdfWriter.GetInstance(document, stream))
                    {
                        document.Open();

                        PdfContentByte cb = writer.DirectContent;

                        foreach (OrderPage page in pages)
                        {
                            FileInfoEx aFile = page.Compose();

                            // For variable-size quick-book channels, each page gets its own size
                            // from its own pixel dimensions and the channel dpi. dpiX and the
                            // point sizes are overwritten and carry over to later pages.
                            // SetPageSize runs before NewPage so the new size applies to the page
                            // about to start.
                            if ((product is QuickBookProduct) && channel.IsVariable)
                            {
                                System.Windows.Size imageSize = ImagingUtils.GetImageSizeInPixel(aFile.FullName);
                                int imageWidth = (int)imageSize.Width;
                                int imageHeight = (int)imageSize.Height;

                                dpiX = channel.GetDpiX();

                                imageWidthInPoints = (imageWidth * 72) / (float)dpiX;
                                imageHeightInPoints = (imageHeight * 72) / (float)dpiX;

                                IText.Rectangle variablePageSize = new IText.Rectangle(imageWidthInPoints + (trimOffsetValue_Points * 2), imageHeightInPoints + (trimOffsetValue_Points * 2));
                                document.SetPageSize(variablePageSize);
                            }

                            document.NewPage();

                            // The image is placed at margin minus bleed and scaled to its point
                            // size plus a bleed on each side, so the bleed runs outside the trim
                            // box. SetDpi stores the dpi used for this page.
                            IText.Image fileImage = IText.Image.GetInstance(aFile.FullName);
                            fileImage.SetAbsolutePosition((trimOffsetValue_Points - bleedValue_Points), (trimOffsetValue_Points - bleedValue_Points));
                            fileImage.SetDpi((int)dpiX, (int)dpiX);
                            fileImage.ScaleAbsoluteWidth(imageWidthInPoints + bleedValue_Points * 2);
                            fileImage.ScaleAbsoluteHeight(imageHeightInPoints + bleedValue_Points * 2);

                            document.Add(fileImage);

                            // Draws two short strokes at each of the four corners, one horizontal
                            // and one vertical. Each stroke lies a margin's distance in from the
                            // edge, with length margin minus bleed, so it stays outside the bled
                            // image. The strokes use the first page's size even when variable
                            // pages are resized.
                            if (trimExternalMargin_mm > 0)
                            {
                                float markLength = (trimOffsetValue_Points - bleedValue_Points);
                                float markShift = trimOffsetValue_Points;

                                cb.MoveTo(0, markShift);
                                cb.LineTo(markLength, markShift);
                                cb.Stroke();

                                cb.MoveTo(markShift, 0);
                                cb.LineTo(markShift, markLength);
                                cb.Stroke();

                                cb.MoveTo(0, pageSize.Height - markShift);
                                cb.LineTo(markLength, pageSize.Height - markShift);
                                cb.Stroke();

                                cb.MoveTo(markShift, pageSize.Height);
                                cb.LineTo(markShift, pageSize.Height - markLength);
                                cb.Stroke();

                                cb.MoveTo(pageSize.Width, markShift);
                                cb.LineTo(pageSize.Width - markLength, markShift);
                                cb.Stroke();

                                cb.MoveTo(pageSize.Width - markShift, 0);
                                cb.LineTo(pageSize.Width - markShift, markLength);
                                cb.Stroke();

                                cb.MoveTo(pageSize.Width, pageSize.Height - markShift);
                                cb.LineTo(pageSize.Width - markLength, pageSize.Height - markShift);
                                cb.Stroke();

                                cb.MoveTo(pageSize.Width - markShift, pageSize.Height);
                                cb.LineTo(pageSize.Width - markShift, pageSize.Height - markLength);
                                cb.Stroke();
                            }
                        }

                        document.Close();
                    }
                }
            }
        }

        #endregion
    }
}
