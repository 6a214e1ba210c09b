using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.SL.SilverlightApp;
using Xunit;

namespace SLApp.Tests
{
	public class ImageCorrectionTests
	{
		// The commands OrderProcessor2 sends the server to prepare a page's photo (through
		// LeadtoolsImagingUtils.PrepareImage): the crop, the size limit, then the effects in order,
		// leaving out effects whose value is zero.
		[Fact]
		public void PreparationCommandsCropThenResizeThenTheSetEffects()
		{
			var correction = new ImageCorrection { CropRect = new Int32Rect(10, 20, 300, 200), MaxSize = 2448 };
			correction.Commands.Add(new ImageCommand(ImageEffect.Brightness, 0.5));
			correction.Commands.Add(new ImageCommand(ImageEffect.Contrast, 0));
			correction.Commands.Add(new ImageCommand(ImageEffect.Sepia, 1));

			var xml = XElement.Parse(correction.GetStringCommands());

			Assert.Equal(new[] { "Crop 10 20 300 200", "Resize 2448 2448", "Correction 0.5", "Sepia" },
				xml.Elements().Select(x => string.Join(" ", new[] { x.Name.LocalName }.Concat(x.Attributes().Select(a => a.Value)))));
		}
	}
}
