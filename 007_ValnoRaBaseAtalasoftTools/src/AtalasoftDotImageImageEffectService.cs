using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Atalasoft.Imaging;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImageEffectServices;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.AtalasoftTools
{
    /// <summary>
    /// IImageEffectService that runs each command through the matching AtalasoftDotImageUtils.Apply
    /// method on images opened by AtalasoftDotImageImagingService. A Filter command (DiLandFilter in
    /// the editor's filter previews) names a Filter element of Filters.xml in the filters directory,
    /// whose children are run in turn.
    /// </summary>
    public class AtalasoftDotImageImageEffectService : IImageEffectService, IImageFiltersProvider
    {
        private readonly string filtersDirectory;

        private readonly IDictionary<ImageEffect, ImageEffectSupport> effects = new Dictionary<ImageEffect, ImageEffectSupport>
        {
            { ImageEffect.AutoColor, new ImageEffectSupport(0.0, 1.0, true) },
            { ImageEffect.AutoContrast, new ImageEffectSupport(0.0, 1.0, true) },
            { ImageEffect.AutoLevels, new ImageEffectSupport(0.0, 1.0, true) },
            { ImageEffect.AutoWhiteBalance, new ImageEffectSupport(0.0, 1.0, true) },
            { ImageEffect.BlackAndWhite, new ImageEffectSupport(0.0, 1.0, true) },
            { ImageEffect.Sepia, new ImageEffectSupport(0.0, 1.0, true) },
            { ImageEffect.Brightness, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Contrast, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Saturation, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Red, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Green, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Blue, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Sharpen, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.Gamma, new ImageEffectSupport(-100.0, 100.0, true) },
            { ImageEffect.FineRotation, new ImageEffectSupport(-180.0, 180.0, false) },
            { ImageEffect.LanrenexMaticRedEye, new ImageEffectSupport(0.0, 3.0, true) }
        };

        public AtalasoftDotImageImageEffectService(string filtersDirectory)
        {
            this.filtersDirectory = filtersDirectory;
        }

        /// <summary>
        /// Images of another imaging service are left as they are.
        /// </summary>
        public void ApplyCommands(IImage image, IEnumerable<ImageCommand> commands)
        {
            var atalasoftImage = image as AtalasoftDotImageImage;

            if (atalasoftImage == null || commands == null)
                return;

            foreach (var command in commands)
            {
                atalasoftImage.Image = command.Effect == ImageEffect.RedEyeCorrect
                    ? ApplyRedEye(atalasoftImage.Image, command)
                    : command.Effect == ImageEffect.FaceCorrectionOnOff
                    ? ApplyFaceCorrection(atalasoftImage.Image, command)
                    : Apply(atalasoftImage.Image, command.Effect, command.Value);
            }
        }

        /// <summary>
        /// The red-eye area, measured against the image size it was drawn on, scaled to this image.
        /// </summary>
        private static AtalaImage ApplyRedEye(AtalaImage image, ImageCommand command)
        {
            if (command.Area.IsEmpty || command.OriginalImageSize.IsEmpty)
                return image;

            double x = image.Width / command.OriginalImageSize.Width, y = image.Height / command.OriginalImageSize.Height;
            var area = command.Area;

            return AtalasoftDotImageUtils.ApplyRedEye(image, new System.Drawing.Rectangle((int)(area.X * x), (int)(area.Y * y), (int)(area.Width * x), (int)(area.Height * y)));
        }

        /// <summary>
        /// 034's program, beside this one, retouches the image through temporary files: its one
        /// argument is a file holding the command's Parameters element (the core's eight settings)
        /// with PathIn and PathOut added. The image stays as it is where there are no Parameters,
        /// or the program is missing or writes nothing.
        /// </summary>
        private static AtalaImage ApplyFaceCorrection(AtalaImage image, ImageCommand command)
        {
            if (command.Value <= 0 || string.IsNullOrEmpty(command.Parameters))
                return image;

            string pathIn = Path.GetTempFileName(), pathOut = pathIn + ".out";
            try
            {
                image.Save(pathIn, ImageType.Bmp, null);
                var parameters = XElement.Parse(command.Parameters);
                parameters.SetAttributeValue("PathIn", pathIn);
                parameters.SetAttributeValue("PathOut", pathOut);
                CommonUtils.RunCommandFileTool("ValnoRa.ZenmeNix.AnyCPUTools.exe", parameters);

                if (!File.Exists(pathOut))
                    return image;

                var corrected = new AtalaImage(pathOut);
                image.Dispose();
                return corrected;
            }
            finally
            {
                File.Delete(pathIn);
                File.Delete(pathOut);
            }
        }

        /// <summary>
        /// Null for effects this service does not run.
        /// </summary>
        public ImageEffectSupport GetImageEffectSupport(ImageEffect effect)
        {
            ImageEffectSupport support;

            return effects.TryGetValue(effect, out support) ? support : null;
        }

        /// <summary>
        /// The Filter elements of Filters.xml with an Id of 0 or more, unless Visible="false".
        /// </summary>
        public ICollection<ImageFilter> GetImageFilters()
        {
            var file = Path.Combine(filtersDirectory, "Filters.xml");

            if (!File.Exists(file))
                return new List<ImageFilter>();

            return XElement.Load(file).Descendants("Filter")
                .Where(x => ((int?)x.Attribute("Id") ?? -1) >= 0 && ((bool?)x.Attribute("Visible") ?? true))
                .Select(x => new ImageFilter((int)x.Attribute("Id"), (string)x.Attribute("Name") ?? string.Empty))
                .ToList();
        }

        /// <summary>
        /// No effect here needs companion commands, so the list is left as it is.
        /// </summary>
        public void UpdateCommands(IList<ImageCommand> commands)
        {
        }

        /// <summary>
        /// On/off effects run when the value is above 0; a value of 0 leaves the image unchanged.
        /// </summary>
        private AtalaImage Apply(AtalaImage image, ImageEffect effect, double value)
        {
            if (value == 0)
                return image;

            switch (effect)
            {
                case ImageEffect.AutoColor:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyAutoColor(image) : image;
                case ImageEffect.AutoContrast:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyAutoContrast(image) : image;
                case ImageEffect.AutoLevels:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyAutoLevels(image) : image;
                case ImageEffect.AutoWhiteBalance:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyAutoWhiteBalance(image) : image;
                case ImageEffect.AutoCorrection:
                    // As 047's AutoCorrectionCommand: colour, then contrast, then levels.
                    return value > 0 ? AtalasoftDotImageUtils.ApplyAutoLevels(AtalasoftDotImageUtils.ApplyAutoContrast(AtalasoftDotImageUtils.ApplyAutoColor(image))) : image;
                case ImageEffect.BlackAndWhite:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyBlackAndWhite(image) : image;
                case ImageEffect.Sepia:
                    return value > 0 ? AtalasoftDotImageUtils.ApplySepia(image) : image;
                case ImageEffect.Brightness:
                    return AtalasoftDotImageUtils.ApplyBrightness(image, value);
                case ImageEffect.Contrast:
                    return AtalasoftDotImageUtils.ApplyContrast(image, value);
                case ImageEffect.Saturation:
                    return AtalasoftDotImageUtils.ApplySaturation(image, value);
                case ImageEffect.Red:
                    return AtalasoftDotImageUtils.ApplyRed(image, value);
                case ImageEffect.Green:
                    return AtalasoftDotImageUtils.ApplyGreen(image, value);
                case ImageEffect.Blue:
                    return AtalasoftDotImageUtils.ApplyBlue(image, value);
                case ImageEffect.Sharpen:
                    return AtalasoftDotImageUtils.ApplySharpen(image, value);
                case ImageEffect.Gamma:
                    return AtalasoftDotImageUtils.ApplyGamma(image, value);
                case ImageEffect.FineRotation:
                    return AtalasoftDotImageUtils.ApplyFineRotation(image, value);
                case ImageEffect.LanrenexMaticRedEye:
                    return AtalasoftDotImageUtils.ApplyLanrenexMaticRedEye(image, value);
                case ImageEffect.Invert:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyInvert(image) : image;
                case ImageEffect.Mirror:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyHorizontalFlip(image) : image;
                case ImageEffect.VerticalFlip:
                    return value > 0 ? AtalasoftDotImageUtils.ApplyVerticalFlip(image) : image;
                case ImageEffect.Filter:
                case ImageEffect.DiLandFilter:
                    return ApplyFilter(image, (int)value);
            }

            return image;
        }

        /// <summary>
        /// An element named after an effect runs it (&lt;Sepia/&gt;); each attribute named after an
        /// effect runs it with its value (&lt;Correction Brightness="20"/&gt;).
        /// </summary>
        private AtalaImage ApplyFilter(AtalaImage image, int filterId)
        {
            var file = Path.Combine(filtersDirectory, "Filters.xml");

            if (!File.Exists(file))
                return image;

            var filter = XElement.Load(file).Descendants("Filter").FirstOrDefault(x => (int?)x.Attribute("Id") == filterId);

            if (filter == null)
                return image;

            ImageEffect effect;

            foreach (var element in filter.Elements())
            {
                if (Enum.TryParse(element.Name.LocalName, out effect) && effect != ImageEffect.Filter)
                    image = Apply(image, effect, 1.0);

                foreach (var attribute in element.Attributes())
                {
                    if (Enum.TryParse(attribute.Name.LocalName, out effect) && effect != ImageEffect.Filter)
                        image = Apply(image, effect, (double)attribute);
                }
            }

            return image;
        }
    }
}
