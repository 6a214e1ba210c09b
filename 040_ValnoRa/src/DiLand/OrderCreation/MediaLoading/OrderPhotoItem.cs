/*
 * Presents an image already in an order line as a photo item. Its full file sits in the order's
 * full-images directory under the original image's file name. Cloning produces a file-based item
 * from the original file.
 */
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	internal class OrderPhotoItem : PhotoItem
	{
		private readonly string fileName;
		private readonly FileInfoEx fullFile;
		private readonly OrderLineImage orderLineImage;
		private readonly FileInfoEx originalFile;

		public OrderPhotoItem(OrderLineImage orderLineImage, MediaGroup parent)
			: base(orderLineImage.OrderLine.Order, parent)
		{
			this.orderLineImage = orderLineImage;
			fileName = orderLineImage.GetOriginalImageFile().Name;
			fullFile = order.FullImagesDirectory.GetChildFile(fileName);
			originalFile = orderLineImage.GetOriginalImageFile();
		}

		public override FileInfoEx FullFile
		{
			get { return fullFile; }
		}

		public override string Name
		{
			get { return orderLineImage.OriginalName; }
		}

		protected override string FullFileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Intentionally does nothing.
		/// </summary>
		public override void Copy()
		{
		}

		public override void GenerateThumbnailInternal()
		{
			Initialize();
		}

		protected override OrderLineImage CreateOrderLineImage()
		{
			return orderLineImage;
		}

		protected override PhotoItem GetClonedInternal()
		{
			// The clone is file-based, so it is no longer tied to this order-line image.
			return new FilePhotoItem(order, originalFile.FullName, Parent, null);
		}

		protected override FileInfoEx GetFileToUseByWidth(int width)
		{
			// For example, any width at or below LargeThumbnailSize uses the reduced file if it
			// exists. Larger widths, or a missing reduced file, fall back to the original.
			if (width <= PhotoItemConsts.LargeThumbnailSize)
			{
				var reducedFile = order.TEMP_GetReducedFile(fileName);
				if (reducedFile.Exists)
				{
					return reducedFile;
				}
			}
			return originalFile;
		}

		protected override void InitializeInternal()
		{
		}
	}
}
