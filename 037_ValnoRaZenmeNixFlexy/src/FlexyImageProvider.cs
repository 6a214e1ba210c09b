namespace ValnoRa.ZenmeNix.Flexy
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using ValnoRa.Base.Imaging;

    /// <summary>
    /// Base Class for Providing the specific Images
    /// </summary>
    public abstract class FlexyImageProvider
    {
        /// <summary>
        /// Gets the bitmap image.
        /// </summary>
        /// <param name="isPreview">if set to <c>true</c> [is preview].</param>
        /// <param name="imageRefId">The image ref id.</param>
        /// <param name="imageSource">The image source.</param>
        /// <param name="requiredSize">Size of the required.</param>
        /// <param name="commands">The commands.</param>
        /// <param name="angle">The angle.</param>
        /// <returns>A BitmapSource.</returns>
        public abstract BitmapSource GetBitmapImage(
            bool isPreview, string imageRefId, FlexyImageSource imageSource, Size requiredSize, ICollection<ImageCommand> commands, int angle);
        
        /// <summary>
        /// Gets the decorator.
        /// </summary>
        /// <param name="decoratorId">The image id.</param>
        /// <returns>The Decorator for the Image</returns>
        public abstract FlexyImageDecorator GetDecorator(string decoratorId);

        /// <summary>
        /// Gets the bitmap image.
        /// </summary>
        /// <param name="isPreview">if set to <c>true</c> [is preview].</param>
        /// <param name="imageRef">The image reference.</param>
        /// <param name="requiredSize">Size of the required.</param>
        /// <returns>A BitmapSource.</returns>
        public BitmapSource GetBitmapImage(bool isPreview, FlexyImageRef imageRef, Size requiredSize)
        {
            // Unpacks the reference into the abstract overload.
            return this.GetBitmapImage(
                isPreview, imageRef.ImageRefId, imageRef.ImageSource, requiredSize, imageRef.Commands, imageRef.Angle);
        }

        /// <summary>
        /// Gets the default image size.
        /// </summary>
        /// <param name="imageRefId">The image ref id.</param>
        /// <param name="imageSource">The image source.</param>
        /// <returns>Used for specifying fixed aspect ratio for clipart or Document Items - Otherwise Size.Empty</returns>
        public virtual Size GetImageSize(string imageRefId, FlexyImageSource imageSource)
        {
            // Derived providers return a real size only when the aspect ratio is fixed, and
            // ApplyUniform relies on this.
            return Size.Empty;
        }
    }
}
