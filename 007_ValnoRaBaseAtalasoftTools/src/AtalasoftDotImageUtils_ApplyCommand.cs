/*
 * Runs one image command and manages who owns the input image: a new result image causes the input
 * to be disposed, and any exception is logged with the input returned as it was.
 */
using System;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.AtalasoftTools
{
    public static partial class AtalasoftDotImageUtils
    {
        public static AtalaImage ApplyCommand(AtalaImage image, ImageCommand command)
        {
            try
            {
                if (command.CanApplyToAnyPixelFormat)
                {
                    command.ApplyToAnyPixelFormat = true;
                }

                var results = command.Apply(image);

                // Once the result is a separate image, the input is disposed, so callers must use
                // only the returned image afterwards.
                if (!results.IsImageSourceImage)
                {
                    image.Dispose();
                }

                return results.Image;
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetLogger("AtalasoftDotImageUtils");

                logger.Error(ex);

                return image;
            }
        }
    }
}
