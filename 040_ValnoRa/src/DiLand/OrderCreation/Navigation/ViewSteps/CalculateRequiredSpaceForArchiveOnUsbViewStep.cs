/*
 * Sums the size in megabytes of every image's original file across all order lines and stores the
 * total on the view state, where the USB space notification reads it.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CalculateRequiredSpaceForArchiveOnUsbViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            OrderViewState orderViewState = this.ViewNavigator.ViewState;
            // The total is reset first so that running the step again does not add to an earlier
            // sum.
            orderViewState.RemovableMediaDirectoryRequiredSpaceInMb = 0;
            foreach (OrderLine line in orderViewState.Order.Lines)
            {
                foreach (OrderLineImage image in line.Images)
                {
                    orderViewState.RemovableMediaDirectoryRequiredSpaceInMb += image.GetOriginalImageFile().GetLength(FileSystemLengthUnit.Megabytes);
                }
            }
        }
    }
}
