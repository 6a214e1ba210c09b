/*
 * Gives each selected photo of the current order line, in position order, the multi-page theme's
 * frame for its page. The frame is cleared where the theme gives none or an invalid one, and the
 * crop is then reset or updated. Display requires a product that supports multi-page gadget
 * themes, and nothing happens when no theme is stored.
 */
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ApplyMultiPageGadgetProductThemeFrameViewStep: ExecuteRelayJobViewStep
    {
        private readonly bool resetTheCrop;

        public ApplyMultiPageGadgetProductThemeFrameViewStep(bool resetTheCrop)
        {
            this.resetTheCrop = resetTheCrop;
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product.SupportsMultiPageGadgetThemes;
        }

        protected override void OnExecute()
        {
            var theme = ViewNavigator.ViewState.MultiPageGadgetTheme;
            if (theme != null)
            {
                var counter = 0;
                var state = ViewNavigator.ViewState;
                var selectedPhotoItems =
                    state.PhotoLoader.GetSelectedItems()
                        .Where(x => x.CurrentOrderLineGuid == state.CurrentOrderLineGuid)
                        .OrderBy(x => x.Position);

                foreach (var item in selectedPhotoItems)
                {
                    // counter is the 0-based page index, so the first photo by position asks for
                    // page 0.
                    var frame = theme.GetProductFrameByPage(counter);

                    if (frame != null && frame.IsValid())
                    {
                        item.ProductFrame = frame;
                    }
                    else
                    {
                        // Clearing means a frame from an earlier theme never stays on a page that
                        // the current theme leaves empty.
                        item.ProductFrame = null;
                    }

                    if (resetTheCrop)
                    {
                        item.ResetCrop();
                    }
                    else
                    {
                        item.UpdateCrop();
                    }
                    counter++;
                }
            }
        }
    }
}
