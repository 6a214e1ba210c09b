/*
 * Shuts down the LanleDor wireless services when a LanleDor instance exists. It disables the Kis
 * I/O devices, stops Bluetooth on SpeedLab systems and WiFi on every system, then reapplies a
 * configured WiFi network name and empties both hot folders. On Cube systems it finally passes
 * false to the taskbar toggle. Each device call is logged through LanleDorLogger.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class CloseKisServicesViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// When true, OnExecute calls DisableAllKisIODevices instead of DisableKisIODevices.
        /// </summary>
        private readonly bool force;

        public CloseKisServicesViewStep(bool force=false)
        {
            this.force = force;
        }

        protected override bool IgnoreExceptions
        {
            get
            {
                return true;
            }
        }

        protected override bool Display()
        {
            // OnExecute dereferences LanleDor throughout, so Display is true only when it is set.
            return DiLandApp.Core.LanleDor != null;
        }

        protected override void OnExecute()
        {
            DiLandApp.Core.LanleDorLogger.Info("CloseKisServicesViewStep");

            var viewState = ViewNavigator.ViewState;

            if (force)
                viewState.DisableAllKisIODevices();
            else
                viewState.DisableKisIODevices();

            if (DiLandApp.Core.SystemSettings.IsKisSpeedLab)
            {
                DiLandApp.Core.LanleDor.StopBluetooth();
                DiLandApp.Core.LanleDorLogger.Info("StopBluetooth");
            }
            
            DiLandApp.Core.LanleDor.StopWifi();
            DiLandApp.Core.LanleDorLogger.Info("StopWifi");

            // The network name is set only after WiFi has been stopped, and only when the setting
            // has content.
            var wifiNetworkName = DiLandApp.Core.Settings.LanleDorWiFiName;
            if (wifiNetworkName.HasContent())
            {
                DiLandApp.Core.LanleDor.SetWifiNetworkName(wifiNetworkName);
                DiLandApp.Core.LanleDorLogger.Info("SetWifiNetworkName");
            }

            // Hot folder paths come from the device's own information; each non-empty path has its
            // contents deleted, and an empty path is skipped.
            var informations = DiLandApp.Core.LanleDor.GetInformations();
            if(!string.IsNullOrEmpty(informations.BluetoothHotFolderPath))
            {
                var directory = new DirectoryInfoEx(informations.BluetoothHotFolderPath,true);
                directory.SafeDeleteContent();
            }

            if (!string.IsNullOrEmpty(informations.WifiHotFolderPath))
            {
                var directory = new DirectoryInfoEx(informations.WifiHotFolderPath, true);
                directory.SafeDeleteContent();
            }

            if (DiLandApp.Core.SystemSettings.IsKisCube)
            {
                ValnoRa.Base.WindowsUtils.ShowOrHideTaskbar(false);
            }
        }
    }
}
