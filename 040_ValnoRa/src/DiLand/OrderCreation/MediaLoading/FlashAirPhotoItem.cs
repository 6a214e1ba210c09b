/*
 * Gives an order a photo whose source is the URI held by a FlashAirImage, downloading it into the
 * order's full-images directory the first time it is needed. CopyLocal does the download and then
 * Initialize, guarded by a lock and the Copied flag, so later calls do no work. Copy,
 * BeforeWorkingOnFile and GenerateThumbnailInternal all call CopyLocal first, so no read of the
 * local file happens before it exists. InitializeInternal reads pixel size, EXIF date and rotation
 * from that local copy and derives the crop rectangle from them.
 */
using ValnoRa.Base;
using System;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.IO;
using System.Net;
using ValnoRa.Base.Imaging;
using System.Windows;
using System.IO;
using ValnoRa.DiLand.Library.Domain;
using System.Net.NetworkInformation;
using ValnoRa.Base.Collections;
using System.Windows.Interop;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	internal class FlashAirPhotoItem : PhotoItem
	{
		public FlashAirPhotoItem (Order order, MediaGroup parent, FlashAirImage flashAirImage, string fileName)
			: base(order, parent)
		{
			this.flashAirImage = flashAirImage;
			this.fileName = fileName;
			// The local path is fixed here, so clones and repeat calls all point at the same file.
			this.fullFile = order.FullImagesDirectory.GetChildFile (fileName);
		}

		/// <summary>
		/// Serializes CopyLocal so callers on different threads cannot download the same file at
		/// once.
		/// </summary>
		private readonly object copyLocalSyncObject = new object ();
		private readonly string fileName;
		private readonly FlashAirImage flashAirImage;
		private readonly FileInfoEx fullFile;

		public override FileInfoEx FullFile { get { return fullFile; } }

		public override string Name { get { return fileName; } }
		protected override string FullFileName { get { return fileName; } }

		public override void Copy ()
		{
			CopyLocal ();
		}

		public override void CopyLocal ()
		{
			lock (copyLocalSyncObject) {
				if (!Copied) {
					// A file already on disk, for example from a clone, is reused without
					// downloading it again.
					if (!fullFile.Exists) {
						using (var client = new WebClient ()) {
							client.DownloadFile (flashAirImage.Uri, fullFile.FullName);
						}
						// Resets the downloaded file's attributes, such as read-only, to plain
						// Normal.
						fullFile.Attributes = FileAttributes.Normal;
					}
					Initialize ();
				}
				// Copied is set even when nothing was downloaded, so the next call returns at
				// once.
				Copied = true;
			}
		}

		public override void GenerateThumbnailInternal ()
		{
			CopyLocal ();
			Initialize ();
			// Only an embedded thumbnail is used; without one hasThumb stays unchanged and no
			// thumbnail file is written.
			using (var image = ImagingUtils.GetEmbeddedThumbnail(fullFile.FullName)) {
				if (image != null) {
					image.Save (thumbFile.FullName, ImageFileFormat.Jpeg, 90);
					hasThumb = true;
				}
			}
		}

		protected override void BeforeWorkingOnFile ()
		{
			base.BeforeWorkingOnFile ();
			CopyLocal ();
		}

		protected override OrderLineImage CreateOrderLineImage ()
		{
			return new OrderImageOrderLineImage(order.Session) { OriginalFileName = fullFile.Name, FileName = fullFile.Name};
		}

		protected override PhotoItem GetClonedInternal ()
		{
			return new FlashAirPhotoItem (order, Parent, flashAirImage, fileName);
		}

		/// <summary>
		/// There is one local file, so every requested width gets the full image.
		/// </summary>
		protected override FileInfoEx GetFileToUseByWidth (int width)
		{
			return fullFile;
		}

		protected override void InitializeInternal ()
		{
			var file = fullFile;
			PixelSize = ImagingUtils.GetImageSizeInPixel (file.FullName);
			var date = ImagingUtils.GetExifDateTaken (file.FullName);
			if (date != null) {
				DateTaken = (DateTime)date;
			}
			Angle = ImagingUtils.GetExifRotationAngle (file.FullName);
			// A 90 or 270 degree rotation swaps the sides: a 4000x3000 image tagged 90 becomes
			// 3000x4000.
			if (Angle % 180 != 0) {
				PixelSize = SizeUtils.GetInvertedSize (PixelSize);
			}
			var cropSize = CropSize;
			if (cropSize.IsEmpty) {
				CropRect = Rect.Empty;
			} else {
				// A width of 0 means no crop has been chosen yet, so a crop of CropSize is fitted
				// inside the whole image; an existing crop is kept.
				if (CropRect.Width == 0) {
					CropRect = SizeUtils.GetInnerRect (new Rect (0, 0, PixelSize.Width, PixelSize.Height), CropSize, CanAdjustCrop);
				}
			}
		}
	}
}
