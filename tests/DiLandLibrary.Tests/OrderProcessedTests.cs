using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.Products;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// Whether an order is processed, which the kiosk's lists of orders to process, its release of
	/// web orders, its reopening of orders and the Solnovex status report ask.
	/// </summary>
	[Collection("DiLand domain")]
	public class OrderProcessedTests
	{
		static OrderProcessedTests()
		{
			WpfStandIn.Install();
		}

		public OrderProcessedTests()
		{
			OutputProfilesTests.Connect(TestRepository.NewFolder());
		}

		[Fact]
		public void AnOrderIsProcessedOnceProcessHasRunWhetherItsLinesHaveAChannelOrNot()
		{
			using (var uow = new UnitOfWork())
			{
				// As an import makes it: completed, its line in no envelope yet.
				var imported = new Order(uow) { Status = OrderStatus.Completed, PriceList = Settings.GetSettings(uow).DefaultPriceList };
				new OrderLine(uow) { Order = imported, Product = new PrintProduct(uow), OutputProfileChannel = new DiLandOutputProfileChannel(uow) { Name = "10x15", OutputProfile = new DiLandOutputProfile(uow) } };
				Assert.False(imported.IsProcessed);
				imported.Process();
				Assert.True(imported.IsProcessed);

				// Process puts a line without an output channel in no envelope.
				var withoutChannel = new Order(uow) { PriceList = imported.PriceList };
				new OrderLine(uow) { Order = withoutChannel, Product = new PrintProduct(uow) };
				Assert.False(withoutChannel.IsProcessed);
				withoutChannel.Process();
				Assert.Empty(withoutChannel.Envelopes);
				Assert.True(withoutChannel.IsProcessed);
			}
		}
	}
}
