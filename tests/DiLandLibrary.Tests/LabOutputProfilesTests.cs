using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using iTextSharp.text.pdf;
using ValnoRa.DiLand.Interfaces.Simulators;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.ServicePhoto;
using ValnoRa.DiLand.Library.Domain.Products;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// Exports of the PDF, folder (Service Photo), lab-server (PMILab) and printer-driver profiles.
	/// Composing a page renders WPF, which Mono cannot load: each page gets its composed image
	/// drawn here, where OrderPage.Compose finds it.
	/// </summary>
	[Collection("DiLand domain")]
	public class LabOutputProfilesTests
	{
		private readonly string root = TestRepository.NewFolder();

		static LabOutputProfilesTests()
		{
			WpfStandIn.Install();
		}

		public LabOutputProfilesTests()
		{
			// In a method of its own: Mono loads the types a method names when it compiles it,
			// and the stand-ins are only there once the static constructor has run.
			OutputProfilesTests.Connect(root);
		}

		/// <summary>An order of one glossy line of two composed 600x900 pages, in an envelope of the profile.</summary>
		private OrderEnvelope CreateEnvelope(UnitOfWork uow, OutputProfile profile, OutputProfileChannel channel)
		{
			channel.OutputProfile = profile;
			var order = new Order(uow) { EndUserName = "Mario Rossi", PriceList = Settings.GetSettings(uow).DefaultPriceList };
			var line = new OrderLine(uow) { Order = order, Product = new PrintProduct(uow) { Name = "Prints" }, OutputProfileChannel = channel, Quantity = 2 };
			order.Process();
			// Set after pricing, which names the paper through the translations the kiosk loads.
			line.PaperType = PaperType.Glossy;
			uow.CommitChanges();
			for (var i = 1; i <= 2; i++)
			{
				var page = new OrderPage(uow) { OrderLine = line, Position = i, Quantity = 1, FileName = "p" + i + ".jpg" };
				uow.CommitChanges();
				using (var bitmap = new Bitmap(600, 900))
				using (var graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.Blue);
					bitmap.Save(page.ComposedFile.FullName, ImageFormat.Jpeg);
				}
			}
			return order.Envelopes.Single();
		}

		[Fact]
		public void PdfDocumentProfileWritesOnePdfPagePerOrderPageAtThePrintSize()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new PdfDocumentOutputProfile(uow) { Destination = Path.Combine(root, "Out") };
				var envelope = CreateEnvelope(uow, profile, new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { Name = "10x15" });

				OutputProfilesTests.Export(envelope);

				var pdf = Directory.GetFiles(Path.Combine(profile.Destination, DateTime.Today.ToString("yyyy-MM-dd")), "*.pdf", SearchOption.AllDirectories).Single();
				Assert.Equal("Ln1_Prints_Qty2.pdf", Path.GetFileName(pdf));
				var reader = new PdfReader(pdf);
				Assert.Equal(2, reader.NumberOfPages);
				// 600x900 px printed on 100x150 mm: 283.5x425.2 points.
				Assert.InRange(reader.GetPageSize(2).Width, 283f, 284f);
				Assert.InRange(reader.GetPageSize(2).Height, 425f, 426f);
			}
		}

		[Theory]
		[InlineData(false, new[] { "Ln1_Prints 10.2x15_Qty2.pdf" })]
		[InlineData(true, new[] { "Ln1_Pg01_Prints 10.2x15_Qty1.pdf", "Ln1_Pg02_Prints 10.2x15_Qty1.pdf" })]
		public void PdfDocumentProfileKeepsTheQuantityInTheNameWhenTheProductNameHasADot(bool oneFilePerPage, string[] names)
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new PdfDocumentOutputProfile(uow) { Destination = Path.Combine(root, "Out"), OneFilePerPage = oneFilePerPage };
				var envelope = CreateEnvelope(uow, profile, new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { Name = "10x15" });
				envelope.Order.Lines.Single().Product.Name = "Prints 10.2x15";

				OutputProfilesTests.Export(envelope);

				var pdfs = Directory.GetFiles(Path.Combine(profile.Destination, DateTime.Today.ToString("yyyy-MM-dd")), "*.pdf", SearchOption.AllDirectories);
				Assert.Equal(names, pdfs.Select(Path.GetFileName).OrderBy(x => x));
			}
		}

		[Fact]
		public void ServicePhotoProfileWritesThePagesInTheChannelFolderOfTheOrder()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new ServicePhotoOutputProfile(uow) { Destination = Path.Combine(root, "Out") };
				var envelope = CreateEnvelope(uow, profile, new ServicePhotoOutputProfileChannel(uow, 150, 100) { Name = "10x15" });

				OutputProfilesTests.Export(envelope);

				var folder = Path.Combine(profile.Destination, envelope.Number + "-" + envelope.Order.PurgedEndUserName, "10x15");
				Assert.Equal(new[] { "000001.jpg", "000002.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
			}
		}

		[Fact]
		public void PMILabProfilePreparesTheServerOrderWithItsCxmlAndFiles()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new PMILabOutputProfile(uow) { ShopCode = "S7" };
				var envelope = CreateEnvelope(uow, profile, new PMILabOutputProfileChannel(uow) { Name = "10x15", Pcode = "P1015" });

				OutputProfilesTests.Export(envelope);

				var transferOrder = new XPCollection<TransferOrder>(uow).Single();
				var package = transferOrder.Directory.GetDirectories().Single();
				var item = XDocument.Load(package.GetChildFile("cXML.xml").FullName).Descendants("ItemOut").Single();
				Assert.Equal("P1015", (string)item.Element("ItemID").Element("SupplierPartID"));
				var urls = item.Descendants("URL").Select(x => Path.GetFileName((string)x)).ToList();
				Assert.Equal(2, urls.Count);
				Assert.All(urls, x => Assert.True(package.GetChildFile(x).Exists));
			}
		}

		[Fact]
		public void PrinterDriverProfileQueuesThePagesOnThePrinterThatHasTheFormat()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new PrinterDriverOutputProfile(uow, "Simulator", typeof(SimulatorPrinterDriver));
				var envelope = CreateEnvelope(uow, profile, profile.Channels.Single(x => x.Name == "10x15"));

				OutputProfilesTests.Export(envelope);
				uow.CommitChanges();

				var document = new XPCollection<PrinterQueueDocument>(uow).Single();
				Assert.Equal("PRINTER_0", document.SerialNumber);
				Assert.Equal(2, document.Pages.Count);
			}
		}

		[Fact]
		public void PrinterDriverChannelFormatTakesTheSizeOfTheFormatWithThatId()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new PrinterDriverOutputProfile(uow, "Ids", typeof(IdFormatsDriver));
				var channel = (PrinterDriverOutputProfileChannel)profile.Channels.Single(x => x.Name == "10x15");

				channel.Format = "F_1520";

				Assert.Equal(150, channel.HeightInMm);
			}
		}

		/// <summary>A driver whose formats have ids other than their names.</summary>
		public class IdFormatsDriver : SimulatorPrinterDriver
		{
			public override System.Collections.Generic.ICollection<ValnoRa.DiLand.Interfaces.PrinterDriverFormat> GetFormats()
			{
				return GetPrinters().Single().Formats;
			}
		}
	}
}
