/*
 * Builds one completed test order in the database from a folder of images, with an order line for
 * every paper type of every product and an image entry for each file on each line. OnExecute loads
 * the products and the folder's files into one unit of work. CreateOrder fills and processes the
 * order. Nothing is saved until CommitChanges runs after CreateOrder returns.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using System.Windows;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class GenerateTestOrdersJob : Job
    {
        /// <summary>
        /// Source folder for the test images; every file in it is used, whatever its extension.
        /// </summary>
        private readonly DirectoryInfoEx imagesDir;

        public GenerateTestOrdersJob(DirectoryInfoEx imagesDir)
        {
            this.imagesDir = imagesDir;
        }

        public override bool CancellationSupported
        {
            get
            {
                return true;
            }
        }

        public override bool ProgressSupported
        {
            get
            {
                return false;
            }
        }

        protected override void OnExecute()
        {
            // All objects below belong to this unit of work; if any step throws, CommitChanges is
            // skipped and nothing is stored.
            using (var uow = new UnitOfWork())
            {
                var products = DomainHelper.GetAllProducts(uow);
                var files = imagesDir.GetFiles("*");
                CreateOrder(uow, products, files);
                uow.CommitChanges();
            }
        }

        private void CreateOrder(UnitOfWork uow, ICollection<Product> products, ICollection<FileInfoEx> files)
        {
            var order = new Order(uow);
            order.PriceList = Settings.GetSettings(uow).DefaultPriceList;
            order.Status = OrderStatus.Completed;
            order.Number = DomainHelper.GenerateNewOrderNumber();
            order.EndUserName = "Test Order";
            order.Date = System.DateTime.Now;
            // Called before any copy below writes into this folder.
            order.FullImagesDirectory.Require();

            var bools = new[] { true, false };

            foreach (var product in products)
            {
                var paperTypes = product.GetPaperTypes();

                // Runs at the start of every product, before any use, so the array holds only true
                // wherever the inner loop reads it; each file then yields one image with ApplyCrop
                // set.
                bools = bools.Take(1).ToArray();

                foreach (var paperType in paperTypes)
                {
                    var line = new OrderLine(uow);
                    line.Product = product;
                    line.OutputProfileChannel = product.DefaultOutputProfileChannel;
                    line.PaperType = paperType;

                    foreach (var file in files)
                    {
                        CheckStatus(true);
                        // The same file is copied again for each product and paper type, always to
                        // the same name in the order folder.
                        file.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(file.Name).FullName);
                        var size = ImagingUtils.GetImageSizeInPixel(file.FullName);
                        var innerRect = SizeUtils.GetInnerRect(new Rect(0, 0, size.Width, size.Height), product.GetDefaultCropSize(size), true);

                        foreach (var applyCrop in bools)
                        {
                            var image = new OrderImageOrderLineImage(uow);
                            image.FileName = file.Name;
                            image.Quantity = 1;
                            image.Position = 1;
                            // For a file named beach.png and applyCrop true this gives
                            // beach-True.jpg, since a bool prints as True or False.
                            image.OriginalFileName = file.NameWithoutExtension + "-" + applyCrop + ".jpg";
                            image.Width = (int)size.Width;
                            image.Height = (int)size.Height;
                            image.ApplyCrop = applyCrop;
                            image.CropX = (int)innerRect.X;
                            image.CropY = (int)innerRect.Y;
                            image.CropWidth = (int)innerRect.Width;
                            image.CropHeight = (int)innerRect.Height;
                            image.IsDefaultCropChanged = true;
                            line.Images.Add(image);
                        }
                    }
                    order.Lines.Add(line);
                    // Pages are created only after the line holds all its images and belongs to
                    // the order.
                    product.CreatePages(line, 1, null, CompositionPreparationMode.Auto);

                }
            }

            // Runs once, after every line is added and before OnExecute commits.
            order.Process();
        }
    }
}
