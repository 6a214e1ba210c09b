/*
 * Exports each order as a folder holding a PhotoBookPlusD.xml description plus the image files its
 * lines use. The base CollectionJob calls ExecuteOnItem for each order. Everything is first
 * written into a randomly named working directory under the destination, which is then renamed to
 * the order's unique ".order" name. Only lines that carry a Flexy composition are exported: each
 * adds a trimmed XML line node, rendered JPEG copies of its images, and its composition's image
 * files grouped by image source. ConvertToInvariantString makes the order-level attribute values
 * culture-independent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ExportPhotobookPlusDOrdersJob : CollectionJob<Order>
    {
        /// <summary>
        /// Root folder for all exported orders; DirectoryInfoEx is built from it again for each
        /// order.
        /// </summary>
        private readonly string destination;

        public ExportPhotobookPlusDOrdersJob(List<Order> orders, string destination)
            : base(orders)
        {
            this.destination = destination;
        }

        protected override void ExecuteOnItem(Order item)
        {
            var destinationDir = new DirectoryInfoEx(destination, true);
            // The folder name is the order date as yyyy-MM-dd, the purged end-user name and the
            // order number, joined by hyphens.
            var name = string.Join("-", item.Date.ToString("yyyy-MM-dd"), item.PurgedEndUserName, item.Number);
            // ChangeExtension appends ".order" to that name, or replaces whatever follows its last
            // dot.
            var dirName = PathUtils.GetUniqueDirectoryName(Path.ChangeExtension(name, ".order"));
            var orderDir = destinationDir.GetUniqueChildDirectory(dirName);
            // Clears the target name so the working directory can be renamed onto it at the end.
            orderDir.SafeDelete();

            // Work happens in a randomly named sibling, so the ".order" folder appears only once
            // the XML has been saved.
            var tempDir = destinationDir.GetUniqueChildDirectory(Path.GetRandomFileName());

            var orderFile = tempDir.GetChildFile("PhotoBookPlusD.xml");
            var docLines = new List<ExportDataJobFileInfo>();
            var linesElement = new XElement("Lines");

            foreach (var line in item.Lines)
            {
                // Lines without composition XML are skipped entirely and add no element to Lines.
                if (!StringUtils.IsNullOrEmpty(line.FlexyCompositionXml))
                {
                    var lineEl = line.GetExpNode(docLines, false);
                    // The Sys_ attributes record the product's name, runtime type name and default
                    // output profile and channel, with empty strings as fallbacks.
                    lineEl.Add(new XAttribute("Sys_Product_Name", line.Product.Name.OrDefault("")));
                    lineEl.Add(new XAttribute("Sys_Product_Type", line.Product.GetType().Name));
                    lineEl.Add(new XAttribute("Sys_Product_OutputProfileName", line.Product.DefaultOutputProfileName.OrDefault("")));
                    lineEl.Add(new XAttribute("Sys_Product_OutputProfileChannelName", line.Product.DefaultOutputProfileChannelName.OrDefault("")));
                    linesElement.Add(lineEl);

                    var index = 0;
                    foreach (var img in line.Images)
                    {
                        CheckStatus();
                        // Each image is checked twice: once for its original file and once for the
                        // order's reduced copy with the same name.
                        var originalFiles = new List<FileInfoEx>();
                        var originalFile = img.GetOriginalImageFile();
                        originalFiles.Add(originalFile);
                        originalFiles.Add(img.OrderLine.Order.TEMP_GetReducedFile(originalFile.Name));
                        foreach (var f in originalFiles)
                        {
                            // A missing or null candidate is skipped, so an image can produce
                            // zero, one or two output files.
                            if (f != null && f.Exists)
                            {
                                var destinationFile = tempDir.GetChildFile(f.Name);

                                // The written JPEG is rendered from the Flexy image source and
                                // takes the candidate file's name in the working directory.
                                using (var image = img.GetFlexyImageSourceAsImage(false, Size.Empty))
                                {
                                    image.Save(destinationFile.FullName, ImageFileFormat.Jpg);
                                    ReportProgress(++index, line.Images.Count);
                                }
                            }
                        }
                    }

                    // Strips crop, rotation, command and measurement attributes from every image
                    // node collected so far, so the XML keeps only the remaining image data.
                    foreach (var imageEl in linesElement.Descendants("OrderImageOrderLineImage"))
                    {
                        var attrs = new[] 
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
                        // ToList takes a snapshot so that removing attributes does not disturb the
                        // enumeration.
                        foreach (var attr in imageEl.Attributes().ToList())
                        {
                            if (attrs.Contains(attr.Name.ToString()))
                            {
                                attr.Remove();
                            }
                        }
                    }

                    var composition = line.GetFlexyComposition();

                    var imageList = new List<FlexyImage>();

                    // Gathers images placed on each page and any page background that is itself a
                    // FlexyImage.
                    foreach (var page in composition.Pages)
                    {
                        imageList.AddRange(page.Items.OfType<FlexyImage>());
                        if (page.Background is FlexyImage)
                        {
                            imageList.Add(page.Background as FlexyImage);
                        }
                    }

                    // The progress counter restarts for this second phase and is reported against
                    // the count of collected images.
                    index = 0;
                    foreach (var p in imageList)
                    {
                        // Empty images and mail-merge placeholders have no file to export.
                        if (p.HasContent() && p.ImageSource != FlexyImageSource.MailMergeImage)
                        {
                            var imgRef = p.GetFlexyImageRef();
                            // Files are grouped into a subfolder named after the image source enum
                            // value, and each file is named by its ref id.
                            var imgSourceDir = tempDir.GetChildDirectory(imgRef.ImageSource.ToString());

                            var imgSource = composition.ImageProvider.GetFileToExport(imgRef.ImageRefId, imgRef.ImageSource);
                            if (imgSource != null)
                            {
                                var imgDest = imgSourceDir.GetChildFile(imgRef.ImageRefId);
                                // Overwrite is on, so an image referenced several times is copied
                                // repeatedly to the same path without failing.
                                imgSource.CopyTo(imgDest.FullName, true);
                            }
                            ReportProgress(++index, imageList.Count);
                        }
                    }
                }
            }

            // The root Order element wraps every exported line and carries the order's identifying
            // and customer fields.
            var el = new XElement("Order", linesElement);
            el.Add(new XAttribute("Sys_GlobalUniqueId", ConvertToInvariantString(item.GlobalUniqueId)));
            el.Add(new XAttribute("Sys_SoftwareType", "PC"));
            // The recorded software version is the informational version of the entry assembly.
            el.Add(new XAttribute("Sys_SoftwareVersion", new ValnoRa.Base.AssemblyInformation(System.Reflection.Assembly.GetEntryAssembly()).InformationalVersion));
            el.Add(new XAttribute("Number", ConvertToInvariantString(item.Number)));
            el.Add(new XAttribute("EndUserName", ConvertToInvariantString(item.EndUserName)));
            el.Add(new XAttribute("EndUserPhone", ConvertToInvariantString(item.EndUserPhone)));
            el.Add(new XAttribute("EndUserEmail", ConvertToInvariantString(item.EndUserEmail)));
            el.Add(new XAttribute("Notes", ConvertToInvariantString(item.Notes.OrDefault(""))));

            var doc = new XDocument(el);
            doc.Save(orderFile.FullName);

            // The rename publishes the finished export under the unique order directory name
            // chosen above.
            tempDir.Rename(orderDir.Name);
        }

        /// <summary>
        /// Returns an empty string for null; otherwise it uses the runtime type's TypeConverter for
        /// an invariant-culture string, so numbers and similar values come out without
        /// locale-specific formatting.
        /// </summary>
        private string ConvertToInvariantString(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var tConverter = System.ComponentModel.TypeDescriptor.GetConverter(item.GetType());
            return tConverter.ConvertToInvariantString(item);
        }
    }
}
