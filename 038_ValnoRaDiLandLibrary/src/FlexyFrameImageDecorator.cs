using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library
{
    #region Class FlexyFrameImageDecorator
    public class FlexyFrameImageDecorator : FlexyImageDecorator
    {
        #region Variables
        private readonly string frameFile;
        private readonly string maskFile;
        private Size frameSize = Size.Empty;
        private Rect imagePositionInsideFrame = Rect.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="frameFile">Frame's file (over the image)</param>
        /// <param name="maskFile">Mask's file (image with only the transparency where the image will be visible)</param>
        public FlexyFrameImageDecorator(string frameFile, string maskFile)
        {
            this.frameFile = frameFile;
            this.maskFile = maskFile;
            // Read once here and used by GetImagePosition to scale the inner rect; a missing or
            // unreadable file surfaces at construction.
            this.frameSize = ImagingUtils.GetImageSizeInPixel(frameFile);
        }
        #endregion

        #region Members
        public override bool CanChangeDefaultProportion()
        {
            return false;
        }

        public override FrameworkElement GetForeground()
        {
            // The frame is decoded within 700x700 to bound memory, then stretched to fill the
            // control, so very large frames lose detail.
            BitmapSource source = ImagingUtils.OpenResizedBitmapSource(frameFile, new Size(700, 700), ImageDecodeResizeMode.Inner);
            return new Image() { Source = source, Stretch = Stretch.Fill };
        }

        /// <summary>
        /// Get the interesting image position inside the image frame
        /// </summary>
        /// <param name="controlRect">Rect of the control the frame is drawn into</param>
        /// <returns>The Rect of the internal image (taking in account the image resize)</returns>
        public override Rect GetImagePosition(Rect controlRect)
        {
            // The mask is scanned only on the first call and the result is cached; Rect.Empty
            // marks "not yet computed".
            if (imagePositionInsideFrame.IsEmpty)
            {
                imagePositionInsideFrame = ImagingUtils.GetSolidImagePositionInsideFrame(maskFile).ToRect();
            }

            // The inner rect is measured in frame-file pixels, so it is scaled from frameSize down
            // to the control size; the frame's proportions are kept, which is why
            // CanChangeDefaultProportion returns false.
            return SizeUtils.GetReducedRect(frameSize, imagePositionInsideFrame, controlRect.Size);
        }

        public override Brush GetOpacityMask()
        {
            // Stretched to fill so the mask's transparent area lines up with the stretched frame.
            return new ImageBrush  
                       {
                           ImageSource = new BitmapImage( new Uri(maskFile, UriKind.Absolute)),
                           Stretch = Stretch.Fill
                       };
        }

        /// <summary>
        /// Get the necessary size required by the image or decorator: the size in pixels of the frame's file.
        /// </summary>
        /// <returns>The internal control size of the visual object which the image will be showed into (as flexyPanel/flexyRegion/etc...)</returns>
        public override Size GetRequiredControlSize()
        {
            return ImagingUtils.GetImageSizeInPixel(frameFile);
        }
        #endregion
    }
    #endregion
}
