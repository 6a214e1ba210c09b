/*
 * Holds fixed layout measurements for two album formats, plus the album product itself. Each
 * measurement is given in pixels at the 254 DPI Dpi constant. Each Px property rebuilds its Pixel
 * value and converts every coordinate through MeasureUtils.ConvertPixelToPx at that DPI. The
 * properties and GetCoverPoints build new values on each access, so callers can change what they
 * receive. PhotoAlbumProduct adds only a paper-type property to CompositionProduct.
 */
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Jobs;
using System.Windows.Controls;

namespace ValnoRa.DiLand.Library.Domain.Products {
	public static class PhotoAlbumConsts {
		public const double CoverImageSize = 380d;
		public const int Dpi = 254;// da specifiche
		/// <summary>
		/// The page and photo limits keep a ratio of four photos per page at both ends: 40 / 10 and
		/// 480 / 120.
		/// </summary>
		public const int MaxNoOfPages = 120;
		public const int MaxNoOfPhotos = 480;
		public const int MinNoOfPages = 10;
		public const int MinNoOfPhotos = 40;

		/// <summary>
		/// Misurata sull'xml del'impaginazione.
		/// </summary>
		public static Size CoverPageSizeInPixel { get { return new Size(6200, 2700); } }

		public static Size CoverPageSizeInPx {
			get {
				var s = CoverPageSizeInPixel;
				return new Size(
						MeasureUtils.ConvertPixelToPx(s.Width, Dpi),
						MeasureUtils.ConvertPixelToPx(CoverPageSizeInPixel.Height, Dpi));
			}
		}

		public static Size InternalPageSizeInPixel => new Size(5440, 2020);

		public static Size InternalPageSizeInPx {
			get {
				var s = InternalPageSizeInPixel;
				return new Size(
						MeasureUtils.ConvertPixelToPx(s.Width, Dpi),
						MeasureUtils.ConvertPixelToPx(InternalPageSizeInPixel.Height, Dpi));
			}
		}

		public static Point TextInfoImagePosition => new Point(400, 2070);

		/// <summary>
		/// Twelve points in a 4 × 3 grid, listed row by row: x steps by 503 from 3583, and y steps
		/// by 479 from 553.
		/// </summary>
		public static ICollection<Point> GetCoverPoints() {
			return new List<Point>() {
				new Point(3583, 553),
				new Point(4086, 553),
				new Point(4589, 553),
				new Point(5092, 553),
				new Point(3583, 1032),
				new Point(4086, 1032),
				new Point(4589, 1032),
				new Point(5092, 1032),
				new Point(3583, 1511),
				new Point(4086, 1511),
				new Point(4589, 1511),
				new Point(5092, 1511),
			};
		}
	}

	/// <summary>
	/// The photo album of Calmelio's lab, made of the album pages laid out at PhotoAlbumConsts.Dpi.
	/// </summary>
	public class PhotoAlbumProduct : CompositionProduct {
		public PhotoAlbumProduct(Session session)
			: base(session) {
		}

		[Exportable]
		[DomainField("S_Config_Products_PhotoAlbumPaperType", DomainFieldType.PhotoAlbumPaperType)]
		public PhotoAlbumPaperType PhotoAlbumPaperType {
			// Unlike the custom fields of the other products, this goes through GetPropertyValue
			// and SetPropertyValue as a regular mapped property.
			get { return GetPropertyValue<PhotoAlbumPaperType>("PhotoAlbumPaperType"); }
			set { SetPropertyValue("PhotoAlbumPaperType", value); }
		}
	}

	public static class SnapBookConsts {

		public const int Dpi = 254;// da specifiche
		public const string Font = "Swis721 Lt BT";
		public static Rect CoverImagePositionInPixel { get { return new Rect(2480, 200, 1400, 1400); } }

		/// <summary>
		/// Each Rect component, position and size, is converted separately at Dpi.
		/// </summary>
		public static Rect CoverImagePositionInPx {
			get {
				var s = CoverImagePositionInPixel;
				return new Rect(
						MeasureUtils.ConvertPixelToPx(s.X, Dpi),
					  MeasureUtils.ConvertPixelToPx(CoverImagePositionInPixel.Y, Dpi),
					  MeasureUtils.ConvertPixelToPx(CoverImagePositionInPixel.Width, Dpi),
					  MeasureUtils.ConvertPixelToPx(CoverImagePositionInPixel.Height, Dpi));
			}
		}


		public static Size CoverPageSizeInPixel { get { return new Size(4240, 2120); } }

		public static Size CoverPageSizeInPx {
			get {
				var s = CoverPageSizeInPixel;
				return new Size(
						MeasureUtils.ConvertPixelToPx(s.Width, Dpi),
						MeasureUtils.ConvertPixelToPx(CoverPageSizeInPixel.Height, Dpi));
			}
		}


		/// <summary>
		/// Leaves a 140-pixel border on every side of the 2120-pixel square page: 140 + 1840 + 140
		/// = 2120.
		/// </summary>
		public static Rect InternalImagePositionInPixel { get { return new Rect(140, 140, 1840, 1840); } }

		public static Rect InternalImagePositionInPx {
			get {
				var s = InternalImagePositionInPixel;
				return new Rect(
						MeasureUtils.ConvertPixelToPx(s.X, Dpi),
					  MeasureUtils.ConvertPixelToPx(InternalImagePositionInPixel.Y, Dpi),
					  MeasureUtils.ConvertPixelToPx(InternalImagePositionInPixel.Width, Dpi),
					  MeasureUtils.ConvertPixelToPx(InternalImagePositionInPixel.Height, Dpi));
			}
		}

		public static Size InternalPageSizeInPixel { get { return new Size(2120, 2120); } }

		public static Size InternalPageSizeInPx {
			get {
				var s = InternalPageSizeInPixel;
				return new Size(
						MeasureUtils.ConvertPixelToPx(s.Width, Dpi),
						MeasureUtils.ConvertPixelToPx(InternalPageSizeInPixel.Height, Dpi)
						);
			}
		}

		/// <summary>
		/// Spans x from 2120 to 4240, the right half of the 4240-wide cover.
		/// </summary>
		public static Rect TitlePositionInPixel { get { return new Rect(2120, 1695, 2120, 150); } }

	}
}
