/*
 * Describes one image adjustment as an effect plus a numeric value, with an optional area,
 * original image size and parameter text. It renders itself as short text in two notations:
 * ToString uses one effect-name table and ToPJPString uses another. Each appends the value with an
 * explicit plus sign when it is zero or positive, while a negative value brings its own minus
 * sign.
 */
using System;
using System.Windows;

namespace ValnoRa.Base.Imaging
{
    public class ImageCommand
    {
        public ImageCommand(ImageEffect effect, double value = 0.0)
        {
            Effect = effect; // effect should read-only after ImageCommand construct
            Value = value;

            // Area and OriginalImageSize start empty, and ImageCommandUtils writes them out only
            // when Area differs from Rect.Empty.
            Area = Rect.Empty;
            OriginalImageSize = Size.Empty;
        }

        public Rect Area { get; set; }

        public ImageEffect Effect { get; private set; }

        public Size OriginalImageSize { get; set; }

        public string Parameters { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// Returns an empty string when GetPJPEffectString has no short name for the effect, so
        /// callers get nothing rather than a bare value; for example Brightness with 10 gives
        /// "Br+10", and Brightness with -5 gives "Br-5".
        /// </summary>
        public string ToPJPString()
        {
            string effectString = GetPJPEffectString();
            if (StringUtils.IsNullOrEmpty(effectString)) return string.Empty;

            if (Value >= 0.0)
                return effectString + "+" + Value.ToString();

            return effectString + Value.ToString();
        }

        /// <summary>
        /// Unlike ToPJPString this never drops the effect, because GetEffectString falls back to
        /// the enum name; for example Red with 0 gives "R+0".
        /// </summary>
        public override string ToString()
        {
            if (Value >= 0.0)
                return GetEffectString() + "+" + Value.ToString();

            return GetEffectString() + Value.ToString();
        }

        private string GetEffectString()
        {
            switch (Effect)
            {
                case ImageEffect.BlackAndWhite:
                    return "BW";

                case ImageEffect.AutoColor:
                    return "AutoColor";

                case ImageEffect.AutoContrast:
                    return "AutoContrast";

                case ImageEffect.AutoLevels:
                    return "AutoLevels";

                case ImageEffect.Red:
                    return "R";

                case ImageEffect.Green:
                    return "G";

                case ImageEffect.Blue:
                    return "B";

                default:
                    // Fallback name: "om" replaces "LanrenexMatic", then the result is cut to 7
                    // characters, so two long effect names can end up with the same text.
                    string retVal = Effect.ToString();
                    retVal = retVal.Replace("LanrenexMatic", "om");

                    return StringUtils.Left(retVal, 7);
            }
        }

        /// <summary>
        /// Only the listed effects have a short name; FaceCorrectionOnOff and every other effect
        /// map to an empty string, which makes ToPJPString return empty.
        /// </summary>
        private string GetPJPEffectString()
        {
            switch (Effect)
            {
                case ImageEffect.Red:
                    return "R";

                case ImageEffect.Green:
                    return "G";

                case ImageEffect.Blue:
                    return "B";

                case ImageEffect.Brightness:
                    return "Br";

                case ImageEffect.Contrast:
                    return "Co";

                case ImageEffect.Saturation:
                    return "Sa";

                case ImageEffect.Sharpen:
                    return "Sh";

                case ImageEffect.LanrenexMaticEnhance:
                    return "Auto";

                case ImageEffect.Gamma:
                    return "Gamma";

                case ImageEffect.LanrenexMaticRedEye:
                    return "E";

                case ImageEffect.FaceCorrectionOnOff:
                    return string.Empty;

                default:
                    return string.Empty;
            }
        }
    }
}
