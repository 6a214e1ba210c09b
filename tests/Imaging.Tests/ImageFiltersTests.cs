using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Atalasoft.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImageEffectServices;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "Imaging.Tests")]

namespace Imaging.Tests
{
	public class ImageFiltersTests
	{
		static ImageFiltersTests()
		{
			// The imaging classes name WPF's BitmapSource.
			WpfStandIn.Install();
		}

		[Fact]
		public void TheShippedFiltersAreOfferedAndApplyingOneChangesThePhoto()
		{
			IImageEffectService service = new AtalasoftDotImageImageEffectService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Filters"));
			var sepia = service.GetImageFilters().Single(x => x.Name == "Sepia");

			var image = new AtalasoftDotImageImage(new AtalaImage(20, 20, PixelFormat.Pixel24bppBgr, Color.Blue));
			service.ApplyCommands(image, new[] { new ImageCommand(ImageEffect.Filter, sepia.Id) });
			Color pixel = image.Image.GetPixelColor(10, 10);
			Assert.True(pixel.R > pixel.B, pixel.ToString());
		}

		static string Photo(string name, Color left, Color right)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
			using (var bitmap = new Bitmap(40, 20))
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(right);
				using (var brush = new SolidBrush(left))
					g.FillRectangle(brush, 0, 0, 20, 10);
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
			return path;
		}

		static void Services()
		{
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			ServiceManager.AddService(new AtalasoftDotImageImageEffectService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Filters")));
		}

		[Fact]
		public void TheEditorsFlipsAndInvertReachThePreparedPhoto()
		{
			Services();
			string photo = Photo(".png", Color.Red, Color.Blue);
			var preparer = new ImagePreparer(photo);
			preparer.Commands.Add(new ImageCommand(ImageEffect.Mirror, 1));
			preparer.Commands.Add(new ImageCommand(ImageEffect.VerticalFlip, 1));
			preparer.Commands.Add(new ImageCommand(ImageEffect.Invert, 1));

			using (var image = (AtalasoftDotImageImage)preparer.GetPreparedImage())
			{
				// The red top left quarter, turned both ways, lies bottom right, inverted to cyan.
				Assert.Equal(Color.FromArgb(0, 255, 255).ToArgb(), image.Image.GetPixelColor(35, 15).ToArgb());
				Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), image.Image.GetPixelColor(5, 5).ToArgb());
			}
		}

		[Fact]
		public void TheKiosksAutoCorrectionStretchesADullPhoto()
		{
			Services();
			var preparer = new ImagePreparer(Photo(".png", Color.FromArgb(100, 100, 100), Color.FromArgb(150, 150, 150)));
			// The plain auto correction the kiosk core gives where LanrenexMatic is not supported.
			preparer.Commands.Add(new ImageCommand(ImageEffect.AutoCorrection, 1));

			using (var image = (AtalasoftDotImageImage)preparer.GetPreparedImage())
			{
				Assert.True(image.Image.GetPixelColor(5, 5).G < 30, image.Image.GetPixelColor(5, 5).ToString());
				Assert.True(image.Image.GetPixelColor(35, 15).G > 220, image.Image.GetPixelColor(35, 15).ToString());
			}
		}

		[Fact]
		public void ARedEyeMarkedOnTheEditorsImageIsRemovedFromThePreparedPhoto()
		{
			Services();
			var preparer = new ImagePreparer(Photo(".png", Color.FromArgb(200, 30, 30), Color.FromArgb(200, 30, 30)));
			// Marked on an 80x40 view of the 40x20 photo: its top left 10x10 pixels.
			preparer.Commands.Add(new ImageCommand(ImageEffect.RedEyeCorrect) { Area = new System.Windows.Rect(0, 0, 20, 20), OriginalImageSize = new System.Windows.Size(80, 40) });

			using (var image = (AtalasoftDotImageImage)preparer.GetPreparedImage())
			{
				Assert.True(image.Image.GetPixelColor(5, 5).R < 100, image.Image.GetPixelColor(5, 5).ToString());
				// Outside the ellipse inscribed in the mark (its corner) and outside the mark, the red stays.
				Assert.Equal(200, image.Image.GetPixelColor(0, 0).R);
				Assert.Equal(200, image.Image.GetPixelColor(15, 5).R);
			}
		}

		[Fact]
		public void APhotoPreparedAsBitmapIsWrittenAsBmp()
		{
			Services();
			string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".br");
			new ImagePreparer(Photo(".png", Color.Red, Color.Blue)).PrepareToFile(target, 300, 300, 90, ImageFileFormat.Bitmap);
			byte[] bytes = File.ReadAllBytes(target);
			Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
		}
	}
}
