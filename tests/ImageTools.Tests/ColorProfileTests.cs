using System;
using System.IO;
using ImageMagick;
using ValnoRa.Base;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Base.Imaging;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "ImageTools.Tests")]

namespace ImageTools.Tests
{
	public class ColorProfileTests
	{
		static ColorProfileTests()
		{
			// The imaging classes name WPF's BitmapSource.
			WpfStandIn.Install();
		}

		[Fact]
		public void ColorProfileConvertsThePhotoToThePrinterProfile()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string path = Path.Combine(dir, "photo.jpg"), printer = Path.Combine(dir, "printer.icc");
			File.WriteAllBytes(printer, ColorProfiles.AdobeRGB1998.ToByteArray());
			using (var image = new MagickImage(new MagickColor(0, 255, 0), 20, 20))
				image.Write(path, MagickFormat.Jpeg);
			ServiceManager.AddService(new AtalasoftDotImageImagingService());

			// The source profile, a Windows colour folder's sRGB, is not on this machine: sRGB stands in.
			ImagingUtils.ApplyColorProfile(path, new Uri(Path.Combine(dir, "sRGB Color Space Profile.icm")), new Uri(printer), 80);

			using (var image = new MagickImage(path))
			{
				Assert.Equal(MagickFormat.Jpeg, image.Format);
				Assert.NotNull(image.GetColorProfile());
				// Pure sRGB green lies inside Adobe RGB's wider green: some red and blue join it.
				var pixel = image.GetPixels().GetPixel(10, 10).ToColor();
				Assert.True(pixel.R > 100 && pixel.B > 30, pixel.ToString());
			}
		}

		[Fact]
		public void APhotoPreparedWithItsMetadataIsWrittenUprightAtThePrintResolution()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string path = Path.Combine(dir, "photo.jpg"), print = Path.Combine(dir, "print.jpg");
			// A photo taken turned: to be shown rotated 90 degrees clockwise.
			using (var image = new MagickImage(MagickColors.Red, 40, 30))
			{
				var exif = new ExifProfile();
				exif.SetValue(ExifTag.Orientation, (ushort)6);
				exif.SetValue(ExifTag.Make, "TestCam");
				image.SetProfile(exif);
				image.Write(path, MagickFormat.Jpeg);
			}
			ServiceManager.AddService(new AtalasoftDotImageImagingService());

			new ImagePreparer(path) { Angle = 90, CopyMetadata = true }.PrepareToFile(print, 300, 200, 90);

			using (var image = new MagickImage(print))
			{
				Assert.Equal(30u, image.Width);
				Assert.Equal("TestCam", image.GetExifProfile().GetValue(ExifTag.Make).Value);
				Assert.Equal(1, image.GetExifProfile().GetValue(ExifTag.Orientation).Value);
				Assert.Equal(new Density(300, 200, DensityUnit.PixelsPerInch), image.Density);
			}
		}
	}
}
