/*
 * Switches the kiosk from the customer flow into service mode when the step runs. It turns off
 * timeout and control panel access in the view state and marks the panel as opened. It routes the
 * flow after the final message to the kiosk service task, then purges old orders and stops the
 * uploader, shutdown and restart controllers. Finally it unlocks the disc and changes to the
 * administrator language.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ClosingKioskServiceViewStep : ExecuteRelayJobViewStep
    {
        public ClosingKioskServiceViewStep()
        {
            // Asks the base step to clear the navigation history when this step is passed through.
            ClearHistoryOnPassThrough = true;
        }

        public override void PassThrough()
        {
            base.PassThrough();
            Mouse.OverrideCursor = null; // Because we may have forced an hourglass
        }

        protected override void OnExecute()
        {
            var state = ViewNavigator.ViewState;
            state.SupportsTimeout = false;
            state.SupportsControlPanel = false;
            // Setting this flag is what makes the RestartKioskService command visible in
            // DiLandMenuViewStep.
            state.IsControlPanelOpened = true;
            state.VerifyOutputProfileVolume = false;
            state.AfterFinalMessageViewTask = new KioskServiceViewTask();
            state.ExceptionViewTask = null;

            (new PurgeOrdersJob(TimeSpan.FromDays(Settings.GetSettings().NumberOfDaysBeforeOrdersElimination), TimeSpan.MaxValue)).Execute();

            DiLandApp.Core.OrderUploader.Stop();
            DiLandApp.Core.ShutdownController.Stop();
            DiLandApp.Core.RestartController.Stop();

            DiLandApp.Core.DiscUnlock();

            ViewUtils.ChangeLanguage(View, DiLandApp.Core.Settings.AdministratorLanguage, state);
        }
    }
}
