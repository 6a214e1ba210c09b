/*
 * Builds the home menu flow: the order and navigation history are reset and the main menu is
 * shown. A new order is then initialised and product selection runs with prints products skipped.
 * Control then passes to the print tool task.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class DiLandHomeMainViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new OrderResettingViewStep());
            add(new DummyViewStep());
            add(new ClearHistoryViewStep());

            add(new HomeMainMenuViewStep());

            add(new InitializeOrderViewStep());
            add(new SelectProductViewStep(SelectProductMode.SkipPrintsProduct, true));
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetNextViewTask()
        {
            return new PrintToolMainViewTask();
        }
    }
}
