/*
 * A notification step that shows the release-by-barcode message and hides the button that
 * activates the next view.
 */
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ReleaseDiLandWebOrderUsingBarcodeViewStep : NotificationViewStep
	{
		public ReleaseDiLandWebOrderUsingBarcodeViewStep()
		{
            // With this button hidden, the step offers no next-view button of its own.
            this.ForceHideActivateNextViewButton = true;
		}

		protected override string GetMessage()
		{
			return "S_Views_ReleaseWebOrderUsingBarcode_Message";
		}
	}
}
