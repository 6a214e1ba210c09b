/*
 * Gives an image a sepia tone by tinting it with a single color, either a default brown or one the
 * caller supplies. An image that is not already 24-bit BGR is first converted to that format. The
 * tint is then applied to the converted result, or to the original when no conversion was needed.
 */
using System;
using System.Drawing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Effects;

namespace ValnoRa.Extensions.Atalasoft.DotImage.CustomCommands
{
    public class SepiaCommand : global::Atalasoft.Imaging.ImageProcessing.ImageCommand
    {
        private Color _sepiaColor;

        public SepiaCommand()
        {
            // Same RGB triple as DotImageConsts.SepiaColor, kept here as a separate literal.
            _sepiaColor = Color.FromArgb(162, 138, 101);
        }
        public SepiaCommand(Color sepiaColor)
        {
            _sepiaColor = sepiaColor;
        }
        #region ImageCommand Members

        public override AtalaImage ApplyToImage(AtalaImage sourceImage)
        {
            AtalaImage tempImage = sourceImage;

            if (sourceImage.PixelFormat != global::Atalasoft.Imaging.PixelFormat.Pixel24bppBgr)
            {
                ChangePixelFormatCommand cmd = 
                    new ChangePixelFormatCommand(global::Atalasoft.Imaging.PixelFormat.Pixel24bppBgr);
                tempImage = cmd.ApplyToImage(tempImage);
            }

            TintGrayscaleCommand cmdTint = new TintGrayscaleCommand(_sepiaColor);
            // Progress is forwarded only to the tint step, not to the format conversion.
            cmdTint.Progress = this.Progress;
            return cmdTint.ApplyToImage(tempImage);
        }

        #endregion

        #region "Public Members"

        public Color SepiaColor
        {
            get { return _sepiaColor; }
            set { _sepiaColor = value; }
        }
        #endregion

    }
}
