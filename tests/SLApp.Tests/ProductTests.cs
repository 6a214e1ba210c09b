using System.Linq;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Domain.Products;
using ValnoRa.ZenmeNix.Flexy;
using Xunit;

namespace SLApp.Tests
{
	// The products' own settings and the calendar's month grids.
	public class ProductTests
	{
		static ProductTests()
		{
			WpfStandIn.Install();
		}

		class Calendar : CalendarProduct
		{
			public Calendar() : base(new ProductCategory("Calendars", false), "c", "Calendar", 1000, 800, "", true, 1) { }
			public void Apply(CompositionOrderItem item, FlexyComposition composition) { ApplyDefaultItemsOnComposition(item, composition); }
		}

		// A calendar with a cover starting in March: the cover and back cover get no month, the
		// month pages show March, April, ...
		[Fact]
		public void ACalendarsMonthPagesStartWithItsStartingMonth()
		{
			var composition = new FlexyComposition();
			for (int i = 0; i < 14; i++)
				composition.Pages.Add(new FlexyPage(composition) { Width = 1000, Height = 800 });
			new Calendar().Apply(new CompositionOrderItem { CalendarMonth = 3, CalendarYear = 2026 }, composition);

			Assert.Equal(new[] { 0, 0, 3, 4 }, composition.Pages.Take(4).Select(p => p.Items.OfType<FlexyMonth>().Select(m => m.Month).SingleOrDefault()));
		}

		// A photo book's style is one of its settings: saved and read back, it stays.
		[Fact]
		public void APhotoBooksStyleIsKeptThroughItsSettings()
		{
			var book = new PhotoBookProduct(new ProductCategory("Books", false), "b", "Book", 1000, 800, "") { Style = QuickBookStyle.Simple };
			var restored = new PhotoBookProduct(new ProductCategory("Books", false), "b", "Book", 1000, 800, "");
			restored.RestoreParams(book.GetParams());

			Assert.Equal(QuickBookStyle.Simple, restored.Style);
		}
	}
}
