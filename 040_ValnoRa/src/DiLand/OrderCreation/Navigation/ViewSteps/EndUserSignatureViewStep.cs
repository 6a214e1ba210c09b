/*
 * Shows the end-user signature view, but only when the order exists, has its ANTS flag set and is
 * not being saved for later.
 */
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class EndUserSignatureViewStep : OrderViewStep
	{
		public EndUserSignatureViewStep()
		{
			// The title is a localization key.
			this.Title = "S_Views_EndUserSignature_Title";
		}
		
		protected override bool Display()
		{
			OrderViewState viewState = this.ViewNavigator.ViewState;
            if (viewState.IsSavingForLater)
            {
                return false;
            }

			Order order = viewState.Order;
			return order != null && order.ANTS;
		}

		protected override FrameworkElement GetOrderContent()
		{
			return new EndUserSignatureView();
		}
	}
}
