using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The order-creation core: the navigator over the order's view state, the media
	/// loading of a photo folder, and a domain-object controller saving through the repository.
	/// </summary>
	public class CoreTests
	{
		static CoreTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>Mono has no window: the step's own logic runs, and its showing is noted.</summary>
		private class BurnException : ManageBurnExceptionViewStep
		{
			private readonly List<object> shown;

			public BurnException(List<object> shown) { this.shown = shown; }

			public override System.Windows.FrameworkElement GetContent() { shown.Add(this); return null; }
		}

		private class ScanBarcode : ReleaseDiLandWebOrderUsingBarcodeViewStep
		{
			private readonly List<object> shown;

			public ScanBarcode(List<object> shown) { this.shown = shown; }

			public override System.Windows.FrameworkElement GetContent() { shown.Add(this); return null; }
		}

		private class Stopping : StoppingOrderWorkersViewStep
		{
			private readonly List<object> shown;

			public Stopping(List<object> shown) { this.shown = shown; }

			public override System.Windows.FrameworkElement GetContent() { shown.Add(this); return null; }
		}

		[Fact]
		public void TheNavigatorMovesOverTheOrderStepsAndSkipsTheOnesThatRefuse()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			var shown = new List<object>();
			var scan = new ScanBarcode(shown);
			var burnException = new BurnException(shown);
			var stopping = new Stopping(shown);
			var last = new ScanBarcode(shown);
			var navigator = TestKiosk.Navigate(state, scan, burnException, stopping, last);

			// Forward: the burn exception step refuses while no job has failed. Back: the job step
			// is never shown again, so back from the last step lands on the first.
			navigator.ActivateNextView();
			navigator.ActivateNextView();
			navigator.ActivateNextView();
			navigator.ActivatePreviousView();
			Assert.Equal(new object[] { scan, stopping, last, scan }, shown);
			Assert.True(scan.ForceHideActivateNextViewButton);

			// Once a job has failed the step takes part.
			state.LastJobThrownException = new IOException("disc");
			navigator.ActivateNextView();
			Assert.Same(burnException, shown.Last());
			Assert.Equal("S_Views_ManageBurnException_Message", TestKiosk.Call(burnException, "GetMessage"));

			// The job step drops the photo loading still queued; the loader goes on with new work.
			state.CreatePhotoLoader();
			bool dropped = true;
			state.PhotoLoader.Enqueue(() => dropped = false);
			Assert.Null(stopping.GetJobInternal().Execute().ThrownException);
			var done = new System.Threading.ManualResetEvent(false);
			state.PhotoLoader.Start();
			state.PhotoLoader.Enqueue(() => done.Set());
			Assert.True(done.WaitOne(10000));
			Assert.True(dropped);
			state.ResetPhotoSource();
		}

		[Fact]
		public void TheLoaderListsTheFolderPhotosIntoGroupsAndTheFiltersShowThem()
		{
			var core = TestKiosk.Core;
			string folder = Path.Combine(TestKiosk.Root, "Card" + Guid.NewGuid().ToString("N"));
			TestKiosk.DrawPhoto(Path.Combine(folder, "b.jpg"), 60, 40);
			TestKiosk.DrawPhoto(Path.Combine(folder, "a.JPG"), 40, 60);
			TestKiosk.DrawPhoto(Path.Combine(folder, "DCIM", "c.jpg"), 60, 40);
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");
			File.WriteAllBytes(Path.Combine(folder, "tiny.jpg"), new byte[10]);
			Directory.CreateDirectory(Path.Combine(folder, "Empty"));

			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow);
				var group = new DrariNooryMediaGroup(order, folder, new DrariNooryMediaGroupAcceptor(new[] { ".jpg" }, 100));
				var loader = new PhotoLoader(false);
				loader.BeginSession(group, selected: true);

				// The folder shows its subfolder with photos first, then its photos by name; the
				// text file, the file too short and the empty folder are left out.
				var shown = group.GetFilter().GetFilteredItems().ToList();
				Assert.Equal(new[] { "DCIM", "a.JPG", "b.jpg" }, shown.Select(x => x.Name));
				Assert.IsAssignableFrom<MediaGroup>(shown[0]);
				Assert.Equal(3, new AllPhotosMediaFilter(loader).GetFilteredItems().Count);

				// Only chosen photos, of the product asked for, pass the order's filter.
				var photos = loader.Items.OfType<PhotoItem>().ToList();
				var product = new PrintProduct(uow) { Name = "10x15" };
				photos[0].Product = product;
				photos[1].Selected = false;
				Assert.Equal(2, loader.GetSelectedItems().Count);
				Assert.Equal(new[] { photos[0] }, new AllSelectedPhotosMediaFilter(loader, product).GetFilteredItems());
				Assert.Equal(2, loader.GetNoOfDistinctPhotosForIndexPrint());

				// A photo is read when loaded: its size, turned by nothing.
				var a = photos.Single(x => x.Name == "a.JPG");
				a.Initialize();
				Assert.Equal(new System.Windows.Size(40, 60), a.PixelSize);

				// The crop follows the crop size, but a crop already of its proportions (the bio
				// check's face crop) is kept.
				a.FixedCropSize = new System.Windows.Size(20, 40);
				a.UpdateCrop();
				Assert.Equal(0.5, a.CropRect.Width / a.CropRect.Height, 2);
				var face = new System.Windows.Rect(10, 10, 10, 20);
				a.CropRect = face;
				a.UpdateCrop();
				Assert.Equal(face, a.CropRect);
				a.FixedCropSize = new System.Windows.Size(40, 20);
				a.UpdateCrop();
				Assert.Equal(2, a.CropRect.Width / a.CropRect.Height, 2);
			}
		}

		[Fact]
		public void TheAliasControllerSavesANewAliasOfTheProductThroughTheRepository()
		{
			TestKiosk.Core.ToString();
			int productOid;
			using (var uow = new UnitOfWork())
			{
				var product = new PrintProduct(uow) { Name = "13x18" };
				uow.CommitChanges();
				productOid = product.Oid;

				var controller = new ProductAliasController(product);
				Assert.Equal("Alias", controller.GetDisplayMemberPath());
				var creable = controller.PubGetCreableTypes().Single();
				using (var nested = uow.BeginNestedUnitOfWork())
				{
					var alias = (ProductAlias)controller.CreateObject(null, nested, creable.Value);
					alias.Alias = "Big print";
					nested.CommitChanges();
				}

				uow.CommitChanges();
				Assert.Single(controller.GetItems(uow));
			}

			using (var uow = new UnitOfWork())
			{
				var saved = uow.GetObjectByKey<Product>(productOid);
				Assert.Equal("Big print", saved.Aliases.Single().Alias);
			}
		}

		[Fact]
		public void TheProductListsFiltersListEachProductUnderItsKind()
		{
			TestKiosk.Core.ToString();
			using (var uow = new UnitOfWork())
			{
				// Retailers' products without their account are listed together, apart from the prints.
				var products = new Product[] { new PrintProduct(uow) { Name = "10x15" }, new RetailerProduct(uow) { Name = "Mug" }, new RetailerProduct(uow) { Name = "Book" } };
				uow.CommitChanges();

				var listed = new ProductController().GetFilterItems().Select(x => x.Value(products).Cast<Product>().ToList()).Where(x => x.Count > 0);
				Assert.Equal(new[] { "10x15", "Mug Book" }, listed.Select(x => string.Join(" ", x.Select(p => p.Name))).OrderBy(x => x));
			}
		}
	}
}
