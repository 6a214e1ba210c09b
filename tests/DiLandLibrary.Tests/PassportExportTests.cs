using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The passport photo the jobs export from an order: the photo as kept in the order, cut to
	/// the face crop chosen for it.
	/// </summary>
	[Collection("DiLand domain")]
	public class PassportExportTests
	{
		static PassportExportTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void ArchiveOnUsbJobExportsThePassportPhotoCutToItsCropBesideTheWholeOriginal()
		{
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			TestRepository.Connect(TestRepository.NewFolder());
			string destination = TestRepository.NewFolder();
			object key;
			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow) { Number = DomainHelper.GenerateNewOrderNumber(), PriceList = Settings.GetSettings(uow).DefaultPriceList };
				var line = new OrderLine(uow) { Order = order, Product = new PrintProduct(uow) { Name = "Passport" }, Quantity = 1 };
				// The order keeps the whole photo; the crop chosen for it (the face) is kept beside it.
				new OrderImageOrderLineImage(uow) { OrderLine = line, FileName = "face.jpg", OriginalFileName = "face.jpg", Width = 300, Height = 400, ApplyCrop = true, CropX = 50, CropY = 100, CropWidth = 140, CropHeight = 180 };
				using (var bitmap = new Bitmap(300, 400))
					bitmap.Save(order.FullImagesDirectory.GetChildFile("face.jpg").FullName, ImageFormat.Jpeg);
				uow.CommitChanges();
				key = order.Oid;
			}

			var execution = new ArchiveOnUsbJob(key, new DirectoryInfoEx(destination, false), null) { ExportPassportPhotos = true }.Execute();

			Assert.Null(execution.ThrownException);
			var files = Directory.GetFiles(destination, "*.jpg", SearchOption.AllDirectories);
			using (var original = Image.FromFile(files.Single(x => Path.GetFileName(x) == "face.jpg")))
				Assert.Equal(new Size(300, 400), original.Size);
			using (var passport = Image.FromFile(files.Single(x => Path.GetFileName(x) != "face.jpg")))
				Assert.Equal(new Size(140, 180), passport.Size);
			DiLandRepository.Current.Disconnect();
		}

		[Fact]
		public void ArchiveOnUsbJobsArchiveALineWithoutProductAndAnOrderWithoutLines()
		{
			TestRepository.Connect(TestRepository.NewFolder());
			string destination = TestRepository.NewFolder();
			object key, emptyKey;
			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow) { Number = DomainHelper.GenerateNewOrderNumber(), PriceList = Settings.GetSettings(uow).DefaultPriceList };
				var line = new OrderLine(uow) { Order = order, Description = "Prints", Quantity = 1 };
				new OrderImageOrderLineImage(uow) { OrderLine = line, FileName = "a.jpg", OriginalFileName = "a.jpg", Width = 30, Height = 20 };
				using (var bitmap = new Bitmap(30, 20))
					bitmap.Save(order.FullImagesDirectory.GetChildFile("a.jpg").FullName, ImageFormat.Jpeg);
				var emptyOrder = new Order(uow) { Number = DomainHelper.GenerateNewOrderNumber(), PriceList = Settings.GetSettings(uow).DefaultPriceList };
				uow.CommitChanges();
				key = order.Oid;
				emptyKey = emptyOrder.Oid;
			}

			var execution = new ArchiveOnUsbJob(key, new DirectoryInfoEx(destination, false), null).Execute();
			var emptyExecution = new ArchivePassportPhotosOnUsbJob(emptyKey, new DirectoryInfoEx(destination, false), null).Execute();

			Assert.Null(execution.ThrownException);
			Assert.Null(emptyExecution.ThrownException);
			Assert.EndsWith("_Prints", Path.GetDirectoryName(Directory.GetFiles(destination, "a.jpg", SearchOption.AllDirectories).Single()));
			DiLandRepository.Current.Disconnect();
		}
	}
}
