/*
 * Writes one order envelope as a folder of page images plus an Order.xml description.
 * CreateOrderDirectory builds the folder under a temporary .TMP name and copies each composed page
 * into it. It fills the XML from order, line and page data, then renames the folder to .COM, so a
 * folder is complete only once its name ends in .COM. AddProperties copies each readable value or
 * string property marked with GenericXmlAttribute into XML attributes.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Library.Jobs;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using System.Xml;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DLogicPrintrlab
{
    class DLogicPrintrlabProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public DLogicPrintrlabProcessOrderEnvelopeJob(Object orderEnvelopeKey, String destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            DLogicPrintrlabOutputProfile profile = (DLogicPrintrlabOutputProfile)orderEnvelope.OutputProfile;
            Order order = orderEnvelope.Order;

            var nameParts = new [] {
                order.Date.ToString("yyyyMMddHHmm"),
                orderEnvelope.Number,
				order.PurgedEndUserName
            };

            // Parts without content are dropped before joining with underscores, so an order with
            // no end-user name gives "<timestamp>_<number>" without a trailing separator.
            String name = String.Join("_", nameParts.Where(x => x.HasContent()).ToArray());
            DirectoryInfoEx orderDirectory = directory.GetChildDirectory(Path.ChangeExtension(name, ".TMP"));

            String completeDirectoryName = Path.ChangeExtension(orderDirectory.Name, ".COM");
            FileInfoEx xmlFile = orderDirectory.GetChildFile("Order.xml");
            var doc = new XElement("Order");

            // Property attributes are added first, so the explicit Number, Date and Notes values
            // set next replace any attribute with the same name.
            AddProperties(order, doc);
            doc.SetAttributeValue("Number", orderEnvelope.Number.OrDefault());
			doc.SetAttributeValue("Date", XmlConvert.ToString(order.Date));
			doc.SetAttributeValue("Notes", order.Notes.OrDefault());

            int lines = 0;
            foreach (OrderLine line in orderEnvelope.OrderLinesInThisEnvelope)
            {
                var channel = line.OutputProfileChannel as DLogicPrintrlabOutputProfileChannel;

                var lineElement = new XElement("Line");
                doc.Add(lineElement);
                AddProperties(line, lineElement);

                // Format falls back to the channel name when it is empty; the three dimensions are
                // written with two decimals through CommonUtils.DecimalToInvariantString.
                lineElement.SetAttributeValue("Format", channel.Format.OrDefault(channel.Name));
                lineElement.SetAttributeValue("HeightInMm", CommonUtils.DecimalToInvariantString((Decimal)channel.HeightInMm, 2));
                lineElement.SetAttributeValue("MinWidthInMm", CommonUtils.DecimalToInvariantString((Decimal)channel.MinWidthInMm, 2));
                lineElement.SetAttributeValue("MaxWidthInMm", CommonUtils.DecimalToInvariantString((Decimal)channel.MaxWidthInMm, 2));

                foreach (OrderPage page in line.GetSortedPages())
                {
                    lines++;
                    var pageElement = new XElement("Page");

                    FileInfoEx composedPageFile = page.Compose();
                    String pageFileName = page.FileName;
                    // A unique child name avoids overwriting when two pages share a file name, and
                    // the FileName attribute records the name actually used rather than
                    // page.FileName.
                    FileInfoEx destinationFile = orderDirectory.GetUniqueChildFile(pageFileName);
                    composedPageFile.CopyThroughtTo(destinationFile.FullName);

                    lineElement.Add(pageElement);
                    AddProperties(page, pageElement);

                    pageElement.SetAttributeValue("FileName", destinationFile.Name);
                }
            }

            
            // The XML is saved before the rename, so Order.xml is already inside the folder when
            // its .COM name appears.
            doc.Save(xmlFile.FullName);
            orderDirectory.Rename(completeDirectoryName);
        }

        private void AddProperties(DomainObject obj, XElement node)
        {
            foreach (var property in obj.GetType().GetProperties())
            {
                // Only readable value-type or string properties qualify. The first
                // GenericXmlAttribute declared directly on the property supplies the attribute
                // name, defaulting to the property name, and a null value is written as an empty
                // string.
                if (property.CanRead &&
                    (property.PropertyType.IsValueType || property.PropertyType == typeof(String)))
                {
                    var attributes = property.GetCustomAttributes(typeof(GenericXmlAttribute), false);
                    if (attributes != null)
                    {
                        var attribute = attributes.FirstOrDefault() as GenericXmlAttribute;
                        if (attribute != null)
                        {
                            Object value = property.GetValue(obj, null);
                            if (value == null)
                            {
                                value = String.Empty;
                            }

                            node.SetAttributeConvertedValue(attribute.Name.OrDefault(property.Name), value);
                        }
                    }
                }
            }
        }
    }
}
