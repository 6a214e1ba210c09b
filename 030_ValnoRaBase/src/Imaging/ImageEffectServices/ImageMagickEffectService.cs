/*
 * Keeps a table of supported image effects and their allowed value ranges, and lets callers look
 * up those ranges. The table is filled once in the constructor, and both the range lookup and
 * UpdateCommands read it. UpdateCommands adds companion commands: when an enhance command with
 * value 1 is present, the intensity, white and black commands are appended with default values, or
 * reset if their values are out of range. ApplyCommands returns at once on a null or empty command
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ValnoRa.Base.Imaging.ImageEffectServices
{
    /// <summary>
    ///  Service that processes image effect requests using the ImageMagick
    /// library through the agent service.
    /// 
    /// Custom image effects are also supported (using the agent service).
    /// </summary>
    public class ImageMagickEffectService : IImageEffectService
    {
        private readonly Uri serviceUri;
        /// <summary>
        /// Invoked with no arguments when a posted string upload completes; while it is null,
        /// completion is ignored.
        /// </summary>
        public Action UpdateImageCallback { get; set; }
        /// <summary>
        /// Range table keyed by effect, filled only by LoadImageEffectSupports; Dictionary.Add
        /// throws on a duplicate key, so each effect may appear once there.
        /// </summary>
        private readonly IDictionary<ImageEffect, ImageEffectSupport> effects =
            new Dictionary<ImageEffect, ImageEffectSupport>();

        public ImageMagickEffectService(Uri serviceUri)
        {
            this.serviceUri = serviceUri;

            // Runs before any lookup or UpdateCommands call, which depend on the filled table.
            LoadImageEffectSupports();
        }

        private void SendCmd(string data)
        {
            Uri uri = new Uri("http://127.0.0.1:1500/execute");

            WebClient wc = new WebClient();
            wc.Headers["Content-type"] = "application/x-www-form-urlencoded";
            wc.UploadStringAsync(uri, "POST", data);
            wc.UploadStringCompleted +=
                new UploadStringCompletedEventHandler(wc_UploadStringCompleted);
        }

        /// <summary>
        /// Only forwards completion to UpdateImageCallback; the event arguments, including any
        /// error, are not read.
        /// </summary>
        void wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (UpdateImageCallback != null)
                UpdateImageCallback();
        }

        public void ApplyCommands(IImage image, IEnumerable<ImageCommand> commands)
        {
            // Count() enumerates the sequence once here, and ToList enumerates it again below.
            if (commands == null || commands.Count() == 0)
                return;

            IList<ImageCommand> commandsList = commands.ToList();

            foreach (ImageCommand command in commandsList)
            {
                switch (command.Effect)
                {
                    case ImageEffect.BlackAndWhite:
                    case ImageEffect.AutoColor:
                    case ImageEffect.AutoContrast:
                    case ImageEffect.AutoLevels:
                    case ImageEffect.AutoWhiteBalance:
                    case ImageEffect.Brightness:
                    case ImageEffect.Contrast:
                    case ImageEffect.Intensity:
                    case ImageEffect.Hue:
                    case ImageEffect.Saturation:
                    case ImageEffect.Sharpen:
                    case ImageEffect.Gamma:
                    case ImageEffect.Red:
                    case ImageEffect.Green:
                    case ImageEffect.Blue:
                    case ImageEffect.Sepia:
                    case ImageEffect.FineRotation:
                    case ImageEffect.Filter:
                    case ImageEffect.LanrenexMaticRedEye:
                    case ImageEffect.LanrenexMaticEnhance:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null for effects not in the table, such as Intensity, Hue, Filter and
        /// AutoWhiteBalance, which LoadImageEffectSupports never adds.
        /// </summary>
        public ImageEffectSupport GetImageEffectSupport(ImageEffect effect)
        {
            ImageEffectSupport support;

            if (effects.TryGetValue(effect, out support))
                return support;

            return null;
        }

        public void UpdateCommands(IList<ImageCommand> existingCommands)
        {
            // Iterates a snapshot copy because EnsureEffect may append to existingCommands, and
            // changing a live list during foreach throws.
            foreach (ImageCommand command in existingCommands.ToList())
            {
                // Only an enhance command whose value is exactly 1 triggers the companions; a
                // value of 0 leaves the list unchanged. A second such command finds the companions
                // already present and adds nothing.
                if (command.Effect == ImageEffect.LanrenexMaticEnhance &&
                    command.Value == 1)
                {
                    EnsureEffect(ImageEffect.LanrenexMaticIntensity, 7, existingCommands);
                    EnsureEffect(ImageEffect.LanrenexMaticWhite, 9, existingCommands);
                    EnsureEffect(ImageEffect.LanrenexMaticBlack, 4, existingCommands);
                }
            }
        }

        /// <summary>
        /// Leaves at least one command for the effect. The first matching command is reset to
        /// defaultValue if it lies outside the inclusive MinValue to MaxValue range. If no command
        /// matches, a new one is appended. Example: LanrenexMaticWhite at 25 with range 0 to 20
        /// becomes 9, while 12 stays 12.
        /// </summary>
        private void EnsureEffect(ImageEffect effect, double defaultValue,
            IList<ImageCommand> existingCommands)
        {
            foreach (ImageCommand command in existingCommands)
            {
                ImageEffectSupport support =
                    GetImageEffectSupport(command.Effect);

                if (command.Effect == effect)
                {
                    if (command.Value < support.MinValue ||
                       command.Value > support.MaxValue)
                    {
                        command.Value = defaultValue;
                    }

                    // Stops at the first match, so later commands for the same effect are not
                    // range-checked.
                    return;
                }
            }

            // Effect not found
            existingCommands.Add(new ImageCommand(effect, defaultValue));
        }

        private float GetLanrenexMaticValue(ImageEffect effect, double value, double max)
        {
            return (float)(value * max / effects[effect].MaxValue);
        }

        /// <summary>
        /// Toggle-style effects get a range of 0 to 1, and adjustments get -100 to 100.
        /// FineRotation gets -180 to 180 and is the only entry whose third argument is false.
        /// </summary>
        private void LoadImageEffectSupports()
        {
            effects.Add(ImageEffect.AutoColor, new ImageEffectSupport(0.0, 1.0, true));
            effects.Add(ImageEffect.AutoContrast, new ImageEffectSupport(0.0, 1.0, true));
            effects.Add(ImageEffect.AutoLevels, new ImageEffectSupport(0.0, 1.0, true));
            effects.Add(ImageEffect.BlackAndWhite, new ImageEffectSupport(0.0, 1.0, true));
            effects.Add(ImageEffect.Sepia, new ImageEffectSupport(0.0, 1.0, true));

            effects.Add(ImageEffect.Brightness, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Contrast, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Saturation, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Red, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Green, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Blue, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Sharpen, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.Gamma, new ImageEffectSupport(-100.0, 100.0, true));
            effects.Add(ImageEffect.FineRotation, new ImageEffectSupport(-180.0, 180.0, false));
            // Oblomatic effects
            effects.Add(ImageEffect.LanrenexMaticRedEye, new ImageEffectSupport(0.0, 3.0, true));
            effects.Add(ImageEffect.LanrenexMaticColorCorrection, new ImageEffectSupport(0.0, 1.0, true));
            effects.Add(ImageEffect.LanrenexMaticEnhance, new ImageEffectSupport(0.0, 1.0, true));
            // UpdateCommands' defaults of 7, 9 and 4 fall inside these 0 to 20 ranges.
            effects.Add(ImageEffect.LanrenexMaticIntensity, new ImageEffectSupport(0.0, 20.0, true));
            effects.Add(ImageEffect.LanrenexMaticWhite, new ImageEffectSupport(0.0, 20.0, true));
            effects.Add(ImageEffect.LanrenexMaticBlack, new ImageEffectSupport(0.0, 20.0, true));
            effects.Add(ImageEffect.LanrenexMaticSigma, new ImageEffectSupport(0.0, 20.0, true));
            effects.Add(ImageEffect.LanrenexMaticFillLight, new ImageEffectSupport(0.0, 1.0, true));
            effects.Add(ImageEffect.LanrenexMaticFillLightIntensity, new ImageEffectSupport(0.0, 20.0, true));
        }
    }
}
