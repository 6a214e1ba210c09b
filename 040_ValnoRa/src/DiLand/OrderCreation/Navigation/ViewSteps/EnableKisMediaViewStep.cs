using ValnoRa.Base.Logging;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class EnableKisMediaViewStep : ExecuteRelayJobViewStep
    {
        private readonly int deviceId;

        public EnableKisMediaViewStep(int deviceId)
        {
            this.deviceId = deviceId;
        }

        protected override bool Display()
        {
            // Skipped when there is no LanleDor or the device id is negative, so a negative
            // id means "no device".
            return DiLandApp.Core.LanleDor != null && this.deviceId >= 0;
        }

        protected override void OnExecute()
        {
            // The id is recorded in the view state before the device is enabled, so it stays
            // listed even if enabling throws.
            this.ViewNavigator.ViewState.KisMediaIndexesEnabled.Add(this.deviceId);

            DiLandApp.Core.LanleDor.EnableIODevice(this.deviceId);
            DiLandApp.Core.LanleDorLogger.Info("EnableIODevice", LogParams.Add("DeviceId", this.deviceId));
        }
    }
}
