using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using DevExpress.Xpo;
using ValnoRa.Base.Components;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Jobs;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.DiLand.WindowsApp.WebSites;
using Xunit;

namespace WindowsApp046.Tests
{
	/// <summary>
	/// The kiosk's receipts, web sites, purge jobs and data export (#23), on a repository in a
	/// temp folder and the core of tests/Shared/TestKiosk.cs.
	/// </summary>
	[Collection("Kiosk core")]
	public class KioskJobsTests
	{
		static KioskJobsTests()
		{
			WpfStandIn.Install();
		}

		private static int NewOrder(string endUserName)
		{
			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow) { EndUserName = endUserName };
				uow.CommitChanges();
				return order.Oid;
			}
		}

		private static object New(string type, params object[] args)
		{
			return Activator.CreateInstance(typeof(DiLandAppCoreBase).Assembly.GetType("ValnoRa.DiLand.WindowsApp." + type), args);
		}

		private static void Run(ValnoRa.Base.Jobs.Job job)
		{
			Assert.Null(job.Execute().ThrownException);
		}

		/// <summary>Serves the site on a free port of this machine while the action runs.</summary>
		private static void Serve(WebSite site, Action<HttpClient, string> action)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var server = new WebServer(new Dictionary<int, WebSite> { { port, site } });
			server.Start();
			try
			{
				using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
					action(client, "http://127.0.0.1:" + port + "/");
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void AnOrderSummaryReceiptIsFormattedForEscPosAndWrittenByTheFileTextPrinter()
		{
			TestRepository.Connect();
			string element;
			using (var uow = new UnitOfWork())
				element = uow.GetObjectByKey<Order>(NewOrder("Rossi")).ToReceiptElement("it");
			string skin = TestRepository.NewFolder(), output = TestRepository.NewFolder();
			File.WriteAllText(Path.Combine(skin, "OrderSummary.txt"), "[INIT][CENTER][BOLD]{{Shop1}}[NORMAL]\n{{EndUserName}} €\n{{Unknown}}[CUT]");
			var printer = (IReceiptPrinter)New("Receipts.ReceiptPrinters.TextPrinterReceiptPrinter",
				New("Receipts.TextPrinters.FileTextPrinter", output), New("Receipts.TextFormatters.EscPosTextFormatter"), skin, 0, "it");

			printer.PrintOrderSummaryReceipt(new ReceiptParameters { Shop1 = "Foto Roma" }, element);
			// A kind without a template prints nothing.
			printer.PrintTestReceipt(new ReceiptParameters());

			var text = File.ReadAllText(Directory.GetFiles(output).Single());
			Assert.Equal("\u001dh\u00ff\u001dw\u0003\u001dH\u0002\u001ba\u0001\u001bE\u0001Foto Roma\u001b!\u0000\nRossi Euro\n\u001bi", text);
		}

		[Fact]
		public void TheWiFiPhotoUploadSiteStoresAMultipartUploadAndAnswersWithItsPage()
		{
			_ = TestKiosk.Core;
			string storage = TestRepository.NewFolder();
			var photo = new MemoryStream();
			using (var bitmap = new Bitmap(8, 6))
				bitmap.Save(photo, ImageFormat.Jpeg);

			Serve(new WiFiPhotoUploadWebSite(storage), (client, url) =>
			{
				var upload = new MultipartFormDataContent { { new ByteArrayContent(photo.ToArray()), "files", "my photo.jpg" } };
				var response = client.PostAsync(url, upload).Result;

				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Contains("accept=\"image/*\"", response.Content.ReadAsStringAsync().Result);
				Assert.Equal(photo.ToArray(), File.ReadAllBytes(Path.Combine(storage, "my_photo.jpg")));
				Assert.Equal("OK", client.GetStringAsync(url + "execute_command.htm?command=send_device_info&ip=10.0.0.2").Result);
				Assert.Equal("INVALID COMMAND", client.GetStringAsync(url + "execute_command.htm?command=other").Result);
			});
		}

		[Fact]
		public void TheOrdersConfirmationSiteListsAnOrderAndDeletesIt()
		{
			_ = TestKiosk.Core;
			TestRepository.Connect();
			int oid = NewOrder("Bianchi");

			Serve((WebSite)New("WebSites.OrdersConfirmationWebSite"), (client, url) =>
			{
				Assert.Contains("Oid=\"" + oid + "\"", client.GetStringAsync(url + "orders.xml").Result);
				Assert.Contains("EndUserName=\"Bianchi\"", client.GetStringAsync(url + "orders.xml").Result);

				Assert.Contains("url=/index.htm", client.GetStringAsync(url + "execute_order_command.htm?command=delete_order&order=" + oid).Result);
				Assert.DoesNotContain("Bianchi", client.GetStringAsync(url + "orders.xml").Result);
			});
		}

		[Fact]
		public void TheLocalServerMovesAClientsConfirmedUploadIntoItsOrders()
		{
			var core = TestKiosk.Core;
			var repository = TestRepository.Connect();
			if (core.OrderImporter == null)
				typeof(DiLandAppCoreBase).GetProperty("OrderImporter").SetValue(core, new OrderImporter(() => true), null);
			File.WriteAllText(Path.Combine(repository.IncomingOrdersDirectory.GetChildDirectory("1234.TMP").FullName, "Order.xml"), "<Order/>");

			new ValnoRa.DiLand.WindowsApp.Components.LocalDiLandServer(core).ConfirmOrder("1234.ORD");

			Assert.True(File.Exists(Path.Combine(repository.OrdersDirectory.FullName, "1234.COM", "Order.xml")));
			Assert.False(Directory.Exists(Path.Combine(repository.IncomingOrdersDirectory.FullName, "1234.TMP")));
		}

		[Fact]
		public void AKisPrinterTheServiceCouldNotQueryIsListedInError()
		{
			var printer = ((ValnoRa.DiLand.WindowsApp.Kis.Utils.PrinterDriverPrinterWrapper)new LanleDor.Printer { PrinterName = "DS620", Status = "Printer not responding" }).PrinterDriverPrinter;

			Assert.Equal(ValnoRa.DiLand.Interfaces.PrinterDriverPrinterStatus.StatusError, printer.Status);
			Assert.Equal("Printer not responding", printer.StatusDescription);
		}

		[Fact]
		public void ThePurgeJobsKeepTheLastFilesAndLogFolders()
		{
			string backups = TestRepository.NewFolder(), logs = TestRepository.NewFolder();
			foreach (var name in new[] { "2024-01-01.zip", "2024-01-03.zip", "2024-01-02.zip" })
				File.WriteAllText(Path.Combine(backups, name), name);
			foreach (var name in new[] { "20240101", "20240103", "20240102" })
				File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(logs, name)).FullName, "Log.txt"), name);

			Run(new PurgeFilesJob(backups, 2));
			Run(new PurgeLogsJob(logs, 1));
			// A missing folder is left alone.
			Run(new PurgeFilesJob(Path.Combine(backups, "Missing"), 1));

			Assert.Equal(new[] { "2024-01-02.zip", "2024-01-03.zip" }, Directory.GetFiles(backups).Select(Path.GetFileName).OrderBy(x => x));
			Assert.Equal(new[] { "20240103" }, Directory.GetDirectories(logs).Select(Path.GetFileName));

			Run(new PurgeFilesJob(backups, 0));
			Assert.Empty(Directory.GetFiles(backups));
		}

		[Fact]
		public void DataExportedWithThePasswordIsImportedBackAndNotWithAnother()
		{
			var core = TestKiosk.Core;
			TestRepository.Connect();
			core.SystemSettings.ExportDataPassword = "kiosk";
			// The database settings as the start-up makes them.
			typeof(DiLandAppCoreBase).GetMethod("UpdateDbSettings", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
			var settings = Settings.GetSettings(null);
			settings.AdvertisingMinNoOfPhotos = 7;
			settings.Save();
			var zip = new FileInfoEx(Path.Combine(TestRepository.NewFolder(), "DiLand.zip"));

			// As ExportDataCommand and ImportDataCommand make them.
			Run(new ExportDataJob(zip) { Password = core.SystemSettings.ExportDataPassword });
			settings = Settings.GetSettings(null);
			settings.AdvertisingMinNoOfPhotos = 2;
			settings.Save();
			Assert.NotNull(new ImportDataJob(zip, "other").Execute().ThrownException);
			Run(new ImportDataJob(zip, core.SystemSettings.ExportDataPassword));

			Assert.Equal(7, Settings.GetSettings(null).AdvertisingMinNoOfPhotos);
		}
	}
}
