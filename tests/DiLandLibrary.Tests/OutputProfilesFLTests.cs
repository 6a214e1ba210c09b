using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The IXVONO printers below their output profile (an output profile's type needs WPF, which
	/// Mono lacks): the card printer through the Fargo tool, the photo printers simulated.
	/// </summary>
	public class OutputProfilesFLTests
	{
		[Fact]
		public void IxvonoCardPrinterIsOfflineWithoutRibbonDataFromTheFargoTool()
		{
			var printer = new IxvonoPrinter(IxvonoDeviceIDs.VALNORA_FARGO, "FARGO DTC1250e");

			Assert.False(printer.IsOnline);
			Assert.Equal("OFFLINE", printer.Status);
			Assert.False(printer.IsAvailable());
		}

		[Fact]
		public void IxvonoReadsTheFirmwareVersionAcrossARunOfSpaces()
		{
			var printer = new IxvonoPrinter(IxvonoDeviceIDs.VALNORA_FARGO, "FARGO DTC1250e");
			var parse = typeof(IxvonoPrinter).GetMethod("ParseFirmwareVersion", BindingFlags.Instance | BindingFlags.NonPublic);

			// A line break with spaces around it, turned into spaces, leaves four in a row.
			Assert.Equal(1.05m, (decimal)parse.Invoke(printer, new object[] { "DS620    V1.05" }));
			Assert.Equal(9.00m, (decimal)parse.Invoke(printer, new object[] { "DS-TEST   09.00" }));
		}

		[Fact]
		public void CitizenDS820With8x10PaperPrints5x7()
		{
			var printer = new CitizenPrinter(0, CitizenDeviceIDs.DS820, CitizenMediaSize.CSP_8x10, "DS820A1", 50);

			Assert.True(printer.IsSupportedMediaSize(CitizenMediaSize.CSP_5x7));
		}

		[Fact]
		public void IxvonoChoosesAmongItsSimulatedPrintersByTheirRolls()
		{
			string desktop = TestRepository.NewFolder();
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
			File.WriteAllText(Path.Combine(desktop, "CspStat.ini"),
				"[DS620A1]\nDeviceID=DS620_DEF\nMediaSize=CSP_6x8\nPrints=50\n[DS820B2]\nDeviceID=DS820\nMediaSize=CSP_8x12\nPrints=40\n[DS820C3]\nDeviceID=DS820\nMediaSize=CSP_8x12\nPrints=10\nIsAvailable=false\n");
			PrinterQueuePrinter.ShortIdentifiersFile = new FileInfoEx(Path.Combine(desktop, "ShortIdentifiers.ini"));

			var printers = IxvonoHelper.GetPrinters();
			Assert.Equal(new[] { "DS620A1", "DS820B2", "DS820C3" }, printers.Select(x => x.SerialNumber));
			IxvonoPrinter ds620 = printers[0], ds820 = printers[1];
			// Two 10x15 on each 15x20 sheet; three 10x20 on each 20x30 sheet.
			Assert.Equal(100, ds620.GetRemainingPrintsPerMediaSize(IxvonoMediaSize.CSP_6x4));
			Assert.Equal(120, ds820.GetRemainingPrintsPerMediaSize(IxvonoMediaSize.CSP_8x4));
			Assert.Equal(new[] { ds620 }, IxvonoHelper.GetAvailablePrintersByMediaSize(printers, IxvonoMediaSize.CSP_5x5, IxvonoPrinterType.SingleSide, false));
			// The unavailable printer of the same model and roll is left out.
			Assert.Equal(new[] { ds820 }, IxvonoHelper.GetAvailablePrintersByMediaSize(printers, IxvonoMediaSize.CSP_8x10, IxvonoPrinterType.All, false));
			Assert.Equal(2, IxvonoHelper.GetPrintersByMediaSize(printers, IxvonoMediaSize.CSP_8x10, IxvonoPrinterType.All, false).Count);
			Assert.Empty(IxvonoHelper.GetPrintersByMediaSize(printers, IxvonoMediaSize.CSP_4x4, IxvonoPrinterType.All, false));
		}
	}
}
