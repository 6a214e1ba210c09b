/*
 * Reloads the order identified by the view state's order key into the view state's unit of work,
 * stores it as the view state's order and calls Unprotect on it.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class LoadOrderProcessConfirmationViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var viewNavigator = ViewNavigator;
            var viewState = viewNavigator.ViewState;
            var unitOfWork = viewState.UnitOfWork;

            viewState.Order = unitOfWork.GetObjectByKey<Order>(viewState.OrderKey);

            viewState.Order.Unprotect();
        }
    }
}
