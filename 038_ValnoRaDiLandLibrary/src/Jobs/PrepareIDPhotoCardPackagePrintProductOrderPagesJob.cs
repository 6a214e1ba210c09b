/*
 * Lays out an ID photo card order line as a Flexy composition: one page of the given size per
 * image, taken in Position order. Each page uses the first page layout produced from the line's
 * IDPhotoCardGraphic. Every user image slot on a page is filled with that page's image, so a card
 * repeats one photo. The composition is serialized into the order line's FlexyCompositionXml.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PrepareIDPhotoCardPackagePrintProductOrderPagesJob : Job
    {
        private readonly double height;
        private readonly OrderLine orderLine;
        private readonly Product product;
        private readonly double width;

        public PrepareIDPhotoCardPackagePrintProductOrderPagesJob(Product product, OrderLine orderLine, double width, double height)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.width = width;
            this.height = height;
            this.Logger = LogManager.GetLogger(this);
        }

        protected override void OnExecute()
        {
            var images = new List<OrderLineImage>(orderLine.Images).OrderBy(x => x.Position).ToList();

            var flexyComposition = new FlexyComposition
            {
                DefaultLayoutProvider = orderLine.Product.GetFlexyLayoutsProvider(),
                DefaultUniformToFill = orderLine.Product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.UniformToFill,
                ImageProvider = new FlexyDiLandImageProvider(null),
                SupportsShuffle = false
            };

            var graphic = orderLine.IDPhotoCardGraphic;
            // Width and height are truncated to whole pixels here and for each page, so 1200.7
            // becomes 1200.
            var idPhotoCardProvider = new IDPhotoCardGraphicFlexyLayoutsProvider(new List<IDPhotoCardGraphic> { graphic }, (int)width, (int)height);
            var pageLayout = idPhotoCardProvider.GetPageLayouts().First();

            // Three images give three pages; with no images the composition is saved with no
            // pages.
            while (images.Count > 0)
            {
                var page = new FlexyPage(flexyComposition) { Width = (int)width, Height = (int)height, MemberOfVariablePages = false, IsAutoLayoutApplied = false, CanChangeBackground = false, CanChangeLayout = false };
                flexyComposition.Pages.Add(page);
                var pageItems = pageLayout.GetContent(new FlexyRect(0, 0, (int)width, (int)height));

                var nextOrderLineImage = images.First();
                images.RemoveAt(0);

                foreach (var flexyItem in pageItems)
                {
                    var flexyImage = flexyItem as FlexyImage;
                    // Items that are not user images, such as decorations of the layout, are added
                    // to the page unchanged.
                    if (flexyImage != null && flexyImage.IsUserImage)
                    {
                        flexyImage.ImageRefId = nextOrderLineImage.FlexyImageRefId;
                        flexyImage.ImageSource = FlexyImageSource.LocalFile;
                        flexyImage.Parent = page;

                        if (product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.Uniform)
                            flexyImage.ApplyUniform();
                        
                        // A slot whose image reference is empty is left off the page.
                        if (StringUtils.IsNullOrEmpty(flexyImage.ImageRefId))
                            continue;
                    }
                    page.Items.Add(flexyItem);
                }
            }

            orderLine.FlexyCompositionXml = flexyComposition.GetNode().ToString();
        }
    }
}
