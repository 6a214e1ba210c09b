using System;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Last step of the kiosk's main task: the operation chosen starts its task. With the single
    /// new-order operation it moves on by itself.
    /// </summary>
    public class SelectOperationViewStep : SelectOptionViewStep
    {
        public SelectOperationViewStep()
        {
            this.Title = "S_Views_SelectOperation_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("S_Views_SelectOperation_NewOrder"), new NewOrderViewTask()));
        }

        protected override void SelectOption(object argument)
        {
            this.ViewNavigator.StartTask((OrderViewTask)argument, false, true);
        }
    }
}
