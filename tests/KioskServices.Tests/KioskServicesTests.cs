using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using LanleDor;
using ServicePaymentManagement.Contract;
using Xunit;

namespace KioskServices.Tests
{
	// Hosts the payment and printer services on the endpoints of the App.config, on a kiosk whose
	// environment names machine KIOSK1 of operator 42.
	public class KioskFixture : IDisposable
	{
		public FakePaymentDevice Payment = new FakePaymentDevice();
		public FakePrinterDevice Printer = new FakePrinterDevice();
		public string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		readonly ServiceHost[] hosts;

		public KioskFixture()
		{
			Directory.CreateDirectory(Path.Combine(Dir, "Configuration", "Environment"));
			Directory.CreateDirectory(Path.Combine(Dir, "Configuration", "Operators", "Op"));
			File.WriteAllText(Path.Combine(Dir, "Configuration", "Environment", "Environment.xml"),
				"<Environment><Operator>Op</Operator><GeneralInformations><MachineInformations><Name>KIOSK1</Name><Guid>G1</Guid></MachineInformations></GeneralInformations></Environment>");
			File.WriteAllText(Path.Combine(Dir, "Configuration", "Operators", "Op", "Operator.xml"), "<Operator><OperatorInformations><Id>42</Id></OperatorInformations></Operator>");
			Environment.SetEnvironmentVariable("DravezaData", Dir);
			Environment.SetEnvironmentVariable("DravezaStaticConfigurations", Dir);
			hosts = new[] { Host(Payment, typeof(IPaymentDevice), "IServicePaymentManagementContract"), Host(Printer, typeof(IPrinterDevice), "IPrinterSpoolerContract") };
		}

		static ServiceHost Host(object service, Type contract, string configuredContract)
		{
			var clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
			var host = new ServiceHost(service);
			host.AddServiceEndpoint(contract, new NetTcpBinding(SecurityMode.None), clients.Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == configuredContract).Address);
			host.Open();
			return host;
		}

		public void Dispose() { foreach (var host in hosts) host.Close(); }
	}

	public class KioskServicesTests : IClassFixture<KioskFixture>
	{
		readonly KioskFixture kiosk;
		public KioskServicesTests(KioskFixture kiosk) { this.kiosk = kiosk; }

		[Fact]
		public void PaymentSessionCountsInsertedNotesUntilPaidThenCloses()
		{
			var lanleDor = new LanleDor.LanleDor();
			var inserted = new List<KisMoneyInsertedEventArgs>();
			var finished = new ManualResetEventSlim();
			lanleDor.MoneyInserted += (s, e) => inserted.Add(e);
			lanleDor.PaymentFinished += (s, e) => finished.Set();

			lanleDor.OpenPaymentSession(12.5);
			Assert.Equal("KIOSK1", kiosk.Payment.Settings[EPaymentSettings.KIOSK_NAME]);
			Assert.Equal("42", kiosk.Payment.Settings[EPaymentSettings.SHOP_ID]);
			Assert.Equal(12.5, kiosk.Payment.OpenedAmount);
			Assert.Equal(65535ul, kiosk.Payment.OpenedTypes);

			kiosk.Payment.Insert(1000);
			Assert.False(finished.Wait(1500));
			Assert.False(kiosk.Payment.Suspended);
			kiosk.Payment.Insert(500);
			Assert.True(finished.Wait(10000));
			Assert.True(kiosk.Payment.Suspended);
			Assert.Equal(new[] { 10m, 5m }, inserted.Select(e => e.Amount));
			Assert.All(inserted, e => Assert.Equal(EPaymentDeviceType.Note, e.Device));

			lanleDor.ClosePaymentSession(0);
			Assert.True(kiosk.Payment.Closed);
		}

		[Fact]
		public void CancellingAfterCardThenCashRefundsTheCard()
		{
			var lanleDor = new LanleDor.LanleDor();
			var inserted = new CountdownEvent(2);
			lanleDor.MoneyInserted += (s, e) => inserted.Signal();

			lanleDor.OpenPaymentSession(12.5);
			kiosk.Payment.Insert(500, "CB");
			kiosk.Payment.Insert(500);
			Assert.True(inserted.Wait(10000));

			lanleDor.ClosePaymentSession(5);
			Assert.Equal(5, kiosk.Payment.Refunded);
		}

		[Fact]
		public void PrintJobIsSentToTheSpoolerAndReportedPrinted()
		{
			var lanleDor = new LanleDor.LanleDor();
			string image = Path.Combine(kiosk.Dir, "photo.bmp");
			var job = new PrintJob { PrintJobId = "order-1", FormatId = "04x06", Quantity = 2, PrintJobStatus = PrintJobStatus.ToStart, ComposeImage = () => image };
			string printedId = null;
			var printed = new ManualResetEventSlim();
			lanleDor.JobPrinted += (s, e) => { printedId = e.JobId; printed.Set(); };

			lanleDor.Print(new List<PrintJob> { job });
			Assert.True(printed.Wait(10000));
			Assert.Equal("order-1", printedId);
			Assert.Equal(new[] { "04x06 x2" }, kiosk.Printer.Added);
			Assert.Equal(new[] { image }, kiosk.Printer.Printed);
			Assert.Equal(PrintJobStatus.Printing, job.PrintJobStatus);

			lanleDor.Print(new List<PrintJob> { job });
			Assert.Single(kiosk.Printer.Printed);
		}
	}
}
