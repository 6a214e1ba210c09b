/*
 * Builds the AirPrint receive flow: block going back to KIS media, start the KIS Wi-Fi service,
 * optionally pause, then receive photos into the Bluetooth directory, preselected since
 * AutoSelectPhotos is true.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class AirPrintPhotoSource : PhotoSource
    {
        public override bool AutoSelectPhotos
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "AirPrint"; }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            yield return new DisableKisMediaGoingBackViewStep();

            yield return new StartKisWifiServiceViewStep();

            // Settings are read only when enumeration reaches here; without SupportsLanleDor no
            // pause step is yielded at all.
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                yield return new SleepViewStep(DiLandApp.Core.Settings.DelayBetweenWiFiActivationAndAirPrintInSeconds3);
            }

            yield return new ReceivePhotosFromAirPrintViewStep(DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName);
        }
    }
}
