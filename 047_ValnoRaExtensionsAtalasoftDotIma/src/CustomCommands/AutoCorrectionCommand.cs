/*
 * Chains three automatic corrections into one image command: color first, then contrast, then
 * levels, with each step's output feeding the next and the last result returned.
 */
using System;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing.Effects;

namespace ValnoRa.Extensions.Atalasoft.DotImage.CustomCommands
{
    public class AutoCorrectionCommand : global::Atalasoft.Imaging.ImageProcessing.ImageCommand
    {
        #region ImageCommand Members

        public override AtalaImage ApplyToImage(AtalaImage sourceImage)
        {
            AutoColorCommand cmdAutoColor = new AutoColorCommand();
            AutoContrastCommand cmdAutoContrast = new AutoContrastCommand();
            AutoLevelsCommand cmdAutoLevels = new AutoLevelsCommand();

            // Only the color step gets this command's Progress handler, so progress reporting
            // covers that first stage alone.
            cmdAutoColor.Progress = this.Progress;

            return cmdAutoLevels.ApplyToImage(
                cmdAutoContrast.ApplyToImage(
                    cmdAutoColor.ApplyToImage(
                        sourceImage
                    )
                )
            );
        }


        #endregion
    }
}
