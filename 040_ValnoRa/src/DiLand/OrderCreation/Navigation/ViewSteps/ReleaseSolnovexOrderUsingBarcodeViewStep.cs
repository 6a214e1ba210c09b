/*
 * A notification step that shows the barcode-release message by localization key. The next button
 * is forced hidden, so the user cannot leave it through that button; nothing else is overridden.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class ReleaseSolnovexOrderUsingBarcodeViewStep : NotificationViewStep
    {
        public ReleaseSolnovexOrderUsingBarcodeViewStep()
        {
            this.ForceHideActivateNextViewButton = true;
        }

        protected override string GetMessage()
        {
            return "S_Views_ReleaseSolnovexOrderUsingBarcode_Message";
        }
    }
}
