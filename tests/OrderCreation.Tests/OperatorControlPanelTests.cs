using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>The control panel of a kiosk operator (not the administrator): the entries its settings allow.</summary>
	public class OperatorControlPanelTests
	{
		static OperatorControlPanelTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void TheOperatorsControlPanelOffersTheOpenOrdersThePricesAndTheSettingsItsSettingsAllow()
		{
			var core = TestKiosk.Core;
			var step = System.Activator.CreateInstance(typeof(MenuCommands).Assembly.GetType("ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps.ControlPanelViewStep"), true);
			TestKiosk.Navigate(new OrderViewState { LoggedOperator = OperatorKind.Operator }, (ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>)step);
			Func<List<string>> offered = () => MenuCommandsTests.MenuItems("DiLandKioskOperatorControlPanelMenu").Where(x => (bool)TestKiosk.Call(step, "IsMenuCommandVisible", x)).ToList();
			try
			{
				core.Settings.OperatorCanOpenOrders = core.Settings.OperatorCanSetUpProductPrices = true;
				core.SystemSettings.SettingsForTheOperator = "Timeout";
				Assert.Equal(new[] { "OpenOrdersByOperator", "SetUpProductPricesByOperator", "SetUpSettingsByOperator" }, offered());

				// An operator not allowed them is offered nothing.
				core.Settings.OperatorCanOpenOrders = core.Settings.OperatorCanSetUpProductPrices = false;
				core.SystemSettings.SettingsForTheOperator = null;
				Assert.Empty(offered());
			}
			finally
			{
				core.Settings.OperatorCanOpenOrders = core.Settings.OperatorCanSetUpProductPrices = false;
				core.SystemSettings.SettingsForTheOperator = null;
			}
		}
	}
}
