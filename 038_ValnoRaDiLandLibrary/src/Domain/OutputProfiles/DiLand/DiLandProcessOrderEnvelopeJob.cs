/*
 * Builds one order folder for an order envelope and fills it in one pass. It collects each order
 * line's XML node and that line's image files, then adds matching files from the order's
 * full-images directory. It copies everything into a directory named with a .TMP extension and
 * writes Order.xml holding the order-level attributes plus Files.txt listing the source paths.
 * Finally it renames the directory to .COM, so that name appears only once its contents are
 * written. ConvertToInvariantString turns attribute values into culture-independent text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand
{
    /// <summary>
    /// Only the directory-building step differs from the base job; the constructor passes its
    /// arguments straight to the base.
    /// </summary>
    class DiLandProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public DiLandProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory)
        {
        }

        /// <summary>
        /// The steps run in a fixed order: gather the file list, copy the files, build the XML,
        /// save it, write Files.txt, and rename last.
        /// </summary>
        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            this.Logger.Info("CreateOrderDirectory");
            var outputProfile = (DiLandOutputProfile) orderEnvelope.OutputProfile;
            // The final name is worked out before anything is written: a generated name such as
            // "A1.TMP" becomes "A1.COM", and that is applied only at the end.
            DirectoryInfoEx orderDirectory = directory.GetChildDirectory(Path.ChangeExtension(PathUtils.CreateDirectoryName(), ".TMP"));
            var orderDirectoryName = Path.ChangeExtension(orderDirectory.Name, ".COM");
            FileInfoEx orderFile = orderDirectory.GetChildFile("Order.xml");

            var xOrderLines = new XElement("Lines");

            var filesToCopy = new List<FileInfoEx>();

            foreach (var orderLine in orderEnvelope.GetSortedOrderLines())
            {
                var option = (DiLandOutputProfileChannel) orderLine.OutputProfileChannel;

                // A fresh list is passed and then dropped, so any file information GetExpNode
                // gathers into it is not used here.
                var xOrderLine = orderLine.GetExpNode(new List<ExportDataJobFileInfo>(), false);

                // An empty or null OriginalProductAlias falls back to the product name. For
                // example, an alias of "" with a product named "Print10x15" gives
                // Sys_Product_Alias="Print10x15".
                string productAlias = string.IsNullOrEmpty(option.OriginalProductAlias)
                    ? orderLine.Product.Name
                    : option.OriginalProductAlias;
                xOrderLine.Add(new XAttribute("Sys_Product_Alias",  productAlias));
                xOrderLines.Add(xOrderLine);

                foreach (var orderLineImage in orderLine.Images)
                {
                    CheckStatus(true);

                    var orderLineFilesToAdd = new List<FileInfoEx>();
                    // Each image can contribute up to three files: the original, its .ppval
                    // sibling, and the order's reduced copy of the same name. Null or missing
                    // entries are filtered out below.
                    FileInfoEx originalFile = orderLineImage.GetOriginalImageFile();
                    orderLineFilesToAdd.Add(originalFile);
                    orderLineFilesToAdd.Add(originalFile.GetFileWithChangedExtension(".ppval"));
                    orderLineFilesToAdd.Add(orderLineImage.OrderLine.Order.TEMP_GetReducedFile(originalFile.Name));

                    foreach (var fileToAdd in orderLineFilesToAdd)
                    {
                        if (fileToAdd != null && fileToAdd.Exists)
                        {
                            filesToCopy.Add(fileToAdd);
                        }
                    }
                }
            }

            
            // Matching is a case-insensitive suffix test, so "IMG.PNG" and "a.rawImage.png" are
            // taken and "IMG.jpg" is not.
            string[] fullImageCopiedSuffixes = new [] { ".png", ".rawImage.png", ".ppval", ".res" };
            foreach (var file in orderEnvelope.Order.FullImagesDirectory.GetFiles("*").Where(file => fullImageCopiedSuffixes.Any(suffix => file.Name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))))
            {
                filesToCopy.Add(file);
            }

            this.Logger.Info("Inizio copia");
            foreach (FileInfoEx fileToCopy in filesToCopy)
            {
                CheckStatus(true);

                // Existence is checked again at copy time because the full-image files were added
                // without that check.
                if (fileToCopy != null && fileToCopy.Exists)
                {
                    var now = DateTime.Now;
                    
                    // The destination is keyed by file name alone. Two sources with the same name
                    // overwrite each other, and the later one in the list wins.
                    FileInfoEx destinationFile = orderDirectory.GetChildFile(fileToCopy.Name);
                    lock (fileToCopy.Name)
                    {
                        fileToCopy.CopyTo(destinationFile.FullName, true);
                    }
                    
                    // The elapsed time is measured around the copy only and logged per file.
                    var duration = DateTime.Now - now;
                    this.Logger.Info("File", LogParams.Add("FileName", fileToCopy.Name).And("Duration", duration));
                }
            }
            this.Logger.Info("Fine copia");
            
            // The Lines element built above becomes the first child of the root Order element.
            var xOrderData = new XElement("Order", xOrderLines);

            xOrderData.Add(new XAttribute("Barcode", ConvertToInvariantString(orderEnvelope.Order.Barcode)));
            xOrderData.Add(new XAttribute("BarcodeForSearch", ConvertToInvariantString(orderEnvelope.Order.BarcodeForSearch)));
            xOrderData.Add(new XAttribute("UnlockCode", ConvertToInvariantString(orderEnvelope.Order.UnlockCode)));
            xOrderData.Add(new XAttribute("ArchiveType", ConvertToInvariantString(orderEnvelope.Order.ArchiveType)));
            xOrderData.Add(new XAttribute("PartialMattePaperType", ConvertToInvariantString(orderEnvelope.Order.PartialMattePaperType)));
            xOrderData.Add(new XAttribute("Sys_GlobalUniqueId", ConvertToInvariantString(orderEnvelope.Order.GlobalUniqueId)));
            xOrderData.Add(new XAttribute("DailyNumber", (orderEnvelope.Order.DailyNumber).OrDefault("")));
            xOrderData.Add(new XAttribute("ExpressShippingMethod", ConvertToInvariantString(orderEnvelope.Order.ExpressShippingMethod)));
            // Number and SuggestedEnvelopeNumber both take the envelope number. OriginalPrice is
            // the envelope's price, and OriginalOrderPrice below is the whole order's price.
            xOrderData.Add(new XAttribute("Number", ConvertToInvariantString(orderEnvelope.Number)));
            xOrderData.Add(new XAttribute("SuggestedEnvelopeNumber", ConvertToInvariantString(orderEnvelope.Number)));
            xOrderData.Add(new XAttribute("OriginalPrice", ConvertToInvariantString(orderEnvelope.Price)));

            xOrderData.Add(new XAttribute("OriginalOrderPrice", ConvertToInvariantString(orderEnvelope.Order.Price)));

            xOrderData.Add(new XAttribute("EndUserName", ConvertToInvariantString(orderEnvelope.Order.EndUserName)));
            xOrderData.Add(new XAttribute("EndUserPhone", ConvertToInvariantString(orderEnvelope.Order.EndUserPhone)));
            xOrderData.Add(new XAttribute("EndUserEmail", ConvertToInvariantString(orderEnvelope.Order.EndUserEmail)));
            xOrderData.Add(new XAttribute("EndUserCard", ConvertToInvariantString(orderEnvelope.Order.EndUserCard)));
            xOrderData.Add(new XAttribute("EndUserRoomNumber",
                ConvertToInvariantString(orderEnvelope.Order.EndUserRoomNumber)));
            xOrderData.Add(new XAttribute("MediaInput", ConvertToInvariantString(orderEnvelope.Order.MediaInput)));
            xOrderData.Add(new XAttribute("IsDemo", ConvertToInvariantString(orderEnvelope.Order.IsDemo)));
            xOrderData.Add(new XAttribute("IncludeIndexPrints",
                ConvertToInvariantString(orderEnvelope.Order.IncludeIndexPrints)));
            xOrderData.Add(new XAttribute("PhotoSource", ConvertToInvariantString(orderEnvelope.Order.PhotoSource)));
            xOrderData.Add(new XAttribute("OperatorCode", ConvertToInvariantString((orderEnvelope.Order.OperatorCode).OrDefault(""))));
            xOrderData.Add(new XAttribute("OperatorName", ConvertToInvariantString((orderEnvelope.Order.OperatorName).OrDefault(""))));
            xOrderData.Add(new XAttribute("PaymentStatus", ConvertToInvariantString(orderEnvelope.Order.PaymentStatus)));
            xOrderData.Add(new XAttribute("PartialPaymentAmount",
                ConvertToInvariantString(orderEnvelope.Order.PartialPaymentAmount)));
            xOrderData.Add(new XAttribute("Tags", ConvertToInvariantString((orderEnvelope.Order.Tags).OrDefault(""))));
            xOrderData.Add(new XAttribute("Notes", ConvertToInvariantString((orderEnvelope.Order.Notes).OrDefault(""))));
            xOrderData.Add(new XAttribute("PayWithCreditCardOnSLServer",
                ConvertToInvariantString(orderEnvelope.Order.PayWithCreditCardOnSLServer)));

            // SetAttributeValue replaces an attribute that already exists, and a null value leaves
            // the attribute out, whereas Add throws on a duplicate name.
            xOrderData.SetAttributeValue("ANTS", orderEnvelope.Order.ANTS);
            xOrderData.SetAttributeValue("UKePassport", orderEnvelope.Order.UKePassport);
            xOrderData.SetAttributeValue("SendPassportPhotosViaEmail",
                orderEnvelope.Order.SendPassportPhotosViaEmail);
            xOrderData.SetAttributeValue("SendPassportPhotosViaEmailPassword",
                orderEnvelope.Order.SendPassportPhotosViaEmailPassword);
            xOrderData.SetAttributeValue("Source", "DiLand");

            // This attribute is written only when the ID has content, so it is absent rather than
            // empty otherwise.
            if (orderEnvelope.Order.AlviVikOneImageFlexyImageRefId.HasContent())
            {
                xOrderData.SetAttributeValue("AlviVikOneImageFlexyImageRefId",
                    orderEnvelope.Order.AlviVikOneImageFlexyImageRefId);
            }

            // Attributes from the order's own export node are merged in only where no attribute of
            // that name is already set. The explicit values above therefore take precedence.
            foreach (var xAttribute in
                orderEnvelope.Order.GetExpNode(new List<ExportDataJobFileInfo>(), false).Attributes())
            {
                if (xOrderData.Attribute(xAttribute.Name.ToString()) == null)
                {
                    xOrderData.SetAttributeValue(xAttribute.Name.ToString(), xAttribute.Value);
                }
            }

            // Template tags are built as attributes of a separate Data element. That element is
            // stored as a string inside one attribute, so its markup is escaped when saved.
            var xTemplateTags = new XElement("Data");
            foreach (var templateTag in orderEnvelope.Order.GetTemplateTags())
            {
                xTemplateTags.SetAttributeConvertedValue(templateTag.Key, templateTag.Value);
            }
            xOrderData.SetAttributeValue("TemplateTags", xTemplateTags.ToString());


            var xDocument = new XDocument(xOrderData);
            xDocument.Save(orderFile.FullName);

            // Files.txt lists every collected source path, including any that were skipped during
            // copying because they no longer existed.
            File.WriteAllLines(orderDirectory.GetChildFile("Files.txt").FullName, filesToCopy.Select(x => x.FullName).ToArray());

            // The rename must stay last so the .COM name is never visible while the folder is
            // incomplete.
            orderDirectory.Rename(orderDirectoryName);
        }

        /// <summary>
        /// A null value gives an empty string. Otherwise the value's TypeConverter formats it with
        /// the invariant culture, so a decimal 12.5 becomes "12.5" even where the local culture
        /// uses a comma.
        /// </summary>
        private string ConvertToInvariantString(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var converter = System.ComponentModel.TypeDescriptor.GetConverter(item.GetType());
            return converter.ConvertToInvariantString(item);
        }
    }
}
