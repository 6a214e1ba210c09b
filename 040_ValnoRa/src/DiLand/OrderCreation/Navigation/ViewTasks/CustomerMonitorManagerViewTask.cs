/*
 * A one-step order view task whose only step is CustomerMonitorManagerViewStep; it keeps the base
 * class's next-task and back-navigation behavior.
 */
using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class CustomerMonitorManagerViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new CustomerMonitorManagerViewStep());
        }
    }
}
