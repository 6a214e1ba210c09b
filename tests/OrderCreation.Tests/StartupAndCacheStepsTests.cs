using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Kis;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The start-up steps that need no window, the serial-number step and the photo-cache
	/// preparation. StartingApplicationViewStep's job
	/// first changes the language (ViewUtils.ChangeLanguage): Mono's WindowsBase lacks the
	/// Dispatcher.Invoke(Action) it calls, so Mono refuses to compile that method at all (even its
	/// early return for no view) and the job stops there; its Kis update is run on its own.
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
		public void StartingTheApplicationAppliesTheKisDefaultsOnceToTheKisProfiles()
		{
			TestKiosk.Core.ToString();
			// The Kis driver as the core registers it on a Kis kiosk, here without its device.
			PrinterDriverRegistry.Register(typeof(KisPrinterDriver), (KisPrinterDriver)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(KisPrinterDriver)));
			int old, stamped;
			using (var uow = new UnitOfWork())
			{
				var kis = new PrinterDriverOutputProfile(uow) { Name = "Kis", PrinterDriverTypeFullName = typeof(KisPrinterDriver).AssemblyQualifiedName, JpegQuality = 80 };
				var done = new PrinterDriverOutputProfile(uow) { Name = "Kis 2", PrinterDriverTypeFullName = kis.PrinterDriverTypeFullName, JpegQuality = 80, DefaultValuesVersion = 20170310 };
				uow.CommitChanges();
				old = kis.Oid;
				stamped = done.Oid;
			}
			var step = new StartingApplicationViewStep();
			TestKiosk.Navigate(new OrderViewState(), step);

			TestKiosk.Call(step, "UpdateKisKioskConfiguration");

			using (var uow = new UnitOfWork())
			{
				PrinterDriverOutputProfile profile = uow.GetObjectByKey<PrinterDriverOutputProfile>(old), other = uow.GetObjectByKey<PrinterDriverOutputProfile>(stamped);
				var values = new[] { profile.JpegQuality, profile.DpiX, profile.DefaultValuesVersion, other.JpegQuality };
				// Gone again: the later steps ask every profile's driver, and this one has no device.
				profile.Delete();
				other.Delete();
				uow.CommitChanges();
				Assert.Equal(new[] { 100, 300, 20170310, 80 }, values);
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
			var folder = Directory.CreateDirectory(Path.Combine(TestKiosk.Root, "Gallery" + Guid.NewGuid().ToString("N")));
			var sub = folder.CreateSubdirectory("Sub");
			TestKiosk.DrawPhoto(Path.Combine(folder.FullName, "a.jpg"), 1600, 1200);
			TestKiosk.DrawPhoto(Path.Combine(sub.FullName, "b.png"), 300, 200, ImageFormat.Png);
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
	}
}
