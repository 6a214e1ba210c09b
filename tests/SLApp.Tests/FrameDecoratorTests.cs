using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "SLApp.Tests")]

namespace SLApp.Tests
{
	// One collection with ImageCorrectionTests: both set DiLandRepository.Current.
	[Collection("Repository")]
	public class FrameDecoratorTests
	{
		static FrameDecoratorTests()
		{
			WpfStandIn.Install();
		}

		// A frame the editor offers as a decorator (a file of the frames directory) is drawn over
		// the photo, which shows in the frame's window, scaled with the frame.
		[Fact]
		public void AFrameChosenAsDecoratorShowsThePhotoInItsWindow()
		{
			var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			DiLandRepository.Current = new DiLandRepository(root);
			Directory.CreateDirectory(DiLandRepository.Current.FramesDirectory.FullName);
			ServiceManager.AddService(new AtalasoftDotImageImagingService());
			using (var frame = new Bitmap(100, 80, PixelFormat.Format32bppArgb))
			{
				using (var graphics = Graphics.FromImage(frame))
				{
					graphics.Clear(Color.Gold);
					graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
					graphics.FillRectangle(new SolidBrush(Color.Transparent), 20, 10, 60, 50);
				}
				frame.Save(Path.Combine(DiLandRepository.Current.FramesDirectory.FullName, "Gold.png"), ImageFormat.Png);
			}
			var provider = new MyFlexyImageProvider(null);

			var decorator = provider.GetDecorator("Gold.png");

			Assert.False(decorator.CanChangeDefaultProportion());
			var window = decorator.GetImagePosition(new System.Windows.Rect(0, 0, 50, 40));
			Assert.Equal(new[] { 10, 5, 29.5, 24.5 }, new[] { window.X, window.Y, window.Width, window.Height });
			Assert.Null(provider.GetDecorator("Missing.png"));
		}

		// A photo corrected in the composition editor is previewed from the -UR copy the editor writes
		// (FlexyCompositionEditorView's updateReducedFile; PhotoItem's edits write it too).
		[Fact]
		public void APhotoCorrectedInTheEditorIsPreviewedFromItsCorrectedCopy()
		{
			var orders = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Order1"));
			using (var photo = new Bitmap(4, 4))
				photo.Save(Path.Combine(orders.FullName, "photo-UR.jpg"), ImageFormat.Jpeg);
			var provider = new MyFlexyImageProvider(new ValnoRa.Base.IO.DirectoryInfoEx(orders.Parent.FullName));

			Assert.NotNull(provider.GetBitmapImage(true, "Order1/photo", ValnoRa.ZenmeNix.Flexy.FlexyImageSource.UserImage, System.Windows.Size.Empty, null, 0));
			orders.Parent.Delete(true);
		}
	}
}
