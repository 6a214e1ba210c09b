namespace ValnoRa.DiLand
{
	using System.Drawing;

	using Atalasoft.Imaging;
	using Atalasoft.Imaging.ImageProcessing;

	using ValnoRa.Common;

	/// <summary>
	/// Photo handling command.
	/// </summary>
	public class PhotoCommand
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", MessageId = "null")]
		private ImageCommand command = null;
		private Rectangle rect = Rectangle.Empty;
		private PhotoCommandRegionType regionType = PhotoCommandRegionType.Full;

		/// <summary>
		/// Creates new instance of <see cref="PhotoCommand"/> class.
		/// </summary>
		/// <param name="command"><b>Atalasoft dotImage</b> command to apply to.</param>
		public PhotoCommand(ImageCommand command)
		{
			this.command = command;
		}

		/// <summary>
		/// Creates new instance of <see cref="PhotoCommand"/> class.
		/// </summary>
		/// <param name="command"><b>Atalasoft dotImage</b> command to apply to.</param>
		/// <param name="rect">Region of interest for command.</param>
		public PhotoCommand(ImageCommand command, Rectangle rect)
		{
			this.command = command;
			this.rect = rect;
		}

		/// <summary>
		/// Creates new instance of <see cref="PhotoCommand"/> class.
		/// </summary>
		/// <param name="command"><b>Atalasoft dotImage</b> command to apply to.</param>
		/// <param name="rect">Region of interest for command.</param>
		/// <param name="regionType">Shape of the region of interest.</param>
		public PhotoCommand(ImageCommand command, Rectangle rect, PhotoCommandRegionType regionType)
		{
			this.command = command;
			this.rect = rect;
			this.regionType = regionType;
		}

		/// <summary>
		/// Gets <see cref="Atalasoft.Imaging.ImageProcessing.ImageCommand"/> for this instance.
		/// </summary>
		public ImageCommand ImageCommand
		{
			get
			{
				return command;
			}
		}

		/// <summary>
		/// Gets rectangle to apply command.
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				return rect;
			}
		}

		/// <summary>
		/// Gets the shape of the area; Full when the region type was not passed to the constructor.
		/// </summary>
		public PhotoCommandRegionType RegionType
		{
			get
			{
				return regionType;
			}
		}


		/// <summary>
		/// Applies the command to the passed image.
		/// </summary>
		public AtalaImage ApplyToImage(AtalaImage sourceImage, Size fullSize)
		{
			// A full-photo command ignores the rectangle and size, so it is applied as given.
			if (regionType == PhotoCommandRegionType.Full)
				return command.ApplyToImage(sourceImage);

			// Only region commands can be limited to an area; any other command with a non-full
			// region type leaves the image untouched and returns the source image itself.
			ImageRegionCommand regionCommand = command as ImageRegionCommand;
			if (regionCommand != null)
			{
				// The rectangle is given in full-photo coordinates and is scaled to the size of
				// the image actually processed, such as the preview.
				Rectangle reducedRect = CommonHelper.GetReducedRect(fullSize, rect, sourceImage.Size);

				// Setting the region of interest changes the shared command object, so a later use
				// of the same command keeps this area.
				if (regionType == PhotoCommandRegionType.Rectangle)
				{
					regionCommand.RegionOfInterest = new RegionOfInterest(reducedRect);
					return regionCommand.ApplyToImage(sourceImage);
				}
				else
				{
					// For an oval region the ellipse is inscribed in the scaled rectangle, and the
					// path and region are disposed once the command has run.
					using (System.Drawing.Drawing2D.GraphicsPath gPath = new System.Drawing.Drawing2D.GraphicsPath())
					{
						gPath.AddEllipse(reducedRect);
						using (Region region = new Region(gPath))
						{
							regionCommand.RegionOfInterest = new RegionOfInterest(region);
							return regionCommand.ApplyToImage(sourceImage);
						}
					}
				}
			}

			return sourceImage;
		}
	}
}
