using System;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Services.ResourceProvider;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.Domain.Products;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// Before the shop's DalvoVik index is downloaded, the products' pages take their layouts from
	/// the default index shipped in the program's resources.
	/// </summary>
	[Collection("DiLand domain")]
	public class DefaultLanrenexTests
	{
		static DefaultLanrenexTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void WithoutTheShopsIndexPagesTakeTheDefaultLayouts()
		{
			OutputProfilesTests.Connect(TestRepository.NewFolder());
			ServiceManager.AddService(new DefaultResourceProviderService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources")));
			using (var uow = new UnitOfWork())
			{
				// The folded card's inner pages find their default layout, 410.
				var card = new FoldedCardProduct(uow) { DefaultOutputProfileChannel = new CitizenOutputProfileChannel(uow) { WidthInMm = 150, HeightInMm = 100 } };
				Assert.NotNull(card.GetTemplatePages()[1].LayoutsProvider.GetLayoutById("410"));

				// A photo book's page finds the one-photo layout of its own group (book page, its
				// ratio), as its page job asks.
				var book = new QuickBookProduct(uow) { InternalPageWidthInMm = 200, InternalPageHeightInMm = 150, MinNumberOfPages = 2, MaxNumberOfPages = 10 };
				var page = book.GetTemplatePages()[1];
				Assert.Single(page.LayoutsProvider.GetLayoutsByNoOfImages(page.GetLayoutGroupId(), 1));
			}
		}
	}
}
