/*
 * Shows one button that starts the online passport task, only for orders flagged OnlinePassport.
 * The step is hidden when there is no order or when the order is being saved for later.
 */
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class StartOnlinePassportViewStep : SelectOptionViewStep
    {
        protected override void AddOptions(Action<Option> add)
        {
            // A single option with empty content; choosing it starts the task.
            add(new Option(new ButtonContentContext(string.Empty), true));
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            // Saving for later takes precedence over the order's flag.
            if (state.IsSavingForLater)
            {
                return false;
            }
            var order = state.Order;
            if (order == null)
            {
                return false;
            }
            return order.OnlinePassport;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.StartTask(new OnlinePassportViewTask());
        }
    }
}
