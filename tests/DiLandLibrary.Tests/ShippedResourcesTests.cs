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
		public void CalendarHelperLoadsTheShippedCalendarStylesWhichOfferNone()
		{
			UseProgramResources();

			// CalendarHelper loads both files; without styles the style and month style steps are not shown.
			Assert.Empty(CalendarHelper.GetCalendarStyles(600, 800, 1, PaperMediaType.Normal));
			Assert.Empty(CalendarHelper.GetCalendarMonthStyles(null));
		}

		[Fact]
		public void FirmwareCheckAtStartReadsTheShippedListAndUpdatesNoPrinter()
		{
			UseProgramResources();

			Assert.False(UpdateFirmwareOfIxvonoPrintersJob.HasToUpdateOneOrMorePrinters());
		}
	}
}
