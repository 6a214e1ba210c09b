/*
 * Imports a DiLandV1 print-order folder as an Order. AcceptOrderDirectory picks only .COM folders
 * whose Order.xml declares OrderType Prints and does not contain both Line and Page elements.
 * ImportOrderDirectory then reads the root Order element and resolves each OrderLine's product
 * alias, stripping a paper-type suffix when the plain alias finds nothing. It groups images into
 * one OrderLine per product and paper type. Every image path taken from the XML is checked with
 * IsInsideDirectory before the image is copied into the order's images directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    using DevExpress.Xpo;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Crea un <see cref="Order"/> a partire da una cartella di DiLandV1.
    /// </summary>
    internal class DiLandV1OrdersImportOrdersJobActivity : OrderDirectoryImportOrdersJobActivity
    {
        protected override bool AcceptOrderDirectory(DirectoryInfoEx directory)
        {
            // The folder extension is compared case-insensitively, so .com and .COM both pass.
            if (directory.Extension.Equals(".COM", StringComparison.OrdinalIgnoreCase))
            {
                FileInfoEx orderFile = directory.GetChildFile("Order.xml");

                if (orderFile.Exists)
                {
                    XDocument document = XDocument.Load(orderFile.FullName);

                    // Documents holding both Line and Page elements are rejected even when their
                    // OrderType is Prints.
                    if (document.Descendants("Line").Any() && document.Descendants("Page").Any()) return false;

                    XElement e = document.Root.Element("OrderType");

                    // The OrderType comparison is exact and case-sensitive; a missing element
                    // rejects the folder.
                    if (e != null && e.Value.Equals("Prints"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
        {
            // Suffix lists per paper type, used only when an alias finds no product directly.
            Dictionary<PaperType, List<string>> paperTypes = InitializePaperTypes();

            FileInfoEx file = directory.GetChildFile("Order.xml");
            XDocument document = XDocument.Load(file.FullName);
            // Every imported order starts completed, priced with the default price list and marked
            // as DiLandV1 input.
            var order = new Order(session) {PriceList = Settings.GetSettings(session).DefaultPriceList, Status = OrderStatus.Completed, MediaInput = "DiLandV1"};

            // Elements on the document yields only the root, so this body runs once when the root
            // is named Order and not at all otherwise.
            foreach (XElement orderElement in document.Elements("Order"))
            {
                order.SetPropertiesFromXElement(orderElement);
                order.ShopCode = XLinqUtils.GetElementValueOrDefault(orderElement, "ShopCode", "");
                order.EndUserName = XLinqUtils.GetElementValueOrDefault(orderElement, "OrderName", "");
                order.EndUserPhone = XLinqUtils.GetElementValueOrDefault(orderElement, "PhoneNumber", "");
                // OrderNumber and OrigPrice are required: a missing element or unparsable text
                // throws and aborts the import, while a missing OrderDate falls back to the
                // current time.
                order.Number = int.Parse(orderElement.Element("OrderNumber").Value);
                if (orderElement.Element("OrderDate") != null)
                {
                    order.Date = DateTime.Parse(orderElement.Element("OrderDate").Value);
                }
                else
                {
                    order.Date = DateTime.Now;
                }
                order.OriginalPrice = decimal.Parse(orderElement.Element("OrigPrice").Value);
                order.Notes = XLinqUtils.GetElementValueOrDefault(orderElement, "Notes", "");

                foreach (XElement lineElement in orderElement.Elements("OrderLine"))
                {
                    PaperType? paperType = null;
                    string productAlias = lineElement.Element("Product").Value;
                    Product product = DomainHelper.FindProductByAlias(session, productAlias);

                    if (product == null)
                    {
                        foreach (var v in paperTypes)
                        {
                            // Longer suffixes go first so the underscore leaves with the suffix.
                            // For "Print10x15_Glossy", "_Glossy" is tried before "Glossy" and "g",
                            // leaving "Print10x15" rather than "Print10x15_".
                            foreach (string f in v.Value.OrderByDescending(x => x.Length))
                            {
                                if (productAlias.EndsWith(f, StringComparison.OrdinalIgnoreCase))
                                {
                                    string s = productAlias.Remove(productAlias.Length - f.Length);
                                    product = DomainHelper.FindProductByAlias(session, s);

                                    if (product != null)
                                    {
                                        paperType = v.Key;
                                        // break ends only the search through this paper type's
                                        // suffixes.
                                        break;
                                    }
                                }
                            }
                        }

                        if (product == null)
                        {
                            throw new ApplicationException("Il prodotto con codice " + productAlias + " non è stato trovato!");
                        }
                    }

                    // A directly matched alias carries no paper type, so the product's first one
                    // is used.
                    if (!paperType.HasValue)
                    {
                        paperType = product.GetPaperTypes().First();
                    }

                    OutputProfileChannel outputChannel = product.DefaultOutputProfileChannel;
                    // Every OrderLine element with the same product and paper type adds its image
                    // to one shared OrderLine.
                    OrderLine line = order.Lines.FirstOrDefault(x => x.Product == product && x.PaperType == paperType.Value);

                    if (line == null)
                    {
                        // OriginalOrderNumber relies on order.Number having been set above.
                        line = new OrderLine(session) {Position = DomainHelper.GetNewOrderLinePriority(), OriginalOrderNumber = order.Number, Product = product, OutputProfileChannel = outputChannel, PaperType = paperType.Value};
                        order.Lines.Add(line);
                    }

                    string fileName = lineElement.Element("FileName").Value;
                    // The destination name always takes a .jpg extension, whatever the source
                    // file's extension.
                    string imageFileName = Path.ChangeExtension(fileName, ".jpg");
                    FileInfoEx sourceImageFile = directory.GetChildFile(fileName);
                    FileInfoEx destinationImageFile = order.FullImagesDirectory.GetChildFile(imageFileName);

                    // A FileName such as ..\x.jpg that resolves outside the folder throws before
                    // anything is copied. A destination that resolves outside the images directory
                    // throws the same way.
                    if (!IsInsideDirectory(directory, sourceImageFile) || !IsInsideDirectory(order.FullImagesDirectory, destinationImageFile))
                    {
                        throw new ApplicationException("Il file " + fileName + " non è valido!");
                    }

                    sourceImageFile.CopyThroughtTo(destinationImageFile.FullName);

                    // Width and height are read from the copied file and truncated to int below,
                    // while every crop field is zero.
                    System.Windows.Size destinationImageSize = ValnoRa.Base.Imaging.ImagingUtils.GetImageSizeInPixel(destinationImageFile.FullName);

                    var image = new OrderImageOrderLineImage(session)
                                {
                                    OriginalFileName = lineElement.Element("OriginalFileName").Value,
                                    Quantity = int.Parse(lineElement.Element("Quantity").Value),
                                    FileName = imageFileName,
                                    Width = (int) destinationImageSize.Width,
                                    Height = (int) destinationImageSize.Height,
                                    ApplyCrop = true,
                                    CropX = 0,
                                    CropY = 0,
                                    CropWidth = 0,
                                    CropHeight = 0,
                                    IsDefaultCropChanged = true
                                };

                    line.Images.Add(image);
                }
            }

            return order;
        }

        private static bool IsInsideDirectory(DirectoryInfoEx directory, FileInfoEx file)
        {
            // The base path is the directory's own full path, obtained as the parent of a child
            // file's path.
            string basePath = Path.GetDirectoryName(Path.GetFullPath(directory.GetChildFile("Order.xml").FullName));
            // The trailing separator keeps C:\A\B from accepting files in C:\A\BC; the prefix
            // comparison ignores case.
            basePath = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(file.FullName);

            return filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps each enum value to its name and to its name with a leading underscore, such as
        /// Glossy and _Glossy. Glossy, Matte and Luster also get the one-letter suffixes g, m and
        /// l, so Print10x15g resolves to Print10x15.
        /// </summary>
        private Dictionary<PaperType, List<string>> InitializePaperTypes()
        {
            var paperTypes = new Dictionary<PaperType, List<string>>();

            foreach (object nomeCarta in Enum.GetValues(typeof (PaperType)))
            {
                paperTypes.Add((PaperType) nomeCarta, new List<string> {nomeCarta.ToString(), "_" + nomeCarta});
            }

            paperTypes[PaperType.Glossy].Add("g");
            paperTypes[PaperType.Matte].Add("m");
            paperTypes[PaperType.Luster].Add("l");

            return paperTypes;
        }
    }
}
