/*
 * Defines a printable gadget product whose settings (preview images, masks, print template,
 * orientation, photo counts and preview mode) are kept in the custom property bag instead of in
 * their own columns. The preview mode decides how a preview is built. In one 2D view it is a
 * background with the photo masked into a hole and an overlay on top. In static 3D views it is a
 * views control. In a full 3D model the page is rendered to a temporary image and fed into a
 * parsed XAML viewport. When a print template image is set, its hole, found by
 * GetImagePositionInsideFrame with argument 255, sets the crop size, element size, page size and
 * print rectangle. PostCompose then rewrites the composed file with the photo under the template,
 * centred on a white page. The only field declared here caches the template hole size for
 * GetDefaultCropSize.
 */
namespace ValnoRa.DiLand.Library.Domain.Products {
    #region Using directives

    using ValnoRa.Base;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Controls;
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using DevExpress.Xpo;
    using ValnoRa.Base.Imaging;
    using ValnoRa.DiLand.Library;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Size = System.Windows.Size;
    using Brushes = System.Windows.Media.Brushes;

    #endregion

    /// <summary>
    /// MapInheritance ParentTable tells XPO to store this class's rows in the base product table,
    /// so every setting below has to live in the custom property bag rather than in new columns.
    /// </summary>
    [CreableType("S_Config_Products_Gadget_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class GadgetProduct : CompositionProduct {
        #region Private members

        /// <summary>
        /// Template hole size, filled the first time GetDefaultCropSize finds an existing
        /// PrintImage file and returned as is on later calls. Size.Empty means it has not been
        /// measured yet.
        /// </summary>
        Size printImageGetDefaultCropSize = Size.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Needed by XPO to load and create instances. Defaults for new objects are set in
        /// AfterConstruction, not here.
        /// </summary>
        public GadgetProduct(Session session)
            : base(session) {
        }

        #endregion

        #region "Designer properties"

        /// <summary>
        /// When true, the 2D previews scale the photo with UniformToFill and clip it with
        /// ImagePositionOpacityMask. When false they use Fill with no clip, and GetGiftPositionData
        /// returns null. The bag default is false, but AfterConstruction sets true on new objects.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_ApplyOpacityMask", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool ApplyOpacityMask {
            get {
                // Read from the custom property bag under the same key the setter writes. A
                // missing key yields false.
                return GetCustomPropertyValue<bool>("ApplyOpacityMask", false);
            }
            set {
                SetCustomPropertyValue<bool>("ApplyOpacityMask", value);
            }
        }

        public override bool DefaultCreativeLayoutForOnePhotoIsBorderless {
            get {
                return true;
            }
        }

        /// <summary>
        /// Name of an image in the repository images directory. Its solid area is matched to the
        /// hole to enlarge the photo area in the 2D and upsell previews. GetPageElement also uses
        /// it as an opacity mask on the page.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_ImageOpacityMask", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string ImageOpacityMask {
            get {
                return GetCustomPropertyValue<string>("ImageOpacityMask", null);
            }
            set {
                SetCustomPropertyValue<string>("ImageOpacityMask", value);
            }
        }

        /// <summary>
        /// Name of an image in the repository images directory. Its solid area gives the hole where
        /// the photo sits on the preview background. Its pixel size sets the preview canvas size,
        /// and it serves as the canvas opacity mask when ApplyOpacityMask is on.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_ImagePositionOpacityMask", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string ImagePositionOpacityMask {
            get {
                return GetCustomPropertyValue<string>("ImagePositionOpacityMask", null);
            }
            set {
                SetCustomPropertyValue<string>("ImagePositionOpacityMask", value);
            }
        }

        /// <summary>
        /// The getter never returns less than 1. A stored 0 (also the bag default) or a negative
        /// value reads as 1. It is not compared with MinNoOfAcceptedPhotos.
        /// </summary>
        [DomainField("S_Config_Products_MaxNoOfAcceptedPhotos", DomainFieldType.Integer)]
        [Exportable]
        [NonPersistent]
        public int MaxNoOfAcceptedPhotos {
            get {
                return Math.Max(1, GetCustomPropertyValue<int>("MaxNoOfAcceptedPhotos", 0));
            }
            set {
                SetCustomPropertyValue<int>("MaxNoOfAcceptedPhotos", value);
            }
        }

        /// <summary>
        /// Values below 1, including the bag default 0, read as 1. Together with
        /// MaxNoOfAcceptedPhotos it gives the photo range and the page range outside Creative mode.
        /// </summary>
        [DomainField("S_Config_Products_MinNoOfAcceptedPhotos", DomainFieldType.Integer)]
        [Exportable]
        [NonPersistent]
        public int MinNoOfAcceptedPhotos {
            get {
                return Math.Max(1, GetCustomPropertyValue<int>("MinNoOfAcceptedPhotos", 0));
            }
            set {
                SetCustomPropertyValue<int>("MinNoOfAcceptedPhotos", value);
            }
        }

        /// <summary>
        /// Defaults to Free. Horizontally and Vertically force the crop size orientation and the
        /// page aspect. Horizontally also selects short edge duplex flipping.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_Orientation", DomainFieldType.GadgetProductOrientation)]
        [Exportable]
        [NonPersistent]
        public GadgetProductOrientation Orientation {
            get {
                return GetCustomPropertyValue<GadgetProductOrientation>("Orientation", GadgetProductOrientation.Free);
            }
            set {
                SetCustomPropertyValue<GadgetProductOrientation>("Orientation", value);
            }
        }

        [DomainField("S_Config_Products_Gadget_PreviewImage", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string PreviewImage {
            get {
                return GetCustomPropertyValue<string>("PreviewImage", null);
            }
            set {
                SetCustomPropertyValue<string>("PreviewImage", value);
            }
        }

        /// <summary>
        /// Defaults to WithOne2DView when unset. Supports3DViews, GetCustomFields, validation, the
        /// gift position data and the preview builder all branch on this value.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_PreviewMode", DomainFieldType.GadgetProductPreviewMode)]
        [Exportable]
        [NonPersistent]
        public GadgetProductPreviewMode PreviewMode {
            get {
                return GetCustomPropertyValue<GadgetProductPreviewMode>("PreviewMode", GadgetProductPreviewMode.WithOne2DView);
            }
            set {
                SetCustomPropertyValue<GadgetProductPreviewMode>("PreviewMode", value);
                // Raised after the value is stored, because what the product presents (3D support,
                // editable fields, background) depends on the mode just set.
                OnPresentationChanged();
            }
        }

        [DomainField("S_Config_Products_Gadget_PreviewOverlay", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string PreviewOverlay {
            get {
                return GetCustomPropertyValue<string>("PreviewOverlay", null);
            }
            set {
                SetCustomPropertyValue<string>("PreviewOverlay", value);
            }
        }

        /// <summary>
        /// Print template image name. When it is set and the file exists, the template's hole
        /// drives crop, element and page sizes. PostCompose then lays the composed photo under this
        /// image.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_PrintImage", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string PrintImage {
            get {
                return GetCustomPropertyValue<string>("PrintImage", null);
            }
            set {
                SetCustomPropertyValue<string>("PrintImage", value);
            }
        }

        /// <summary>
        /// XAML file whose text must contain the placeholder %MYIMAGE%, replaced with a temporary
        /// image path at preview time. Validation requires it in Full3DModel mode.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_Viewport3DFile", DomainFieldType.XamlFile)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string Viewport3DFile {
            get {
                return GetCustomPropertyValue<string>("Viewport3DFile", null);
            }
            set {
                SetCustomPropertyValue<string>("Viewport3DFile", value);
            }
        }

        #endregion

        #region "Supports properties"

        public override bool Supports3DViews {
            get {
                // True only in WithStatic3DViews mode. Full3DModel uses its own viewport and does
                // not count here.
                return PreviewMode == GadgetProductPreviewMode.WithStatic3DViews;
            }
        }

        public override bool SupportsColors {
            get {
                return true;
            }
        }

        public override bool SupportsFrames {
            get {
                return true;
            }
        }

        public override bool SupportsGadgetProductPage {
            get {
                return false;
            }
        }

        public override bool SupportsGraphics {
            get {
                return false;
            }
        }

        public override bool SupportsDalvoVikDefaultLayouts {
            get {
                return false;
            }
        }

        public override bool SupportsPartialMatte {
            get {
                return false;
            }
        }

        public override bool SupportsSizes {
            get {
                return true;
            }
        }

        public override bool SupportsSortPages {
            get {
                return false;
            }
        }

        public override bool SupportsTexts {
            get {
                // Texts are offered in every design mode except Creative.
                return DesignMode != ProductDesignMode.Creative;
            }
        }

        public override bool UsePageSize {
            get {
                return true;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// XPO calls this only for newly created objects, not on load, so existing products keep
        /// their stored values. Setting PreviewMode here also raises OnPresentationChanged.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            PreviewMode = GadgetProductPreviewMode.WithOne2DView;
            ApplyOpacityMask = true;
        }

        /// <summary>
        /// Any non-empty PrintImage forces white borders, whether or not the file exists.
        /// </summary>
        public override bool AlwaysApplyWhiteBorders() {
            return PrintImage.HasContent();
        }

        /// <summary>
        /// Creative mode always allows the change. A template fixes the hole shape, so it blocks
        /// the change. Otherwise only the Free orientation allows it.
        /// </summary>
        public override bool CanChangeCropOrientation() {
            if (DesignMode == ProductDesignMode.Creative) return true;
            if (PrintImage.HasContent()) return false;
            return Orientation == GadgetProductOrientation.Free;
        }

        public override bool CanChangeFitOrFill() {
            return true;
        }

        public override string GetCustomFields() {
            string retVal = String.Empty;
            // WithStatic3DViews has no case, so in that mode the field list is the empty string.
            switch (PreviewMode) {
                case GadgetProductPreviewMode.WithOne2DView: {
                        retVal += "DesignMode,PreviewImage+ImagePositionOpacityMask,PreviewOverlay+PrintImage,ApplyOpacityMask+Orientation";
                        break;
                    }
                case GadgetProductPreviewMode.Full3DModel: {
                        retVal += "Viewport3DFile";
                        break;
                    }
            }
            return retVal;
        }

        /// <summary>
        /// Chooses the crop size in priority order: Creative mode returns the input unchanged, then
        /// the template hole (cached), then a size from the output channel. The channel size is
        /// finally forced to landscape or portrait by Orientation. A template result returns early
        /// and is never reoriented.
        /// </summary>
        public override Size GetDefaultCropSize(Size originalSize) {
            if (DesignMode == ProductDesignMode.Creative) return originalSize;
            // If the template name is set but the file is missing, the code falls through to the
            // channel based size instead of failing.
            if (PrintImage.HasContent()) {
                if (!printImageGetDefaultCropSize.IsEmpty) {
                    return printImageGetDefaultCropSize;
                }
                var file = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (file.Exists) {
                    var position = ImagingUtils.GetImagePositionInsideFrame(file.FullName, 255);
                    printImageGetDefaultCropSize = new Size(position.Width, position.Height);
                    return printImageGetDefaultCropSize;
                }
            }
            Size retVal;
            // A fixed channel gives its minimum size less the margins. Example: MinWidth 100,
            // MinHeight 150, margins 2 left, 2 right, 3 top, 3 bottom gives 96×144.
            if (!DefaultOutputProfileChannel.IsVariable) {
                double marginX = this.MarginLeft + this.MarginRight, marginY = this.MarginTop + this.MarginBottom;
                retVal = new Size(this.DefaultOutputProfileChannel.MinWidth - marginX,
                    this.DefaultOutputProfileChannel.MinHeight - marginY);
            } else {
                // A variable channel converts the original pixel size with the channel's X and Y
                // DPI, then bounds it through SizeUtils.GetVariableSize with the channel minimum
                // and maximum width and height.
                double calcWidth = originalSize.Width.ConvertPixelToPx(this.DefaultOutputProfileChannel.GetDpiX());
                double calcHeight = originalSize.Height.ConvertPixelToPx(this.DefaultOutputProfileChannel.GetDpiY());

                retVal = SizeUtils.GetVariableSize(new Size(calcWidth, calcHeight), this.DefaultOutputProfileChannel.MinHeight, this.DefaultOutputProfileChannel.MaxHeight, this.DefaultOutputProfileChannel.MinWidth, this.DefaultOutputProfileChannel.MaxWidth, 0.05, true);
            }
            // Example: 96×144 with Horizontally has width below height, so it is swapped to
            // 144×96. Free leaves the size as computed.
            if (Orientation == GadgetProductOrientation.Horizontally) {
                if (retVal.Width < retVal.Height) retVal = retVal.GetInvertedSize();
            } else if (Orientation == GadgetProductOrientation.Vertically) {
                if (retVal.Width > retVal.Height) retVal = retVal.GetInvertedSize();
            }
            return retVal;
        }

        /// <summary>
        /// Passes Size.Empty as the original size. In Creative mode that is also the result, and
        /// with an existing template the hole size is returned whatever the input.
        /// </summary>
        public override Size GetDiLandWebDefaultCropSize() {
            return GetDefaultCropSize(Size.Empty);
        }

        public override DuplexPrintingFlipMode GetDuplexPrintingFlipMode(OrderLine orderLine) {
            // Horizontally flips on the short edge. Free and Vertically both flip on the long
            // edge.
            if (Orientation == GadgetProductOrientation.Horizontally) {
                return DuplexPrintingFlipMode.OnShortEdge;
            }
            return DuplexPrintingFlipMode.OnLongEdge;
        }

        /// <summary>
        /// Same template hole measurement as GetDefaultCropSize, but it is recomputed on each call
        /// and not cached. With no usable template the result is Size.Empty.
        /// </summary>
        public override Size GetElementSize() {
            if (PrintImage.HasContent()) {
                var file = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (file.Exists) {
                    var position = ImagingUtils.GetImagePositionInsideFrame(file.FullName, 255);
                    return new Size(position.Width, position.Height);
                }
            }
            return Size.Empty;
        }

        public override FrameworkElement GetGadgetPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height) {
            // The page element itself is used as the fallback when PreviewMode matches none of the
            // three branches, and it is still wrapped in a Viewbox.
            FrameworkElement retVal = pageElement;
            bool shouldWrapInViewbox = true;
            if (PreviewMode == GadgetProductPreviewMode.WithOne2DView) {
                retVal = GetGadget2DPreviewElement(orderLine, pageElement, width, height);
            } else if (PreviewMode == GadgetProductPreviewMode.WithStatic3DViews) {
                retVal = GetGadget3DViewsPreviewElement(orderLine, pageElement, width, height);
            } else if (PreviewMode == GadgetProductPreviewMode.Full3DModel) {
                retVal = GetGadgetFull3DPreviewElement(orderLine, pageElement, width, height);
                // il controllo 3D gestisce specificatamente il ridimensionamento della pagina.
                // con il viewbox si perdono le interazioni dell'utente.
                shouldWrapInViewbox = false;
            }
            if (shouldWrapInViewbox) {
                // The Viewbox scales the built preview to the space it gets, which matters because
                // the 2D composites are sized in template pixels.
                return new Viewbox { Child = retVal };
            }
            return retVal;
        }

        /// <summary>
        /// Returns null unless every guard passes: not Creative, one 2D view mode, ApplyOpacityMask
        /// on, an image at the page position, and crop applied on that image. An image with a
        /// product frame goes to the frame's own data, unless PreviewImage is set, in which case
        /// the product yields nothing.
        /// </summary>
        public override GiftPositionData GetGiftPositionData(OrderLine orderLine, int page) {
            if (DesignMode == ProductDesignMode.Creative) return null;
            if (PreviewMode != GadgetProductPreviewMode.WithOne2DView) return null;
            if (!ApplyOpacityMask) return null;
            var image = orderLine.GetImageByPagePosition(page);
            if (image == null) return null;
            if (!image.ApplyCrop) return null;

            if (PreviewImage.HasContent() && image.ProductFrame != null) {
                // ignora prodotto.
                return null;
            }
            if (image.ProductFrame != null) {
                return GetProductFrameGiftPositionData(orderLine, page);
            } else {

                if (PreviewImage.IsNullOrEmpty()) {
                    return null;
                }
                // The background is the product PreviewImage by default. It is replaced by the
                // selected color's preview image when the order line has a color that has one.
                var file1 = DiLandRepository.Current.ImagesDirectory.GetChildFile(PreviewImage.OrDefault(""));
                if (orderLine.Color != null && orderLine.Color.PreviewImage != null) {
                    file1 = DiLandRepository.Current.ImagesDirectory.GetChildFile(orderLine.Color.PreviewImage.OrDefault(""));
                }
                var file2 = DiLandRepository.Current.ImagesDirectory.GetChildFile(ImagePositionOpacityMask.OrDefault(""));
                // Used when the position mask file does not exist, so callers still get a hole
                // rectangle, here at 0,0 with size 100×100.
                Rect holePositionBasedOnBackgroundImage = new Rect(0, 0, 100, 100);
                if (file2.Exists) {
                    // When the mask exists, the hole is the mask's solid area in its own pixel
                    // coordinates, the same space as the mask image passed below.
                    var sourceSize = ImagingUtils.GetSolidImagePositionInsideFrame(file2.FullName).ToRect();
                    holePositionBasedOnBackgroundImage = sourceSize;
                }

                return new GiftPositionData {
                    BackgroundImage = ImagingUtils.GetBitmapImageOrNull(file1.FullName, true),
                    ImageMaskImage = ImagingUtils.GetBitmapImageOrNull(file2.FullName, true),
                    OverlayImage = ImagingUtils.GetBitmapImageOrNull(DiLandRepository.Current.ImagesDirectory.GetChildFile(PreviewOverlay.OrDefault("")).FullName, true),
                    HolePositionBasedOnBackgroundImage = holePositionBasedOnBackgroundImage
                };
            } 
        }

        /// <summary>
        /// Delegates to the base helper that draws the production tolerance area inside the crop
        /// for the given channel.
        /// </summary>
        public override FrameworkElement GetInsideCropElement(Size parentElementSize, OutputProfileChannel channel) {
            return GetProductionToleranceInsideCropElement(parentElementSize, channel);
        }

        public override string GetPrintToolFields() {
            return "Name,DefaultOutputProfileChannel+Visible,ProductPaperTypes+Icon,ProductCode,BarcodeType+Ean,GS1DataMatrix240,PreviewImage+ImagePositionOpacityMask,PreviewOverlay+PrintImage,ApplyOpacityMask+Orientation";
        }

        public override IEnumerable<ProductCompositionAction> GetProductCompositionActions() {
            // Edit photo and change photo are always offered. Frame, size and color actions follow
            // only when HasFrames, HasSizes or HasColors is true.
            yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto", "EditPhoto", "ModifyPage");
            yield return new ProductCompositionAction("S_Views_EditViewPages_ChangePhoto", "ChangePhoto", "ChangeVis");
            if (HasFrames) {
                yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductFrame", "ChangeProductFrame", "Edge");
            }
            if (HasSizes) {
                yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductSize", "ChangeProductSize", "DimText");
            }
            if (HasColors) {
                yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductColor", "ChangeProductColor", "Color");
            }
        }

        /// <summary>
        /// Creative mode keeps the base rule. Otherwise the range comes from the two photo count
        /// properties, both of which are at least 1.
        /// </summary>
        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context) {
            if (DesignMode == ProductDesignMode.Creative) return base.GetRangeOfAcceptedPhotos(context);
            return new Range<int>(this.MinNoOfAcceptedPhotos, this.MaxNoOfAcceptedPhotos);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine() {
            // A Creative design is a single page. Otherwise the page count follows the accepted
            // photo range, one page per photo.
            if (DesignMode == ProductDesignMode.Creative) return new Range<int>(1, 1);
            return new Range<int>(this.MinNoOfAcceptedPhotos, this.MaxNoOfAcceptedPhotos);
        }

        public override FrameworkElement GetUpsellPreviewElement(FrameworkElement pageElement) {
            // With none of the three preview images named, the base upsell preview is used
            // unchanged.
            if (string.IsNullOrEmpty(this.PreviewImage) && string.IsNullOrEmpty(this.ImagePositionOpacityMask) && string.IsNullOrEmpty(this.PreviewOverlay)) {
                return base.GetUpsellPreviewElement(pageElement);
            }
            var grid = new Grid();
            FrameworkElement innerElement = pageElement;
            // Builds the same background, hole and overlay composite as GetGadget2DPreviewElement.
            // Here the raw page element is used without the ImageOpacityMask page mask, and no
            // color or size overlays are added.
            if (!string.IsNullOrEmpty(this.PreviewImage) && !string.IsNullOrEmpty(this.ImagePositionOpacityMask)) {
                var firstFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.PreviewImage);
                var secondFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.ImagePositionOpacityMask);
                if (firstFile.Exists && secondFile.Exists) {
                    var bitmap1 = ImagingUtils.GetBitmapImage(firstFile.FullName, true);
                    var bitmap2 = ImagingUtils.GetBitmapImage(secondFile.FullName, true);
                    // The canvas takes the position mask's pixel size, so the background image is
                    // stretched to the mask's coordinate space and the hole rectangle can be used
                    // as is.
                    var newCanvas = new Canvas { Width = bitmap2.PixelWidth, Height = bitmap2.PixelHeight };
                    grid.Width = newCanvas.Width;
                    grid.Height = newCanvas.Height;
                    var image = new System.Windows.Controls.Image { Source = bitmap1, Width = newCanvas.Width, Height = newCanvas.Height };
                    newCanvas.Children.Add(image);

                    // Hole rectangle, in mask pixels, where the photo will be placed.
                    var holeValue = ImagingUtils.GetSolidImagePositionInsideFrame(secondFile.FullName);
                    var sourceSize = holeValue.ToRect();

                    // When ImageOpacityMask exists, the hole is grown so that this mask's solid
                    // area, not its whole image, lines up with the hole.
                    if (!string.IsNullOrEmpty(ImageOpacityMask)) {
                        var maskFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.ImageOpacityMask);
                        if (maskFile.Exists) {
                            var realSize = ImagingUtils.GetSolidImagePositionInsideFrame(maskFile.FullName).ToRect();
                            var imageSize = ImagingUtils.GetImageSizeInPixel(maskFile.FullName);

                            var oldRect = new Rect(sourceSize.X, sourceSize.Y, sourceSize.Width, sourceSize.Height);

                            // Scales the whole mask image so its solid area fits the hole.
                            // Example: hole 200,100 size 400×300, mask image 1000×800, solid area
                            // 100,80 size 800×640. Width = 1000·400/800 = 500 and height =
                            // 800·300/640 = 375.
                            var oldWidth = imageSize.Width * oldRect.Width / realSize.Width;
                            var oldHeight = imageSize.Height * oldRect.Height / realSize.Height;

                            // Shifts the origin back by the solid area's offset at the new scale.
                            // Continuing the example, X = 200 − 100·500/1000 = 150 and Y = 100 −
                            // 80·375/800 = 62.5, giving 150,62.5 size 500×375.
                            var oldX = oldRect.X - ((realSize.X * oldWidth) / imageSize.Width);
                            var oldY = oldRect.Y - ((realSize.Y * oldHeight) / imageSize.Height);

                            sourceSize = new Rect(oldX, oldY, oldWidth, oldHeight);
                        }
                    }

                    // UniformToFill keeps the page's aspect ratio and crops the excess, while Fill
                    // stretches it to the hole. The choice also decides below whether the opacity
                    // mask is applied.
                    var stretch = this.ApplyOpacityMask ? System.Windows.Media.Stretch.UniformToFill : System.Windows.Media.Stretch.Fill;
                    var visual = new VisualBrush(innerElement) { Stretch = stretch };
                    var subGrid = new Grid {
                        Background = visual,
                        Width = sourceSize.Width,
                        Height = sourceSize.Height
                    };

                    var canvas = new Canvas {
                        Background = Brushes.Transparent,
                        Width = newCanvas.Width,
                        Height = newCanvas.Height
                    };
                    canvas.Children.Add(subGrid);
                    // The photo grid sits at the hole's top left corner inside a transparent
                    // canvas the size of the whole background.
                    Canvas.SetLeft(subGrid, sourceSize.X);
                    Canvas.SetTop(subGrid, sourceSize.Y);

                    // Only with ApplyOpacityMask does the position mask image clip the photo
                    // canvas. With Fill the photo is shown as a plain rectangle.
                    if (stretch == System.Windows.Media.Stretch.UniformToFill) {
                        canvas.OpacityMask = new ImageBrush() { ImageSource = bitmap2 };
                    }

                    newCanvas.Children.Add(canvas);

                    grid.Children.Add(newCanvas);
                }
            }
            // When either file is missing or unnamed, nothing was added, so the bare page element
            // is shown instead.
            if (grid.Children.Count == 0) {
                grid.Children.Add(innerElement);
            }

            // The overlay is added last so it draws above everything and takes the grid's size.
            // That size is unset when no composite was built.
            if (!string.IsNullOrEmpty(this.PreviewOverlay)) {
                var overlayfile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.PreviewOverlay);
                if (overlayfile.Exists) {
                    var overlayImage = ImagingUtils.GetBitmapImage(overlayfile.FullName, true);
                    var image = new System.Windows.Controls.Image { Source = overlayImage, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch, Width = grid.Width, Height = grid.Height };
                    grid.Children.Add(image);
                }
            }

            return grid;
        }

        /// <summary>
        /// With a print template, the template's hole where PostCompose centres the template on
        /// the channel's page.
        /// </summary>
        public override Rect GetPostComposePrintRect() {
            // The template file is resolved before the checks, so an empty name still yields a
            // file object whose Exists is then tested.
            var channel = DefaultOutputProfileChannel;
            var file1 = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage.OrDefault(""));
            if (channel == null || !PrintImage.HasContent() || !file1.Exists) {
                return base.GetPostComposePrintRect();
            }
            var file1Size = ImagingUtils.GetImageSizeInPixel(file1.FullName);
            // The channel's maximum pixel size is adjusted using the template's size, the same
            // page PostCompose creates.
            Size maxImgSize = new Size(channel.MaxWidthInPixels, channel.MaxHeightInPixels).GetAdjustedSize(file1Size);
            var hole = ImagingUtils.GetImagePositionInsideFrame(file1.FullName, 255).ToRect();
            // The offset uses the same integer halving as PostCompose so both place the template
            // identically. Example: adjusted size 1200×1000 and template 1000×800 shift the hole
            // by 100,100.
            hole.Offset(Convert.ToInt32(maxImgSize.Width / 2 - (int)file1Size.Width / 2), Convert.ToInt32(maxImgSize.Height / 2 - (int)file1Size.Height / 2));
            return hole;
        }

        public override void PostCompose(OrderLine orderLine, FileInfoEx file) {
            // The base composition runs first, so file already holds the composed page when it is
            // reopened below.
            base.PostCompose(orderLine, file);
            if (PrintImage.HasContent()) {
                var channel = orderLine.OutputProfileChannel;
                // Unlike GetPostComposePrintRect, this uses the order line's channel, not
                // DefaultOutputProfileChannel.
                Size maxImgSize = new Size(
                    channel.MaxWidthInPixels,
                    channel.MaxHeightInPixels);
                var file1 = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (file1.Exists) {
                    var file1Size = ImagingUtils.GetImageSizeInPixel(file1.FullName);
                    maxImgSize = maxImgSize.GetAdjustedSize(file1Size);
                    var position = ImagingUtils.GetImagePositionInsideFrame(file1.FullName, 255);
                    // First pass: a 24 bit canvas the size of the template, cleared to black, with
                    // the composed page drawn into the hole and the template drawn over it.
                    using (Bitmap outputImage = new Bitmap((int)file1Size.Width, (int)file1Size.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb)) {
                        using (Graphics g = Graphics.FromImage(outputImage)) {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            g.Clear(System.Drawing.Color.Black);

                            // The composed image is loaded from the same path that is saved later.
                            // GDI+ keeps a file loaded by Image.FromFile locked until disposal, so
                            // this using must close before Save.
                            using (System.Drawing.Image img = System.Drawing.Image.FromFile(file.FullName)) {
                                // The drawing area comes from the hole and the composed image size
                                // through GetOuterRect. Inflate then adds 5 pixels on every side,
                                // 10 in total per axis, so the photo reaches under the template's
                                // edge around the hole.
                                var area = position.ToRect().GetOuterRect(new Size(img.Width, img.Height));
                                area.Inflate(5, 5);
                                g.DrawImage(img, new Rectangle((int)area.X, (int)area.Y, (int)area.Width, (int)area.Height));
                            }
                            // Drawn second at its native size from 0,0, so the template lies above
                            // the photo.
                            using (System.Drawing.Image img = System.Drawing.Image.FromFile(file1.FullName)) {
                                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height));
                            }

                            // Second pass: a white page of the adjusted channel size, with a black
                            // rectangle behind the centred template composite.
                            using (Bitmap outputImage2 = new Bitmap((int)maxImgSize.Width, (int)maxImgSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb)) {
                                using (Graphics g2 = Graphics.FromImage(outputImage2)) {
                                    // Centres the first pass image. Example: page 1200×1000 and
                                    // composite 1000×800 give the rectangle 100,100 size 1000×800.
                                    var rect = new Rectangle(Convert.ToInt32(maxImgSize.Width / 2 - outputImage.Width / 2), Convert.ToInt32((maxImgSize.Height / 2) - (outputImage.Height / 2)), outputImage.Width, outputImage.Height);

                                    g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    g2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    g2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                    g2.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    g2.Clear(System.Drawing.Color.White);
                                    g2.FillRectangle(System.Drawing.Brushes.Black, rect);
                                    g2.DrawImage(outputImage, rect);
                                }
                                // Overwrites the composed file with the final page. The template
                                // image is only read.
                                outputImage2.Save(file.FullName);
                            }
                        }
                    }
                }
            }
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine) {
            // Background shows only in one 2D view mode, the mode whose preview draws its own
            // background image.
            return PreviewMode == GadgetProductPreviewMode.WithOne2DView;
        }

        protected override void AddValidationErrors(Action<string> add) {
            base.AddValidationErrors(add);

            // WithOne2DView needs no extra check. Static 3D views need at least one entry in
            // Product3DViews, and Full3DModel needs a Viewport3DFile name. Neither check looks at
            // whether the file exists.
            switch (PreviewMode) {
                case GadgetProductPreviewMode.WithOne2DView: {
                        break;
                    }
                case GadgetProductPreviewMode.WithStatic3DViews: {
                        if (this.Product3DViews.Count == 0) {
                            add("Bisogna specificare almeno una vista 3D.");
                        }
                        break;
                    }
                case GadgetProductPreviewMode.Full3DModel: {

                        if (string.IsNullOrEmpty(this.Viewport3DFile)) {
                            add("Il modello 3D è obbligatorio.");
                        }
                        break;
                    }
            }

        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root) {
            // New products of this type are filed under the special Gadgets category, created
            // under the given root if it is missing.
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Gadgets);
        }

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null) {
            // An existing template gives its hole size in template pixels. Otherwise the page has
            // a 3:2 ratio, or 2:3 when Vertically, adjusted against the default channel's maximum
            // size.
            if (PrintImage.HasContent()) {
                var file = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (file.Exists) {
                    var position = ImagingUtils.GetImagePositionInsideFrame(file.FullName, 255);
                    return new Size(position.Width, position.Height);
                }
            }
            var size = new Size(3, 2);
            if (Orientation == GadgetProductOrientation.Vertically) {
                size = new Size(2, 3);
            }
            var maxSize = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
            return maxSize.GetAdjustedSize(size);
        }

        protected override string GetDalvoVikWizardName() {
            // Only Creative mode names a wizard. Every other mode returns null.
            switch (DesignMode) {
                case ProductDesignMode.Creative: {
                        return "GiftWizard";
                    }
                default: {
                        return null;
                    }
            }
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step) {
            // The same pages view is returned for every step.
            return new GadgetPagesView();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stretches the option's preview image over the whole canvas. A null option, an empty
        /// image name or a missing file adds nothing.
        /// </summary>
        private void AddProductOptionOverlay(Canvas canvas, ProductOption option) {
            if (option != null && !string.IsNullOrEmpty(option.PreviewImage)) {
                var file = DiLandRepository.Current.ImagesDirectory.GetChildFile(option.PreviewImage);
                if (file.Exists) {
                    var bitmap = ImagingUtils.GetBitmapImage(file.FullName, true);

                    var image = new System.Windows.Controls.Image { Source = bitmap, Width = canvas.Width, Height = canvas.Height };
                    canvas.Children.Add(image);
                }
            }
        }

        private FrameworkElement GetGadget2DPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height) {
            // Only the first order line image is checked. When its frame supports previews, the
            // frame builds the whole preview and the code below is skipped.
            var image = orderLine.Images.FirstOrDefault();
            if (image != null && image.ProductFrame != null && image.ProductFrame.SupportsPreviewFrame) {
                // The image source is requested at 1000×1000 and disposed when GetPreviewUIElement
                // returns.
                using (var imageSource = image.GetImageSourceAsImage(false, new Size(1000, 1000))) {
                    var bitmapSource = imageSource.BitmapSource;
                    return image.ProductFrame.GetPreviewUIElement(orderLine.Product, orderLine.OutputProfileChannel, bitmapSource, new Size(width, height), image.ApplyCrop);
                }
            } else {
                var grid = new Grid();
                // The page may first be clipped by ImageOpacityMask, unlike the upsell preview,
                // which uses the raw page element.
                var innerElement = GetPageElement(orderLine, pageElement, width, height);
                if (!string.IsNullOrEmpty(this.PreviewImage) && !string.IsNullOrEmpty(this.ImagePositionOpacityMask)) {
                    var firstFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.PreviewImage);
                    var secondFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.ImagePositionOpacityMask);
                    if (firstFile.Exists && secondFile.Exists) {
                        var bitmap1 = ImagingUtils.GetBitmapImage(firstFile.FullName, true);
                        var bitmap2 = ImagingUtils.GetBitmapImage(secondFile.FullName, true);
                        var newCanvas = new Canvas { Width = bitmap2.PixelWidth, Height = bitmap2.PixelHeight };
                        grid.Width = newCanvas.Width;
                        grid.Height = newCanvas.Height;
                        var imageControl = new System.Windows.Controls.Image { Source = bitmap1, Width = newCanvas.Width, Height = newCanvas.Height };
                        newCanvas.Children.Add(imageControl);

                        // Color and then size option images are stacked above the background and
                        // below the photo canvas added later.
                        AddProductOptionOverlay(newCanvas, orderLine.Color);
                        AddProductOptionOverlay(newCanvas, orderLine.Size);

                        // The rest mirrors GetUpsellPreviewElement: the hole from the position
                        // mask, enlarged to the ImageOpacityMask solid area, then filled with the
                        // page and optionally masked.
                        var holeValue = ImagingUtils.GetSolidImagePositionInsideFrame(secondFile.FullName);
                        var sourceSize = holeValue.ToRect();

                        if (!string.IsNullOrEmpty(ImageOpacityMask)) {
                            var maskFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(ImageOpacityMask);
                            if (maskFile.Exists) {
                                var realSize = ImagingUtils.GetSolidImagePositionInsideFrame(maskFile.FullName).ToRect();
                                var imageSize = ImagingUtils.GetImageSizeInPixel(maskFile.FullName);

                                var oldRect = new Rect(sourceSize.X, sourceSize.Y, sourceSize.Width, sourceSize.Height);

                                var oldWidth = imageSize.Width * oldRect.Width / realSize.Width;
                                var oldHeight = imageSize.Height * oldRect.Height / realSize.Height;

                                var oldX = oldRect.X - ((realSize.X * oldWidth) / imageSize.Width);
                                var oldY = oldRect.Y - ((realSize.Y * oldHeight) / imageSize.Height);

                                sourceSize = new Rect(oldX, oldY, oldWidth, oldHeight);
                            }
                        }

                        var stretch = this.ApplyOpacityMask ? System.Windows.Media.Stretch.UniformToFill : System.Windows.Media.Stretch.Fill;
                        var visual = new VisualBrush(innerElement) { Stretch = stretch };
                        var subGrid = new Grid {
                            Background = visual,
                            Width = sourceSize.Width,
                            Height = sourceSize.Height
                        };

                        var canvas = new Canvas {
                            Background = Brushes.Transparent,
                            Width = newCanvas.Width,
                            Height = newCanvas.Height
                        };
                        canvas.Children.Add(subGrid);
                        Canvas.SetLeft(subGrid, sourceSize.X);
                        Canvas.SetTop(subGrid, sourceSize.Y);

                        if (stretch == System.Windows.Media.Stretch.UniformToFill) {
                            canvas.OpacityMask = new ImageBrush() { ImageSource = bitmap2 };
                        }

                        newCanvas.Children.Add(canvas);

                        grid.Children.Add(newCanvas);
                    }
                }
                if (grid.Children.Count == 0) {
                    grid.Children.Add(innerElement);
                }

                if (!string.IsNullOrEmpty(this.PreviewOverlay)) {
                    var file = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.PreviewOverlay);
                    if (file.Exists) {
                        var overlayImage = ImagingUtils.GetBitmapImage(file.FullName, true);
                        var overlayImageControl = new System.Windows.Controls.Image {
                            Source = overlayImage,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                            Width = grid.Width,
                            Height = grid.Height
                        };
                        grid.Children.Add(overlayImageControl);
                    }
                }

                return grid;
            }
        }

        private FrameworkElement GetGadget3DViewsPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height) {
            // Views are passed in ascending Position order, whatever order the collection holds.
            return new Gadget3DPreviewControl(pageElement, Product3DViews.OrderBy(x => x.Position).ToList());
        }

        private FrameworkElement GetGadgetFull3DPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height) {
            // The page is rendered to a temporary file because the viewport XAML can only refer to
            // the texture by a path string.
            var temporaryContext = new TemporaryContext();
            var imageSource = temporaryContext.GetFile().FullName;

            var grid = new Grid {
                Width = pageElement.Width,
                Height = pageElement.Height,
                Background = new VisualBrush(pageElement)
            };
            // Rendered via SaveToFile with arguments 100 and 100 and quality 90, after a grid
            // painted with a VisualBrush of the page sets the size.
            grid.SaveToFile(100, 100, imageSource, quality: 90);

            var file2 = DiLandRepository.Current.ImagesDirectory.GetChildFile(Viewport3DFile);
            var xaml = File.ReadAllText(file2.FullName);
            // Every %MYIMAGE% in the file text becomes the temporary image path before parsing.
            // The cast fails with InvalidCastException when the XAML root is not a Viewport3D.
            xaml = xaml.Replace("%MYIMAGE%", imageSource);

            var viewport = (Viewport3D)XamlReader.Parse(xaml);
            
            // Sized to the requested preview size. This result is not wrapped in a Viewbox by
            // GetGadgetPreviewElement.
            viewport.Width = width;
            viewport.Height = height;
            return new Full3DModelPreviewControl(viewport);
        }
        /// <summary>
        /// Ottiene il controllo per la pagina.
        /// </summary>
        private FrameworkElement GetPageElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height) {
            // With an existing ImageOpacityMask, the page is drawn UniformToFill on a canvas the
            // mask's pixel size and clipped by the mask stretched with Fill. Otherwise the page
            // element is returned unchanged.
            if (!string.IsNullOrEmpty(this.ImageOpacityMask)) {
                var maskFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(this.ImageOpacityMask);
                if (maskFile.Exists) {
                    var maskImage = ImagingUtils.GetBitmapImage(maskFile.FullName, true);
                    var canvas = new Canvas { Width = maskImage.PixelWidth, Height = maskImage.PixelHeight };

                    var stretch = System.Windows.Media.Stretch.UniformToFill;
                    var visual = new VisualBrush(pageElement) { Stretch = stretch };
                    var grid = new Grid {
                        Background = visual,
                        Width = canvas.Width,
                        Height = canvas.Height
                    };

                    var subcanvas = new Canvas {
                        Background = Brushes.Transparent,
                        Width = canvas.Width,
                        Height = canvas.Height
                    };
                    subcanvas.Children.Add(grid);
                    Canvas.SetLeft(grid, 0);
                    Canvas.SetTop(grid, 0);

                    subcanvas.OpacityMask = new ImageBrush() {
                        ImageSource = maskImage,
                        Stretch = System.Windows.Media.Stretch.Fill
                    };

                    canvas.Children.Add(subcanvas);

                    return canvas;
                }
            }
            return pageElement;
        }

        #endregion
    }
}
