/*
 * Writes one order envelope into a new folder under the destination directory. Each page of each
 * line is composed and copied in as a sequentially numbered JPEG, and Order.xml records the order,
 * its lines and its pages. The order, line and page elements get attributes by reflection from
 * properties marked with GenericXmlAttribute, plus fixed attributes set afterwards. The folder is
 * filled under a .TMP name and renamed to .COM only after Order.xml is saved.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.Xml;
using ValnoRa.DiLand.Library.Jobs;
using System.Net.Mime;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GenericXml
{
    internal class GenericXmlProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public GenericXmlProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            GenericXmlOutputProfile profile = (GenericXmlOutputProfile)orderEnvelope.OutputProfile;
            Order order = orderEnvelope.Order;

            string[] components = new string[]
            {
                profile.RetailerCode,
                order.Date.ToString("yyyyMMddHHmm"),
                orderEnvelope.Number,
                order.PurgedEndUserName
            };

            // Empty parts are dropped before joining, so an empty retailer code, envelope number
            // 00042 and end-user name ABC give the prefix <yyyyMMddHHmm date>_00042_ABC, with no
            // leading underscore.
            string[] filteredComponents = components.Where(x => x.HasContent()).ToArray();

            string prefix = string.Join("_", filteredComponents);

            // ChangeExtension replaces any text after the last dot in the prefix, so an end-user
            // name that contains a dot loses its tail in the folder name.
            DirectoryInfoEx temporaryDirectory = directory.GetChildDirectory(Path.ChangeExtension(prefix, ".TMP"));
            string completeDirectoryName = Path.ChangeExtension(temporaryDirectory.Name, ".COM");

            FileInfoEx orderInfo = temporaryDirectory.GetChildFile("Order.xml");
            XElement orderNode = new XElement("Order");

            AddProperties(order, orderNode);

            // These attributes are set after AddProperties, so they replace any same-named
            // attribute written by the reflection pass.
            orderNode.SetAttributeValue("Number", orderEnvelope.Number.OrDefault(""));
            orderNode.SetAttributeValue("RetailerCode", profile.RetailerCode.OrDefault(""));
            orderNode.SetAttributeValue("Date", XmlConvert.ToString(order.Date));
            orderNode.SetAttributeValue("Notes", order.Notes.OrDefault(""));

            // The counter runs across all lines of the envelope, so file names continue 0001.jpg,
            // 0002.jpg and so on from one line to the next instead of restarting.
            int pageCounter = 0;

            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                GenericXmlOutputProfileChannel channel = orderLine.OutputProfileChannel as GenericXmlOutputProfileChannel;
                XElement lineNode = new XElement("Line");

                orderNode.Add(lineNode);

                AddProperties(orderLine, lineNode);

                lineNode.SetAttributeValue("ProductionCode", channel.GetProductionCode(orderLine));

                if (orderLine.Product != null)
                {
                    lineNode.SetAttributeValue("ProductName", orderLine.Product.Name.OrDefault(""));
                    lineNode.SetAttributeValue("ProductCode", orderLine.Product.ProductCode.OrDefault(""));
                }

                foreach (OrderPage orderPage in orderLine.GetSortedPages())
                {
                    pageCounter++;

                    XElement pageNode = new XElement("Page");

                    FileInfoEx composePictureFile = orderPage.Compose();
                    // The 0000 format pads to four digits; a 10000th page would get the five-digit
                    // name 10000.jpg.
                    FileInfoEx destinationFile = temporaryDirectory.GetChildFile(pageCounter.ToString("0000") + ".jpg");

                    composePictureFile.CopyThroughtTo(destinationFile.FullName);

                    lineNode.Add(pageNode);

                    AddProperties(orderPage, pageNode);

                    pageNode.SetAttributeValue("FileName", destinationFile.Name);
                }
            }

            // Saving Order.xml before the rename means a folder with the .COM extension already
            // holds every image and the XML.
            orderNode.Save(orderInfo.FullName);

            temporaryDirectory.Rename(completeDirectoryName);
        }

        private void AddProperties(DomainObject obj, XElement node)
        {
            // Writes only public readable properties of value type or string that carry
            // GenericXmlAttribute directly; the attribute's Name, with the property name as
            // fallback argument, becomes the XML attribute name, and a null value is written as an
            // empty string.
            PropertyInfo[] properties = obj.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if (property.CanRead)
                {
                    if (property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                    {
                        object[] attributes = property.GetCustomAttributes(typeof(GenericXmlAttribute), false);

                        if (attributes != null)
                        {
                            GenericXmlAttribute specialAttribute = attributes.FirstOrDefault() as GenericXmlAttribute;

                            if (specialAttribute != null)
                            {
                                object value = property.GetValue(obj, null);

                                if (value == null)
                                {
                                    value = string.Empty;
                                }

                                node.SetAttributeConvertedValue(specialAttribute.Name.OrDefault(property.Name), value);
                            }
                        }
                    }
                }
            }
        }
    }
}
