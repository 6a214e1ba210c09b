/*
 * For an easy-print product, walks the photos selected for the current order line in position
 * order and pairs each one with the gadget box at the same index. Each photo's fixed crop size
 * starts as that box's rectangle. When every box sits on its own page and a graphics choice is
 * stored, the print area for that page replaces the size. The crop is then reset or updated.
 * Display shows the step only when the current product is an EasyPrintProduct.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ApplyEasyPrintProductCropSizeOnPhotosViewStep: ExecuteRelayJobViewStep
    {
        /// <summary>
        /// Chooses between ResetCrop and UpdateCrop for every photo.
        /// </summary>
        private readonly bool resetTheCrop;

        public ApplyEasyPrintProductCropSizeOnPhotosViewStep(bool resetTheCrop)
        {
            this.resetTheCrop = resetTheCrop;
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product is EasyPrintProduct;
        }

        protected override void OnExecute()
        {
            var easyPrintProduct = ViewNavigator.ViewState.Product as EasyPrintProduct;
            if (easyPrintProduct != null)
            {
                var gadget = easyPrintProduct.GetGadget();
                if (gadget != null)
                {
                    var counter = 0;
                    var state = ViewNavigator.ViewState;
                    var pageCounter = 0;
                    foreach (
                        var photoItem in
                            state.PhotoLoader.GetSelectedItems().Where(x => x.CurrentOrderLineGuid == state.CurrentOrderLineGuid).OrderBy(x => x.Position))
                    {
                        // pageCounter is 1-based while counter is 0-based, and both advance once
                        // per photo, so the first photo reads box 0 and asks for print area page
                        // 1.
                        pageCounter++;
                        var box = gadget.BoxInfoO[counter];

                        var rect = box.AntRect;

                        // Crop is initially (before the user does anything) equal to the rect above.
                        photoItem.FixedCropSize = new Size(rect.Width, rect.Height);

                        // The test passes only when no page number repeats: pages 1,2,3 for three
                        // boxes give 3 == 3, while 1,1,2 give 2 != 3, so the rectangle size stays.
                        if (gadget.BoxInfoO.Select(x => x.Page).Distinct().Count() == gadget.BoxInfoO.Count)
                        {
                            // Each page has only one box.

                            var easyPrintSpecification = state.EasyPrintGraphics;
                            if (!string.IsNullOrEmpty(easyPrintSpecification))
                            {
                                var printArea = DomainHelper.GetEasyPrintImagePosition(gadget.Nome,
                                    easyPrintSpecification, pageCounter);

                                // An empty print area leaves the box-derived size in place.
                                if (!printArea.IsEmpty)
                                {
                                    photoItem.FixedCropSize = new Size(printArea.Width, printArea.Height);
                                }
                            }
                        }

                        // Runs after the fixed size is settled for this photo.
                        if (resetTheCrop)
                        {
                            photoItem.ResetCrop();
                        }
                        else
                        {
                            photoItem.UpdateCrop();
                        }
                        counter++;
                    }
                }
            }
        }
    }
}
