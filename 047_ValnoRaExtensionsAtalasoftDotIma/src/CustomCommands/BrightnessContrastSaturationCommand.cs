/*
 * Combines saturation, brightness and contrast adjustment into one image command. The constructor
 * sets the three values, and the properties can change them before ApplyToImage runs. ApplyToImage
 * builds new library commands from the current field values on every call, so a property change
 * takes effect on the next application.
 */
using System;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing.Effects;


namespace ValnoRa.Extensions.Atalasoft.DotImage.CustomCommands
{
    public class BrightnessContrastSaturationCommand : global::Atalasoft.Imaging.ImageProcessing.ImageCommand
    {
        private double _newBrightness;
        private double _newContrast;
        private double _newSaturation;

        public BrightnessContrastSaturationCommand(double newBrightness, double newContrast, double newSaturation)
        {
            _newBrightness = newBrightness;
            _newContrast = newContrast;
            _newSaturation = newSaturation;
        }

        #region ImageCommand Members

        public override AtalaImage ApplyToImage(AtalaImage sourceImage)
        {
            // The brightness/contrast command is built here from the current fields but is applied
            // only after the saturation step.
            BrightnessContrastCommand cmdBrightnessContrast =
                new BrightnessContrastCommand(_newBrightness, _newContrast);


            //Setting the saturation first is more accurate and doesn't affect 
            //brighness or contrast
            SaturationCommand cmdSaturation = new SaturationCommand(_newSaturation);
            cmdSaturation.Progress = this.Progress; 
            cmdSaturation.ApplyToImage(sourceImage);

            // The brightness/contrast result replaces the local reference and is what the caller
            // receives.
            sourceImage = cmdBrightnessContrast.ApplyToImage(sourceImage);
           
            return sourceImage;
        }

        #endregion

        #region "Public Members"

        public double NewBrightness
        {
            get { return _newBrightness; }
            set { _newBrightness = value; }
        }

        public double NewContrast
        {
            get { return _newContrast; }
            set { _newContrast = value; }
        }

        public double NewSaturation
        {
            get { return _newSaturation; }
            set { _newSaturation = value; }
        }
        #endregion
    }
}
