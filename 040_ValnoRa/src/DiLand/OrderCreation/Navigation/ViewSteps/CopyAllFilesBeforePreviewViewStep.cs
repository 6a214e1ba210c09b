/*
 * Runs the inherited photo copy step in every case, even without a photo loader.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CopyAllFilesBeforePreviewViewStep : CopyPhotosViewStep
    {

        protected override bool Display()
        {
            
            return true;
        }
    }
}
