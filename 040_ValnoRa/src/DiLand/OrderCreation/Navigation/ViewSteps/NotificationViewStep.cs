/*
 * Base for steps that only show a message. Subclasses return a localization key, which is looked
 * up through the view state's LocManager. The text is shown in a FinalMessageView given
 * TimeSpan.MaxValue and null.
 */
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal abstract class NotificationViewStep : OrderViewStep
	{
		protected abstract string GetMessage();

		protected override System.Windows.FrameworkElement GetOrderContent()
		{
			string message = this.GetMessage();
			message = this.ViewNavigator.ViewState.LocManager.GetString(message);
			return new FinalMessageView(message, TimeSpan.MaxValue, null);
		}
	}
}
