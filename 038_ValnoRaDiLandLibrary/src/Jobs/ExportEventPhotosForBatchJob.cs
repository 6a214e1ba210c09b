/*
 * Exports event photos to a flat directory, one JPEG per item. Each file is named after the
 * GlobalUniqueId of the photo's OriginalPhoto, or of the item itself when it has none.
 * ImportEventPhotosFromBatchJob matches files back to photos by that same name. For items with a
 * non-zero rotation angle, the EXIF orientation tag is first removed from the source file in
 * place, and then the file is copied.
 */
using System.Collections.Generic;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Rebex.Net;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.Base.IO;
using Drawing = System.Drawing;
using System.Collections;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ExportEventPhotosForBatchJob : CollectionJob<EventPhoto>
    {
        private readonly DirectoryInfoEx destinationDirectory;
        private readonly ICollection<EventPhoto> photos;

        public ExportEventPhotosForBatchJob(ICollection<EventPhoto> photos, string destinationDirectory)
            : base(photos)
        {
            this.destinationDirectory = new DirectoryInfoEx(destinationDirectory, true);
            Logger = LogManager.GetLogger(this);
        }

        protected override void ExecuteOnItem(EventPhoto item)
        {
            item.Load();

            // Items that share the same OriginalPhoto get the same file name, and because CopyTo
            // overwrites, the last one copied wins.
            var photo = (item.OriginalPhoto == null) ? item : item.OriginalPhoto;

            var name = photo.GlobalUniqueId.ToString() + ".jpg";
            var destinationFilename = destinationDirectory.GetChildFile(name).FullName;
            var sourceFile = item.OriginalFullFileToUse;
            if (item.RotationAngle != 0)
            {
                RemoveExifOrientationTag(sourceFile);
            }
            sourceFile.CopyTo(destinationFilename, true);
        }

        /// <summary>
        /// 274 is the EXIF Orientation tag id. The image is re-saved as JPEG into a temporary file
        /// only when the tag is present, and that file is then copied over the source. An error
        /// while editing is logged and leaves the source unchanged.
        /// </summary>
        private void RemoveExifOrientationTag(FileInfoEx file)
        {
            using (var temporaryContext = new TemporaryContext())
            {
                var tempFile = temporaryContext.GetFile();
                using (var image = Drawing.Image.FromFile(file.FullName))
                {
                    try
                    {
                        if (image.PropertyIdList.Contains(274))
                        {
                            image.RemovePropertyItem(274);
                            image.Save(tempFile.FullName, Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    } catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
                // This copy runs after the using block has disposed the image, because
                // Image.FromFile keeps the file locked until disposal.
                if (tempFile.Exists)
                {
                    tempFile.CopyTo(file.FullName, true);
                }
            }
        }
    }
}
