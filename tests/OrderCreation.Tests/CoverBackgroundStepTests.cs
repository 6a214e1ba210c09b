using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// A collection photo book's cover background is chosen before its cover is drawn with it.
	/// </summary>
	public class CoverBackgroundStepTests
	{
		static CoverBackgroundStepTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void ACollectionPhotoBookOffersItsCoverBackgroundsAndTakesTheOneChosen()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			var book = new PhotoBookCollection52Product(state.UnitOfWork) { Name = "Book", CoverBackgroundPresentationCategory = new PresentationCategory(state.UnitOfWork) };
			var blue = new ProductColorBackground(state.UnitOfWork) { Name = "Blue" };
			book.CoverBackgroundPresentationCategory.AddChild(blue);
			state.Product = book;
			var step = new SelectCoverBackgroundViewStep { ViewNavigator = TestKiosk.Navigate(state) };

			Assert.True((bool)TestKiosk.Call(step, "Display"));
			TestKiosk.Call(step, "SelectOption", blue);
			Assert.Same(blue, state.ProductCoverBackground);
		}
	}
}
