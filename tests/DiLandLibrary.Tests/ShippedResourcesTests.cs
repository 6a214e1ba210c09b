using System;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Services.ResourceProvider;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The files the library asks the resource provider for, shipped in the program's Resources
	/// folder.
	/// </summary>
	[Collection("DiLand domain")]
	public class ShippedResourcesTests
	{
		static ShippedResourcesTests()
		{
			WpfStandIn.Install();
		}

		private static void UseProgramResources()
		{
			ServiceManager.AddService(new DefaultResourceProviderService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources")));
		}

		[Fact]
		public void DynamicCalendarStepsOfferTheShippedStylesAndMonthStyles()
		{
			UseProgramResources();

			// A portrait page takes the vertical style, a square one either; each offers its month styles.
			Assert.Equal(new[] { "Vertical" }, CalendarHelper.GetCalendarStyles(600, 800, 1, PaperMediaType.Normal));
			Assert.Equal(new[] { "Vertical", "Horizontal" }, CalendarHelper.GetCalendarStyles(800, 800, 12, PaperMediaType.Normal));
			Assert.Equal(new[] { "Default" }, CalendarHelper.GetCalendarMonthStyles("Horizontal"));
		}

		[Fact]
		public void FirmwareCheckAtStartReadsTheShippedListAndUpdatesNoPrinter()
		{
			UseProgramResources();

			Assert.False(UpdateFirmwareOfIxvonoPrintersJob.HasToUpdateOneOrMorePrinters());
		}
	}
}
