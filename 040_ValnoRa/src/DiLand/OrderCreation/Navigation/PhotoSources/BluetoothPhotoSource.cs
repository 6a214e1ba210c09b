/*
 * Yields the Bluetooth receive flow in order: block going back to KIS media, start the KIS
 * Bluetooth service, then receive photos, which come preselected because AutoSelectPhotos is true.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class BluetoothPhotoSource : PhotoSource
    {
        public override bool AutoSelectPhotos
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Bluetooth"; }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new DisableKisMediaGoingBackViewStep();

            yield return new StartKisBluetoothServiceViewStep();

            yield return new ReceivePhotosFromBluetoothViewStep();
        }
    }
}
