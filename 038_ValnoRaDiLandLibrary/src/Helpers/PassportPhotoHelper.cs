using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.Library.Helpers {
	/// <summary>
	/// Lays out passport photo sheets (a grid of the same photo, with the portrait, the logo, cut
	/// lines and the details the product asks for), finds a photo's crop from its face and draws
	/// the face guides over the crop. Sizes are in px unless named in mm.
	/// </summary>
	public static class PassportPhotoHelper {
		public static readonly Size LogoSizeOnHorizontal = new Size(MeasureUtils.ConvertMmToPx(30), MeasureUtils.ConvertMmToPx(45));

		public static readonly Size LogoSizeOnVertical = new Size(MeasureUtils.ConvertMmToPx(45), MeasureUtils.ConvertMmToPx(30));

		/// <summary>
		/// One sheet per photo (each cell shows it), or, with multiple photos per page, the photos
		/// one a cell over as many sheets as they need.
		/// </summary>
		public static void CreatePages(OrderLine orderLine, int rows, int columns, bool allowsMultiplePhotosPerPage, ProductOrientation orientation, double width, double height,
			double horizontalSpacing, double spacing, bool printCutHelpers, bool includesPortrait, string logoFile, bool printValidationReport, bool printDetails) {
			var images = orderLine.Images.OrderBy(x => x.Position).ToList();
			int cells = Math.Max(1, rows * columns);
			var sheets = allowsMultiplePhotosPerPage
				? Enumerable.Range(0, (images.Count + cells - 1) / cells).Select(i => images.Skip(i * cells).Take(cells).ToList()).ToList()
				: images.Select(x => Enumerable.Repeat(x, cells).ToList()).ToList();

			int pageNumber = 0;
			foreach (List<OrderLineImage> sheet in sheets) {
				Size pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);
				var canvas = new Canvas { Width = pageSize.Width, Height = pageSize.Height, Background = Brushes.White };
				bool horizontal = orientation == ProductOrientation.Horizontally;
				Rect area = new Rect(new Point(0, 0), pageSize);

				// The portrait takes half of the sheet: the left half when horizontal, the top one
				// when vertical.
				if (includesPortrait) {
					Rect portrait = horizontal ? new Rect(0, 0, area.Width / 2, area.Height) : new Rect(0, 0, area.Width, area.Height / 2);
					portrait.Inflate(-spacing, -spacing);
					canvas.Children.Add(CreatePagesUtils.GetImageElement(Brushes.White, new Thickness(0), sheet[0], portrait));
					area = horizontal ? new Rect(area.Width / 2, 0, area.Width / 2, area.Height) : new Rect(0, area.Height / 2, area.Width, area.Height / 2);
				}

				Size logoSize = logoFile == null ? new Size(0, 0) : horizontal ? LogoSizeOnHorizontal : LogoSizeOnVertical;
				double gridWidth = columns * width + (columns - 1) * horizontalSpacing;
				double gridHeight = rows * height + (rows - 1) * spacing;
				double left = area.X + Math.Max(0, (area.Width - gridWidth - logoSize.Width) / 2);
				double top = area.Y + Math.Max(0, (area.Height - gridHeight - (printDetails ? MeasureUtils.ConvertMmToPx(5) : 0)) / 2);

				int index = 0;
				for (int row = 0; row < rows; row++) {
					for (int column = 0; column < columns && index < sheet.Count; column++, index++) {
						var cell = new Rect(left + column * (width + horizontalSpacing), top + row * (height + spacing), width, height);
						canvas.Children.Add(CreatePagesUtils.GetImageElement(Brushes.White, new Thickness(0), sheet[index], cell));
						if (printCutHelpers) {
							var cut = new Rectangle { Width = cell.Width, Height = cell.Height, Stroke = Brushes.LightGray, StrokeThickness = 1 };
							Canvas.SetLeft(cut, cell.X);
							Canvas.SetTop(cut, cell.Y);
							canvas.Children.Add(cut);
						}
					}
				}

				if (logoFile != null) {
					var logo = new Image { Source = ImagingUtils.GetBitmapImageOrNull(logoFile, true), Width = logoSize.Width, Height = logoSize.Height, Stretch = Stretch.Uniform };
					Canvas.SetLeft(logo, left + gridWidth);
					Canvas.SetTop(logo, top);
					canvas.Children.Add(logo);
				}

				if (printDetails) {
					var details = new TextBlock {
						Text = string.Format("{0} - {1:d} - {2}", orderLine.Order.DisplayedNumber, orderLine.Order.Date, orderLine.Product.Name),
						FontSize = MeasureUtils.ConvertMmToPx(3),
						Foreground = Brushes.Black
					};
					Canvas.SetLeft(details, left);
					Canvas.SetTop(details, top + gridHeight + MeasureUtils.ConvertMmToPx(1));
					canvas.Children.Add(details);
				}

				pageNumber++;
				orderLine.Pages.Add(new OrderPage(orderLine.Session) {
					Layout = XamlUtils.ConvertObjectToString(canvas),
					FileName = "Page" + pageNumber.ToString("000") + ".jpg",
					Quantity = 1
				});
			}
		}

		/// <summary>
		/// The crop (in the photo's pixels) that prints the face at faceHeightInMm on a print of
		/// printSizeInMm: centred on the face, moved down by offsetInMm, or with the face's top at
		/// a tenth of the print's height when fromFaceTop. Empty without a face height.
		/// </summary>
		public static Rect? GetCropRect(Size printSizeInMm, Rect faceRect, double offsetInMm, double faceHeightInMm, bool fromFaceTop) {
			if (faceHeightInMm <= 0 || faceRect.IsEmpty || faceRect.Height <= 0) {
				return Rect.Empty;
			}
			double pixelsPerMm = faceRect.Height / faceHeightInMm;
			double width = printSizeInMm.Width * pixelsPerMm, height = printSizeInMm.Height * pixelsPerMm;
			double x = faceRect.X + faceRect.Width / 2 - width / 2;
			double y = fromFaceTop
				? faceRect.Y - height / 10
				: faceRect.Y + faceRect.Height / 2 - height / 2 - offsetInMm * pixelsPerMm;
			return new Rect(x, y, width, height);
		}

		/// <summary>
		/// The face guides over a crop of the given size: an oval, a rectangle, or the lines of the
		/// face's top and chin and of the eyes (the limits as dashed lines).
		/// </summary>
		public static FrameworkElement GetInsideCropElement(Size parentElementSize, PassportPhotoProductFaceType faceType, PassportPhotoBiometricInfo biometrics) {
			if (biometrics.Width <= 0 || biometrics.Height <= 0 || biometrics.FaceHeight <= 0) {
				return null;
			}
			double scaleX = parentElementSize.Width / biometrics.Width, scaleY = parentElementSize.Height / biometrics.Height;
			var canvas = new Canvas { Width = parentElementSize.Width, Height = parentElementSize.Height };
			double faceTop = biometrics.FacePositionFromTop * scaleY;
			double faceHeight = biometrics.FaceHeight * scaleY;
			double faceWidth = biometrics.FaceWidth * scaleX;
			switch (faceType) {
				case PassportPhotoProductFaceType.Oval:
				case PassportPhotoProductFaceType.Rectangle:
					Shape shape = faceType == PassportPhotoProductFaceType.Oval ? (Shape)new Ellipse() : new Rectangle();
					shape.Width = faceWidth;
					shape.Height = faceHeight;
					shape.Stroke = Brushes.Red;
					shape.StrokeThickness = 2;
					Canvas.SetLeft(shape, (parentElementSize.Width - faceWidth) / 2);
					Canvas.SetTop(shape, faceTop);
					canvas.Children.Add(shape);
					break;
				default:
					AddLine(canvas, faceTop, false);
					AddLine(canvas, faceTop + faceHeight, false);
					if (biometrics.MaxFaceHeight > biometrics.FaceHeight) {
						AddLine(canvas, faceTop + biometrics.MaxFaceHeight * scaleY, true);
					}
					if (biometrics.EyesToBottomDistance > 0) {
						AddLine(canvas, parentElementSize.Height - biometrics.EyesToBottomDistance * scaleY, false);
					}
					if (biometrics.MaxEyesToBottomDistance > biometrics.EyesToBottomDistance) {
						AddLine(canvas, parentElementSize.Height - biometrics.MaxEyesToBottomDistance * scaleY, true);
					}
					break;
			}
			return canvas;
		}

		public static string GetDefaultIconName(int rows, int columns, bool includesPortrait, bool isBioProduct, bool isBioEnabled) {
			if (isBioProduct && isBioEnabled) {
				return "PassportPhotosBio.png";
			}
			return rows * columns == 1 && !includesPortrait ? "PassportPhoto.png" : "PassportPhotos.png";
		}

		/// <summary>
		/// The logo field's header with the size the logo is printed at.
		/// </summary>
		public static string GetPassportLogoFieldHeader(ProductOrientation orientation) {
			Size size = orientation == ProductOrientation.Horizontally ? LogoSizeOnHorizontal : LogoSizeOnVertical;
			return string.Format("{0} ({1:0} x {2:0} mm)", LocManager.GetString("S_Config_Products_PassportPhotos_PassportLogo"),
				MeasureUtils.ConvertPxToMm(size.Width), MeasureUtils.ConvertPxToMm(size.Height));
		}

		public static bool IsCropOutOfBound(Rect rect, double pixelWidth, double pixelHeight) {
			return rect.IsEmpty || rect.X < 0 || rect.Y < 0 || rect.Right > pixelWidth || rect.Bottom > pixelHeight;
		}

		private static void AddLine(Canvas canvas, double y, bool dashed) {
			var line = new Line { X1 = 0, X2 = canvas.Width, Y1 = y, Y2 = y, Stroke = Brushes.Red, StrokeThickness = 1 };
			if (dashed) {
				line.StrokeDashArray = new DoubleCollection { 4, 4 };
			}
			canvas.Children.Add(line);
		}
	}
}
