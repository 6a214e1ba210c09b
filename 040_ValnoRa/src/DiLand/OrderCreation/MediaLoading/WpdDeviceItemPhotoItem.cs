/*
 * Represents one photo on a portable device as an order photo item and copies its bytes to disk
 * only when needed. The constructor sets a GUID-based .jpg target in the order's full-images
 * directory, and takes the display name and first date from the device file. CopyLocal downloads
 * the file when the target is absent. It converts HEIC or AVIF with ImagingUtils.Magick when the
 * domain supports them; otherwise it moves a temporary download into place. It then reads pixel
 * size, EXIF date and rotation. Copy and thumbnail generation both call CopyLocal, so whichever
 * runs first does the download.
 */
using System;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Libraries.PortableDeviceLib;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    internal class WpdDeviceItemPhotoItem : PhotoItem
    {
        private readonly FileInfoEx fullFile;
        private readonly string fullFileName;
        private readonly bool isAvif;
        private readonly bool isHeic;
        private readonly string name;
        private readonly PortableDeviceFile wpdFile;
        /// <summary>
        /// Cleared before any reading starts, so LoadPropsFromFile does its work at most once per
        /// instance, even if that reading throws.
        /// </summary>
        private bool hasToLoadProps = true;
        /// <summary>
        /// Serializes DownloadTo calls through this instance; the existence check and the
        /// conversion run outside the lock.
        /// </summary>
        private object saveFileSyncObject = new object();

        public WpdDeviceItemPhotoItem(Order order, PortableDeviceFile wpdFile, MediaGroup parent)
            : base(order, parent)
        {
            this.wpdFile   = wpdFile;
            isHeic         = wpdFile.Name.EndsWith(".heic", StringComparison.OrdinalIgnoreCase);
            isAvif         = wpdFile.Name.EndsWith(".avif", StringComparison.OrdinalIgnoreCase);
            // Path.ChangeExtension turns "IMG_1.heic" into "IMG_1.H.JPG"; this name is also the
            // ComparisionId and the order line's OriginalFileName.
            this.name      = isHeic ? Path.ChangeExtension(wpdFile.Name, ".H.JPG") : wpdFile.Name;
            // A fresh GUID per instance means each item, clones included, has its own target file.
            fullFileName     = Path.ChangeExtension(Guid.NewGuid().ToString(), ".jpg");

            fullFile          = order.FullImagesDirectory.GetChildFile(fullFileName);
            // The device's modification date is only a fallback; LoadPropsFromFile replaces it
            // when the image carries an EXIF date.
            this.DateTaken = wpdFile.DateModified;
        }

        public override string ComparisionId
        {
            get
            {
                return this.name;
            }
        }

        public override bool Exists
        {
            get
            {
                return true;
            }
        }

        public override FileInfoEx FullFile
        {
            get
            {
                return this.fullFile;
            }
        }

        public override string GroupComparisionId
        {
            get
            {
                // The same constant for every instance, so all device items compare as one group.
                return "aaa";
            }
        }

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        protected override string FullFileName
        {
            get
            {
                return this.fullFileName;
            }
        }

        public override void Copy()
        {
            if(this.Selected )
            {
                this.CopyLocal();
                Copied = true;
            }
        }

        public override void CopyLocal()
        {
            // If the target already exists, the whole call does nothing, including the property
            // load.
            if(this.fullFile.Exists == false)
            {
                if(isHeic && DomainFeatures.SupportsHeicFormat)
                {
                    // The raw HEIC is saved beside the target with a .heic extension, then
                    // converted into the .jpg target.
                    var local = this.fullFile.GetFileWithChangedExtension(".heic");
                    lock(saveFileSyncObject)
                    {
                        this.wpdFile.DownloadTo(local.FullName);
                    }

                    ImagingUtils.Magick(local.FullName, this.fullFile.FullName, null);
                }
                else if(isAvif && DomainFeatures.SupportsAvifFormat)
                {
                    var local = this.fullFile.GetFileWithChangedExtension(".avif");
                    lock(saveFileSyncObject)
                    {
                        this.wpdFile.DownloadTo(local.FullName);
                    }
                    ImagingUtils.Magick(local.FullName, this.fullFile.FullName, null);
                }
                else
                {
                    // This branch also handles HEIC or AVIF when the domain lacks support.
                    // Downloading to a temporary file and then moving it with overwrite means the
                    // target only appears once the transfer is complete.
                    var temp = fullFile.GetNewTemporary();
                    lock(saveFileSyncObject)
                    {
                        this.wpdFile.DownloadTo(temp.FullName);
                    }

                    temp.MoveTo(this.fullFile.FullName, true);
                }
                this.LoadPropsFromFile(fullFile);
            }
        }

        public override void GenerateThumbnailInternal()
        {
            // The embedded thumbnail is read from the local copy, so that copy must exist first;
            // without one, hasThumb is left unchanged.
            this.CopyLocal();
            using(var imgEmbedThumb = ImagingUtils.GetEmbeddedThumbnail(this.fullFile.FullName))
            {
                if(imgEmbedThumb != null)
                {
                    imgEmbedThumb.Save(this.thumbFile.FullName, ImageFileFormat.Jpeg, 90);
                    this.hasThumb = true;
                }
            }

            GenerateTiny(false);
            GeneratePreviewFiles(false);
        }

        protected override OrderLineImage CreateOrderLineImage()
        {
            return new OrderImageOrderLineImage(this.order.Session)
                   {
                       OriginalFileName = this.name,
                       FileName = this.fullFileName,
                   };
        }

        protected override PhotoItem GetClonedInternal()
        {
            // The clone shares the device file and parent but gets a new GUID target, so it
            // downloads again.
            return new WpdDeviceItemPhotoItem(this.order, this.wpdFile, this.Parent);
        }

        protected override FileInfoEx GetFileToUseByWidth(int width)
        {
            return this.fullFile;
        }

        private void LoadPropsFromFile(FileInfoEx file)
        {
            if(hasToLoadProps)
            {
                hasToLoadProps = false;
                PixelSize = ImagingUtils.GetImageSizeInPixel(file.FullName);

                var buf = ImagingUtils.GetExifDateTaken(file.FullName);
                if(buf.HasValue)
                {
                    this.DateTaken = buf.Value;
                }

                Angle = ImagingUtils.GetExifRotationAngle(file.FullName);
                // For angles of 90 or 270, width and height swap; for example, 4000x3000 becomes
                // 3000x4000.
                if(Angle % 180 != 0)
                {
                    PixelSize = SizeUtils.GetInvertedSize(PixelSize);
                }

                // Runs only after PixelSize and Angle are final.
                Initialize();
                UpdateCrop();
            }
        }
    }
}
