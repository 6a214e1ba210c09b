using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The start-up steps that need no window, the serial-number step and the photo-cache
	/// preparation (issue 25, the pieces under src/ZenmeNix). StartingApplicationViewStep needs
	/// the WPF application: its job first changes the language through Application.Current's
	/// dispatcher (ViewUtils.ChangeLanguage), which Mono lacks.
	/// </summary>
	public class StartupAndCacheStepsTests
	{
		static StartupAndCacheStepsTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void StartingAKioskOrderResetsThePaymentAndSetsTheEventQuantity()
		{
			var core = TestKiosk.Core;
			var state = new OrderViewState { PaidByCreditCard = true, PayWithCreditCardOnSLServer = true };
			var step = new StartingKioskOrderViewStep();
			TestKiosk.Navigate(state, step);
			try
			{
				core.Settings.KioskMode = KioskMode.Event;
				core.Settings.EventModePhotoQuantity = 0;
				step.GetJobInternal().Execute();
				Assert.False(state.PaidByCreditCard || state.PayWithCreditCardOnSLServer);
				Assert.Equal(1, PhotoItem.DefaultBoxQuantity);

				core.Settings.EventModePhotoQuantity = 3;
				step.GetJobInternal().Execute();
				Assert.Equal(3, PhotoItem.DefaultBoxQuantity);

				core.Settings.KioskMode = KioskMode.Standard;
				step.GetJobInternal().Execute();
				Assert.Equal(1, PhotoItem.DefaultBoxQuantity);
			}
			finally
			{
				core.Settings.KioskMode = KioskMode.Standard;
			}
		}

		[Fact]
		public void TheSerialNumberStepRefusesAMissingOrWrongSerial()
		{
			var core = TestKiosk.Core;
			core.LicenseSettings.SerialNumber = null;
			var step = new SerialNumberViewStep();
			TestKiosk.Navigate(new OrderViewState(), step);

			Assert.False((bool)TestKiosk.Call(step, "OnInputValue", null, ""));
			Assert.False((bool)TestKiosk.Call(step, "OnInputValue", null, "1234-WRONG"));
			Assert.Null(core.LicenseSettings.SerialNumber);
		}

		[Fact]
		public void PreparingTheCacheWritesATinyOfEachPhotoOnce()
		{
			TestKiosk.Core.ToString();
			// The kiosk core's own imaging service (DiLandAppCoreBase.CreateBaseApplicationServices).
			ServiceManager.AddService(new ValnoRa.Base.AtalasoftTools.AtalasoftDotImageImagingService());
			var folder = Directory.CreateDirectory(Path.Combine(TestKiosk.Root, "Gallery" + Guid.NewGuid().ToString("N")));
			var sub = folder.CreateSubdirectory("Sub");
			Draw(Path.Combine(folder.FullName, "a.jpg"), 1600, 1200, ImageFormat.Jpeg);
			Draw(Path.Combine(sub.FullName, "b.png"), 300, 200, ImageFormat.Png);
			File.WriteAllText(Path.Combine(folder.FullName, "notes.txt"), "not a photo");

			var step = new PrepareCacheOfPhotosViewStep(folder.FullName);
			TestKiosk.Navigate(new OrderViewState(), step);
			Assert.True(step.DisplayGoingForward());

			step.GetJobInternal().Execute();

			var tiny = Path.Combine(folder.FullName, "a.tiny");
			using (var image = Image.FromFile(tiny))
			{
				Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
				Assert.Equal(new Size(1000, 750), image.Size);
			}
			Assert.True(File.Exists(Path.Combine(sub.FullName, "b.tiny")));
			Assert.False(File.Exists(Path.Combine(folder.FullName, "notes.tiny")));
			Assert.False(step.DisplayGoingForward());
		}

		private static void Draw(string path, int width, int height, ImageFormat format)
		{
			using (var bitmap = new Bitmap(width, height))
			using (var graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.SteelBlue);
				graphics.FillEllipse(Brushes.Orange, 10, 10, width / 2, height / 2);
				bitmap.Save(path, format);
			}
		}
	}
}
