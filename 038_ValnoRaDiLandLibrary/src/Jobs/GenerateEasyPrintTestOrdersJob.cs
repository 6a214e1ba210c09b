/*
 * Builds test orders for EasyPrint products: for each product it walks every combination of the
 * gadget's graphics, sizes, colours and papers, and creates one completed order per combination.
 * Each test flag decides whether its dimension contributes all of its values or only the first,
 * through GetCollectionOrEmptyItem. Every order gets copies of the same horizontal and vertical
 * image files in its images directory. Each photo box is filled with whichever of the two images
 * matches the box's orientation. Progress advances once per product, and the job's unit of work is
 * committed once after the last product.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class GenerateEasyPrintTestOrdersJob : Job
    {
        /// <summary>
        /// Image used for photo boxes that are at least as wide as they are tall; verticalFile is
        /// used for boxes narrower than they are tall.
        /// </summary>
        private readonly FileInfoEx horizontalFile;
        private readonly ICollection<EasyPrintProduct> products;
        /// <summary>
        /// Each test flag selects whether all values of one gadget dimension are tried or only the
        /// first.
        /// </summary>
        private readonly bool testColors;
        private readonly bool testGraphics;
        private readonly bool testPapers;
        private readonly bool testSizes;
        /// <summary>
        /// Committed once at the end of OnExecute, while each order itself is created in its
        /// product's own UnitOfWork.
        /// </summary>
        private readonly UnitOfWork unitOfWork;
        private readonly FileInfoEx verticalFile;

        public GenerateEasyPrintTestOrdersJob(
            FileInfoEx horizontalFile,
            FileInfoEx verticalFile,
            UnitOfWork unitOfWork,
            ICollection<EasyPrintProduct> products,
            bool testGraphics,
            bool testSizes,
            bool testColors,
            bool testPapers)
        {
            this.horizontalFile = horizontalFile;
            this.verticalFile = verticalFile;
            this.unitOfWork = unitOfWork;
            this.products = products;

            this.testGraphics = testGraphics;
            this.testSizes = testSizes;
            this.testColors = testColors;
            this.testPapers = testPapers;
        }

        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        /// <summary>
        /// One progress step per product, matching the single IncrementProgressValue call after
        /// each product's combinations.
        /// </summary>
        protected override int GetProgressMaximum()
        {
            return products.Count;
        }

        protected override void OnExecute()
        {
            foreach (EasyPrintProduct product in products)
            {
                Com.Calmelio.Gadget gadget = product.GetGadget();

                // Orders per product are the product of the four list sizes: 3 graphics with
                // testGraphics true, 2 sizes with testSizes false, no colours and 1 paper give 3 ×
                // 1 × 1 × 1 = 3 orders.
                foreach (string grafica in GetCollectionOrEmptyItem(testGraphics, gadget.Grafiche))
                {
                    foreach (string taglia in GetCollectionOrEmptyItem(testSizes, gadget.Taglie))
                    {
                        foreach (string colore in GetCollectionOrEmptyItem(testColors, gadget.Colori))
                        {
                            foreach (string carta in GetCollectionOrEmptyItem(testPapers, gadget.Carte))
                            {
                                // Status is checked before every order, so checks happen per
                                // combination rather than once per product.
                                CheckStatus(true);
                                CreateGagdetOrder(product, grafica, taglia, colore, carta);
                            }
                        }
                    }
                }

                IncrementProgressValue(1);
            }

            // Single commit after all products; nothing is committed while the loops run.
            unitOfWork.CommitChanges();
        }

        private void CreateGagdetOrder(
            EasyPrintProduct product,
            string grafica,
            string taglia,
            string colore,
            string carta)
        {
            // The order, its line and its images are all created in the product's UnitOfWork.
            UnitOfWork uow = product.UnitOfWork;
            Com.Calmelio.Gadget gadget = product.GetGadget();

            // Empty dimensions still leave their separators in EndUserName: Mug, A, an empty size,
            // Red and an empty paper give "Mug_A__Red_".
            var order = new Order(uow)
                        {
                            PriceList = Settings.GetSettings(uow).DefaultPriceList,
                            Status = OrderStatus.Completed,
                            Number = DomainHelper.GenerateNewOrderNumber(),
                            EndUserName =
                                gadget.Nome
                                + "_" + grafica
                                + "_" + taglia
                                + "_" + colore
                                + "_" + carta,
                            Date = System.DateTime.Now
                        };

            // Both files keep their source names in the images directory, and the line images
            // below refer to them by those names.
            order.FullImagesDirectory.Require();
            horizontalFile.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(horizontalFile.Name).FullName);
            verticalFile.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(verticalFile.Name).FullName);

            // PaperType takes the product's first paper type, so a product with no paper types
            // makes First throw; the EasyPrint fields record this combination's values.
            var line = new OrderLine(uow)
                       {
                           Product = product,
                           OutputProfileChannel = product.DefaultOutputProfileChannel,
                           PaperType = product.GetPaperTypes().First(),
                           EasyPrintColor = colore,
                           EasyPrintGraphics = grafica,
                           EasyPrintPaper = carta,
                           EasyPrintSize = taglia
                       };

            // Pixel sizes are read from the source files once per order, outside the box loop.
            System.Windows.Size horizontalImageSize = ValnoRa.Base.Imaging.ImagingUtils.GetImageSizeInPixel(horizontalFile.FullName);
            System.Windows.Size verticalImageSize = ValnoRa.Base.Imaging.ImagingUtils.GetImageSizeInPixel(verticalFile.FullName);

            // One line image per photo box; BoxInfoO must hold at least gadget.Foto entries.
            for (int i = 0; i < gadget.Foto; ++i)
            {
                Com.Calmelio.Rect r = gadget.BoxInfoO[i].AntRect;

                FileInfoEx selectedImage = horizontalFile;
                System.Windows.Size selectedImageSize = horizontalImageSize;

                // Only boxes strictly narrower than tall take the vertical image; square boxes use
                // the horizontal one.
                if (r.Width < r.Height)
                {
                    selectedImage = verticalFile;
                    selectedImageSize = verticalImageSize;
                }

                // The crop comes from SizeUtils.GetInnerRect, given the full image bounds and the
                // box's width and height; its fractions are truncated to int below.
                System.Windows.Rect crownImageRect =
                    ValnoRa.Base.SizeUtils.GetInnerRect(
                        new System.Windows.Rect(0, 0, selectedImageSize.Width, selectedImageSize.Height),
                        new System.Windows.Size(r.Width, r.Height));

                var lineImage = new OrderImageOrderLineImage(uow)
                                {
                                    FileName = selectedImage.Name,
                                    Quantity = 1,
                                    Position = i,
                                    OriginalFileName = selectedImage.Name,
                                    Width = (int) selectedImageSize.Width,
                                    Height = (int) selectedImageSize.Height,
                                    ApplyCrop = true,
                                    CropX = (int) crownImageRect.X,
                                    CropY = (int) crownImageRect.Y,
                                    CropWidth = (int) crownImageRect.Width,
                                    CropHeight = (int) crownImageRect.Height,
                                    IsDefaultCropChanged = true
                                };

                line.Images.Add(lineImage);
            }

            order.Lines.Add(line);
            // Pages are created only after the line is in the order, and the order is processed
            // last.
            product.CreatePages(line, gadget.Pagine, null, CompositionPreparationMode.Auto);
            order.Process();
        }

        /// <summary>
        /// Never returns an empty list, so the nested loops always run at least once. An empty
        /// source gives one empty string, a disabled test gives only the first value, and an
        /// enabled test returns values itself. values must not be null, because Count is read.
        /// </summary>
        private List<string> GetCollectionOrEmptyItem(bool test, List<string> values)
        {
            return values.Count > 0 ? (test ? values : new List<string> {values.First()}) : new List<string> {string.Empty};
        }
    }
}
