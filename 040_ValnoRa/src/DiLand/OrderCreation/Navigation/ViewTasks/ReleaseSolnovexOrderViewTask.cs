/*
 * Registers only the step that selects the Solnovex order release mode; the task adds nothing
 * else.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class ReleaseSolnovexOrderViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new SelectSolnovexOrderReleaseModeViewStep());
        }
    }
}
