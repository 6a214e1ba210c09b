/*
 * Exposes a photo source whose whole flow is one step letting the user drag photos in or select
 * them; all other behaviour, such as sorting and selection defaults, comes from PhotoSource.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class DragOrSelectPhotosPhotoSource : PhotoSource
    {
        public override string Name
        {
            get
            {
                return "DragOrSelectPhotos";
            }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new DragOrSelectPhotosViewStep();
        }
    }
}
