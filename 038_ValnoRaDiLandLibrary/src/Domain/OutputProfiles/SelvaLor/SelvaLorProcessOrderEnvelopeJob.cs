/*
 * Writes one SelvaLor order envelope into a new directory under the given folder, containing image
 * files, composition resources and an Order.xml describing the order and its lines. The directory
 * is created with a .TMP extension and renamed to .COM only after Order.xml is saved. For each
 * line, the exported line node gets pricing and alias attributes. Every image found among the
 * collected nodes is re-encoded into a temporary directory, possibly shrunk, and then copied in.
 * ConvertToInvariantString keeps numbers, enums and other values in the XML independent of the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor
{
    internal class SelvaLorProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public SelvaLorProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey, null)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            // The cast throws InvalidCastException unless the envelope's profile is a
            // SelvaLorOutputProfile.
            var outputProfile = (Domain.OutputProfiles.SelvaLor.SelvaLorOutputProfile)orderEnvelope.OutputProfile;

            // Example: user "shop1" and number "4521" give "shop1-4521-" followed by the text from
            // PathUtils.CreateDirectoryName. A null user name becomes empty, so the name then
            // starts with a hyphen.
            var orderEnvelopeDirectoryName = string.Join("-", new string[] { 
                (outputProfile.UserName).OrDefault(""),
                orderEnvelope.Number,
                PathUtils.CreateDirectoryName()});
            orderEnvelopeDirectoryName = orderEnvelopeDirectoryName.Purge('_');

            var orderDirectory = directory.GetChildDirectory(orderEnvelopeDirectoryName + ".TMP");
            // Same directory name with .COM in place of .TMP; it is used only in the final rename.
            var orderComEnvelopeDirectoryName = System.IO.Path.ChangeExtension(orderDirectory.Name, ".COM");

            var orderXmlFile = orderDirectory.GetChildFile("Order.xml");

            List<ExportDataJobFileInfo> exportedFiles = new List<ExportDataJobFileInfo>();
            var xOrderColletion = new XElement("Lines");

            // These counters feed the NumberOfUploadedFiles and SizeOfUploadedFiles attributes on
            // the Order element.
            int numberOfUploadedFiles = 0;
            double sizeOfUploadedFiles = 0;

            // Re-encoded images are written here and then copied into the order directory; the
            // context is disposed only after the whole loop has finished.
            var temporaryContext = new TemporaryContext();
            var temporaryDirectory = temporaryContext.GetDirectory();
            // The fee is forced to 0 when the envelope excludes it, and the result is written
            // later as ServiceFee.
            var ServiceFeeValue = orderEnvelope.Order.GetServiceFee();
            if (!orderEnvelope.IncludeServiceFee) { ServiceFeeValue = 0; };
            foreach (OrderLine orderLine in orderEnvelope.GetSortedOrderLines())
            {
                ExportUsedResources(orderLine, orderDirectory);
                var orderLineSummary = orderLine.GetSingleOrderLineSummary("en");
                // Every line in the envelope must use a SelvaLor channel, otherwise this cast
                // throws InvalidCastException.
                var outputProfileChannelA = (SelvaLorOutputProfileChannel)orderLine.OutputProfileChannel;
                // GetExpNode also adds to exportedFiles; the SetAttributeValue calls below
                // overwrite any same-named attributes it produced.
                var xOrder = orderLine.GetExpNode(exportedFiles, false);

                // An empty alias on the channel falls back to the product name, so
                // Sys_Product_Alias is never taken from an empty alias.
                var originalProductAlias = string.IsNullOrEmpty(outputProfileChannelA.OriginalProductAlias) ? orderLine.Product.Name : outputProfileChannelA.OriginalProductAlias;
                xOrder.SetAttributeValue("Sys_Product_Alias", originalProductAlias);
                xOrder.SetAttributeValue("Quantity", orderLineSummary.Quantity);
                xOrder.SetAttributeValue("Pages", orderLineSummary.NumberOfPages);
                xOrder.SetAttributeValue("TaxAmountTotal", orderLine.VatAmount);
                xOrder.SetAttributeValue("TaxRate", orderLine.VatRate);
                xOrder.SetAttributeValue("Description", orderLine.Product.Name);
                xOrder.SetAttributeValue("UnitPrice", orderLineSummary.UnitPrice);
                xOrderColletion.Add(xOrder);

                foreach (OrderLineImage orderImage in orderLine.Images)
                {
                    // Called once per image, so the job's status is checked before each image is
                    // handled.
                    CheckStatus(true);
                    var filesToExport = new List<FileInfoEx>();
                    var sourceFile = orderImage.GetOriginalImageFile();
                    var targetFile = temporaryDirectory.GetChildFile(sourceFile.Name);

                    // The search covers every line node collected so far and matches Sys_Oid
                    // against the image's GlobalUniqueId as a string. An image with no node is
                    // copied unchanged.
                    var xOrderImage = xOrderColletion.Descendants("OrderImageOrderLineImage").FirstOrDefault(x => x.Attribute("Sys_Oid").Value == orderImage.GlobalUniqueId.ToString());
                    if (xOrderImage != null)
                    {
                        using (var image = orderImage.GetFlexyImageSourceAsImage(false, System.Windows.Size.Empty))
                        {


                            // Only print products are limited, using a square box sized to the
                            // larger channel limit. Example: with limits 3000×2000 the box is
                            // 3000, so a 4000×2500 image is resized while a 2800×2900 image is
                            // not.
                            if (orderLine.Product is Library.Domain.Products.PrintProduct)
                            {
                                double maxImageSize = Math.Max(outputProfileChannelA.MaxWidthInPixels, outputProfileChannelA.MaxHeightInPixels);

                                if (image.PixelWidth > maxImageSize || image.PixelHeight > maxImageSize)
                                {
                                    image.Resize(new System.Windows.Size(maxImageSize, maxImageSize));
                                }
                            }
                            // Written after any resize, so the XML reports the pixel size of the
                            // image that is saved.
                            xOrderImage.SetAttributeValue("Width", image.PixelWidth);
                            xOrderImage.SetAttributeValue("Height", image.PixelHeight);
                            var forbidenAttributes = new[]
                            {
                                        "IsDefaultCropChanged", 
                                        "MeasurePrintDestinationSizeInPx", 
                                        "MeasurePrintSourceSizeInPixel", 
                                        "PercMargin", 
                                        "Angle", 
                                        "Commands",
                                        "CommandsForPreview",
                                        "CropHeight",
                                        "CropWidth",
                                        "CropX",
                                        "CropY",
                                        "FineRotationAngle"
                                    };
                            // ToList takes a snapshot, so removing attributes does not disturb the
                            // enumeration over them.
                            foreach (var xAttribute in xOrderImage.Attributes().ToList())
                            {
                                if (forbidenAttributes.Contains(xAttribute.Name.ToString()))
                                {
                                    xAttribute.Remove();
                                }
                            }

                            // Saves into the temporary target file using the channel's DPI; the
                            // remaining arguments are passed through as given.
                            image.SaveWithMetadata(sourceFile.FullName, targetFile.FullName, outputProfileChannelA.GetDpiX(), outputProfileChannelA.GetDpiY(), 90, true);
                        };
                    }
                    else
                    {
                        // Without a matching node, the original file is exported as it is.
                        targetFile = sourceFile;
                    }
                    filesToExport.Add(targetFile);

                    numberOfUploadedFiles++;
                    // Sizes add up in megabytes; for example, files of 2.5 and 1.25 give 3.75.
                    sizeOfUploadedFiles += targetFile.GetLength(FileSystemLengthUnit.Megabytes);


                    foreach (var file in filesToExport)
                    {
                        // Null or missing files are skipped, and each file keeps its own name
                        // inside the order directory.
                        if (file != null && file.Exists)
                        {
                            var destinationFile = orderDirectory.GetChildFile(file.Name);
                            file.CopyThroughtTo(destinationFile.FullName);
                        }
                    }

                }


            }

            // Disposal can come here because every re-encoded file has already been copied out of
            // the temporary directory.
            temporaryContext.Dispose();

            {
                // The Order root wraps all collected line nodes; order-level values are then added
                // as attributes.
                XElement xOrder = new XElement("Order", xOrderColletion);
                xOrder.Add(new XAttribute("Sys_GlobalUniqueId", this.ConvertToInvariantString(orderEnvelope.Order.GlobalUniqueId)));
                // OrDefault("") turns null strings into empty attributes.
                xOrder.Add(new XAttribute("DailyNumber", (orderEnvelope.Order.DailyNumber).OrDefault("")));
                xOrder.Add(new XAttribute("CustomerReplicationId", (orderEnvelope.Order.CustomerReplicationId).OrDefault("")));
                xOrder.Add(new XAttribute("Number", this.ConvertToInvariantString(orderEnvelope.Number)));
                xOrder.Add(new XAttribute("SuggestedEnvelopeNumber", this.ConvertToInvariantString(orderEnvelope.Number)));
                xOrder.Add(new XAttribute("OriginalPrice", this.ConvertToInvariantString(orderEnvelope.Price)));

                xOrder.Add(new XAttribute("EndUserName", this.ConvertToInvariantString(orderEnvelope.Order.EndUserName)));
                xOrder.Add(new XAttribute("EndUserPhone", this.ConvertToInvariantString(orderEnvelope.Order.EndUserPhone)));
                xOrder.Add(new XAttribute("EndUserEmail", this.ConvertToInvariantString(orderEnvelope.Order.EndUserEmail)));
                xOrder.Add(new XAttribute("EndUserCard", this.ConvertToInvariantString(orderEnvelope.Order.EndUserCard)));
                xOrder.Add(new XAttribute("EndUserRoomNumber", this.ConvertToInvariantString(orderEnvelope.Order.EndUserRoomNumber)));
                xOrder.Add(new XAttribute("MediaInput", this.ConvertToInvariantString(orderEnvelope.Order.MediaInput)));
                xOrder.Add(new XAttribute("IsDemo", this.ConvertToInvariantString(orderEnvelope.Order.IsDemo)));
                xOrder.Add(new XAttribute("IncludeIndexPrints", this.ConvertToInvariantString(orderEnvelope.Order.IncludeIndexPrints)));
                xOrder.Add(new XAttribute("PhotoSource", this.ConvertToInvariantString(orderEnvelope.Order.PhotoSource)));

                xOrder.Add(new XAttribute("OperatorCode", this.ConvertToInvariantString((orderEnvelope.Order.OperatorCode).OrDefault(""))));
                xOrder.Add(new XAttribute("OperatorName", this.ConvertToInvariantString((orderEnvelope.Order.OperatorName).OrDefault(""))));
                xOrder.Add(new XAttribute("PaymentStatus", this.ConvertToInvariantString(orderEnvelope.Order.PaymentStatus)));
                xOrder.Add(new XAttribute("PartialPaymentAmount", this.ConvertToInvariantString(orderEnvelope.Order.PartialPaymentAmount)));
                xOrder.Add(new XAttribute("Tags", this.ConvertToInvariantString((orderEnvelope.Order.Tags).OrDefault(""))));
                xOrder.Add(new XAttribute("Notes", this.ConvertToInvariantString((orderEnvelope.Order.Notes).OrDefault(""))));

                xOrder.SetAttributeValue("HomePaymentMethod", this.ConvertToInvariantString(orderEnvelope.Order.HomePaymentMethod)); 
                if (orderEnvelope.Order.HomeShippingMethod != null) 
                    xOrder.SetAttributeValue("HomeShippingMethod", this.ConvertToInvariantString(orderEnvelope.Order.HomeShippingMethod.ReplicationId));
                // XmlConvert writes the date in XML schema format, independent of the current
                // culture.
                xOrder.SetAttributeValue("OrderDate", System.Xml.XmlConvert.ToString(orderEnvelope.Order.Date));
                xOrder.SetAttributeValue("Price", this.ConvertToInvariantString(orderEnvelope.Price));
                // InvoicePrice and ShippingFee are always written as 0, while ServiceFee carries
                // the value worked out before the loop.
                xOrder.SetAttributeValue("InvoicePrice", 0); 
                xOrder.SetAttributeValue("ShippingFee", 0); 
                xOrder.SetAttributeValue("ServiceFee", ServiceFeeValue); 
                xOrder.SetAttributeValue("NumberOfUploadedFiles", numberOfUploadedFiles);
                xOrder.SetAttributeValue("NumberOfUploadedFiles", numberOfUploadedFiles); 
                xOrder.SetAttributeValue("SizeOfUploadedFiles", sizeOfUploadedFiles);

                xOrder.SetAttributeValue("Source", "SelvaLor");

                xOrder.SetAttributeValue("ReceiptElement", orderEnvelope.ToFakeOrderReceiptElement("en"));

                XDocument document = new XDocument(xOrder);
                document.Save(orderXmlFile.FullName);
                // Renaming happens last, so a .COM directory appears only after Order.xml and the
                // files are in place.
                orderDirectory.Rename(orderComEnvelopeDirectoryName);
            }

        }
        #region Support Methods
        /// <summary>
        /// A null item gives an empty string; otherwise the type's converter formats the value
        /// without culture, so 12.5 is written as "12.5" everywhere.
        /// </summary>
        private string ConvertToInvariantString(object item)
        {
            if (item == null) return string.Empty;
            TypeConverter converter = TypeDescriptor.GetConverter(item.GetType());
            return converter.ConvertToInvariantString(item);
        }
        /// <summary>
        /// Copies each composition resource that has a file, overwriting any existing copy. The
        /// name is ImageSource and ImageRefId joined by an underscore, with Path.ChangeExtension
        /// replacing any text after the last dot with .res; for example, "bg" and 3 give
        /// "bg_3.res".
        /// </summary>
        private void ExportUsedResources(OrderLine orderLine, DirectoryInfoEx directory)
        {

            Dictionary<ValnoRa.ZenmeNix.Flexy.FlexyImage, FileInfoEx> resourcesToExport = orderLine.GetFilesToExportUsedInFlexyComposition();

            foreach (var item in resourcesToExport)
            {
                var flexyImage = item.Key;
                var file = item.Value;
                if (file != null)
                {
                    var fileName = Path.ChangeExtension(flexyImage.ImageSource + "_" + flexyImage.ImageRefId, ".res");

                    var fileChild = directory.GetChildFile(fileName);
                    file.CopyTo(fileChild.FullName, true);
                }
            }
        }
        #endregion
    }
}
