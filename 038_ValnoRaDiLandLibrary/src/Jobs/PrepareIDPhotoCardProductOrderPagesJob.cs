/*
 * Builds a Flexy composition for an ID photo card order line and stores it as XML on that line.
 * One page of the given width and height is made per template page of the product. The first page
 * shows the line's ID photo card file stretched over the whole page. Each later page shows the
 * line image whose frame name is Rear, when one exists. Layout and background are locked and the
 * placed images cannot be moved or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;

using ValnoRa.ZenmeNix.Flexy;

using ValnoRa.DiLand.Library.Domain;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Jobs {
    public class PrepareIDPhotoCardProductOrderPagesJob : Job {
        private readonly double height;
        private readonly int numberOfPages;
        private readonly OrderLine orderLine;
        private readonly Product product;
        private readonly double width;

        /// <summary>
        /// width and height are truncated to int on every page.
        /// </summary>
        public PrepareIDPhotoCardProductOrderPagesJob(Product product, OrderLine orderLine, int numberOfPages, double width, double height) {
            this.product = product;
            this.orderLine = orderLine;
            this.numberOfPages = numberOfPages;
            this.width = width;
            this.height = height;

            Logger = LogManager.GetLogger(this);
        }

        protected override void OnExecute() {
            // A sorted copy, so the search for the rear image below follows image Position order.
            var images = new List<OrderLineImage>(orderLine.Images).OrderBy(x => x.Position).ToList();
            var imagesQueue = new Queue<OrderLineImage>(images.Where(x => StringUtils.IsNullOrEmpty(x.IDPhotoCardGraphicFrameName)));

            var composition = new FlexyComposition();
            composition.DefaultLayoutProvider = orderLine.Product.GetFlexyLayoutsProvider();
            // Uniform-to-fill is the composition default only when the product's stretch mode says
            // so; both images placed below set Fill explicitly.
            composition.DefaultUniformToFill = orderLine.Product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.UniformToFill;
            composition.ImageProvider = new FlexyDiLandImageProvider();
            composition.SupportsShuffle = false;
            // Fetched once; its file name is the image reference on the first page.
            FileInfoEx imageFile = orderLine.GetIDPhotoCardFile();

            TemplatePage[] templatePages = product.GetTemplatePages();
            var isFirstPage = true;
            // Pages follow the template order; with no template pages the composition stays empty,
            // but its XML is still written.
            foreach (TemplatePage page in templatePages) {
                var flexyPage = new FlexyPage(composition) {
                    Width = (int)width,
                    Height = (int)height,
                    MemberOfVariablePages = page.IsVariable,
                    LayoutGroup = page.GetLayoutGroupId(),
                    IsAutoLayoutApplied = true,
                    LayoutArea = page.LayoutArea,
                    BackgroundArea = page.BackgroundArea,
                    CanChangeBackground = false,
                    CanChangeLayout = false
                };

                composition.Pages.Add(flexyPage);

                if (isFirstPage) {
                    var img = new FlexyImage(flexyPage) {
                        ImageRefId = imageFile.Name,
                        ImageSource = FlexyImageSource.IDPhotoCardGraphic,
                        X = 0,
                        Y = 0,
                        Width = flexyPage.Width,
                        Height = flexyPage.Height,
                        IsHitTestVisible = false,
                        StretchMode = ZenmeNix.Flexy.FlexyImageStretchMode.Fill,
                        CanDelete = false,
                        CanMoveAndResize = false
                    };
                    flexyPage.Items.Add(img);
                    isFirstPage = false;
                } else {
                    // Matched case-insensitively, so rear or REAR also count; the first match in
                    // position order is placed on every page after the first, and pages get no
                    // image when none matches.
                    OrderLineImage backImage = images.FirstOrDefault(x => String.Equals(x.IDPhotoCardGraphicFrameName, "Rear", StringComparison.OrdinalIgnoreCase));
                    if (backImage != null) {
                        var flexyImage1 = new FlexyImage(flexyPage) {
                            ImageRefId = backImage.FlexyImageRefId,
                            ImageSource = FlexyImageSource.File,
                            X = 0,
                            Y = 0,
                            Width = flexyPage.Width,
                            Height = flexyPage.Height,
                            StretchMode = ZenmeNix.Flexy.FlexyImageStretchMode.Fill,
                            CanDelete = false,
                            CanMoveAndResize = false
                        };
                        flexyPage.Items.Add(flexyImage1);
                    }
                }
            }
            // Overwrites any earlier composition XML on the line; nothing is committed here.
            orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }
    }
}
