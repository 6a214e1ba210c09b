/*
 * Decorates an image with only an opacity mask read from a file, and lets its default proportion
 * change.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library
{
    public class FlexyMaskImageDecorator : FlexyImageDecorator
    {
        #region Variables
        private readonly string maskFile;
        #endregion

        #region Constructor
        public FlexyMaskImageDecorator(string maskFile)
        {
            this.maskFile = maskFile;
        }
        #endregion

        #region Members
        public override bool CanChangeDefaultProportion()
        {
            return true;
        }

        public override Brush GetOpacityMask()
        {
            // A new brush and bitmap are built on each call; the path must be absolute, or the Uri
            // constructor throws.
            return new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri(maskFile, UriKind.Absolute)),
                Stretch = Stretch.Fill
            };
        }
        #endregion
    }
}
