using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Services.SymmetricEncryption;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using Xunit;

namespace WindowsApp046.Tests
{
	/// <summary>
	/// The shipped receipt templates and the e-mail photo source's encryption (#39), on the core of
	/// tests/Shared/TestKiosk.cs.
	/// </summary>
	[Collection("Kiosk core")]
	public class ReceiptAndEncryptionTests
	{
		static ReceiptAndEncryptionTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void AThermalPrinterReceivesTheUnlockCodeReceiptFromTheShippedTemplate()
		{
			var core = TestKiosk.Core;
			TestRepository.Connect();
			string element;
			using (var uow = new UnitOfWork())
				element = new Order(uow) { EndUserName = "Rossi", UnlockCode = "4711", Barcode = "123456789012" }.ToReceiptElement("en");
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var received = Task.Run(() =>
			{
				using (var client = listener.AcceptTcpClient())
				using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
					return reader.ReadToEnd();
			});
			var settings = new FullReceiptPrinter(string.Empty) { ReceiptPrinter = "80 Thermal Printer", ReceiptNetworkPrinterHost = "127.0.0.1", ReceiptNetworkPrinterPort = ((IPEndPoint)listener.LocalEndpoint).Port };
			var printer = (IReceiptPrinter)typeof(DiLandAppCoreBase).GetMethod("CreateReceiptPrinter", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(FullReceiptPrinter) }, null).Invoke(core, new object[] { settings });

			printer.PrintOrderProcessUnlockCodeReceipt(new ReceiptParameters { Shop1 = "Foto Roma" }, element, 12.5m);

			Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
			listener.Stop();
			foreach (var value in new[] { "Foto Roma", "Customer: Rossi", "Total: " + 12.5m.ToString("N2"), "\u001bE\u00014711", "\u001dk\u0002123456789012\0", "\u001bm" })
				Assert.Contains(value, received.Result);
		}

		[Fact]
		public void AStoredReceiptPrinterSettingReadsBackItsWindowsPrinterType()
		{
			var stored = new FullReceiptPrinter(string.Empty) { ReceiptPrinter = "TM-T88", ReceiptWindowsPrinterType = ReceiptWindowsPrinterType.GdiPlus }.ToString();

			var read = new FullReceiptPrinter(stored);

			Assert.Equal("TM-T88", read.ReceiptPrinter);
			Assert.Equal(ReceiptWindowsPrinterType.GdiPlus, read.ReceiptWindowsPrinterType);
		}

		[Fact]
		public void TheTicketChannelsReceiptPrinterFindsItsGridLayoutsWithTheElementsItFills()
		{
			// A QuickLab with a DS620 prints its receipts on the ticket product's channel.
			var core = TestKiosk.Core;
			TestRepository.Connect();
			Action<bool> quickLab = on =>
			{
				core.SystemSettings.IsIxvonoQuickLab = on;
				using (var uow = new UnitOfWork())
				{
					Settings.GetSettings(uow).TicketProduct.DefaultOutputProfileChannel = on ? new CitizenOutputProfileChannel(uow) : null;
					uow.CommitChanges();
				}
			};
			quickLab(true);
			object printer;
			try
			{
				printer = typeof(DiLandAppCoreBase).GetMethod("CreateReceiptPrinter", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(FullReceiptPrinter) }, null).Invoke(core, new object[] { new FullReceiptPrinter(string.Empty) { ReceiptPrinter = "DS620" } });
			}
			finally
			{
				quickLab(false);
			}

			var folder = (DirectoryInfoEx)printer.GetType().GetField("receiptsDirectory", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(printer);
			Assert.Equal("Grid", XDocument.Load(folder.GetChildFile("Test.xaml").FullName).Root.Name.LocalName);
			var generic = XDocument.Load(folder.GetChildFile("Generic.xaml").FullName).Root;
			Assert.Equal("Grid", generic.Name.LocalName);
			var names = generic.Descendants().Select(x => (string)x.Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Name")).ToList();
			Assert.Subset(new HashSet<string>(names), new HashSet<string> { "PART_ReceiptParameters", "PART_Grid", "PART_Details", "PART_Totals", "PART_ProductEanCodes", "QRCodeImage", "BarcodeImage",
				"LogoImage", "Footer", "UnlockByBarcodeContainer", "UnlockByCodeContainer", "UnlockCode", "SumUpTransactionCodeContainer", "SumUpTransactionCode" });
		}

		[Fact]
		public void TheReceiptsQRCodeKeepsAnAmountOfAThousandInOneField()
		{
			var helper = typeof(DiLandAppCoreBase).Assembly.GetType("ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters.ReceiptPrinterHelper");
			var data = helper.GetMethod("GetQRCodeDataFromOrderReceiptElement").Invoke(null, new object[] { "<Order Price='1234.5'><Envelope><Line Category='Prints' Quantity='2' VatAmount='0.5' Price='1234.5'/></Envelope></Order>" });
			Assert.Equal("Prints,2,0.50,1234.50,,1234.50", data);
		}

		[Fact]
		public void AStoredEmailPhotoReadsBackByteForByteWithItsKeyOnly()
		{
			string storage = TestRepository.NewFolder(), destination = TestRepository.NewFolder();
			var photo = new byte[1000];
			new Random(39).NextBytes(photo);
			var manager = new EmailPhotoSourceManager(storage, new AesSymmetricEncryptionService());

			manager.StoreAttachments("mail-1", "secret", new Dictionary<string, byte[]> { { "photo.jpg", photo } });

			Assert.NotEqual(photo, File.ReadAllBytes(Directory.GetFiles(Directory.GetDirectories(storage)[0], "*-*")[0]));
			manager.ExtractAttachmentsTo("mail-1", "secret", destination);
			Assert.Equal(photo, File.ReadAllBytes(Path.Combine(destination, "photo.jpg")));
			Assert.ThrowsAny<Exception>(() => manager.ExtractAttachmentsTo("mail-1", "other", TestRepository.NewFolder()));
		}
	}
}
