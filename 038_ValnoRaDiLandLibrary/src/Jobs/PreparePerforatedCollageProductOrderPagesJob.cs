/*
 * Builds the page layout of a perforated collage order line and stores it on the line as Flexy
 * composition XML. A single page of the given width and height is laid out from the line's ID
 * photo card graphic. Its user image slots are filled with the line's images in Position order,
 * reusing them in rotation when there are more slots than images.
 */
#region NameSpaces

using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

#endregion

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PreparePerforatedCollageProductOrderPagesJob : Job
    {
        private readonly double height;
        private readonly OrderLine orderLine;
        private readonly Product product;
        private readonly double width;

        public PreparePerforatedCollageProductOrderPagesJob(Product product, OrderLine orderLine, double width, double height)
        {
            this.product = product;
            this.orderLine = orderLine;
            this.width = width;
            this.height = height;
            Logger = LogManager.GetLogger(this);
        }

        #region Overrides

        protected override void OnExecute()
        {
            // Images are queued by Position; each slot takes the front image and puts it back at
            // the end, so 2 images over 5 slots give A, B, A, B, A. A line with no images makes
            // Dequeue throw InvalidOperationException.
            var images = orderLine.Images.ToList().OrderBy(x => x.Position).ToList();
            var availableImages = new Queue<OrderLineImage>(images);
            var composition = new FlexyComposition
                                  {
                                      DefaultLayoutProvider = orderLine.Product.GetFlexyLayoutsProvider(),
                                      DefaultUniformToFill =
                                          orderLine.Product.FlexyImageStretchMode ==
                                          Domain.FlexyImageStretchMode.UniformToFill,
                                      ImageProvider = new FlexyDiLandImageProvider(null),
                                      SupportsShuffle = false
                                  };
            var idCard = orderLine.IDPhotoCardGraphic;
            // Width and height are truncated to whole units, e.g. 210.9 becomes 210.
            var layoutsProvider = new IDPhotoCardGraphicFlexyLayoutsProvider(new List<IDPhotoCardGraphic>() {idCard}, (int) width, (int) height);
            var pageLayout = layoutsProvider.GetPageLayouts().First();
            var page = new FlexyPage(composition, null)
            {
                Width = (int)this.width,
                Height = (int)this.height,
                MemberOfVariablePages = false,
                IsAutoLayoutApplied = true,
                CanChangeBackground = false,
                CanChangeLayout = true,
                CanChangeLayoutOnShuffle = false,
            };
            composition.Pages.Add(page);

            // Slots are ordered by frame name, which decides which image each slot receives.
            var content = pageLayout.GetContent(new FlexyRect(0, 0, (int)this.width, (int)this.height)).OrderBy(x => x.IDPhotoCardGraphicFrameName).ToList();
            
            foreach (var item in content)
            {
                var image = item as FlexyImage;
                if (image != null && (image).IsUserImage)
                {
                    var userImage = availableImages.Dequeue();
                    availableImages.Enqueue(userImage);
                    image.ImageRefId = userImage.FlexyImageRefId;
                    image.ImageSource = FlexyImageSource.OpenFromId;
                    image.Parent = page;
                    // The uniform fit reads the stretch mode of the product passed in, while the
                    // composition default reads the line's own product.
                    if(product.FlexyImageStretchMode == Domain.FlexyImageStretchMode.Uniform)
                    {
                        image.ApplyUniform();
                    }
                    // A user slot left without an image reference is not added to the page; all
                    // other items are added unchanged.
                    if (image.ImageRefId.IsNullOrEmpty())
                    {
                        continue;
                    }
                }
                page.Items.Add(item);
            }
            orderLine.FlexyCompositionXml = composition.GetNode().ToString();
        }

        #endregion
    }
}
