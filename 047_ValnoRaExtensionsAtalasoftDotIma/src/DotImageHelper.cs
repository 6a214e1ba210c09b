/*
 * Loads images from disk and shapes them for print and preview. The work is to normalise the pixel
 * format to BGR, rotate to the target orientation, resample, crop or pad, and compose the result
 * onto page canvases. Nearly every step is an imaging-library command whose ApplyToImage returns a
 * new image, which then replaces the local variable. The layout builders (simple and complex
 * wallets, bordered prints, multi-prints) call PrepareImage once per photo and draw each result
 * into a grid on a white page. GenerateFastThumb passes its destination to the EXIF thumbnail
 * callback through the static thumbPath field. Other helpers compute crop rectangles, read EXIF
 * orientation, apply frames and scaled text at print size, scan mask bitmaps, and split a PNG into
 * a colour JPEG and a mask JPEG.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Channels;
using Atalasoft.Imaging.ImageProcessing.Effects;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using Atalasoft.Imaging.Metadata;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Drawing;
using Org.Mentalis.Files;
using ValnoRa.Common;
using AtalaPixelFormat = Atalasoft.Imaging.PixelFormat;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
	/// <summary>
	/// Holds only static members; the private constructor below stops any instance from being
	/// created.
	/// </summary>
	public sealed class DotImageHelper
	{
		#region Create

		/// <summary>
		/// Default constructor.
		/// </summary>
		private DotImageHelper()
		{
		}

		/// <summary>
		/// Determines whether the image is in a BGR pixel format.
		/// </summary>
		/// <param name="img">The image to check.</param>
		/// <returns>True if the image is in a BGR pixel format, false otherwise.</returns>
		public static bool IsPixelFormatSupported(AtalaImage img)
		{
			// The list is rebuilt on every call. Contains compares the boxed enum values by
			// Equals, so only these five BGR layouts count as supported, and any other format
			// makes ConvertToBgr convert the image.
			ArrayList supportedPixelFormatList = new ArrayList();
			supportedPixelFormatList.Add(AtalaPixelFormat.Pixel24bppBgr);
			supportedPixelFormatList.Add(AtalaPixelFormat.Pixel32bppBgr);
			supportedPixelFormatList.Add(AtalaPixelFormat.Pixel32bppBgra);
			supportedPixelFormatList.Add(AtalaPixelFormat.Pixel48bppBgr);
			supportedPixelFormatList.Add(AtalaPixelFormat.Pixel64bppBgra);
			return supportedPixelFormatList.Contains(img.PixelFormat);
		}

        /// <summary>
        /// Converts an image to a Bgr pixel format.
        /// This is used because header information collides with overlay command.
        /// </summary>
        /// <param name="img">The image that will be converted.</param>
        public static AtalaImage ConvertToBgr(AtalaImage img)
		{
            // A supported image is returned as the same instance. Otherwise the input is disposed
            // after conversion, so callers must drop their old reference and keep only the
            // returned image.
            if (!IsPixelFormatSupported(img))
            {
                // Every unsupported format, for example an 8-bit grayscale image, ends up as 24bpp
                // BGR, which has no alpha channel.
                AtalaImage adjustedImage = img.GetChangedPixelFormat(AtalaPixelFormat.Pixel24bppBgr);
                img.Dispose();
                return adjustedImage;
            }

            return img;
		}

        /// <summary>
        /// Prepares the image.
        /// </summary>
        /// <param name="path">The path to images.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="fillImage">If the image will be cropped (true) or will have white borders (false).</param>
        /// <param name="magnifyImage">Whether or not magnify image.</param>
        /// <returns>The prepared image.</returns>
        public static AtalaImage PrepareImage(
            string path,
            int width,
            int height,
            bool fillImage,
            bool magnifyImage)
        {
            // Passes whiteBorders as false, so this overload never pads the result onto a white
            // canvas of the full target size.
            return PrepareImage(path, width, height, fillImage, magnifyImage, false);
        }

		/// <summary>
		/// Prepares the image.
		/// </summary>
		/// <param name="path">The path to images.</param>
		/// <param name="width">The width of the image.</param>
		/// <param name="height">The height of the image.</param>
		/// <param name="fillImage">If the image will be cropped (true) or will have white borders (false).</param>
        /// <param name="magnifyImage">Whether or not magnify image.</param>
        /// <param name="whiteBorders">Add white borders.</param>
        /// <returns>The prepared image.</returns>
        public static AtalaImage PrepareImage(
            string path,
            int width,
            int height,
            bool fillImage,
            bool magnifyImage,
            bool whiteBorders)
		{
			// The pipeline runs in order: load, force BGR, rotate to match the box orientation,
			// resample when the image is too large or magnifyImage is set, optionally pad onto a
			// white canvas, then centre-crop whatever still exceeds width x height.
			AtalaImage img = new AtalaImage(path);
            img = ConvertToBgr(img);

		    bool displaySmaller = false;

			int currentWidth = img.Width;
			int currentHeight = img.Height;

			// Rotation happens only when one side is strictly portrait and the other strictly
			// landscape, so square images and square boxes are never turned. Example: a 3000x2000
			// image aimed at a 400x600 box becomes 2000x3000.
			if (currentHeight > currentWidth && height < width
				|| currentHeight < currentWidth && height > width)
			{
				RotateCommand rc = new RotateCommand(90);
				img = rc.ApplyToImage(img);

				currentWidth = img.Width;
				currentHeight = img.Height;
			}

		    // When the image already fits and magnifyImage is false, nothing is resampled and the
		    // image keeps its size, so the later crop finds nothing to remove.
		    if (currentWidth > width || currentHeight > height || magnifyImage)
		    {
		        // Both ratios are height over width. Example: a 2000x3000 image (1.5) in a 400x500
		        // box (1.25) leaves displaySmaller false and scales by width to 400x600, and the
		        // crop below then trims it to 400x500. With fillImage false the flag flips, so the
		        // image is scaled by height to 333x500 and fits with a gap at the sides.
		        double messageAspect = Convert.ToDouble(currentHeight)/Convert.ToDouble(currentWidth);
		        double desiredAspect = Convert.ToDouble(height)/Convert.ToDouble(width);

		        // whether we should display the image such that it occupies
		        // the allotted area without distortion.
		        displaySmaller = desiredAspect > messageAspect;

		        if (!fillImage)
		        {
		            // We wish to scale the image to the largest aspect available.
		            displaySmaller = !displaySmaller;
		        }

		        if (displaySmaller)
		        {
		            // scale by height
		            currentHeight = height;
		            // The multiplication runs before the integer division, so the derived side is
		            // truncated: 2000*500/3000 gives 333.
		            currentWidth = img.Width*height/img.Height;
		        }
		        else
		        {
		            // scale by width
		            currentWidth = width;
		            currentHeight = img.Height*width/img.Width;
		        }

		        Size resizeSize = new Size(currentWidth, currentHeight);

		        // The Size overload resamples to exactly these dimensions. The aspect ratio
		        // survives only because the second side was derived from the first above.
		        ResampleCommand resizeCmd = new ResampleCommand(resizeSize);
		        img = resizeCmd.ApplyToImage(img);
		    }

            if (whiteBorders)
            {
                // The canvas is exactly width x height in the image's pixel format. Only one axis
                // is offset: if the image already spans the full width it is centred vertically,
                // otherwise horizontally. Example: a 333x500 image on a 400x500 canvas gets left =
                // 200 - 166 = 34 and top = 0.
                AtalaImage whiteImg = new AtalaImage(width, height, img.PixelFormat, System.Drawing.Color.White);

                int top = 0;
                int left = 0;

                if (whiteImg.Width == img.Width)
                {
                    top = whiteImg.Height / 2 - img.Height / 2;
                }
                else
                {
                    left = whiteImg.Width / 2 - img.Width / 2;
                }

                using (Graphics g = whiteImg.GetGraphics())
                {
                    Rectangle rect = new Rectangle(left, top, img.Width, img.Height);
                    // The black fill under the image rectangle means any transparent pixels of the
                    // drawn image show as black rather than the white background.
                    g.FillRectangle(Brushes.Black, rect);
                    img.Draw(g, rect);
                }

                // After this swap img is exactly width x height, so both size checks in the crop
                // step below fail and no crop happens.
                img.Dispose();

                img = whiteImg;
            }

			int maxWidth = width;
			int maxHeight = height;

			int newX = 0;
			int newY = 0;

			displaySmaller = false;

			// newX and newY centre the crop inside the oversized image. Example: a 400x600 image
			// in a 400x500 box keeps the full width, gets newY = (600 - 500) / 2 = 50, and is
			// cropped to (0, 50, 400, 500).
			if (img.Width > maxWidth)
			{
				newX = (currentWidth - maxWidth)/2;
				maxWidth = width;
				displaySmaller = true;
			}
			else
			{
				maxWidth = img.Width;
			}

			if (img.Height > maxHeight)
			{
				newY = (currentHeight - maxHeight) /2;
				maxHeight = height;
				displaySmaller = true;
			}
			else
			{
				maxHeight = img.Height;
			}

			if (displaySmaller)
			{
				// crop now!
				System.Drawing.Rectangle cropRectangle = new Rectangle(
					newX,
					newY,
					maxWidth, 
					maxHeight);

				CropCommand cropCmd = new CropCommand(cropRectangle);
				img = cropCmd.ApplyToImage(img);
			}

		    CommonHelper.CollectGC();

		    return img;
		}

		/// <summary>
		/// Prepares the image.
		/// </summary>
		/// <param name="path">The path to images.</param>
		/// <param name="width">The width of the page.</param>
		/// <param name="height">The height of the page.</param>
		/// <param name="fillImage">If true the image should be cropped, otherwise not.</param>
		/// <param name="hasToRotateImage">Whether or not to rotate image.</param>
		/// <returns>The prepared image.</returns>
		public static AtalaImage PreparePageImage(
			string path,
			int width,
			int height,
			bool fillImage,
			bool hasToRotateImage,
			int angle)
		{
			Size imageSize;
			Rectangle srcRectangle;
			// Both the explicit angle rotation and the orientation match run before any cropping,
			// so GetInnerRect sees the final orientation. An angle of zero or less skips the first
			// rotation.
			AtalaImage srcImg = new AtalaImage(path);
            srcImg = ConvertToBgr(srcImg);

		    if (angle > 0)
			{
                srcImg = new RotateCommand(angle).ApplyToImage(srcImg);
			}

            // The 90-degree turn happens only when hasToRotateImage is set and the image and page
            // are strictly of opposite orientation.
            if (hasToRotateImage)
            {
                if (srcImg.Width > srcImg.Height && width < height || 
                    srcImg.Width < srcImg.Height && width > height)
                {
                    srcImg = new RotateCommand(90).ApplyToImage(srcImg);
                }
            }

			srcRectangle = new Rectangle(0, 0, srcImg.Width, srcImg.Height);
			imageSize = new Size(width, height);

			if (fillImage)
			{
				// The rectangle from CommonHelper.GetInnerRect for the image bounds and the page
				// size is used as the crop only when its size differs from the image size.
				System.Drawing.Rectangle innerRect = CommonHelper.GetInnerRect(srcRectangle, imageSize);
				if (innerRect.Size != srcImg.Size)
				{
					AtalaImage img = srcImg;
					// The crop is attempted up to three times, with the helper's collection call
					// run after each exception. On success the pre-crop image is disposed and the
					// loop exits; after three failures srcImg is left uncropped and the method
					// carries on.
					for (int i = 0; i < 3; i++)
					{
						try
						{
							img = srcImg;
							srcImg = new CropCommand(innerRect).ApplyToImage(img);
							img.Dispose();
							img = null;
						}
						catch
						{
							CommonHelper.CollectGC();
							continue;
						}
						break;
					}
				}
			}

			// The single-number ResampleCommand scales the image so its longer side equals maxSize
			// while keeping the aspect ratio.
			int maxSize = CommonHelper.GetMaxSize(srcImg.Size, imageSize);

			// ApplyToImage returns a new image, so the pre-resample image is disposed here once it
			// has been replaced.
			AtalaImage imgTemp = srcImg;
			srcImg = new ResampleCommand(maxSize).ApplyToImage(imgTemp);
			imgTemp.Dispose();
			imgTemp = null;

		    CommonHelper.CollectGC();

		    return srcImg;
		}

        /// <summary>
        /// Produces a resampled image whose final proportions come from
        /// CommonHelper.GetVariableSize within variableMaxSize, loading and forcing BGR as the
        /// other entry points do.
        /// </summary>
        public static AtalaImage GetResampledVariableImage(
			string path,
			int width,
			int height,
			Size variableMaxSize)
		{
			AtalaImage img = new AtalaImage(path);
            img = ConvertToBgr(img);

            int currentWidth = img.Width;
			int currentHeight = img.Height;

            // Portrait images are always turned to landscape here, whatever the requested size.
            if (currentHeight > currentWidth)
            {
                RotateCommand rc = new RotateCommand(90);
                img = rc.ApplyToImage(img);

                currentWidth = img.Width;
                currentHeight = img.Height;
            }

            // A zero height means it is derived from width; any other height makes width derive
            // from height, ignoring the width passed in. Example: a 3000x2000 image with width 600
            // and height 0 gives height 400, and maxSize becomes 600.
            if (height == 0)
            {
                height = width * currentHeight / currentWidth;
            }
            else
            {
                width = height * currentWidth / currentHeight;
            }
            
            int maxSize = height > width ? height : width;

			img = new ResampleCommand(maxSize).ApplyToImage(img);

			// The target size comes from CommonHelper.GetVariableSize using a 1x1 minimum, the
			// caller's maximum, a 0.05 argument and true. A crop is attempted only when that size
			// differs from the resampled image.
			System.Drawing.Size destSize = CommonHelper.GetVariableSize(img.Size, new System.Drawing.Size(1, 1), variableMaxSize, 0.05, true);

			if (destSize != img.Size)
			{
				System.Drawing.Rectangle srcRectangle = new Rectangle(0, 0, img.Width, img.Height);
				System.Drawing.Size imageSize = destSize;

				System.Drawing.Rectangle innerRect = CommonHelper.GetInnerRect(srcRectangle, imageSize);
				if (innerRect.Size != img.Size)
				{
					AtalaImage tempImg = img;
					// This uses the same three-attempt crop loop as PreparePageImage: each
					// exception triggers a collection and another attempt, and after three
					// failures the uncropped image is returned.
					for (int i = 0; i < 3; i++)
					{
						try
						{
							tempImg = img;
							img = new CropCommand(innerRect).ApplyToImage(tempImg);
							tempImg.Dispose();
							tempImg = null;
						}
						catch
						{
							CommonHelper.CollectGC();
							continue;
						}
						break;
					}
				}
			}

			CommonHelper.CollectGC();

			return img;
		}
        
        /// <summary>
        /// Tiles one prepared photo across a page in as many rows and columns as fit, centres the
        /// grid, and optionally draws cut lines between cells.
        /// </summary>
        public static AtalaImage CreateSimpleWallet(
            string filename,
            System.Drawing.Size photoSize, 
            System.Drawing.Size pageSize, 
            int interspace,
            int noOfImages,
            bool drawLines)
        {
            // Zero means no limit, so the grid is filled with as many photos as the page holds.
            if (noOfImages == 0)
            {
                noOfImages = int.MaxValue;
            }

            // The photo is prepared once with fill and magnify enabled, so it covers and is
            // cropped to photoSize, and the same image is drawn into every cell.
            using (AtalaImage srcImg = PrepareImage(filename, photoSize.Width, photoSize.Height, true, true))
            {
                // The returned page is a separate 32bpp BGRA image; the using block disposes only
                // the prepared photo, and the caller owns the page.
                AtalaImage img = new AtalaImage(pageSize.Width, pageSize.Height, AtalaPixelFormat.Pixel32bppBgra);

                using (Graphics g = img.GetGraphics())
                {
                    g.FillRectangle(
                        Brushes.White,
                        new Rectangle(0, 0, img.Width, img.Height));

                    int count = 0;

                    // p and n are the left and top margins; the value 20 stays only if no
                    // distribution is computed.
                    int p = 20;
                    int n = 20;

                    // calculate dimensions
                    int rows = 0;
                    int columns = 0;
                    int height = 0;
                    int width = 0;

                    // Each end value is the far edge of the next row or column, index*size + size
                    // + index*interspace. Example: a 1000-wide page with 300-wide photos and a 20
                    // gap gives column ends of 300, 620, 940 and 1260, so three columns fit.
                    int rowEnd = rows * photoSize.Height + photoSize.Height + interspace * rows;
                    int columnEnd = columns * photoSize.Width + photoSize.Width + interspace * columns;

                    while (rowEnd < pageSize.Height && count < noOfImages)
                    {
                        // Each row restarts its column count, while count limits the total, so the
                        // last row can hold fewer photos; width keeps the widest row seen.
                        columns = 0;
                        while (columnEnd < pageSize.Width && count < noOfImages)
                        {
                            columns++;
                            count++;

                            columnEnd = columns * photoSize.Width + photoSize.Width + interspace * columns;
                        }

                        if (columns > width)
                        {
                            width = columns;
                        }

                        rows++;
                        columns = 0;

                        columnEnd = columns * photoSize.Width + photoSize.Width + interspace * columns;
                        rowEnd = rows * photoSize.Height + photoSize.Height + interspace * rows;
                    }

                    height = rows;

                    // blankHeight is the space left below the rows; half of it becomes the top
                    // margin. Example: a 1500-high page with three 400-high rows and a 20 gap
                    // leaves 1500 - 1240 = 260, so n = 130.
                    int blankHeight = pageSize.Height - (rows * photoSize.Height + interspace * (rows - 1));

                    // count never exceeds rows times the widest row, because each row adds at most
                    // width photos, so the null result of CalculatePhotoDistribution is not
                    // reached from here.
                    int[,] photoDistribution = CalculatePhotoDistribution(count, height, width);
                    if (photoDistribution != null)
                    {
                        // The occupied cells in row 0 set the horizontal margin. Example: three
                        // 300-wide cells with a 20 gap on a 1000-wide page use 940, so p = 30.
                        int cols = 0;
                        for (int k = 0; k < width; k++)
                        {
                            if (photoDistribution[0, k] == 1)
                            {
                                cols++;
                            }
                        }

                        p = (pageSize.Width - (cols * photoSize.Width + interspace * (cols - 1))) / 2;
                        n = blankHeight / 2;
                    }

                    for (int i = 0; i < height; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            if (photoDistribution[i, j] == 1)
                            {
                                DrawImageInCell(g, srcImg, i, j, photoSize, interspace, p, n);
                            }
                        }
                    }
                    // The counters are reset so the fitting loop can be walked again for the cut
                    // lines, this time with p and n added to every end position.
                    rows = columns = 0;
                    count = 0;
                    if (drawLines)
                    {
                        // The first horizontal and vertical lines sit 5 pixels above and to the
                        // left of the grid's starting corner.
                        Point start = new Point(0, n - 5);
                        Point end = new Point(pageSize.Width, n - 5);
                        g.DrawLine(new Pen(Brushes.Black, 2), start, end);

                        start = new Point(p - 5, 0);
                        end = new Point(p - 5, pageSize.Height);
                        g.DrawLine(new Pen(Brushes.Black, 2), start, end);

                        rowEnd = rows * photoSize.Height + photoSize.Height + interspace * rows + n;
                        columnEnd = columns * photoSize.Width + photoSize.Width + interspace * columns + p;

                        while (rowEnd < pageSize.Height && count < noOfImages)
                        {
                            columns = 0;
                            while (columnEnd < pageSize.Width && count < noOfImages)
                            {
                                // Each vertical line lies half an interspace to the right of a
                                // column's right edge. The columns > 0 branch redraws the previous
                                // column's line, and every line spans the full page height; the
                                // row lines follow the same pattern.
                                if (columns > 0)
                                {
                                    start = new Point((columns - 1) * photoSize.Width + interspace * (columns - 1) +
                                                      (int) interspace/2 + p + photoSize.Width, 0);
                                    end = new Point((columns - 1) * photoSize.Width + interspace * (columns - 1) +
                                                    (int) interspace/2 + p + photoSize.Width, pageSize.Height);
                                    g.DrawLine(new Pen(Brushes.Black, 2), start, end);
                                }
                                start = new Point(columns * photoSize.Width + interspace * columns + (int) interspace/2 +
                                                  p + photoSize.Width, 0);
                                end = new Point(columns * photoSize.Width + interspace * columns + (int) interspace/2 +
                                                p + photoSize.Width, pageSize.Height);
                                g.DrawLine(new Pen(Brushes.Black, 2), start, end);

                                count++;
                                columns++;

                                columnEnd = columns * photoSize.Width + photoSize.Width + interspace * columns + p;
                            }

                            if (rows > 0)
                            {
                                start = new Point(0, (rows - 1) * photoSize.Height + photoSize.Height +
                                                     (int) interspace/2 + n + interspace * (rows - 1));
                                end = new Point(pageSize.Width, (rows - 1) * photoSize.Height + photoSize.Height +
                                                     (int) interspace/2 + n + interspace * (rows - 1));
                                g.DrawLine(new Pen(Brushes.Black, 2), start, end);
                            }
                            start = new Point(0, rows * photoSize.Height + photoSize.Height +
                                                     (int) interspace/2 + n + interspace * rows);
                            end = new Point(pageSize.Width, rows * photoSize.Height + photoSize.Height +
                                                 (int) interspace/2 + n + interspace * rows);
                            g.DrawLine(new Pen(Brushes.Black, 2), start, end);

                            rows++;
                            columns = 0;

                            columnEnd = columns * photoSize.Width + photoSize.Width + interspace * columns + p;
                            rowEnd = rows * photoSize.Height + photoSize.Height + interspace * rows + n;
                        }
                    }
                }
                return img;
            }
        }

        /// <summary>
        /// Returns a maxRows x maxColumns grid in which 1 marks a cell that gets a photo, or null
        /// when there are more photos than cells.
        /// </summary>
        private static int[,] CalculatePhotoDistribution(int numPhotos, int maxRows, int maxColumns)
        {
            int[,] distribution = new int[maxRows, maxColumns];

            if (numPhotos > maxRows * maxColumns)
            {
                return null;
            }

            // A completely full grid is set here, and the later branches run as well but only set
            // cells that are already 1.
            if (numPhotos == maxRows * maxColumns)
            {
                for (int i = 0; i < maxRows; i++)
                {
                    for (int j = 0; j < maxColumns; j++)
                    {
                        distribution[i, j] = 1;
                    }
                }
            }

            // Photos that fit in a single row are left-aligned in row 0 and the other rows stay
            // empty.
            if (numPhotos <= maxColumns)
            {
                for (int i = 0; i < numPhotos; i++)
                {
                    distribution[0, i] = 1;
                }
            }
            else
            {
                // An even split gives each row numPhotos/maxRows cells, shifted by leftCols to
                // centre them. Example: 6 photos in 3 rows of 4 columns fill columns 1 and 2 of
                // every row.
                if (numPhotos % maxRows == 0)
                {
                    int leftCols = (maxColumns - (numPhotos/maxRows))/2;
                    for (int i = 0; i < maxRows; i++)
                    {
                        for (int j = leftCols; j < numPhotos/maxRows + leftCols; j++)
                        {
                            distribution[i, j] = 1;
                        }
                    }
                }
                else
                {
                    // Uneven counts give numPhotos/maxRows columns to every row plus one extra
                    // cell in each of the first numPhotos%maxRows rows. For example, 5 photos in
                    // two rows fill columns 0 and 1 in rows 0 and 1, plus column 2 in row 0.
                    for (int r = 0; r < maxRows; r++)
                    {
                        int rowCount = numPhotos / maxRows + (r < numPhotos % maxRows ? 1 : 0);
                        for (int i = 0; i < rowCount; i++)
                        {
                            distribution[r, i] = 1;
                        }
                    }
                }
            }

            return distribution;
        }

        private static void DrawImageInCell(
            Graphics g,
            AtalaImage img,
            int rowIndex,
            int columnIndex,
            Size photoSize,
            int interspace,
            int xMargin,
            int yMargin)
        {
            // A cell's origin is index*(size + interspace) plus the margin. Example: row 1, column
            // 2 with a 300x400 photo, a 20 gap and margins 30 and 130 gives x = 600 + 40 + 30 =
            // 670 and y = 400 + 20 + 130 = 550.
            int nOffsetX = columnIndex * photoSize.Width + interspace * columnIndex + xMargin;
            int nOffsetY = rowIndex * photoSize.Height + interspace * rowIndex + yMargin;

            Rectangle destRect = new Rectangle(
                nOffsetX,
                nOffsetY,
                photoSize.Width,
                photoSize.Height);

            // The black fill under the cell shows through any transparent pixels of the drawn
            // photo.
            g.FillRectangle(
                Brushes.Black,
                destRect);

            img.Draw(g, destRect);
        }

        public static AtalaImage CreateComplexWallet(
            string filename, 
            Size photoSize, 
            Size pageSize, 
            int interspace,
            int noOfImages,
            bool drawLines)
        {
            // Layout is worked out on a landscape or square canvas; a portrait page has its sides
            // swapped here and is rotated back at the end.
            Size imgSize = pageSize;

            int tempHeight = imgSize.Height;
            if (tempHeight > imgSize.Width)
            {
                imgSize.Height = imgSize.Width;
                imgSize.Width = tempHeight;
            }

            // When the photo has the same orientation as the canvas, its sides are swapped so the
            // wallet photos run the other way. Example: a 1200x1800 page becomes 1800x1200, and a
            // 400x300 photo becomes 300x400.
            if ((imgSize.Height > imgSize.Width && photoSize.Height > photoSize.Width) ||
                (imgSize.Height < imgSize.Width && photoSize.Height < photoSize.Width))
            {
                int tempVar = photoSize.Width;
                photoSize.Width = photoSize.Height;
                photoSize.Height = tempVar;
            }

            AtalaImage img = null;
            // The left half gets a simple wallet built on a half-width page. The right half gets
            // one large print prepared without cropping but with magnification and white borders,
            // so it measures exactly half the width by the full height.
            using (AtalaImage backgroundImage = 
                   CreateSimpleWallet(filename, photoSize, new Size(imgSize.Width/2, imgSize.Height), interspace, noOfImages, drawLines))
            {
                using (AtalaImage img2 = 
                    PrepareImage(filename, imgSize.Width/2, imgSize.Height, false, true, true))
                {
                    // The canvas takes the wallet's pixel format, so both overlays are applied to
                    // an image of the same format as the left half.
                    img = new AtalaImage(imgSize.Width, imgSize.Height, backgroundImage.PixelFormat, Color.White);

                    // The overlay is applied to img itself and its return value is not kept; the
                    // later overlay and drawing rely on img holding the result.
                    ImageCommand command = new OverlayCommand(backgroundImage, new Point(0, 0));
                    command.ApplyToImage(img);

                    using (Graphics g = img.GetGraphics())
                    {
                        // need this as photos are left aligned and empty space on the right
                        g.FillRectangle(Brushes.Black, imgSize.Width/2, 0, imgSize.Width, imgSize.Height);

                        // The right-hand print is overlaid after the black fill, so black shows
                        // only where that image lets it through.
                        command = new OverlayCommand(img2, new Point(imgSize.Width/2, 0));
                        command.ApplyToImage(img);

                        g.DrawLine(new Pen(Brushes.Black, 2), imgSize.Width/2, 0, imgSize.Width/2, imgSize.Height);
                    }
                }
            }

            // The sizes differ only when the page was portrait, and the -90 rotation returns the
            // landscape composition to the page's orientation.
            if (imgSize != pageSize)
            {
                ImageCommand rotate = new RotateCommand(-90);
                img = rotate.ApplyToImage(img);
            }

            return img;
        }

        public static AtalaImage CreatePrintWithBorder(
            string srcPath, 
            Size productSize, 
            int margin,
            System.Drawing.Color color,
            bool drawLines,
            bool fillImage)
        {
            // The image area is the product minus the margin on every side. Example: 1800x1200
            // with a margin of 50 gives a 1700x1100 area at (50, 50).
            int calculatedMargin = margin * 2;
            Rectangle imgRect = new Rectangle(
                margin,
                margin,
                productSize.Width - calculatedMargin,
                productSize.Height - calculatedMargin);

            // The page is filled with the border colour, so any space the centred photo leaves
            // uncovered shows that colour.
            AtalaImage img = new AtalaImage(productSize.Width, productSize.Height, AtalaPixelFormat.Pixel32bppBgra, color);

            using (Graphics g = img.GetGraphics())
            {
                using (AtalaImage img2 = DotImageHelper.PrepareImage(srcPath, imgRect.Width, imgRect.Height, fillImage, true))
                {
                    // The photo is centred on the whole product rather than placed at imgRect.
                    // With fillImage false it can be smaller than imgRect on one axis.
                    Rectangle imgDest = new Rectangle(
                        productSize.Width / 2 - img2.Width / 2,
                        productSize.Height / 2 - img2.Height / 2,
                        img2.Width,
                        img2.Height);

                    g.FillRectangle(Brushes.Black, imgDest);
                    img2.Draw(g, imgDest);

                    if (drawLines)
                    {
                        // The outline is drawn with the 1-pixel black pen around the photo's own
                        // rectangle, not around the margin area.
                        g.DrawRectangle(Pens.Black, imgDest);
                    }
                }
            }

            return img;
        }

        /// <summary>
        /// Lays out image paths in a rows x columns grid, one page at a time, and returns the list
        /// of temporary JPEG paths rather than images. The list must hold strings, and rows and
        /// columns must be positive; a zero product makes the remainder check throw
        /// DivideByZeroException.
        /// </summary>
        public static System.Collections.ArrayList CreateMultiPrint(
            System.Collections.ArrayList images,
            Size productSize,
            int noOfRows,
            int noOfColumns,
            bool drawLines,
            bool fillImages)
        {
            System.Collections.ArrayList returnPages = new System.Collections.ArrayList();

            int numImagesPerPage = noOfRows * noOfColumns;
            // The page count is a ceiling division. Example: 10 images on 2x2 pages gives floor 2
            // plus one page for the remaining 2, so 3 pages.
            int numPages = (int)Math.Floor((double)images.Count / (double)numImagesPerPage);
            
            if (images.Count % numImagesPerPage != 0)
            {
                numPages++;
            }

            // Cell sizes use integer division, so any remainder of the product width or height is
            // left unused at the right or bottom edge.
            Size imageSizeCell = new Size(productSize.Width / noOfColumns, productSize.Height / noOfRows);

            for (int i = 0; i < numPages; i++)
            {
                System.Collections.ArrayList currentList;
                            
                if (i * numImagesPerPage + numImagesPerPage <= images.Count)
                {
                    currentList = images.GetRange(i * numImagesPerPage, numImagesPerPage);
                }
                else
                {
                    currentList = images.GetRange(i * numImagesPerPage, images.Count - i * numImagesPerPage);
                }

                using (AtalaImage img = new AtalaImage(productSize.Width, productSize.Height, AtalaPixelFormat.Pixel32bppBgra, Color.White))
                {
                    using (Graphics g = img.GetGraphics())
                    {
                        for (int y = 0; y < noOfRows; y++)
                        {
                            for (int x = 0; x < noOfColumns; x++)
                            {
                                // On a short last page, the break leaves only the column loop; the
                                // outer loop keeps going, so horizontal lines are still drawn for
                                // every row.
                                if (y * noOfColumns + x >= currentList.Count)
                                {
                                    break;
                                }

                                using (AtalaImage xx = PrepareImage((string)currentList[y * noOfColumns + x], imageSizeCell.Width, imageSizeCell.Height, fillImages, true))
                                {
                                    // Each prepared image is centred within its cell, so fit mode
                                    // leaves equal gaps on the short axis.
                                    Point imageLocation = new Point(x * imageSizeCell.Width + (imageSizeCell.Width - xx.Width) / 2, y * imageSizeCell.Height + (imageSizeCell.Height - xx.Height) / 2);
                                    Rectangle imageCell = new Rectangle(imageLocation, xx.Size);

                                    g.FillRectangle(Brushes.Black, imageCell);

                                    xx.Draw(g, imageCell);
                                }

                                CommonHelper.CollectGC();

                                if (drawLines)
                                {
                                    // Lines are drawn at each cell's left and top edges, so the
                                    // first ones lie on the page border and no line marks the
                                    // right or bottom edge.
                                    g.DrawLine(Pens.Black, new Point(x * imageSizeCell.Width, 0), new Point(x * imageSizeCell.Width, img.Height));
                                }
                            }

                            if (drawLines)
                            {
                                g.DrawLine(Pens.Black, new Point(0, y * imageSizeCell.Height), new Point(img.Width, y * imageSizeCell.Height));
                            }
                        }
                    }

                    // Each page goes to a new temporary file at JPEG quality 90. The files are not
                    // deleted here, so the caller owns the returned paths.
                    string savedMultiPrint = System.IO.Path.GetTempFileName();
                    returnPages.Add(savedMultiPrint);

                    img.Save(savedMultiPrint, new JpegEncoder(90), null);
                }

                CommonHelper.CollectGC();
            }

            return returnPages;
        }

		/// <summary>
		/// Compresses image identified by file path with 'jpegQuality'.
		/// </summary>
		/// <param name="srcPath">The original image file path.</param>
		/// <param name="jpegQuality">The jpeg image quality.</param>
		/// <param name="origMinSize">The minimum size of the original.</param>
		/// <param name="origMaxSize">The maximum size of the original.</param>
		/// <param name="dpi">The number of Dots Per Inch.</param>
		/// <returns></returns>
		public static string CompressImage(string srcPath, int jpegQuality, int origMinSize, int origMaxSize, int dpi)
		{
			try
			{
				AtalaImage srcImage = new AtalaImage(srcPath);
				try
				{
                    srcImage = DotImageHelper.ConvertToBgr(srcImage);

                    string srcDir = Path.GetDirectoryName(srcPath);
					string srcFile = Path.GetFileName(srcPath);
					// Combining the directory and file name rebuilds the source path, so the JPEG
					// normally overwrites the source file.
					string destPath = Path.Combine(srcDir, srcFile);

					if (origMinSize > 0 || origMaxSize > 0)
					{
						// resize the file
						int minSize = srcImage.Height;
						int maxSize = srcImage.Width;
						if (minSize > maxSize)
						{
							minSize = srcImage.Width;
							maxSize = srcImage.Height;
						}

						// Both limits bound the two sides of the image. If the image is more
						// elongated than origMinSize/origMaxSize allows, or only origMinSize is
						// given, the long side is derived so the short side equals origMinSize.
						// Example: a 4000x1000 image (0.25) with limits 1000 and 1500 (0.667) gets
						// newMaxSize = 4000*1000/1000 = 4000.
						int newMaxSize = origMaxSize;
						if (origMinSize > 0 && origMaxSize > 0)
						{
							double existing = Convert.ToDouble(minSize) / Convert.ToDouble(maxSize);
							double desired = Convert.ToDouble(origMinSize) / Convert.ToDouble(origMaxSize);
							if (existing < desired)
							{
								newMaxSize = 0;
							}
						}

						if (newMaxSize == 0)
						{
							newMaxSize = Convert.ToInt32(Convert.ToDouble(maxSize * origMinSize) / Convert.ToDouble(minSize));
						}

						int measuredSize = newMaxSize;

						if (dpi != 0)
						{
							// A non-zero dpi treats the size as millimetres and turns it into
							// pixels. Example: 150 mm at 300 dpi is 150/25.4*300 = 1771.65, which
							// Convert.ToInt32 rounds to 1772.
							measuredSize = Convert.ToInt32(Convert.ToDouble(newMaxSize)/Convert.ToDouble(25.4)*dpi);
						}

						// Resampling only ever shrinks: an image already within measuredSize on
						// both sides keeps its pixels.
						if (srcImage.Height > measuredSize || srcImage.Width > measuredSize)
						{
						    ResampleCommand cmd = new ResampleCommand(measuredSize);
							srcImage = cmd.ApplyToImage(srcImage);
						}
					}

                    // The JPEG is written to a temporary file and then copied over destPath. The
                    // temporary file is removed in the finally block, even when the save or the
                    // copy throws.
                    string savedPath = Path.GetTempFileName();
                    try
                    {
                        srcImage.Save(savedPath, new JpegEncoder(jpegQuality), null);
                        File.Copy(savedPath, destPath, true);
                    }
                    finally
                    {
                        CommonHelper.ForceDeleteFile(savedPath);
                    }

                    // The source is deleted only when the rebuilt path differs from it in a
                    // case-insensitive comparison.
                    if (string.Compare(srcPath, destPath, true) != 0)
					{
						File.Delete(srcPath);
					}

					return destPath;
				}
				finally
				{
					// Disposes whichever image srcImage holds at this point, which is the
					// converted or resampled one when those steps replaced it.
					srcImage.Dispose();
					srcImage = null;

					CommonHelper.CollectGC();
				}
			}
			catch
			{
				return srcPath;
			}
		}

		/// <summary>
		/// Set by GenerateFastThumb just before metadata is read; the EXIF thumbnail callback saves
		/// to whatever path this holds when it runs, and every call shares the one field.
		/// </summary>
		private static string thumbPath = null;

        private static void ExifGetThumbnail(object sender, ImageStreamEventArgs e)
		{
			// Decodes the embedded thumbnail stream and saves it at its own size as a JPEG with
			// default encoder settings.
			using (AtalaImage img = new AtalaImage(e.Stream))
			{
                img.Save(thumbPath, new JpegEncoder(), null);
            }
		}

        private static void ResampleImage(AtalaImage img, string destPath, int maxSize)
        {
            // The resampled copy is saved and disposed here; the input image stays owned by the
            // caller.
            ImageCommand cmd = new ResampleCommand(maxSize);
            using (AtalaImage temp = cmd.ApplyToImage(img))
            {
                temp.Save(destPath, new JpegEncoder(), null);
            }
        }

        public static void GenerateFastThumb(string input, string dest, int maxSize)
		{
			thumbPath = dest;

			// Reading the metadata with this handler lets the embedded EXIF thumbnail be written
			// to dest as a side effect of the constructor.
			ImageFileIOEventHandler e = new ImageFileIOEventHandler(DotImageHelper.ExifGetThumbnail);
            MetadataContainer metaData = new MetadataContainer(input, 0, e);

			// The full image is decoded and resampled so its long side is maxSize only when dest
			// is missing or empty afterwards. An embedded thumbnail is kept at its own size, and a
			// non-empty file already at dest also skips the fallback.
			if (!File.Exists(thumbPath) || new FileInfo(thumbPath).Length == 0)
			{
				using (AtalaImage img = new AtalaImage(input))
				{
					DotImageHelper.ResampleImage(img, dest, maxSize);
				}
			}
		}
		#endregion

		#region Utility

		/// <summary>
		/// Antet thumb types.
		/// </summary>
		public enum ImageThumbType
		{
			/// <summary>
			/// Normal copies the source file unchanged, FitToWidth outlines the product-shaped crop
			/// area on the full image, and FitToHeight centres the image on a white canvas with the
			/// product's proportions.
			/// </summary>
			Normal,
			FitToWidth,
			FitToHeight
		}

        public static void CreateCroppedThumb(
            string srcImagePath,
            string destImagePath,
            int thumbMaxHeight,
            int thumbMaxWidth,
            int productHeight,
            int productWidth,
            Color borderColor,
            ImageThumbType thumbType,
            int rectangleWidth)
		{
			#region Create thumb size

			// Verification of overall format.
			// If the product format is 0, it means an error occured while
			// performing overall format healthyness rules.
			// In case a 0 is received, it means that the width or height
			// is incorrect => set the thumb type to normal
			double productAspect = 0;
			// A zero product side would give a meaningless aspect, so the type is forced to Normal
			// and productAspect stays 0.
			if (productWidth == 0 || productHeight ==0)
			{
				thumbType = ImageThumbType.Normal;
			}
			else
			{
				productAspect = (double)productHeight/(double)productWidth;
			}

			AtalaImage img = null;
			try
            {
				// A load failure returns without writing any destination file.
				img = new AtalaImage(srcImagePath);
				// Verify that the images are not the same.
				double imageAspect = ((double)img.Height/(double)img.Width);
				// For a portrait image on a landscape product the ratio is inverted, so
				// orientation does not count. Aspects within 0.05 make a plain copy. Example: a
				// 2000x3000 image for an 1800x1200 product gives 0.667 on both sides, so the file
				// is copied.
				if (img.Height > img.Width && productWidth > productHeight)
				{
					imageAspect = ((double)img.Width/(double)img.Height);
				}
	
				double diffAspects = Math.Abs(imageAspect - productAspect);
				if (diffAspects < 0.05)
					thumbType = ImageThumbType.Normal;
			}
			catch
			{
				// If the image is corrupt then return.
				return;
			}

			int newSize;
			// newSize takes the width limit for landscape or square images and the height limit
			// for portrait ones; only FitToHeight uses it, as the canvas width.
			if (img.Width >= img.Height)
			{
				newSize = thumbMaxWidth;
			}
			else
			{
				newSize = thumbMaxHeight;
			}
			#endregion

			#region Make thumb
			switch (thumbType)
			{
				case ImageThumbType.Normal:
					File.Copy(srcImagePath, destImagePath, true);
					break;
				case ImageThumbType.FitToWidth:
					double imageAspect2 = ((double)img.Height/(double)img.Width);
					int cx;
					int cy;
					// The image is first turned to the product's orientation, then the largest
					// product-shaped rectangle that fits inside it is found. Example: a 3000x2000
					// image for a 1200x1000 product gives cy = 2500, which is too tall, so cy =
					// 2000, cx = 2400, and the rectangle sits at (300, 0).
					if (img.Width > img.Height)
					{
						if (productWidth >= productHeight)  // landscape poster from landscape image
						{
							cx = img.Width;
							cy = (int)(cx * productAspect);

                            if (cy > img.Height)
                            {
                                cy = img.Height;
                                cx = (int)(cy / productAspect);
                            }
						}
						else // portrait poster from landscape image
						{
							RotateCommand rotateCommand = new RotateCommand(90);
							img = rotateCommand.ApplyToImage(img);

							cx = img.Width;
							cy = (int)(cx * productAspect);

                            if (cy > img.Height)
                            {
                                cy = img.Height;
                                cx = (int)(cy / productAspect);
                            }
						}
					}
					else // width < height
					{
						if (productWidth > productHeight)  // landscape poster from portrait image
						{
							RotateCommand rotateCommand = new RotateCommand(-90);
							img = rotateCommand.ApplyToImage(img);

							cy = img.Height;
							cx = (int)(cy / productAspect);

                            if (cx > img.Width)
                            {
                                cx = img.Width;
                                cy = (int)(cx * productAspect);
                            }
						}
						else // portrait poster from portrait image
						{
							cy = img.Height;
							cx = (int)(cy / productAspect);
                            
                            if (cx > img.Width)
                            {
                                cx = img.Width;
                                cy = (int)(cx * productAspect);
                            }
						}
					}

                    int sizeX = Math.Abs((img.Width - cx) / 2);
                    int sizeY = Math.Abs((img.Height - cy) / 2);

					Rectangle rect = new Rectangle(sizeX, sizeY, cx, cy);

					// The canvas draws straight onto img, so the rectangle is burned into the
					// full-resolution image before it is saved.
					Canvas canvas = new Canvas(img);
					canvas.DrawRectangle(rect, new AtalaPen(borderColor, rectangleWidth, LineStyle.Solid));

					// rotation
                    if (imageAspect2 > 1)
                    {
                        if (productWidth > productHeight)  // landscape poster from portrait image
                        {
                            RotateCommand rotateCommand = new RotateCommand(90);
                            img = rotateCommand.ApplyToImage(img);
                        }
                    }
                    else
                    {
                        if (productWidth < productHeight) // portrait poster from landscape image
                        {
                            RotateCommand rotateCommand = new RotateCommand(-90);
                            img = rotateCommand.ApplyToImage(img);
                        }
                    }

                    img.Save(destImagePath, ImageType.Jpeg, null); // draw borders (crop rectangle) on a copy of the originla input image
					break;
				case ImageThumbType.FitToHeight:
					double imageAspect3 = ((double)img.Height/(double)img.Width);
					if (img.Height > img.Width)
					{
						if (productWidth >= productHeight)  // landscape poster from portrait image
						{
							RotateCommand rotateCommand = new RotateCommand(-90);
							img = rotateCommand.ApplyToImage(img);
						}
					}
					else // height <= width
					{
						if (productWidth < productHeight)  // portrait poster from landscape image
						{
							RotateCommand rotateCommand = new RotateCommand(90);
							img = rotateCommand.ApplyToImage(img);
						}
					}

					// The canvas is newSize wide and newSize*productAspect high, filled white in
					// the image's pixel format.
					AtalaImage newImg = new AtalaImage(newSize, (int)(newSize * productAspect), img.PixelFormat, Color.White);

					using (Graphics newImgGraphics = newImg.GetGraphics())
					{
						// The image is drawn at its own pixel size, centred. When it is larger
						// than the canvas the offsets go negative and only its middle shows.
						newImgGraphics.DrawImage(
							img.GetBitmap(),
							(newImg.Width - img.Width)/2,
							(newImg.Height - img.Height)/2,
							img.Width,
							img.Height);
					}

                    // The same reverse rotation as FitToWidth, keyed on the aspect measured before
                    // the earlier turn.
                    if (imageAspect3 > 1)
                    {
                        if (productWidth >= productHeight) 
                        {
                            RotateCommand rotateCommand = new RotateCommand(90);
                            newImg = rotateCommand.ApplyToImage(newImg);
                        }
                    }
                    else
                    {
                        if (productWidth < productHeight)
                        {
                            RotateCommand rotateCommand = new RotateCommand(-90);
                            newImg = rotateCommand.ApplyToImage(newImg);
                        }
                    }

                    newImg.Save(destImagePath, ImageType.Jpeg, null);
					newImg.Dispose();

					newImg = null;
					break;
			}

			img.Dispose();
			img = null;
			#endregion
		}

        public static AtalaImage CropToFit(AtalaImage img, int width, int height)
        {
            // The image is scaled to cover width x height and then centre-cropped to exactly that
            // size. The aspects are compared with exact floating-point inequality.
            double imageAspect = ((double)img.Height / (double)img.Width);
            double productAspect = (double)height / (double)width;

            ImageCommand cmd;
            AtalaImage returnedImg;

            if (imageAspect != productAspect)
            {
                int cx, cy;

                if (img.Width >= img.Height)
                {
                    // For a landscape or square image it first tries matching the width, and
                    // switches to matching the height when that leaves the image too short.
                    // Example: a 3000x2000 image for 600x500 gives cy = 400 < 500, so cy = 500 and
                    // cx = 750; it is resampled to 750x500 and cropped at (75, 0, 600, 500).
                    cx = width;
                    cy = (int)(cx * imageAspect);
                    if (cy < height)
                    {
                        cy = height;
                        cx = (int)(cy / imageAspect);

                        int offsetX = cx - width;

                        // fix dimensions
                        cmd = new ResampleCommand(new Size(cx, cy));
                        returnedImg = cmd.ApplyToImage(img);

                        cmd = new CropCommand(new Rectangle(offsetX / 2, 0, cx - offsetX, cy));
                        returnedImg = cmd.ApplyToImage(returnedImg);
                    }
                    else
                    {
                        int offsetY = cy - height;

                        // fix dimensions
                        cmd = new ResampleCommand(new Size(cx, cy));
                        returnedImg = cmd.ApplyToImage(img);

                        cmd = new CropCommand(new Rectangle(0, offsetY / 2, cx, cy - offsetY));
                        returnedImg = cmd.ApplyToImage(returnedImg);
                    }
                }
                else // width < height
                {
                    // In the portrait branch the box width is the width argument.
                    int placeHolderTempWidth = width;
                    // The portrait case mirrors this: it matches the height first and falls back
                    // to the width, then trims the excess on the other axis equally from both
                    // sides.
                    cy = height;
                    cx = (int)(cy / imageAspect);
                    if (cx < placeHolderTempWidth)
                    {
                        cx = placeHolderTempWidth;
                        cy = (int)(cx * imageAspect);

                        int offsetY = cy - height;

                        // fix dimensions
                        cmd = new ResampleCommand(new Size(cx, cy));
                        returnedImg = cmd.ApplyToImage(img);

                        cmd = new CropCommand(new Rectangle(0, offsetY / 2, cx, cy - offsetY));
                        returnedImg = cmd.ApplyToImage(returnedImg);
                    }
                    else
                    {
                        int offsetX = cx - placeHolderTempWidth;

                        // fix dimensions
                        cmd = new ResampleCommand(new Size(cx, cy));
                        returnedImg = cmd.ApplyToImage(img);

                        cmd = new CropCommand(new Rectangle(offsetX / 2, 0, cx - offsetX, cy));
                        returnedImg = cmd.ApplyToImage(returnedImg);
                    }
                }
            }
            else
            {
                // With equal aspects, scaling the longer side to the larger target dimension gives
                // exactly width x height, so no crop is needed.
                cmd = new ResampleCommand(Math.Max(width, height));
                returnedImg = cmd.ApplyToImage(img);
            }

            return returnedImg;
        }

        /// <summary>
        /// Performs the same arithmetic as CropToFit but returns the crop rectangle in the
        /// coordinates of the resampled cx x cy image, not the original. Equal aspects return a
        /// zero-sized rectangle at the origin.
        /// </summary>
        public static Rectangle GetCropRectangle(AtalaImage img, int width, int height)
        {
            Rectangle rect;

            double imageAspect = ((double)img.Height / (double)img.Width);
            double productAspect = (double)height / (double)width;

            if (imageAspect != productAspect)
            {
                int cx, cy;

                if (img.Width >= img.Height)
                {
                    cx = width;
                    cy = (int)(cx * imageAspect);
                    if (cy < height)
                    {
                        cy = height;
                        cx = (int)(cy / imageAspect);

                        int offsetX = cx - width;
                        rect = new Rectangle(offsetX / 2, 0, cx - offsetX, cy);
                    }
                    else
                    {
                        int offsetY = cy - height;
                        rect = new Rectangle(0, offsetY / 2, cx, cy - offsetY);
                    }
                }
                else // width < height
                {
                    int placeHolderTempWidth = width;
                    cy = height;
                    cx = (int)(cy / imageAspect);
                    if (cx < placeHolderTempWidth)
                    {
                        cx = placeHolderTempWidth;
                        cy = (int)(cx * imageAspect);

                        int offsetY = cy - height;
                        rect = new Rectangle(0, offsetY / 2, cx, cy - offsetY);
                    }
                    else
                    {
                        int offsetX = cx - placeHolderTempWidth;
                        rect = new Rectangle(offsetX / 2, 0, cx - offsetX, cy);
                    }
                }
            }
            else
            {
                rect = new Rectangle(0, 0, 0, 0);
            }

            return rect;
        }

        /// <summary>
        /// Scales the image, keeping its aspect, so that it covers at least width x height, without
        /// cropping. Example: a 3000x2000 image for 600x500 starts at 600x400, is too short, and
        /// becomes 750x500.
        /// </summary>
        public static AtalaImage ResampleToFit(AtalaImage img, int width, int height)
        {
            int cx, cy;
            double imageAspect = ((double)img.Height / (double)img.Width);

            if (width > height)
            {
                cx = width;
                cy = (int)(width * imageAspect);
            }
            else
            {
                cy = height;
                cx = (int)(height / imageAspect);
            }

            // Both corrections run in order, so whichever starting dimension was chosen, the
            // result is at least as large as the target on each axis.
            if (cy < height)
            {
                cy = height;
                cx = (int)(height / imageAspect);
            }

            if (cx < width)
            {
                cx = width;
                cy = (int)(width * imageAspect);
            }

            ImageCommand cmd = new ResampleCommand(new Size(cx, cy));
            return cmd.ApplyToImage(img);
        }

        /// <summary>
        /// Composes a photo into a frame at print resolution. The frame needs a sibling
        /// "&lt;name&gt;_alpha.jpg" mask and a frames.ini in the same folder, whose section named
        /// after the frame gives the photo opening as x, y, width and height in the frame's own
        /// pixels.
        /// </summary>
        public static AtalaImage ApplyFrameToFullSizeImage(
            string imagePath,
            string framePath,
            Rectangle imageCropRectangle,
            Size canvasSize, 
            Size printSize,
            Point relativeOffset, 
            double scaleFactor,
            double rotationAngle)
        {
            AtalaImage img = new AtalaImage(imagePath);
            AtalaImage canvas = null;

            string frameHolesPath = Path.Combine(Path.GetDirectoryName(framePath), Path.GetFileNameWithoutExtension(framePath) + "_alpha.jpg");

            AtalaImage maskImg = new AtalaImage(frameHolesPath);
            ImageCommand cmd;

            cmd = new SetAlphaFromMaskCommand(maskImg, true, AlphaMergeType.Mul); // this will take the alpha from maskFilePath file and apply it to the frame, thus creating the needed transparency
            AtalaImage frame = cmd.ApplyToImage(new AtalaImage(framePath));

            IniReader file = new IniReader(Path.GetDirectoryName(framePath) + "\\frames.ini");

            string frameName = Path.GetFileNameWithoutExtension(framePath);
            Rectangle imgRect = new Rectangle(file.ReadInteger(frameName, "x"), file.ReadInteger(frameName, "y"),
                    file.ReadInteger(frameName, "width"), file.ReadInteger(frameName, "height"));

            // canvasAspect is the on-screen canvas's long side divided by the print's long side,
            // and it turns the screen offset into print pixels. Example: a 600 canvas for a 3000
            // print gives 0.2, so an offset of 40 becomes 200.
            double canvasAspect = (double)System.Math.Max(canvasSize.Width, canvasSize.Height) / (double)System.Math.Max(printSize.Width, printSize.Height);

            relativeOffset.X = (int)(relativeOffset.X / canvasAspect);
            relativeOffset.Y = (int)(relativeOffset.Y / canvasAspect);

            double imageCropScaleFactor;
            Rectangle destCropRect;

            // An empty crop rectangle skips cropping. Otherwise the image is resampled so its long
            // side equals the print width (landscape) or height (portrait) before the crop is
            // applied.
            if (imageCropRectangle.Width != 0 && imageCropRectangle.Height != 0)
            {
                // 0. crop the source image
                if (img.Width > img.Height)
                {
                    cmd = new ResampleCommand(printSize.Width);

                    // Both branches divide by printSize.Width. Example: a 300-wide crop rectangle
                    // at (30, 20) for a 3000-wide print gives a factor of 0.1, so the rectangle
                    // becomes (300, 200, 3000, ...).
                    imageCropScaleFactor = (double)imageCropRectangle.Width / (double)printSize.Width;
                }
                else
                {
                    cmd = new ResampleCommand(printSize.Height);

                    imageCropScaleFactor = (double)imageCropRectangle.Height / (double)printSize.Width;
                }
                img = cmd.ApplyToImage(img);

                destCropRect = imageCropRectangle;

                destCropRect.Width = (int)(destCropRect.Width / imageCropScaleFactor);
                destCropRect.Height = (int)(destCropRect.Height / imageCropScaleFactor);

                destCropRect.X = (int)(destCropRect.X / imageCropScaleFactor);
                destCropRect.Y = (int)(destCropRect.Y / imageCropScaleFactor);

                // If the resampled image is narrower or shorter than the scaled crop rectangle, it
                // is upscaled, keeping its aspect, until that side matches, so the crop stays
                // inside it.
                if (img.Width < destCropRect.Width)
                {
                    cmd = new ResampleCommand(new Size(destCropRect.Width, (int)(destCropRect.Width / ((double)img.Width/img.Height))));
                    img = cmd.ApplyToImage(img);
                }
                if (img.Height < destCropRect.Height)
                {
                    cmd = new ResampleCommand(new Size((int)(destCropRect.Height * ((double)img.Width/img.Height)), destCropRect.Height));
                    img = cmd.ApplyToImage(img);
                }

                cmd = new CropCommand(destCropRect);
                img = cmd.ApplyToImage(img);
            }

            // Only angles that are not whole turns rotate the image; 0, 360 and -720 leave it
            // unchanged.
            if (rotationAngle % 360 != 0)
            {
                cmd = new RotateCommand(rotationAngle);
                img = cmd.ApplyToImage(img);
            }

            Size frameSize;
            double frameScaleFactor;
            // frameSize is the print size in the frame's orientation. frameScaleFactor maps frame
            // pixels to print pixels: a 6000-wide frame on a 3000 print gives 2, so an opening at
            // x = 400 lands at 200.
            if (frame.Width > frame.Height)
            {
                frameSize = new Size(printSize.Width, printSize.Height);
                frameScaleFactor = (double)frame.Width / (double)printSize.Width;
            }
            else
            {
                frameSize = new Size(printSize.Height, printSize.Width);
                frameScaleFactor = (double)frame.Height / (double)printSize.Width;
            }

            canvas = new AtalaImage(frameSize.Width, frameSize.Height, frame.PixelFormat, Color.White);

            if (frame.Size != frameSize)
            {
                cmd = new ResampleCommand(frameSize);
                frame = cmd.ApplyToImage(frame);
            }

            imgRect.X = (int)(imgRect.X / frameScaleFactor);
            imgRect.Y = (int)(imgRect.Y / frameScaleFactor);
            imgRect.Width = (int)(imgRect.Width / frameScaleFactor);
            imgRect.Height = (int)(imgRect.Height / frameScaleFactor);

            // The photo covers the scaled opening, enlarged further by the user's scaleFactor, and
            // is not cropped.
            img = ResampleToFit(img, (int)(imgRect.Width* scaleFactor), (int)(imgRect.Height * scaleFactor));

            // The photo is overlaid before the frame so that the frame, drawn second, lies on top
            // and shows the photo only through its transparent opening.
            cmd = new OverlayCommand(img, new Point(imgRect.X + relativeOffset.X, imgRect.Y + relativeOffset.Y));
            cmd.ApplyToImage(canvas);

            cmd = new OverlayCommand(frame, new Point(0, 0));
            cmd.ApplyToImage(canvas);

            img.Dispose();
            frame.Dispose();

            return canvas;
        }

        public static AtalaImage ApplyTextsToFullSizeImage(
            string imagePath,
            Rectangle imageRect,
            Size printSize, 
            TextItem[] texts)
        {
            // The image is first brought to exactly the print size in its own orientation by a
            // cover resample and a centred crop. Text coordinates are then mapped from the
            // on-screen imageRect into print pixels.
            AtalaImage img = new AtalaImage(imagePath);
            ImageCommand cmd = null;

            if (img.Size != printSize)
            {
                if (img.Width > img.Height)
                {
                    img = ResampleToFit(img, printSize.Width, printSize.Height);
                    cmd = new CropCommand(new Rectangle((img.Width - printSize.Width) / 2, (img.Height - printSize.Height) / 2, printSize.Width, printSize.Height));
                }
                else
                {
                    img = ResampleToFit(img, printSize.Height, printSize.Width);
                    cmd = new CropCommand(new Rectangle((img.Width - printSize.Height) / 2, (img.Height - printSize.Width) / 2, printSize.Height, printSize.Width));
                }

                img = cmd.ApplyToImage(img);
            }

            double imageCropScaleFactor = 0;

            // The factor relates the on-screen image to the print, and both branches divide by
            // printSize.Width. Example: a 300-wide imageRect for a 3000-wide print gives 0.1.
            if (imageRect.Width > imageRect.Height)
            {
                imageCropScaleFactor = (double)imageRect.Width / (double)printSize.Width;
            }
            else
            {
                imageCropScaleFactor = (double)imageRect.Height / (double)printSize.Width;
            }

            if (texts != null)
            {
                using (Graphics g = img.GetGraphics())
                {
                    foreach(TextItem item in texts)
                    {
                        // Positions are taken relative to imageRect's origin and divided by the
                        // factor, and font sizes scale the same way. Example: text at x = 130 with
                        // imageRect.X = 30 and a factor of 0.1 lands at 1000, and a 12-point font
                        // becomes 120 points.
                        PointF modifiedOrigin = item.Location;

                        modifiedOrigin.X = (int)((modifiedOrigin.X - imageRect.X) / imageCropScaleFactor);
                        modifiedOrigin.Y = (int)((modifiedOrigin.Y - imageRect.Y) / imageCropScaleFactor);

                        using (Font modifiedFont = new Font(item.Font.Name, (float)(item.Font.SizeInPoints / imageCropScaleFactor), item.Font.Style))
                        {
                            using (Brush brush = new SolidBrush(item.TextColor))
                            {
                                g.DrawString(item.Text, modifiedFont, brush, new PointF(modifiedOrigin.X, modifiedOrigin.Y));
                            }
                        }
                    }
                }
            }

            return img;
		}

        public static object GetExifDataByDescription(ExifCollection exifData, string description)
        {
            // Searches linearly and ignores case; the first matching entry wins, and null means no
            // entry had that description.
            for (int i = 0; i < exifData.Count; i++)
            {
                if (string.Compare(exifData[i].Description, description, true) == 0)
                {
                    return exifData[i].Data;
                }
            }
            return null;
        }

        public static int GetAngleFromExifData(ExifCollection exifData)
        {
            // The orientation value's text is lowercased and mapped to 90, 180 or 270; any other
            // text, including a missing tag, gives 0, which suits PreparePageImage's angle
            // parameter.
            object val = DotImageHelper.GetExifDataByDescription(exifData, "Orientation");
            if (val != null)
            {
                string orientation = Convert.ToString(val).ToLower();
                switch (orientation)
                {
                    case "right top":
                        return 90;
                    case "bottom right":
                        return 180;
                    case "left bottom":
                        return 270;
                }
            }
            return 0;
        }

        private static AtalaImage GetOverlayedImage(AtalaImage img, string path)
        {
            // A missing overlay file returns img untouched. Otherwise the overlay's long side is
            // scaled to img's width, centred, and applied to img in place. Example: a 400x400
            // overlay on an 800x600 image becomes 800x800 at (0, -100).
            if (File.Exists(path))
            {
                AtalaImage overlayImage = new AtalaImage(path);
                ImageCommand cmd = new ResampleCommand(img.Width);
                overlayImage = cmd.ApplyToImage(overlayImage);

                int positionX = img.Width / 2 - overlayImage.Width / 2;
                int positionY = img.Height / 2 - overlayImage.Height / 2;

                cmd = new OverlayCommand(overlayImage, new Point(positionX, positionY));
                cmd.ApplyToImage(img);
            }
            return img;
        }

        public static void PrepareWebPreviewImage(string path, string overlayImagePath, int quality, string destPath, int maxWidth, int maxHeight)
        {
            // A missing source writes nothing. The image is resampled to the preview size before
            // the overlay is applied, so the overlay is scaled against the preview rather than the
            // original.
            if (File.Exists(path))
            {
                AtalaImage img = new AtalaImage(path);

                try
                {
                    int newMaxSize = CommonHelper.GetMaxSize(img.Size, new Size(maxWidth, maxHeight));
                    img = new ResampleCommand(newMaxSize).ApplyToImage(img);

                    if (CommonHelper.IsValidString(overlayImagePath))
                    {
                        img = GetOverlayedImage(img, overlayImagePath);
                    }

                    img.Save(destPath, new JpegEncoder(quality), null);
                }
                finally
                {
                    img.Dispose();
                    img = null;

                    CommonHelper.CollectGC();
                }
            }
        }

        /// <summary>
        /// Finds the bounding box of dark pixels, those whose first byte is below 100, in a mask
        /// bitmap.
        /// </summary>
        public static Rectangle GetImagePositionFromMask(System.Drawing.Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            
            int left = width;
            int top = height;
            
            int right = 0;
            int bottom = 0;

            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);

            IntPtr scan = bmpData.Scan0;
            // Bytes per pixel are estimated from the stride by integer division. Example: a 24bpp
            // image 101 pixels wide has a stride of 304, and 304/101 = 3.
            int bitsPerPixel = bmpData.Stride / bmpData.Width;

            int bytes = bmpData.Stride * bmpData.Height;

            byte[] newVal = new byte[bytes];
            System.Runtime.InteropServices.Marshal.Copy(scan, newVal, 0, bytes); 
            
            for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
                    int index = j * bmpData.Stride + i * bitsPerPixel;
                    // Only the first byte of each pixel is tested, which in the usual 24bpp and
                    // 32bpp GDI+ layouts is the blue channel.
                    byte value = newVal[index];

                    if (value < 100) 
					{
                        if (i < left)
                        {
                            left = i;
                        }

                        if (i > right)
                        {
                            right = i;
                        }

                        if (j < top)
                        {
                            top = j;
                        }

                        if (j > bottom)
                        {
                            bottom = j;
                        }
                    }
				}
			}
			
            bmp.UnlockBits(bmpData);

            // No dark pixels leaves left above right, and a box that is a single row or column
            // leaves the two equal; both give Rectangle.Empty.
            if (left >= right || top >= bottom)
            {
                return Rectangle.Empty;
            }

		    return new Rectangle(left, top, right - left, bottom - top);
        }

        public static void ConvertPngToJpeg(string path, string destPath, string destAlphaPath)
        {
            AtalaImage img = new AtalaImage(path);

            try
            {
                using (AtalaImage img2 = new AtalaImage(img.Width, img.Height, img.PixelFormat, Color.White))
                {
                    // Overlaying the source on a white canvas flattens any transparency to white
                    // for the colour JPEG.
                    ImageCommand cmd = new OverlayCommand(img, new Point(0, 0));
                    cmd.ApplyToImage(img2);
                    img2.Save(destPath, new JpegEncoder(), null);
                }

                // Black is replaced with white, using a tolerance argument of 100, directly in
                // img. Flattening against black then turns transparent areas black before the
                // second JPEG is saved.
                ReplaceColorCommand replaceCmd = new ReplaceColorCommand(Color.Black, Color.White, 100);
                
                replaceCmd.ApplyToImage(img);
                FlattenAlphaCommand flattenCmd = new FlattenAlphaCommand(Color.Black);
                img = flattenCmd.ApplyToImage(img);

                img.Save(destAlphaPath, new JpegEncoder(), null);
            }
            finally
            {
                img.Dispose();
                img = null;
            }
        }

        #endregion
    }
}
