/*
 * Asks for an email address for the ticket when LanleDor support and the VAT receipt message
 * setting are both on, and stores it on the order.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	public class TypeEmailForTicketViewStep : OrderViewStep
	{
		public TypeEmailForTicketViewStep()
		{
			Title = "S_Views_EndUserInformation_Title";
		}

		protected override bool Display()
		{
			return DiLandApp.Core.SystemSettings.SupportsLanleDor && DiLandApp.Core.Settings.KisVatReceiptDisplayMessage;
		}

		protected override System.Windows.FrameworkElement GetOrderContent()
		{
			return new EmailView("S_Views_TypeEmailForTicket_Message", false, email =>
			{
				// The entered email is written onto the current order's EmailForTicket.
				ViewNavigator.ViewState.Order.EmailForTicket = email;
			}); ;
		}
	}
}
