/*
 * Shows the connect-hardware-key view while the software is not activated. canContinue goes to the
 * view and also, inverted, decides whether the next button is hidden.
 */
using System.Windows;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ConnectHardwareKeyViewStep : OrderViewStep
	{
        private readonly bool canContinue;

		public ConnectHardwareKeyViewStep(bool canContinue)
		{
			Title = "S_Views_ConnectHardwareKey_Title";
            this.canContinue = canContinue;
			ForceHideActivateNextViewButton = !canContinue;
		}

		protected override bool Display()
		{
			return !ViewNavigator.ViewState.IsSoftwareActivated;
		}

		protected override FrameworkElement GetOrderContent()
		{
            return new ConnectHardwareKeyView(canContinue);
		}
	}
}
