using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DevExpress.Xpo;
using OfficeOpenXml;
using ValnoRa.Base;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.DataEngines;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The jobs (#20) run on a repository or database in a temp folder.
	/// </summary>
	[Collection("DiLand domain")]
	public class JobsTests
	{
		static JobsTests()
		{
			WpfStandIn.Install();
		}

		private static void UseNewDatabase()
		{
			TestRepository.ReleaseDatabases();
			XpoDefault.DataLayer = new SimpleDataLayer(new SQLiteDataEngine(Path.Combine(TestRepository.NewFolder(), "Database.db")).GetDataStore());
		}

		private static void DrawPhoto(string path, int width, int height)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bitmap = new Bitmap(width, height))
				bitmap.Save(path, ImageFormat.Jpeg);
		}

		private static void Run(ValnoRa.Base.Jobs.Job job)
		{
			var execution = job.Execute();
			Assert.Null(execution.ThrownException);
		}

		[Fact]
		public void ExecuteBackupJobCopiesNewAndChangedFilesOnly()
		{
			string repository = TestRepository.NewFolder(), backup = Path.Combine(TestRepository.NewFolder(), "Backup");
			Directory.CreateDirectory(Path.Combine(repository, "Orders", "1"));
			File.WriteAllText(Path.Combine(repository, "Database.db"), "db1");
			File.WriteAllText(Path.Combine(repository, "Orders", "1", "photo.jpg"), "photo");

			Run(new ExecuteBackupJob(repository, backup));
			Assert.Equal("db1", File.ReadAllText(Path.Combine(backup, "Database.db")));
			Assert.Equal("photo", File.ReadAllText(Path.Combine(backup, "Orders", "1", "photo.jpg")));

			// A file whose time matches is left alone, one whose time differs is copied again.
			var noon = new DateTime(2020, 1, 1, 12, 0, 0);
			File.WriteAllText(Path.Combine(backup, "Orders", "1", "photo.jpg"), "kept");
			File.SetLastWriteTime(Path.Combine(backup, "Orders", "1", "photo.jpg"), noon);
			File.SetLastWriteTime(Path.Combine(repository, "Orders", "1", "photo.jpg"), noon);
			File.WriteAllText(Path.Combine(repository, "Database.db"), "db2");

			Run(new ExecuteBackupJob(repository, backup));
			Assert.Equal("db2", File.ReadAllText(Path.Combine(backup, "Database.db")));
			Assert.Equal("kept", File.ReadAllText(Path.Combine(backup, "Orders", "1", "photo.jpg")));

			// A repository that is gone is logged, not thrown.
			Run(new ExecuteBackupJob(Path.Combine(repository, "missing"), backup));
		}

		[Fact]
		public void PurgeOrdersJobDeletesTheOrdersPastTheirRetention()
		{
			UseNewDatabase();
			using (var uow = new UnitOfWork())
			{
				Func<string, OrderStatus, TimeSpan, Order> add = (name, status, age) => new Order(uow) { EndUserName = name, Status = status, Date = DateTime.Now - age };
				add("trashed", OrderStatus.Trashed, TimeSpan.FromMinutes(1));
				add("draft", OrderStatus.Draft, TimeSpan.FromHours(1));
				add("old draft", OrderStatus.Draft, TimeSpan.FromHours(13));
				add("old completed", OrderStatus.Completed, TimeSpan.FromDays(10));
				add("recent completed", OrderStatus.Completed, TimeSpan.FromDays(2));
				// An envelope not yet sent keeps its order.
				new OrderEnvelope(uow) { Order = add("unsent completed", OrderStatus.Completed, TimeSpan.FromDays(10)) };
				add("solnovex completed", OrderStatus.Completed, TimeSpan.FromDays(10)).FromSolnovex = true;
				uow.CommitChanges();
			}

			// TimeSpan.MaxValue keeps the completed Solnovex orders.
			Run(new PurgeOrdersJob(TimeSpan.FromDays(5), TimeSpan.MaxValue));

			using (var uow = new UnitOfWork())
			{
				Assert.Equal(new[] { "draft", "recent completed", "solnovex completed", "unsent completed" },
					new XPCollection<Order>(uow).Select(x => x.EndUserName).OrderBy(x => x).ToArray());
			}
		}

		[Fact]
		public void AutoExportStatsJobWritesAWorkbookPerDayWithThatDaysRecords()
		{
			UseNewDatabase();
			DateTime yesterday = DateTime.Today.AddDays(-1), threeDaysAgo = DateTime.Today.AddDays(-3);
			using (var uow = new UnitOfWork())
			{
				new Stats(uow) { Product = "10x15", Quantity = 3, RegisteredOn = yesterday.AddHours(12) };
				new Stats(uow) { Product = "13x18", Quantity = 1, RegisteredOn = threeDaysAgo.AddHours(9) };
				uow.CommitChanges();
			}
			string folder = TestRepository.NewFolder();
			// A workbook already there is not written again.
			Directory.CreateDirectory(Path.Combine(folder, "Daily"));
			string existing = Path.Combine(folder, "Daily", "Statistics_Shop_" + DateTime.Today.AddDays(-2).ToString("yyyyMMdd") + ".xlsx");
			File.WriteAllText(existing, "kept");

			Run(new AutoExportStatsJob("Shop", new DirectoryInfoEx(folder), true, false, false));

			Assert.Equal(7, Directory.GetFiles(Path.Combine(folder, "Daily"), "*.xlsx").Length);
			Assert.Equal("kept", File.ReadAllText(existing));
			Func<DateTime, string[]> products = day =>
			{
				using (var package = new ExcelPackage(new FileInfo(Path.Combine(folder, "Daily", "Statistics_Shop_" + day.ToString("yyyyMMdd") + ".xlsx"))))
				{
					var sheet = package.Workbook.Worksheets["Stats"];
					int column = Enumerable.Range(1, sheet.Dimension.End.Column).Single(c => (string)sheet.Cells[1, c].Value == "Product");
					return Enumerable.Range(2, sheet.Dimension.End.Row - 1).Select(r => (string)sheet.Cells[r, column].Value).ToArray();
				}
			};
			Assert.Equal(new[] { "10x15" }, products(yesterday));
			Assert.Equal(new[] { "13x18" }, products(threeDaysAgo));
			Assert.Empty(products(DateTime.Today.AddDays(-4)));
		}

		[Fact]
		public void AutoExportStatsJobWritesAWorkbookPerDayWhenTheMachineNameHasADot()
		{
			UseNewDatabase();
			string folder = TestRepository.NewFolder();

			Run(new AutoExportStatsJob("Shop.1", new DirectoryInfoEx(folder), true, false, false));

			Assert.Equal(7, Directory.GetFiles(Path.Combine(folder, "Daily"), "*.xlsx").Length);
			Assert.True(File.Exists(Path.Combine(folder, "Daily", "Statistics_Shop.1_" + DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + ".xlsx")));
		}

		[Fact]
		public void FullExportThenImportBringsBackTheDataAndTheFiles()
		{
			string folder = TestRepository.NewFolder(), zip = Path.Combine(TestRepository.NewFolder(), "Full.zip");
			var repository = TestRepository.Connect(folder);
			string allUsersData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AllUsersData");
			Directory.CreateDirectory(allUsersData);
			File.WriteAllText(Path.Combine(allUsersData, "Jobs.ini"), "exported");
			File.WriteAllText(repository.ImagesDirectory.GetChildFile("logo.png").FullName, "logo");
			using (var uow = new UnitOfWork())
			{
				new Order(uow) { EndUserName = "Kept" };
				uow.CommitChanges();
			}

			Run(new FullExportDataJob(new FileInfoEx(zip)));

			using (var uow = new UnitOfWork())
			{
				new Order(uow) { EndUserName = "Later" };
				uow.CommitChanges();
			}
			File.Delete(repository.ImagesDirectory.GetChildFile("logo.png").FullName);
			File.WriteAllText(Path.Combine(allUsersData, "Jobs.ini"), "changed");
			repository.Disconnect();

			Run(new FullImportDataJob(new FileInfoEx(zip)));
			// The database comes back as Database.db.restore, which the next start puts in place.
			TestRepository.Connect(folder);
			using (var uow = new UnitOfWork())
				Assert.Equal(new[] { "Kept" }, new XPCollection<Order>(uow).Select(x => x.EndUserName));
			Assert.Equal("logo", File.ReadAllText(DiLandRepository.Current.ImagesDirectory.GetChildFile("logo.png").FullName));
			Assert.Equal("exported", File.ReadAllText(Path.Combine(allUsersData, "Jobs.ini")));
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void OrderImporterImportsADownloadedWebOrderButNotAnUploadInProgress()
		{
			var incoming = TestRepository.Connect().IncomingOrdersDirectory.FullName;
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			using (var uow = new UnitOfWork())
			{
				new PrintProduct(uow) { Name = "10x15" };
				uow.CommitChanges();
			}
			// A web order as DownloadOrdersJob leaves it once complete, and a client's upload still in progress.
			foreach (var name in new[] { "Web7.COM", "Client8.TMP" })
			{
				DrawPhoto(Path.Combine(incoming, name, "a.jpg"), 30, 20);
				new XElement("Order", new XAttribute("Number", name), new XAttribute("OrderSource", "DiLand"), new XAttribute("ExternalOrderNumber", name),
					new XElement("Line", new XAttribute("Product", "10x15"), new XElement("Page", new XAttribute("FileName", "a.jpg")))).Save(Path.Combine(incoming, name, "Order.xml"));
			}
			var importer = new OrderImporter(() => false);
			var imported = new ManualResetEvent(false);
			var webOrderId = Guid.Empty;
			importer.DiLandWebOrderImported += (sender, e) => { webOrderId = e.Parameter; imported.Set(); };
			importer.Start();

			importer.WakeUp();

			Assert.True(imported.WaitOne(20000));
			Thread.Sleep(200);
			importer.Stop();
			using (var uow = new UnitOfWork())
			{
				Assert.Equal("Web7.COM", DomainHelper.FindByReplicationId<Order>(uow, webOrderId.ToString()).ExternalOrderNumber);
				Assert.Equal(1, new XPCollection<Order>(uow).Count);
			}
			// The downloaded folder keeps its name, so the downloader still sees it as downloaded.
			Assert.True(File.Exists(Path.Combine(incoming, "Web7.COM", "Imported.txt")));
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void OrderImporterImportsTheOrderAClientSentThroughItsDiLandProfileAndQueuesItForTheServersProfile()
		{
			string sent;
			TestRepository.Connect();
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			using (var uow = new UnitOfWork())
			{
				var profile = new DiLandOutputProfile(uow);
				var envelope = OutputProfilesTests.CreateEnvelope(uow, profile, new DiLandOutputProfileChannel(uow));
				var photo = envelope.Order.Lines.Single().Images.Single();
				photo.Quantity = 3;
				photo.CropWidth = 50;
				OutputProfilesTests.Export(envelope);
				sent = profile.OrdersDirectory.GetDirectories().Single().FullName;
			}
			// The server, with the product of the line's alias: ConfirmOrder moves the uploaded folder into its orders as .COM.
			string server = TestRepository.NewFolder(), output = Path.Combine(server, "Out");
			var orders = TestRepository.Connect(server).OrdersDirectory.FullName;
			Directory.CreateDirectory(orders);
			Directory.Move(sent, Path.Combine(orders, Path.GetFileName(sent)));
			using (var uow = new UnitOfWork())
			{
				// Its PDF profile processes the orders it imports.
				var profile = new PdfDocumentOutputProfile(uow) { Destination = output, AutoProcessOnImport = true };
				new PrintProduct(uow) { Name = "Prints", DefaultOutputProfileChannel = new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { Name = "10x15", OutputProfile = profile } };
				uow.CommitChanges();
			}
			var importer = new OrderImporter(() => false);
			var imported = new ManualResetEvent(false);
			importer.OrdersImported += (sender, e) => imported.Set();
			importer.Start();

			importer.WakeUp();

			Assert.True(imported.WaitOne(20000));
			importer.Stop();
			using (var uow = new UnitOfWork())
			{
				var line = new XPCollection<Order>(uow).Single().Lines.Single();
				Assert.Equal(new object[] { "Mario Rossi", "Prints", 2, PaperType.Glossy }, new object[] { line.Order.EndUserName, line.Product.Name, line.Quantity, line.PaperType });
				var photo = line.Images.Single();
				Assert.Equal(new[] { 3, 50 }, new[] { photo.Quantity, photo.CropWidth });
				Assert.True(photo.GetOriginalImageFile().Exists);
				Assert.True(line.Order.IsProcessed);
			}
			Assert.Single(Directory.GetDirectories(orders, "*.OLD"));

			// The core's OrdersImported handler wakes the order processor, which queues the envelope for its profile's job.
			new OrderProcessor().WakeUp();

			using (var uow = new UnitOfWork())
			{
				Assert.Equal(OrderEnvelopeStatus.Queued, new XPCollection<OrderEnvelope>(uow).Single().Status);
			}
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void ExportProductPricesJobWritesEachProductWithItsPrices()
		{
			TestRepository.Connect();
			using (var uow = new UnitOfWork())
			{
				new ShippingMethod(uow) { Name = "Courier" };
				new PrintProduct(uow) { Name = "10x15", ProductCode = "P10" }.SetPrice(Settings.GetSettings(uow).DefaultPriceList, 1.25m, 0, PhotoSource.EndUserPhotos, false);
				uow.CommitChanges();
			}
			string file = Path.Combine(TestRepository.NewFolder(), "Prices.txt");

			Run(new ExportProductPricesJob(new FileInfoEx(file)));

			var root = XElement.Load(file);
			Assert.Equal("Courier", (string)root.Element("ShippingMethodsReferences").Element("ShippingMethodReference").Attribute("Name"));
			var product = root.Element("Products").Elements("Product").Single(x => (string)x.Attribute("ProductCode") == "P10");
			Assert.Equal("10x15", (string)product.Attribute("Name"));
			Assert.Contains(product.Descendants().Attributes(), x => x.Value == "1.25");
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void ScanWatchFoldersJobImportsTheWatchedPhotosIntoTheCurrentEvent()
		{
			string folder = TestRepository.NewFolder(), watched = Path.Combine(folder, "Watched"), copyOfA = Path.Combine(folder, "a.jpg");
			TestRepository.Connect(folder);
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			DrawPhoto(Path.Combine(watched, "a.jpg"), 60, 40);
			DrawPhoto(Path.Combine(watched, "Day2", "b.jpg"), 40, 60);
			File.Copy(Path.Combine(watched, "a.jpg"), copyOfA);
			using (var uow = new UnitOfWork())
			{
				// The photos are cropped to the proportions of the product's channel.
				var channel = new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { Name = "10x15" };
				var product = new PrintProduct(uow) { Name = "10x15", DefaultOutputProfileChannel = channel };
				Settings.GetSettings(uow).CurrentEvent = new Event(uow) { Name = "Wedding", DefaultProductForHorizontalPhotos = product, DefaultProductForVerticalPhotos = product };
				new WatchFolder(uow) { Directory = watched, Group = "Cam1", DeletePhotosAfterAcquisition = true };
				// A folder that is not there is passed over.
				new WatchFolder(uow) { Directory = Path.Combine(folder, "Missing") };
				uow.CommitChanges();
			}
			Func<string[]> photos = () =>
			{
				using (var uow = new UnitOfWork())
					return new XPCollection<EventPhoto>(uow).Where(x => x.Event.Name == "Wedding" && x.Group == "Cam1").Select(x => x.OriginalFileName + " " + x.Width + "x" + x.Height).OrderBy(x => x).ToArray();
			};

			var execution = new ScanWatchFoldersJob().Execute();

			Assert.Null(execution.ThrownException);
			Assert.Single(execution.CastJobResult<MultiPhotoAcquisitionKeysJobResult>().PhotoAcquisitionKeys);
			Assert.Equal(new[] { "a.jpg 60x40", "b.jpg 40x60" }, photos());
			Assert.Empty(Directory.GetFiles(watched, "*.jpg", SearchOption.AllDirectories));

			// Kept after acquisition, a folder imports only the photos it has not imported yet.
			using (var uow = new UnitOfWork())
			{
				new XPCollection<WatchFolder>(uow).First(x => x.Directory == watched).DeletePhotosAfterAcquisition = false;
				uow.CommitChanges();
			}
			File.Copy(copyOfA, Path.Combine(watched, "a.jpg"));
			DrawPhoto(Path.Combine(watched, "c.jpg"), 20, 20);
			Run(new ScanWatchFoldersJob());
			Assert.Equal(new[] { "a.jpg 60x40", "b.jpg 40x60", "c.jpg 20x20" }, photos());
			Assert.True(File.Exists(Path.Combine(watched, "c.jpg")));
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void ScanWatchFoldersJobDeletesOnlyThePhotosItImported()
		{
			string folder = TestRepository.NewFolder(), watched = Path.Combine(folder, "Watched");
			TestRepository.Connect(folder);
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			DrawPhoto(Path.Combine(watched, "a.jpg"), 60, 40);
			// Not an image: its import fails.
			File.WriteAllText(Path.Combine(watched, "broken.jpg"), "not a photo");
			using (var uow = new UnitOfWork())
			{
				var product = new PrintProduct(uow) { Name = "10x15", DefaultOutputProfileChannel = new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { Name = "10x15" } };
				Settings.GetSettings(uow).CurrentEvent = new Event(uow) { Name = "Party", DefaultProductForHorizontalPhotos = product, DefaultProductForVerticalPhotos = product };
				new WatchFolder(uow) { Directory = watched, DeletePhotosAfterAcquisition = true };
				uow.CommitChanges();
			}

			Run(new ScanWatchFoldersJob());

			using (var uow = new UnitOfWork())
				Assert.Equal(new[] { "a.jpg" }, new XPCollection<EventPhoto>(uow).Where(x => x.Event != null && x.Event.Name == "Party").Select(x => x.OriginalFileName).ToArray());
			Assert.Equal(new[] { "broken.jpg" }, Directory.GetFiles(watched).Select(Path.GetFileName).ToArray());
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void ThePassportPhotoDocumentsTakeTheFilesMeasuresInMillimetres()
		{
			UseNewDatabase();
			string file = Path.Combine(TestRepository.NewFolder(), "PassportPhotos.xml");
			File.WriteAllText(file, "<PassportPhotos><Document Country=\"Italy\" Document=\"Passport\" Width=\"35\" Height=\"45\" FaceHeight=\"32\" /></PassportPhotos>");
			Run(new UpdateInternationalPassportPhotoDocumentsJob(file));
			var document = new XPCollection<InternationalPassportPhotoDocument>(new UnitOfWork()).Single();
			Assert.Equal(new[] { 35.0, 45.0, 32.0 }, new[] { document.WidthInMm, document.HeightInMm, document.FaceHeightInMm }.Select(x => Math.Round(x, 1)));
		}
	}
}
