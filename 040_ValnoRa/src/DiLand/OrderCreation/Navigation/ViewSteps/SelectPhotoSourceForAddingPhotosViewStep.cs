/*
 * A photo-source selection step that is always displayed and passes false to the base constructor,
 * otherwise relying entirely on SelectPhotoSourceViewStep.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectPhotoSourceForAddingPhotosViewStep : SelectPhotoSourceViewStep
    {
        protected override bool Display()
        {
            return true;
        }

        public SelectPhotoSourceForAddingPhotosViewStep() : base(false) { }
    }
}
