/*
 * Turns the kiosk camera into a photo source with a single take-picture step; pictures taken are
 * selected by default through the AutoSelectPhotos override.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class CameraPhotoSource : PhotoSource
    {
        public override bool AutoSelectPhotos
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Camera"; }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new TakePictureViewStep();
        }
    }
}
