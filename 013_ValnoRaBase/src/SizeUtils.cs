/*
 * Geometry helpers over WPF Size and Rect values. They fit one aspect ratio inside or around
 * another, center the result on a rectangle, scale sub-rectangles between coordinate spaces and
 * rotate them by quarter turns. GetAdjustedSize handles orientation by swapping width and height
 * when two sizes disagree on portrait versus landscape, and several methods call it first when
 * their adjust flag is set. GetInnerSize is the core fit routine, reused by the inner-rect methods
 * and by GetVariableSize to settle a size between two bounding shapes.
 */
namespace ValnoRa.Base {
	using System;
	using System.Windows;

	public static class SizeUtils {
		#region Public Methods and Operators

		public static Size GetAdjustedSize(this Size size, Size proportion) {
			// The swap happens only when one size is strictly portrait and the other strictly
			// landscape, so a square on either side changes nothing. Example: size 100x200 (width
			// x height) against proportion 3x2 becomes 200x100.
			if ((size.Height > size.Width && proportion.Height < proportion.Width) || (size.Height < size.Width && proportion.Height > proportion.Width)) {
				size = GetInvertedSize(size);
			}

			return size;
		}

		/// <summary>
		/// With adjust set, the proportion is first turned to match the rect's orientation. The
		/// largest size of that ratio that fits the rect is then centered on it.
		/// </summary>
		public static Rect GetInnerRect(Rect rect, Size proportion, bool adjust) {
			if (adjust) {
				proportion = GetAdjustedSize(proportion, rect.Size);
			}

			var size = GetInnerSize(proportion, rect.Size);

			// Centers the result by offsetting half the fitted size from the rect's midpoint.
			// Example: rect 0,0,200x100 with a 1x1 proportion gives 50,0,100x100.
			return new Rect(rect.X + rect.Width / 2 - size.Width / 2, rect.Y + rect.Height / 2 - size.Height / 2, size.Width, size.Height);
		}

		public static Rect GetInnerRect(Rect rect, Size proportion) {
			var size = GetInnerSize(proportion, rect.Size);

			return new Rect(rect.X + rect.Width / 2 - size.Width / 2, rect.Y + rect.Height / 2 - size.Height / 2, size.Width, size.Height);
		}

		/// <summary>
		/// Finds the largest size with proportion's height-to-width ratio that fits in maxSize. It
		/// starts from the full width and switches to the full height if that ratio is taller than
		/// maxSize's. Example: 4x3 in 100x100 has ratio 0.75, which is not above 1, so the result
		/// is 100x75.
		/// </summary>
		public static Size GetInnerSize(this Size proportion, Size maxSize) {
			// An empty or zero-width proportion returns Size.Empty before any ratio is divided.
			if (proportion.IsEmpty || proportion.Width == 0) {
				return Size.Empty;
			}
			var proportionRatio = Convert.ToDouble(proportion.Height) / Convert.ToDouble(proportion.Width);
			var maxSizeRatio = Convert.ToDouble(maxSize.Height) / Convert.ToDouble(maxSize.Width);
			double width = maxSize.Width;
			double height = width * proportionRatio;

			if (proportionRatio > maxSizeRatio) {
				height = maxSize.Height;
				width = height / proportionRatio;
			}

			return new Size(width, height);
		}

		public static Size GetInvertedSize(this Size size) {
			return new Size(size.Height, size.Width);
		}

		/// <summary>
		/// Centers on rect the smallest size of proportion's ratio that covers it, so the result
		/// can extend past rect's edges.
		/// </summary>
		public static Rect GetOuterRect(this Rect rect, Size proportion) {
			var size = GetOuterSize(proportion, rect.Size);

			return new Rect(rect.X + rect.Width / 2 - size.Width / 2, rect.Y + rect.Height / 2 - size.Height / 2, size.Width, size.Height);
		}

		/// <summary>
		/// Works as the reverse of GetInnerSize: it keeps size's height-to-width ratio and grows it
		/// until it covers proportion. Example: size 2x1 over 100x100 has ratio 0.5, which is below
		/// 1, so the height becomes 100 and the width 200.
		/// </summary>
		public static Size GetOuterSize(this Size size, Size proportion) {
			var origSizeRatio = size.Height / size.Width;
			var destSizeRatio = proportion.Height / proportion.Width;

			double width = proportion.Width;
			double height = width * origSizeRatio;

			if (origSizeRatio < destSizeRatio) {
				height = proportion.Height;
				width = height / origSizeRatio;
			}

			return new Size(width, height);
		}

		/// <summary>
		/// Scales innerRect from baseRect's space by the per-axis ratio of destRect's size to
		/// baseRect's; destRect's position is not added. With adjust set, destRect becomes an
		/// origin-anchored rect turned to baseRect's orientation. Example: base 200x100, dest
		/// 100x50 and inner 20,10,40x20 give 10,5,20x10.
		/// </summary>
		public static Rect GetReducedRect(Rect baseRect, Rect destRect, Rect innerRect, bool adjust = false) {
			if (adjust) {
				destRect = new Rect(new Point(0, 0), GetAdjustedSize(destRect.Size, baseRect.Size));
			}

			var widthRatio = Convert.ToDouble(destRect.Width) / Convert.ToDouble(baseRect.Width);
			var heightRatio = Convert.ToDouble(destRect.Height) / Convert.ToDouble(baseRect.Height);

			return new Rect(innerRect.X * widthRatio, innerRect.Y * heightRatio, innerRect.Width * widthRatio, innerRect.Height * heightRatio);
		}

		/// <summary>
		/// Maps origRect from a space of origSize to destRect's size, then shifts it by destRect's
		/// position.
		/// </summary>
		public static Rect GetReducedRect(Size origSize, Rect origRect, Rect destRect) {
			var widthRatio = Convert.ToDouble(destRect.Width) / Convert.ToDouble(origSize.Width);
			var heightRatio = Convert.ToDouble(destRect.Height) / Convert.ToDouble(origSize.Height);

			var inRect = new Rect(
				(origRect.X * heightRatio) + destRect.X,
				(origRect.Y * widthRatio) + destRect.Y,
				origRect.Width * widthRatio,
				origRect.Height * heightRatio);

			return inRect;
		}

		/// <summary>
		/// Same mapping into a bare destination size, with no offset added.
		/// </summary>
		public static Rect GetReducedRect(Size origSize, Rect origRect, Size destSize) {
			var widthRatio = Convert.ToDouble(destSize.Width) / Convert.ToDouble(origSize.Width);
			var heightRatio = Convert.ToDouble(destSize.Height) / Convert.ToDouble(origSize.Height);

			var inRect = new Rect(
				origRect.X * heightRatio,
				origRect.Y * widthRatio,
				origRect.Width * widthRatio,
				origRect.Height * heightRatio);

			return inRect;
		}

		public static Rect GetReducedRect2(Size origSize, Rect origRect, Rect destRect) {
			var widthRatio = Convert.ToDouble(destRect.Width) / Convert.ToDouble(origSize.Width);
			var heightRatio = Convert.ToDouble(destRect.Height) / Convert.ToDouble(origSize.Height);

			var inRect = new Rect(
				origRect.X * heightRatio + destRect.X,
				origRect.Y * widthRatio + destRect.Y,
				origRect.Width * widthRatio,
				origRect.Height * heightRatio);

			return inRect;
		}

		/// <param name="origSize">Where orig rect is defined.</param>
		/// <param name="angle">rotate angle by units of 90</param>
		public static Rect GetRotatedRect(Size origSize, Rect origRect, int angle) {
			// Each pass turns origRect a quarter turn inside origSize and then swaps origSize, so
			// later passes work in the rotated space. The new X is the gap below the rect, the old
			// X becomes Y, and width and height swap. angle/90 is integer division, so 180 gives
			// two passes and anything under 90 gives none. Example: in 100x50, rect 10,5,20x10
			// becomes 35,10,10x20.
			for (int i = 0; i < angle / 90; i++) {
				origRect = new Rect(origSize.Height - origRect.Height - origRect.Y, origRect.X, origRect.Height, origRect.Width);
				origSize = new Size(origSize.Height, origSize.Width);
			}
			return origRect;
		}

		public static Size GetVariableSize(Size size, double minHeight, double maxHeight, double minWidth, double maxWidth, double validDiff, bool adjust) {
			// A size whose every side lies strictly inside its limits is returned unchanged.
			// Otherwise two bounding shapes are built from the sorted limits.
			if (minHeight < size.Height && size.Height < maxHeight && minWidth < size.Width && size.Width < maxWidth) {
				return size;
			}

			var iHeight = Math.Min(minHeight, maxHeight);
			var iwidth = Math.Max(minHeight, maxHeight);
			var eHeight = Math.Min(minWidth, maxWidth);
			var ewidth = Math.Max(minWidth, maxWidth);

			var max1 = new Size(iHeight, eHeight);
			var max2 = new Size(iHeight, ewidth);

			// When the two width limits are equal, eHeight and ewidth coincide, so max1 and max2
			// are rebuilt from iHeight and iwidth to keep the shapes distinct.
			if (minWidth == maxWidth) {
				max1 = new Size(eHeight, iHeight);
				max2 = new Size(eHeight, iwidth);
			}

			if (adjust) {
				// Matching against 3x2 turns the size and both bounds landscape; squares stay as
				// they are.
				size = GetAdjustedSize(size, new Size(3, 2));
				max1 = GetAdjustedSize(max1, new Size(3, 2));
				max2 = GetAdjustedSize(max2, new Size(3, 2));
			}

			if (max2 == Size.Empty) {
				return size;
			}

			var sizeRatio = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
			var max1Ratio = Convert.ToDouble(max1.Width) / Convert.ToDouble(max1.Height);
			var max2Ratio = Convert.ToDouble(max2.Width) / Convert.ToDouble(max2.Height);

			var minRatio = Math.Min(max1Ratio, max2Ratio);
			var maxRatio = Math.Max(max1Ratio, max2Ratio);

			// If size's width-to-height ratio lies outside the bounds' span widened by validDiff,
			// each bound's shape is fitted into size. The bound with the larger fitted area then
			// wins, and its shape is refitted to that bound. Otherwise size's own shape is fitted
			// inside max2.
			if (sizeRatio < minRatio - validDiff || sizeRatio > maxRatio + validDiff) {
				var innerSize1 = GetInnerSize(max1, size);
				var innerSize2 = GetInnerSize(max2, size);

				if (innerSize1.Width * innerSize1.Height > innerSize2.Width * innerSize2.Height) {
					return GetInnerSize(innerSize1, max1);
				}

				return GetInnerSize(innerSize2, max2);
			}

			return GetInnerSize(size, max2);
		}

		/// <summary>
		/// Builds its bounds directly from minHeight with minWidth and maxWidth. A ratio beyond
		/// either bound by more than validDiff returns that bound as it is.
		/// </summary>
		public static Size GetVariableSizePrev(Size size, double minHeight, double maxHeight, double minWidth, double maxWidth, double validDiff, bool adjust) {
			var max1 = new Size(minHeight, minWidth);
			var max2 = new Size(minHeight, maxWidth);

			if (adjust) {
				size = GetAdjustedSize(size, new Size(3, 2));
				max1 = GetAdjustedSize(max1, new Size(3, 2));
				max2 = GetAdjustedSize(max2, new Size(3, 2));
			}

			if (max2 == Size.Empty) {
				return size;
			}

			var sizeRatio = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
			var max1Ratio = Convert.ToDouble(max1.Width) / Convert.ToDouble(max1.Height);
			var max2Ratio = Convert.ToDouble(max2.Width) / Convert.ToDouble(max2.Height);

			if (sizeRatio < max1Ratio - validDiff) {
				return max1;
			}

			if (sizeRatio > max2Ratio + validDiff) {
				return max2;
			}

			return GetInnerSize(size, max2);
		}

		/// <summary>
		/// Both sizes are turned portrait against 2x3 before their width-to-height ratios are
		/// compared, so 300x200 matches 200x300. ratio is the absolute tolerance.
		/// </summary>
		public static bool HasSameRatio(Size size1, Size size2, double ratio = .03) {
			size1 = GetAdjustedSize(size1, new Size(2, 3));
			size2 = GetAdjustedSize(size2, new Size(2, 3));
			var size1Ratio = size1.Width / size1.Height;
			var size2Ratio = size2.Width / size2.Height;
			return Math.Abs(size1Ratio - size2Ratio) < ratio;
		}

		/// <summary>
		/// A square satisfies both clauses, so it shares an orientation with any size.
		/// </summary>
		public static bool HaveSameOrientations(this Size size1, Size size2) {
			return size1.Height >= size1.Width && size2.Height >= size2.Width ||
			       size1.Height <= size1.Width && size2.Height <= size2.Width;
		}

		public static bool IsSizeHorizontal(this Size size) {
			// Horizontal here means height at most width, so squares count as horizontal and are
			// returned unswapped below.
			return HaveSameOrientations(size, new Size(2, 1));
		}

		public static Size TransformToHorizontalSize(Size size) {
			if (IsSizeHorizontal(size)) {
				return size;
			}

			return GetInvertedSize(size);
		}

		/// <summary>
		/// Traslate a rect with an orig area to dest area
		/// </summary>
		public static Rect TraslateRect(Rect rect, Rect origArea, Rect destArea) {
			var transateWidth = destArea.X - origArea.X;
			var transateHeight = destArea.Y - origArea.Y;

			destArea.X = 0;
			destArea.Y = 0;
			origArea.X = 0;
			origArea.Y = 0;
			// The offset between the two areas is set aside and both areas are moved to the
			// origin. origArea's shape is grown to cover destArea, rect is scaled by that cover's
			// size over origArea's, and the offset is added back. The cover's centering offset is
			// not applied.
			var areaOuter = GetOuterRect(destArea, origArea.Size);
			var newRect = GetReducedRect(origArea, areaOuter, rect);
			newRect.X += transateWidth;
			newRect.Y += transateHeight;
			return newRect;
		}

		#endregion
	}
}
