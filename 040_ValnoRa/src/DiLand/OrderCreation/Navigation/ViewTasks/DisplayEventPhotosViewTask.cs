/*
 * A one-step order view task that adds only DisplayEventPhotosViewStep and does not override which
 * task follows it.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class DisplayEventPhotosViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new DisplayEventPhotosViewStep());
        }
    }
}
