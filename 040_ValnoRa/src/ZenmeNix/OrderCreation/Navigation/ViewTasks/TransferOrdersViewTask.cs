using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.ZenmeNix.Library.Domain;
using ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewTasks
{
    /// <summary>
    /// Operator flow: choose an output profile, then transfer its orders.
    /// </summary>
    public class TransferOrdersViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectTransferOrdersOutputProfile());
            add(new TransferOrdersViewStep());
        }
    }
}
