using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Services.ResourceProvider;
using ValnoRa.DiLand.Library.Domain;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "DiLandLibrary.Tests")]

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The calendar styles the style step offers: CalendarHelper loads the resource provider's
	/// Calendars/CalendarStyles.xml once, so no other test of this assembly may use it first.
	/// </summary>
	[Collection("DiLand domain")]
	public class CalendarStylesTests
	{
		static CalendarStylesTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void CalendarStylesAreThoseOfTheRulesThePageFits()
		{
			string root = TestRepository.NewFolder(), calendars = Directory.CreateDirectory(Path.Combine(root, "Calendars")).FullName;
			// A portrait style up to 8 inches (768 px) wide, and a landscape one.
			File.WriteAllText(Path.Combine(calendars, "CalendarStyles.xml"), "<CalendarStyles><Rule MaxWidth='8' Orientation='Vertical'><Style Id='V' /></Rule>" +
				"<Rule Orientation='Horizontal'><Style Id='H' /></Rule></CalendarStyles>");
			File.WriteAllText(Path.Combine(calendars, "CalendarStyles_PSD.xml"), "<CalendarStyles />");
			ServiceManager.AddService(new DefaultResourceProviderService(root));

			Assert.Equal(new[] { "V" }, CalendarHelper.GetCalendarStyles(600, 800, 1, PaperMediaType.Normal));
			Assert.Equal(new[] { "H" }, CalendarHelper.GetCalendarStyles(900, 800, 1, PaperMediaType.Normal));
			Assert.Empty(CalendarHelper.GetCalendarStyles(800, 1000, 1, PaperMediaType.Normal));
		}
	}
}
