using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Atalasoft.Imaging;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImageEffectServices;
using Xunit;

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
	}
}
