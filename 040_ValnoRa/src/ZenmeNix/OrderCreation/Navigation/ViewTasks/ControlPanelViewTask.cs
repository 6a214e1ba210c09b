using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewTasks
{
    /// <summary>
    /// Clears history and shows the expiry warning before the panel opens.
    /// </summary>
    public class ControlPanelViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new ClearHistoryViewStep());
            // A zero time span is passed to the expiry warning.
            add(new UpdatesExpirationDateWarningViewStep(System.TimeSpan.Zero));
            add(new ControlPanelViewStep());
        }
    }
}
