/*
 * Builds a transfer folder for an order envelope in the format a wholesale lab expects, based only
 * on its first order line. It writes an XML listing numbered JPEG files, the customer email and
 * product style, format and customer number, and fills the folder with either the line's composed
 * pages or, when the line has no images, the order's upsell images after resizing and rotating
 * them. It then saves an OrderInfo.xml summary with fixed zero prices into the parent directory
 * and finally renames the ".TMP" working folder to the order name.
 */
using System.IO;
using System.Windows;
using System.Xml;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;
using System.Xml.Linq;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab
{
    class PictureplixProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public PictureplixProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey, null) { }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            var order = orderEnvelope.Order;
            var settings = Settings.GetSettings(orderEnvelope.Session);
            var outputProfile = (QualanexWholesaleLabOutputProfile)orderEnvelope.OutputProfile;
            // Only the first order line of the envelope is used; First throws if the envelope has
            // none.
            var orderLine = orderEnvelope.OrderLinesInThisEnvelope.First();
            var orderLineChannel = (QualanexWholesaleLabOutputProfileChannel)orderLine.OutputProfileChannel;
            var customerNumber = outputProfile.GetCustomerNumberByLab(orderLineChannel.Lab);
            var product = orderLine.Product;

            // The name joins the order date as yyyyMMdd-HHmm, the shop code and the envelope
            // number with hyphens, and it serves as both the XML file name and the final folder
            // name.
            var orderName = string.Join("-",
                orderEnvelope.Order.Date.ToString("yyyyMMdd-HHmm"),
                outputProfile.ShopCode,
                orderEnvelope.Number);

            // ChangeExtension replaces whatever follows the last dot, so a name without dots just
            // gets ".TMP" appended.
            var tempDir = directory.GetChildDirectory(Path.ChangeExtension(orderName, ".TMP"));
            var xmlFile = tempDir.GetChildFile(orderName + ".xml");
            using (var writer = XmlWriter.Create(
                xmlFile.FullName,
                new System.Xml.XmlWriterSettings { Indent = true, Encoding = System.Text.Encoding.UTF8 }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("orders");
                writer.WriteStartElement("images");

                int imgnum = 0;
                // A line with no images of its own takes its pictures from the order's upsell
                // images instead of from composed pages.
                if (orderLine.Images.Count == 0)
                {
                    // Upsell
                    var upsellImages = orderLine.Order.GetUpsellImages().ToList();

                    foreach (var upsellImage in upsellImages)
                    {
                        imgnum++;
                        var imgfilename = imgnum.ToString() + ".jpg";
                        var sourceFile = upsellImage.GetOriginalImageFile();
                        var upsellImgFile = tempDir.GetChildFile(imgfilename);

                        var maxImageDimension = 3500;
                        using (var image = ImagingUtils.OpenImage(sourceFile.FullName))
                        {
                            // Only PixelWidth is compared with 3500, so an image that is narrower
                            // but taller is not resized.
                            if (image.PixelWidth > maxImageDimension)
                                image.Resize(new Size(maxImageDimension, maxImageDimension));

                            if (upsellImage.Angle != 0)
                                image.Rotate(upsellImage.Angle);

                            // Every upsell image is decoded and re-encoded as JPEG with 95 as the
                            // quality argument, even when no resize or rotation was applied.
                            image.Save(upsellImgFile.FullName, ImageFileFormat.Jpeg, 95);
                        }

                        writer.WriteElementString("image", imgfilename);
                    }
                }
                else
                {
                    foreach (var page in orderLine.GetSortedPages())
                    {
                        imgnum++;
                        // Files are numbered 1.jpg, 2.jpg and so on without padding, and the same
                        // name is written as the image element's text.
                        var imgfilename = imgnum.ToString() + ".jpg";
                        var sourceFile = page.Compose();
                        var imgFile = tempDir.GetChildFile(imgfilename);
                        sourceFile.CopyTo(imgFile.FullName, true);
                        writer.WriteElementString("image", imgfilename);
                    }
                }

                writer.WriteEndElement();
                writer.WriteStartElement("customer");
                writer.WriteElementString("email", order.EndUserEmail);
                writer.WriteEndElement();
                writer.WriteStartElement("order");
                writer.WriteElementString("style", orderLine.PictureplixProductStyle.OrDefault(string.Empty));
                writer.WriteElementString("format", orderLine.PictureplixProductFormat.OrDefault(string.Empty));
                writer.WriteElementString("customernumber", customerNumber);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }


            // OrderInfo.xml goes into the parent directory rather than the working folder, and all
            // money values and page counts are written as the constant 0.
            var orderINFOXML = new XElement("OrderInfo",
                                new XAttribute("LabCode", orderLineChannel.Lab),
                                new XAttribute("ShopCode", outputProfile.ShopCode));
            orderINFOXML.Add(new XAttribute("EndUserName", orderEnvelope.Order.EndUserName.OrDefault("")));
            orderINFOXML.Add(new XAttribute("EndUserPhone", orderEnvelope.Order.EndUserPhone.OrDefault("")));
            orderINFOXML.Add(new XAttribute("EndUserEmail", orderEnvelope.Order.EndUserEmail.OrDefault("")));

            orderINFOXML.Add(new XAttribute("ShippingFee", 0));
            orderINFOXML.Add(new XAttribute("ServiceFee", 0));
            orderINFOXML.Add(new XAttribute("Price", 0));
            orderINFOXML.Add(new XAttribute("InvoicePrice", 0));

            var LineElement = new XElement("Line");
            LineElement.Add(new XAttribute("Code", "Pictureplix"));
            LineElement.Add(new XAttribute("Description", orderLine.Product.Name.OrDefault("")));
            LineElement.Add(new XAttribute("PaperType", orderLine.PaperType));
            LineElement.Add(new XAttribute("Quantity", 1));
            LineElement.Add(new XAttribute("UnitPrice", 0));
            LineElement.Add(new XAttribute("FixFee", 0));
            LineElement.Add(new XAttribute("Pages", 0));
            LineElement.Add(new XAttribute("Price", 0));
            LineElement.Add(new XAttribute("TaxAmountTotal", 0));
            LineElement.Add(new XAttribute("TaxRate", 0));

            orderINFOXML.Add(LineElement);

            orderINFOXML.Save(directory.GetChildFile("OrderInfo.xml").FullName);
            // Renaming last means the final folder name appears only once the XML and every image
            // file are complete.
            tempDir.Rename(orderName);

        }
    }
}
