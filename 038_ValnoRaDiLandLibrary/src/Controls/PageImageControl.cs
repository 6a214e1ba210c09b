using System.ComponentModel;
using System.Windows.Controls;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// An image of a page layout: which image it shows (a photo of the order line by its id, or a
    /// background, frame, clipart... of the repository), the crop applied to it and the mask
    /// over it. The page's composition loads its Source.
    /// </summary>
    public class PageImageControl : Image
    {
        public PageImageControl()
        {
            DecodeWidthRatio = 1;
            DecodeHeightRatio = 1;
        }

        [DefaultValue(false)]
        public bool AdjustOrientation { get; set; }

        /// <summary>
        /// The rotation of the image in its layout, in degrees.
        /// </summary>
        [DefaultValue(0d)]
        public double Angle { get; set; }

        [DefaultValue(0d)]
        public double CropHeight { get; set; }

        [DefaultValue(0d)]
        public double CropOriginalHeight { get; set; }

        [DefaultValue(0d)]
        public double CropOriginalWidth { get; set; }

        [DefaultValue(0d)]
        public double CropWidth { get; set; }

        [DefaultValue(0d)]
        public double CropX { get; set; }

        [DefaultValue(0d)]
        public double CropY { get; set; }

        /// <summary>
        /// The share of the page's width the image is decoded at when the control has no size.
        /// </summary>
        [DefaultValue(1d)]
        public double DecodeHeightRatio { get; set; }

        [DefaultValue(1d)]
        public double DecodeWidthRatio { get; set; }

        /// <summary>
        /// The id of the image: an order line photo's global id, or a file name of the source's
        /// folder.
        /// </summary>
        [DefaultValue(null)]
        public string ImageRefId { get; set; }

        [DefaultValue(false)]
        public bool IsPreview { get; set; }

        /// <summary>
        /// The id of the item in its layout.
        /// </summary>
        [DefaultValue(null)]
        public string ItemId { get; set; }

        [DefaultValue(PageImageSource.Default)]
        public PageImageSource PageImageSource { get; set; }

        [DefaultValue(0d)]
        public double SuggestedImageHeight { get; set; }

        [DefaultValue(0d)]
        public double SuggestedImageWidth { get; set; }

        /// <summary>
        /// The mask over the image, as XAML: a brush, or a mask image of the masks folder.
        /// </summary>
        [DefaultValue(null)]
        public string UsedMask { get; set; }
    }
}
