using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.ZenmeNix.Flexy;
using Xunit;

namespace SLApp.Tests
{
	[Collection("Repository")]
	public class ImageCorrectionTests
	{
		static ImageCorrectionTests()
		{
			WpfStandIn.Install();
		}

		static string[] Sent(ImageCorrection correction)
		{
			return XElement.Parse(correction.GetStringCommands()).Elements()
				.Select(x => string.Join(" ", new[] { x.Name.LocalName }.Concat(x.Attributes().Select(a => a.Name.LocalName + "=" + a.Value)))).ToArray();
		}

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
			// The photo editor's buttons (EditImageProcessView) go under the names the helper reads.
			correction.Commands.Add(new ImageCommand(ImageEffect.AutoLevel, 1));
			correction.Commands.Add(new ImageCommand(ImageEffect.Sharpen, 2));
			correction.Commands.Add(new ImageCommand(ImageEffect.BlackAndWhite, 1));

			Assert.Equal(new[] { "Crop X=10 Y=20 Width=300 Height=200", "Resize Width=2448 Height=2448", "Correction Brightness=0.5", "Sepia",
				"Correction AutoLevels=1", "Correction Sharpness=2", "Blackwhite" }, Sent(correction));
		}

		// The kiosk's automatic red-eye removal, which PrepareImage (with preview) and
		// PhotoItem.RenderToFile (without) add, is sent as the helper's Redeye command.
		[Fact]
		public void AutomaticRedEyeRemovalIsSent()
		{
			var correction = new ImageCorrection();
			correction.Commands.Add(new ImageCommand(ImageEffect.AutoRedEye, 1));
			correction.Commands.Add(new ImageCommand(ImageEffect.RemoveRedEye, 1));

			Assert.Equal(new[] { "Redeye", "Redeye" }, Sent(correction));
		}

		// The filter chosen for a photo (PhotoItem.SetFilter, as ChangeFilterProcessView sets it) is
		// sent as its commands from the repository's Filters.xml.
		[Fact]
		public void APhotosFilterIsSentAsItsCommands()
		{
			var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			DiLandRepository.Current = new DiLandRepository(root);
			Directory.CreateDirectory(DiLandRepository.Current.FiltersDirectory.FullName);
			File.WriteAllText(DiLandRepository.Current.FiltersDirectory.GetChildFile("Filters.xml").FullName,
				"<Filters><Filter Id=\"3\" Name=\"Vivid\"><Correction Contrast=\"4\" /><Sepia /></Filter></Filters>");
			var photo = new PhotoItem(null, DiLandRepository.Current.OrdersDirectory);

			photo.SetFilter(3);

			Assert.Equal(new[] { "Correction Contrast=4", "Sepia" }, Sent(new ImageCorrection { Commands = photo.Commands }));
			Directory.Delete(root, true);
		}

		// A print with a frame (FullEditImageProcessView's one-page composition, the photo its user
		// image) gets the corrections made to its photo: EditPhotosView copies them in with
		// PhotoItem.CopyImageCommandToComposition.
		[Fact]
		public void AFramedPrintsPhotoTakesThePhotosCorrections()
		{
			var composition = new FlexyComposition();
			var page = new FlexyPage(composition);
			page.Items.Add(new FlexyImage(page) { ImageSource = FlexyImageSource.UserImage });
			composition.Pages.Add(page);
			var photo = new PhotoItem(null, new ValnoRa.Base.IO.DirectoryInfoEx(Path.Combine(Path.GetTempPath(), "Order1"), false)) { CompositionOrderItem = new CompositionOrderItem { Composition = composition } };
			photo.Commands.Add(new ImageCommand(ImageEffect.Sepia, 1));

			photo.CopyImageCommandToComposition();

			Assert.Equal(ImageEffect.Sepia, page.Items.OfType<FlexyImage>().Single().Commands.Single().Effect);
		}
	}
}
