/*
 * Defines the kiosk's main loop, choosing its steps from the app settings and the view state when
 * the steps are built. In send-and-print mode, only one receive-photos step for the configured
 * source follows order initialisation. Otherwise the queue holds idle steps, restart and
 * out-of-order checks, and the printer issue display. The start-of-order sequence then runs up to
 * operation selection. The next task is always a new instance of this same task, so the kiosk
 * comes back here after every pass.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class KioskMainViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> add)
        {
            add(new InitializeOrderViewStep());

            // The mode is read from the settings each time steps are added, not stored on the
            // task.
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
            {
                this.AddSendAndPrintViewSteps(add);
            }
            else
            {
                // Idle steps are left out when the view state's Disability flag is set, so the
                // flow goes straight to the system checks.
                if (!this.ViewState.Disability)
                {
                    add(new EnteringIdleViewStep());
                    add(new IdleViewStep());
                    add(new ClosingIdleViewStep());
                }

                // The restart and out-of-order checks come before the printer issues and the order
                // start, so a kiosk that must stop does so before a customer begins.
                add(new VerifyIfTheSystemMustBeRestartedViewStep());
                add(new VerifyAndGoOutOfOrderViewStep());

                add(new PrepareDisplayIssuesOnConnectedPrintersViewStep());
                add(new DisplayIssuesOnConnectedPrintersViewStep(false));

                add(new CancelOrderGoingBackViewStep());

                add(new StartingKioskOrderViewStep());
                add(new HideProductsViewStep());
                add(new SetDisabilityViewStep());
                add(new SelectLanguageViewStep());
                add(new AcceptTermsAndAgreementViewStep());
                add(new AcceptDataSafetyViewStepViewStep());
                add(new TutorialViewStep());
                add(new WaitForDataPreloadViewStep());
                add(new SelectOperationViewStep());
            }
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetNextViewTask()
        {
            return new KioskMainViewTask();
        }

        private void AddSendAndPrintViewSteps(Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> add)
        {
            var settings = DiLandApp.Core.Settings;

            // A photo source that matches no case adds nothing, leaving only the initialisation
            // step in send-and-print mode.
            switch (settings.SendAndPrintModePhotoSource)
            {
                case SendAndPrintModePhotoSource.QR:
                    add(new ReceivePhotosFromQRViewStep());
                    break;

                case SendAndPrintModePhotoSource.Bluetooth:
                    add(new ReceivePhotosFromBluetoothViewStep());
                    break;

                case SendAndPrintModePhotoSource.OnlineFileTransfer:
                    // Online file transfer is the only source with a requirements check queued
                    // before receiving.
                    add(new VerifyOnlineFileTransferRequirementsViewStep(false));
                    add(new ReceivePhotosFromOnlineFileTransferViewStep());
                    break;

                case SendAndPrintModePhotoSource.WiFiWithoutApp:
                    add(new ReceivePhotosFromWiFiViewStep());
                    break;

                case SendAndPrintModePhotoSource.WiFiWithAirPrint:
                    // AirPrint receiving is handed the full path of the Bluetooth directory from
                    // the file system entries.
                    add(new ReceivePhotosFromAirPrintViewStep(DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName));
                    break;
            }
        }
    }
}
