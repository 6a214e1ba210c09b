/*
 * Persists one event photo through XPO, holding its crop rectangle, rotation, numbering, export
 * and print counters, and tags, and derives the JPEG files that belong to it. Every derived file
 * except the plain original goes through GetFile, which builds a name from Oid, a type code and an
 * optional version, and on a client copies the file into a local cache. Load, which first runs
 * ApplyExifRotation, writes the tiny and thumbnail copies of the original. Export and
 * UpdatePreviewFiles feed crop, rotation and commands into an ImagePreparer and can then render
 * the result inside a ProductFrame. Duplicates link to the first photo through OriginalPhoto, so
 * the full-size original accessors of every copy resolve to that photo's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Maps the class to the EventPhoto2 table and turns off XPO's optimistic locking, so saves
    /// from several sessions are not checked against each other.
    /// </summary>
    [Persistent("EventPhoto2")]
    [OptimisticLocking(false)]
    public class EventPhoto : DomainObject
    {
        public EventPhoto(Session session) : base(session) { }

        public bool Banned
        {
            get { return !Visible; }
        }

        public bool CanAdjustCrop
        {
            // Cropping can change orientation only when no frame is assigned and the product
            // allows it. With ProductFrame null, Product must be set, or this throws.
            get { return ProductFrame == null && Product.CanChangeCropOrientation(); }
        }

        /// <summary>
        /// Unlimited-length text. Export and UpdatePreviewFiles parse it into image commands with
        /// ImageCommandUtils.ConvertStringToCommands.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Commands
        {
            get { return GetPropertyValue<string>("Commands"); }
            set { SetPropertyValue<string>("Commands", value); }
        }

        /// <summary>
        /// Zero leaves the copy suffix out of DisplayedName and OutputDisplayedName. SortId always
        /// includes it, padded to three digits.
        /// </summary>
        public int CopyNumber
        {
            get { return GetPropertyValue<int>("CopyNumber"); }
            set { SetPropertyValue<int>("CopyNumber", value); }
        }

        public bool Corrected
        {
            get { return GetPropertyValue<bool>("Corrected"); }
            set { SetPropertyValue<bool>("Corrected", value); }
        }

        public int CropHeight
        {
            get { return GetPropertyValue<int>("CropHeight"); }
            set { SetPropertyValue<int>("CropHeight", value); }
        }

        /// <summary>
        /// Not stored. It is a view over the four persisted crop integers.
        /// </summary>
        [NonPersistent]
        public Rect CropRect
        {
            get
            {
                // No crop is defined while either dimension is zero or negative. UpdateCrop and
                // IsHorizontal both rely on this empty value.
                if (CropWidth <= 0 || CropHeight <= 0) return Rect.Empty;
                return new Rect(CropX, CropY, CropWidth, CropHeight);
            }
            set
            {
                // The doubles are truncated to int. For example, Rect(10.7, 5.2, 100.9, 50.5)
                // stores 10, 5, 100, 50.
                CropX = (int)value.X;
                CropY = (int)value.Y;
                CropWidth = (int)value.Width;
                CropHeight = (int)value.Height;
            }
        }

        public int CropWidth
        {
            get { return GetPropertyValue<int>("CropWidth"); }
            set { SetPropertyValue<int>("CropWidth", value); }
        }

        public int CropX
        {
            get { return GetPropertyValue<int>("CropX"); }
            set { SetPropertyValue<int>("CropX", value); }
        }

        public int CropY
        {
            get { return GetPropertyValue<int>("CropY"); }
            set { SetPropertyValue<int>("CropY", value); }
        }

        public DateTime DateTaken
        {
            get { return GetPropertyValue<DateTime>("DateTaken"); }
            set { SetPropertyValue<DateTime>("DateTaken", value); }
        }

        /// <summary>
        /// Builds the name from Group, Number and CopyNumber. Group "A", Number 12, CopyNumber 2
        /// gives "A_12_2". No group and copy 0 gives "12".
        /// </summary>
        public string DisplayedName
        {
            get
            {
                string group = (string.IsNullOrEmpty(Group)) ? string.Empty : Group + "_";
                string copyNumber = (CopyNumber == 0) ? string.Empty : "_" + CopyNumber.ToString();
                return group + Number + copyNumber;
            }
        }

        public Event Event
        {
            get { return GetPropertyValue<Event>("Event"); }
            set { SetPropertyValue<Event>("Event", value);}
        }

        public bool Examined
        {
            get { return GetPropertyValue<bool>("Examined"); }
            set { SetPropertyValue<bool>("Examined", value); }
        }

        public int Exported
        {
            get { return GetPropertyValue<int>("Exported"); }
            set { SetPropertyValue<int>("Exported", value); }
        }

        public int ExportedQuantity
        {
            get { return GetPropertyValue<int>("ExportedQuantity"); }
            set { SetPropertyValue<int>("ExportedQuantity", value); }
        }

        /// <summary>
        /// Indexed because ExistsByHash looks photos up by this value.
        /// </summary>
        [Indexed]
        public string FileHash
        {
            get { return GetPropertyValue<string>("FileHash"); }
            set { SetPropertyValue<string>("FileHash", value); }
        }

        public string FileName
        {
            get { return GetPropertyValue<string>("FileName"); }
            set { SetPropertyValue<string>("FileName", value); }
        }

        /// <summary>
        /// Starts from the rotation-aware pixel size. When a frame is set, it uses the frame's size
        /// for the product's default output channel. FinalPrintWidth follows the same rule.
        /// </summary>
        public int FinalPrintHeight
        {
            get
            {
                Size result = new Size(PixelWidth, PixelHeight);
                if (ProductFrame != null) result = ProductFrame.GetFrameSize(Product, Product.DefaultOutputProfileChannel, result);
                return (int)result.Height;
            }
        }

        public int FinalPrintWidth
        {
            get
            {
                Size result = new Size(PixelWidth, PixelHeight);
                if (ProductFrame != null) result = ProductFrame.GetFrameSize(Product, Product.DefaultOutputProfileChannel, result);
                return (int)result.Width;
            }
        }

        public double FineRotationAngle
        {
            get { return GetPropertyValue<double>("FineRotationAngle"); }
            set { SetPropertyValue<double>("FineRotationAngle", value); }
        }

        [Indexed]
        public string Group
        {
            get { return GetPropertyValue<string>("Group"); }
            set { SetPropertyValue<string>("Group", value); }
        }

        public bool HasToApplyExifRotation
        {
            get { return GetPropertyValue<bool>("HasToApplyExifRotation"); }
            set { SetPropertyValue<bool>("HasToApplyExifRotation", value); }
        }

        [NonPersistent]
        public bool HasToLoadFiles { get; set; }

        public int Height
        {
            get { return GetPropertyValue<int>("Height"); }
            set { SetPropertyValue<int>("Height", value); }
        }

        /// <summary>
        /// A defined crop decides the orientation. Otherwise the stored Width and Height are
        /// compared, and the answer is inverted when the photo is rotated. Width 4000, Height 3000
        /// with IsRotated true gives false.
        /// </summary>
        public bool IsHorizontal
        {
            get
            {
                if (CropWidth > 0 && CropHeight > 0) return CropWidth > CropHeight;
                bool result = Width > Height;
                if (IsRotated == false) return result;
                return result == false;
            }
        }

        public bool IsRotated
        {
            get { return MeasureUtils.IsAngleRotated(RotationAngle); }
        }

        /// <summary>
        /// Marked NonPersistent, so the value is not written to the database. It versions the
        /// FULL_O, THUMB_O and TINY_O file names.
        /// </summary>
        [NonPersistent]
        public int ModifiedFilesVersion
        {
            get { return GetPropertyValue<int>("ModifiedFilesVersion"); }
            set { SetPropertyValue<int>("ModifiedFilesVersion", value); }
        }

        /// <summary>
        /// A duplicate returns its source photo's file. Otherwise the name carries
        /// ModifiedFilesVersion: Oid 42 and version 3 give "42_FULL_O_00000003.jpg".
        /// </summary>
        public FileInfoEx ModifiedOriginalFullFile
        {
            get
            {
                if (OriginalPhoto != null) return OriginalPhoto.ModifiedOriginalFullFile;
                return GetWorkingFile("FULL_O", ModifiedFilesVersion);
            }
        }

        [Indexed]
        public int Number
        {
            get { return GetPropertyValue<int>("Number"); }
            set { SetPropertyValue<int>("Number", value); }
        }

        [Association]
        public XPCollection<EventPhotoOrderLineImage> OrderLineImagesThatRefersToThisPhoto
        {
            get { return GetCollection<EventPhotoOrderLineImage>("OrderLineImagesThatRefersToThisPhoto"); }
        }

        public string OriginalFileName
        {
            get { return GetPropertyValue<string>("OriginalFileName"); }
            set { SetPropertyValue<string>("OriginalFileName", value); }
        }

        public FileInfoEx OriginalFullFile
        {
            get
            {
                if (OriginalPhoto != null) return OriginalPhoto.OriginalFullFile;
                // Goes straight to the acquisition's original images directory by FileName,
                // without GetFile's cache.
                return PhotoAcquisition.OriginalImagesDirectory.GetChildFile(FileName);
            }

        }

        /// <summary>
        /// Prefers the modified original, then the EXIF-rotated one, then the untouched file. Each
        /// ModifiedOriginalFullFile or RotatedOriginalFullFile access calls GetFile again, which on
        /// a client may copy into the cache.
        /// </summary>
        public FileInfoEx OriginalFullFileToUse
        {
            get
            {
                if (ModifiedOriginalFullFile.Exists) return ModifiedOriginalFullFile;
                if (RotatedOriginalFullFile.Exists) return RotatedOriginalFullFile;
                return OriginalFullFile;
            }
        }

        /// <summary>
        /// Self-association paired with PhotosDuplicatedFromThisPhoto. Duplicate always points it
        /// at the first photo in a chain.
        /// </summary>
        [Association]
        public EventPhoto OriginalPhoto
        {
            get { return GetPropertyValue<EventPhoto>("OriginalPhoto"); }
            set { SetPropertyValue<EventPhoto>("OriginalPhoto", value); }
        }

        /// <summary>
        /// Unlike the full-size accessors, this is not redirected to OriginalPhoto. Each photo has
        /// its own tiny and thumbnail files keyed by its own Oid.
        /// </summary>
        public FileInfoEx OriginalThumbFile
        {
            get { return GetWorkingFile("THUMB_O", ModifiedFilesVersion); }
        }

        public FileInfoEx OriginalTinyFile
        {
            get { return GetWorkingFile("TINY_O", ModifiedFilesVersion); }
        }

        /// <summary>
        /// Like DisplayedName, but Number is padded to four digits. Group "B", Number 7, copy 0
        /// gives "B_0007".
        /// </summary>
        public string OutputDisplayedName
        {
            get
            {
                string group = (string.IsNullOrEmpty(Group)) ? string.Empty : Group + "_";
                string copyNumber = (CopyNumber == 0) ? string.Empty : "_" + CopyNumber.ToString();
                return group + Number.ToString("0000") + copyNumber;
            }
        }

        [Association]
        public EventPartecipation Partecipation
        {
            get { return GetPropertyValue<EventPartecipation>("Partecipation");}
            set { SetPropertyValue<EventPartecipation>("Partecipation", value);}
        }

        [Association]
        public EventPhotoAcquisition PhotoAcquisition
        {
            get { return GetPropertyValue<EventPhotoAcquisition>("PhotoAcquisition"); }
            set { SetPropertyValue<EventPhotoAcquisition>("PhotoAcquisition", value);}
        }

        [Association]
        public XPCollection<EventPhoto> PhotosDuplicatedFromThisPhoto
        {
            get { return GetCollection<EventPhoto>("PhotosDuplicatedFromThisPhoto"); }
        }

        public double PixelHeight
        {
            get
            {
                Size result = GetImageSize();
                return result.Height;
            }
        }

        public double PixelWidth
        {
            get
            {
                Size result = GetImageSize();
                return result.Width;
            }
        }

        /// <summary>
        /// The Version suffix means a new Version yields new file names, so prepared and preview
        /// files from an earlier version are not picked up.
        /// </summary>
        public FileInfoEx PreparedFile
        {
            get { return GetWorkingFile("PRINT", Version); }
        }

        /// <summary>
        /// Public files live under the event's public directory, in a subfolder named after the
        /// acquisition's directory.
        /// </summary>
        public FileInfoEx PreviewThumbFile
        {
            get { return GetPublicFile("THUMB_P", Version); }
        }

        public FileInfoEx PreviewTinyFile
        {
            get { return GetPublicFile("TINY_P", Version); }
        }

        public int Printed
        {
            get { return GetPropertyValue<int>("Printed"); }
            set { SetPropertyValue<int>("Printed", value); }
        }

        public int PrintedQuantity
        {
            get { return GetPropertyValue<int>("PrintedQuantity"); }
            set { SetPropertyValue<int>("PrintedQuantity", value); }
        }

        public Product Product
        {
            get { return GetPropertyValue<Product>("Product");}
            set { SetPropertyValue<Product>("Product", value);}
        }

        public ProductFrame ProductFrame
        {
            get { return GetPropertyValue<ProductFrame>("ProductFrame");}
            set { SetPropertyValue<ProductFrame>("ProductFrame", value);}
        }

        public FileInfoEx RotatedOriginalFullFile
        {
            get
            {
                if (OriginalPhoto != null) return OriginalPhoto.RotatedOriginalFullFile;
                // Version -1 drops the suffix, so the name is "42_FULL_R.jpg" for Oid 42 whatever
                // the Version.
                return GetWorkingFile("FULL_R", -1);
            }
        }

        public int RotationAngle
        {
            get { return GetPropertyValue<int>("RotationAngle"); }
            set { SetPropertyValue<int>("RotationAngle", value); }
        }


        /// <summary>
        /// Zero padding makes string order match numeric order within a group. Group "A", Number
        /// 12, copy 2 gives "A_00000012002".
        /// </summary>
        public string SortId
        {
            get 
            {
                string group = (string.IsNullOrEmpty(Group)) ? string.Empty : Group + "_";
                return group + Number.ToString("00000000") + CopyNumber.ToString("000");
            }
        }

        /// <summary>
        /// Many-to-many link whose intermediate table is named EventPhotoTags2.
        /// </summary>
        [Association("EventPhotoTags2", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventTag> Tags
        {
            get { return GetCollection<EventTag>("Tags"); }
        }

        /// <summary>
        /// Set by ReplaceTags. Nothing in this class clears it.
        /// </summary>
        [NonPersistent]
        public bool TagsChanged { get; private set; }

        public string UpdateKey
        {
            get { return GetPropertyValue<string>("UpdateKey"); }
            set { SetPropertyValue<string>("UpdateKey", value); }
        }

        public int Version
        {
            get { return GetPropertyValue<int>("Version"); }
            set { SetPropertyValue<int>("Version", value); }
        }


        public bool Visible
        {
            get { return GetPropertyValue<bool>("Visible"); }
            set { SetPropertyValue<bool>("Visible", value); }
        }

        public int Width
        {
            get { return GetPropertyValue<int>("Width"); }
            set { SetPropertyValue<int>("Width", value); }
        }

        public FileInfoEx WorkingThumbFile
        {
            get { return GetWorkingFile("THUMB_W", Version); }
        }

        public FileInfoEx WorkingTinyFile
        {
            get { return GetWorkingFile("TINY_W", Version); }
        }

        /// <summary>
        /// Opens and disposes its own Session, so the lookup ignores objects that are not yet saved
        /// in any caller's session. It returns true when any photo has this FileHash.
        /// </summary>
        public static bool ExistsByHash(string hash)
        {
            using (Session session = new Session())
            {
                EventPhoto photo = session.FindObject<EventPhoto>(new BinaryOperator("FileHash", hash));
                return (photo != null);
            }
        }

        /// <summary>
        /// XPO runs this only for newly created objects, not loaded ones, so new photos start
        /// visible, unexamined and uncorrected.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Visible = true;
            Examined = false;        
            Corrected = false;  
        }

        public void ApplyExifRotation()
        {
            //Faccio questa cosa solo se per caso non lo ho ancora fatto
            if (HasToApplyExifRotation == false) return;
            // Once the rotated file exists, the work is not repeated. When the EXIF angle is 0,
            // nothing is written, so OriginalFullFileToUse keeps falling back to the untouched
            // original.
            if (RotatedOriginalFullFile.Exists) return;
            int angle = ImagingUtils.GetExifRotationAngle(OriginalFullFile.FullName);
            if (angle != 0)
            {
                using (IImage image = ImagingUtils.OpenImage(OriginalFullFile.FullName))
                {
                    image.Rotate(angle);
                    image.Save(RotatedOriginalFullFile.FullName, ImageFileFormat.Jpg, 90);
                }
            }
        }

        public EventPhoto Duplicate(bool duplicateFiles)
        {
            // After the clone, the identifiers and file name are replaced so the copy gets its own
            // GUIDs and a GUID-based FileName.
            EventPhoto result = (EventPhoto)XpoHelper.CloneObject(this, false);
            result.GlobalUniqueId = Guid.NewGuid();
            result.ReplicationId = Guid.NewGuid();
            // The copy needs no EXIF pass, because its full-size file accessors resolve to the
            // source photo's files.
            result.HasToApplyExifRotation = false;
            result.FileName = result.GlobalUniqueId.ToString() + ".jpg";
            result.CopyNumber = CopyNumber;
            result.CropX = CropX;
            result.CropY = CropY;
            result.CropWidth = CropWidth;
            result.CropHeight = CropHeight;
            // Pointing at the root photo keeps chains one level deep. A copy of a copy still
            // refers to the first photo.
            result.OriginalPhoto = OriginalPhoto == null ? this : OriginalPhoto;
            if (duplicateFiles) result.DuplicateOriginalPhotoFiles();
            return result;
        }
        
        public void DuplicateOriginalPhotoFiles()
        {
            // Applies only to duplicates. It copies the source photo's tiny and thumbnail images
            // to this photo's own Oid-based names, overwriting existing files.
            if (OriginalPhoto == null) return;
            bool modifiedOriginalExists = OriginalPhoto.ModifiedOriginalFullFile.Exists;
            if (OriginalPhoto.OriginalTinyFile.Exists)
                OriginalPhoto.OriginalTinyFile.CopyTo(OriginalTinyFile.FullName, true);
            if (OriginalPhoto.WorkingTinyFile.Exists)
                OriginalPhoto.WorkingTinyFile.CopyTo(WorkingTinyFile.FullName, true);
            if (OriginalPhoto.WorkingThumbFile.Exists)
                OriginalPhoto.WorkingThumbFile.CopyTo(WorkingThumbFile.FullName, true);
        }
        
        //Attenzione può restituire delle size non accettabili
        public void Export(FileInfoEx sourceFileToUse, FileInfoEx destFile, ExportEventPhotoCropMode cropMode, bool applyCommands, int maxSize)
        {
            // Modes accumulate. OriginalWithRotation only rotates, Cropped rotates and crops, and
            // Framed also draws the frame. Any other mode exports without crop, rotation or frame.
            bool canBeRotated = (new[] { ExportEventPhotoCropMode.OriginalWithRotation, ExportEventPhotoCropMode.Cropped, ExportEventPhotoCropMode.Framed }.Contains(cropMode));
            bool canBeCropped = (new[] { ExportEventPhotoCropMode.Cropped, ExportEventPhotoCropMode.Framed }.Contains(cropMode));
            bool canBeFramed = (new[] { ExportEventPhotoCropMode.Framed }.Contains(cropMode));
            Size originalSize = GetImageSize();
            Size finalSize = GetImageFinalSize(maxSize);
            // By default the full image size is kept and the image may shrink but not enlarge. A
            // positive maxSize swaps in the size fitted by GetImageFinalSize with no stretching.
            ImagePreparer prepater = new ImagePreparer(sourceFileToUse.FullName, GetImageSize())
            {
                DestinationSize = originalSize,
                CanReduce = true,
                CanEnlarge = false,
                Stretch = ImagePreparerStretch.Fill
            };
            if (maxSize > 0)
            {
                prepater.DestinationSize = finalSize;
                prepater.Stretch = ImagePreparerStretch.None;
            }

            if (canBeCropped) prepater.CropRect = CropRect;
            if (canBeRotated) prepater.Angle = RotationAngle;
            if (applyCommands)
            {
                // The fine angle is truncated to int before it reaches the preparer.
                prepater.FineRotationAngle = (int)FineRotationAngle;
                prepater.Commands.AddRange(ImageCommandUtils.ConvertStringToCommands(Commands));
            }
            using (IImage image = prepater.GetPreparedImage())
            {
                if (canBeFramed && ProductFrame != null)
                {
                    // The frame is sized from the crop dimensions. With maxSize 0, the output
                    // takes the frame's own size.
                    Size frameSize = ProductFrame.GetFrameSize(Product, Product.DefaultOutputProfileChannel, new Size(CropWidth, CropHeight));
                    if (maxSize == 0) finalSize = frameSize;
                    FrameworkElement c = ProductFrame.GetPreviewUIElement(Product, Product.DefaultOutputProfileChannel, image.BitmapSource, finalSize, true);
                    Size innerFinalSize = SizeUtils.GetInnerSize(frameSize, finalSize);
                    // The element is sized with MeasureUtils.ConvertPixelToPx at 254, the same
                    // resolution passed to SaveToFile.
                    c.Height = MeasureUtils.ConvertPixelToPx(innerFinalSize.Height, 254);
                    c.Width = MeasureUtils.ConvertPixelToPx(innerFinalSize.Width, 254);
                    WindowsUtils.SaveToFile(c, 254, 254, destFile.FullName, 90);
                }
                else
                {
                    image.Save(destFile.FullName, ImageFileFormat.Jpg, 90);
                }
            }
        }

        public EventPhotoInfo GetExportableObject()
        {
            // Hidden photos return null, so callers must skip null entries.
            if (Visible == false) return null;
            return new EventPhotoInfo
            {
                Oid = Oid,
                Name = DisplayedName,
                GlobalUniqueId = GlobalUniqueId,
                Directory = PhotoAcquisition.DirectoryName,
                SortId = SortId
            };
        }

        public void Load()
        {
            // The lock is static, so only one photo in the process loads at a time.
            // ApplyExifRotation runs first so the thumbnails come from the rotated or modified
            // original when one exists.
            lock (loadingSyncObject)
            {
                ApplyExifRotation();
                //salvo i files TINY e THUMB
                if (OriginalTinyFile.Exists == false || OriginalThumbFile.Exists == false)
                {
                    // Both files are regenerated if either is missing. The tiny copy fits within
                    // 1000x1000, and the same image is then shrunk to 300x300 for the thumbnail.
                    using (IImage image = ImagingUtils.OpenResizedImage(OriginalFullFileToUse.FullName, new Size(1000, 1000)))
                    {
                        image.Save(OriginalTinyFile.FullName, ImageFileFormat.Jpg, 90);
                        //Riduco a 300,300
                        image.Resize(new Size(300, 300));
                        image.Save(OriginalThumbFile.FullName, ImageFileFormat.Jpg, 90);
                    }

                }
            }
        }

        public void ReplaceTags(IEnumerable<EventTag> tags)
        {
            // Takes an array snapshot because removing items while enumerating the live collection
            // would change it mid-loop.
            foreach (EventTag tag in Tags.ToArray()) Tags.Remove(tag);
            Tags.AddRange(tags);
            TagsChanged = true;
        }


        /// <summary>
        /// Picks a base rectangle: an existing crop wins, then the event's default crop, then the
        /// whole rotation-aware image. It then fits the product or frame crop size inside that
        /// rectangle.
        /// </summary>
        public void UpdateCrop()
        {
            Size imageSize = GetImageSize();

            Rect cropRect = GetFixedCropRectOrEmpty();

            // For a 4000x3000 photo with no crop and no event default, the base rectangle is (0,
            // 0, 4000, 3000).
            if (cropRect.IsEmpty) cropRect = new Rect(imageSize);
            if (CropRect.IsEmpty == false) cropRect = CropRect;

            Size cropSize = GetCropSize();
            Rect result = SizeUtils.GetInnerRect(cropRect, cropSize, CanAdjustCrop);

            // The fitted rectangle is truncated to whole pixels.
            CropX = (int)result.X;
            CropY = (int)result.Y;
            CropWidth = (int)result.Width;
            CropHeight = (int)result.Height;
        }

        public void UpdatePreparedFile()
        {
            // Skips the work when the file for the current Version exists. Otherwise it exports at
            // full size with the frame and commands applied.
            if (PreparedFile.Exists) return;
            ApplyExifRotation();
            Export(OriginalFullFileToUse, PreparedFile, ExportEventPhotoCropMode.Framed, true, 0);
        }

        public void UpdatePreviewFiles(int widthInPixel, int heightInPixel)
        {
            // Returns early if a preview already exists or there is no source image.
            if (PreviewTinyFile.Exists) return;
            if (OriginalFullFileToUse.Exists == false) return;
            Load();
            Size size = new Size(1000, 1000);
            // The requested size replaces the 1000x1000 default only when both sides are positive.
            // Only the width is passed on as the maximum.
            if (widthInPixel > 0 && heightInPixel > 0) size = new Size(widthInPixel, heightInPixel);
            Size finalSize = GetImageFinalSize((int)size.Width);
            if (finalSize.IsEmpty) return;
            Size originalSize = GetImageSize();
            FileInfoEx sourceFile = OriginalFullFileToUse;
            int rotationAngle = RotationAngle;
            //Nel caso basta il tiny
            if (size.Width <= 1000 && size.Height <= 1000 &&
                ((CropX == 0 && CropWidth == originalSize.Width) || (CropY == 0 && CropHeight == originalSize.Height)))
            {
                sourceFile = OriginalTinyFile;
            }
            ImagePreparer prepater = new ImagePreparer(sourceFile.FullName, GetImageSize())
            {
                CropRect = CropRect,
                FineRotationAngle = (int) FineRotationAngle,
                Angle = rotationAngle,
                DestinationSize = finalSize,
                CanReduce = true,
                CanEnlarge = false,
            };
            prepater.Commands.AddRange(ImageCommandUtils.ConvertStringToCommands(Commands));
            prepater.Stretch = ImagePreparerStretch.None;
            using (IImage image = prepater.GetPreparedImage())
            {
                if (ProductFrame != null)
                {
                    // Framed previews are laid out against the requested size rather than
                    // finalSize.
                    FrameworkElement c = ProductFrame.GetPreviewUIElement(Product, Product.DefaultOutputProfileChannel, image.BitmapSource, size, true);
                    Size frameSize = ProductFrame.GetFrameSize(Product, Product.DefaultOutputProfileChannel, new Size(CropWidth, CropHeight));
                    Size innerFinalSize = SizeUtils.GetInnerSize(frameSize, size);
                    c.Height = MeasureUtils.ConvertPixelToPx(innerFinalSize.Height, 254);
                    c.Width = MeasureUtils.ConvertPixelToPx(innerFinalSize.Width, 254);
                    WindowsUtils.SaveToFile(c, 254, 254, PreviewTinyFile.FullName, 90);
                }
                else
                {
                    image.Save(PreviewTinyFile.FullName, ImageFileFormat.Jpg, 90);
                }
            }
        }

        /// <summary>
        /// Uses the frame's crop size when a frame exists, otherwise the product default. Both are
        /// computed from the rotation-aware pixel size.
        /// </summary>
        Size GetCropSize()
        {
            Size originalSize = new Size(PixelWidth, PixelHeight);
            if (ProductFrame != null)
            {
                return ProductFrame.GetCropSize(Product, Product.DefaultOutputProfileChannel, originalSize);
            }
            return Product.GetDefaultCropSize(originalSize);
        }

        /// <summary>
        /// Static, so one lock covers cache copying for every photo instance and session.
        /// </summary>
        readonly static object getFileSyncObject = new object();

        readonly static object loadingSyncObject = new object();

        /// <summary>
        /// Names files "{Oid}_{type}{_version}.jpg". Oid 42, THUMB_W and Version 5 give
        /// "42_THUMB_W_00000005.jpg".
        /// </summary>
        FileInfoEx GetFile(DirectoryInfoEx directory, string fileType, int versionToInclude)
        {
            string versionString = string.Empty;
            if (versionToInclude != -1) versionString = "_" + versionToInclude.ToString("00000000");
            const string FileNameSample = "{0}_{1}{2}.jpg";
            string fileName = string.Format(FileNameSample, Oid, fileType, versionString);
            // On the server the shared directory is used directly.
            if (DiLandRepository.Current.IsServer)
            {
                return directory.GetChildFile(fileName);
            }
            lock (getFileSyncObject)
            {
                // The client cache mirrors Events / event directory / acquisition directory.
                DirectoryInfoEx cacheDirectory = DiLandRepository.Current.CacheDirectory;
                DirectoryInfoEx cacheEventDirectory = cacheDirectory.GetChildDirectory("Events");
                DirectoryInfoEx cacheEventDirectory2 = cacheEventDirectory.GetChildDirectory(Event.DirectoryName);
                DirectoryInfoEx cachePhotoAcquisitionDirectory = cacheEventDirectory2.GetChildDirectory(PhotoAcquisition.DirectoryName);
                FileInfoEx resultFile = cachePhotoAcquisitionDirectory.GetChildFile(fileName);
                if (resultFile.Exists == false)
                {
                    FileInfoEx temp = directory.GetChildFile(fileName);
                    if (temp.Exists)
                    {
                        //Scavalco la cache affinche non resti in cache
                        //In questo modo permetto a chiunque di riscriverlo a regola d'arte
                        temp.CopyThroughtTo(resultFile.FullName);
                    }
                }
                // The cache path is returned even when neither copy exists. On a client, callers
                // that save to it write into the cache.
                return resultFile;
            }
        }

        Rect GetFixedCropRectOrEmpty()
        {
            // The vertical default is used only when the image is taller than it is wide. Square
            // images use the horizontal default.
            string defaultCrop = Event.DefaultCropForHorizontalPhotos;
            if (PixelHeight > PixelWidth) defaultCrop = Event.DefaultCropForVerticalPhotos;
            if (string.IsNullOrEmpty(defaultCrop)) return Rect.Empty;
            // Expects at least six comma-separated numbers, or indexing throws. The first four are
            // a rectangle's x, y, width and height, and the last two are the size the rectangle
            // refers to.
            string[] values = defaultCrop.Split(new[] { ',' });
            Rect result = new Rect(double.Parse(values[0]), double.Parse(values[1]), double.Parse(values[2]), double.Parse(values[3]));
            Size fixedSize = new Size(double.Parse(values[4]), double.Parse(values[5]));
            // SizeUtils.GetReducedRect receives the reference size, the rectangle and the real
            // pixel size.
            return SizeUtils.GetReducedRect(fixedSize, result, new Size(PixelWidth, PixelHeight));
        }

        Size GetImageFinalSize(int maxSize)
        {
            // Fits the frame size, or without a frame the crop size, inside a maxSize by maxSize
            // square via SizeUtils.GetInnerSize.
            if (ProductFrame != null)
            {
                Size frameSize = ProductFrame.GetFrameSize(Product, Product.DefaultOutputProfileChannel, new Size(CropWidth, CropHeight));
                ProductFrame.GetCropSize(Product, Product.DefaultOutputProfileChannel, new Size(CropWidth, CropHeight));
                return SizeUtils.GetInnerSize(frameSize, new Size(maxSize, maxSize));
            }
            return SizeUtils.GetInnerSize(new Size(CropWidth, CropHeight), new Size(maxSize, maxSize));
        }

        Size GetImageSize()
        {
            // Swaps the stored dimensions for rotated photos. Width 4000 and Height 3000 with
            // IsRotated true give 3000x4000.
            if (IsRotated) return new Size(Height, Width);
            return new Size(Width, Height);
        }

        FileInfoEx GetPublicFile(string fileType, int versionToInclude)
        {
            return GetFile(PhotoAcquisition.Event.PublicDirectory.GetChildDirectory(PhotoAcquisition.DirectoryName), fileType, versionToInclude);
        }

        /// <summary>
        /// Working files live in the acquisition's working images directory. Omitting the version
        /// gives -1, which means no version suffix.
        /// </summary>
        FileInfoEx GetWorkingFile(string fileType, int versionToInclude = -1)
        {
            return GetFile(PhotoAcquisition.WorkingImagesDirectory, fileType, versionToInclude);
        }
    }

}
