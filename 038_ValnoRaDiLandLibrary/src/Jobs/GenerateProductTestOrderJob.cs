/*
 * Builds and commits a completed test order for one product from one image file, inside its own
 * unit of work. The product is loaded by key and passed with the file to CreateOrder. CreateOrder
 * copies the file into the order's images directory and creates one order line with its image
 * variation and pages, then processes the order. An optional callback can adjust the order line
 * before images are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

using ValnoRa.DiLand.Library.Domain;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Jobs {
    public class GenerateProductTestOrderJob : Job {
        private readonly FileInfoEx file;
        private readonly object productKey;
        /// <summary>
        /// Optional hook called on each new order line right after product, output channel and
        /// paper type are set and before any image is added; null skips it.
        /// </summary>
        private readonly Action<OrderLine> setOrderLine;

        public GenerateProductTestOrderJob(object productKey, FileInfoEx file, Action<OrderLine> setOrderLine = null) {
            this.productKey = productKey;
            this.file = file;
            this.setOrderLine = setOrderLine;
        }

        protected override void OnExecute() {
            using (UnitOfWork uow = new UnitOfWork()) {
                var product = uow.GetObjectByKey<Product>(productKey);
                CreateOrder(uow, new List<Product> { product }, new List<FileInfoEx> { file });
                // The commit is reached only after CreateOrder, including order.Process, returns;
                // if it throws, CommitChanges is not called.
                uow.CommitChanges();
            }
        }

        private void CreateOrder(UnitOfWork uow, ICollection<Domain.Product> products, ICollection<FileInfoEx> files) {
            var order = new Order(uow);
            order.PriceList = Settings.GetSettings(uow).DefaultPriceList;
            order.Status = OrderStatus.Completed;
            order.Number = DomainHelper.GenerateNewOrderNumber();
            order.EndUserName = "Test Order";
            order.Date = DateTime.Now;

            order.FullImagesDirectory.Require();

            // Starts with both crop choices, but the Take(1) inside the product loop cuts it to {
            // true }, so each image gets one variation with ApplyCrop set.
            bool[] applyCropValues = { true, false };

            foreach (Product product in products) {
                ICollection<PaperType> paperTypes = product.GetPaperTypes();
                // Only the first paper type is used; a product with no paper types gets no order
                // line at all, because the inner loop never runs.
                paperTypes = paperTypes.Take(1).ToArray();
                applyCropValues = applyCropValues.Take(1).ToArray();
                foreach (PaperType paperType in paperTypes) {
                    var orderLine = new OrderLine(uow) {
                        Product = product,
                        OutputProfileChannel = product.DefaultOutputProfileChannel,
                        PaperType = paperType
                    };
                    if (setOrderLine != null) {
                        setOrderLine(orderLine);
                    }

                    foreach (FileInfoEx file in files) {
                        CheckStatus(true);

                        file.CopyThroughtTo(
                            order.FullImagesDirectory.GetChildFile(file.Name).FullName);

                        Size imageSizeInPixel = ImagingUtils.GetImageSizeInPixel(file.FullName);
                        // The crop rectangle is computed inside the full image bounds (0, 0,
                        // width, height) from the product's default crop size for that pixel size;
                        // its values are truncated to int below.
                        Rect defaultCropRect = SizeUtils.GetInnerRect(new Rect(0, 0, imageSizeInPixel.Width, imageSizeInPixel.Height), product.GetDefaultCropSize(imageSizeInPixel), true);

                        foreach (bool applyCrop in applyCropValues) {
                            // OriginalFileName joins the base name with the flag's text, so
                            // photo.png with applyCrop true becomes photo-True.jpg.
                            var variation = new OrderImageOrderLineImage(uow) {
                                FileName = file.Name,
                                Quantity = 1,
                                Position = 1,
                                OriginalFileName = String.Concat(
                                    file.NameWithoutExtension,
                                    "-",
                                    applyCrop.ToString(),
                                    ".jpg"),
                                Width = (int)imageSizeInPixel.Width,
                                Height = (int)imageSizeInPixel.Height,
                                ApplyCrop = applyCrop,
                                CropX = (int)defaultCropRect.X,
                                CropY = (int)defaultCropRect.Y,
                                CropWidth = (int)defaultCropRect.Width,
                                CropHeight = (int)defaultCropRect.Height,
                                IsDefaultCropChanged = true
                            };

                            orderLine.Images.Add(variation);
                        }
                    }

                    order.Lines.Add(orderLine);

                    // Pages are created only once the line holds its images and belongs to the
                    // order.
                    product.CreatePages(orderLine, 1, null, CompositionPreparationMode.Auto);
                }
            }

            // Processing runs once, after every line has been added.
            order.Process();
        }
    }
}
