using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Misc;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The folder photo source, product selection, activation verification, the updates-expiry
	/// warning, the marketing details kept from orders and the statistics.
	/// </summary>
	public class PhotoSourcesAndProductStepsTests
	{
		static PhotoSourcesAndProductStepsTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void TheFolderPhotoSourceLoadsThePhotosOfTheTreeAndTheyAreAllSelected()
		{
			TestKiosk.Core.ToString();
			var root = Directory.CreateDirectory(Path.Combine(TestKiosk.Root, "Photos" + Guid.NewGuid().ToString("N")));
			TestKiosk.DrawPhoto(Path.Combine(root.FullName, "a.jpg"), 640, 480);
			TestKiosk.DrawPhoto(Path.Combine(root.FullName, "Sub", "b.jpg"), 640, 480);
			File.WriteAllText(Path.Combine(root.FullName, "notes.txt"), "not a photo");

			var source = new DirectoryPhotoSource(root.FullName);
			Assert.True(source.IsValid());
			var steps = source.GetViewSteps().ToList();
			var state = new OrderViewState();
			state.Order = new Order(state.UnitOfWork);
			var begin = new BeginPhotoSourceSessionViewStep();
			var selectAll = new SelectAllPhotosViewStep();
			TestKiosk.Navigate(state, steps.Concat(new OrderViewStep[] { begin, selectAll }).ToArray());
			try
			{
				((ExecuteJobViewStep)steps[0]).GetJobInternal().Execute();
				Assert.False(steps[1].DisplayGoingForward());
				Assert.False(steps[2].DisplayGoingForward());
				Assert.Null(((ExecuteJobViewStep)steps[3]).GetJobInternal().Execute().ThrownException);
				Assert.Null(begin.GetJobInternal().Execute().ThrownException);
				Assert.Null(selectAll.GetJobInternal().Execute().ThrownException);

				Assert.Equal(new[] { "a.jpg", "b.jpg" }, state.SelectedPhotos.Select(x => x.Name).OrderBy(x => x));
			}
			finally
			{
				state.ResetPhotoSource();
			}

			// A folder that is gone: the source (which makes its folder when built) is invalid and the not-found step is shown.
			var missing = new DirectoryPhotoSource(Path.Combine(root.FullName, "Gone"));
			Directory.Delete(Path.Combine(root.FullName, "Gone"));
			Assert.False(missing.IsValid());
			var missingSteps = missing.GetViewSteps().ToList();
			TestKiosk.Navigate(new OrderViewState(), missingSteps.ToArray());
			((ExecuteJobViewStep)missingSteps[0]).GetJobInternal().Execute();
			Assert.True(missingSteps[1].DisplayGoingForward());
		}

		/// <summary>Photos e-mailed to the kiosk are found by the barcode the kiosk answers with, as the customer types it.</summary>
		[Fact]
		public void TheEmailPhotoSourceFindsTheMailedPhotosByTheirBarcode()
		{
			var core = TestKiosk.Core;
			string barcode = DomainHelper.GetRandomBarcode(string.Empty);
			// Stored as the downloader does, with the encryption the program's base services add.
			new ValnoRa.DiLand.Library.Components.EmailPhotoSourceManager(core.FileSystemEntries.EmailPhotoSourceDirectory.FullName, new ValnoRa.Base.Services.SymmetricEncryption.AesSymmetricEncryptionService())
				.StoreAttachments(barcode, barcode, new Dictionary<string, byte[]> { { "a.jpg", new byte[10] } });
			var keyStep = new KeyEntry();
			var state = new OrderViewState();
			TestKiosk.Navigate(state, keyStep).ActivateNextView();

			TestKiosk.Call(keyStep, "OnInputValue", null, barcode);
			Assert.Equal(barcode, state.EmailPhotoSourceDirectoryKey);
		}

		/// <summary>The key entry step without its screen, which needs WPF.</summary>
		private class KeyEntry : InsertEmailPhotoSourceDirectoryKeyViewStep
		{
			public override System.Windows.FrameworkElement GetContent()
			{
				return null;
			}
		}

		[Fact]
		public void ThePhoneAppServerGivenByItsHostNameIsReachedThere()
		{
			TestKiosk.Core.ToString();
			var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			free.Start();
			var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			using (var phone = new System.Net.HttpListener())
			{
				phone.Prefixes.Add("http://localhost:" + port + "/");
				phone.Start();
				phone.BeginGetContext(x => phone.EndGetContext(x).Response.Close(new byte[] { 1 }, false), null);
				Assert.True(new KioskConnectAppServer("localhost", port).Test());
			}
		}

		[Fact]
		public void ProductSelectionShowsCreativeProductsOnlyInTheCreativeDemo()
		{
			var core = TestKiosk.Core;
			var licensedFeatures = core.LicensedFeatures;
			try
			{
				var state = new OrderViewState();
				var settings = Settings.GetSettings(state.UnitOfWork);
				state.Order = new Order(state.UnitOfWork) { PriceList = settings.DefaultPriceList, PhotoSource = ValnoRa.DiLand.Library.Domain.PhotoSource.EndUserPhotos };
				var ixvono = new IxvonoOutputProfile(state.UnitOfWork) { Name = "Ixvono" };
				ixvono.GenerateChannels(null);
				var channel = ixvono.GetChannelByName("10x15");
				var print = new PrintProduct(state.UnitOfWork) { Name = "Print", DefaultOutputProfileChannel = channel, Visible = true };
				var card = new SingleSidePhotoCardProduct(state.UnitOfWork) { Name = "Card", DefaultOutputProfileChannel = channel, Visible = true };
				var book = new QuickBookProduct(state.UnitOfWork) { Name = "Book", DefaultOutputProfileChannel = channel, Visible = true };

				// The product's own demo modes, as the activation step adds them when the customer
				// chooses one, pass the check.
				foreach (var demoType in new[] { DemoType.Standard, DemoType.Creative })
				{
					var demo = TestKiosk.LicenseManagerOf("Machine");
					demo.LicenseProviders.Add(new DiLandDemoLicenseProvider(true, demoType));
					Assert.True(demo.VerifyActivation());
					core.LicensedFeatures = new AppLicensedFeatures(demo);
					Assert.True(SelectProductViewStep.IsProductVisible(print, state));
					Assert.Equal(demoType == DemoType.Creative, SelectProductViewStep.IsProductVisible(card, state));
					Assert.Equal(demoType == DemoType.Creative, SelectProductViewStep.IsProductVisible(book, state));
				}
			}
			finally
			{
				core.LicensedFeatures = licensedFeatures;
			}
		}

		[Fact]
		public void TheEventModeOffersTheProductsOfItsListEndedByASemicolon()
		{
			var core = TestKiosk.Core;
			var mode = core.Settings.KioskMode;
			var list = core.Settings.EventModeProduct;
			try
			{
				var state = new OrderViewState();
				var channel = new ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument.PdfDocumentOutputProfileChannel(state.UnitOfWork, 150.0, 100.0) { Name = "10x15" };
				var print = new PrintProduct(state.UnitOfWork) { Name = "10x15", DefaultOutputProfileChannel = channel };
				state.UnitOfWork.CommitChanges();
				core.Settings.KioskMode = KioskMode.Event;
				core.Settings.EventModeProduct = print.Oid + ";";
				var step = new SelectProductViewStep(SelectProductMode.Continue);
				TestKiosk.Navigate(state, step);
				Assert.Equal(new Product[] { print }, (List<Product>)TestKiosk.Call(step, "GetProductsByContext"));
			}
			finally
			{
				core.Settings.KioskMode = mode;
				core.Settings.EventModeProduct = list;
			}
		}

		[Fact]
		public void PhotoSelectionAsksACompositionProductForItsRangeOfPhotosAndAPrintForNone()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState { IsProductSelected = true };
			var step = new SelectPhotosViewStep { ViewNavigator = TestKiosk.Navigate(state) };
			state.Product = new PhotoBookProduct(state.UnitOfWork);
			Assert.Equal(ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectMinPhotos", 1), step.GetInitialDisplayMessage());
			state.Product = new PrintProduct(state.UnitOfWork);
			Assert.Null(step.GetInitialDisplayMessage());
		}

		[Fact]
		public void TheUpdatesExpiryWarningShowsForAPastDateUntilPostponed()
		{
			var core = TestKiosk.Core;
			var step = new UpdatesExpirationDateWarningViewStep(TimeSpan.Zero);
			TestKiosk.Navigate(new OrderViewState(), step);
			core.SystemSettings.DisplayUpdatesExpirationDateWarning = true;
			core.LocalSettings.DoNotDisplayUpdatesExpirationDateWarning = false;
			core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate = DateTime.MinValue;
			var licensedFeatures = core.LicensedFeatures;
			// The warning follows the activation, which sets the licensed features.
			var noLicence = TestKiosk.LicenseManagerOf("Machine");
			noLicence.VerifyActivation();
			core.LicensedFeatures = new AppLicensedFeatures(noLicence);
			try
			{
				core.Features.Initialize(DateTime.Today.AddDays(-3), new string[0]);
				Assert.True(step.DisplayGoingForward());
				Assert.Equal(Lang.LocManager.GetString("S_Views_UpdatesExpirationDateWarning_LicenseExpiredWarning", DateTime.Today.AddDays(-3).ToShortDateString()), TestKiosk.Call(step, "GetMessage"));

				// "Continue" postpones the warning to tomorrow.
				var operations = ((IEnumerable<NextOperationItem>)TestKiosk.Call(step, "GetNextOperationItems")).ToList();
				operations.Last().Action();
				Assert.Equal(DateTime.Today.AddDays(1), core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate);
				Assert.False(step.DisplayGoingForward());

				core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate = DateTime.MinValue;
				core.Features.Initialize(DateTime.Today.AddDays(60), new string[0]);
				Assert.False(step.DisplayGoingForward());
			}
			finally
			{
				core.Features.Initialize(DateTime.MinValue, new string[0]);
				core.LicensedFeatures = licensedFeatures;
				core.SystemSettings.DisplayUpdatesExpirationDateWarning = false;
				core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate = DateTime.MinValue;
				core.LocalSettings.Save();
			}
		}

		[Fact]
		public void TheMarketingAddressesOfTheOrdersAreKeptOnceAndOnlyWithConsent()
		{
			TestKiosk.Core.ToString();
			string email = Guid.NewGuid().ToString("N") + "@example.com", other = Guid.NewGuid().ToString("N") + "@example.com";
			foreach (var (address, consent) in new[] { (email, true), (email, true), (other, false) })
			{
				var state = new OrderViewState();
				state.Order = new Order(state.UnitOfWork) { EndUserEmail = address, AgreeToReceiveEmailMarketing = consent };
				state.UnitOfWork.CommitChanges();
				var step = new SaveMarketingEndUserDetailsViewStep();
				TestKiosk.Navigate(state, step);
				Assert.True(step.DisplayGoingForward());
				step.GetJobInternal().Execute();
			}

			using (var session = new DevExpress.Xpo.Session())
			{
				var kept = new DevExpress.Xpo.XPCollection<MarketingEndUserDetails>(session).Select(x => x.Email).ToList();
				Assert.Equal(1, kept.Count(x => x == email));
				Assert.DoesNotContain(other, kept);
			}
		}

		[Fact]
		public void TheStatisticsCountAndTotalTheSoldOrdersPerProduct()
		{
			TestKiosk.Core.ToString();
			Stats.Reset();
			using (var uow = new DevExpress.Xpo.UnitOfWork())
			{
				new Stats(uow) { Product = "13x18", Quantity = 2, Price = 4m };
				new Stats(uow) { Product = "10x15", Quantity = 3, Price = 1.5m };
				new Stats(uow) { Product = "10x15", Quantity = 1, Price = 0.5m };
				uow.CommitChanges();
			}
			// The query as StatsViewControl makes it with the product chosen in a group-by box.
			var controller = new StatsViewController();
			var product = controller.GetSelectFields().Single(x => x.FieldName == "Product");
			var fields = new[] { product }.Concat(controller.GetGroupByFields()).ToList();
			var query = string.Format(controller.GetQuery(), string.Join(", ", fields.Select(x => x.Select)), " GROUP BY " + product.GroupBy) + " ORDER BY " + product.OrderBy;
			var view = new DevExpress.Xpo.XPDataView();
			fields.ForEach(x => view.AddProperty(x.Binding, x.FieldType));
			using (var session = new DevExpress.Xpo.Session())
				view.LoadData(session.ExecuteQuery(query));

			var rows = view.Cast<System.Data.DataRowView>().Select(x => x.Row.ItemArray).ToList();
			Assert.Equal(new object[] { "10x15", 2, 4, 2m, 2m, 1m }, rows[0]);
			Assert.Equal(new object[] { "13x18", 1, 2, 2m, 4m, 4m }, rows[1]);
			Assert.Equal(2, rows.Count);
		}

		/// <summary>ReceivePhotosPreviewController: a HEIC picture still being written into the watched folder is left for a later update.</summary>
		[Fact]
		public void AHeicPictureStillBeingWrittenIsLeftInTheReceivedFolder()
		{
			TestKiosk.Core.ToString();
			var folder = Directory.CreateDirectory(Path.Combine(TestKiosk.Root, "Received" + Guid.NewGuid().ToString("N")));
			string heic = Path.Combine(folder.FullName, "IMG_0001.heic");
			using (var writing = new FileStream(heic, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				writing.WriteByte(0);
				new ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff.ReceivePhotosPreviewController(null, new ValnoRa.Base.IO.DirectoryInfoEx(folder.FullName)).Update();
			}

			Assert.True(File.Exists(heic));
		}
	}
}
