/*
 * Moves the current order into progress when process confirmation is entered. It generates the
 * order number and info, sets the status to InProgress and commits the unit of work. On IXVONO
 * QuickLab systems with a receipt directory set, it then writes the order summary XML receipt
 * there.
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
    class EnteringProcessConfirmationViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;

            var order = viewState.Order;
            // The number and the status change are made before the single commit below, so both
            // are saved by it.
            order.GenerateOrderNumberAndInfo();
            order.Status = OrderStatus.InProgress;

            viewState.UnitOfWork.CommitChanges();

			var path = DiLandApp.Core.Settings.SaveReceiptsInThisDirectory;
			// A receipt XML is written only on IXVONO QuickLab systems that have a receipt directory
			// set.
			if (!string.IsNullOrEmpty(path) && DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
				DiLandApp.Core.SaveOrderSummaryXmlReceiptFile(order, path);
        }
    }
}
