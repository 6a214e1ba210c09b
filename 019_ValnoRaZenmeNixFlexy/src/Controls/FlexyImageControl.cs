/*
 * Shows one picture item on a page canvas inside a clipped canvas, with its offset and size worked
 * out from the control's frame, a zoom factor and a stretch mode, and optionally shaped by a
 * decorator's opacity mask and foreground. ReloadImage fetches a bitmap from the composition's
 * image provider under a lock, caches it by image id, then sizes and places the image through
 * GetScaledImageRect. EnqueueReloadImage does the fetch inside the page's operation queue and then
 * calls ReloadImage. Offsets are kept both in pixels (XOffset/YOffset) and as percentages of the
 * image size, and a percentage of int.MinValue means "center on the next reload". Drag and drop
 * passes image references between controls in FlexyDataObject, and a crop must run BeginCropImage,
 * then DoCropImage calls, then CompleteCropImage, because the first saves the state the last
 * restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    /// <summary>
    /// Page item for one picture. OnApplyTemplate casts PART_Image, PART_Canvas,
    /// PART_DecoratorForeground, PART_ImageBorder and PART_TouchGrid directly, so the control
    /// template must supply each of them with the matching element type.
    /// </summary>
    public class FlexyImageControl : FlexyPageItemControl
    {
        public static readonly DependencyProperty ImageBackgroundProperty = DependencyProperty.Register(
            "ImageBackground", typeof(Brush), typeof(FlexyImageControl),
            new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Border width in page units. ReloadBorders scales it into the control's own
        /// BorderThickness for display, and ToFlexyPageItem stores it unscaled.
        /// </summary>
        public static readonly DependencyProperty ImageBorderThicknessProperty =
            DependencyProperty.Register("ImageBorderThickness", typeof(Thickness), typeof(FlexyImageControl),
                new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Opacity mask taken from the current decorator. ReloadImage clears it when there is no
        /// decorator, and BeginCropImage lifts it for the length of a crop.
        /// </summary>
        public static readonly DependencyProperty ImageMaskProperty = DependencyProperty.Register(
            "ImageMask", typeof(Brush), typeof(FlexyImageControl), new PropertyMetadata(null));

        /// <summary>
        /// Zoom factor on top of the fitted or covering rect. At 1 the picture exactly fills or
        /// fits the image area, and ChangeScale keeps it within GetScaleRange.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale", typeof(double), typeof(FlexyImageControl), new PropertyMetadata(1.0));

        /// <summary>
        /// Left edge of the picture in the canvas, in the control's own units. It is negative when
        /// the picture is wider than the area and panned, and ChangeScale animates it.
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register(
            "XOffset", typeof(double), typeof(FlexyImageControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty YOffsetProperty = DependencyProperty.Register(
            "YOffset", typeof(double), typeof(FlexyImageControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Static, so every instance shares the decorators already loaded, keyed by decorator ref
        /// id and filled through GetDecoratorFromCacheOrNew.
        /// </summary>
        private static readonly Dictionary<string, FlexyImageDecorator> cachedDecorators = new();
        /// <summary>
        /// Identifies the shown picture by source and id. Whole new refs are assigned when content
        /// changes, and its ImageRefId drives the bitmap cache check in ReloadImage.
        /// </summary>
        public  FlexyImageRef ImageRef = new(FlexyImageSource.Image);
        /// <summary>
        /// Target resolution for real renders. A dpiX of zero switches the control into preview
        /// mode, where bitmaps are requested at a fixed 700 by 700.
        /// </summary>
        private readonly int dpiX;
        private readonly int dpiY;

        private readonly FlexyImage fImage;
        private readonly bool isPreview;

        /// <summary>
        /// When set, ReloadBorders takes its width as the display width instead of asking the page
        /// control.
        /// </summary>
        private readonly Size? renderSize;
        /// <summary>
        /// Loaded bitmap and the id it was loaded for (cachedImageRefId). Both are read and written
        /// only under reloadImageSyncObject, since EnqueueReloadImage fills them from a queued
        /// operation.
        /// </summary>
        private BitmapSource cachedBitmapSource;


        /// <summary>
        /// Id of the decorator whose mask and foreground are currently applied, so ReloadImage
        /// rebuilds them only when DecoratorRefId changes; null means none is applied.
        /// </summary>
        private string cachedDecoratorRefId;

        private string cachedImageRefId;
        private Canvas canvas;

        private FlexyImageDecorator decorator;
        private Border decoratorForeground;
        /// <summary>
        /// Frame size the item would have under full layout, set once in OnApplyTemplate and used
        /// by UpdateUniformImageSize when the page's auto layout is applied.
        /// </summary>
        private double fullLayoutHeight;

        private double fullLayoutWidth;
        private Image image;
        private Border imageBorder;
        private bool isDown;
        private readonly object reloadImageSyncObject = new();
        private double startOffsetX;
        private double startOffsetY;
        private Point startPoint;
        /// <summary>
        /// tmpEffect, tmpImageMask and tmpZIndex hold what BeginCropImage takes away, and
        /// CompleteCropImage puts them back.
        /// </summary>
        private Effect tmpEffect;
        private Brush tmpImageMask;
        private int tmpZIndex;
        private Grid touchGrid;

        static FlexyImageControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyImageControl),
                new FrameworkPropertyMetadata(typeof(FlexyImageControl)));
        }

        /// <summary>
        /// Copies display settings from the model item. The picture itself is loaded later, when
        /// OnApplyTemplate calls ApplyImage, because the template parts do not exist yet.
        /// </summary>
        public FlexyImageControl(FlexyImage fImage, Size? renderSize = null, int dpiX = 0, int dpiY = 0)
            : base(fImage)
        {
            this.fImage = fImage;

            ImageRef = fImage.GetFlexyImageRef();

            SizeChanged += WhenSizeChanged;

            AllowDrop = true;

            XOffsetInPerc = fImage.XOffsetInPerc;
            YOffsetInPerc = fImage.YOffsetInPerc;
            Scale = fImage.Scale;
            BorderBrush = fImage.BorderBrush;
            DecoratorRefId = fImage.DecoratorRefId;
            ShadowDepth = fImage.ShadowDepth;
            StretchMode = fImage.StretchMode;
            ImageBorderThickness = fImage.BorderThickness;

            this.renderSize = renderSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            // Only dpiX decides preview mode; dpiY is read only when rendering for real.
            isPreview = dpiX == 0;
        }

        /// <summary>
        /// Resizing is allowed without a decorator, or when the decorator says its default
        /// proportion may change.
        /// </summary>
        public override bool CanRezize => decorator == null || decorator.CanChangeDefaultProportion();

        /// <summary>
        /// A Uniform picture is fitted inside the image area; any other image covers it.
        /// </summary>
        private bool IsPictureInsideArea => ImageSource == FlexyImageSource.Image && StretchMode == FlexyImageStretchMode.Uniform;

        public string DecoratorRefId { get; set; }


        public Brush ImageBackground
        {
            get => (Brush) GetValue(ImageBackgroundProperty);
            set => SetValue(ImageBackgroundProperty, value);
        }


        public Thickness ImageBorderThickness
        {
            get => (Thickness) GetValue(ImageBorderThicknessProperty);
            set => SetValue(ImageBorderThicknessProperty, value);
        }


        public Brush ImageMask
        {
            get => (Brush) GetValue(ImageMaskProperty);
            set => SetValue(ImageMaskProperty, value);
        }

        public string ImageRefId => ImageRef.ImageRefId;
        public FlexyImageSource ImageSource => ImageRef.ImageSource;


        public double Scale
        {
            get => (double) GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public FlexyImageStretchMode StretchMode { get; set; }


        public double XOffset
        {
            get => (double) GetValue(XOffsetProperty);
            set => SetValue(XOffsetProperty, value);
        }

        public double XOffsetInPerc { get; set; }

        public double YOffset
        {
            get => (double) GetValue(YOffsetProperty);
            set => SetValue(YOffsetProperty, value);
        }

        public double YOffsetInPerc { get; set; }
        /// <summary>
        /// Background items report false here, so GetScaleRange keeps their zoom at 1 or above and
        /// the picture always covers the page.
        /// </summary>
        private bool AllowsWhiteMargins => !IsBackground;

        /// <summary>
        /// Accepts a dragged image, a dragged decorator, or another image control, and rejects all
        /// of them when this item is the background.
        /// </summary>
        public override bool AcceptDrag(DragEventArgs e)
        {
            if (IsBackground)
                return false;

            if (e.Data.GetDataPresent("fImage"))
                return true;

            if (e.Data.GetDataPresent("fDecorator"))
                return true;

            if (e.Data.GetDataPresent("fControl")) {
                var dataObj = e.Data.GetData("fControl") as FlexyDataObject;
                var dataInfo = dataObj.DataInfo as FlexyControlDataObjectInfo;

                if (dataInfo.Control is FlexyImageControl)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the decorator for the id, refits the frame to the decorator's required size inside
        /// the current frame, drops the border, then reloads and selects the item. A null or empty
        /// id clears the decorator. The method always returns true.
        /// </summary>
        public bool ApplyDecorator(string decoratorRefId)
        {
            DecoratorRefId = decoratorRefId;

            decorator = GetDecoratorFromCacheOrNew(decoratorRefId);

            if (decorator != null) {
                var requiredControlSize = decorator.GetRequiredControlSize();

                if (!requiredControlSize.IsEmpty) {
                    // Current frame in canvas coordinates; the new frame takes the required size's
                    // proportions within it.
                    var inner = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);
                    var tempRect = ValnoRa.Base.SizeUtils.GetInnerRect(inner, requiredControlSize);

                    Canvas.SetLeft(this, tempRect.Left);
                    Canvas.SetTop(this, tempRect.Top);
                    Width = tempRect.Width;
                    Height = tempRect.Height;
                }

                ImageBorderThickness = new Thickness(0);
            }

            ReloadImage();
            OnPageControl(x => x.Select(this));

            return true;
        }

        /// <summary>
        /// A null model or one with an empty id leaves the control empty. Inside a page control the
        /// load goes through the page's operation queue; outside one it runs at once.
        /// </summary>
        public void ApplyImage(FlexyImage fImage)
        {
            if (fImage != null && !string.IsNullOrEmpty(fImage.ImageRefId))
                ImageRef = fImage.GetFlexyImageRef();
            else
                ImageRef = new FlexyImageRef(FlexyImageSource.Image);

            if (WindowsUtils.FindAncestor<FlexyPageControl>(this) != null) {
                EnqueueReloadImage();
                return;
            }

            ReloadImage();
        }

        /// <summary>
        /// A change of mode resets zoom to 1 and recenters, because offsets measured against the
        /// old fill rect would be wrong for the new one.
        /// </summary>
        public void ApplyStretchMode(FlexyImageStretchMode stretchMode)
        {
            if (StretchMode != stretchMode) {
                StretchMode = stretchMode;
                Scale = 1;
                ReloadAndCenterImage();
            }
        }


        /// <summary>
        /// Saves the offsets the drag is measured from and the state that CompleteCropImage
        /// restores. Clipping is turned off and the item raised to the top so the whole picture,
        /// including the part outside the frame, is visible while cropping. The mask is lifted and
        /// the decorator dimmed to half; the shadow is taken off.
        /// </summary>
        public void BeginCropImage()
        {
            startOffsetX = XOffset;
            startOffsetY = YOffset;

            canvas.ClipToBounds = false;
            tmpZIndex = Panel.GetZIndex(this);
            Panel.SetZIndex(this, int.MaxValue);
            tmpImageMask = ImageMask;
            ImageMask = null;

            if (decoratorForeground != null)
                decoratorForeground.Opacity = 0.5;

            imageBorder.Visibility = Visibility.Hidden;
            tmpEffect = Effect;
            Effect = null;

            OnPageControl(page => page.ShowImageCropBackgroundOpacity());
        }

        /// <summary>
        /// Starts a move-drag with a 200 by 200 uniform copy of the picture as the cursor. No drag
        /// starts when GetFlexyDataObject returns null, that is when no image is loaded.
        /// </summary>
        public void BeginDragDrop()
        {
            var size = new Size(200, 200);

            var cloneImg = new Image
            {
                Source = image.Source,
                Stretch = Stretch.Uniform,
                Width = size.Width,
                Height = size.Height
            };
            PrepareCursor(cloneImg);

            var flexyDataObject = GetFlexyDataObject();
            if (flexyDataObject != null) {
                var dataObj = new DataObject("fImage", flexyDataObject);
                DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Offset as a percent of the displayed image width, so it survives a size change. Example:
        /// XOffset -50 with image width 400 gives -12.5. With no image the result is int.MinValue,
        /// which ReloadImage treats as "center".
        /// </summary>
        public double CalcXOffsetInPerc()
        {
            if (image == null)
                return int.MinValue;

            return XOffset * 100 / image.Width;
        }

        public double CalcYOffsetInPerc()
        {
            if (image == null)
                return int.MinValue;

            return YOffset * 100 / image.Height;
        }

        public override bool CanEdit()
        {
            return true;
        }


        /// <summary>
        /// One step of diff changes the zoom by a tenth; for example Scale 1.0 with diff 1 aims at
        /// 1.1, clamped to GetScaleRange. Offsets and image size animate to the rect for the new
        /// scale, and the real Scale is committed only when the animation ends.
        /// </summary>
        public void ChangeScale(double diff)
        {
            var newScaleValue = Scale + diff / 10;
            var scaleRange = GetScaleRange();
            var minScaleValue = scaleRange.Minimum;
            var maxScaleValue = scaleRange.Maximum;

            if (newScaleValue < minScaleValue)
                newScaleValue = minScaleValue;

            if (newScaleValue > maxScaleValue)
                newScaleValue = maxScaleValue;

            const int animationTimeInMilliseconds = 100;
            var duration = new Duration(TimeSpan.FromMilliseconds(animationTimeInMilliseconds));

            var rectangle = GetScaledImageRect(newScaleValue);
            var left = rectangle.X;
            var top = rectangle.Y;

            var xOffsetAnimation = new DoubleAnimation(left, duration);
            var yOffsetAnimation = new DoubleAnimation(top, duration);

            var widthAnimation = new DoubleAnimation(rectangle.Width, duration);
            // The height animation runs one millisecond longer, so its Completed handler fires
            // after the other three animations have finished.
            var heightAnimation =
                new DoubleAnimation(rectangle.Height,
                    new Duration(TimeSpan.FromMilliseconds(duration.TimeSpan.TotalMilliseconds + 1)));

            heightAnimation.Completed += delegate {
                Scale = newScaleValue;

                // Passing null removes each animation so the properties go back to their local
                // values before ReloadImage sets them again.
                BeginAnimation(XOffsetProperty, null);
                BeginAnimation(YOffsetProperty, null);

                image.BeginAnimation(WidthProperty, null);
                image.BeginAnimation(HeightProperty, null);

                // Both percentages are reset to int.MinValue so the reload centers the picture for
                // the new scale instead of reusing old percentages.
                XOffsetInPerc = int.MinValue;
                YOffsetInPerc = int.MinValue;
                ReloadImage();
            };

            BeginAnimation(XOffsetProperty, xOffsetAnimation);
            BeginAnimation(YOffsetProperty, yOffsetAnimation);

            image.BeginAnimation(WidthProperty, widthAnimation);
            image.BeginAnimation(HeightProperty, heightAnimation);
        }


        /// <summary>
        /// Undoes BeginCropImage, putting back the shadow Effect it saved in tmpEffect.
        /// </summary>
        public void CompleteCropImage()
        {
            OnPageControl(page => page.HideImageCropBackgroundOpacity());

            canvas.ClipToBounds = true;
            Panel.SetZIndex(this, tmpZIndex);
            ImageMask = tmpImageMask;

            if (decoratorForeground != null)
                decoratorForeground.Opacity = 1;

            imageBorder.Visibility = Visibility.Visible;
            Effect = tmpEffect;
        }

        /// <summary>
        /// The changes are measured from the start of the crop drag and added to the offsets
        /// BeginCropImage saved. The area compared against is the decorator's image position when a
        /// decorator is set.
        /// </summary>
        public void DoCropImage(double horizontalChange, double verticalChange)
        {
            var imgRect = new Rect(XOffset, YOffset, image.Width, image.Height);
            var rectangle = new Rect(0, 0, Width, Height);

            if (decorator != null)
                rectangle = decorator.GetImagePosition(rectangle);

            // Rect is a value type, so this is a copy of imgRect that keeps the image's width and
            // height while only its position moves.
            var windowsPoint = imgRect;
            windowsPoint.X = startOffsetX + horizontalChange;
            windowsPoint.Y = startOffsetY + verticalChange;

            // When zoom is at least 1 the pan is clamped so the image always covers the image
            // area, as GetScaledImageRect's fill rect does; at smaller zoom, or for a Uniform
            // picture, which fits inside the area, it may move freely. Example: area 0..200 and
            // image width 300 keep X between -100 and 0.
            if (Scale >= 1 && !IsPictureInsideArea) {
                if (windowsPoint.Y + windowsPoint.Height < rectangle.Y + rectangle.Height)
                    windowsPoint.Y = rectangle.Y + rectangle.Height - windowsPoint.Height;

                if (windowsPoint.Y > rectangle.Y)
                    windowsPoint.Y = rectangle.Y;

                if (windowsPoint.X + windowsPoint.Width < rectangle.X + rectangle.Width)
                    windowsPoint.X = rectangle.X + rectangle.Width - windowsPoint.Width;

                if (windowsPoint.X > rectangle.X)
                    windowsPoint.X = rectangle.X;
            }

            XOffset = windowsPoint.X;
            YOffset = windowsPoint.Y;
        }

        /// <summary>
        /// Handles three kinds of drop in turn: another image control, raw image data, and a
        /// decorator. A drop of this control onto itself is accepted and does nothing.
        /// </summary>
        public override bool DoDrop(DragEventArgs e)
        {
            if (IsBackground)
                return false;

            if (e.Data.GetDataPresent("fControl")) {
                var dataObj = e.Data.GetData("fControl") as FlexyDataObject;
                var dataInfo = dataObj.DataInfo as FlexyControlDataObjectInfo;
                var fPageControl = dataInfo.Control;

                if (fPageControl == this)
                    return true;

                // The source control is emptied through its RemoveFromSource before its image info
                // is read and copied here, then the result is fitted, centered, selected and
                // saved.
                if (fPageControl is FlexyImageControl fPageControlImage) {
                    if (dataObj.RemoveFromSource != null)
                        dataObj.RemoveFromSource();

                    var copyFromInfo = fPageControlImage.GetDataObjectInfo();

                    CopyFrom(copyFromInfo);
                    UpdateUniformImageSize();
                    ReloadAndCenterImage();
                    OnPageControl(x => x.Select(this));
                    OnPageControl(x => x.OnContentChanged());
                    SaveToPage();
                    fImage.Parent.Composition.VerifyChanges();

                    return true;
                }
            }

            // Image data dropped from a different control is a swap: that control receives this
            // one's current image through its CopyFrom. Without a CopyFrom, the page is told this
            // control's content was removed, which happens only when there is content to lose.
            if (e.Data.GetDataPresent("fImage")) {
                var dataObj = e.Data.GetData("fImage") as FlexyDataObject;

                if (dataObj.Control == this)
                    return false;

                var dataInfo = (FlexyImageDataObjectInfo) dataObj.DataInfo;

                if (dataObj.Control != null) {
                    if (dataObj.Control != this) {
                        if (dataObj.CopyFrom != null)
                            dataObj.CopyFrom(GetDataObjectInfo());
                        else if (HasContent())
                            OnPageControl(page => page.OnItemRemoved(false, "fImage", GetFlexyDataObject()));
                    }
                }

                // Items from the working area are taken out of it once dropped here.
                if (dataObj.Control is FlexyWorkingAreaItemControl) {
                    if (dataObj.RemoveFromSource != null)
                        dataObj.RemoveFromSource();
                }

                CopyFrom(dataInfo);
                UpdateUniformImageSize();
                OnPageControl(x => x.Select(this));
                OnPageControl(x => x.OnContentChanged());
                SaveToPage();

                fImage.Parent.Composition.VerifyChanges();

                return true;
            }

            // The result of ApplyDecorator, always true, is returned as the result of the drop.
            if (e.Data.GetDataPresent("fDecorator")) {
                var dataObj = e.Data.GetData("fDecorator") as FlexyDataObject;
                var dataInfo = (FlexyDecoratorDataObjectInfo) dataObj.DataInfo;

                return ApplyDecorator(dataInfo.DecoratorRefId);
            }

            return false;
        }

        /// <summary>
        /// Moves the bitmap fetch into the page's operation queue and fills the cache under the
        /// lock. It takes the bitmap from the async preparer's cache when there is one, otherwise
        /// it loads one and freezes it. The ReloadImage that follows then finds a matching id and
        /// only lays the picture out.
        /// </summary>
        public void EnqueueReloadImage()
        {
            OnPageControl(page => {
                page.EnqueueOperation(() => {
                    lock (reloadImageSyncObject) {
                        var imageProvider = fImage.Parent.Composition.FlexyImageAsyncPreparer;

                        if (imageProvider != null) {
                            cachedBitmapSource = imageProvider.GetImageFromCache(ImageRef);
                            cachedImageRefId = ImageRefId;
                        }
                        else {
                            // Preview renders use a fixed 700 by 700; real renders ask for the
                            // frame size in device pixels times Scale, so a zoom of 2 requests
                            // twice the pixels each way.
                            var renderSize = new Size(700, 700);
                            if (!isPreview)
                                renderSize = new Size {
                                    Width = MeasureUtils.ConvertPxToPixel(this.Width, dpiX) * Scale,
                                    Height = MeasureUtils.ConvertPxToPixel(this.Height, dpiY) * Scale
                                };

                            cachedBitmapSource = fImage.Parent.Composition.ImageProvider.GetBitmapImage(isPreview, ImageRef,
                                renderSize);
                            // WPF objects can be used off the thread that created them only once
                            // frozen.
                            if (cachedBitmapSource != null && cachedBitmapSource.CanFreeze)
                                cachedBitmapSource.Freeze();

                            cachedImageRefId = ImageRefId;
                        }
                    }

                    ReloadImage();
                });
            });
        }

        /// <summary>
        /// Picks an adorner style, checking in this order: empty item, background, creative-limited
        /// composition, item locked or easy mode, and otherwise the default image adorner.
        /// </summary>
        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode)
        {
            if (!HasContent()) {
                if (editPageMode == FlexyEditPageMode.Easy)
                    return new FlexyGenericAdornerControl(editPageMode)
                    {
                        Style = FindResource("FlexyGenericAdornerControlEasyMode") as Style
                    };

                return new FlexyImageAdornerControl(editPageMode)
                {
                    Style = FindResource("FlexyEmptyImageAdornerControl") as Style
                };
            }

            if (IsBackground) {
                if (ImageRef.ImageSource == FlexyImageSource.Image)
                    return new FlexyImageAdornerControl(editPageMode)
                    {
                        Style = FindResource("FlexyBackgroundImageAdornerControl") as Style
                    };

                // A background whose source is not a plain image gets no adorner.
                return null;
            }

            var pageControl = GetPageControl();
            if (pageControl != null && pageControl.FlexyPage.Composition.Behaviour.CreativeLimited)
                return new FlexyImageAdornerControl(editPageMode)
                {
                    Style = FindResource("FlexyImageAdornerControlCreativeLimitedMode") as Style
                };

            if (!fImage.CanMoveAndResize || editPageMode == FlexyEditPageMode.Easy)
                return new FlexyImageAdornerControl(editPageMode)
                {
                    Style = FindResource("FlexyImageAdornerControlEasyMode") as Style
                };

            return new FlexyImageAdornerControl(editPageMode);
        }

        /// <summary>
        /// A decorator's required size takes precedence over the control's actual size. The method
        /// also refreshes the decorator field from DecoratorRefId as a side effect.
        /// </summary>
        public Size GetCropSize()
        {
            if (!string.IsNullOrEmpty(DecoratorRefId))
                decorator = GetDecoratorFromCacheOrNew(DecoratorRefId);

            if (decorator != null) {
                var requiredSize = decorator.GetRequiredControlSize();

                if (requiredSize != Size.Empty)
                    return requiredSize;
            }

            return new Size(ActualWidth, ActualHeight);
        }

        /// <summary>
        /// Builds the drag payload: a thumbnail rendered at 96 dpi, the image info, and callbacks
        /// for the target. RemoveFromSource empties this control; under auto layout it saves,
        /// resets changes and reshuffles the page, otherwise it reloads the empty picture and
        /// saves. The method returns null when no image is loaded.
        /// </summary>
        public FlexyDataObject GetFlexyDataObject()
        {
            if (image == null || image.Source == null)
                return null;

            var size = new Size(200, 200);
            var resultSize = SizeUtils.GetInnerSize(new Size(image.Source.Width, image.Source.Height), size);
            var cloneImg = new Image
            {
                Source = image.Source,
                Stretch = Stretch.Uniform,
                Width = resultSize.Width,
                Height = resultSize.Height
            };

            var parent = GetPageControl();

            return new FlexyDataObject
            {
                Thumbnail = cloneImg.ConvertToBitmapSource(96, 96),

                Parent = parent,
                Control = this,
                RemoveFromSource = delegate {
                    OnPageControl(page => {
                        page.ClearAllIndicators();

                        if (parent.FlexyPage.IsAutoLayoutApplied) {
                            ImageRef = new FlexyImageRef(FlexyImageSource.Image);
                            page.SaveToPage();
                            fImage.Parent.Composition.ResetChanges();
                            parent.FlexyPage.Shuffle();
                        }
                        else {
                            ImageRef = new FlexyImageRef(FlexyImageSource.Image);
                            ReloadImage();
                            page.SaveToPage();
                        }

                        fImage.Parent.Composition.ResetChanges();
                    });
                },
                CopyFrom = dataInfo => CopyFrom(dataInfo as FlexyImageDataObjectInfo),
                DataInfo = GetDataObjectInfo()
            };
        }


        public override bool HasContent()
        {
            return ImageRefId.HasContent();
        }

        /// <summary>
        /// Template parts are available only from here on. The touch grid starts collapsed, and
        /// ReloadImage shows it again when the control has no image.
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


            // Example: Width 300 with a relative width of 1.5 gives a full layout width of 450.
            fullLayoutWidth = Width * fImage.FullLayoutRelativeWidth;
            fullLayoutHeight = Height * fImage.FullLayoutRelativeHeight;

            ApplyImage(fImage);
        }

        /// <summary>
        /// Returning true tells the caller that the press started a drag and was handled; an empty
        /// item returns false.
        /// </summary>
        public override bool OnEasyModeLeftButtonDown()
        {
            if (HasContent()) {
                BeginDragDrop();

                return true;
            }

            return false;
        }

        /// <summary>
        /// The lock keeps a queued EnqueueReloadImage from writing the cache at the same moment it
        /// is cleared here.
        /// </summary>
        public override void ReleaseResources()
        {
            base.ReleaseResources();

            if (image != null)
                image.Source = null;

            lock (reloadImageSyncObject) {
                cachedBitmapSource = null;
            }
        }

        /// <summary>
        /// Resets both percentages to int.MinValue so the queued reload centers the picture.
        /// </summary>
        public void ReloadAndCenterImage()
        {
            XOffsetInPerc = int.MinValue;
            YOffsetInPerc = int.MinValue;
            EnqueueReloadImage();
        }

        /// <summary>
        /// Updates borders, then loads or reuses the bitmap, sizes and places the image from Scale
        /// and the stored percentages, and applies or clears the decorator. Before the template is
        /// applied (touchGrid still null) it stops after the borders.
        /// </summary>
        public void ReloadImage()
        {
            ReloadBorders();
            if (ImageRef.ImageSource == FlexyImageSource.Image && ImageRef.ImageRefId.HasContent())
                ImageBackground = Brushes.Transparent;
            else
                ImageBackground = Brushes.Transparent;

            if (touchGrid == null)
                return;

            // Without an id or an image element, the picture is cleared and the touch grid shown
            // as the empty placeholder.
            if (ImageRefId == null || image == null) {
                if (image != null)
                    image.Source = null;

                touchGrid.Visibility = Visibility.Visible;
                OnContentChanged();

                return;
            }

            touchGrid.Visibility = Visibility.Collapsed;

            lock (reloadImageSyncObject) {
                // A new bitmap is fetched only when the id differs from the cached one or nothing
                // is cached; Rotate forces this by blanking the cached id.
                if (!string.Equals(cachedImageRefId, ImageRefId) || cachedBitmapSource == null) {
                    var renderSize = new Size(700, 700);
                    if (!isPreview)
                        renderSize = new Size {
                            Width = MeasureUtils.ConvertPxToPixel(Width, dpiX) * Scale, Height = MeasureUtils.ConvertPxToPixel(Height, dpiY) * Scale
                        };

                    try {
                        cachedBitmapSource =
                            fImage.Parent.Composition.ImageProvider.GetBitmapImage(isPreview, ImageRef, renderSize);
                    }
                    catch (OutOfMemoryException ex) {
                        var logger = LogManager.GetLogger(this);

                        logger.Error("GetBitmapImage",
                            LogParams
                                .Add("ImageSource", ImageRef.ImageSource)
                                .And("ImageRefId", ImageRef.ImageRefId.OrDefault("")), ex);

                        throw;
                    }
                    catch (Exception ex) {
                        var logger = LogManager.GetLogger(this);

                        logger.Error("GetBitmapImage",
                            LogParams
                                .Add("ImageSource", ImageRef.ImageSource)
                                .And("ImageRefId", ImageRef.ImageRefId.OrDefault("")), ex);
                        cachedBitmapSource = null;
                    }

                    // The id is recorded even after a failed load; since the cached bitmap is then
                    // null, the next reload tries again.
                    cachedImageRefId = ImageRefId;
                }

                image.Source = cachedBitmapSource;
            }

            // The element is already sized to the picture's aspect by GetScaledImageRect, so
            // UniformToFill fills it without cropping.
            image.Stretch = Stretch.UniformToFill;

            OnContentChanged();

            // With no bitmap there is nothing to measure, so size, offsets and decorator stay as
            // they were.
            if (cachedBitmapSource == null)
                return;

            var rectangle = GetScaledImageRect(Scale);

            image.Height = rectangle.Height;
            image.Width = rectangle.Width;

            // int.MinValue means center, using the rect's own position; otherwise the percentage
            // is applied to the new size. Example: -10 percent of width 500 gives XOffset -50.
            XOffset = XOffsetInPerc == int.MinValue ? rectangle.X : rectangle.Width * XOffsetInPerc / 100;
            YOffset = YOffsetInPerc == int.MinValue ? rectangle.Y : rectangle.Height * YOffsetInPerc / 100;

            if (decorator == null) {
                ImageMask = null;
                decoratorForeground.Child = null;
                cachedDecoratorRefId = null;

                return;
            }

            // The mask and foreground are rebuilt only when the decorator id differs from the one
            // last applied.
            if (!string.Equals(cachedDecoratorRefId, DecoratorRefId)) {
                ImageMask = decorator.GetOpacityMask();
                decoratorForeground.Child = decorator.GetForeground();
                cachedDecoratorRefId = DecoratorRefId;
            }
        }

        /// <summary>
        /// Offset percentages are truncated to whole numbers, and the command list is copied with
        /// ToList so the saved item and this control do not share one list.
        /// </summary>
        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            if (ImageRef.Commands == null)
                ImageRef.Commands = new List<ImageCommand>();

            return new FlexyImage(parent, null)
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
                StretchMode = StretchMode,
                FullLayoutRelativeWidth = fImage.FullLayoutRelativeWidth,
                FullLayoutRelativeHeight = fImage.FullLayoutRelativeHeight
            };
        }


        public void UseAsBackground()
        {
            OnPageControl(x => x.UseAsBackground(this));
        }

        /// <summary>
        /// Native size of the picture, taken from the image provider by id and source.
        /// </summary>
        protected override Size GetRealObjectSize()
        {
            return fImage.Parent.Composition.ImageProvider.GetImageSize(ImageRef.ImageRefId, ImageRef.ImageSource);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (isDown)
                isDown = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Releasing the button always restores clipping and full opacity on the canvas, whatever
        /// state a drag left them in.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            isDown = false;
            var sourceCanvas = this.canvas;

            sourceCanvas.ClipToBounds = true;
            sourceCanvas.Opacity = 1;
        }

        /// <summary>
        /// isDown follows the live left-button state on each move and is measured against
        /// startPoint.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            isDown = Mouse.LeftButton == MouseButtonState.Pressed;

            if (isDown) {
                var mp = e.GetPosition(this);

                if (CanBeginDragOperation(startPoint, mp)) {
                    var sourceCanvas = this.canvas;

                    sourceCanvas.Opacity = 1;
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Zoom commands step by a tenth via ChangeScale. RotateLeft adds 270, which Rotate's
        /// modulo 360 turns into a quarter turn to the left.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("IncrementZoom", () => ChangeScale(1));
            r.Register("DecrementZoom", () => ChangeScale(-1));
            r.Register("UseAsBackground", UseAsBackground);
            r.Register("RotateLeft", () => Rotate(270));
            r.Register("RotateRight", () => Rotate(90));
            r.Register("ApplyUniformToFill", () => ApplyStretchMode(FlexyImageStretchMode.UniformToFill));
            r.Register("ApplyUniform", () => ApplyStretchMode(FlexyImageStretchMode.Uniform));
            r.Register("ToggleStretchMode", ToggleStretchMode);
        }

        /// <summary>
        /// The dragged ImageRef is assigned directly, not copied, then the frame is refitted, the
        /// picture recentered and the page saved.
        /// </summary>
        private void CopyFrom(FlexyImageDataObjectInfo dataInfo)
        {
            ImageRef = dataInfo.ImageRef;
            UpdateUniformImageSize();
            ReloadAndCenterImage();
            SaveToPage();
        }

        private FlexyImageDataObjectInfo GetDataObjectInfo()
        {
            return new FlexyImageDataObjectInfo(ImageRef);
        }

        /// <summary>
        /// A null or empty id yields no decorator; otherwise the shared cache is consulted and,
        /// when needed, filled from the image provider.
        /// </summary>
        private FlexyImageDecorator GetDecoratorFromCacheOrNew(string decoratorRefId)
        {
            if (decoratorRefId.HasContent())
                return cachedDecorators.GetOrCreateValue(decoratorRefId,
                    () => fImage.Parent.Composition.ImageProvider.GetDecorator(decoratorRefId));

            return null;
        }

        /// <summary>
        /// Works out where the picture goes for a given zoom: it starts from the frame or the
        /// decorator's image position, covers it (or fits inside it for a Uniform picture), then
        /// scales about the rect's center. It needs cachedBitmapSource to be non-null. Example:
        /// 400x200 at X -100 with scale 1.5 gives X -200 and width 600; with scale 0.5 it gives X 0
        /// and width 200.
        /// </summary>
        private Rect GetScaledImageRect(double scaleValue)
        {
            var rectangle = new Rect(0, 0, Width, Height);
            // Pixel dimensions are used only for the aspect ratio.
            var imageSize = new Size(cachedBitmapSource.PixelWidth, cachedBitmapSource.PixelHeight);

            if (!string.IsNullOrEmpty(DecoratorRefId))
                decorator = GetDecoratorFromCacheOrNew(DecoratorRefId);

            if (decorator != null)
                rectangle = decorator.GetImagePosition(rectangle);

            var result =
                SizeUtils.GetOuterRect(rectangle,
                    imageSize);

            if (IsPictureInsideArea)
                result = SizeUtils.GetInnerRect(rectangle,
                    imageSize);

            // The sign makes the offset shift outward when enlarging and inward when shrinking,
            // which together always equal (width - width*scale)/2, keeping the center fixed.
            const int multiplication = 1;
            var m = scaleValue >= 1 ? -multiplication : multiplication;

            result.X += m * Math.Abs(result.Width - result.Width * scaleValue) / 2;
            result.Y += m * Math.Abs(result.Height - result.Height * scaleValue) / 2;
            result.Height *= scaleValue;
            result.Width *= scaleValue;

            return result;
        }

        /// <summary>
        /// Items that are not the background may zoom out to 0.2 and show margins; the background
        /// stays between 1 and 3 so it always covers.
        /// </summary>
        private Range<double> GetScaleRange()
        {
            if (AllowsWhiteMargins)
                return new Range<double>(0.2, 3);

            return new Range<double>(1, 3);
        }

        /// <summary>
        /// Border and shadow are stored in page units and scaled to the displayed size. Example:
        /// page width 2000 shown 500 wide gives a factor of 0.25.
        /// </summary>
        private void ReloadBorders()
        {
            // Stays at 1 when there is neither a render size nor a page control to measure
            // against.
            var origScale = 1.0;

            if (renderSize != null)
                origScale = renderSize.Value.Width / fImage.Parent.Width;
            else
                OnPageControl(page => { origScale = page.ActualWidth / fImage.Parent.Width; });

            BorderThickness = new Thickness(
                ImageBorderThickness.Left * origScale,
                ImageBorderThickness.Top * origScale,
                ImageBorderThickness.Right * origScale,
                ImageBorderThickness.Bottom * origScale);

            Effect = GetShadowEffect(ShadowDepth * origScale);
        }

        /// <summary>
        /// Turns the picture by the given degrees, kept below 360; for example 270 plus 180 gives
        /// 90. The id does not change, so the cached id is blanked to force a new bitmap.
        /// </summary>
        public void Rotate(int angle)
        {
            ImageRef.Angle += angle;
            ImageRef.Angle = ImageRef.Angle % 360;
            cachedImageRefId = string.Empty;
            ReloadAndCenterImage();
        }

        private void SaveToPage()
        {
            OnPageControl(page => page.SaveToPage());
        }

        private void ToggleStretchMode()
        {
            if (StretchMode == FlexyImageStretchMode.Uniform) {
                ApplyStretchMode(FlexyImageStretchMode.UniformToFill);

                return;
            }

            ApplyStretchMode(FlexyImageStretchMode.Uniform);
        }

        /// <summary>
        /// Reshapes the frame to the picture's proportions within the current frame, or, under auto
        /// layout, within the full-layout frame centered on the current center. It does nothing
        /// when the item is empty or the composition defaults to UniformToFill.
        /// </summary>
        private void UpdateUniformImageSize()
        {
            var page = fImage.Parent;

            if (!HasContent())
                return;

            if (page.Composition.DefaultUniformToFill)
                return;

            var uniformSize = page.Composition.ImageProvider.GetImageSize(ImageRefId, ImageSource);
            var inner = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);

            if (fullLayoutWidth != 0 && page.IsAutoLayoutApplied) {
                var leftCoordinates = Canvas.GetLeft(this);
                var topCoordinates = Canvas.GetTop(this);
                // Example: left 100 and width 300 with a full layout width of 450 gives left 100 +
                // 150 - 225 = 25.
                var left = leftCoordinates + Width / 2 - fullLayoutWidth / 2;
                var top = topCoordinates + Height / 2 - fullLayoutHeight / 2;

                inner = new Rect(left, top, fullLayoutWidth, fullLayoutHeight);
            }

            var tempRect = SizeUtils.GetInnerRect(inner, uniformSize);

            Canvas.SetTop(this, tempRect.Y);
            Canvas.SetLeft(this, tempRect.X);
            Width = tempRect.Width;
            Height = tempRect.Height;
        }

        /// <summary>
        /// The first layout pass, where the previous size is zero, is skipped because
        /// OnApplyTemplate already loads the picture. Later size changes recenter it for the new
        /// frame.
        /// </summary>
        private void WhenSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var prevSize = e.PreviousSize;

            if (prevSize.Width > 0)
                if (e.PreviousSize.Height > 0) {
                    XOffsetInPerc = int.MinValue;
                    YOffsetInPerc = int.MinValue;
                    ReloadImage();
                }
        }
    }
}
