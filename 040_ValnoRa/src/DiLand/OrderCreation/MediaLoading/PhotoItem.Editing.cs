using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Configuration;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The editing side of a photo: its image commands (effects) with a history to go back to,
    /// the crop moves and zoom, the previews shown while editing, and what the order keeps of it.
    /// </summary>
    public abstract partial class PhotoItem
    {
        /// <summary>
        /// A crop move or zoom step, as a share of the crop size.
        /// </summary>
        private const double CropStep = 0.05;

        private readonly Stack<List<ImageCommand>> history = new Stack<List<ImageCommand>>();

        private Rect defaultCropRect = Rect.Empty;

        private string colorProfileToUse;

        // The correction values and level buttons that RaiseThumbnailChanged refreshes.
        private static readonly string[] CorrectionPropertyNames = typeof(PhotoItem).GetProperties()
            .Select(x => x.Name).Where(x => x.StartsWith("CorrectionValue") || x.EndsWith("Background")).ToArray();

        static PhotoItem()
        {
            DefaultBoxQuantity = 1;
        }

        /// <summary>
        /// The quantity a photo box starts with.
        /// </summary>
        public static int DefaultBoxQuantity { get; set; }

        /// <summary>
        /// The brush that marks photos to look at.
        /// </summary>
        public static Brush GlobalInEvidenceBrush { get; set; }

        /// <summary>
        /// True shows the number of copies on every photo box.
        /// </summary>
        public static bool GlobalShowCopies { get; set; }

        public bool AlwaysForceDetectBio { get; set; }

        /// <summary>
        /// True fills the product with the crop; false fits the whole photo in it.
        /// </summary>
        public bool ApplyCrop { get; set; }

        /// <summary>
        /// The size of the reduced copy the bio detection works on.
        /// </summary>
        public Size BioReducedSize { get; private set; }

        public BioResult BioResult { get; set; }

        public int BoxQuantity { get; set; }

        public string ColorProfileToUse
        {
            get { return this.colorProfileToUse; }
            set
            {
                this.colorProfileToUse = value;
                this.OnPropertyChanged("CorrectionValueColorProfileToUse");
            }
        }

        public List<ImageCommand> Commands { get; } = new List<ImageCommand>();

        // The values the correction rows of EditPhotosCorrectionsControl show: each effect's steps
        // added up (0: not applied), the colour profile's file name.
        public double CorrectionValueAutoColor
        {
            get { return this.GetCorrectionValue(ImageEffect.AutoColor); }
        }

        public double CorrectionValueAutoContrast
        {
            get { return this.GetCorrectionValue(ImageEffect.AutoContrast); }
        }

        public double CorrectionValueAutoLevels
        {
            get { return this.GetCorrectionValue(ImageEffect.AutoLevels); }
        }

        public double CorrectionValueB
        {
            get { return this.GetCorrectionValue(ImageEffect.Blue); }
        }

        public double CorrectionValueBrightness
        {
            get { return this.GetCorrectionValue(ImageEffect.Brightness); }
        }

        public string CorrectionValueColorProfileToUse
        {
            get { return this.ColorProfileToUse; }
        }

        public double CorrectionValueContrast
        {
            get { return this.GetCorrectionValue(ImageEffect.Contrast); }
        }

        public double CorrectionValueG
        {
            get { return this.GetCorrectionValue(ImageEffect.Green); }
        }

        public double CorrectionValueLanrenexMaticJadeContrastEnhancementIntensity
        {
            get { return this.GetCorrectionValue(ImageEffect.LanrenexMaticJadeContrastEnhancementIntensity); }
        }

        public double CorrectionValueLanrenexMaticJadeTransferEnhancementIntensity
        {
            get { return this.GetCorrectionValue(ImageEffect.LanrenexMaticJadeTransferEnhancementIntensity); }
        }

        public double CorrectionValueLanrenexMaticRedEye
        {
            get { return this.GetCorrectionValue(ImageEffect.LanrenexMaticRedEye); }
        }

        public double CorrectionValueR
        {
            get { return this.GetCorrectionValue(ImageEffect.Red); }
        }

        public double CorrectionValueSaturation
        {
            get { return this.GetCorrectionValue(ImageEffect.Saturation); }
        }

        public double CorrectionValueSharpen
        {
            get { return this.GetCorrectionValue(ImageEffect.Sharpen); }
        }

        public bool CreateLargeThumbnail { get; set; }

        public OrderLineImage CreatedOrderLineImage
        {
            get { return this.OrderLineImage; }
            set { this.OrderLineImage = value; }
        }

        /// <summary>
        /// "n / count" among the opened photos of the edit view.
        /// </summary>
        public string CurrentPhotoPosition { get; set; }

        // The level buttons of EditPhotosCorrectionsControl: the level the photo is at (the one its
        // Toggle...Level command would switch off) is marked green, the others transparent.
        public Brush FaceCorrectionOnOffLevel2Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeFaceEnhancement, 2); }
        }

        public Brush FaceCorrectionOnOffLevel3Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeFaceEnhancement, 3); }
        }

        public Brush FaceCorrectionOnOffLevel4Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeFaceEnhancement, 4); }
        }

        /// <summary>
        /// The preview with the current commands, for the filters list.
        /// </summary>
        public BitmapSource FilterPreview
        {
            get { return this.GetPreview(this.Commands); }
        }

        /// <summary>
        /// A crop size the product imposes (cover photos); empty when none.
        /// </summary>
        public Size FixedCropSize { get; set; } = Size.Empty;

        public string FlexyImageRefId { get; set; }

        public bool HasFrame
        {
            get { return this.Product != null && this.Product.HasFrames; }
        }

        public bool HasToSwitchToDoNotApplyCrop
        {
            get { return this.ApplyCrop && this.Product != null && !this.CropSize.IsEmpty && !SizeUtils.HasSameRatio(this.CropSize, this.PixelSize, 0.03); }
        }

        public int HowManyUsed { get; set; }

        public string IDPhotoCardGraphicFrameName { get; set; }

        public Props InternationalPassportPhotosParams { get; set; }

        public bool IsDefaultCropChanged { get; private set; }

        public bool IsDisplayed { get; set; }

        public bool IsFreeCrop { get; set; }

        /// <summary>
        /// True when the frame lets the photo be placed freely inside it.
        /// </summary>
        public bool IsProductFrameFreeLayout { get; set; }

        public Brush LanrenexMaticJadeEnableSkinReductionLevel0Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeSkinReductionLevel, 0); }
        }

        public Brush LanrenexMaticJadeEnableSkinReductionLevel1Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeSkinReductionLevel, 1); }
        }

        public Brush LanrenexMaticJadeEnableSkinReductionLevel2Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeSkinReductionLevel, 2); }
        }

        public Brush LanrenexMaticJadeLevel0Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeLevel, 0); }
        }

        public Brush LanrenexMaticJadeLevel1Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeLevel, 1); }
        }

        public Brush LanrenexMaticJadeLevel2Background
        {
            get { return this.GetLevelBackground(ImageEffect.LanrenexMaticJadeLevel, 2); }
        }

        public int MeasurePrintDestinationSizeInPx { get; set; }

        public int MeasurePrintSourceSizeInPixel { get; set; }

        public bool NotifyLargeThumbnail { get; set; }

        /// <summary>
        /// The image of the order made from this photo by GetOrderLineImage; null before.
        /// </summary>
        public OrderLineImage OrderLineImage { get; set; }

        /// <summary>
        /// The photo at full size, with no command.
        /// </summary>
        public BitmapSource Original
        {
            get { return ImagingUtils.OpenResizedBitmapSource(this.GetFileToUseByWidth(int.MaxValue).FullName, new Size(PhotoItemConsts.LargeThumbnailSize * 4, PhotoItemConsts.LargeThumbnailSize * 4), ImageDecodeResizeMode.Inner, this.Angle); }
        }

        public int PixelHeight
        {
            get { return (int)this.PixelSize.Height; }
        }

        public int PixelWidth
        {
            get { return (int)this.PixelSize.Width; }
        }

        public FrameworkElement PreviewControl
        {
            get { return this.GetPreviewControl("Reduced", new Size(PhotoItemConsts.LargeThumbnailSize, PhotoItemConsts.LargeThumbnailSize)); }
        }

        public PhotoPreviewMode PreviewMode { get; set; }

        public bool PrintDateStamp { get; set; }

        public List<PhotoItemProductAndQuantity> ProductAndQuantities { get; } = new List<PhotoItemProductAndQuantity>();

        public double ProductOpacity { get; set; } = 1;

        /// <summary>
        /// The preview for editing, with the current commands.
        /// </summary>
        public BitmapSource Reduced
        {
            get { return this.GetPreview(this.Commands); }
        }

        public string SingleText { get; set; }

        public bool SupportsFreeCrop
        {
            get { return this.Product != null && !this.CropSize.IsEmpty; }
        }

        public BitmapSource Tiny
        {
            get { return this.Thumbnail; }
        }

        public bool ToOptimizeAfterPreviewMode { get; set; }

        /// <summary>
        /// Raised by each change of the image, so previews bound to it know to refresh.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Turns the order's copy of the photo by its angle and sets the angle back to zero.
        /// </summary>
        public void ApplyRotationOnFullFile()
        {
            if (this.Angle == 0)
            {
                return;
            }

            this.CopyLocal();
            using (IImage image = ImagingUtils.OpenImage(this.FullFile.FullName))
            {
                image.Rotate(this.Angle);
                image.Save(this.FullFile.FullName, ImageFileFormat.Jpeg, 95);
                // The turned file's own size: Rotate and the EXIF angle at loading turned
                // PixelSize already, AlviVikSelectPhotosView's angle step did not.
                this.PixelSize = new Size(image.PixelWidth, image.PixelHeight);
            }

            this.Angle = 0;
            this.ResetCrop();
            this.RaiseThumbnailChanged(null);
        }

        public void CancelEffects()
        {
            this.Commands.Clear();
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// True when the product lets the customer choose between filling and fitting.
        /// </summary>
        public bool CanChangeFitOrFill()
        {
            return this.Product != null && !this.CropSize.IsEmpty && this.FixedCropSize.IsEmpty;
        }

        /// <summary>
        /// Drops the large previews kept in memory.
        /// </summary>
        public void CloseOpenedImages()
        {
            this.IsDisplayed = false;
        }

        public void DecrementPercMargin()
        {
            this.PercMargin = Math.Max(0, this.PercMargin - 1);
        }

        /// <summary>
        /// Runs the face detection on the reduced photo, unless a result is there and force is
        /// false.
        /// </summary>
        public void DetectBio(bool force)
        {
            if (this.BioResult != null && !force && !this.AlwaysForceDetectBio)
            {
                return;
            }

            FileInfoEx reduced = this.GenerateReducedFile();
            this.BioReducedSize = reduced.FullName.GetImageSizeInPixel();
            var detector = new BioDetector { CropSize = this.CropSize.IsEmpty ? new Size(35, 45) : this.CropSize };
            this.BioResult = detector.Detect(reduced.FullName);
        }

        public void EnqueueCommand(ImageCommand command)
        {
            this.SaveChangesInHistory();
            this.Commands.Add(command);
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// Writes the photo to the file as the export profile asks: the original, the original
        /// turned, the crop, or the crop in the product's frame; commands when applyCommands; no
        /// side above maxSize when it is above zero.
        /// </summary>
        public void ExportTo(FileInfoEx targetFile, ExportEventPhotoCropMode cropMode, bool applyCommands, int maxSize, Logger logger)
        {
            using (IImage image = ImagingUtils.OpenImage(this.GetFileToUseByWidth(int.MaxValue).FullName))
            {
                if (cropMode != ExportEventPhotoCropMode.Original && this.Angle != 0)
                {
                    image.Rotate(this.Angle);
                }

                if ((cropMode == ExportEventPhotoCropMode.Cropped || cropMode == ExportEventPhotoCropMode.Framed) && !this.CropRect.IsEmpty)
                {
                    image.Crop((int)this.CropRect.X, (int)this.CropRect.Y, (int)this.CropRect.Width, (int)this.CropRect.Height);
                }

                if (applyCommands && this.Commands.Count > 0)
                {
                    image.ApplyCommands(this.Commands);
                }

                if (maxSize > 0)
                {
                    image.Resize(new Size(maxSize, maxSize));
                }

                image.Save(targetFile.FullName, ImageFileFormat.Jpeg, 95);
            }

            logger.Info("Exported " + this.Name + " to " + targetFile.FullName);
        }

        public void GenerateLargeThumbnail()
        {
            this.GenerateBetterThumb();
        }

        /// <summary>
        /// Writes the order's reduced copy (for previews and detection) when it is missing.
        /// </summary>
        public FileInfoEx GenerateReducedFile()
        {
            FileInfoEx reduced = this.GetReducedFile();
            if (!reduced.Exists)
            {
                using (IImage image = ImagingUtils.OpenResizedImage(this.GetFileToUseByWidth(int.MaxValue).FullName, new Size(PhotoItemConsts.LargeThumbnailSize, PhotoItemConsts.LargeThumbnailSize)))
                {
                    image.Save(reduced.FullName, ImageFileFormat.Jpeg, 90);
                }
            }

            return reduced;
        }

        /// <summary>
        /// Writes the file of size (at most) at quality: from the thumbnail file when fromThumbFile,
        /// else from the photo; into target, or the thumbnail file when target is null; with
        /// setThumbnail, that file becomes the thumbnail shown.
        /// </summary>
        public void GenerateByWidth(Size size, int quality, bool fromThumbFile, FileInfoEx target, bool setThumbnail)
        {
            FileInfoEx source = fromThumbFile ? this.thumbFile : this.GetFileToUseByWidth((int)size.Width);
            FileInfoEx destination = target ?? this.thumbFile;
            string temporary = destination.FullName + ".tmp";
            using (IImage image = ImagingUtils.OpenResizedImage(source.FullName, size, ImageDecodeResizeMode.Inner, fromThumbFile ? 0 : this.Angle))
            {
                image.Save(temporary, ImageFileFormat.Jpeg, quality);
            }

            System.IO.File.Copy(temporary, destination.FullName, true);
            System.IO.File.Delete(temporary);
            if (setThumbnail)
            {
                this.hasThumb = destination.FullName == this.thumbFile.FullName || this.hasThumb;
                this.Thumbnail = ImagingUtils.GetBitmapImageOrNull(destination.FullName, false);
            }
        }

        /// <summary>
        /// The reduced copy of the photo, written again with force.
        /// </summary>
        public void GeneratePreviewFiles(bool force)
        {
            FileInfoEx reduced = this.GetReducedFile();
            if (force && reduced.Exists)
            {
                reduced.SafeDelete();
            }

            this.GenerateReducedFile();
        }

        /// <summary>
        /// Writes the thumbnail file when it is missing (force: always) and shows it.
        /// </summary>
        public void GenerateTiny(bool force)
        {
            if (force || !this.hasThumb || !this.thumbFile.Exists)
            {
                using (IImage image = ImagingUtils.OpenResizedImage(this.GetFileToUseByWidth(PhotoItemConsts.MinTinyWidth).FullName, new Size(PhotoItemConsts.MinTinyWidth, PhotoItemConsts.MinTinyWidth), ImageDecodeResizeMode.Inner, this.Angle))
                {
                    image.Save(this.thumbFile.FullName, ImageFileFormat.Jpeg, 90);
                }

                this.hasThumb = true;
            }

            this.Thumbnail = ImagingUtils.GetBitmapImageOrNull(this.thumbFile.FullName, false);
        }

        /// <summary>
        /// The full file has arrived later than the item (downloaded, copied): its size and EXIF
        /// are read again and the previews follow.
        /// </summary>
        public void UpdateAfterDelayedCopy()
        {
            this.initialized = false;
            this.Initialize();
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// The photo with its commands, at most maxSize, as the product shows it when it has a
        /// preview of its own, else in its frame, else alone; kind names the source used ("Tiny"
        /// the thumbnail, else the reduced preview).
        /// </summary>
        public FrameworkElement GetPreviewControl(string kind, Size maxSize)
        {
            ImageSource image = this.GetImage(kind);
            bool framed = this.ProductFrame != null && this.ProductFrame.SupportsPreviewFrame;
            // The photo alone is shown uncropped: the crop is cut only for the product's or the frame's preview.
            BitmapSource cropped = this.SupportsPreviewUIElement || framed ? this.GetCroppedImage(image as BitmapSource) : null;
            if (this.SupportsPreviewUIElement)
            {
                return this.Product.GetPreviewUIElement(cropped, maxSize, new PhotoItemData { SingleText = this.SingleText });
            }

            if (framed && cropped != null)
            {
                OutputProfileChannel channel = this.Product == null ? null : this.Product.DefaultOutputProfileChannel;
                Size frameSize = this.ProductFrame.GetFrameSize(this.Product, channel, new Size(cropped.PixelWidth, cropped.PixelHeight));
                return this.ProductFrame.GetPreviewUIElement(this.Product, channel, cropped, SizeUtils.GetInnerSize(frameSize, maxSize), this.ApplyCrop);
            }

            return new Image { Source = image, MaxWidth = maxSize.Width, MaxHeight = maxSize.Height, Stretch = Stretch.Uniform };
        }

        /// <summary>
        /// Whether the photo is at that level of a toggled effect: all its commands for the effect
        /// share that one value (a photo with none is at no level).
        /// </summary>
        public bool IsAtLevel(ImageEffect effect, int level)
        {
            var values = this.Commands.Where(x => x.Effect == effect).Select(x => (int)x.Value).Distinct().ToList();
            return values.Count == 1 && values.Single() == level;
        }

        public void IncrementPercMargin()
        {
            this.PercMargin++;
        }

        /// <summary>
        /// Fills ProductAndQuantities with every visible print product at quantity zero.
        /// </summary>
        public void InitializeProductAndQuantities(Session session)
        {
            this.ProductAndQuantities.Clear();
            foreach (PrintProduct product in DomainHelper.GetAllProducts(session).OfType<PrintProduct>().Where(x => !x.IsDeleted))
            {
                this.ProductAndQuantities.Add(new PhotoItemProductAndQuantity(product, this.PaperType, 0));
            }
        }

        public void MoveCropToDown()
        {
            this.MoveCrop(0, 1);
        }

        public void MoveCropToLeft()
        {
            this.MoveCrop(-1, 0);
        }

        public void MoveCropToRight()
        {
            this.MoveCrop(1, 0);
        }

        public void MoveCropToUp()
        {
            this.MoveCrop(0, -1);
        }

        /// <summary>
        /// Tells the boxes, previews, correction values and level buttons bound to the photo that
        /// its image changed.
        /// </summary>
        public void RaiseThumbnailChanged(object sender)
        {
            this.Version++;
            this.OnPropertyChanged("Thumbnail");
            this.OnPropertyChanged("Reduced");
            this.OnPropertyChanged("PreviewControl");
            foreach (string name in CorrectionPropertyNames)
            {
                this.OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Goes back to the commands before the last change.
        /// </summary>
        public void ReloadChangesFromHistory()
        {
            if (this.history.Count > 0)
            {
                this.SetCommands(this.history.Pop());
            }
        }

        public void RemoveEffect(ImageEffect effect)
        {
            this.SaveChangesInHistory();
            this.Commands.RemoveAll(x => x.Effect == effect);
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// Takes the photo out of the order: unselected, its order image deleted.
        /// </summary>
        public void RemoveFromOrder()
        {
            this.Selected = false;
            if (this.OrderLineImage != null)
            {
                this.OrderLineImage.Delete();
                this.OrderLineImage = null;
            }
        }

        /// <summary>
        /// Back to the photo as it was loaded: no commands, no turn, the default crop.
        /// </summary>
        public void ResetAllChanges()
        {
            this.history.Clear();
            this.Commands.Clear();
            this.FineRotationAngle = 0;
            this.ResetCrop();
            this.ResetIsDefaultCropChanged();
            this.RaiseThumbnailChanged(null);
        }

        public void ResetIsDefaultCropChanged()
        {
            this.IsDefaultCropChanged = false;
            this.defaultCropRect = this.CropRect;
        }

        /// <summary>
        /// Turns the photo by the angle (a multiple of 90) and the crop with it.
        /// </summary>
        public void Rotate(double angle)
        {
            this.Angle = (this.Angle + angle + 360) % 360;
            if (angle % 180 != 0)
            {
                this.PixelSize = this.PixelSize.GetInvertedSize();
            }

            this.ResetCrop();
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// Swaps the crop's width and height (portrait and landscape).
        /// </summary>
        public void RotateCrop()
        {
            if (!this.CropSize.IsEmpty)
            {
                this.CropSize = this.CropSize.GetInvertedSize();
                this.ResetCrop();
                this.IsDefaultCropChanged = true;
            }
        }

        public void SaveChangesInHistory()
        {
            this.history.Push(this.Commands.ToList());
        }

        /// <summary>
        /// Selects the photo for the product, with the crop of its size.
        /// </summary>
        public void SelectWith(Product product, PhotoPreviewMode previewMode)
        {
            this.Product = product;
            this.PreviewMode = previewMode;
            this.Selected = true;
            this.UpdateCrop();
        }

        public void SetCommands(IEnumerable<ImageCommand> commands)
        {
            var list = commands.ToList();
            this.Commands.Clear();
            this.Commands.AddRange(list);
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// One filter at a time: the new one replaces any other.
        /// </summary>
        public void SetFilterCommand(ImageCommand command)
        {
            this.SaveChangesInHistory();
            this.Commands.RemoveAll(x => x.Effect == ImageEffect.Filter);
            this.Commands.Add(command);
            this.RaiseThumbnailChanged(null);
        }

        public void ShowThumb()
        {
            this.IsDisplayed = true;
            this.OnPropertyChanged("Thumbnail");
        }

        /// <summary>
        /// Adds the command, or removes it when the same effect is already there.
        /// </summary>
        public void ToggleCommand(ImageCommand command)
        {
            this.SaveChangesInHistory();
            if (this.Commands.RemoveAll(x => x.Effect == command.Effect) == 0)
            {
                this.Commands.Add(command);
            }

            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// Uses the commands of the correction preset.
        /// </summary>
        public void UpdateCorrectionPreset(CorrectionPreset preset)
        {
            this.SaveChangesInHistory();
            this.SetCommands(ImageCommandUtils.ConvertStringToCommands(preset.Commands));
        }

        public void UpdateCorrectionValues()
        {
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// The crop size follows the product (its fixed size first, else its channel's, turned to
        /// the photo where CanAdjustCrop allows), and the crop follows it
        /// unless the customer changed it or it already has the crop size's proportions (a crop
        /// set by the caller, such as the face crop of the bio check, is kept).
        /// </summary>
        public void UpdateCrop()
        {
            if (!this.FixedCropSize.IsEmpty)
            {
                this.CropSize = this.FixedCropSize;
            }
            else if (this.Product != null && this.Product.DefaultOutputProfileChannel != null)
            {
                var channel = this.Product.DefaultOutputProfileChannel;
                var size = new Size(channel.MaxWidth, channel.MaxHeight);
                bool photoIsVertical = this.PixelSize.Height > this.PixelSize.Width;
                this.CropSize = !this.CanAdjustCrop || photoIsVertical == size.Height > size.Width ? size : size.GetInvertedSize();
            }

            bool cropFitsSize = !this.CropRect.IsEmpty && !this.CropSize.IsEmpty && this.CropRect.Height > 0 && this.CropSize.Height > 0
                && Math.Abs(this.CropRect.Width / this.CropRect.Height - this.CropSize.Width / this.CropSize.Height) < 0.01;
            if (!this.IsDefaultCropChanged && !cropFitsSize)
            {
                this.ResetCrop();
                this.defaultCropRect = this.CropRect;
            }
        }

        /// <summary>
        /// Writes the photo's choices into the order image made from it.
        /// </summary>
        public void UpdateOrderLineImage()
        {
            if (this.OrderLineImage != null)
            {
                this.CopyInto(this.OrderLineImage);
            }
        }

        /// <summary>
        /// The messages of what keeps the photo from being printed; empty when it can be.
        /// </summary>
        public IList<string> Validate()
        {
            var errors = new List<string>();
            if (this.FileFormatError)
            {
                errors.Add("S_Texts_FileFormatError");
            }

            if (!this.Exists)
            {
                errors.Add("S_Texts_FileNotFound");
            }

            return errors;
        }

        /// <summary>
        /// A smaller crop: more of the photo's detail fills the product.
        /// </summary>
        public void ZoomIn()
        {
            this.ScaleCrop(1 - CropStep);
        }

        public void ZoomOut()
        {
            this.ScaleCrop(1 + CropStep);
        }

        private double GetCorrectionValue(ImageEffect effect)
        {
            return this.Commands.Where(x => x.Effect == effect).Sum(x => x.Value);
        }

        private Brush GetLevelBackground(ImageEffect effect, int level)
        {
            return this.IsAtLevel(effect, level) ? Brushes.Green : Brushes.Transparent;
        }

        private BitmapSource GetPreview(IEnumerable<ImageCommand> commands)
        {
            using (IImage image = ImagingUtils.OpenResizedImage(this.GetFileToUseByWidth(PhotoItemConsts.LargeThumbnailSize).FullName, new Size(PhotoItemConsts.LargeThumbnailSize, PhotoItemConsts.LargeThumbnailSize), ImageDecodeResizeMode.Inner, this.Angle))
            {
                image.ApplyCommands(commands);
                BitmapSource source = image.BitmapSource;
                source.Freeze();
                return source;
            }
        }

        private void MoveCrop(int x, int y)
        {
            if (this.CropRect.IsEmpty)
            {
                return;
            }

            Rect rect = this.CropRect;
            rect.X = Math.Max(0, Math.Min(this.PixelSize.Width - rect.Width, rect.X + x * rect.Width * CropStep));
            rect.Y = Math.Max(0, Math.Min(this.PixelSize.Height - rect.Height, rect.Y + y * rect.Height * CropStep));
            this.CropRect = rect;
            this.IsDefaultCropChanged = this.CropRect != this.defaultCropRect;
            this.RaiseThumbnailChanged(null);
        }

        /// <summary>
        /// Scales the crop around its centre, kept inside the photo.
        /// </summary>
        private void ScaleCrop(double factor)
        {
            if (this.CropRect.IsEmpty)
            {
                return;
            }

            double width = Math.Min(this.PixelSize.Width, this.CropRect.Width * factor);
            double height = width * this.CropRect.Height / this.CropRect.Width;
            if (height > this.PixelSize.Height)
            {
                height = this.PixelSize.Height;
                width = height * this.CropRect.Width / this.CropRect.Height;
            }

            double x = Math.Max(0, Math.Min(this.PixelSize.Width - width, this.CropRect.X + (this.CropRect.Width - width) / 2));
            double y = Math.Max(0, Math.Min(this.PixelSize.Height - height, this.CropRect.Y + (this.CropRect.Height - height) / 2));
            this.CropRect = new Rect(x, y, width, height);
            this.IsDefaultCropChanged = this.CropRect != this.defaultCropRect;
            this.RaiseThumbnailChanged(null);
        }
    }
}
