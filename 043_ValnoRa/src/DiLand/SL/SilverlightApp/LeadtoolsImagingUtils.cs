/*
 * Static helpers for preparing photos: a scale factor that keeps a rotated image inside its
 * original frame, reading of the EXIF thumbnail, size, orientation and date from an image file,
 * server-side application of correction commands, and an in-place sepia filter on a bitmap.
 * GetImageInformation and PrepareImage both lock DiLandApp.Core.PrintSyncObject around their calls
 * to DiLandApp.Core.Server. ExtractEmbeddedThumbnail and GetImageInformation catch exceptions and
 * carry on instead of passing them to the caller.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp
{
	public static class LeadtoolsImagingUtils
	{
		/// <summary>
		/// Returns the factor by which the image must shrink so that its rotated corners fit back
		/// inside the unrotated width and height; rotation is in degrees. Example: 4x2 at 90
		/// degrees gives rotated half extents 1 and 2 and overflows of -1 and 1, so the height
		/// branch yields 1/2 = 0.5. At 0 degrees both overflows are 0 and the height branch yields
		/// 1.
		/// </summary>
		public static double CalculateConstraintScale(double rotation, double pixelWidth, double pixelHeight)
		{
			double rotationRadians = System.Math.PI * rotation / 180.0;
			double halfWidth = pixelWidth / 2.0;
			double halfHeight = pixelHeight / 2.0;
			double halfDiagonal = System.Math.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight);
			// These are the angles of the two half-diagonals from the centre. After rotation, the
			// larger projection of either one on each axis gives the half extent of the rotated
			// bounding box.
			double diagonalAngle = System.Math.Atan(halfHeight / halfWidth);
			double antiDiagonalAngle = System.Math.Atan(halfHeight / -halfWidth);
			diagonalAngle += rotationRadians;
			antiDiagonalAngle += rotationRadians;
			double rotatedHalfWidth = System.Math.Abs(halfDiagonal * System.Math.Cos(diagonalAngle));
			double rotatedHalfHeight = System.Math.Abs(halfDiagonal * System.Math.Sin(diagonalAngle));
			double antiDiagonalHalfWidth = System.Math.Abs(halfDiagonal * System.Math.Cos(antiDiagonalAngle));
			double antiDiagonalHalfHeight = System.Math.Abs(halfDiagonal * System.Math.Sin(antiDiagonalAngle));
			rotatedHalfWidth = System.Math.Max(rotatedHalfWidth, antiDiagonalHalfWidth);
			rotatedHalfHeight = System.Math.Max(rotatedHalfHeight, antiDiagonalHalfHeight);
			double widthOverflow = rotatedHalfWidth - halfWidth;
			double heightOverflow = rotatedHalfHeight - halfHeight;
			double scale;
			// The axis that overflows more decides the scale, and ties go to height.
			if (widthOverflow > heightOverflow)
			{
				scale = halfWidth / rotatedHalfWidth;
			}
			else
			{
				scale = halfHeight / rotatedHalfHeight;
			}
			return scale;
		}

		/// <summary>
		/// Copies the JPEG thumbnail stored in the file's EXIF data to destination. Any exception
		/// is caught and ignored, so the caller gets no signal whether destination was written.
		/// </summary>
		public static void ExtractEmbeddedThumbnail(string path, string destination)
		{
			try
			{
				using (ExifLib.ExifReader exifReader = new ExifLib.ExifReader(path))
				{
					byte[] jpegThumbnailBytes = exifReader.GetJpegThumbnailBytes();
					System.IO.File.WriteAllBytes(destination, jpegThumbnailBytes);
				}
			}
			catch
			{
			}
		}

		public static ImageInformation GetImageInformation(string path)
		{
			// The header reader is tried first; when it throws or returns an empty size, the
			// server is asked instead, under the shared lock.
			System.Windows.Size size = System.Windows.Size.Empty;
			try
			{
				size = ValnoRa.Base.Imaging.ImageHeader.GetDimensions(path);
			}
			catch (System.Exception)
			{
				size = System.Windows.Size.Empty;
			}
			if (size.IsEmpty)
			{
				lock (DiLandApp.Core.PrintSyncObject)
				{
					size = DiLandApp.Core.Server.GetImageSize(path);
				}
			}
			ImageInformation imageInformation = new ImageInformation
			{
				Width = (int)size.Width,
				Height = (int)size.Height
			};
			// EXIF orientation and date are optional: if reading throws, ExifRotation and
			// DateTaken keep their initial values, and the dimensions are still returned.
			try
			{
				using (ExifLib.ExifReader exifReader = new ExifLib.ExifReader(path))
				{
					ushort value;
					exifReader.GetTagValue<ushort>(ExifLib.ExifTags.Orientation, out value);
					System.DateTime dateTime;
					exifReader.GetTagValue<System.DateTime>(ExifLib.ExifTags.DateTime, out dateTime);
					imageInformation.ExifRotation = LeadtoolsImagingUtils.ConvertOrientationToAngle(value);
					imageInformation.DateTaken = dateTime;
				}
			}
			catch (System.Exception)
			{
			}
			return imageInformation;
		}

		public static void PrepareImage(string input, string output, ImageCorrection correction)
		{
			if (DiLandApp.Core.Settings.AutoRedEyeCorrectionMode == ValnoRa.DiLand.SL.SilverlightApp.Domain.AutoRedEyeCorrectionMode.EnabledWithPreview)
			{
				// Only the first AutoRedEye command is forced to full strength 1.0, and one is
				// added when none exists.
				ValnoRa.Base.Imaging.ImageCommand imageCommand = 
					System.Linq.Enumerable.FirstOrDefault<ValnoRa.Base.Imaging.ImageCommand>(correction.Commands, (ValnoRa.Base.Imaging.ImageCommand c) => c.Effect == ValnoRa.Base.Imaging.ImageEffect.AutoRedEye);
				if (imageCommand == null)
				{
					correction.Commands.Add(new ValnoRa.Base.Imaging.ImageCommand(ValnoRa.Base.Imaging.ImageEffect.AutoRedEye, 1.0));
				}
				else
				{
					imageCommand.Value = 1.0;
				}
			}
			// The server writes to a .tmp file beside the target, so out.jpg becomes out.tmp. The
			// existing target is deleted and the temp file moved onto its name only after the
			// server call returns.
			string targetPath = output;
			output = System.IO.Path.ChangeExtension(targetPath, ".tmp");
			string stringCommands = correction.GetStringCommands();
			input.ToLower().EndsWith(".png");
			// Code that locks this object never calls the server at the same time as this call.
			lock (DiLandApp.Core.PrintSyncObject)
			{
				DiLandApp.Core.Server.ApplyImageCommands(stringCommands, input, output);
			}
			ValnoRa.Base.IO.FileUtils.SafeDeleteFile(targetPath);
			System.IO.File.Move(output, targetPath);
		}

		/// <summary>
		/// Converts the bitmap to sepia in place and returns the same instance, so calls can be
		/// chained.
		/// </summary>
		public static System.Windows.Media.Imaging.WriteableBitmap sepia(this System.Windows.Media.Imaging.WriteableBitmap wp)
		{
			int[] pixels = new int[wp.PixelWidth * wp.PixelHeight];
			wp.CopyPixels(pixels, wp.PixelWidth * 4, 0);
			int[] sepiaPixels = new int[pixels.Length];
			for (int i = 0; i < pixels.Length; i++)
			{
				uint pixel = (uint)pixels[i];
				uint alpha = (pixel >> 24) & 255U;
				uint red = (pixel >> 16) & 255U;
				uint green = (pixel >> 8) & 255U;
				uint blue = pixel & 255U;
				// The weights sum to 1024, so the shift divides by 1024 and gray stays within
				// 0-255. White (255,255,255) gives gray 255 and then the tint 239, 199, 144, while
				// alpha is kept unchanged.
				uint gray = (306U * red + 601U * green + 117U * blue) >> 10;
				red = (gray * 240U) >> 8;
				green = (gray * 200U) >> 8;
				blue = (gray * 145U) >> 8;
				sepiaPixels[i] = (int)alpha << 24 | (int)red << 16 | (int)green << 8 | (int)blue;
			}
			// This overwrites the bitmap's own pixels, four bytes per int.
			wp.WritePixels(new System.Windows.Int32Rect(0, 0, wp.PixelWidth, wp.PixelHeight), sepiaPixels, wp.PixelWidth * 4, 0);
			return wp;
		}

		/// <summary>
		/// Maps orientation codes 3, 6 and 8 to the angles 180, 90 and 270; every other value maps
		/// to 0.
		/// </summary>
		private static int ConvertOrientationToAngle(ushort orientation)
		{
			switch (orientation)
			{
				case 3:
					return 180;
				case 6:
					return 90;
				case 8:
					return 270;
				default:
					return 0;
			}
		}
	}
}
