/*
 * Resets the photo source, shuts down Kis devices and wireless services, then returns to the
 * previous view. Display returns false and DisplayGoingBack returns true only on Kis systems. When
 * LanleDor is supported, it disables the Kis IO devices and stops Wi-Fi, and also Bluetooth on
 * SpeedLab systems.
 */
using ValnoRa.DiLand.WindowsApp;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class DisableKisMediaGoingBackViewStep : ExecuteRelayJobViewStep
    {
        protected override bool ActivateNextViewOnJobExecuted
        {
            get
            {
                // False because OnExecute moves to the previous view itself, instead of letting
                // the executed job advance.
                return false;
            }
        }

        public override bool DisplayGoingBack()
        {
            return DiLandApp.Core.SystemSettings.IsKis;
        }

        protected override bool Display()
        {
            return false;
        }

        protected override void OnExecute()
        {
            this.ViewNavigator.ViewState.ResetPhotoSource();

            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                ViewNavigator.ViewState.DisableKisIODevices();
                DiLandApp.Core.LanleDor.StopWifi();
                DiLandApp.Core.LanleDorLogger.Info("StopWifi");

                // Bluetooth is stopped only on SpeedLab systems, and only within the LanleDor
                // branch.
                if (DiLandApp.Core.SystemSettings.IsKisSpeedLab)
                {
                    DiLandApp.Core.LanleDor.StopBluetooth();
                    DiLandApp.Core.LanleDorLogger.Info("StopBluetooth");
                }
            }

            // Navigation goes through the view's Dispatcher because OnExecute may run off the UI
            // thread.
            this.View.Dispatcher.Invoke(new Action(() =>
            {
                this.ViewNavigator.ActivatePreviousView();
            }));
        }
    }
}
