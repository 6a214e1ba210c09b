using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using ValnoRa.Base.AtalasoftTools;
using ValnoRa.Extensions.Atalasoft.DotImage;
using Xunit;

namespace Imaging.Tests
{
	public class ImagingTests
	{
		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// A PNG file, the left half of one colour and the right half of another.
		static string MakeFile(string dir, string name, int width, int height, Color left, Color right)
		{
			string path = Path.Combine(dir, name);
			using (var bitmap = new Bitmap(width, height))
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(right);
				using (var brush = new SolidBrush(left))
					g.FillRectangle(brush, 0, 0, width / 2, height);
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
			return path;
		}

		static void Near(Color expected, Color actual, int tolerance = 12)
		{
			Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance,
				"expected " + expected + " got " + actual);
		}

		[Fact]
		public void SaturationFromMinus50DownMakesThePhotoGray()
		{
			// The slider value maps to a saturation factor, clamped at 0 (plain gray) from -50 down.
			var gray = AtalasoftDotImageUtils.ApplySaturation(new AtalaImage(4, 4, PixelFormat.Pixel24bppBgr, Color.FromArgb(200, 60, 40)), -75).GetPixelColor(0, 0);
			Assert.True(gray.R == gray.G && gray.G == gray.B, gray.ToString());
		}

		[Fact]
		public void AFailedCommandGivesBackTheSameImage()
		{
			var image = new AtalaImage(40, 40, PixelFormat.Pixel24bppBgr, Color.Red);
			// A crop outside the image fails: the same image comes back, still usable.
			var same = AtalasoftDotImageUtils.ApplyCommand(image, new CropCommand(new Rectangle(100, 100, 10, 10)));
			Assert.Same(image, same);
			Assert.Equal(40, same.Width);
		}

		[Fact]
		public void PrepareImageTurnsFillsOrBordersTheSlot()
		{
			string file = MakeFile(NewDir(), "wide.png", 300, 200, Color.Red, Color.Blue);

			// A landscape photo for a portrait slot is turned a quarter and cropped to fill it.
			using (var filled = DotImageHelper.PrepareImage(file, 100, 150, true, true))
			{
				Assert.Equal(new Size(100, 150), filled.Size);
				Near(Color.Red, filled.GetPixelColor(50, 5));
				Near(Color.Blue, filled.GetPixelColor(50, 145));
			}

			// Fitted without cropping into a square, with white bands above and below.
			using (var bordered = DotImageHelper.PrepareImage(file, 150, 150, false, true, true))
			{
				Assert.Equal(new Size(150, 150), bordered.Size);
				Near(Color.White, bordered.GetPixelColor(75, 5));
				Near(Color.Red, bordered.GetPixelColor(10, 75));
			}
		}

		[Fact]
		public void CompressImageShrinksTheLongerSideAndMultiPrintFillsPages()
		{
			string dir = NewDir();
			string file = MakeFile(dir, "photo.jpg", 300, 200, Color.Red, Color.Blue);

			Assert.Equal(file, DotImageHelper.CompressImage(file, 80, 0, 150, 0));
			var info = RegisteredDecoders.GetImageInfo(file);
			Assert.Equal(new Size(150, 100), info.Size);
			Assert.Equal(ImageType.Jpeg, info.ImageType);

			var pages = DotImageHelper.CreateMultiPrint(new ArrayList { file, file, file }, new Size(200, 100), 1, 2, false, true);
			Assert.Equal(2, pages.Count);
			using (var last = new AtalaImage((string)pages[1]))
			{
				Assert.Equal(new Size(200, 100), last.Size);
				Near(Color.White, last.GetPixelColor(150, 50));
			}
		}

		[Fact]
		public void SimpleWalletSpreadsAnUnevenCountOverThreeRows()
		{
			string file = MakeFile(NewDir(), "photo.png", 100, 100, Color.Lime, Color.Lime);

			// Three rows of three fit the page; seven copies give rows of 3, 2 and 2, centred by 15 px.
			using (var page = DotImageHelper.CreateSimpleWallet(file, new Size(100, 100), new Size(350, 350), 10, 7, false))
			{
				Near(Color.Lime, page.GetPixelColor(285, 65));
				Near(Color.Lime, page.GetPixelColor(175, 285));
				Near(Color.White, page.GetPixelColor(285, 285));
			}
		}

		[Fact]
		public void IndexPrintsHoldEveryImageInTheGrid()
		{
			string dir = NewDir();
			var builder = new IndexPrintBuilder { PageSize = new Size(400, 600), ColsAndRows = new Size(2, 2), FillImages = true };
			for (int i = 0; i < 5; i++)
			{
				builder.Files.Add(MakeFile(dir, i + ".png", 120, 160, Color.Lime, Color.Lime));
			}

			builder.BuildIndexPrints();

			Assert.Equal(2, builder.IndexPrints.Count);
			using (var first = new AtalaImage((string)builder.IndexPrints[0]))
			using (var second = new AtalaImage((string)builder.IndexPrints[1]))
			{
				Assert.Equal(new Size(400, 600), first.Size);
				// The top left cell holds an image, and on the second page only that cell does.
				Near(Color.Lime, first.GetPixelColor(110, 200));
				Near(Color.Lime, second.GetPixelColor(110, 200));
				Near(Color.White, second.GetPixelColor(300, 450));
			}
			builder.DeleteIndexPrints();
			Assert.False(File.Exists((string)builder.IndexPrints[0]));
		}

		[Fact]
		public void SamplePrintsSortByNameAndDropUnreadableFiles()
		{
			string dir = NewDir();
			string broken = Path.Combine(dir, "broken.jpg");
			File.WriteAllText(broken, "not an image");
			using (var builder = new SamplePrintBuilder { PageSize = new Size(250, 300), SingleImageSize = new Size(100, 100), FillImages = true })
			{
				builder.PageTopMargin = builder.PageBottomMargin = builder.PageLeftMargin = builder.PageRightMargin = 10;
				builder.HorizontalDistance = builder.VerticalDistance = 10;
				builder.Files.Add(new SamplePrintBuilder.SamplePrintFile(MakeFile(dir, "1.png", 200, 200, Color.Blue, Color.Blue), "b.jpg"));
				builder.Files.Add(new SamplePrintBuilder.SamplePrintFile(broken, "c.jpg"));
				builder.Files.Add(new SamplePrintBuilder.SamplePrintFile(MakeFile(dir, "2.png", 200, 200, Color.Red, Color.Red), "a.jpg"));

				builder.BuildPrints();

				Assert.Equal(2, builder.Files.Count);
				Assert.Single(builder.Prints);
				using (var page = new AtalaImage((string)builder.Prints[0]))
				{
					Assert.Equal(new Size(250, 300), page.Size);
					// Header 50 high from y 10, the grid from y 70: a.jpg first, b.jpg beside it.
					Near(Color.Red, page.GetPixelColor(60, 90));
					Near(Color.Blue, page.GetPixelColor(170, 90));
					Near(Color.White, page.GetPixelColor(60, 250));
				}
				builder.DeletePrints();
			}
		}

		[Fact]
		public void ToolkitRotateKeepingTheSizeKeepsTheCanvas()
		{
			using (var bitmap = new Bitmap(40, 20))
			using (var image = new Toolkit.DravezaImage(bitmap))
			{
				image.Rotate(90, true);
				Assert.Equal(new Size(40, 20), new Size(image.Width, image.Height));
			}
		}
	}
}
