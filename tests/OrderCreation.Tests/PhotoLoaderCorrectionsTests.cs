using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>The kiosk's automatic corrections, put on the photos as the order's loader reads them.</summary>
	public class PhotoLoaderCorrectionsTests
	{
		static PhotoLoaderCorrectionsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>
		/// The commands of the photo of a card read by the order's loader, once it has loaded it, and
		/// those of the order's image made from it.
		/// </summary>
		private static System.Collections.Generic.List<ImageCommand> Load(Order order, out string orderImageCommands)
		{
			string folder = Path.Combine(TestKiosk.Root, "Card" + Guid.NewGuid().ToString("N"));
			TestKiosk.DrawPhoto(Path.Combine(folder, "a.jpg"), 60, 40);
			var state = new OrderViewState();
			state.CreatePhotoLoader();
			state.PhotoLoader.BeginSession(new DrariNooryMediaGroup(order, folder, new DrariNooryMediaGroupAcceptor(new[] { ".jpg" }, 100)), true);
			// Both of the loader's threads past the photo's reading.
			var done = new System.Threading.CountdownEvent(2);
			state.PhotoLoader.Start();
			for (int i = 0; i < 2; i++)
				state.PhotoLoader.Enqueue(() => { done.Signal(); done.Wait(); });
			Assert.True(done.Wait(10000));
			var photo = state.PhotoLoader.Items.OfType<PhotoItem>().Single();
			state.ResetPhotoSource();
			orderImageCommands = photo.GetOrderLineImage().Commands;
			return photo.Commands;
		}

		[Fact]
		public void AutoCorrectionWithPreviewGoesOnThePhotosLoadedAndWithoutPreviewOnlyOnTheOrdersImages()
		{
			var core = TestKiosk.Core;
			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow);
				var licensedFeatures = core.LicensedFeatures;
				// The features of an activation (here refused: no LanrenexMatic engine).
				var licence = TestKiosk.LicenseManagerOf("Machine");
				licence.VerifyActivation();
				core.LicensedFeatures = new AppLicensedFeatures(licence);
				try
				{
					core.Settings.AutoCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithPreview;
					core.Settings.DefaultCurveShadowCorrectionValue = 2;
					string orderImage;
					var commands = Load(order, out orderImage);
					Assert.Equal(new[] { "AutoCorrection", "Curve_Shadow" }, commands.Select(x => x.Effect.ToString()));
					Assert.Equal(2, commands[1].Value);
					Assert.Equal(ImageCommandUtils.ConvertCommandsToString(commands), orderImage);

					// Without preview: the photo shows as it is, the order's image is corrected.
					core.Settings.AutoCorrectionMode = AutoRedEyeCorrectionMode.EnabledWithoutPreview;
					core.Settings.DefaultCurveShadowCorrectionValue = 0;
					Assert.Empty(Load(order, out orderImage));
					Assert.Equal(new[] { "AutoCorrection" }, ImageCommandUtils.ConvertStringToCommands(orderImage).Select(x => x.Effect.ToString()));
				}
				finally
				{
					core.Settings.AutoCorrectionMode = AutoRedEyeCorrectionMode.Disabled;
					core.Settings.DefaultCurveShadowCorrectionValue = 0;
					core.LicensedFeatures = licensedFeatures;
				}

				// Switched off, the photos are read as they are.
				string none;
				Assert.Empty(Load(order, out none));
				Assert.Empty(ImageCommandUtils.ConvertStringToCommands(none));
			}
		}
	}
}
