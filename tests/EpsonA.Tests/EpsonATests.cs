using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Epson_A;
using ValnoRa.DiLand.Interfaces;
using Xunit;

namespace EpsonA.Tests
{
	public class EpsonATests
	{
		static object CommonApi(string method, params object[] args)
		{
			return typeof(SLD700PrinterDriver).Assembly.GetType("Epson_A.CommonApi").GetMethod(method).Invoke(null, args);
		}

		// One registered printer with a 152 mm luster roll; the test plays the SDK's print callback.
		class FakeSdk : NativeMethods
		{
			public PSM_NOTIFYPRINTCOMPLETION Completed;
			public List<string> Requests = new List<string>();

			public override int InitInstance() { return 0; }
			public override int ExitInstance() { return 0; }
			public override int PreparePrint(int h) { return 0; }
			public override int InitializePrinter(int h, int f) { return 0; }
			public override int BeginJob(int h, IntPtr d, ref uint jobId, PSM_NOTIFYPRINTCOMPLETION_EX c, IntPtr dc, IntPtr r) { jobId = 7; return 0; }
			public override int PrintRequest(int h, uint jobId, int type, string image, PSMRect rect, int copies, ref uint printId, IntPtr d, bool b, PSM_OPTIONAL_PRINT_DRAW c, IntPtr o)
			{
				Requests.Add(image + " " + rect.Right + "x" + rect.Bottom);
				printId = (uint)Requests.Count;
				return 0;
			}
			public override int EndJob(int h, uint jobId) { return 0; }
			public override int CancelJob(int h, uint jobId) { return 0; }
			public override int OpenPrinter(string name, ref int h, PSM_NOTIFYEVENT e, PSM_NOTIFYPRINTCOMPLETION c, PSM_NOTIFYMAINTENANCECOMPLETION m, PSM_NOTIFYINITIALIZECOMPLETION i) { h = 5; Completed = c; return 0; }
			public override int ClosePrinter(int h) { return 0; }
			public override int GetPrinterStatus(int h, ref PSM_STATUS status) { status = PSM_STATUS.PSM_STATUS_STANDBY; return 0; }
			public override int ResetEvent(int h, int code) { return 0; }
			public override int GetPrintingInformation(int h, PSM_PRINTING_INFO info) { return 0; }
			public override int GetSDKVersion(StringBuilder version) { return 0; }
			public override int EnumRegisteredPrinters(IntPtr buffer, uint size, ref uint needed)
			{
				needed = (uint)Marshal.SizeOf(typeof(PSM_REGISTEREDPRINTER));
				if (buffer != IntPtr.Zero)
					Marshal.StructureToPtr(new PSM_REGISTEREDPRINTER { PrinterName = "SL-D700", SerialNumber = "SN1", UsbID = "USB1" }, buffer, false);
				return 0;
			}
			public override int GetPrinterInformation(int h, int id, PSM_INFO_PAPER info) { info.PaperType = 2; info.PaperWidth = 152; info.PaperRemaining = 80; return 0; }
			public override int GetPrinterInformation(int h, int id, PSM_INFO_PRINTER info) { return 0; }
			public override int GetPrinterInformation(int h, int id, PSM_INFO_INKCARTRIDGE info) { return 0; }
			public override int GetPrinterInformation(int h, int id, PSM_INFO_TOTALNUMBERPRINT info) { return 0; }
			public override int GetPrinterInformation(int h, int id, PSM_INFO_MAINTENANCETANK info) { return 0; }
			public override int GetPrinterInformation(int h, int id, PSM_INFO_FIRMWAREVESION info) { return 0; }
			public override int GetPrinterInformation(int h, int id, PSM_INFO_PACK1 info) { return 0; }
		}

		class FakeDriver : EpsonAPrinterDriver
		{
			public FakeDriver(NativeMethods sdk) : base(sdk) { }
		}

		[Fact]
		public void DriverSendsNewPagesAndCompletesThemWhenTheSdkReports()
		{
			var sdk = new FakeSdk();
			var driver = new FakeDriver(sdk);
			var printer = driver.GetPrinters().Single();
			Assert.Equal("SN1", printer.Id);
			Assert.Equal("152 - Luster", printer.InstalledMedia);
			Assert.True(printer.Supports("15x20", 0, 0, PrinterDriverPaperType.Luster, false));
			Assert.False(printer.Supports("15x20", 0, 0, PrinterDriverPaperType.Glossy, false));

			var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var bitmap = new Bitmap(960, 480))
				bitmap.Save(image);
			var page = new PrinterDriverJob { JobId = "P1", OrderId = "O1", PrinterId = "SN1", FormatId = "10x15", Status = PrinterDriverJobStatus.Unknown, ComposeImage = () => image };
			var printed = new List<string>();
			driver.JobPrinted += (s, e) => printed.Add(e.JobId);

			driver.Print(new[] { page });
			Assert.Equal(PrinterDriverJobStatus.Printing, page.Status);
			Assert.Equal(new[] { image + " 2538x1268" }, sdk.Requests);

			sdk.Completed(new PSM_PRINTCOMPLETIONINFO { PrinterHandle = 5, JobID = 7, PrintID = 1, Result = PSM_PRINT_COMPLETE_RESULT.PSM_PRINT_COMPLETE_RESULT_SUCCESS });
			driver.Print(new[] { page });
			Assert.Equal(PrinterDriverJobStatus.Completed, page.Status);
			Assert.Equal(new[] { "P1" }, printed);
			Assert.Single(sdk.Requests);
			File.Delete(image);
		}

		[Fact]
		public void CommonApiMapsPaperCodesAndNamesPrinterEvents()
		{
			Assert.Equal(PrinterDriverPaperType.Luster, CommonApi("ConvertPaperToType", 2));
			Assert.Equal(PrinterDriverPaperType.Undefined, CommonApi("ConvertPaperToType", 99));
			Assert.Equal("35101 (Printer disconnected)", CommonApi("GetEventDescription", 35101));
			Assert.Equal("12", CommonApi("GetEventDescription", 12));

			// A 102 mm roll offers the 104 mm band; each format marks only the loaded paper available.
			var formats = new SLD700PrinterDriver().GetFormats(1, 0, 102);
			var format = formats.First(x => x.Name == "10x15");
			Assert.True(format.IsAvailable);
			Assert.True(format.SupportsPaperType(PrinterDriverPaperType.Glossy));
			Assert.False(format.SupportsPaperType(PrinterDriverPaperType.Matte));
			Assert.False(formats.First(x => x.Name == "13x18").IsAvailable);
		}

		[Fact]
		public void WithoutTheSdkLibraryDriversListFormatsButNoPrintersAndPrintNothing()
		{
			var driver = new SLD800PrinterDriver();
			Assert.Empty(driver.GetPrinters());
			var page = new PrinterDriverJob { JobId = "P1", PrinterId = "SN1", FormatId = "10x15", Status = PrinterDriverJobStatus.Unknown, ComposeImage = () => throw new InvalidOperationException() };
			driver.Print(new[] { page });
			Assert.Equal(PrinterDriverJobStatus.Unknown, page.Status);

			// Channels still come from the model's formats: the D800 prints short lengths from 50 mm,
			// the D500 only its sheet-feeder sizes.
			Assert.Equal(50, driver.GetFormats().First(x => x.Name == "10xS").MinWidthInMm);
			Assert.Equal(new[] { "9x13 (S)", "10x15 (S)", "9x13 (S) Duplex", "10x15 (S) Duplex" }, new SLD500PrinterDriver().GetFormats().Select(x => x.Id));
		}
	}
}
