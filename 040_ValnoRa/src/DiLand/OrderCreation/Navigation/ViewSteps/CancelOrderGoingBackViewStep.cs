using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Stands before the first step of a kiosk order: going back past that step cancels the order,
    /// as the cancel button does. Going forward it never runs.
    /// </summary>
    internal class CancelOrderGoingBackViewStep : ExecuteRelayJobViewStep
    {
        protected override bool ActivateNextViewOnJobExecuted
        {
            get { return false; }
        }

        public override bool DisplayGoingBack()
        {
            return true;
        }

        protected override bool Display()
        {
            return false;
        }

        protected override void OnExecute()
        {
            // The job runs off the UI thread; the navigator is moved on the view's dispatcher.
            this.View.Dispatcher.Invoke(new Action(() =>
            {
                this.ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled));
            }));
        }
    }
}
