/*
 * Writes one envelope into a new folder named by a GUID with a ".TMP" extension: each composed
 * page file is copied in, Order.xml is built with order fields plus one OrderLine element per
 * page, and the folder is finally renamed to the same name with ".COM". The rename is the last
 * step, so the ".COM" folder only appears once the files and the XML are in place.
 * ConvertToInvariantString turns attribute values into culture-independent text.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;
using System.Xml.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLandStudioV1
{
    class DiLandStudioV1ProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public DiLandStudioV1ProcessOrderEnvelopeJob(Object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory)
        {

        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            DiLandStudioV1OutputProfile outputProfile = (DiLandStudioV1OutputProfile)orderEnvelope.OutputProfile;
            // Falls back to "0000" when the profile has no shop code.
            string shopCode = StringUtils.OrDefault(outputProfile.ShopCode, "0000");
            
            if (string.IsNullOrEmpty(shopCode))
                shopCode = "0000";

            string envelopeNumber = orderEnvelope.Number;

            DirectoryInfoEx tempDirectory = directory.GetChildDirectory(Guid.NewGuid().ToString()+".TMP");
            // Only the extension of the full path changes, so "<guid>.TMP" becomes "<guid>.COM" in
            // the same parent folder.
            string orderDirectoryFullName = System.IO.Path.ChangeExtension(tempDirectory.FullName, ".COM");

            FileInfoEx xmlFile = tempDirectory.GetChildFile("Order.xml");
            XElement orderElem = new XElement("Order");
            XDocument doc = new XDocument(orderElem);

            // Each order gets a fresh GUID, so exporting the same envelope twice gives two
            // different Oid values.
            orderElem.Add(new XElement("Oid", Guid.NewGuid().ToString()));

            orderElem.Add(new XElement("ShopCode", shopCode));
            orderElem.Add(new XElement("Order", orderEnvelope.Order.Number));
            orderElem.Add(new XElement("Number", envelopeNumber)); //Order Custom
            orderElem.Add(new XElement("NumberOrEnvelope",envelopeNumber)); //Order Custom
            orderElem.Add(new XElement("OrderNumber", envelopeNumber)); //Order Custom
            orderElem.Add(new XElement("Quantity", "1"));
            orderElem.Add(new XElement("OrderName", orderEnvelope.Order.PurgedEndUserName));
            orderElem.Add(new XElement("EndUserName", orderEnvelope.Order.PurgedEndUserName));
            orderElem.Add(new XElement("EndUserPhone", StringUtils.OrDefault(orderEnvelope.Order.EndUserPhone, "")));
            orderElem.Add(new XElement("EndUserEmail", StringUtils.OrDefault(orderEnvelope.Order.EndUserEmail, "")));
            orderElem.Add(new XElement("OrderDate", Convert.ToDateTime(orderEnvelope.Order.Date)));
            orderElem.Add(new XElement("PrintType", "Default"));
            // Stores the price in hundredths as an integer: 12.35 becomes 1235, with
            // Convert.ToInt32 rounding any fraction left over.
            orderElem.Add(new XElement("OrigPrice", Convert.ToInt32(orderEnvelope.Price * 100)));
            orderElem.Add(new XElement("ProductType", "Normal"));
            orderElem.Add(new XElement("OrderType", "Prints"));

            // These values go in as attributes of the Order element, not as child elements.
            orderElem.Add(new XAttribute("OperatorCode", ConvertToInvariantString(StringUtils.OrDefault(orderEnvelope.Order.OperatorCode, ""))));
            orderElem.Add(new XAttribute("OperatorName", ConvertToInvariantString(StringUtils.OrDefault(orderEnvelope.Order.OperatorName, ""))));

            orderElem.Add(new XAttribute("PaymentStatus", ConvertToInvariantString(orderEnvelope.Order.PaymentStatus)));
            orderElem.Add(new XAttribute("PartialPaymentAmount", ConvertToInvariantString(orderEnvelope.Order.PartialPaymentAmount)));

            orderElem.Add(new XAttribute("Tags", ConvertToInvariantString(StringUtils.OrDefault(orderEnvelope.Order.Tags, ""))));

            // Notes are written both as an attribute and as a child element.
            orderElem.Add(new XAttribute("Notes", ConvertToInvariantString(StringUtils.OrDefault(orderEnvelope.Order.Notes, ""))));
            orderElem.Add(new XElement("Notes", ConvertToInvariantString(StringUtils.OrDefault(orderEnvelope.Order.Notes, ""))));

            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {

                // The XML Product value is the channel the profile maps to this line's paper type.
                string channel = ((DiLandStudioV1OutputProfileChannel)orderLine.OutputProfileChannel).GetChannelByPaperType(orderLine.PaperType);

                int orderLinePageCount = 0;

                foreach (OrderPage page in orderLine.Pages)
                {
                    CheckStatus(true);

                    orderLinePageCount++;

                    FileInfoEx sourceFile = page.Compose();
                    // The destination name can differ from the page's own file name, which is why
                    // both FileName and OriginalFileName are recorded below.
                    FileInfoEx destinationFile = tempDirectory.GetUniqueChildFile(page.FileName);
                    
                    // Overwrites the destination if it already exists.
                    sourceFile.CopyTo(destinationFile.FullName, true);

                    XElement itemElem = new XElement("OrderLine");
                    
                    itemElem.Add(new XElement("Oid", Guid.NewGuid().ToString()));
                    
                    itemElem.Add(new XElement("FileName", destinationFile.Name));
                    itemElem.Add(new XElement("OriginalFileName", page.FileName));
                    itemElem.Add(new XElement("Category", StringUtils.OrDefault(orderLine.Product.IxvonoCategory, "")));
                    itemElem.Add(new XElement("Product", channel));
                    itemElem.Add(new XElement("ProductName", StringUtils.OrDefault(orderLine.Product.Name, "")));
                    itemElem.Add(new XElement("ProductCode", StringUtils.OrDefault(orderLine.Product.ProductCode, "")));
                    // Quantity here is per page, while the order-level Quantity above is always
                    // "1".
                    itemElem.Add(new XElement("Quantity", page.Quantity));

                    orderElem.Add(itemElem);
                }
            }

            // The XML is saved while the folder still has its ".TMP" name, before the rename.
            doc.Save(xmlFile.FullName);

            tempDirectory.Rename(orderDirectoryFullName);
        }

        /// <summary>
        /// Returns an empty string for null; otherwise the type's converter formats without the
        /// current culture, so a decimal 12.5 is written as "12.5" whatever the machine's locale.
        /// </summary>
        private string ConvertToInvariantString(Object item)
        {
            if (item == null)
                return string.Empty;

            var tConverter = System.ComponentModel.TypeDescriptor.GetConverter(item.GetType());
            
            return tConverter.ConvertToInvariantString(item);
        }


    }
}
