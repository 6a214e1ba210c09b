/*
 * Abstract source of image data for compositions. Subclasses turn an image reference id and source
 * kind into a bitmap, given a preview flag, required size, commands and angle, and also supply
 * decorators and export files. The FlexyImageRef overload only unpacks the reference into the
 * abstract call, and GetImageSize returns Size.Empty unless a subclass overrides it.
 */
using ValnoRa.Base;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows;
using ValnoRa.Base.Utils;
using System.Collections.Generic;
using ValnoRa.Base.IO;
using System.Windows.Resources;
using System.Windows.Media;
using ValnoRa.Base.Imaging;


namespace ValnoRa.ZenmeNix.Flexy {
    public abstract class FlexyImageProvider {


        public BitmapSource GetBitmapImage(bool isPreview, FlexyImageRef imageRef, Size requiredSize) {
            return GetBitmapImage(isPreview, imageRef.ImageRefId, imageRef.ImageSource, requiredSize, imageRef.Commands, imageRef.Angle);
        }

        public abstract BitmapSource GetBitmapImage(bool isPreview, string imageRefId, FlexyImageSource imageSource, Size requiredSize, ICollection<ImageCommand> commands, int angle);

        public abstract FlexyImageDecorator GetDecorator(string decoratorId);

        public virtual Size GetImageSize(string imageRefId , FlexyImageSource imageSource){
            return Size.Empty;
        }
        public abstract FileInfoEx GetFileToExport(string imageRefId, FlexyImageSource imageSource);

    }
}
