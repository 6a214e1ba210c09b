namespace ValnoRa.ZenmeNix.Flexy
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Layouter Picture Decorator
    /// </summary>
    public abstract class FlexyImageDecorator
    {
        /// <summary>
        /// Checks whether the image can be resized without keeping its prior aspect ratio
        /// </summary>
        public virtual bool CanChangeDefaultProportion()
        {
            // By default an image may be resized without keeping its aspect ratio.
            return true;
        }

        /// <summary>
        /// Gets the foreground like a frame.
        /// </summary>
        public virtual FrameworkElement GetForeground()
        {
            return null;
        }

        /// <summary>
        /// Gets the image position.
        /// </summary>
        /// <param name="controlRect">The control rect.</param>
        /// <returns>The Image Rect</returns>
        public virtual Rect GetImagePosition(Rect controlRect)
        {
            // By default the image fills the whole control rectangle.
            return controlRect;
        }

        /// <summary>
        /// Gets an OpacityMask that will be used to construct the Designer
        /// </summary>
        /// <returns>A brush that defines the opacity</returns>
        public virtual Brush GetOpacityMask()
        {
            return null;
        }

        /// <summary>
        /// Gets the required control size.
        /// </summary>
        public virtual Size GetRequiredControlSize()
        {
            // An empty size means the decorator asks for no particular control size.
            return System.Windows.Size.Empty;
        }
    }
}
