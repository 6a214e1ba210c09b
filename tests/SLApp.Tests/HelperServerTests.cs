using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.DiLand.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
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
			var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SLApp.Tests-" + Guid.NewGuid().ToString("N"))).FullName;
			try
			{
				// The start-up's first call: the repository is made in the base path of the helper's config.
				Settings settings = null;
				for (int i = 0; i < 50 && string.IsNullOrEmpty(settings?.AppBasePath); i++, Thread.Sleep(100))
					settings = Call(() => server.GetSettings());
				Assert.Null(failure);
				Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(PhotoBookHelper.Program).Assembly.Location), "PhotoBookPLUS"), settings.AppBasePath);
				Assert.True(new DiLandRepository(settings.AppBasePath).OrdersDirectory.Exists);

				// A page's photo prepared as LeadtoolsImagingUtils.PrepareImage has the helper prepare it:
				// a photo whose left half is red and right half blue.
				var photo = Path.Combine(dir, "photo.jpg");
				using (var bitmap = new Bitmap(400, 300))
				using (var g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.Red);
					g.FillRectangle(Brushes.Blue, 200, 0, 200, 300);
					bitmap.Save(photo, ImageFormat.Jpeg);
				}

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
