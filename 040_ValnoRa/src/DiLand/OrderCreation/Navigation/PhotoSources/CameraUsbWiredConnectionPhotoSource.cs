/*
 * Loads photos from a camera wired by USB through a single WPD connection step and, unlike the
 * base default, sorts the loaded items by their DateTaken value.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class CameraUsbWiredConnectionPhotoSource : PhotoSource
    {
        public override string Name
        {
            get { return "CameraUsbWiredConnection"; }
        }

        public override void ApplySort(Controls.MediaItemsControl mic)
        {
            mic.ApplySortByFunctions(false, false, x => x.DateTaken);
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new ConnectWpdDeviceViewStep();
        }
    }
}
