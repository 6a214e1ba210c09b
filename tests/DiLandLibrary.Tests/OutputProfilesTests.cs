using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Xpo;
using iTextSharp.text.pdf;
using ValnoRa.Base;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.CalmelioBooks;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DalvoVik;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLandStudioV1;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DLogicPrintrlab;
using ValnoRa.DiLand.Library.Domain.Products;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// Exports of an order envelope by the DiLand, DiLand Studio, DLogic Printrlab, DalvoVik,
	/// Calmelio and Calmelio books profiles (the Alvovex, Citizen and Epson SureLab ones print on
	/// devices). The jobs run their ProcessOrderEnvelope step, as OnExecute around it calls WPF's
	/// Application; composing a page renders WPF, which Mono cannot load, so each page gets its
	/// composed image drawn here, where OrderPage.Compose finds it.
	/// </summary>
	[Collection("DiLand domain")]
	public class OutputProfilesTests
	{
		private readonly string root = TestRepository.NewFolder();

		static OutputProfilesTests()
		{
			WpfStandIn.Install();
		}

		public OutputProfilesTests()
		{
			// In a method of its own, compiled once the stand-ins are there.
			Connect(root);
		}

		/// <summary>A repository in the folder (also for LabOutputProfilesTests).</summary>
		internal static void Connect(string root)
		{
			TestRepository.Connect(root);
			// The program reads image sizes through this service.
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
		}

		private static void Draw(string file, Color color)
		{
			using (var bitmap = new Bitmap(60, 40))
			using (var graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(color);
				bitmap.Save(file, ImageFormat.Jpeg);
			}
		}

		/// <summary>An order of one glossy line (prints unless told) with one photo and its composed pages, put in an envelope of the profile (also for JobsTests).</summary>
		internal static OrderEnvelope CreateEnvelope(UnitOfWork uow, OutputProfile profile, OutputProfileChannel channel, Product product = null, int pages = 1)
		{
			channel.Name = "10x15";
			channel.OutputProfile = profile;
			var order = new Order(uow) { EndUserName = "Mario Rossi", PriceList = Settings.GetSettings(uow).DefaultPriceList };
			var line = new OrderLine(uow) { Order = order, Product = product ?? new PrintProduct(uow) { Name = "Prints" }, OutputProfileChannel = channel, Quantity = 2, PaperType = PaperType.Glossy };
			new OrderImageOrderLineImage(uow) { OrderLine = line, FileName = "photo1.jpg", OriginalFileName = "photo1.jpg" };
			Draw(order.FullImagesDirectory.GetChildFile("photo1.jpg").FullName, Color.Red);
			for (var i = 1; i <= pages; i++)
				new OrderPage(uow) { OrderLine = line, Position = i, Quantity = 2, FileName = "photo" + i + ".jpg" };
			order.Process();
			uow.CommitChanges();
			foreach (var page in line.Pages)
				Draw(page.ComposedFile.FullName, Color.Blue);
			return order.Envelopes.Single();
		}

		internal static void Export(OrderEnvelope envelope)
		{
			var job = envelope.OutputProfile.GetProcessJob(envelope.Oid);
			typeof(ProcessOrderEnvelopeJob).GetMethod("ProcessOrderEnvelope", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(job, new object[] { envelope });
		}

		private static XElement OrderXml(string destination)
		{
			return XDocument.Load(Path.Combine(Directory.GetDirectories(destination, "*.COM").Single(), "Order.xml")).Root;
		}

		[Fact]
		public void DiLandProfileWritesTheOrderFolderWithOrderXmlAndThePhotos()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new DiLandOutputProfile(uow);
				var envelope = CreateEnvelope(uow, profile, new DiLandOutputProfileChannel(uow));

				Export(envelope);

				var folder = profile.OrdersDirectory.GetDirectories().Single();
				Assert.EndsWith(".COM", folder.Name);
				Assert.True(folder.GetChildFile("photo1.jpg").Exists);
				var order = OrderXml(profile.OrdersDirectory.FullName);
				Assert.Equal(envelope.Number, (string)order.Attribute("Number"));
				Assert.Equal("Mario Rossi", (string)order.Attribute("EndUserName"));
				Assert.Equal("Prints", (string)order.Element("Lines").Elements().Single().Attribute("Sys_Product_Alias"));
				Assert.Contains(envelope.Order.FullImagesDirectory.GetChildFile("photo1.jpg").FullName, File.ReadAllLines(folder.GetChildFile("Files.txt").FullName));
			}
		}

		[Fact]
		public void DiLandStudioV1ProfileWritesThePagesAndTheirOrderXml()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new DiLandStudioV1OutputProfile(uow) { Destination = Path.Combine(root, "Out"), ShopCode = "0042" };
				var envelope = CreateEnvelope(uow, profile, new DiLandStudioV1OutputProfileChannel(uow) { GlossyChannel = "G10x15" });

				Export(envelope);

				var order = OrderXml(profile.Destination);
				Assert.Equal("0042", (string)order.Element("ShopCode"));
				Assert.Equal(envelope.Number, (string)order.Element("OrderNumber"));
				var line = order.Element("OrderLine");
				Assert.Equal("G10x15", (string)line.Element("Product"));
				Assert.Equal("2", (string)line.Element("Quantity"));
				Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(profile.Destination).Single(), (string)line.Element("FileName"))));
			}
		}

		[Fact]
		public void DLogicPrintrlabProfileWritesThePagesUnderTheirLineInOrderXml()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new DLogicPrintrlabOutputProfile(uow) { Destination = Path.Combine(root, "Out") };
				var envelope = CreateEnvelope(uow, profile, new DLogicPrintrlabOutputProfileChannel(uow) { Format = "P10x15" });

				Export(envelope);

				var order = OrderXml(profile.Destination);
				Assert.Equal(envelope.Number, (string)order.Attribute("Number"));
				var line = order.Element("Line");
				Assert.Equal("P10x15", (string)line.Attribute("Format"));
				Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(profile.Destination).Single(), (string)line.Element("Page").Attribute("FileName"))));
			}
		}

		[Fact]
		public void DalvoVikProfileCopiesEachPageIntoTheFoldersOfItsTemplates()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new DalvoVikOutputProfile(uow) { Destination = Path.Combine(root, "Out"), DirectoryTemplate = @"%order%-%enduser%\%finish%", DuplicateForQuantity = true };
				var envelope = CreateEnvelope(uow, profile, new DalvoVikOutputProfileChannel(uow));

				Export(envelope);

				var folder = Path.Combine(profile.Destination, envelope.Number + "-" + envelope.Order.PurgedEndUserName, "Glossy");
				// One copy of the page per print, each named from FileNameTemplate.
				Assert.Equal(2, Directory.GetFiles(folder, "1-photo1*.jpg").Length);
			}
		}

		[Fact]
		public void CalmelioProfileWritesTheTransferOrderWithOrderXmlAndNumberedPages()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new CalmelioOutputProfile(uow) { Number = "123" };
				var envelope = CreateEnvelope(uow, profile, new CalmelioOutputProfileChannel(uow, "10x15", 100, 150));

				Export(envelope);

				var transferOrder = new XPCollection<TransferOrder>(uow).Single();
				var folder = transferOrder.Directory.GetDirectories().Single();
				var order = XDocument.Load(folder.GetChildFile("order.xml").FullName).Root;
				Assert.Equal(envelope.Number, (string)order.Element("order_info").Element("order_number"));
				var detail = order.Element("order_details").Element("detail");
				Assert.Equal("Lucida", (string)detail.Element("paper"));
				var file = detail.Element("file_list").Element("file");
				Assert.Equal("001_" + envelope.Number + ".jpg", (string)file.Element("name"));
				Assert.True(folder.GetChildFile((string)file.Element("name")).Exists);
			}
		}

		[Fact]
		public void CalmelioBooksProfileWritesTheBookAsOnePdfWithItsOrderXml()
		{
			using (var uow = new UnitOfWork())
			{
				var profile = new CalmelioBooksOutputProfile(uow);
				var channel = new CalmelioBooksOutputProfileChannel(uow, "Book A4", "B-A4", 297, 210);
				var envelope = CreateEnvelope(uow, profile, channel, new QuickBookProduct(uow) { Name = "Book" }, 2);

				Export(envelope);

				var folder = new XPCollection<TransferOrder>(uow).Single().Directory.GetChildDirectory(envelope.Number);
				// The cover whole, then each double page cut in two.
				Assert.Equal(3, new PdfReader(folder.GetChildFile("File_001.pdf").FullName).NumberOfPages);
				var order = XDocument.Load(folder.GetChildFile("order.xml").FullName).Root;
				Assert.Equal(envelope.Number, (string)order.Attribute("id"));
				var article = order.Descendants().Single(x => x.Name.LocalName == "article");
				Assert.Equal("B-A4", (string)article.Attribute("productId"));
				Assert.Equal("2", (string)article.Elements().First().Attribute("pages"));
			}
		}
	}
}
