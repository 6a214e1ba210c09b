/*
 * Resolves and loads the images shown by `PageImageControl` elements when order pages are composed
 * in WPF. `PreloadImages` parses a XAML layout string and loads each distinct `ItemId` once into a
 * dictionary of frozen bitmaps. `ApplyImages` then walks a live element tree and assigns each
 * control either its dictionary entry or a freshly loaded image. `GetPreloadedImage` does the
 * actual work: it derives a target decode size from the control or from a maximum size and DPI,
 * caps it for previews, then picks the loading route from the control's `PageImageSource`. That
 * route is either a database `OrderLineImage` or a file under one of the repository directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Data.Filtering;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain.Products;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
	public static class OrderPageCompositionHelper {
		/// <summary>
		/// A control uses the dictionary entry only when it has a non-empty `ItemId` present in
		/// `images`. Every other control, including all controls when `images` is null, is loaded
		/// on the spot with the same parameters.
		/// </summary>
		public static void ApplyImages(DependencyObject element, OrderLine orderLine, bool isPreview, bool isSample, Size maxImageSize, int dpiX, int dpiY, Dictionary<string, ImageSource> images = null) {
			foreach(PageImageControl c in element.GetVisualChildren<PageImageControl>()) {
				if (images != null && !string.IsNullOrEmpty(c.ItemId) && images.ContainsKey(c.ItemId)) {
					c.Source = images[c.ItemId];
				}
				else {
					c.Source = GetPreloadedImageAsBitmapSource(c, orderLine, isPreview, isSample, maxImageSize, dpiX, dpiY);
				}
			}
		}

		/// <summary>
		/// Returns null for samples, clipart, empty or unknown references, and missing repository
		/// images, so callers must handle null.
		/// </summary>
		public static IImage GetPreloadedImage(PageImageControl c, OrderLine orderLine, bool isPreview, bool isSample, Size maxImageSize, int dpiX, int dpiY) {
			// Le card una volta imapaginate vengono ottimizzate per ridurre le dimensioni di memoria. Quindi non possiamo più lavorarci.
			// In stampa/preview, se un prodotto è card questo flag viene settato per fargli aprire l'immagine una singola volta a schermo intero, e quelle a parte nelle dimensioni corrette.
			// In editing, una card vuole sempre le immagini della dimensione corretta.
			if (orderLine.Product != null && orderLine.Product.IsPassportPhoto && c.Tag == null) {
				isPreview = false;
			}

			Size size;
			bool adjustAspectRatio = false;
			// An explicit control size is converted from its own units to pixels at the given DPI;
			// only then can `UniformToFill` request aspect-ratio adjustment. Without an explicit
			// size, the decode size is `maxImageSize` scaled by the control's width and height
			// ratios.
			if (c.Height > 0 && c.Width > 0) {
				size = new Size() {
                    Width = MeasureUtils.ConvertPxToPixel(c.Width, dpiX),
                    Height = MeasureUtils.ConvertPxToPixel(c.Height, dpiY)
                };
				adjustAspectRatio = c.Stretch == Stretch.UniformToFill;
			}
			else {
				size = new Size() {
					Width = MeasureUtils.ConvertPxToPixel(maxImageSize.Width * c.DecodeWidthRatio, dpiX),
					Height = MeasureUtils.ConvertPxToPixel(maxImageSize.Height * c.DecodeHeightRatio, dpiY)
				};
			}

			// Only the width is tested against the limit. A 1400x500 target is reduced to its
			// inner size within a 700x700 box, while a 500x1400 target is left unchanged.
			if (isPreview) {
				const int previewSizeLimit = 700;
				Size sizeLimit = new Size(previewSizeLimit, previewSizeLimit);
				if (size.Width > sizeLimit.Width) {
					size = size.GetInnerSize(sizeLimit);
				}
			}

			switch (c.PageImageSource) {
				case PageImageSource.Default:
					if (!isSample) {
						string attachedFileId = c.ImageRefId;
						if (string.IsNullOrEmpty(attachedFileId)) {
							return null;
						}

						OrderLineImage image = null;
						// Problemi di locking identificati al momento del caricamento dell'ordine
						using (Session session = new Session()) {
							var images = new XPCollection<OrderLineImage>(session, new BinaryOperator("GlobalUniqueId", attachedFileId));
							var imageObject = images.FirstOrDefault();
							if (imageObject != null) {
								image = orderLine.Session.GetObjectByKey<OrderLineImage>(imageObject.Oid);
							}
						}

						if (image != null) {
							Rect? cropArea = null;
							Size? on = null;
							// Cropping applies only when both crop dimensions are positive, and it
							// passes along the original dimensions the crop was measured against.
							if (c.CropWidth > 0 && c.CropHeight > 0) {
								cropArea = new Rect(c.CropX, c.CropY, c.CropWidth, c.CropHeight);
								on = new Size(c.CropOriginalWidth, c.CropOriginalHeight);
							}
							IImage result = image.GetImageSourceAsImage(isPreview, size, adjustAspectRatio, c.AdjustOrientation, cropArea, on);
							if (result != null && c.AdjustOrientation) {
								if (isPreview && orderLine.Product is MultiPhotoProduct) {
									size = orderLine.Product.GetDefaultCropSize(Size.Empty).GetInnerSize(size);
								}
								// Rotates by 270 when the image's orientation disagrees with the
								// target's. For example, a 3000x2000 result with a 600x900 target
								// is turned; square images or square targets never are. For
								// multi-photo previews, the target is first replaced by the
								// product's default crop size fitted inside it.
								if ((result.PixelHeight > result.PixelWidth && size.Height < size.Width) || (result.PixelHeight < result.PixelWidth && size.Height > size.Width)) {
									result.Rotate(270);
								}
							}

							return result;
						}
					}
					else {
						return null;
					}
					// Reached when no `OrderLineImage` matches the reference, so the method falls
					// through to return null.
					break;
				case PageImageSource.Clipart:
					return null;
				case PageImageSource.Background:
					if (isPreview) {
						// Previews open the sibling file with the `.tiny` extension instead of the
						// full background.
						return ImagingUtils.OpenImage(Path.ChangeExtension(DiLandRepository.Current.BackgroundsDirectory.GetChildFile(c.ImageRefId).FullName, ".tiny"));
					}
					else {
						return ImagingUtils.OpenImage(DiLandRepository.Current.BackgroundsDirectory.GetChildFile(c.ImageRefId).FullName);
					}
				case PageImageSource.Frame:
					FileInfoEx frameFile = DiLandRepository.Current.FramesDirectory.GetChildFile(c.ImageRefId);
					return ImagingUtils.OpenResizedImage(frameFile.FullName, size, ImageDecodeResizeMode.Inner, 0);
				case PageImageSource.Foreground:
					return ImagingUtils.OpenImage(DiLandRepository.Current.ForegroundsDirectory.GetChildFile(c.ImageRefId).FullName);
				case PageImageSource.SpecialGraphic:
					string specialGraphicsPath = DiLandRepository.Current.SpecialGraphicsDirectory.FullName;
					string specialGraphicsImagePath = Path.Combine(specialGraphicsPath, c.ImageRefId);
					return ImagingUtils.OpenImage(specialGraphicsImagePath);
				case PageImageSource.EasyPrint:
					string easyPrintPath = DiLandRepository.Current.EasyPrintDirectory.FullName;
					string easyPrintImagePath = Path.Combine(easyPrintPath, c.ImageRefId);
					return ImagingUtils.OpenImage(easyPrintImagePath);
				case PageImageSource.File:
					string imagePath = c.ImageRefId;
					// Relative paths are resolved against the order's images directory; rooted
					// paths are used as given.
					if (!Path.IsPathRooted(imagePath)) {
						imagePath = Path.Combine(orderLine.Order.FullImagesDirectory.FullName, imagePath);
					}
					return ImagingUtils.OpenImage(imagePath);
				case PageImageSource.RepositoryImage:
					FileInfoEx repositoryImage = DiLandRepository.Current.ImagesDirectory.GetChildFile(c.ImageRefId);
					if (repositoryImage.Exists) {
						return ImagingUtils.OpenResizedImage(repositoryImage.FullName, size, ImageDecodeResizeMode.Inner, 0);
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// Freezing makes the bitmap read-only, so WPF can share it across threads. The bitmap is
		/// read from the `IImage` before that wrapper is disposed, and it is returned to the
		/// caller.
		/// </summary>
		public static BitmapSource GetPreloadedImageAsBitmapSource(PageImageControl c, OrderLine orderLine, bool isPreview, bool isSample, Size maxImageSize, int dpiX, int dpiY) {
			IImage image = GetPreloadedImage(c, orderLine, isPreview, isSample, maxImageSize, dpiX, dpiY);
			if (image != null) {
				BitmapSource result = image.BitmapSource;
				if (result != null && result.CanFreeze) {
					result.Freeze();
				}
				image.Dispose();
				return result;
			}

			return null;
		}

		/// <summary>
		/// The first control seen for each `ItemId` decides its image. Null results are not stored,
		/// so `ApplyImages` will try loading those controls again.
		/// </summary>
		public static Dictionary<string, ImageSource> PreloadImages(string layout, OrderLine orderLine, bool isPreview, bool isSample, Size maxImageSize, int dpiX, int dpiY) {
			var result = new Dictionary<string, ImageSource>();
			FrameworkElement li = XamlUtils.ConvertStringToObject<FrameworkElement>(layout);
			foreach (PageImageControl c in li.GetVisualChildren<PageImageControl>()) {
				if (!string.IsNullOrEmpty(c.ItemId) && !result.ContainsKey(c.ItemId)) {
					var imageSource = GetPreloadedImageAsBitmapSource(c, orderLine, isPreview, isSample, maxImageSize, dpiX, dpiY);
					if (imageSource != null) {
						result.Add(c.ItemId, imageSource);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// `UsedMask` holds XAML. A `Brush` is used directly as the opacity mask; any other object
		/// is cast to `PageImageControl`, and its `ImageRefId` is looked up among the mask images.
		/// </summary>
		private static void ApplyOpacity(PageImageControl c, Size size) {
			if (StringUtils.IsValid(c.UsedMask)) {
				DependencyObject maskObject = XamlUtils.ConvertStringToObject<DependencyObject>(c.UsedMask);
				if (maskObject is Brush) {
					c.OpacityMask = ((Brush)maskObject);
				}
			    else {
			        PageImageControl maskId = (PageImageControl) maskObject;
			        ImageSource mask = GetImage(PageImageSource.Mask, maskId.ImageRefId, size);
			        c.OpacityMask = new ImageBrush(mask);
			    }
			}
		}

		/// <summary>
		/// Searches exactly two directory levels, category then subcategory, under the chosen root
		/// and returns the first file named `id`. Frames are opened directly from the frames
		/// directory. Sources without a root, or names with no match, yield null.
		/// </summary>
		private static ImageSource GetImage(PageImageSource source, string id, Size size) {
			DirectoryInfoEx rootDir = null;
			switch (source) {
				case PageImageSource.Clipart:
					rootDir = DiLandRepository.Current.ClipartsDirectory;
					break;
				case PageImageSource.Background:
					rootDir = DiLandRepository.Current.GraphicsDirectory.GetChildDirectory("Backgrounds");
					break;
				case PageImageSource.Mask:
					rootDir = DiLandRepository.Current.GraphicsDirectory.GetChildDirectory("Borders");
					break;
				case PageImageSource.Frame:
					FileInfoEx framePath = DiLandRepository.Current.FramesDirectory.GetChildFile(id);
					return ImagingUtils.OpenImage(framePath.FullName).BitmapSource;
			}
			if (rootDir != null) {
				foreach (DirectoryInfoEx categoryDir in rootDir.GetDirectories("*")) {
					foreach (DirectoryInfoEx subcategoryDir in categoryDir.GetDirectories("*")) {
						FileInfoEx file = subcategoryDir.GetChildFile(id);
						if (file.Exists) {
							Uri uri = new Uri(file.FullName);
							if (!size.IsEmpty) {
								return ImagingUtils.OpenImage(file.FullName).BitmapSource;
							}
							return new BitmapImage(uri);
						}
					}
				}
			}
			return null;
		}
	}
}
