namespace ValnoRa.Base
{
    using System;
    using System.Linq;
    using System.Windows;
    using ValnoRa.Base.SL.Compatibility;

    /// <summary>
    /// Utility class for size related operations.
    /// </summary>
    public sealed class SizeUtils
    {
        /// <summary>
        /// Determines whether <paramref name="size"/> is horizontal or not.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public static bool IsSizeHorizontal(Size size)
        {
            return HaveSameOrientations(size, new Size(2, 1));
        }

        /// <summary>
        /// Determine whether <paramref name="size1"/> and <paramref name="size2"/> have same orientations.
        /// </summary>
        /// <param name="size1">First size.</param>
        /// <param name="size2">Second size.</param>
        /// <returns></returns>
        public static bool HaveSameOrientations(Size size1, Size size2)
        {
            return ((size1.Height >= size1.Width) && (size2.Height >= size2.Width))
                || ((size1.Height <= size1.Width) && (size2.Height <= size2.Width));
        }

        /// <summary>
        /// Transforms the specified size into horizontal size.
        /// </summary>
        /// <param name="size">The size.</param>
        public static Size TransformToHorizontalSize(Size size)
        {
            if (IsSizeHorizontal(size))
            {
                return size;
            }

            return GetInvertedSize(size);
        }

        /// <summary>
        /// Gets the variable size Prev.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="minHeight">The min height.</param>
        /// <param name="maxHeight">The max height.</param>
        /// <param name="minWidth">The min width.</param>
        /// <param name="maxWidth">The max width.</param>
        /// <param name="validDiff">The valid diff.</param>
        /// <param name="adjust">if set to <c>true</c> [adjust].</param>
        /// <returns>Variable size.</returns>
        public static Size GetVariableSizePrev(
                Size size, 
                double minHeight, double maxHeight,
                double minWidth, double maxWidth, 
                double validDiff, 
                bool adjust)
        {
            Size minSize = new Size(minWidth, minHeight);
            Size maxSize = new Size(maxWidth, maxHeight);

            if (adjust)
            {
                Size proportion = new Size(3, 2);

                size = GetAdjustedSize(size, proportion);
                minSize = GetAdjustedSize(minSize, proportion);
                maxSize = GetAdjustedSize(maxSize, proportion);
            }

            if (maxSize == Size.Empty)
            {
                return size;
            }
            
            double imageProportion = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
            double minProportion = Convert.ToDouble(minSize.Width) / Convert.ToDouble(minSize.Height);
            double maxProportion = Convert.ToDouble(maxSize.Width) / Convert.ToDouble(maxSize.Height);

            if (imageProportion < minProportion - validDiff)
            {
                return minSize;
            }

            if (imageProportion > maxProportion + validDiff)
            {
                return maxSize;
            }

            return GetInnerSize(size, maxSize);
        }

        /// <summary>
        /// Determines the variable size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="minHeight">The min height.</param>
        /// <param name="maxHeight">The max height.</param>
        /// <param name="minWidth">The min width.</param>
        /// <param name="maxWidth">The max width.</param>
        /// <param name="validDiff">The valid difference.</param>
        /// <param name="adjust">Indicates whether to adjust.</param>
        /// <returns>Variable size.</returns>
        public static Size GetVariableSize(
                Size size, 
                double minHeight, double maxHeight,
                double minWidth, double maxWidth, 
                double validDiff, 
                bool adjust)
        {
            if (minHeight < size.Height && size.Height < maxHeight && 
                minWidth < size.Width && size.Width < maxWidth)
            {
                return size;
            }

            Size minSize = new Size(minWidth, minHeight);
            Size maxSize = new Size(maxWidth, maxHeight);

            if (adjust)
            {
                size = GetAdjustedSize(size, new Size(3, 2));
                minSize = GetAdjustedSize(minSize, new Size(3, 2));
                maxSize = GetAdjustedSize(maxSize, new Size(3, 2));
            }
            
            if (maxSize == Size.Empty)
            {
                return size;
            }

            double imageProportion = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
            double minProportion = Convert.ToDouble(minSize.Width) / Convert.ToDouble(minSize.Height);
            double maxProportion = Convert.ToDouble(maxSize.Width) / Convert.ToDouble(maxSize.Height);

            if (imageProportion < minProportion - validDiff)
            {
                return minSize;
            }

            if (imageProportion > maxProportion + validDiff)
            {
                return maxSize;
            }

            return GetInnerSize(size, maxSize);
        }

        /// <summary>
        /// Gets the size of the rotated rect.
        /// </summary>
        /// <param name="origSize">Size of the orig.</param>
        /// <param name="origRect">The orig rect.</param>
        /// <param name="angle">The angle.</param>
        /// <returns>Rectangle</returns>
        public static Rect GetRotatedRect(Size origSize, Rect origRect, int angle)
        {
            int noOfQuadrants = angle / 90;
            for (int i = 0; i < noOfQuadrants; ++i)
            {
                origRect = new Rect(
                    origSize.Height - origRect.Height - origRect.Y,
                    origRect.X,
                    origRect.Height,
                    origRect.Width);

                origSize = new Size(origSize.Height, origSize.Width);              
            }

            return origRect;
        }

        /// <summary>
        /// Gets the size of the adjusted.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="proportion">The proportion.</param>
        /// <returns>Adjusted size</returns>
        public static Size GetAdjustedSize(Size size, Size proportion)
        {
            bool inverted = ((size.Height > size.Width) && (proportion.Height < proportion.Width)) ||
                ((size.Height < size.Width) && (proportion.Height > proportion.Width));

            if (inverted)
            {
                size = GetInvertedSize(size);
            }

            return size;
        }

        /// <summary>
        /// Gets the inner rect of the specified <paramref name="rect"/>.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="proportion">The proportion indicating how to calculate the size of the resulting rectangle.</param>
        /// <param name="adjust">if set to <c>true</c> [adjust].</param>
        /// <returns></returns>
        public static Rect GetInnerRect(Rect rect, Size proportion, bool adjust)
        {
            if (adjust)
            {
                Size totalSize = RectUtils.GetSize(rect);
                proportion = GetAdjustedSize(proportion, totalSize);
            }

            return GetInnerRect(rect, proportion);
        }

        /// <summary>
        /// Gets the inner rect.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="proportion">The proportion.</param>
        /// <returns>Inner rectangle.</returns>
        public static Rect GetInnerRect(Rect rect, Size proportion)
        {
            Size size = GetInnerSize(proportion, RectUtils.GetSize(rect));
            return new Rect(
                rect.X + rect.Width / 2.0 - size.Width / 2.0,
                rect.Y + rect.Height / 2.0 - size.Height / 2.0,
                size.Width,
                size.Height);
        }

        /// <summary>
        /// Gets the inner size.
        /// </summary>
        /// <param name="proportion">The proportion.</param>
        /// <param name="maxSize">The max size.</param>
        /// <returns>Inner size.</returns>
        public static Size GetInnerSize(Size proportion, Size maxSize)
        {
            if (proportion.IsEmpty || (proportion.Width == 0))
            {
                return Size.Empty;
            }

            double proportionPortion = Convert.ToDouble(proportion.Height) / Convert.ToDouble(proportion.Width);
            double maxPortion = Convert.ToDouble(maxSize.Height) / Convert.ToDouble(maxSize.Width);

            double width = maxSize.Width;
            double height = Convert.ToInt32(width * proportionPortion);
            
            if (proportionPortion > maxPortion)
            {
                height = maxSize.Height;
                width = Convert.ToInt32(height / proportionPortion);
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Gets the inverted size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>Inverted size.</returns>
        public static Size GetInvertedSize(Size size)
        {
            return new Size(size.Height, size.Width);
        }

        /// <summary>
        /// Gets the outer rectangle.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="proportion">The proportion.</param>
        /// <returns>Outer rectangle.</returns>
        public static Rect GetOuterRect(Rect rect, Size proportion)
        {
            Size size = GetOuterSize(proportion, RectUtils.GetSize(rect));
            return new Rect(
                rect.X + rect.Width / 2.0 - size.Width / 2.0,
                rect.Y + rect.Height / 2.0 - size.Height / 2.0,
                size.Width,
                size.Height);
        }

        /// <summary>
        /// Gets the outer size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="proportion">The proportion.</param>
        /// <returns>Outer size.</returns>
        public static Size GetOuterSize(Size size, Size proportion)
        {
            double sizeProportion = size.Height / size.Width;
            double maxProportion = proportion.Height / proportion.Width;

            double width = proportion.Width;
            double height = width * sizeProportion;
            
            if (sizeProportion < maxProportion)
            {
                height = proportion.Height;
                width = height / sizeProportion;
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Gets the reduced rect.
        /// </summary>
        /// <param name="baseRect">The base rect.</param>
        /// <param name="destRect">The dest rect.</param>
        /// <param name="innerRect">The inner rect.</param>
        /// <param name="adjust">if set to <c>true</c> [adjust].</param>
        /// <returns>Reduced rectangle.</returns>
        public static Rect GetReducedRect(Rect baseRect, Rect destRect, Rect innerRect, bool adjust = false)
        {
            if (adjust)
            {
                Size adjustedSize = GetAdjustedSize(RectUtils.GetSize(destRect), RectUtils.GetSize(baseRect));
                destRect = new Rect(new Point(0, 0), adjustedSize);
            }

            double norm1 = Convert.ToDouble(destRect.Width) / Convert.ToDouble(baseRect.Width);
            double norm2 = Convert.ToDouble(destRect.Height) / Convert.ToDouble(baseRect.Height);
            return new Rect(
                innerRect.X * norm1, 
                innerRect.Y * norm2, 
                innerRect.Width * norm1,
                innerRect.Height * norm2);
        }

        /// <summary>
        /// Gets the reduced rect.
        /// </summary>
        /// <param name="origSize">Size of the orig.</param>
        /// <param name="origRect">The orig rect.</param>
        /// <param name="destRect">The dest rect.</param>
        /// <returns>Reduced rectangle.</returns>
        public static Rect GetReducedRect(Size origSize, Rect origRect, Rect destRect)
        {
            double dblNormalizeFactorX = 
                Convert.ToDouble(destRect.Width) / Convert.ToDouble(origSize.Width);
            double dblNormalizeFactorY = 
                Convert.ToDouble(destRect.Height) / Convert.ToDouble(origSize.Height);
            return new Rect(
                Convert.ToInt32(origRect.X * dblNormalizeFactorX + destRect.X), 
                Convert.ToInt32(origRect.Y * dblNormalizeFactorY + destRect.Y), 
                Convert.ToInt32(origRect.Width * dblNormalizeFactorX),
                Convert.ToInt32(origRect.Height * dblNormalizeFactorY));
        }

        /// <summary>
        /// Gets the size of the reduced rect.
        /// </summary>
        /// <param name="origSize">Size of the orig.</param>
        /// <param name="origRect">The orig rect.</param>
        /// <param name="destSize">Size of the dest.</param>
        /// <returns>Reduced rectangle.</returns>
        public static Rect GetReducedRect(Size origSize, Rect origRect, Size destSize)
        {
            double normX = 
                Convert.ToDouble(destSize.Width) / Convert.ToDouble(origSize.Width);
            double normY = 
                Convert.ToDouble(destSize.Height) / Convert.ToDouble(origSize.Height);
            return new Rect(
                Convert.ToInt32(origRect.X * normX), 
                Convert.ToInt32(origRect.Y * normY), 
                Convert.ToInt32(origRect.Width * normX),
                Convert.ToInt32(origRect.Height * normY));
        }

        /// <summary>
        /// Transform <paramref name="rect"/> with respect to <paramref name="origArea"/> 
        /// from <paramref name="origArea"/> to <paramref name="destArea"/>.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="origArea">The orig area.</param>
        /// <param name="destArea">The dest area.</param>
        /// <returns>Translated rectangle.</returns>
        public static Rect TraslateRect(Rect rect, Rect origArea, Rect destArea)
        {
            double left = destArea.X - origArea.X;
            double top = destArea.Y - origArea.Y;

            destArea.X = origArea.X = 0;
            destArea.Y = origArea.Y = 0;
            Rect outerRect = GetOuterRect(destArea, RectUtils.GetSize(origArea));
            Rect reducedRect = GetReducedRect(origArea, outerRect, rect);

            reducedRect.X += left;
            reducedRect.Y += top;

            return reducedRect;
        }
        
        /// <summary>
        /// Calculates the constraint scale.
        /// </summary>
        /// <param name="rotation">The rotation angle.</param>
        /// <param name="pixelWidth">Width of the pixel.</param>
        /// <param name="pixelHeight">Height of the pixel.</param>
        /// <returns>Scale</returns>
        public static double CalculateConstraintScale(double rotation, int pixelWidth, int pixelHeight)
        {
            double rotationRadians = rotation * (Math.PI / 180);
            double halfWidth = pixelWidth / 2.0;
            double halfHeight = pixelHeight / 2.0;
            double length = Math.Sqrt((halfWidth * halfWidth) + (halfHeight * halfHeight));
            double theta1 = Math.Atan(halfHeight / halfWidth);
            double theta2 = Math.Atan(halfHeight / -halfWidth);
            theta1 += rotationRadians;
            theta2 += rotationRadians;
            double x1 = Math.Abs(length * Math.Cos(theta1));
            double y1 = Math.Abs(length * Math.Sin(theta1));
            double x2 = Math.Abs(length * Math.Cos(theta2));
            double y2 = Math.Abs(length * Math.Sin(theta2));
            x1 = Math.Max(x1, x2);
            y1 = Math.Max(y1, y2);
            double overlapX = x1 - halfWidth;
            double overlapY = y1 - halfHeight;
            double constraintScale;
            if (overlapX > overlapY)
            {
                constraintScale = halfWidth / x1;
            }
            else
            {
                constraintScale = halfHeight / y1;
            }

            return constraintScale;
        }
    }
}
