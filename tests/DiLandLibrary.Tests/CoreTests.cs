using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows;
using Size = System.Windows.Size;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Helpers;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The repository of the kiosk (#17): a new SQLite repository in a temp folder, orders kept,
	/// found, deleted and purged through it, its backup and the automatic restore.
	/// </summary>
	[Collection("DiLand domain")]
	public class RepositoryTests
	{
		private readonly string folder = TestRepository.NewFolder();

		static RepositoryTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>An order of one print line with two photos drawn here and a page.</summary>
		private static int CreateOrder(string endUser)
		{
			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow) { EndUserName = endUser, Number = DomainHelper.GenerateNewOrderNumber(), PriceList = Settings.GetSettings(uow).DefaultPriceList };
				var line = new OrderLine(uow) { Order = order, Product = new PrintProduct(uow) { Name = "Prints" }, Quantity = 3 };
				foreach (var name in new[] { "a.jpg", "b.jpg" })
				{
					new OrderImageOrderLineImage(uow) { OrderLine = line, FileName = name, OriginalFileName = name, Position = line.Images.Count };
					using (var bitmap = new Bitmap(30, 20))
						bitmap.Save(order.FullImagesDirectory.GetChildFile(name).FullName, ImageFormat.Jpeg);
				}
				new OrderPage(uow) { OrderLine = line, FileName = "Page001.jpg", Quantity = 3 };
				uow.CommitChanges();
				return order.Number;
			}
		}

		private static long Rows(string table)
		{
			using (var command = XpoDefault.DataLayer.Connection.CreateCommand())
			{
				command.CommandText = "SELECT COUNT(*) FROM [" + table + "]";
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		[Fact]
		public void OrderIsSavedFoundByCriteriaDeletedAndPurged()
		{
			var repository = TestRepository.Connect(folder);
			// No connection string: the repository chose SQLite and remembers it.
			Assert.True(repository.Directory.GetChildFile("Database.db").Exists);
			Assert.Equal("SQLITE", new ConnectionSettings(repository.Directory.GetChildFile("ConnectionSettings.xml").FullName).DataEngine);

			int number = CreateOrder("Mario Rossi");
			CreateOrder("Anna Bianchi");

			using (var uow = new UnitOfWork())
			{
				var order = uow.FindObject<Order>(CriteriaOperator.Parse("Number = ?", number));
				Assert.Equal("Mario Rossi", order.EndUserName);
				var line = order.Lines.Single();
				Assert.Equal("Prints", line.Product.Name);
				Assert.Equal(new[] { "a.jpg", "b.jpg" }, line.Images.OrderBy(x => x.Position).Select(x => x.OriginalName));
				Assert.Equal("Page001.jpg", line.Pages.Single().FileName);
				Assert.True(line.Images.First().GetOriginalImageFile().Exists);
				Assert.Equal(2, new XPCollection<Order>(uow, CriteriaOperator.Parse("Number >= ?", number)).Count);

				order.Delete();
				uow.CommitChanges();
			}
			using (var uow = new UnitOfWork())
				Assert.Null(uow.FindObject<Order>(CriteriaOperator.Parse("Number = ?", number)));
			Assert.Equal(2L, Rows("Order"));

			repository.PurgeDeletedObjects();
			Assert.Equal(1L, Rows("Order"));
			repository.Disconnect();
		}

		[Fact]
		public void BackupIsRestoredAutomaticallyFromDatabaseDbRestore()
		{
			var repository = TestRepository.Connect(folder);
			CreateOrder("Kept");
			string backup = Path.Combine(folder, "backup.db");
			repository.Backup(backup);
			CreateOrder("Lost");
			repository.Disconnect();

			// A backup put beside the database as Database.db.restore replaces it at the next start.
			File.Copy(backup, Path.Combine(folder, "Data", "Database.db.restore"));
			TestRepository.Connect(folder);
			Assert.False(File.Exists(Path.Combine(folder, "Data", "Database.db.restore")));
			using (var uow = new UnitOfWork())
				Assert.Equal(new[] { "Kept" }, new XPCollection<Order>(uow).Select(x => x.EndUserName));
		}
	}

	/// <summary>
	/// The products (#18) below their WPF composition, which Mono cannot load: the sizes and
	/// counts their pages are made of, and the crop a passport photo gets from its face.
	/// </summary>
	[Collection("DiLand domain")]
	public class ProductsTests
	{
		static ProductsTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void ProductsSizeTheirPagesFromTheirSettings()
		{
			TestRepository.NewDatabase(TestRepository.NewFolder());
			using (var uow = new UnitOfWork())
			{
				// A photo book of 20x20 cm double pages: its cover adds the spine (1 mm + 0.1 mm a
				// page) and the flaps around both sides.
				var book = new QuickBookProduct(uow)
				{
					InternalPageWidthInMm = 200, InternalPageHeightInMm = 200, IsInternalPageDouble = true,
					IsCoverPageDouble = true, SpineFixSizeInMm = 1, SpineSizePerPageInMm = 0.1, CoverFlipSizeInMm = 10,
					MinNumberOfPages = 20, MaxNumberOfPages = 60
				};
				double mm = 96 / 25.4;
				Assert.Equal(400 * mm, book.GetPageSizeByPagePosition(1).Width, 6);
				Assert.Equal(3 * mm, book.GetSpineSizeByNumberOfPages(20), 6);
				Size cover = book.GetPageSizeByPagePosition(0, 20);
				Assert.Equal((400 + 3 + 20) * mm, cover.Width, 6);
				Assert.Equal(220 * mm, cover.Height, 6);
				Assert.Equal(20, book.GetRangeOfAvailablePagesPerOrderLine().Minimum);
				Assert.Equal(1, book.ComputedMaxNumberOfPhotosPerPage);
				// The front of the cover lies right of the spine, inside the flap.
				var front = book.GetCoverLayoutArea(20);
				Assert.Equal((int)((cover.Width + 3 * mm) / 2), front.X);

				// A calendar of two months a page with a cover has seven pages; the collections their count.
				Assert.Equal(7, new DalvoVikCalendarProduct(uow) { MonthsPerPage = 2, IncludeCover = true }.GetRangeOfAvailablePagesPerOrderLine().Maximum);
				Assert.Equal(52, new PhotoBookCollection52Product(uow).GetRangeOfAvailablePagesPerOrderLine().Minimum);

				// Prices: one price per price list and photo source, replaced when set again.
				var prints = new PrintProduct(uow) { Name = "Prints" };
				var list = new PriceList(uow);
				prints.SetPrice(list, 0.5m, 1m, PhotoSource.EndUserPhotos, false);
				prints.SetPrice(list, 0.4m, 0m, PhotoSource.EndUserPhotos, true);
				var visibility = prints.GetVisibility(list, PhotoSource.EndUserPhotos);
				Assert.Equal(0.4m, visibility.Prices.Single().Price);
				Assert.True(visibility.OverrideServerProductPrices);
			}
		}

		[Fact]
		public void PassportPhotoCropFollowsTheFaceAndStaysInsideThePhoto()
		{
			// A 35x45 mm photo with a face 34 mm high: a face 340 px high gives 10 px a mm.
			var face = new Rect(300, 200, 260, 340);
			Rect crop = PassportPhotoHelper.GetCropRect(new Size(35, 45), face, 0, 34, false).Value;
			Assert.Equal(350, crop.Width, 6);
			Assert.Equal(450, crop.Height, 6);
			Assert.Equal(face.X + face.Width / 2, crop.X + crop.Width / 2, 6);
			Assert.Equal(face.Y + face.Height / 2, crop.Y + crop.Height / 2, 6);
			Assert.False(PassportPhotoHelper.IsCropOutOfBound(crop, 1000, 1000));
			// The same face near the top edge: the crop would leave the photo.
			Assert.True(PassportPhotoHelper.IsCropOutOfBound(PassportPhotoHelper.GetCropRect(new Size(35, 45), new Rect(300, 0, 260, 340), 0, 34, false).Value, 1000, 1000));
			// Without a face height there is no crop, and an empty crop never fits.
			Assert.True(PassportPhotoHelper.IsCropOutOfBound(PassportPhotoHelper.GetCropRect(new Size(35, 45), face, 0, 0, false).Value, 1000, 1000));
		}

		[Fact]
		public void ANewPassportPhotoProductCropsRoundTheFaceAtThePrintsProportions()
		{
			TestRepository.NewDatabase(TestRepository.NewFolder());
			using (var uow = new UnitOfWork())
			{
				// A new 35x45 mm product has no face heights yet: the crop is the face widened to 35:45.
				Rect crop = new PassportPhotoProduct(uow).GetFaceRectToApply(600, 800, new Rect(250, 300, 100, 132), null);
				Assert.Equal(new[] { 248.666667, 300, 102.666667, 132 }, new[] { crop.X, crop.Y, crop.Width, crop.Height }.Select(x => Math.Round(x, 6)));
			}
		}

		[Fact]
		public void RecalculatedPrintTotalsCountAPhotoWithTwoTagsOnce()
		{
			TestRepository.NewDatabase(TestRepository.NewFolder());
			using (var uow = new UnitOfWork())
			{
				var photo = new EventPhoto(uow) { OriginalFileName = "a.jpg" };
				uow.CommitChanges();
				// One order of 2 prints, exported by one profile: RegisterOrder writes its rows once per tag.
				foreach (int tag in new[] { 1, 2 })
				{
					new EventPhotoStats(uow) { EventPhotoOid = photo.Oid, EventTagOid = tag, Quantity = 2 };
					new EventPhotoStats(uow) { EventPhotoOid = photo.Oid, EventTagOid = tag, ExportedQuantity = 1 };
				}
				uow.CommitChanges();
				EventPhotoStats.RecalcPrintedQuantity(uow);
				photo = uow.GetObjectByKey<EventPhoto>(photo.Oid);
				Assert.Equal(2, photo.PrintedQuantity);
				Assert.Equal(1, photo.ExportedQuantity);
			}
		}
	}
}
