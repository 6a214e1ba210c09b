/*
 * Manages one order photo taken from a file path. It keeps the user's source file apart from a
 * local working copy in the order's full-images directory, named by a GUID with a .jpg extension.
 * CopyLocal copies the source into that target at most once, under a lock, optionally runs
 * ConvertToRGB, and then repoints origFile at the copy. From then on, pixel size, EXIF, embedded
 * thumbnails and width-based file choice all read the local copy. BeforeWorkingOnFile and
 * InitializeInternal use extension, settings and feature flags to decide when the copy must happen
 * early, so that PNG, WebP, JP2, HEIC, AVIF and single-page PDF content is rewritten in place as
 * JPEG data. CreateOrderLineImage passes both the local name and the original path on to the order
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Imaging;
using System.Drawing.Imaging;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using ValnoRa.Base;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Helpers;

    class FilePhotoItem : PhotoItem
    {
        /// <summary>
        /// Target of the local copy. Its name is fixed at construction, but the file only exists
        /// once CopyLocal (or an earlier run) has written it.
        /// </summary>
        protected readonly FileInfoEx fullFile;

        /// <summary>
        /// Private lock object so that concurrent CopyLocal calls on one item cannot copy or
        /// convert the same target twice.
        /// </summary>
        private readonly object copyLocalSyncObject = new object();

        /// <summary>
        /// A fresh GUID plus .jpg, so two items from the same path, clones included, never share a
        /// local file. The extension is .jpg whatever the source format is.
        /// </summary>
        private readonly string fullFileName;

        /// <summary>
        /// Serves as both display name and comparison id. It comes from the source file name unless
        /// the constructor is given one, which GetClonedInternal does to keep it.
        /// </summary>
        private string name;

        /// <summary>
        /// Starts as the source file and is replaced by fullFile when CopyLocal copies. Exists,
        /// GroupComparisionId and every image read follow that switch.
        /// </summary>
        private FileInfoEx origFile;

        /// <summary>
        /// Keeps the constructor path even after origFile is repointed, so the order line can still
        /// name the user's original file.
        /// </summary>
        private string originalSourceFileFullPath;

        public FilePhotoItem(Order order, string path, MediaGroup parent, string name = null) : base(order, parent)
        {
            this.origFile = new FileInfoEx(path);
            this.originalSourceFileFullPath = path;
            if (name == null)
            {
                this.name = this.origFile.Name;
            }
            else
            {
                this.name = name;
            }

            this.fullFileName = Guid.NewGuid() + ".jpg";
            this.fullFile = order.FullImagesDirectory.GetChildFile(this.fullFileName);
        }

        public override string ComparisionId
        {
            get
            {
                return this.name;
            }
        }

        public bool CopyLocalBeforeBetterThumb { get; set; }

        public bool DeleteOriginalSourceFileAtEndOfOrder { get; set; }

        public override bool Exists
        {
            get
            {
                return this.origFile.Exists;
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
                // Groups by origFile's folder, which becomes the order's full-images directory
                // once CopyLocal has repointed origFile.
                return this.origFile.Parent.FullName;
            }
        }

        public override bool IsNoImage
        {
            get
            {
                // Exact, case-sensitive match on the item name.
                return this.name == "__NoImage.jpg";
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
            // Only selected items are copied here; CopyLocal itself does not look at Selected.
            if (this.Selected)
            {
                this.CopyLocal();
            }
        }

        public override void CopyLocal()
        {
            bool lockWasTaken = false;
            var syncObject = this.copyLocalSyncObject;
            try
            {
                // The ref flag records whether the lock was really obtained, so finally releases
                // only a lock that is held.
                Monitor.Enter(syncObject, ref lockWasTaken);

                // Copied gates the whole body, so a later call (from this or another thread) does
                // no work.
                if (!this.Copied)
                {
                    // If the target already exists, no copy is made and origFile keeps pointing at
                    // the source, but Initialize still runs and Copied is still set.
                    if (!this.fullFile.Exists)
                    {
                        Logger.Info(origFile.Name + " - " + fullFile.Name);

                        origFile.CopyThroughtTo(fullFile.FullName);

                        // Clears attributes inherited from the source, such as read-only, so the
                        // in-place conversions later on can overwrite the copy.
                        fullFile.Attributes = FileAttributes.Normal;

                        // Converts only when the UseEmbeddedColorProfile setting is on and
                        // ColorSpace, which InitializeInternal sets from EXIF, is above 1.
                        if (CanConvertTosRGB() && ColorSpace > 1)
                        {
                            fullFile.ConvertToRGB();
                        }

                        // From here on every read through origFile hits the local copy, including
                        // the Initialize call below.
                        origFile = fullFile;
                        Logger.Info(origFile.Name + " - COPIED");
                    }
                    else
                    {
                        Logger.Info(origFile.Name + " - EXISTS");
                    }

                    this.Initialize();
                }

                // Set on both branches, so even an already existing target marks the item as
                // copied.
                this.Copied = true;
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(syncObject);
                }
            }
        }

        public override void GenerateThumbnailInternal()
        {
            // Initialize runs first so that origFile and its metadata are current before the
            // thumbnail is read.
            this.Initialize();

            using (IImage embeddedBitmap = this.origFile.FullName.GetEmbeddedThumbnail())
            {
                // Only an embedded thumbnail is used. When the file has none, no thumb file is
                // written and hasThumb is left unchanged.
                if (embeddedBitmap != null)
                {
                    embeddedBitmap.Save(this.thumbFile.FullName, ImageFileFormat.Jpeg, 90);
                    this.hasThumb = true;
                }
            }
        }

        protected override void BeforeWorkingOnFile()
        {
            base.BeforeWorkingOnFile();

            try
            {
                // PNGs are always copied first. A failure anywhere in this block is logged and
                // does not stop the checks that follow.
                if (String.Equals(Path.GetExtension(this.name), ".png", StringComparison.OrdinalIgnoreCase))
                {
                    //because ".png" hat no metatag colorspace(which is available for jpgs)
                    this.CopyLocal();

                    if (this.fullFile.Exists)
                    {
                        if (!this.fullFile.FullName.ContainsJpegHeader())
                        {
                            // The same path is input and output, so the copied data is flattened
                            // in place. This only happens when that data has no JPEG header.
                            ImagingUtils.Magick(this.fullFile.FullName, this.fullFile.FullName, new List<string> {"-flatten"});
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BeforeWorkingOnFile", ex);
            }


            // HACK: Umwandeln PDF, WebP, HEIC, AVIF etc. in jpg
            if (this.CopyLocalBeforeBetterThumb)
            {
                // With this flag set, the item is always copied and the colour-space check below
                // is skipped.
                this.CopyLocal();
                return;
            }

            try
            {
                // Copies early when CopyLocal would apply ConvertToRGB. Any exception here is
                // swallowed.
                if (this.CanConvertTosRGB() && !this.Copied && this.ColorSpace > 1)
                {
                    this.CopyLocal();
                }
            }
            catch
            {
                //good to have for new fileTypes without Metatags where not converted before
            }
        }

        protected override OrderLineImage CreateOrderLineImage()
        {
            // FileName is the local GUID name, while OriginalFileName keeps the user's name. The
            // decoration flag lowercases the name and strips the last extension. "Photo.W.jpg"
            // becomes "photo.w", which ends with ".w" and sets the flag. "photo.jpg" becomes
            // "photo" and does not.
            return new OrderImageOrderLineImage(this.order.Session)
            {
                OriginalFileName = this.name,
                IsWelsalioWhiteDecoration = Path.GetFileNameWithoutExtension(this.name.ToLower()).EndsWith(".w"),
                FileName = this.fullFileName,
                OriginalSourceFileFullPath = this.originalSourceFileFullPath,
                DeleteOriginalSourceFileAtEndOfOrder = this.DeleteOriginalSourceFileAtEndOfOrder
            };
        }

        protected override PhotoItem GetClonedInternal()
        {
            // Reads origFile's current path, which is the local copy if this item was already
            // copied. The name is passed so the clone keeps it, and the clone gets its own GUID
            // target.
            return new FilePhotoItem(this.order, this.origFile.FullName, this.Parent, this.name);
        }

        protected override FileInfoEx GetFileToUseByWidth(int width)
        {
            // For widths up to LargeThumbnailSize, the order's reduced file is preferred when it
            // exists. Otherwise origFile (source or local copy) is used.
            if (width <= PhotoItemConsts.LargeThumbnailSize)
            {
                FileInfoEx reducedFile = this.order.TEMP_GetReducedFile(this.fullFileName);
                if (reducedFile.Exists)
                {
                    return reducedFile;
                }
            }

            return this.origFile;
        }

        protected override void InitializeInternal()
        {
            // Maps an extension to whether its conversion is enabled. WebP and JP2 are always on;
            // HEIC and AVIF follow feature flags.
            var checkForProtocol = new Dictionary<string, bool>
            {
                [".webp"] = true,
                [".jp2"] = true,
                [".heic"] = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Features.SupportsHeicFormat,
                [".avif"] = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Features.SupportsAvifFormat,
            };

            foreach (var check in checkForProtocol)
            {
                // The case-insensitive match means ".WEBP" is treated like ".webp".
                if (check.Value && String.Equals(Path.GetExtension(this.name), check.Key, StringComparison.OrdinalIgnoreCase))
                {
                    this.CopyLocal();

                    if (this.fullFile.Exists)
                    {
                        if (!this.fullFile.FullName.ContainsJpegHeader())
                        {
                            // Content that already starts as JPEG is left alone. Anything else is
                            // rewritten in place over the local copy.
                            ImagingUtils.Magick(this.fullFile.FullName, this.fullFile.FullName);
                        }
                    }
                }
            }

            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Features.SupportsPdfFormat && String.Equals(Path.GetExtension(this.name), ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                // Only a PDF without a JPEG header and with exactly one page is converted.
                // Multi-page PDFs skip this block.
                if (!this.origFile.FullName.ContainsJpegHeader() && PdfHelper.GetNumberOfPages(this.origFile.FullName) == 1)
                {
                    this.CopyLocal();
                    if (this.fullFile.Exists)
                    {
                        if (!this.fullFile.FullName.ContainsJpegHeader())
                        {
                            //convert first page of pdf to jpg 
                            using (var tmp = new TemporaryContext())
                            {
                                // Extraction runs on a task so the wait can be bounded. The first
                                // extracted file overwrites the local copy; if nothing is
                                // extracted, the copy keeps its PDF content.
                                var convertingTask = Task.Factory.StartNew(
                                    () =>
                                        {
                                            var files = CommonUtils.ExtractPdf(this.fullFile.FullName, 300, tmp.GetDirectory().FullName, -1);
                                            if (files.Count > 0)
                                                File.Copy(files.First(), this.fullFile.FullName, true);
                                        });

                                var timeout = TimeSpan.FromSeconds(60);
                                // The wait gives up after 60 seconds and ApplicationException is
                                // thrown. Wait with a timeout does not cancel the task itself.
                                var taskCompletedSuccessfully = convertingTask.Wait(timeout);

                                if (!taskCompletedSuccessfully)
                                {
                                    throw new ApplicationException();
                                }
                            }
                        }
                    }
                }

            }

            // ENDE HACK

            // define pixel size here because some modifikations where already done in copy
            try
            {
                // Reads after the conversions above, so a converted copy is measured. If reading
                // fails, the item is copied, rewritten in place and read again; a second failure
                // propagates.
                this.PixelSize = this.origFile.FullName.GetImageSizeInPixel();
            }
            catch
            {
                this.CopyLocal();
                if (this.fullFile.Exists)
                {
                    ImagingUtils.Magick(this.fullFile.FullName, this.fullFile.FullName);
                    this.PixelSize = this.origFile.FullName.GetImageSizeInPixel();
                }
            }



            ValnoRa.Base.Imaging.ImagingUtils.ExifInformation exifInfo = this.origFile.FullName.GetExifInformation();
            if (exifInfo != null)
            {
                if (exifInfo.DateTaken.HasValue)
                {
                    this.DateTaken = exifInfo.DateTaken.Value;
                }

                this.Angle = exifInfo.Angle;

                // A rotation of 90 or 270 degrees swaps the dimensions. For example, 4000x3000
                // with Angle 90 becomes 3000x4000, while 180 keeps 4000x3000.
                if (this.Angle % 180 != 0)
                {
                    this.PixelSize = this.PixelSize.GetInvertedSize();
                }


                this.ColorSpace = exifInfo.ColorSpace;
            }

            // Without a crop size no crop rectangle applies, and any previous one is cleared.
            if (this.CropSize.IsEmpty)
            {
                this.CropRect = Rect.Empty;
                return;
            }

            // A zero-width CropRect counts as unset, so one is derived from the full pixel area,
            // CropSize and CanAdjustCrop. An existing crop is kept.
            if (this.CropRect.Width == 0)
            {
                this.CropRect = SizeUtils.GetInnerRect(new Rect(0, 0, this.PixelSize.Width, this.PixelSize.Height), this.CropSize, this.CanAdjustCrop);
            }
        }

        private bool CanConvertTosRGB()
        {
            // Only the UseEmbeddedColorProfile setting decides. It gates ConvertToRGB in CopyLocal
            // and the early copy in BeforeWorkingOnFile.
            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Settings.UseEmbeddedColorProfile)
            {
                return true;
            }

            return false;
        }
    }
}
