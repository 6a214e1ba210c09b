/*
 * Chooses, on the view's dispatcher thread, between the save-for-later task and the upload task
 * for completing a home client order, based on the view state's IsSavingForLater flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SaveForLaterSwitchViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// Returning false keeps the finished job from activating the next view and leaves
        /// navigation to the task started in OnExecute.
        /// </summary>
        protected override bool ActivateNextViewOnJobExecuted
        {
            get
            {
                return false;
            }
        }

        protected override void OnExecute()
        {
            View.Dispatcher.Invoke(new Action(() =>
            {
                if (this.ViewNavigator.ViewState.IsSavingForLater)
                    this.ViewNavigator.StartTask(new HomeClientCompleteOrderWithSaveViewTask(), false, true);
                else
                    this.ViewNavigator.StartTask(new HomeClientCompleteOrderWithUploadViewTask(), false, true);
            }));
        }
    }
}
