/*
 * Produces a transformed copy of one image file and either returns it or saves it. It opens the
 * file, decoding it already reduced when allowed, then rotates, applies the commands,
 * fine-rotates, crops, resizes and pads in that fixed order. Crop rectangles use the coordinates
 * of OriginalSize, which defaults to the file's own pixel size. They are mapped onto the working
 * image just before cropping, so an early reduction does not shift them. All settings are
 * properties to set before calling GetPreparedImage or PrepareToFile.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;

namespace ValnoRa.Base.Imaging
{
    public class ImagePreparer
    {
        private readonly string sourceFile;
        /// <summary>
        /// Pixel size of the file as stored, read once at construction and compared with
        /// OriginalSize to detect a swapped orientation.
        /// </summary>
        private readonly Size sourceImageSize;

        public ImagePreparer(string sourceFile, Size? originalSize = null)
        {
            this.sourceFile = sourceFile;
            sourceImageSize = ImagingUtils.GetImageSizeInPixel(sourceFile);
            if (!originalSize.HasValue)
            {
                OriginalSize = sourceImageSize;
            }
            else
            {
                OriginalSize = originalSize.Value;
            }

            Commands = new List<ImageCommand>();
            CanOptimize = true; // as default
            CropRect = Rect.Empty;
            CopyMetadata = false;// as default
            AdjustOrientation = true;
        }

        public bool AdjustOrientation
        {
            get; set;
        }

        public int Angle { get; set; }

        public bool CanEnlarge { get; set; }

        public bool CanOptimize { get; set; }

        public bool CanReduce { get; set; }

        public ICollection<ImageCommand> Commands { get; private set; }

        public bool CopyMetadata { get; set; }

        public Rect CropRect { get; set; }

        public Size DestinationSize { get; set; }

        public int FineRotationAngle { get; set; }

        public Thickness Margin { get; set; }

        public Size OriginalSize { get; set; }

        public ImagePreparerStretch Stretch { get; set; }

        public IImage GetPreparedImage()
        {
            Rect originalRect = new Rect(OriginalSize);
            Rect destinationRect = new Rect(DestinationSize);

            IImage image = null;
            // With Uniform stretch the CropRect property itself is overwritten with
            // SizeUtils.GetInnerRect of the current crop, or of the whole original when none is
            // set, so a second call starts from the already adjusted rectangle.
            if (Stretch == ImagePreparerStretch.Uniform)
            {
                Rect cropRect = CropRect;
                if (cropRect.IsEmpty)
                    CropRect = SizeUtils.GetInnerRect(originalRect, DestinationSize, true);
                else
                    CropRect = SizeUtils.GetInnerRect(CropRect, DestinationSize, true);
            }

            // Decode-time reduction is used only when a destination size is set, both CanReduce
            // and CanOptimize are true, and no fine rotation is requested either through
            // FineRotationAngle or through a FineRotation command.
            bool hasFineRotation = (FineRotationAngle != 0) || Commands.Any(x => x.Effect == ImageEffect.FineRotation);
            Size destinationSize = DestinationSize;
            if (!destinationSize.IsEmpty && CanReduce && CanOptimize && !hasFineRotation)
            {
                Rect cropRect = CropRect;
                if (!cropRect.IsEmpty)
                {
                    Rect rect = SizeUtils.GetReducedRect(CropRect, destinationRect, originalRect, false);
                    Size size = rect.Size;
                    // Decoding works in the file's own pixel space, so when OriginalSize and the
                    // file differ in orientation, such as a 4000x3000 OriginalSize for a 3000x4000
                    // file, the decode size goes through SizeUtils.GetInvertedSize.
                    if (!SizeUtils.HaveSameOrientations(originalRect.Size, sourceImageSize))
                        size = SizeUtils.GetInvertedSize(size);

                    image = ImagingUtils.OpenResizedImage(sourceFile, size, ImageDecodeResizeMode.Outer, 0.0);
                }
                else
                {
                    Size size = DestinationSize;
                    if (!SizeUtils.HaveSameOrientations(originalRect.Size, sourceImageSize))
                        size = SizeUtils.GetInvertedSize(size);

                    image = ImagingUtils.OpenResizedImage(sourceFile, size, ImageDecodeResizeMode.Inner, 0.0);
                }
            }

            if (image == null)
                image = ImagingUtils.OpenImage(sourceFile);

            if (Angle != 0)
                image.Rotate(Angle);

            List<ImageCommand> additionalCommands = new List<ImageCommand>();
            List<ImageCommand> commands = Commands.ToList();

            if (commands.Count > 0)
                image.ApplyCommands(commands);

            if (FineRotationAngle != 0)
                image.FineRotate(FineRotationAngle);

            if (!CropRect.IsEmpty)
            {
                Rect imageRect = new Rect(new Size(image.PixelWidth, image.PixelHeight));
                // Maps the crop from OriginalSize coordinates to the current pixel size, which may
                // be smaller after a reduced decode; the int casts then drop any fractions.
                Rect cropRect = SizeUtils.GetReducedRect(originalRect, imageRect, CropRect, false);

                image.Crop((int)cropRect.X, (int)cropRect.Y, (int)cropRect.Width, (int)cropRect.Height);
            }

            if (!DestinationSize.IsEmpty)
            {
                Size adjustedDestSize = DestinationSize;
                if (AdjustOrientation)
                    adjustedDestSize = SizeUtils.GetAdjustedSize(DestinationSize, new Size(image.PixelWidth, image.PixelHeight));

                // Differences under 2 pixels on both axes are ignored; for example a 1001x750
                // image with an adjusted target of 1000x750 is left as is.
                if (Math.Abs(image.PixelWidth - adjustedDestSize.Width) >= 2.0 || Math.Abs(image.PixelHeight - adjustedDestSize.Height) >= 2.0)
                {
                    // Reducing needs CanReduce; when it is off, an image larger on one axis and
                    // smaller on the other falls through to the enlarge branch, which still needs
                    // CanEnlarge.
                    if ((image.PixelWidth > adjustedDestSize.Width || image.PixelHeight > adjustedDestSize.Height) && CanReduce)
                    {
                        image.Resize(adjustedDestSize); // Reduce image
                    }
                    else if (image.PixelWidth < adjustedDestSize.Width || image.PixelHeight < adjustedDestSize.Height)
                    {
                        if (CanEnlarge)
                            image.Resize(adjustedDestSize); // Enlarge image
                    }
                }

                if (Stretch == ImagePreparerStretch.UniformWithWhiteBorders)
                {
                    Size imageSize = new Size(image.PixelWidth, image.PixelHeight);
                    Size borderSize = SizeUtils.GetOuterSize(adjustedDestSize, imageSize);

                    image.ApplyWhiteBorders(borderSize);
                }
            }

            if (additionalCommands.Count > 0)
                image.ApplyCommands(additionalCommands);

            return image;
        }

        /// <summary>
        /// With CopyMetadata set, the image is saved through SaveWithMetadata using sourceFile's
        /// metadata, and imageFileFormat is not passed on; otherwise the resolution is set before
        /// saving in the requested format. The prepared image is disposed once saving ends.
        /// </summary>
        public void PrepareToFile(string destinationFile, int dpiX, int dpiY, int quality, ImageFileFormat imageFileFormat = ImageFileFormat.Jpeg)
        {
            using (IImage image = GetPreparedImage())
            {
                if (CopyMetadata)
                {
                    image.SaveWithMetadata(sourceFile, destinationFile, dpiX, dpiY, quality, true);
                }
                else
                {
                    image.SetResolution(dpiX, dpiY);
                    image.Save(destinationFile, imageFileFormat, quality);
                }
            }
        }
    }
}
