using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class StartKisBluetoothServiceViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsKisSpeedLab;
        }

        /// <summary>
        /// Only shown on SpeedLab systems; this assumes LanleDor is set there, since it is not
        /// null-checked.
        /// </summary>
        protected override void OnExecute()
        {
            DiLandApp.Core.LanleDor.StartBluetooth();
            DiLandApp.Core.LanleDorLogger.Info("StartBluetooth");
        }
    }
}
