using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Finds the files of a composition's images: the order's photos by their global unique id,
    /// files by their path, the rest (backgrounds, frames, cliparts, masks, graphics) by their
    /// name in the repository's images. A frame decorator is the product frame of that id.
    /// </summary>
    public class FlexyDiLandImageProvider : FlexyImageProvider
    {
        private readonly Order order;

        public FlexyDiLandImageProvider()
            : this(null)
        { }

        /// <summary>
        /// Without an order the photos are looked up among all orders.
        /// </summary>
        public FlexyDiLandImageProvider(Order order)
        {
            this.order = order;
        }

        /// <summary>
        /// Null when the file is missing.
        /// </summary>
        public override BitmapSource GetBitmapImage(bool isPreview, string imageRefId, FlexyImageSource imageSource, Size requiredSize, ICollection<ImageCommand> commands, int angle)
        {
            var file = GetFile(isPreview, imageRefId, imageSource, requiredSize);
            return file != null && file.Exists ? ImagingUtils.GetBitmapImage(file.FullName, angle) : null;
        }

        public override FlexyImageDecorator GetDecorator(string decoratorId)
        {
            var frame = Find<StandardProductFrame>(decoratorId);
            return frame != null && frame.FrameFile.Exists ? new FlexyFrameImageDecorator(frame.FrameFile.FullName, frame.FrameFile.FullName) : null;
        }

        public override FileInfoEx GetFileToExport(string imageRefId, FlexyImageSource imageSource)
        {
            return GetFile(false, imageRefId, imageSource, Size.Empty);
        }

        public override Size GetImageSize(string imageRefId, FlexyImageSource imageSource)
        {
            var file = GetFile(false, imageRefId, imageSource, Size.Empty);
            return file != null && file.Exists ? ImagingUtils.GetImageSizeInPixel(file.FullName) : Size.Empty;
        }

        private FileInfoEx GetFile(bool isPreview, string imageRefId, FlexyImageSource imageSource, Size requiredSize)
        {
            if (String.IsNullOrEmpty(imageRefId))
            {
                return null;
            }
            switch (imageSource)
            {
                case FlexyImageSource.File:
                case FlexyImageSource.FilePath:
                case FlexyImageSource.LocalFile:
                    return new FileInfoEx(imageRefId);
                case FlexyImageSource.Image:
                case FlexyImageSource.Photo:
                case FlexyImageSource.UserImage:
                case FlexyImageSource.ImageRef:
                case FlexyImageSource.FlexyImageRef:
                case FlexyImageSource.OrderLine:
                case FlexyImageSource.OpenFromId:
                case FlexyImageSource.OriginalImageAlways:
                    var image = FindImage(imageRefId);
                    if (image != null)
                    {
                        return isPreview && imageSource != FlexyImageSource.OriginalImageAlways ? image.GetImageFilePub(requiredSize) : image.GetOriginalImageFile();
                    }
                    break;
            }
            return DiLandRepository.Current.ImagesDirectory.GetChildFile(imageRefId);
        }

        private OrderLineImage FindImage(string imageRefId)
        {
            if (order != null)
            {
                var image = order.Lines.SelectMany(x => x.Images).FirstOrDefault(x => String.Equals(x.GlobalUniqueId.ToString(), imageRefId, StringComparison.OrdinalIgnoreCase));
                if (image != null)
                {
                    return image;
                }
            }
            return Find<OrderLineImage>(imageRefId);
        }

        private T Find<T>(string globalUniqueId) where T : DomainObject
        {
            Guid id;
            if (!Guid.TryParse(globalUniqueId, out id))
            {
                return null;
            }
            var session = order != null ? order.Session : XpoDefault.Session ?? new Session();
            return session.FindObject<T>(new BinaryOperator("GlobalUniqueId", id));
        }
    }
}
