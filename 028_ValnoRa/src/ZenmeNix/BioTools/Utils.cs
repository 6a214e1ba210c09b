/*
 * Declares enums for gender, facial expression, face properties and ICAO warnings, plus helpers
 * that average an image's colour, convert library enums to these types and join bitmaps side by
 * side. Each conversion is a plain numeric cast, so the numbers in these enums must match those of
 * the incoming types. A value with no matching name still passes through as an unnamed number.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using BDrawing2D = System.Drawing.Drawing2D;

namespace ValnoRa.ZenmeNix.BioTools
{
    public enum Gender
    {
        Unspecified = 0,
        Male = 1,
        Female = 2,            
        /// <summary>
        /// Unknown is 255, not the next value after Female.
        /// </summary>
        Unknown = 0xFF         
    }

    /// <summary>
    /// Members before Unknown take 0 to 7 implicitly, so inserting one shifts every later value and
    /// changes what each cast maps to.
    /// </summary>
    public enum FaceExpression
    {
        Unspecified,
        Neutral,
        Smile,
        SmileOpenedJaw,
        RaisedBrows,
        EyesAway,
        Squinting,
        Frowning,
        Unknown = 0xFFFF
    }

    /// <summary>
    /// Values are single bits, so combinations are sums, as Glasses with Beard gives 10. Hat, Scarf
    /// and NoEar sit on bits 24 to 26.
    /// </summary>
    public enum FaceProperties
    {
        NotSpecified = 0,
        Specified = 1,
        Glasses = 2,
        Moustache = 4,
        Beard = 8,
        TeethVisible = 16,
        Blink = 32,
        MouthOpen = 64,
        LeftEyePatch = 128,
        RightEyePatch = 256,
        BothEyePatch = 512,
        DarkGlasses = 1024,
        DistortingCondition = 2048,
        Hat = 16777216,
        Scarf = 33554432,
        NoEar = 67108864
    }

    /// <summary>
    /// Each warning is its own bit, so one value can carry several warnings, and a bitwise AND is
    /// needed to test for any one of them.
    /// </summary>
    public enum IcaoWarnings
    {
        None = 0,
        FaceNotDetected = 1,
        RollLeft = 2,
        RollRight = 4,
        YawLeft = 8,
        YawRight = 16,
        PitchUp = 32,
        PitchDown = 64,
        TooNear = 128,
        TooFar = 256,
        TooNorth = 512,
        TooSouth = 1024,
        TooEast = 2048,
        TooWest = 4096,
        Sharpness = 8192,
        BackgroundUniformity = 16384,
        GrayscaleDensity = 32768,
        Saturation = 65536,
        Expression = 131072,
        DarkGlasses = 262144,
        Blink = 524288,
        MouthOpen = 1048576,
        LookingAway = 2097152,
        RedEye = 4194304,
        FaceDarkness = 8388608,
        UnnaturalSkinTone = 16777216,
        WashedOut = 33554432,
        Pixelation = 67108864,
        SkinReflection = 134217728,
        GlassesReflection = 268435456
    }

    public static class Utils
    {
        /// <summary>
        /// Draws the whole image into a 1x1 bitmap with bicubic interpolation, so the resampler
        /// blends it into a single pixel. The result approximates the average colour, alpha is
        /// dropped and the value is returned as a WPF colour.
        /// </summary>
        public static System.Windows.Media.Color GetAverageColor(Bitmap orig)
        {
            using (var newBitmap = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(newBitmap))
                {
                    g.InterpolationMode = BDrawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(orig, new Rectangle(0, 0, 1, 1));
                }

                var bitmapPixelColor = newBitmap.GetPixel(0, 0);
                return System.Windows.Media.Color.FromRgb(bitmapPixelColor.R, bitmapPixelColor.G, bitmapPixelColor.B);
            }
        }

        /// <summary>
        /// The cast keeps the number unchanged, so BiometricStatus must use the same codes as the
        /// incoming status.
        /// </summary>
        public static BiometricStatus GetBiometricStatus(Neurotec.Biometrics.NBiometricStatus status)
        {
            return (BiometricStatus)status;
        }

        public static FaceExpression GetFaceExpression(Neurotec.Biometrics.NLExpression expression)
        {
            return (FaceExpression)expression;
        }
        public static Gender GetGender(Neurotec.Biometrics.NGender gender)
        {
            return (Gender)gender;

        }

        /// <summary>
        /// Flag combinations carry over bit for bit, since both types are cast as raw numbers.
        /// </summary>
        public static FaceProperties GetProperties(Neurotec.Biometrics.NLProperties properties)
        {
            return (FaceProperties)properties;
        }

        public static IcaoWarnings GetIcaoWarnings(Neurotec.Biometrics.NIcaoWarnings icaoWarnings)
        {
            return (IcaoWarnings)icaoWarnings;
        }

        /// <summary>
        /// Lays images left to right with their tops aligned. The width is the sum of all widths
        /// and the height is the tallest image. Areas under shorter images keep the new bitmap's
        /// initial pixels, and the caller owns and must dispose the result.
        /// </summary>
        public static Bitmap MergeImages(IEnumerable<Bitmap> images)
        {
            // The sequence is materialised once so both passes see the same images. Sizes 100x80
            // and 150x120 give a 250x120 canvas with the second image drawn at x=100. An empty
            // sequence asks for a 0x0 Bitmap, which throws ArgumentException.
            var _images = images as IList<Bitmap> ?? images.ToList();
            var maxHeight = 0;
            var width = 0;
            foreach (var image in _images)
            {
                width = width + image.Width;
                maxHeight = image.Height > maxHeight ? image.Height : maxHeight;
            }
            var joinedImages = new Bitmap(width, maxHeight);
            using (var g = Graphics.FromImage(joinedImages))
            {
                var width2 = 0;
                foreach (var image in _images)
                {
                    g.DrawImage(image, width2, 0, image.Width, image.Height);
                    width2 = width2 + image.Width;
                }
            }
            return joinedImages;
        }
    }

}
