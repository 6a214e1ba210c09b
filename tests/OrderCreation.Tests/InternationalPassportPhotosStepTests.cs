using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Services.ResourceProvider;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>The country step of international passport photos, over the country list the kiosk ships.</summary>
	public class InternationalPassportPhotosStepTests
	{
		static InternationalPassportPhotosStepTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void TheCountryStepOffersTheDefaultCountryWhoseDocumentGivesThePhotoMeasures()
		{
			// The step's icon is looked up where the program's base services put it (Resources, no icon here).
			ServiceManager.AddService(new DefaultResourceProviderService(TestKiosk.Core.FileSystemEntries.ResourcesDirectory.FullName));
			var state = new OrderViewState();
			var step = new SelectInternationalPassportPhotosParamsViewStep { ViewNavigator = TestKiosk.Navigate(state) };
			var options = new List<Option>();
			TestKiosk.Call(step, "AddOptions", new Action<Option>(options.Add));

			Assert.Equal(2, options.Count);
			Assert.Equal("Italy", options[0].Context.Title);
			TestKiosk.Call(step, "SelectOption", options[0].Children.Single(x => x.Context.Title == "Passport").Argument);
			Assert.Equal(35.0, state.InternationalPassportPhotosParams.GetProperty("Width", 0.0));
			Assert.Equal(45.0, state.InternationalPassportPhotosParams.GetProperty("Height", 0.0));
		}
	}
}
