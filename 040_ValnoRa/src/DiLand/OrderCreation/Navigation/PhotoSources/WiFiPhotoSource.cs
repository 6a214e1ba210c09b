/*
 * Wi-Fi photo source whose whole flow is a single step that receives photos over Wi-Fi.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class WiFiPhotoSource : PhotoSource
    {
        public WiFiPhotoSource()
        {
        }

        public override string Name
        {
            get { return "Wi-Fi"; }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new ReceivePhotosFromWiFiViewStep();
        }
    }
}
