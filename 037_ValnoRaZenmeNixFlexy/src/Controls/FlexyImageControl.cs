/*
 * Shows one referenced picture inside a templated canvas on a page, sized by a Scale factor and
 * shifted by pixel offsets, with an optional decorator that adds an opacity mask and a foreground
 * over it. OnApplyTemplate picks up the template parts and calls ApplyImage. ApplyImage either
 * queues the load on the page (EnqueueReloadImage) or calls ReloadImage directly. Both fill
 * cachedBitmapSource under reloadImageSyncObject, and ReloadImage then sizes the Image through
 * GetScaledImageRect and writes the translate offsets. Offsets are kept as percentages of the
 * image size, and int.MinValue in them means "centre on the next reload". Cropping is the sequence
 * BeginCropImage, repeated DoCropImage calls, then CompleteCropImage, and the two DoDrop overloads
 * move, swap or decorate pictures and then save to the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Utils.MeasureUtils;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    /// <summary>
    /// <strong>FlexyImageControl</strong> class represents a control which contains a <strong>FlexyImage</strong> object.
    /// It is used for drawing images on a <strong>FlexyPageControl</strong>. The image may be a photo object, a frame object or a 
    /// background image.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The main content of this object is a referenced image (see the ValnoRa.ZenmeNix.Flexy/FlexyImage.cs/ImageRef).
    /// It also might contain a <strong>FlexImageDecorator</strong> object. The <strong>FlexyImageDecorator</strong> object
    /// is used for selecting a fore and background image on a <strong>FlexyImageControl</strong> object. This mean that the 
    /// surface of the control will bi splited into two parts: propper image content and area filled with a image of the decorator.
    /// An example might be a photolayout with photo display area which can be changed by the decorator.
    /// </para>
    /// <para>
    /// The main purpose of this class is to keep a down-scaled image content, which can transform itself during image operations
    /// (pan, rotate, fore and back image selection etc.).
    /// </para>
    /// </remarks>
    public class FlexyImageControl : FlexyPageItemControl
    {
        /// <summary>
        /// Background brush of the image area; it starts transparent and ReloadImage sets it on
        /// every reload.
        /// </summary>
        public static readonly DependencyProperty ImageBackgroundProperty =
            DependencyProperty.Register("ImageBackground", typeof(Brush), typeof(FlexyImageControl), new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Border thickness in page units. ReloadBorders scales each side by the rendered-to-page
        /// width ratio and writes the result to BorderThickness, so 4 on a 1000-wide page rendered
        /// 500 wide becomes 2.
        /// </summary>
        public static readonly DependencyProperty ImageBorderThicknessProperty =
            DependencyProperty.Register("ImageBorderThickness", typeof(Thickness), typeof(FlexyImageControl), new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Opacity mask over the picture; ReloadImage sets it from the decorator, BeginCropImage
        /// clears it and CompleteCropImage restores the saved value.
        /// </summary>
        public static readonly DependencyProperty ImageMaskProperty =
            DependencyProperty.Register("ImageMask", typeof(Brush), typeof(FlexyImageControl), new PropertyMetadata(null));

        /// <summary>
        /// Scale sets the size of the image.
        /// Default scale of a FlexyImageControl object is a fit and center of an image inside a control.
        /// The scale range is from 0.2 to 3, for a background from 1 to 3.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(FlexyImageControl), new PropertyMetadata(1d));

        /// <summary>
        /// Horizontal translation of the Image inside the canvas in control units; UpdateOffset
        /// copies it into the TranslateTransform, and negative values move the picture's left edge
        /// outside the control.
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty =
            DependencyProperty.Register("XOffset", typeof(double), typeof(FlexyImageControl), new PropertyMetadata((double)0));

        /// <summary>
        /// Vertical counterpart of XOffset, applied the same way by UpdateOffset.
        /// </summary>
        public static readonly DependencyProperty YOffsetProperty =
            DependencyProperty.Register("YOffset", typeof(double), typeof(FlexyImageControl), new PropertyMetadata((double)0));

        /// <summary>
        /// Cache for keep current decorators.
        /// </summary>
        private static Dictionary<string, FlexyImageDecorator> cachedDecorators = new Dictionary<string, FlexyImageDecorator>();

        /// <summary>
        /// Target DPI for full-size loads; ReloadImage uses it to turn Width and Height into a
        /// pixel size, and a zero dpiX marks the control as a preview.
        /// </summary>
        private readonly int dpiX;
        private readonly int dpiY;
        /// <summary>
        /// True when dpiX is 0; previews ask the image provider for a fixed 700x700 bitmap instead
        /// of a DPI-based size.
        /// </summary>
        private readonly bool isPreview;
        /// <summary>
        /// Guards cachedBitmapSource and cachedImageRefId, which the page's queued operation,
        /// ReloadImage and ReleaseResources all read or write.
        /// </summary>
        private readonly object reloadImageSyncObject = new object();
        /// <summary>
        /// When set, ReloadBorders takes its width instead of the page control's ActualWidth to
        /// work out the border and shadow scale.
        /// </summary>
        private readonly Size? renderSize;
        /// <summary>
        /// Last loaded bitmap; ReloadImage reuses it while cachedImageRefId equals ImageRefId, and
        /// Rotate blanks cachedImageRefId so the next ReloadImage fetches a new one.
        /// </summary>
        private BitmapSource cachedBitmapSource;
        /// <summary>
        /// Id of the decorator whose mask and foreground were last applied; ReloadImage compares it
        /// with DecoratorRefId so they are set again only after a change.
        /// </summary>
        private string cachedDecoratorRefId;
        private string cachedImageRefId;
        private Canvas canvas;
        private FlexyImageDecorator decorator;
        private Border decoratorForeground;
        /// <summary>
        /// Control size scaled by the model's FullLayoutRelativeWidth/Height, computed once in
        /// OnApplyTemplate; UpdateUniformImageSize fits into this larger box when the page uses
        /// auto layout.
        /// </summary>
        private double fullLayoutHeight;
        private double fullLayoutWidth;
        private Image image;
        private Border imageBorder;
        /// <summary>
        /// Set on left button down and cleared when the mouse leaves; OnMouseMove does nothing
        /// while it is false.
        /// </summary>
        private bool isDown;
        /// <summary>
        /// Offsets captured by BeginCropImage; DoCropImage adds the total drag change to these, so
        /// its arguments are measured from the start of the crop, not from the last move.
        /// </summary>
        private double startOffsetX;
        private double startOffsetY;
        private Point startPoint;
        /// <summary>
        /// Effect, mask and z-index saved by BeginCropImage and put back by CompleteCropImage.
        /// </summary>
        private Effect tmpBitmapEffect;
        private Brush tmpImageMask;
        private int tmpZIndex;
        /// <summary>
        /// Template grid that ReloadImage shows when there is no picture and collapses when one is
        /// loaded.
        /// </summary>
        private Grid touchGrid;

        /// <summary>
        /// Page model item this control edits; the constructor reads its initial values, and its
        /// parent composition supplies the image provider, decorators and change tracking.
        /// </summary>
        private readonly FlexyImage fImage;

        /// <summary>
        /// Reference to the displayed picture (id, source kind, rotation angle and commands);
        /// ApplyImage, CopyFrom and the RemoveFromSource callback replace it.
        /// </summary>
        public FlexyImageRef ImageRef = new FlexyImageRef(FlexyImageSource.Image);

        /// <summary>
        /// Copies the model's placement, scale, border, shadow and decorator id into the control.
        /// No bitmap is loaded here; that first happens when OnApplyTemplate calls ApplyImage.
        /// </summary>
        public FlexyImageControl(FlexyImage fImage, Size? renderSize = null, int dpiX = 0, int dpiY = 0)
            : base(fImage)
        {
            DefaultStyleKey = typeof(FlexyImageControl);
            this.fImage = fImage;
            ImageRef = fImage.GetFlexyImageRef();

            // Resizing after the first layout recentres and reloads the picture through
            // WhenSizeChanged.
            SizeChanged += WhenSizeChanged;

            AllowDrop = true;
            XOffsetInPerc = fImage.XOffsetInPerc;
            YOffsetInPerc = fImage.YOffsetInPerc;
            Scale = fImage.Scale;
            BorderBrush = fImage.BorderBrush;
            DecoratorRefId = fImage.DecoratorRefId;
            ShadowDepth = fImage.ShadowDepth;
            ImageBorderThickness = fImage.BorderThickness;
            this.renderSize = renderSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            // Preview mode depends only on dpiX, so the default arguments give a 700x700 preview
            // load.
            isPreview = dpiX == 0;
        }

        /// <summary>
        /// Resizing is allowed without a decorator, or when the decorator lets its default
        /// proportion change.
        /// </summary>
        public override bool CanRezize
        {
            get
            {
                return decorator == null || decorator.CanChangeDefaultProportion();
            }
        }

        public string DecoratorRefId { get; set; }

        public Brush ImageBackground
        {
            get { return (Brush) GetValue(ImageBackgroundProperty); }
            set { SetValue(ImageBackgroundProperty, value); }
        }

        public Thickness ImageBorderThickness
        {
            get { return (Thickness) GetValue(ImageBorderThicknessProperty); }
            set { SetValue(ImageBorderThicknessProperty, value); }
        } 

        public Brush ImageMask
        {
            get { return (Brush) GetValue(ImageMaskProperty); }
            set { SetValue(ImageMaskProperty, value); }
        }

        public string ImageRefId
        {
            get { return ImageRef.ImageRefId; }
        }

        public FlexyImageSource ImageSource
        {
            get { return ImageRef.ImageSource; }
        }

        public double Scale
        {
            get { return (double) GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public double XOffset
        {
            get { return (double) GetValue(XOffsetProperty); }
            set { SetValue(XOffsetProperty, value); }
        }

        public double XOffsetInPerc { get; set; }

        public double YOffset
        {
            get { return (double) GetValue(YOffsetProperty); }
            set { SetValue(YOffsetProperty, value); }
        }

        public double YOffsetInPerc { get; set; }

        /// <summary>
        /// False only for a background item; GetScaleRange uses it to choose between the 0.2 and
        /// 1.0 lower scale limits.
        /// </summary>
        private bool AllowsWhiteMargins
        {
            get
            {
                if (IsBackground) return false;

                return true;
            }
        }

        /// <summary>
        /// Accepts a FlexyDataObject carrying a photo ("fImage"), a decorator ("fDecorator") or
        /// another FlexyImageControl ("fControl"), and refuses a drop whose source element is this
        /// control. The background check is left to DoDrop.
        /// </summary>
        public override bool AcceptDrag(DropData data)
        {
            if (this == data.SourceElement)
                return false;
            if (data == null || data.Data == null)
                return false;
            if (!(data.Data is FlexyDataObject))
                return false;

            var dataObject = data.Data as FlexyDataObject;
            // * photo
            if (dataObject.Format == "fImage")
                return true;

            // * decorator
            if (dataObject.Format == "fDecorator")
                return true;

            // * it can be another FlexyImageControl
            if (dataObject.Format == "fControl")
            {
                // The fControl format is expected to carry a FlexyControlDataObjectInfo whose
                // Control is read here.
                var info = dataObject.DataInfo as FlexyControlDataObjectInfo;
                if (info.Control is FlexyImageControl)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks the decorator up in the shared cache and returns false when the id is empty or
        /// nothing is found, leaving the decorator field null in that case. On success it records
        /// the id, fits the control to the decorator's required size, clears the border, reloads
        /// and selects the control.
        /// </summary>
        public bool ApplyDecorator(string decoratorRefId)
        {
            decorator = GetDecoratorFromCacheOrNew(decoratorRefId);

            if (decorator != null)
            {
                DecoratorRefId = decoratorRefId;

                var requiredSize = decorator.GetRequiredControlSize();
                // An empty required size means the decorator imposes no proportion, so position
                // and size stay as they are.
                if (!requiredSize.IsEmpty)
                {
                    // * porzadny prostakat
                    var rect = new Rect(
                        (double) Canvas.GetLeft(this),
                        (double) Canvas.GetTop(this),
                        Width,
                        Height);
                    // The rectangle computed from the current placement and the required size
                    // replaces the control's left, top, width and height.
                    var innerRect = SizeUtils.GetInnerRect(rect, requiredSize);
                    Canvas.SetLeft(this, innerRect.Left);
                    Canvas.SetTop(this, innerRect.Top);
                    Width = innerRect.Width;
                    Height = innerRect.Height;
                }

                // Cleared before ReloadImage so that ReloadBorders scales a zero border.
                ImageBorderThickness = new Thickness(0);
                ReloadImage();

                // Selecting the control on its page refreshes the page selection after the
                // decorator changed the control's geometry.
                OnPageControl(x =>
                {
                    x.Select(this);
                });

                return true;
            }
            return false;
        }

        /// <summary>
        /// A null model or one without an image id leaves an empty reference of kind Image, which
        /// ReloadImage shows as the touch grid.
        /// </summary>
        public void ApplyImage(FlexyImage fImage)
        {
            if (fImage != null && !string.IsNullOrEmpty(fImage.ImageRefId))
            {
                ImageRef = fImage.GetFlexyImageRef();
            }
            else
            {
                ImageRef = new FlexyImageRef(FlexyImageSource.Image);                
            }
            
            // EnqueueReloadImage only acts through the page control, so a control not yet inside a
            // page loads synchronously instead.
            var page = WindowsUtils.FindAncestor<FlexyPageControl>(this);
            if (page != null)     // the application above is ready
                EnqueueReloadImage();
            else
                ReloadImage();
        }

        /// <summary>
        /// Starts a crop and must come before DoCropImage and CompleteCropImage. It turns off
        /// canvas clipping and raises the control to MaxZIndexValue so the whole picture shows
        /// above its neighbours. It also hides the mask, border and shadow and half-fades the
        /// decorator foreground.
        /// </summary>
        public void BeginCropImage()
        {
            startOffsetX = XOffset;
            startOffsetY = YOffset;

            // * place the clipping off
            canvas.SetToBounds(false);
            tmpZIndex = Canvas.GetZIndex(this);
            Canvas.SetZIndex(this, MaxZIndexValue);
            tmpImageMask = ImageMask;
            ImageMask = null;
            if (decoratorForeground != null) decoratorForeground.Opacity = 0.5;
            imageBorder.Visibility = Visibility.Collapsed;
            tmpBitmapEffect = Effect;
            Effect = null;

            OnPageControl(page =>
            {
                page.ShowImageCropBackgroundOpacity();
            });
        }

        /// <summary>
        /// Does nothing while the Image has no source, because GetFlexyDataObject then returns
        /// null.
        /// </summary>
        public void BeginDragDrop()
        {
            var dataObject = GetFlexyDataObject();
            if (dataObject != null)
            {
                dataObject.Format = "fImage";
                DropManager.DoDragDrop(dataObject);
            }
        }

        /// <summary>
        /// Offset as a percentage of the displayed image width: XOffset -50 on a 400-wide image
        /// gives -12.5. With no Image part it returns int.MinValue, which ReloadImage reads as
        /// "centre".
        /// </summary>
        public double CalcXOffsetInPerc()
        {
            if (image == null)
                return int.MinValue; // * empty value

            return XOffset*100/image.Width;
        }

        /// <summary>
        /// Same as CalcXOffsetInPerc for the vertical axis, relative to the displayed image height.
        /// </summary>
        public double CalcYOffsetInPerc()
        {
            if (image == null)
                return int.MinValue; // * empty value

            return YOffset*100/image.Height;
        }

        public override bool CanEdit()
        {
            return true;
        }

        /// <summary>
        /// Each step is diff/10, so the zoom commands move Scale by 0.1, clamped to GetScaleRange:
        /// 2.95 + 0.1 gives 3.05, which is cut to 3.0. The offsets are reset to centre.
        /// GetScaledImageRect reads cachedBitmapSource, so a bitmap must already be loaded.
        /// </summary>
        public void ChangeScale(double diff)
        {
            var scale = Scale + diff/10;
            var scaleRange = GetScaleRange();
            var minValue = scaleRange.Minimum;
            var maxValue = scaleRange.Maximum;

            if (scale < minValue)
                scale = minValue;
            if (scale > maxValue)
                scale = maxValue;

            // The rectangle is computed from the clamped value before Scale is stored, so both use
            // the same number.
            Rect frameRect = GetScaledImageRect(scale);

            Scale = scale;
            XOffsetInPerc = int.MinValue;
            YOffsetInPerc = int.MinValue;

            image.Width = frameRect.Width;
            image.Height = frameRect.Height;

            // ReloadImage recomputes the size from Scale and applies the centred offsets.
            ReloadImage();
        }

        /// <summary>
        /// Reverses BeginCropImage with the values it saved; called without a prior BeginCropImage,
        /// the saved fields still hold their defaults (z-index 0, no mask, no effect).
        /// </summary>
        public void CompleteCropImage()
        {
            // * restore the bounds clipping
            OnPageControl(page =>
            {
                page.HideImageCropBackgroundOpacity();
            });
            canvas.SetToBounds(true);
            Canvas.SetZIndex(this, tmpZIndex);
            ImageMask = tmpImageMask;
            if (decoratorForeground != null) decoratorForeground.Opacity = 1;
            imageBorder.Visibility = Visibility.Visible;
            // Puts back the shadow effect that BeginCropImage saved.
            Effect = tmpBitmapEffect;
        }

        /// <summary>
        /// Moves the picture during a crop. The position is the start offset plus the total drag
        /// change. For Scale of 1 or more it is pushed back so the picture covers the available
        /// area (the decorator's image area, or the whole control). Below 1 the picture may leave
        /// margins.
        /// </summary>
        public void DoCropImage(double horizontalChange, double verticalChange)
        {
            var imagePosition = new Rect(XOffset, YOffset, image.Width, image.Height);
            var avaiableArea = new Rect(0, 0, Width, Height);

            // With a decorator only the decorator's image region counts as the area the picture
            // must cover.
            if (decorator != null)
                avaiableArea = decorator.GetImagePosition(avaiableArea);

            var possiblePosition = imagePosition;
            // * move
            possiblePosition.X = startOffsetX + horizontalChange;
            possiblePosition.Y = startOffsetY + verticalChange;

            // * fit to the bounds
            if (Scale >= 1)
            {
                // Example: area 0..200 wide, image 300 wide, start X -50 and a drag of -100 give X
                // -150. The right edge is then 150, which is less than 200, so X becomes 200 - 300
                // = -100.
                if (possiblePosition.Y + possiblePosition.Height < avaiableArea.Y + avaiableArea.Height)
                    possiblePosition.Y = avaiableArea.Y + avaiableArea.Height - possiblePosition.Height;
                // The top and left checks run after the bottom and right ones, so when both apply
                // the picture is aligned to the top-left of the area.
                if (possiblePosition.Y > avaiableArea.Y)
                    possiblePosition.Y = avaiableArea.Y;

                if (possiblePosition.X + possiblePosition.Width < avaiableArea.X + avaiableArea.Width)
                    possiblePosition.X = avaiableArea.X + avaiableArea.Width - possiblePosition.Width;
                if (possiblePosition.X > avaiableArea.X)
                    possiblePosition.X = avaiableArea.X;
            }

            // The offsets are stored before UpdateOffset pushes them into the render transform.
            XOffset = possiblePosition.X;
            YOffset = possiblePosition.Y;
            UpdateOffset();
        }

        /// <summary>
        /// Handles drops from the in-app DropManager. A background item refuses every drop.
        /// "fControl" from another image control moves its picture here. "fImage" copies a photo,
        /// handing this control's previous picture back to a source control when it offers
        /// CopyFrom. "fDecorator" applies the decorator.
        /// </summary>
        public override bool DoDrop(DropData data)
        {
            if (IsBackground)
                return false;
            if (data == null || data.Data == null)
                return false;
            if (!(data.Data is FlexyDataObject))
                return false;

            var dataObject = data.Data as FlexyDataObject;
            if (dataObject.Format == "fControl")
            {
                var info = dataObject.DataInfo as FlexyControlDataObjectInfo;
                var sourceControl = info.Control;
                if (sourceControl is FlexyImageControl)
                {
                    // RemoveFromSource takes the source control off its page or working area and
                    // leaves its ImageRef, so GetDataObjectInfo still reads the picture.
                    if (dataObject.RemoveFromSource != null)
                        dataObject.RemoveFromSource();
                    FlexyImageDataObjectInfo dataImageInfo = ((FlexyImageControl) sourceControl).GetDataObjectInfo();
                    CopyFrom(dataImageInfo);
                    ReloadAndCenterImage();

                    OnPageControl(x => { x.Select(this); });
                    OnPageControl(x => { x.OnContentChanged(); });
                    SaveToPage();
                    // Composition change tracking is checked after the page has been saved with
                    // the new content.
                    fImage.Parent.Composition.VerifyChanges();
                    return true;
                }
            }
            if (dataObject.Format == "fImage")
            {
                var source = dataObject;
                // Dropping a control's own photo back onto itself is refused.
                if (source.Control == this) // * is trying to drop on itself
                    return false;

                var dataImageInfo = (FlexyImageDataObjectInfo) source.DataInfo;
                if (source.Control != null && source.Control != this)
                {
                    // The swap happens before this control's own CopyFrom, so the source receives
                    // the picture this control showed before the drop.
                    if (source.CopyFrom != null)
                        source.CopyFrom(GetDataObjectInfo());
                    else if (HasContent())
                        OnPageControl(page => page.OnItemRemoved(false, "fImage", GetFlexyDataObject()));
                }
                // A photo dragged from the working area is removed there, so it is moved rather
                // than copied.
                if (source.Control is FlexyWorkingAreaItemControl)
                    if (source.RemoveFromSource != null)
                        source.RemoveFromSource();

                CopyFrom(dataImageInfo);

                OnPageControl(x => { x.Select(this); });
                OnPageControl(x => { x.OnContentChanged(); });
                SaveToPage();
                fImage.Parent.Composition.VerifyChanges();
                return true;
            }
            if (dataObject.Format == "fDecorator")
            {
                var source = dataObject;
                var dataDecoratorInfo = (FlexyDecoratorDataObjectInfo) source.DataInfo;
                return ApplyDecorator(dataDecoratorInfo.DecoratorRefId);
            }
            return false;
        }

        /// <summary>
        /// Same rules as the DropData overload, for platform drag events read by format name. One
        /// difference: a control dropped onto itself returns true, so the drop counts as handled
        /// without changes. The control size is also refitted again after CopyFrom.
        /// </summary>
        public override bool DoDrop(DragEventArgs e)
        {
            if (IsBackground)
                return false;
            if (e.Data.GetDataPresent("fControl"))
            {
                var source = e.Data.GetData("fControl") as FlexyDataObject;
                var info = source.DataInfo as FlexyControlDataObjectInfo;
                var sourceControl = info.Control;
                if (sourceControl == this)
                    return true;
                if (sourceControl is FlexyImageControl)
                {
                    if (source.RemoveFromSource != null)
                        source.RemoveFromSource();
                    FlexyImageDataObjectInfo dataImageInfo = ((FlexyImageControl) sourceControl).GetDataObjectInfo();

                    CopyFrom(dataImageInfo);
                    UpdateUniformImageSize();

                    ReloadAndCenterImage();

                    OnPageControl(x => { x.Select(this); });
                    OnPageControl(x => { x.OnContentChanged(); });
                    SaveToPage();
                    fImage.Parent.Composition.VerifyChanges();
                    return true;
                }
            }
            if (e.Data.GetDataPresent("fImage"))
            {
                var source = e.Data.GetData("fImage") as FlexyDataObject;
                if (source.Control == this) // * is trying to drop on itself
                    return false;

                var dataImageInfo = (FlexyImageDataObjectInfo) source.DataInfo;
                if (source.Control != null && source.Control != this)
                {
                    if (source.CopyFrom != null)
                        source.CopyFrom(GetDataObjectInfo());
                    else if (HasContent())
                        OnPageControl(page => page.OnItemRemoved(false, "fImage", GetFlexyDataObject()));
                }

                if (source.Control is FlexyWorkingAreaItemControl)
                    if (source.RemoveFromSource != null)
                        source.RemoveFromSource();

                CopyFrom(dataImageInfo);
                UpdateUniformImageSize();

                OnPageControl(x => x.Select(this));
                OnPageControl(x => x.OnContentChanged());
                SaveToPage();
                fImage.Parent.Composition.VerifyChanges();
                return true;
            }
            if (e.Data.GetDataPresent("fDecorator"))
            {
                var source = e.Data.GetData("fDecorator") as FlexyDataObject;
                var dataDecoratorInfo = (FlexyDecoratorDataObjectInfo) source.DataInfo;
                return ApplyDecorator(dataDecoratorInfo.DecoratorRefId);
            }
            return false;
        }

        /// <summary>
        /// Queues a load on the page: under the lock it takes the bitmap from the composition's
        /// async preparer cache when there is one, otherwise it asks the provider for a 700x700
        /// image. It then calls ReloadImage, which reuses that bitmap because cachedImageRefId now
        /// matches. Outside a page control nothing is queued.
        /// </summary>
        public void EnqueueReloadImage()
        {
            OnPageControl(page =>
            {
                page.EnqueueOperation(() =>
                {
                    lock (reloadImageSyncObject)
                    {
                        var preparer = fImage.Parent.Composition.FlexyImageAsyncPreparer;
                        if (preparer != null)
                        {
                            // A null from the preparer leaves cachedBitmapSource empty, so
                            // ReloadImage fetches the bitmap itself.
                            cachedBitmapSource = preparer.GetImageFromCache(ImageRef);
                            cachedImageRefId = ImageRefId;
                        }
                        else
                        {
                            Size size = new Size(700, 700);
                            cachedBitmapSource = fImage.Parent.Composition.ImageProvider.GetBitmapImage(isPreview, ImageRef, size);
                            cachedImageRefId = ImageRefId;
                        }
                    }
                    ReloadImage();
                });
            });
        }

        /// <summary>
        /// Returns the decorator's required size when it gives one, otherwise the control's
        /// rendered size. It also refreshes the decorator field from DecoratorRefId.
        /// </summary>
        public Size GetCropSize()
        {
            if (!string.IsNullOrEmpty(DecoratorRefId))
                decorator = GetDecoratorFromCacheOrNew(DecoratorRefId);
            if (decorator != null)
            {
                var requiredSize = decorator.GetRequiredControlSize();
                if (requiredSize != Size.Empty)
                    return requiredSize;
            }
            return new Size(ActualWidth, ActualHeight);
        }

        /// <summary>
        /// Builds the drag payload for this control's picture, or returns null when no source is
        /// shown. The thumbnail is rendered at 96 DPI. DataInfo holds the ImageRef current at
        /// creation. RemoveFromSource empties this control later, and CopyFrom lets a drop target
        /// push its old picture back here.
        /// </summary>
        public FlexyDataObject GetFlexyDataObject()
        {
            if (image == null || image.Source == null)
                return null;

            // * render the thumbnail
            var desiredSize = new Size(200, 200);
            var src = image.Source as BitmapSource;
            SizeUtils.GetInnerSize(new Size(src.PixelWidth, src.PixelHeight), desiredSize);

            var img = new Image
            {
                Source = image.Source,
                Stretch = Stretch.Uniform
            };
            // The page is captured now, and RemoveFromSource reads its auto-layout flag when it
            // runs later.
            var parent = GetPageControl();
            return new FlexyDataObject
            {
                Thumbnail = img.ConvertToBitmapSource(96, 96),
                Parent = parent,
                Control = this,
                RemoveFromSource = () =>
                {
                    OnPageControl(page =>
                        {
                            page.ClearAllIndicators();
                            // On an auto-layout page the emptied slot is saved and the page is
                            // shuffled instead of reloading this control.
                            if (parent.FlexyPage.IsAutoLayoutApplied)
                            {
                                ImageRef = new FlexyImageRef(FlexyImageSource.Image);                                
                                page.SaveToPage();
                                fImage.Parent.Composition.ResetChanges();
                                parent.FlexyPage.Shuffle();
                            }
                            else
                            {
                                ImageRef = new FlexyImageRef(FlexyImageSource.Image);
                                ReloadImage();
                                page.SaveToPage();
                            }
                            fImage.Parent.Composition.ResetChanges();
                        });
                },
                CopyFrom = info => CopyFrom(info as FlexyImageDataObjectInfo),
                DataInfo = GetDataObjectInfo(),
            };
        }

        /// <summary>
        /// A control has content exactly when its ImageRefId is not empty.
        /// </summary>
        public override bool HasContent()
        {
            return StringUtils.HasContent(ImageRefId);
        }

        /// <summary>
        /// Requires the named template parts with these exact types, since each is cast directly.
        /// The full-layout size is computed from Width before ApplyImage starts the first load.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            image = (Image) GetTemplateChild("PART_Image");
            canvas = (Canvas) GetTemplateChild("PART_Canvas");
            decoratorForeground = (Border) GetTemplateChild("PART_DecoratorForeground");
            imageBorder = (Border) GetTemplateChild("PART_ImageBorder");
            touchGrid = (Grid) GetTemplateChild("PART_TouchGrid");
            touchGrid.Visibility = Visibility.Collapsed;
            // Clipping to bounds is the normal state; only a crop turns it off.
            canvas.SetToBounds(true);

            // * prepare full sze variables for image resizing depended on autolayout
            fullLayoutWidth = Width * fImage.FullLayoutRelativeWidth;
            fullLayoutHeight = Height * fImage.FullLayoutRelativeHeight;

            ApplyImage(fImage);
        }

        /// <summary>
        /// In easy mode a left press on a filled control starts dragging its picture instead of
        /// editing it; an empty control lets the base handle the press.
        /// </summary>
        public override bool OnEasyModeLeftButtonDown()
        {
            if (HasContent())
            {
                BeginDragDrop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the shown and cached bitmaps. cachedImageRefId is kept, but because the bitmap is
        /// null the next ReloadImage loads again.
        /// </summary>
        public override void ReleaseResources()
        {
            base.ReleaseResources();
            if (image != null)
                image.Source = null;
            lock (reloadImageSyncObject)
            {
                cachedBitmapSource = null;
            }
        }

        /// <summary>
        /// Marks both offsets as "centre" and queues the reload that applies them.
        /// </summary>
        public void ReloadAndCenterImage()
        {
            XOffsetInPerc = int.MinValue;
            YOffsetInPerc = int.MinValue;

            EnqueueReloadImage();
        }

        /// <summary>
        /// Steps, in order: scale the borders; stop if the template is not applied; show the touch
        /// grid for an empty reference; load the bitmap under the lock when the id changed or
        /// nothing is cached; then size and offset the Image and apply a changed decorator.
        /// </summary>
        public void ReloadImage()
        {
            ReloadBorders();

            if (ImageRef.ImageSource == FlexyImageSource.Image &&
                StringUtils.HasContent(ImageRef.ImageRefId))
            {
                ImageBackground = Brushes.Transparent;
            }
            else
            {
                ImageBackground = Brushes.Transparent;
            }

            // Before OnApplyTemplate the template parts are null, so only the border and shadow
            // update.
            if (touchGrid == null)
                return;
            if (StringUtils.IsNullOrEmpty(ImageRefId) ||
                image == null)
            {
                if (image != null)
                    image.Source = null;
                touchGrid.Visibility = Visibility.Visible;
                OnContentChanged();
                return;
            }
            touchGrid.Visibility = Visibility.Collapsed;

            lock (reloadImageSyncObject)
            {
                // A new bitmap is requested only when the id differs from the cached one or the
                // cache is empty.
                if (!string.Equals(cachedImageRefId, ImageRefId) ||
                    cachedBitmapSource == null)
                {
                    Size size = new Size(700, 700);

                    // Full-size loads ask for the control size converted to pixels at the given
                    // DPI, multiplied by Scale.
                    if (!isPreview)
                    {
                        size = new Size
                        {
                            Width = Width.ConvertPxToPixel(dpiX) * Scale,
                            Height = Height.ConvertPxToPixel(dpiY) * Scale,
                        };
                    }

                    cachedBitmapSource = fImage.Parent.Composition.ImageProvider.GetBitmapImage(isPreview, ImageRef, size);
                    cachedImageRefId = ImageRefId;
                }
                image.Source = cachedBitmapSource;
                image.Stretch = Stretch.UniformToFill;
            }
            OnContentChanged();
            // Without a bitmap the Image keeps its previous size and offsets.
            if (cachedBitmapSource == null)
                return;
            {
                // The Image is resized to the scaled rectangle, so its displayed size depends on
                // both Scale and the bitmap's proportions.
                Rect frameRect = GetScaledImageRect(Scale);

                image.Height = frameRect.Height;
                image.Width = frameRect.Width;

                // int.MinValue takes the rectangle's own position, which centres the picture.
                // Otherwise a stored -12.5 on a 400-wide rectangle gives an offset of -50.
                XOffset = XOffsetInPerc == int.MinValue ? frameRect.X : frameRect.Width*XOffsetInPerc/100;
                YOffset = YOffsetInPerc == int.MinValue ? frameRect.Y : frameRect.Height*YOffsetInPerc/100;
                UpdateOffset();

                // The mask and foreground are rebuilt only when the decorator id differs from the
                // one last applied.
                if (decorator != null && !string.Equals(cachedDecoratorRefId, DecoratorRefId))
                {
                    // * Mask decorating image with decorator settings
                    ImageMask = decorator.GetOpacityMask();
                    decoratorForeground.Child = decorator.GetForeground();
                    cachedDecoratorRefId = DecoratorRefId;
                }
            }
        }

        /// <summary>
        /// Expects the Image's RenderTransform to be a TransformGroup from the template and writes
        /// both offsets into each TranslateTransform in it.
        /// </summary>
        private void UpdateOffset()
        {
            var transformGroup = image.RenderTransform as TransformGroup;
            foreach (var transform in transformGroup.Children)
            {
                if (transform is TranslateTransform)
                {
                    var translateTransform = transform as TranslateTransform;
                    translateTransform.X = XOffset;
                    translateTransform.Y = YOffset;
                }
            }
        }

        /// <summary>
        /// Snapshots the control into a new model item. Offsets are stored as truncated integer
        /// percentages, and the command list is copied with ToList so the model does not share
        /// ImageRef's list.
        /// </summary>
        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            // A missing command list is created first because ToList below cannot read a null
            // list.
            if (ImageRef.Commands == null)
                ImageRef.Commands = new List<ImageCommand>();
            var flexyImage = new FlexyImage(parent, null)
                             {
                                 ImageRefId = ImageRef.ImageRefId,
                                 ImageSource = ImageRef.ImageSource,
                                 Angle = (int) Angle,
                                 XOffsetInPerc = (int) CalcXOffsetInPerc(),
                                 YOffsetInPerc = (int) CalcYOffsetInPerc(),
                                 Scale = Scale,
                                 DecoratorRefId = DecoratorRefId,
                                 Opacity = Opacity,
                                 BorderBrush = BorderBrush,
                                 BorderThickness = ImageBorderThickness,
                                 ShadowDepth = ShadowDepth,
                                 Commands = ImageRef.Commands.ToList(),
                                 Rotation = ImageRef.Angle,
                                 FullLayoutRelativeWidth = fImage.FullLayoutRelativeWidth,
                                 FullLayoutRelativeHeight = fImage.FullLayoutRelativeHeight
                             };
            return flexyImage;
        }

        public void UseAsBackground()
        {
            OnPageControl(page => page.UseAsBackground(this));
        }

        /// <summary>
        /// Chooses the adorner for the edit mode. Frame mode adorns photos only. Empty controls get
        /// a generic adorner in easy mode and an empty-image style otherwise. Backgrounds are
        /// adorned only when they show a photo. Other items get the easy style in easy mode or when
        /// the model forbids moving and resizing.
        /// </summary>
        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode)
        {
            if (editPageMode == FlexyEditPageMode.Frame)
            {
                // * in the frame mode only photos get adorners
                if (ImageSource == FlexyImageSource.Image)
                {
                    return new FlexyImageAdornerControl(editPageMode, this)
                    {
                        Style = this.FindResource("FlexyImageAdornerControlFrameMode") as Style,
                    };
                }
                return null;
            }
            else
            {
                if (!HasContent()) // * the FlexyImageControl is empty
                {
                    // * we render just adorners to move the instance element
                    // * these adorners are visible just like an image placeholder, through in the easy mode we are not allowed
                    // * to operate on the instance element
                    return editPageMode == FlexyEditPageMode.Easy
                               ? new FlexyGenericAdornerControl(editPageMode, this)
                                 {
                                     Style = this.FindResource("FlexyGenericAdornerControlEasyMode") as Style
                                 }
                               : new FlexyImageAdornerControl(editPageMode, this)
                                 {
                                     Style = this.FindResource("FlexyEmptyImageAdornerControl") as Style
                                 };
                }
                else
                {
                    if (IsBackground)
                    {
                        if (ImageSource == FlexyImageSource.Image)
                        {
                            return new FlexyImageAdornerControl(editPageMode, this)
                                   {
                                       Style = this.FindResource("FlexyBackgroundImageAdornerControl") as Style
                                   };
                        }
                        return null;
                    }
                    else
                    {
                        if (!fImage.CanMoveAndResize
                            || editPageMode == FlexyEditPageMode.Easy
                            )
                        {
                            return new FlexyImageAdornerControl(editPageMode, this)
                                   {
                                       Style = this.FindResource("FlexyImageAdornerControlEasyMode") as Style,
                                   };
                        }
                        else
                        {
                            return new FlexyImageAdornerControl(editPageMode, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The size comes from the image provider for the current reference, not from the loaded
        /// bitmap.
        /// </summary>
        protected override Size GetRealObjectSize()
        {
            return fImage.Parent.Composition.ImageProvider.GetImageSize(ImageRef.ImageRefId, ImageRef.ImageSource);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            isDown = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            isDown = true;

        }

        /// <summary>
        /// Clipping and canvas opacity are restored whenever the left button is released over the
        /// control.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // * restore the bounds clipping
            canvas.SetToBounds(true);
            canvas.Opacity = 1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!isDown)
                return;

            var currentPoint = e.GetPosition(this);
            // Once the pointer has moved far enough from startPoint for a drag, the canvas opacity
            // is set back to 1.
            if (CanBeginDragOperation(startPoint, currentPoint))
            {
                canvas.Opacity = 1;
            }
        }

        /// <summary>
        /// The zoom commands change Scale by 0.1 per call through ChangeScale, and the rotate
        /// commands turn by 90 degrees through Rotate.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("IncrementZoom", () => ChangeScale(1));
            r.Register("DecrementZoom", () => ChangeScale(-1));
            r.Register("UseAsBackground", UseAsBackground);
            r.Register("RotateLeft", () => Rotate(-90));
            r.Register("RotateRight", () => Rotate(90));
        }

        /// <summary>
        /// Takes the picture, refits the control to its proportions, queues a centred reload and
        /// saves the page, in that order.
        /// </summary>
        private void CopyFrom(FlexyImageDataObjectInfo dataInfo)
        {
            ImageRef = dataInfo.ImageRef;

            UpdateUniformImageSize();
            ReloadAndCenterImage();
            SaveToPage();
        }

        private void FlexyImageControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            EnqueueReloadImage();
        }

        private FlexyImageDataObjectInfo GetDataObjectInfo()
        {
            return new FlexyImageDataObjectInfo(ImageRef);
        }

        /// <summary>
        /// Decorators are kept in the static dictionary shared by every control and keyed by id; an
        /// empty id returns null without asking the provider.
        /// </summary>
        private FlexyImageDecorator GetDecoratorFromCacheOrNew(String decoratorRefId)
        {
            if (StringUtils.HasContent(decoratorRefId))
                return cachedDecorators.GetOrCreateValue(decoratorRefId,
                    () => fImage.Parent.Composition.ImageProvider.GetDecorator(decoratorRefId));
            return null;
        }

        /// <summary>
        /// Calculates scaled image rect taking into account the scaling value, image proportion, current available area.
        /// </summary>
        /// <param name="scaleValue">Scale value. It must be >= AllowedZoomValues.Minimum</param>
        /// <returns>Scaled image rect</returns>
        private Rect GetScaledImageRect(double scaleValue)
        {
            // Reads cachedBitmapSource, so a bitmap must be loaded first. The rectangle comes from
            // the control bounds, or the decorator's image region, together with the bitmap's
            // pixel size.
            var imageBounds = new Rect(0, 0, Width, Height);

            var cachedSize = new Size(cachedBitmapSource.PixelWidth, cachedBitmapSource.PixelHeight);
            if (!string.IsNullOrEmpty(DecoratorRefId))
                decorator = GetDecoratorFromCacheOrNew(DecoratorRefId);
            if (decorator != null)
            {
                imageBounds = decorator.GetImagePosition(imageBounds);
            }

            // * Get the outer size of the possible area
            var outerRect = SizeUtils.GetOuterRect(imageBounds, cachedSize);
            // * Scale the size
            double factor = scaleValue >= 1 ? -1 : 1;
            outerRect.X += factor*Math.Abs(outerRect.Width - outerRect.Width*scaleValue)/ 2;
            outerRect.Y += factor*Math.Abs(outerRect.Height - outerRect.Height*scaleValue)/ 2;
            outerRect.Height *= scaleValue;
            outerRect.Width *= scaleValue;

            return outerRect;
        }

        /// <summary>
        /// Returns 0.2 to 3.0 for items that may show margins and 1.0 to 3.0 for a background,
        /// which must stay covered.
        /// </summary>
        private Range<double> GetScaleRange()
        {
            if (AllowsWhiteMargins)
            {
                return new Range<double>(0.2, 3.0);
            }
            return new Range<double>(1.0, 3.0);
        }

        /// <summary>
        /// Scales the border and shadow from page units to screen size. The ratio is renderSize
        /// width, or else the page control's ActualWidth, divided by the page model's Width. It
        /// stays 1 when neither is available. The shadow replaces Effect on every call.
        /// </summary>
        private void ReloadBorders()
        {
            var renderSize = this.renderSize;
            double origScale = 1;
            if (renderSize.HasValue)
            {
                origScale = renderSize.Value.Width/fImage.Parent.Width;
            }
            else
            {
                OnPageControl(page =>
                {
                    origScale = page.ActualWidth/fImage.Parent.Width;
                });
            }

            BorderThickness =
                new Thickness(ImageBorderThickness.Left*origScale, ImageBorderThickness.Top*origScale,
                              ImageBorderThickness.Right*origScale,
                              ImageBorderThickness.Bottom*origScale);
            Effect = GetShadowEffect(ShadowDepth*origScale);
        }

        /// <summary>
        /// The angle accumulates modulo 360 with C# sign rules, so rotating left from 0 gives -90.
        /// Blanking cachedImageRefId makes ReloadImage fetch the rotated bitmap.
        /// </summary>
        public void Rotate(int angle)
        {
            ImageRef.Angle += angle;
            ImageRef.Angle %= 360;
            cachedImageRefId = string.Empty;
            ReloadAndCenterImage();
        }

        private void SaveToPage()
        {
            OnPageControl(page =>
            {
                page.SaveToPage();
            });
        }

        /// <summary>
        /// Unless the composition fills images uniformly by default, this refits the control to the
        /// image's proportions inside its current rectangle. On an auto-layout page it uses instead
        /// a full-layout box centred on the control's centre. Example: left 100, width 200, full
        /// width 300 gives a box starting at 100 + 100 - 150 = 50.
        /// </summary>
        private void UpdateUniformImageSize()
        {
            var parent = fImage.Parent;
            if (parent.Composition.DefaultUniformToFill)
                return;

            var imageSize = parent.Composition.ImageProvider.GetImageSize(ImageRefId, ImageSource);
            //* calculate image
            var oldPosition = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);

            // * reset image parameters when autolayout item move or resize
            if (fullLayoutWidth != 0 && parent.IsAutoLayoutApplied)
            {
                var left = Canvas.GetLeft(this) + Width/2 - fullLayoutWidth/2;
                var top = Canvas.GetTop(this) + Height/2 - fullLayoutHeight/2;
                oldPosition = new Rect(left, top, fullLayoutWidth, fullLayoutHeight);
            }

            var newPosition = SizeUtils.GetInnerRect(oldPosition, imageSize);
            Canvas.SetTop(this, newPosition.Y);
            Canvas.SetLeft(this, newPosition.X);
            Width = newPosition.Width;
            Height = newPosition.Height;
        }

        /// <summary>
        /// A previous size of zero means the first layout pass, which is ignored; later size
        /// changes recentre the picture and reload it synchronously.
        /// </summary>
        private void WhenSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var size = e.PreviousSize;
            if (size.Width > 0)
            {
                if (e.PreviousSize.Height > 0)   {
                    XOffsetInPerc = int.MinValue;
                    YOffsetInPerc = int.MinValue;
                    ReloadImage();
                }
            }
        }
    }
}
