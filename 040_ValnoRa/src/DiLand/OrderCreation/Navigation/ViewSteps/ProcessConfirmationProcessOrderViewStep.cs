/*
 * Processes the order once it has been confirmed. It reloads the order by key in the view state's
 * unit of work, unprotects it, calls Process and commits. It then wakes the server's order
 * processor and the printer queue.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ProcessConfirmationProcessOrderViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
			var viewNavigator = ViewNavigator;
			var viewState = viewNavigator.ViewState;
			var unitOfWork = viewState.UnitOfWork;

			viewState.Order = unitOfWork.GetObjectByKey<Order>(viewState.OrderKey);

			viewState.Order.Unprotect();
			viewState.Order.Process();
			unitOfWork.CommitChanges();

			// Both wake-ups happen only after CommitChanges has returned.
			DiLandApp.Core.Server.WakeUpOrderProcessor();
            PrinterQueue.Instance.WakeUp();           
        }
    }
}
