/*
 * Starts the LanleDor Wi-Fi and logs it. The step is shown only when a LanleDor exists, and
 * OnExecute does no null check of its own.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class StartKisWifiServiceViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.LanleDor != null;
        }

        /// <summary>
        /// Starts Wi-Fi when a LanleDor exists.
        /// </summary>
        protected override void OnExecute()
        {
            DiLandApp.Core.LanleDor.StartWifi();
            DiLandApp.Core.LanleDorLogger.Info("StartWifi");
        }
    }
}
