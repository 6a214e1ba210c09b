/*
 * Writes one order envelope to disk as a folder holding an XML order description and one JPEG per
 * page. The pages of every order line in the envelope are gathered first, and the XML is then
 * written top to bottom in one pass. Each page is composed, copied into the folder under a running
 * number and described by an Image element in the same loop, so file names and XML entries stay in
 * step. The work happens in a uniquely named ".tmp" folder, which is renamed to a unique "Order"
 * plus envelope number name only after the writer is disposed and all images are copied.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;
using System.Xml.Linq;
using System.Xml;
using System;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PCSServer
{
    class PCSServerProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public PCSServerProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory) : base(orderEnvelopeKey, destinationDirectory) { }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            var outputProfile = (PCSServerOutputProfile)orderEnvelope.OutputProfile;
            var order = orderEnvelope.Order;
            var orderNumber = orderEnvelope.Number;

            // The temporary and final names share the envelope number, and both pass through a
            // uniqueness helper, so an existing folder of either name is never reused or
            // overwritten.
            var orderTempDirectoryName = "Order" + orderNumber + ".tmp";
            var orderTempDirectory = directory.GetUniqueChildDirectory(orderTempDirectoryName);
            var orderDirectoryName = "Order" + orderNumber;
            var xmlFile = orderTempDirectory.GetChildFile(string.Format("Order{0}.xml", orderNumber));

            var imgNumber = 0;
            // Pages are collected before writing starts because the Images element needs their
            // total as its Count attribute before any Image child is written; order lines are
            // appended in envelope order, each with its own sorted pages.
            List<OrderPage> pages = new List<OrderPage>();
            foreach (var thisLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                pages.AddRange(thisLine.GetSortedPages());
            }
            // The XML declaration and content are encoded as ISO-8859-1 rather than the default
            // UTF-8.
            var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.GetEncoding("ISO-8859-1") };
            using (var writer = XmlWriter.Create(xmlFile.FullName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Data");
                writer.WriteAttributeString("Version", "1");

                writer.WriteStartElement("Creator");
                writer.WriteAttributeString("AppKind", "1");
                writer.WriteAttributeString("CLIENTTYPE", "1");
                writer.WriteAttributeString("COOPID", outputProfile.COOPID.OrDefault(""));
                writer.WriteAttributeString("GID", outputProfile.GID.OrDefault(""));
                writer.WriteAttributeString("ID", "0");
                writer.WriteAttributeString("LABID", outputProfile.LABID.OrDefault(""));
                writer.WriteAttributeString("Lang", "DE");
                writer.WriteAttributeString("Land", "");
                writer.WriteAttributeString("Name", outputProfile.CreatorName.OrDefault(""));
                writer.WriteAttributeString("ProtocolVersion", "4");
                writer.WriteAttributeString("SID", "");
                writer.WriteAttributeString("VERSION1", "1");
                writer.WriteAttributeString("VERSION2", "15380401");
                writer.WriteEndElement();

                writer.WriteStartElement("Dealer");
                writer.WriteElementString("GroupID", outputProfile.GID.OrDefault(""));
                writer.WriteEndElement();

                writer.WriteStartElement("Order");
                // The quoted separators are literal characters, so the date is always
                // day.month.year with dots and the time is hours:minutes:seconds on a 24-hour
                // clock, whatever the current culture's separators are.
                writer.WriteAttributeString("Date", order.Date.ToString("dd'.'MM'.'yyyy"));
                writer.WriteAttributeString("ID", orderNumber);
                writer.WriteAttributeString("Time", order.Date.ToString("HH':'mm':'ss"));
                writer.WriteAttributeString("SendTo", "Shop");
                writer.WriteAttributeString("ShippingMethod", "6023");
                writer.WriteAttributeString("ShippingKind", "2");
                writer.WriteAttributeString("PaymentMethod", "6870");
                writer.WriteAttributeString("PaymentKind", "1");
                writer.WriteEndElement();

                writer.WriteStartElement("Customer");
                writer.WriteAttributeString("Use", "1");
                writer.WriteAttributeString("ID", "");

                // AddressElement holds serialized XML that is parsed here; malformed text makes
                // XElement.Parse throw and aborts the whole folder while the temporary directory
                // is still in place.
                if (orderEnvelope.Order.AddressElement != null)
                {
                    var addressElement = XElement.Parse(orderEnvelope.Order.AddressElement);
                    var endUserName = addressElement.GetAttributeValueOrDefault("DeliverTo", String.Empty);
                    // FirstName falls back to the DeliverTo attribute, and that falls back to an
                    // empty string, so an address with only DeliverTo still puts a name in
                    // FirstName.
                    writer.WriteAttributeString("FirstName", addressElement.GetAttributeValueOrDefault("FirstName", endUserName));
                    writer.WriteAttributeString("Name", addressElement.GetAttributeValueOrDefault("LastName", string.Empty));
                    writer.WriteAttributeString("AddressLine1", addressElement.GetAttributeValueOrDefault("Street1", string.Empty));
                    writer.WriteAttributeString("AddressLine3", "");
                    writer.WriteAttributeString("City", addressElement.GetAttributeValueOrDefault("City", string.Empty));
                    writer.WriteAttributeString("Zip", addressElement.GetAttributeValueOrDefault("PostalCode", string.Empty));
                    writer.WriteAttributeString("State", "");
                    writer.WriteAttributeString("Country", addressElement.GetAttributeValueOrDefault("Country", string.Empty));
                    writer.WriteAttributeString("Phone", addressElement.GetAttributeValueOrDefault("Phone", string.Empty));
                    writer.WriteAttributeString("EMail", addressElement.GetAttributeValueOrDefault("Email", string.Empty));
                }
                else
                {
                    // Without an address element only the end user's name, phone and email are
                    // filled, and every other attribute is written as an empty string.
                    writer.WriteAttributeString("Name", order.PurgedEndUserName.OrDefault(""));
                    writer.WriteAttributeString("FirstName", "");
                    writer.WriteAttributeString("Street", "");
                    writer.WriteAttributeString("Zip", "");
                    writer.WriteAttributeString("City", "");
                    writer.WriteAttributeString("State", "");
                    writer.WriteAttributeString("Country", "");
                    writer.WriteAttributeString("Phone", order.EndUserPhone.OrDefault(""));
                    writer.WriteAttributeString("EMail", order.EndUserEmail.OrDefault(""));
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Price");
                writer.WriteAttributeString("Cur", "EUR");
                writer.WriteAttributeString("MWST", "");
                writer.WriteAttributeString("Shipping", "");
                // The envelope total is written as an invariant-culture string with 2 passed as
                // the digit count, so the decimal separator does not depend on the machine's
                // culture.
                writer.WriteAttributeString("Total", orderEnvelope.Price.DecimalToInvariantString(2));
                writer.WriteAttributeString("Transfer", "");
                writer.WriteEndElement();


                writer.WriteStartElement("Lab");
                writer.WriteAttributeString("ID", "");
                writer.WriteAttributeString("Name", "");
                writer.WriteEndElement();

                writer.WriteStartElement("Images");
                writer.WriteAttributeString("Count", pages.Count.ToString());
                writer.WriteAttributeString("BaseURL", "");

                foreach (var page in pages)
                {
                    var orderLine = page.OrderLine;
                    var channel = (PCSServerOutputProfileChannel)orderLine.OutputProfileChannel;

                    // The counter is incremented before use, so the first page becomes 000001.JPG
                    // and its Image ID is 000001, the second 000002, and so on.
                    imgNumber++;
                    var sourceFile = page.Compose();
                    var imgFileName = imgNumber.ToString("000000") + ".JPG";
                    // GetUniqueChildFile may pick a different name if the file already exists,
                    // which is why the Filename attribute below takes imgFile.Name while the ID
                    // keeps the plain counter.
                    var imgFile = orderTempDirectory.GetUniqueChildFile(imgFileName);
                    // The composed file is copied, not moved, and the overwrite flag lets the copy
                    // replace a file at the chosen path.
                    sourceFile.CopyTo(imgFile.FullName, true);
                    ImagingUtils.GetImageSizeInPixel(imgFile.FullName);

                    writer.WriteStartElement("Image");
                    writer.WriteAttributeString("ID", imgNumber.ToString("000000"));
                    writer.WriteAttributeString("Copies", page.Quantity.ToString());
                    writer.WriteAttributeString("LFDNR", "");
                    writer.WriteAttributeString("Backprint", page.GetBackPrint1());

                    writer.WriteStartElement("Picture");
                    writer.WriteAttributeString("Filename", imgFile.Name);
                    writer.WriteAttributeString("ImageID", "");
                    writer.WriteAttributeString("Layout", "");
                    writer.WriteAttributeString("MimeType", "image/jpeg");
                    writer.WriteAttributeString("OrigName", page.FileName);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Price");
                    writer.WriteAttributeString("Single", orderLine.UnitPrice.DecimalToInvariantString(2));
                    // The line total multiplies the order line's unit price by this page's
                    // quantity, for example 0.35 times 3 copies gives 1.05.
                    writer.WriteAttributeString("Total", (orderLine.UnitPrice * page.Quantity).DecimalToInvariantString(2));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Size");
                    // SizeID comes from the order line's channel, which is cast to the PCS server
                    // channel type; a line assigned to another channel type throws an
                    // InvalidCastException here.
                    writer.WriteAttributeString("ID", channel.SizeID);
                    writer.WriteAttributeString("Name", orderLine.Product.Name);
                    writer.WriteAttributeString("X", "");
                    writer.WriteAttributeString("Y", "");
                    writer.WriteEndElement();

                    writer.WriteStartElement("Crop");
                    writer.WriteAttributeString("Option", "0");
                    writer.WriteAttributeString("Left", "0");
                    writer.WriteAttributeString("Top", "0");
                    writer.WriteAttributeString("Right", "0");
                    writer.WriteAttributeString("Bottom", "0");
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // Only the last path segment of the unique full path is passed to Rename, so the
            // folder stays in the same parent directory.
            var uniqueDirectoryFullName = PathUtils.GetUniqueDirectoryName(Path.Combine(directory.FullName, orderDirectoryName));
            orderTempDirectory.Rename(new DirectoryInfo(uniqueDirectoryFullName).Name);
        }
    }
}
