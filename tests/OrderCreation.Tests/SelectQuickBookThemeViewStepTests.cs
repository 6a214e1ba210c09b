using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>The quick book theme step, below its screen.</summary>
	public class SelectQuickBookThemeViewStepTests
	{
		static SelectQuickBookThemeViewStepTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void WithNoProductChosenTheThemeStepIsPassedOver()
		{
			TestKiosk.Core.ToString();
			var step = new SelectQuickBookThemeViewStep { ViewNavigator = TestKiosk.Navigate(new OrderViewState()) };

			Assert.False((bool)TestKiosk.Call(step, "Display"));
		}
	}
}
