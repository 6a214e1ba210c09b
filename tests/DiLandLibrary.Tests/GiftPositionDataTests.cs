using System.Drawing;
using System.Drawing.Imaging;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The gift's page previews, which the order preview and the editor ask the product for page by page.
	/// </summary>
	[Collection("DiLand domain")]
	public class GiftPositionDataTests
	{
		static GiftPositionDataTests()
		{
			WpfStandIn.Install();
		}

		public GiftPositionDataTests()
		{
			OutputProfilesTests.Connect(TestRepository.NewFolder());
		}

		[Fact]
		public void AGiftPagesPreviewsComeFromItsPage()
		{
			using (var uow = new UnitOfWork())
			{
				// The second page of the gift: its preview and a mask opaque at (10, 5) to (39, 24).
				System.IO.Directory.CreateDirectory(DiLandRepository.Current.ImagesDirectory.FullName);
				using (var mask = new Bitmap(80, 60, PixelFormat.Format32bppArgb))
				{
					using (var graphics = Graphics.FromImage(mask))
						graphics.FillRectangle(Brushes.Black, 10, 5, 30, 20);
					mask.Save(DiLandRepository.Current.ImagesDirectory.GetChildFile("position.png").FullName, ImageFormat.Png);
				}
				var gift = new MultiPageGiftProduct(uow) { NumberOfPages = 2 };
				gift.MultiPageGiftProductPages.Add(new MultiPageGiftProductPage(uow) { Page = 2, PreviewImage = "preview.png", ImagePositionOpacityMask = "position.png", ApplyOpacityMask = true, FlexyPreviewOverlay = "position.png" });
				var line = new OrderLine(uow) { Product = gift };
				new OrderImageOrderLineImage(uow) { OrderLine = line, Position = 0, ApplyCrop = true };
				new OrderImageOrderLineImage(uow) { OrderLine = line, Position = 1, ApplyCrop = true };

				Assert.Null(gift.GetGiftPositionData(line, 0));
				var hole = gift.GetGiftPositionData(line, 1).HolePositionBasedOnBackgroundImage;
				Assert.Equal(10, hole.X);
				Assert.Equal(5, hole.Y);

				// The editor's preview of that page takes its overlay's size; the first page has none.
				Assert.Null(gift.GetFlexyCompositionPreviewData(null, 0, 2));
				var preview = gift.GetFlexyCompositionPreviewData(null, 1, 2).PageSizeBasedOnBackgroundImage;
				Assert.Equal(new[] { 80.0, 60 }, new[] { (double)preview.Width, preview.Height });
			}
		}
	}
}
