using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.DiLand.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Licensing;
using Xunit;

namespace SLApp.Tests
{
	// The helper replacement (stubs/PhotoBookHelper) answers 042's Server at the loopback address
	// the client fixes (127.0.0.1:1500); SLBase.Tests, which listens there too, runs in another project.
	public class HelperServerTests
	{
		// Server blocks until WebClient's completion runs; off the test's synchronization context it runs on the pool.
		static T Call<T>(Func<T> call)
		{
			return Task.Run(call).Result;
		}

		[Fact]
		public void HelperAnswersTheClientWithWhatItComputesUntilQuit()
		{
			Exception failure = null;
			var helper = new Thread(() => { try { PhotoBookHelper.Program.Main(); } catch (Exception ex) { failure = ex; } }) { IsBackground = true };
			helper.Start();
			var server = new Server();
			var dir = Path.Combine(Path.GetTempPath(), "SLApp.Tests-" + Guid.NewGuid().ToString("N"));
			var photos = Directory.CreateDirectory(Path.Combine(dir, "photos")).FullName;
			try
			{
				// The start-up's first call: the repository is made in the base path of the helper's config.
				Settings settings = null;
				for (int i = 0; i < 50 && string.IsNullOrEmpty(settings?.AppBasePath); i++, Thread.Sleep(100))
					settings = Call(() => server.GetSettings());
				Assert.Null(failure);
				Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(PhotoBookHelper.Program).Assembly.Location), "PhotoBookPLUS"), settings.AppBasePath);
				Assert.True(new DiLandRepository(settings.AppBasePath).OrdersDirectory.Exists);

				// A photo whose left half is red and right half blue.
				var photo = Path.Combine(photos, "photo.jpg");
				using (var bitmap = new Bitmap(400, 300))
				using (var g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.Red);
					g.FillRectangle(Brushes.Blue, 200, 0, 200, 300);
					bitmap.Save(photo, ImageFormat.Jpeg);
				}
				Assert.Equal(new System.Windows.Size(400, 300), Call(() => server.GetImageSize(photo)));

				// The right half, fitted within 100x100, in black and white.
				var correction = new ImageCorrection { CropRect = new ValnoRa.Base.Imaging.Int32Rect(200, 0, 200, 300), MaxSize = 100 };
				correction.Commands.Add(new ValnoRa.Base.Imaging.ImageCommand(ValnoRa.Base.Imaging.ImageEffect.Blackwhite, 1));
				var prepared = Path.Combine(dir, "prepared.tmp");
				Assert.True(Call(() => server.ApplyImageCommands(correction.GetStringCommands(), photo, prepared)));
				using (var result = new Bitmap(prepared))
				{
					var pixel = result.GetPixel(33, 75);
					Assert.Equal(new[] { 67, 100 }, new[] { result.Width, result.Height });
					Assert.True(pixel.R == pixel.G && pixel.G == pixel.B && Math.Abs(pixel.R - 29) < 6, pixel.ToString());
				}

				var small = Path.Combine(dir, "small.jpg");
				Assert.True(Call(() => server.ResizeImage(50, 50, photo, small)));
				using (var result = new Bitmap(small))
					Assert.Equal(new[] { 50, 38 }, new[] { result.Width, result.Height });

				var zipDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
				Assert.True(Call(() => server.CompressFolder(photos, zipDir)));
				using (var zip = ZipFile.OpenRead(Path.Combine(zipDir, "photos.zip")))
					Assert.Contains("photo.jpg", zip.Entries.Select(x => x.FullName));

				// The installed printers (none here); a job for a printer not installed is not printed.
				var printers = Call(() => server.GetPrinters());
				Assert.Equal(PrinterSettings.InstalledPrinters.Cast<string>(), printers.Select(x => x.Id));
				var printer = new Printer { Model = "DS80D", Serial = "NoSuchPrinter" };
				var job = new Job { Id = "J1", ProductId = "1", Printer = printer, Media = new PrinterMedia { Id = "6x4" }, ImagePath = photo };
				Assert.Empty(Call(() => server.StartPrint(new[] { job })));

				// The licence check, joined as ZenmeNixAppCoreBase.VerifyActivation joins it, stays refused
				// on what the helper finds connected.
				var licInfo = Call(() => server.GetLicensingInfo());
				var licMan = new LicenseManager("PrintTool.2", settings.UniqueMachineId);
				licMan.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders(licInfo.ConnectedDevicesRootPath));
				licMan.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators(licInfo.ConnectedUsbDevicesId));
				Assert.False(licMan.VerifyActivation());
			}
			finally
			{
				Call(() => { server.Quit(); return 0; });
				Directory.Delete(dir, true);
			}
			Assert.True(helper.Join(5000));
		}
	}
}
