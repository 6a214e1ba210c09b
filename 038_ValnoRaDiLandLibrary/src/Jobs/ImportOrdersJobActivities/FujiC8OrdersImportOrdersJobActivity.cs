/*
 * Imports FujiC8 order folders: a folder counts as an order only when it holds both Condition.txt
 * and End.txt, and Condition.txt is read as an INI file that lists the images and their print
 * settings. Each listed image that exists is copied into the order's images directory under a .jpg
 * name and becomes an order line image. Images that share a SizeName product alias share one order
 * line. The Order is built in the caller's session and is not committed here: the base class
 * commits it and marks the folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using System.Windows;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.IO;
using Org.Mentalis.Files;
using ValnoRa.Base;
using System.IO;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    class FujiC8OrdersImportOrdersJobActivity : OrderDirectoryImportOrdersJobActivity
    {
        protected override bool AcceptOrderDirectory(DirectoryInfoEx directory)
        {
            string[] names = { "Condition.txt", "End.txt" };
            return names.All(x => directory.GetChildFile(x).Exists);
        }

        protected override Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
        {
            var conditionIni = directory.GetChildFile("Condition.txt");
            IniReader ini = new IniReader(conditionIni.FullName);
            string orderDirectoryPath = Path.GetDirectoryName(conditionIni.FullName);

            Order order = new Order(session)
            {
                PriceList = Settings.GetSettings(session).DefaultPriceList,
                Status = OrderStatus.Completed,
                EndUserName = directory.Name,
                MediaInput = "FujiC8"
            };

            {
                // A numeric folder name becomes the order number ("1042" gives 1042); any other
                // name gets a newly generated number.
                int orderNumber;
                if (int.TryParse(directory.Name, out orderNumber))
                    order.Number = orderNumber;
                else
                    order.Number = DomainHelper.GenerateNewOrderNumber();
            }

            // Counts across every order line, so three images split over two products still get
            // positions 0, 1, 2 in listing order.
            int globalImageIndex = 0;

            // Keyed by product so each product gets at most one OrderLine in this order.
            Dictionary<Product, OrderLine> orderLines = new Dictionary<Product, OrderLine>();

            // Keys "1" to ImageCnt of the ImageList section are read; blank entries are dropped,
            // and ImageCnt 0 or missing gives an order with no lines.
            int imageCount = ini.ReadInteger("ImageList", "ImageCnt", 0);

            var imageKeys = Enumerable.Range(1, imageCount)
                .Select(x => ini.ReadString("ImageList", x.ToString(), String.Empty))
                .Where(x => x.HasContent())
                .ToList();

            foreach (string imageKey in imageKeys)
            {
                // Any key that resolves outside the order folder, such as "..\x.jpg", fails the
                // whole folder instead of being copied.
                if (!IsInsideDirectory(orderDirectoryPath, Path.Combine(orderDirectoryPath, imageKey)))
                    throw new ApplicationException("Nome immagine non valido: " + imageKey);

                var imageFile = directory.GetChildFile(imageKey);

                // A listed image with no file on disk is skipped without error.
                if (imageFile.Exists)
                {
                    string productAlias = ini.ReadString(imageKey, "SizeName");
                    if (productAlias.IsNullOrEmpty())
                        throw new ApplicationException("Prodotto non specificato");

                    var product = DomainHelper.FindProductByAlias(session, productAlias);
                    if (product == null)
                        throw new ApplicationException("Il prodotto con codice " + productAlias + " non è stato trovato!");

                    // First throws when the product has no paper types, which fails the whole
                    // folder.
                    var paperType = product.GetPaperTypes().First();

                    OrderLine orderLine;
                    if (!orderLines.TryGetValue(product, out orderLine))
                    {
                        orderLine = new OrderLine(session)
                        {
                            Position = DomainHelper.GetNewOrderLinePriority(),
                            OriginalOrderNumber = order.Number,
                            Product = product,
                            OutputProfileChannel = product.DefaultOutputProfileChannel,
                            PaperType = paperType
                        };
                        order.Lines.Add(orderLine);
                        orderLines[product] = orderLine;
                    }

                    // A missing PrintCnt counts as one print.
                    int printCount = ini.ReadInteger(imageKey, "PrintCnt", 1);

                    // Only the name changes: "A001.tif" is stored as "A001.jpg".
                    string newFileName = Path.ChangeExtension(imageKey, ".jpg");

                    var orderImageFile = directory.GetChildFile(imageKey);
                    var destFileInfo = order.FullImagesDirectory.GetChildFile(newFileName);

                    orderImageFile.CopyThroughtTo(destFileInfo.FullName);

                    var size = Base.Imaging.ImagingUtils.GetImageSizeInPixel(destFileInfo.FullName);
                    // Crop is applied when Resize is FILLIN in any case or absent; any other value
                    // turns it off.
                    bool autoCrop = ini.ReadString(imageKey, "Resize", "FILLIN").Equals("FILLIN", StringComparison.OrdinalIgnoreCase);

                    OrderLineImage orderLineImage = new OrderImageOrderLineImage(session) { OriginalFileName = imageKey, Quantity = printCount, FileName = newFileName, Width = (int)size.Width, Height = (int)size.Height, ApplyCrop = autoCrop, CropX = 0, CropY = 0, CropWidth = 0, CropHeight = 0, IsDefaultCropChanged = true, Position = globalImageIndex++ };
                    orderLine.Images.Add(orderLineImage);
                }
            }

            return order;
        }

        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // The trailing separator stops a sibling folder sharing the prefix, such as "1042b"
            // beside "1042", from passing the StartsWith test.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
