using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ValnoRa.Base;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Interfaces.Simulators;
using Xunit;

namespace Interfaces.Tests
{
	public class InterfacesTests
	{
		// The program's payment systems refund through DoClose; here the test records the amount.
		class RefundingPaymentSystem : SimulatorPaymentSystem
		{
			public decimal Refunded = -1;

			protected override void DoClose(decimal amountToRefund)
			{
				Refunded = amountToRefund;
			}
		}

		[Fact]
		public void SimulatorPrinterDriverWritesTheJobAndRaisesJobPrinted()
		{
			string desktop = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(desktop);
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
			string image = Path.Combine(desktop, "page1.png");
			using (var bitmap = new Bitmap(40, 60))
			{
				bitmap.Save(image);
			}

			var driver = new SimulatorPrinterDriver();
			PrinterDriverPrinter printer = driver.GetPrinterById("printer_0");
			// A new page as the print queue hands it over (Unknown); the queue reads Printing, then Completed.
			var job = new PrinterDriverJob { JobId = "J1", OrderId = "O1", PrinterId = printer.Id, FormatId = "F_1015", PaperType = PrinterDriverPaperType.Glossy, Status = PrinterDriverJobStatus.Unknown, ComposeImage = () => image };
			var printed = new List<string>();
			driver.JobPrinted += (s, e) => printed.Add(e.JobId);

			driver.Print(new[] { job });
			string folder = Path.Combine(desktop, "Printer Driver Simulator");
			Assert.Equal(PrinterDriverJobStatus.Printing, job.Status);
			Assert.True(File.Exists(Path.Combine(folder, "page1.jpg")));
			Assert.Empty(printed);

			driver.Print(new[] { job });
			Assert.Equal(PrinterDriverJobStatus.Completed, job.Status);
			Assert.Equal(new[] { "J1" }, printed);
			string log = File.ReadAllText(Path.Combine(folder, "Simulator.txt"));
			Assert.Contains("JobID=J1, FormatID=F_1015, PrinterID=PRINTER_0, PaperType=Glossy, OrderId=O1, Status=", log);
			Assert.Equal(2, log.Split(new[] { "JobID=J1" }, StringSplitOptions.None).Length - 1);
			Directory.Delete(desktop, true);
		}

		[Fact]
		public void PrinterChoiceFollowsPriorityPrintsPerSheetAndPaperType()
		{
			Func<string, int, int, PrinterDriverPrinter> make = (id, priority, perSheet) =>
				new PrinterDriverPrinter(id) { Priority = priority }.WithFormat(new PrinterDriverFormat("F", PrinterDriverPaperType.Glossy) { PrintsPerSheet = perSheet });
			var printers = new[] { make("A", 1, 2), make("B", 1, 1), make("C", 2, 1) };
			Assert.Equal(new[] { "B" }, PrinterDriver.FilterPrintersPerSupportedFormat(printers, "f", 0, 0, PrinterDriverPaperType.Glossy).ConvertAll(x => x.Id));
			Assert.Empty(PrinterDriver.FilterPrintersPerSupportedFormat(printers, "F", 0, 0, PrinterDriverPaperType.Matte));

			// A larger variable format stands in for a missing one only when fit is accepted.
			var fit = new PrinterDriverPrinter("D")
				.WithFormat(new PrinterDriverFormat("S", PrinterDriverPaperType.Glossy) { IsAvailable = false, HeightInMm = 100, MinWidthInMm = 150, MaxWidthInMm = 150 })
				.WithFormat(new PrinterDriverFormat("V", PrinterDriverPaperType.Glossy) { HeightInMm = 150, MinWidthInMm = 100, MaxWidthInMm = 300 });
			Assert.Null(fit.FindAvailableFormat("S", 150, 150, PrinterDriverPaperType.Glossy, false));
			Assert.Equal("V", fit.FindAvailableFormat("S", 150, 150, PrinterDriverPaperType.Glossy, true).Id);
		}

		[Fact]
		public void APaymentIsSuspendedOnlyWhenOpenAndRefundsWhatWasPaidOnReset()
		{
			var payment = new RefundingPaymentSystem();
			payment.Suspend();
			Assert.Equal(PaymentSystemStatus.Closed, payment.Status);
			payment.Open(10m);
			Assert.Equal(PaymentSystemStatus.Opened, payment.Status);
			payment.Paid = 7m;
			payment.Suspend();
			Assert.Equal(PaymentSystemStatus.Suspended, payment.Status);

			payment.Reset();
			Assert.Equal(new object[] { 7m, 0m, PaymentSystemStatus.Closed }, new object[] { payment.Refunded, payment.Paid, payment.Status });
			// A closed system refunds nothing again.
			payment.Refunded = -1;
			payment.Close(3m);
			Assert.Equal(-1m, payment.Refunded);
		}
	}
}
