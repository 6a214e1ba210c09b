/*
 * Wraps single image operations from the imaging library as static methods: flips, tone and colour
 * adjustments, tints, repairs, rotation and sharpening. Each method builds one command and hands
 * it, with the image, to ApplyCommand. ApplyCommand may dispose the image passed in and returns
 * the image to use next, so callers should keep only the returned reference. Slider-style values
 * arrive as doubles: gamma and saturation remap them around 1, sharpening ignores non-positive
 * values, and fine rotation chains a rotate and a crop through ApplyCommand.
 */
using System;
using System.Drawing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Filters;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using Atalasoft.Imaging.ImageProcessing.Effects;
using Atalasoft.Imaging.ImageProcessing.Channels;
using ValnoRa.Base.AtalasoftTools.LanrenexMatic;
using ValnoRa.Base.Imaging;

namespace ValnoRa.Base.AtalasoftTools
{
    public static partial class AtalasoftDotImageUtils
    {
        public static AtalaImage ApplyHorizontalFlip(AtalaImage image)
        {
            var command = new FlipCommand(FlipDirection.Horizontal);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyVerticalFlip(AtalaImage image)
        {
            var command = new FlipCommand(FlipDirection.Vertical);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyBrightness(AtalaImage image, double value)
        {
            // The value is passed as brightness with a contrast of zero, and ApplyContrast below
            // does the reverse.
            var command = new BrightnessContrastCommand(value, 0.0);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyContrast(AtalaImage image, double value)
        {
            var command = new BrightnessContrastCommand(0.0, value);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyGamma(AtalaImage image, double value)
        {
            // Maps the input linearly so that 0 gives 1, 50 gives 2 and -50 gives 0. Anything
            // below -50, such as -75 giving -0.5, is clamped to 0 by the check below.
            value = value/50 + 1;

            

            if (value < 0)
            {
                value = 0;
            }

            var command = new GammaCommand(value);

            return ApplyCommand(image, command);
        }



        public static AtalaImage ApplySaturation(AtalaImage image, double value)
        {
            // Uses the same remapping as ApplyGamma: for example, 25 becomes 1.5 and -100 becomes
            // -1, which the check below raises to 0.
            value = value / 50 + 1;

            if (value < 0)
            {
                value = 0;
            }

            var command = new SaturationCommand(value);

            return ApplyCommand(image, command);

        }

        public static AtalaImage ApplyRed(AtalaImage image, double value)
        {
            // Only the red argument carries the value, while green and blue stay 0; ApplyGreen and
            // ApplyBlue follow the same pattern.
            var command = new AdjustChannelCommand(true, value, 0, 0);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyGreen(AtalaImage image, double value)
        {
            var command = new AdjustChannelCommand(true, 0, value, 0);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyBlue(AtalaImage image, double value)
        {
            var command = new AdjustChannelCommand(true, 0, 0, value);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyAutoContrast(AtalaImage image)
        {
            var command = new AutoContrastCommand();

            return ApplyCommand(image, command);
        }

        

        public static AtalaImage ApplyBlackAndWhite(AtalaImage image)
        {
            var command = new TintGrayscaleCommand(Color.Black);

            command.ApplyToAnyPixelFormat = true;

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplySepia(AtalaImage image)
        {
            // Tint colour for the sepia effect, given as RGB 245, 222, 179; this colour is the
            // only difference from ApplyBlackAndWhite.
            var color = System.Drawing.Color.FromArgb(245, 222, 179);

            var command = new TintGrayscaleCommand(color);

            command.ApplyToAnyPixelFormat = true;

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyDustAndScratchRemoval(AtalaImage image)
        {
            var command = new DustAndScratchRemovalCommand();

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyRedEye(AtalaImage image, Rectangle regionOfInterest)
        {
            var path = new System.Drawing.Drawing2D.GraphicsPath();

            // The ellipse inscribed in the given rectangle becomes the region the red-eye command
            // works on, so the corners of the rectangle are left out.
            path.AddEllipse(regionOfInterest);

            var command = new RedEyeRemovalCommand
            {
                RegionOfInterest = new RegionOfInterest(new Region(path))
            };

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyFineRotation(AtalaImage image, double value)
        {
            // The size is read before rotating because ApplyCommand may dispose the image passed
            // to it, and the crop below is sized from the unrotated dimensions.
            var originalWidth = image.Width;
            var originalHeight = image.Height;

            var command = new RotateCommand(value, InterpolationMode.BiLinear, Color.White);

            image = ApplyCommand(image, command);

            var scale = ImagingUtils.CalculateConstraintScale(value, originalWidth, originalHeight);

            var width = Convert.ToInt32(Convert.ToDouble(originalWidth) * scale);
            var height = Convert.ToInt32(Convert.ToDouble(originalHeight) * scale);

            // Centres the crop in the rotated image using integer division. For example, a 1000 by
            // 800 original with scale 0.8 gives 800 by 640, and a rotated size of 1100 by 950 puts
            // the corner at 150, 155.
            var regionOfInterest = new Rectangle(
                (image.Width / 2) - (width / 2),
                (image.Height / 2) - (height / 2),
                width,
                height);

            var command2 = new CropCommand(regionOfInterest);

            return ApplyCommand(image, command2);
        }

        public static AtalaImage ApplyAutoColor(AtalaImage image)
        {
            var command = new AutoColorCommand();

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyAutoLevels(AtalaImage image)
        {
            var command = new AutoLevelsCommand();

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyAutoWhiteBalance(AtalaImage image)
        {
            var command = new AutoWhiteBalanceCommand();

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyLanrenexMaticRedEye(AtalaImage image, double value)
        {
            // The cast truncates toward zero, so 3.7 is passed as 3.
            var command = new RedEyeLanrenexMaticCommand((int)value);

            return ApplyCommand(image, command);
        }

        public static AtalaImage ApplyInvert(AtalaImage image)
        {
            return ApplyCommand(image, new InvertCommand());
        }

        public static AtalaImage ApplySharpen(AtalaImage image, double value)
        {
            // A zero or negative strength returns the same image without calling ApplyCommand, so
            // that image is not disposed. Positive values are doubled first, so 1.5 becomes 3.
            if (value > 0)
            {
                return ApplyCommand(image, new SharpenCommand(value * 2));
            }

            return image;
        }
    }
}
