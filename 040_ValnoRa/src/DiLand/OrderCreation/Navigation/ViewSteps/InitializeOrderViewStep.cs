using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Gives the session an order to work on: an existing one is kept, else a new one on the
    /// default price list, marked as a demo under a demo licence.
    /// </summary>
    internal class InitializeOrderViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            OrderViewState state = ViewNavigator.ViewState;
            if (state.Order == null)
            {
                state.Order = new Order(state.UnitOfWork) { PriceList = Settings.GetSettings(state.UnitOfWork).DefaultPriceList, IsDemo = DiLandApp.Core.LicensedFeatures.Demo };
                state.UnitOfWork.CommitChanges();
            }
        }
    }
}
