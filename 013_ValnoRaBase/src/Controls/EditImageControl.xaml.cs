/*
 * Shows an editable photo and lets the user edit a crop rectangle, place and size a red-eye
 * marker, change the fine tilt angle with the wheel, and view a magnifier under the pointer. The
 * crop is held in two coordinate spaces: cropRect is in EditingGrid units, offset by imageRect,
 * while photo.CropRect is in image pixels, and ConvertTinyRegionToFull and ConvertFullRegionToTiny
 * map between them. Wheel, key commands, thumb drags, corner thumbs and touch manipulation each
 * build a candidate rect. ApplyNewCropRect clamps it with GetAdaptedRect and moves CropThumb, and
 * SaveCropRect writes it back to the photo either at once or on mouse up. Changes raised by the
 * photo flow back through photo_PropertyChanged into UpdateThumb, UpdateOverlay and
 * RefreshPreviewControl. Photo event handlers are subscribed and removed through AttachPhoto and
 * DetachPhoto, guarded by the attached flag.
 */
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections;

namespace ValnoRa.Base.Controls
{
    public partial class EditImageControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged(string) for the computed CLR properties (the
        /// Computed*Visibility getters and CropBrush), which are not dependency properties and so
        /// need this to tell listeners to read them again.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// In TouchRedEye mode, a press shows the red-eye marker and centers it on the pointer only
        /// when this is true.
        /// </summary>
        public static readonly DependencyProperty AlwaysDisplayRedEyeShapeProperty = DependencyProperty.Register("AlwaysDisplayRedEyeShape", typeof(bool), typeof(EditImageControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Static, so one value is shared by every instance. When true, CanMouseWheelByKey ignores
        /// the per-instance property and allows the wheel when no key is down or when the mode key
        /// is among the keys down.
        /// </summary>
        public static bool IsMouseWheelEnabledWithoutKeyGlobal = false;
        /// <summary>
        /// Per-instance switch, read only while the global flag is false: when true, the wheel acts
        /// without the mode key (C, E or T) being held.
        /// </summary>
        public static readonly DependencyProperty IsMouseWheelEnabledWithoutKeyProperty = DependencyProperty.Register("IsMouseWheelEnabledWithoutKey", typeof(bool), typeof(EditImageControl), new UIPropertyMetadata(false));
        /// <summary>
        /// Setting this runs OnPropertyChanged(DependencyPropertyChangedEventArgs), which moves
        /// event handlers from the old photo to the new one and rebuilds the crop thumb.
        /// </summary>
        public static readonly DependencyProperty CurrentPhotoProperty = DependencyProperty.Register("CurrentPhoto", typeof(IEditableImage), typeof(EditImageControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ShowMagnifierProperty = DependencyProperty.Register("ShowMagnifier", typeof(bool), typeof(EditImageControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty ShowOverlayProperty = DependencyProperty.Register("ShowOverlay", typeof(bool), typeof(EditImageControl), new UIPropertyMetadata(false));
        /// <summary>
        /// Zero turns off hit testing on the preview and text controls and turns off manipulation
        /// on CropThumb's children. A value above zero lets WhenManipulationDelta resize and move
        /// the crop by touch.
        /// </summary>
        public static readonly DependencyProperty CornerCropSizeProperty = DependencyProperty.Register("CornerCropSize", typeof(double), typeof(EditImageControl), new UIPropertyMetadata(0.0));

        /// <summary>
        /// True while the handlers are subscribed to photo. Both WhenLoaded and a CurrentPhoto
        /// change call AttachPhoto, and this flag keeps the handlers from being added twice.
        /// </summary>
        private bool attached;
        /// <summary>
        /// Private mirror of CurrentPhoto that most members read. It is updated only in
        /// OnPropertyChanged, after the old photo has been detached.
        /// </summary>
        private IEditableImage photo;
        /// <summary>
        /// Set only when the pointer enters in MouseRedEye mode, so leaving hides the marker and
        /// restores the cursor only in that case.
        /// </summary>
        private bool resetRedEyeWhenLeaving;
        /// <summary>
        /// Marks a crop change that has not been written yet. ApplyNewCropRect sets it when called
        /// with save true, and CropThumb_PreviewMouseUp then calls SaveCropRect.
        /// </summary>
        private bool saveOnMouseUp;
        /// <summary>
        /// Forces RefreshPreviewControl to rebuild the text editor even when it already holds the
        /// same photo with unchanged texts. It is set on Product and ProductFrame changes and
        /// cleared by the next rebuild.
        /// </summary>
        private bool updateTexts;
        /// <summary>
        /// Crop in EditingGrid coordinates, the same space as imageRect. It stays Empty until
        /// UpdateThumb computes it from the photo.
        /// </summary>
        private Rect cropRect = Rect.Empty;
        /// <summary>
        /// Only the ratio of this size is used, as Height/Width in CalcNewCropHeight and
        /// CalcNewCropWidth. RotateCrop swaps its sides.
        /// </summary>
        private Size cropSize = Size.Empty;
        /// <summary>
        /// Display step for moves, zoom and red-eye resizing, recomputed as 1/80 of the larger
        /// control side. For example, an 800x600 control gives a step of 10.
        /// </summary>
        private double cropStep = 3;
        private Rect imageRect = Rect.Empty;
        /// <summary>
        /// Smallest allowed crop side, recomputed as 1/10 of the larger control side: 80 for an
        /// 800x600 control. DecrementRedEyeShapeSize also uses it as a floor.
        /// </summary>
        private double minSize = 30;

        public event EventHandler<System.EventArgs> ThumbClicked;

        /// <summary>
        /// Handlers are wired here rather than in Loaded, so size changes are tracked from the
        /// start. Loaded and Unloaded handle attaching and detaching the photo.
        /// </summary>
        public EditImageControl()
        {
            InitializeComponent();
            EditingImage.SizeChanged += EditingImage_SizeChanged;
            this.SizeChanged += WhenSizeChanged;
            this.Unloaded += WhenUnloaded;
            this.Loaded += WhenLoaded;
        }

        public bool AlwaysDisplayRedEyeShape
        {
            get
            {
                return (bool)GetValue(AlwaysDisplayRedEyeShapeProperty);
            }
            set
            {
                SetValue(AlwaysDisplayRedEyeShapeProperty, value);
            }
        }

        /// <summary>
        /// Returns Hidden rather than Collapsed, so an element bound to it keeps its layout slot.
        /// The plain image shows only when a photo exists and neither the preview control nor the
        /// tilt view is visible.
        /// </summary>
        public Visibility ComputedImageVisibility
        {
            get
            {
                if (photo == null) return Visibility.Hidden;
                if (ComputedPreviewControlVisibility != Visibility.Visible && ComputedTiltVisibility != Visibility.Visible) return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Chooses per PreviewMode whether the preview control is shown. In Crop mode it shows only
        /// for a fixed-ratio crop that is not yet applied. In DefaultCropOrPreview it is hidden
        /// only when all five conditions hold at once: no texts, no preview element, no frame, crop
        /// applied and default crop unchanged.
        /// </summary>
        public Visibility ComputedPreviewControlVisibility
        {
            get
            {
                if (photo == null) return Visibility.Collapsed;
                switch (photo.PreviewMode)
                {
                    case PhotoPreviewMode.None:
                        return Visibility.Collapsed;
                    case PhotoPreviewMode.Crop:
                        if (photo.IsFreeCrop) return Visibility.Collapsed;
                        if (photo.ApplyCrop) return Visibility.Collapsed;
                        return Visibility.Visible;
                    case PhotoPreviewMode.Preview:
                        if (!photo.HasPreviewControl) return Visibility.Collapsed;
                        return Visibility.Visible;
                    case PhotoPreviewMode.DefaultCropOrPreview:
                        if (String.IsNullOrEmpty(photo.Texts) && !photo.SupportsPreviewUIElement && !photo.HasFrame && photo.ApplyCrop && !photo.IsDefaultCropChanged) return Visibility.Collapsed;
                        return Visibility.Visible;
                    default:
                        return Visibility.Collapsed;
                       
                }
            }
        }

        /// <summary>
        /// Visible only in Tilt mode. Hidden rather than Collapsed keeps the layout slot of any
        /// element bound to it.
        /// </summary>
        public Visibility ComputedTiltVisibility
        {
            get
            {
                if (photo == null) return Visibility.Hidden;
                if (photo.PreviewMode != PhotoPreviewMode.Tilt) return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public double CornerCropSize
        {
            get
            {
                return (double)GetValue(CornerCropSizeProperty);
            }
            set
            {
                SetValue(CornerCropSizeProperty, value);
            }
        }

        /// <summary>
        /// Light green for free crop and yellow for fixed-ratio crop. It reads photo without a null
        /// check, so a photo must be set before it is read.
        /// </summary>
        public Brush CropBrush
        {
            get
            {
                if (photo.IsFreeCrop) return System.Windows.Media.Brushes.LightGreen;
                return System.Windows.Media.Brushes.Yellow;
            }
        }

        public IEditableImage CurrentPhoto
        {
            get
            {
                return (IEditableImage)GetValue(CurrentPhotoProperty);
            }
            set
            {
                SetValue(CurrentPhotoProperty, value);
            }
        }

        public bool IsMouseWheelEnabledWithoutKey
        {
            get
            {
                return (bool)GetValue(IsMouseWheelEnabledWithoutKeyProperty);
            }
            set
            {
                SetValue(IsMouseWheelEnabledWithoutKeyProperty, value);
            }
        }

        public bool ShowMagnifier
        {
            get
            {
                return (bool)GetValue(ShowMagnifierProperty);
            }
            set
            {
                SetValue(ShowMagnifierProperty, value);
            }
        }

        public bool ShowOverlay
        {
            get { return (bool)GetValue(ShowOverlayProperty); }
            set { SetValue(ShowOverlayProperty, value); }
        }

        /// <summary>
        /// The crop reacts to the wheel, right click and drags only in Crop mode, and only when key
        /// C is held or the wheel flags allow it without the key.
        /// </summary>
        bool CanMoveCrop
        {
            get
            {
                return photo != null && photo.PreviewMode == PhotoPreviewMode.Crop && CanMouseWheelByKey(Key.C);
            }
        }

        /// <summary>
        /// Red-eye sizing by wheel needs MouseRedEye or TouchRedEye mode, plus key E or the wheel
        /// flags.
        /// </summary>
        bool CanMoveRedEye
        {
            get
            {
                if (photo != null)
                {
                    if (photo.PreviewMode == PhotoPreviewMode.MouseRedEye || photo.PreviewMode == PhotoPreviewMode.TouchRedEye)
                    {
                        return CanMouseWheelByKey(Key.E);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Tilt by wheel needs Tilt mode, plus key T or the wheel flags.
        /// </summary>
        bool CanTilt
        {
            get
            {
                return photo != null && photo.PreviewMode == PhotoPreviewMode.Tilt && CanMouseWheelByKey(Key.T);
            }
        }

        /// <summary>
        /// The full image in pixels with its origin at zero. It is the pixel-space side of every
        /// coordinate conversion, so photo must be non-null when it is read.
        /// </summary>
        Rect originalImageRect
        {
            get
            {
                return new Rect(0, 0, photo.PixelWidth, photo.PixelHeight);
            }
        }

        /// <summary>
        /// Acts only while the marker is visible. It converts the marker's display rect to pixels,
        /// records it on the photo, then runs ApplicationCommands.New with the parameter
        /// "OptimizeSelectedPhotos". With a null target, WPF routes the command to the element that
        /// has keyboard focus.
        /// </summary>
        public void ApplyRedEye()
        {
            if (RedEyeShape.Visibility == System.Windows.Visibility.Visible)
            {
                photo.AddRedEye(ConvertRedEyeTinyRegionToFull(), originalImageRect);
                ApplicationCommands.New.Execute("OptimizeSelectedPhotos", null);
            }
        }

        /// <summary>
        /// Shrinking stops once the height is no longer above minSize. Growing is bounded instead
        /// inside ChangeRedEyeShapeSize.
        /// </summary>
        public void DecrementRedEyeShapeSize()
        {
            if (RedEyeShape.Height > minSize)
            {
                ChangeRedEyeShapeSize(-1 * cropStep);
            }
        }

        /// <summary>
        /// Returns null when the container is empty or holds some other element.
        /// </summary>
        public EditImageTextControl GetCurrentEditImageTextControl()
        {
            return TextEditorContainer.Child as EditImageTextControl;
        }
        public void IncrementRedEyeShapeSize()
        {
            ChangeRedEyeShapeSize(cropStep);
        }

        /// <summary>
        /// Each Move method copies cropRect, shifts it one cropStep, then clamps and saves it at
        /// once. A move past an image edge ends flush with that edge because GetAdaptedRect pushes
        /// the rect back inside.
        /// </summary>
        public void MoveCropToDown()
        {
            Rect candidateRect = cropRect;
            candidateRect.Y += cropStep;
            ApplyAndSaveNewCropRect(candidateRect);
        }

        public void MoveCropToLeft()
        {
            Rect candidateRect = cropRect;
            candidateRect.X -= cropStep;
            ApplyAndSaveNewCropRect(candidateRect);
        }

        public void MoveCropToRight()
        {
            Rect candidateRect = cropRect;
            candidateRect.X += cropStep;
            ApplyAndSaveNewCropRect(candidateRect);
        }

        public void MoveCropToUp()
        {
            Rect candidateRect = cropRect;
            candidateRect.Y -= cropStep;
            ApplyAndSaveNewCropRect(candidateRect);

        }

        /// <summary>
        /// Each ProductFrame method does nothing unless the current preview content is a
        /// FramedImageCropControl.
        /// </summary>
        public void ProductFrameReset()
        {
            var framedImageCropControl = EditingPreviewControl.Content as FramedImageCropControl;
            if (framedImageCropControl != null) framedImageCropControl.Reset();
        }

        public void ProductFrameZoomIn()
        {
            var framedImageCropControl = EditingPreviewControl.Content as FramedImageCropControl;
            if (framedImageCropControl != null) framedImageCropControl.ZoomIn();
        }
        public void ProductFrameZoomOut()
        {
            var framedImageCropControl = EditingPreviewControl.Content as FramedImageCropControl;
            if (framedImageCropControl != null) framedImageCropControl.ZoomOut();
        }
        public void ResetCrop()
        {
            photo.ResetCrop();
        }
        /// <summary>
        /// With no crop yet, the photo's crop is reset instead. Otherwise the ratio and the rect's
        /// sides are swapped about the same center. For example, (100,50,200,100) has center
        /// (200,100), so it becomes (150,0,100,200) before clamping. This runs only when
        /// photo.CanAdjustCrop is true.
        /// </summary>
        public void RotateCrop()
        {
            if (cropRect.IsEmpty)
            {
                ResetCrop();
                return;
            }
            if (photo.CanAdjustCrop)
            {
                cropSize = new Size(cropSize.Height, cropSize.Width);
                var newSize = new Size(cropRect.Height, cropRect.Width);

                var location = CenterLocation(cropRect, newSize);

                Rect candidateRect = new Rect(location, newSize);
                ApplyAndSaveNewCropRect(candidateRect);
                UpdateOverlay();
            }
        }

        /// <summary>
        /// Runs the same command as ApplyRedEye, so the photos are processed again after the undo.
        /// </summary>
        public void UndoLastRedEye()
        {
            photo.UndoLastRedEye();
            ApplicationCommands.New.Execute("OptimizeSelectedPhotos", null);
        }

        /// <summary>
        /// A smaller crop shows less of the image, so ZoomIn narrows the crop by cropStep and lets
        /// the height follow the ratio.
        /// </summary>
        public void ZoomIn()
        {
            ChangeCropWidth(cropRect.Width - cropStep);
        }

        public void ZoomOut()
        {
            ChangeCropWidth(cropRect.Width + cropStep);
        }
        /// <summary>
        /// The magnifier shows while a button is held, except when C is down, because C is used for
        /// moving the crop.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (ShowMagnifier)
            {
                if (Keyboard.IsKeyDown(Key.C))
                {
                    return;
                }

                MagnifierCanvas.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Points the magnifier brush at EditingGrid. It moves the brush Viewbox, keeping its size,
        /// so that its center is at the pointer, then places MagnifierCanvas so the ellipse is
        /// centered on the pointer as well.
        /// </summary>
        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (ShowMagnifier)
            {

                VisualBrush vb = (VisualBrush)magnifierEllipse.Fill;
                vb.Visual = EditingGrid;

                Point position = e.MouseDevice.GetPosition(this);

                Rect rect = vb.Viewbox;
                double width = rect.Width / 2;
                double height = rect.Height / 2;
                rect.X = position.X - width;
                rect.Y = position.Y - height;
                vb.Viewbox = rect;
                Canvas.SetLeft(MagnifierCanvas, position.X - magnifierEllipse.Width / 2);
                Canvas.SetTop(MagnifierCanvas, position.Y - magnifierEllipse.Height / 2);

            }
        }
        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (ShowMagnifier)
            {
                MagnifierCanvas.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Hands the event to DelegateUtils.InvokeAsync instead of invoking the delegate directly.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            DelegateUtils.InvokeAsync(PropertyChanged, this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches before photo is reassigned, because DetachPhoto unsubscribes from whatever
        /// photo holds. For a new photo, the photo's CropSize is taken first. If a crop already
        /// exists and can be adjusted, cropSize is matched to that crop's size so later resizes
        /// keep its ratio. The thumb and overlay are then rebuilt. A null photo only detaches.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CurrentPhotoProperty)
            {
                IEditableImage newPhoto = (IEditableImage)e.NewValue;
                DetachPhoto();
                photo = newPhoto;
                if (newPhoto != null)
                {
                    AttachPhoto();
                    cropSize = newPhoto.CropSize;
                    var p = newPhoto.CropRect;
                    if (p.Width != 0 && newPhoto.CanAdjustCrop)
                    {
                        cropSize = SizeUtils.GetAdjustedSize(cropSize, newPhoto.CropRect.Size);
                    }
                    UpdateThumb();
                    UpdateOverlay();
                    RedEyeShape.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Raised synchronously, unlike PropertyChanged.
        /// </summary>
        protected virtual void OnThumbClicked(EventArgs e)
        {
            DelegateUtils.RaiseSync(ThumbClicked, this, e);
        }

        /// <summary>
        /// Saves at once, for key commands, zoom, rotation and corner resizing. Drags instead defer
        /// the write to mouse up.
        /// </summary>
        private void ApplyAndSaveNewCropRect(Rect candidateCropRect)
        {
            ApplyNewCropRect(candidateCropRect, true);
            SaveCropRect();
        }

        /// <summary>
        /// The only place cropRect is assigned after a clamp, so the field always holds a rect
        /// fitted to imageRect. With save true it only marks a pending save; it does not write to
        /// the photo.
        /// </summary>
        private void ApplyNewCropRect(Rect candidateCropRect, bool save)
        {
            Rect adaptedRect = GetAdaptedRect(imageRect, candidateCropRect);
            cropRect = adaptedRect;

            Canvas.SetTop(CropThumb, cropRect.Top);
            Canvas.SetLeft(CropThumb, cropRect.Left);
            CropThumb.Height = cropRect.Height;
            CropThumb.Width = cropRect.Width;
            if (save)
            {
                saveOnMouseUp = true;
            }

            UpdateInsideCropElement();
        }

        /// <summary>
        /// Refreshes the preview before subscribing. Image sources are looked up by this.Tag, so
        /// Tag must be non-null here, or ToString throws NullReferenceException.
        /// </summary>
        private void AttachPhoto()
        {
            if (!attached && photo != null)
            {
                attached = true;
                RefreshPreviewControl();

                photo.PropertyChanged += photo_PropertyChanged;
                photo.CropChanged += photo_CropChanged;
                photo.InsideCropImageChanged += photo_InsideCropImageChanged;
                photo.CropCommandRequested += photo_CropCommandRequested;
                EditingImage.Source = photo.GetImage(this.Tag.ToString());
                TiltingImage.Source = photo.GetTiltImage(this.Tag.ToString());
            }
        }

        /// <summary>
        /// For a fixed ratio the new height is newWidth * ratio. For example, with cropSize 4x3 a
        /// width of 200 gives 150. Free crop keeps the current height.
        /// </summary>
        private double CalcNewCropHeight(double newWidth)
        {
            if (photo.IsFreeCrop)
            {
                return cropRect.Height;
            }
            return (Convert.ToDouble(newWidth * cropSize.Height)) / Convert.ToDouble(cropSize.Width);
        }

        /// <summary>
        /// The inverse of CalcNewCropHeight. With cropSize 4x3, a height of 150 gives 200. Free
        /// crop keeps the current width.
        /// </summary>
        private double CalcNewCropWidth(double newHeight)
        {
            if (photo.IsFreeCrop)
            {
                return cropRect.Width;
            }
            return (Convert.ToDouble(newHeight * cropSize.Width)) / Convert.ToDouble(cropSize.Height);
        }
        /// <summary>
        /// In global mode every key is polled. The wheel is allowed when nothing is pressed or the
        /// given key is among the keys down, so holding only Shift blocks C. Otherwise the
        /// per-instance flag or the key being held decides.
        /// </summary>
        private bool CanMouseWheelByKey(Key key)
        {
            if (IsMouseWheelEnabledWithoutKeyGlobal)
            {
                var keyesDown = KeysDown().ToList();
                if (keyesDown.Count == 0 || keyesDown.Contains(key))
                {
                    return true;
                }
                return false;
            }
            else
            {
                return IsMouseWheelEnabledWithoutKey || Keyboard.IsKeyDown(key);
            }
        }

        /// <summary>
        /// Top-left corner that gives newSize the same center as oldRect. For example, old
        /// (0,0,100,100) with new size 50x50 gives (25,25).
        /// </summary>
        private Point CenterLocation(Rect oldRect, Size newSize)
        {
            return new Point() { X = (oldRect.Left + oldRect.Right) / 2 - newSize.Width / 2, Y = (oldRect.Top + oldRect.Bottom) / 2 - newSize.Height / 2 };
        }
        /// <summary>
        /// Moves the marker so it is centered on the pointer, then clamps it inside imageRect so it
        /// never extends past the displayed image.
        /// </summary>
        private void CenterRedEyeShape()
        {
            Point p = Mouse.GetPosition(this.EditingCanvas);
            p.Offset(-1 * RedEyeShape.Width / 2, -1 * RedEyeShape.Width / 2);
            Rect r = new Rect(p.X, p.Y, RedEyeShape.Width, RedEyeShape.Height);
            Rect adaptedRect = GetAdaptedRect(imageRect, r);
            Canvas.SetLeft(RedEyeShape, adaptedRect.X);
            Canvas.SetTop(RedEyeShape, adaptedRect.Y);
        }

        /// <summary>
        /// Rejects any size where either side would fall below minSize, so zooming in stops at the
        /// floor. Otherwise it resizes about the current center and saves.
        /// </summary>
        private void ChangeCropWidth(double newWidth)
        {
            double newHeight = CalcNewCropHeight(newWidth);
            if (newWidth < minSize || newHeight < minSize)
            {
                return;
            }

            var newSize = new Size(newWidth, newHeight);

            var location = CenterLocation(cropRect, newSize);

            Rect candidateRect = new Rect(location, newSize);
            ApplyAndSaveNewCropRect(candidateRect);
        }

        /// <summary>
        /// Resizes only while both new sides stay below a third of the smaller control side; a
        /// 900x600 control caps them at 200. Shifting by -delta/2 keeps the center still, then the
        /// rect is clamped inside the image.
        /// </summary>
        private void ChangeRedEyeShapeSize(double delta)
        {
            var minValue = Math.Min(this.ActualWidth, ActualHeight) / 3;
            if (RedEyeShape.Width + delta < minValue && RedEyeShape.Height + delta < minValue)
            {
                RedEyeShape.Height += delta;
                RedEyeShape.Width += delta;
                var leftKoef = Canvas.GetLeft(RedEyeShape);
                var topKoef = Canvas.GetTop(RedEyeShape);
                var offsetX = -1 * delta / 2;
                var offsetY = -1 * delta / 2;
                var x = leftKoef + offsetX;
                var y = topKoef + offsetY;
                Rect newRect = new Rect(x, y, RedEyeShape.Width, RedEyeShape.Height);
                Rect adaptedRect = GetAdaptedRect(imageRect, newRect);
                Canvas.SetLeft(RedEyeShape, adaptedRect.X);
                Canvas.SetTop(RedEyeShape, adaptedRect.Y);
            }
        }

        private Rect ConvertCropFullRegionToTiny()
        {
            return ConvertFullRegionToTiny(photo.CropRect);
        }

        private Rect ConvertCropTinyRegionToFull()
        {
            return ConvertTinyRegionToFull(cropRect);
        }

        /// <summary>
        /// Zeroes the display rect's origin so the helper maps pixels onto the displayed size only,
        /// then adds imageRect's offset to reach EditingGrid coordinates.
        /// </summary>
        private Rect ConvertFullRegionToTiny(Rect fullRegion)
        {
            Rect debug1 = imageRect;
            debug1.X = 0;
            debug1.Y = 0;
            var tinyRegion = SizeUtils.GetReducedRect(originalImageRect, debug1, fullRegion, false);
            tinyRegion.X += imageRect.X;
            tinyRegion.Y += imageRect.Y;
            return tinyRegion;
        }

        /// <summary>
        /// Uses the marker's actual rendered size together with its canvas position.
        /// </summary>
        private Rect ConvertRedEyeTinyRegionToFull()
        {
            Rect tinyRegion = new Rect(Canvas.GetLeft(RedEyeShape), Canvas.GetTop(RedEyeShape), RedEyeShape.ActualWidth,
                                       RedEyeShape.ActualHeight);
            return ConvertTinyRegionToFull(tinyRegion);
        }

        /// <summary>
        /// The reverse of ConvertFullRegionToTiny. It removes the image offset first, then maps the
        /// display size onto pixels, passing the two rects to GetReducedRect in the opposite order.
        /// </summary>
        private Rect ConvertTinyRegionToFull(Rect tinyRegion)
        {
            Rect debug1 = imageRect; //must be synced
            debug1.X = 0;
            debug1.Y = 0;

            tinyRegion.X -= imageRect.X;
            tinyRegion.Y -= imageRect.Y;
            return SizeUtils.GetReducedRect(debug1, originalImageRect, tinyRegion, false);
        }

        /// <summary>
        /// Moves without resizing. The clamp stops the thumb at image edges, and the pixel crop is
        /// written on mouse up.
        /// </summary>
        private void CropThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (CanMoveCrop)
            {
                Rect candidateRect = cropRect;
                candidateRect.X += e.HorizontalChange;
                candidateRect.Y += e.VerticalChange;

                ApplyNewCropRect(candidateRect, true);
            }
        }

        private void CropThumb_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnThumbClicked(EventArgs.Empty);
        }

        /// <summary>
        /// Writes only if a change is pending. SaveCropRect itself skips the write when the pixel
        /// rect is unchanged.
        /// </summary>
        private void CropThumb_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (saveOnMouseUp)
            {
                SaveCropRect();
            }
        }

        private void DecZoom(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }

        /// <summary>
        /// Does nothing unless attached. The image sources are left as they are.
        /// </summary>
        private void DetachPhoto()
        {
            if (attached && photo != null)
            {
                attached = false;
                photo.PropertyChanged -= photo_PropertyChanged;
                photo.CropChanged -= photo_CropChanged;
                photo.InsideCropImageChanged -= photo_InsideCropImageChanged;
                photo.CropCommandRequested -= photo_CropCommandRequested;
            }
        }

        /// <summary>
        /// A right click in crop mode swaps product and frame, then rotates the crop to match the
        /// new orientation.
        /// </summary>
        private void EditingGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (CanMoveCrop)
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    photo.SwitchProductAndFrame();
                    RotateCrop();
                }
            }
        }

        /// <summary>
        /// Priority order is crop, then red eye, then tilt. A negative delta narrows the crop,
        /// shrinks the marker or lowers the angle by one. Marking the event handled stops it from
        /// scrolling a parent.
        /// </summary>
        private void EditingGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (CanMoveCrop)
            {
                if (e.Delta < 0)
                {
                    ZoomIn();
                }
                else
                {
                    ZoomOut();
                }
                e.Handled = true;
                return;
            }
            else if (CanMoveRedEye)
            {
                if (e.Delta < 0)
                {
                    DecrementRedEyeShapeSize();
                }
                else
                {
                    IncrementRedEyeShapeSize();
                }
                e.Handled = true;
                return;
            }
            else if (CanTilt)
            {
                if (e.Delta < 0)
                {
                    CurrentPhoto.FineRotationAngle -= 1;
                }
                else
                {
                    CurrentPhoto.FineRotationAngle += 1;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// In MouseRedEye mode a press applies the fix at the marker. In TouchRedEye mode a press
        /// only shows and places the marker, and only when AlwaysDisplayRedEyeShape is true.
        /// </summary>
        private void EditingGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (photo == null)
            {
                return;
            }
            if (photo.PreviewMode == PhotoPreviewMode.MouseRedEye)
            {
                ApplyRedEye();
                return;
            }
            else if (photo.PreviewMode == PhotoPreviewMode.TouchRedEye)
            {
                if (AlwaysDisplayRedEyeShape)
                {
                    RedEyeShape.Visibility = Visibility.Visible;
                    CenterRedEyeShape();
                }
                return;
            }
        }

        private void EditingGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// The thumb is rebuilt before cropStep and minSize change. Neither value affects
        /// UpdateThumb, which clamps through GetAdaptedRect and the ratio only. Both are derived
        /// from the control's size, not the image's size.
        /// </summary>
        private void EditingImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumb();
            UpdateOverlay();

            cropStep = Math.Max(this.ActualHeight, this.ActualWidth) / 80;
            minSize = Math.Max(this.ActualHeight, this.ActualWidth) / 10;
        }

        /// <summary>
        /// Returns innerRect unchanged when it already fits. If both sides are too big, the rect is
        /// fitted by SizeUtils.GetInnerRect. If one side is too big, that side is set to maxRect's,
        /// the other follows the ratio, and the rect is centered on the other axis. Last, the
        /// position is pushed inside. For example, inner (350,10,100,50) in max (0,0,400,300) moves
        /// to X=300.
        /// </summary>
        private Rect GetAdaptedRect(Rect maxRect, Rect innerRect)
        {

            if (maxRect.Contains(innerRect))
            {
                return innerRect;
            }

            if (innerRect.Height > maxRect.Height && innerRect.Width > maxRect.Width)
            {
                return SizeUtils.GetInnerRect(maxRect, innerRect.Size, false);
            }

            if (innerRect.Height > maxRect.Height)
            {
                var newHeight = maxRect.Height;
                var newWidth = CalcNewCropWidth(newHeight);
                var location = CenterLocation(innerRect, new Size(newWidth, newHeight));
                innerRect = new Rect(location.X, maxRect.Y, newWidth, newHeight);
            }
            else if (innerRect.Width > maxRect.Width)
            {
                var newWidth = maxRect.Width;
                var newHeight = CalcNewCropHeight(newWidth);
                innerRect = new Rect(maxRect.X, CenterLocation(innerRect, new Size(newWidth, newHeight)).Y, newWidth, newHeight);
            }

            var adaptedRect = innerRect;
            if (adaptedRect.X < maxRect.X)
            {
                adaptedRect.X = maxRect.X;
            }
            if (adaptedRect.Y < maxRect.Y)
            {
                adaptedRect.Y = maxRect.Y;
            }
            if (adaptedRect.Bottom > maxRect.Bottom)
            {
                adaptedRect.Y = maxRect.Bottom - innerRect.Height;
            }
            if (adaptedRect.Right > maxRect.Right)
            {
                adaptedRect.X = maxRect.Right - innerRect.Width;
            }

            return adaptedRect;
        }

        /// <summary>
        /// Hides the system cursor so the marker acts as the pointer. Grid_MouseLeave restores it.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (photo != null && photo.PreviewMode == PhotoPreviewMode.MouseRedEye)
            {
                resetRedEyeWhenLeaving = true;
                RedEyeShape.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = Cursors.None;
            }
        }

        /// <summary>
        /// The flag is cleared on every leave, so the next enter must set it again.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (resetRedEyeWhenLeaving)
            {
                RedEyeShape.Visibility = Visibility.Hidden;
                Mouse.OverrideCursor = null;
            }
            resetRedEyeWhenLeaving = false;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// In MouseRedEye mode the marker follows the pointer on every move.
        /// </summary>
        private void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (photo != null && photo.PreviewMode == PhotoPreviewMode.MouseRedEye)
            {
                CenterRedEyeShape();
            }
        }

        /// <summary>
        /// Enumerated lazily, querying every Key value. The Key enum has aliases for the same
        /// value, so one physical key can be yielded more than once; Contains and Count == 0 give
        /// the same answer either way.
        /// </summary>
        private IEnumerable<Key> KeysDown()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None && Keyboard.IsKeyDown(key))
                {
                    yield return key;
                }
            }
        }

        private void photo_CropChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Turns a command requested on the photo into a move, zoom or rotation. The command is
        /// reset to None afterwards, even for a value that matches no case.
        /// </summary>
        private void photo_CropCommandRequested(object sender, EventArgs e)
        {
            switch (photo.CropCommand)
            {
                case ValnoRa.Base.Imaging.Photos.CropCommand.MoveUp:
                    MoveCropToUp();
                    break;
                case ValnoRa.Base.Imaging.Photos.CropCommand.MoveDown:
                    MoveCropToDown();
                    break;
                case ValnoRa.Base.Imaging.Photos.CropCommand.MoveLeft:
                    MoveCropToLeft();
                    break;
                case ValnoRa.Base.Imaging.Photos.CropCommand.MoveRight:
                    MoveCropToRight();
                    break;
                case ValnoRa.Base.Imaging.Photos.CropCommand.ZoomIn:
                    ZoomIn();
                    break;
                case ValnoRa.Base.Imaging.Photos.CropCommand.ZoomOut:
                    ZoomOut();
                    break;
                case ValnoRa.Base.Imaging.Photos.CropCommand.Rotate:
                    RotateCrop();
                    break;
            }
            photo.CropCommand = ValnoRa.Base.Imaging.Photos.CropCommand.None;
        }

        private void photo_InsideCropImageChanged(object sender, EventArgs e)
        {
            UpdateOverlay();
        }

        /// <summary>
        /// Dispatches on the property name. A name equal to Tag, ignoring case, reloads both image
        /// sources. Crop* names rebuild the thumb only when the photo's crop differs from the one
        /// this control last converted, so writes from SaveCropRect do not rebuild it. Product and
        /// ProductFrame only set updateTexts for the next refresh.
        /// </summary>
        private void photo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (photo == null) return;

            if (e.PropertyName.Equals("IsFreeCrop"))
            {
                OnPropertyChanged("CropBrush");
            }

            if (e.PropertyName.Equals(this.Tag.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                EditingImage.Source = photo.GetImage(this.Tag.ToString());
                TiltingImage.Source = photo.GetTiltImage(this.Tag.ToString());
            }

            if (e.PropertyName.StartsWith("Crop"))
            {
                if (cropRect.IsEmpty || ConvertCropTinyRegionToFull() != photo.CropRect)
                {
                    cropSize = photo.CropSize;
                    UpdateThumb();
                    UpdateOverlay();
                }
            }

            if (e.PropertyName == "Angle")
            {
                UpdateOverlay();
            }

            if (e.PropertyName == "Product")
            {
                updateTexts = true;
            }

            if (e.PropertyName == "ProductFrame")
            {
                updateTexts = true;
            }

            if (e.PropertyName == "PreviewControl")
            {
                RefreshPreviewControl();
            }
            if (e.PropertyName == "PreviewMode")
            {
                RedEyeShape.Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// Notifies the computed properties first so bound visibilities update. When the preview is
        /// visible, a control is requested at 1000x1000 for this Tag. The text editor is rebuilt
        /// unless it already holds this photo with unchanged texts and no update is forced. The
        /// rebuild waits for the preview's SizeChanged, because the editor is sized from the
        /// preview's actual size. If GetPreviewControl returns null, the current content and editor
        /// are left as they are.
        /// </summary>
        private void RefreshPreviewControl()
        {
            bool hide = false;
            OnPropertyChanged("ComputedTiltVisibility");
            OnPropertyChanged("ComputedPreviewControlVisibility");
            OnPropertyChanged("ComputedImageVisibility");
            OnPropertyChanged("CropBrush");

            if (ComputedPreviewControlVisibility == Visibility.Visible)
            {
                FrameworkElement previewControl = photo.GetPreviewControl(this.Tag.ToString(), new Size(1000, 1000));
                if (previewControl != null)
                {

                    EditingPreviewControl.Content = previewControl;
                    if (CornerCropSize == 0)
                    {
                        previewControl.IsHitTestVisible = false;
                    }

                    var textControl = GetCurrentEditImageTextControl();
                    if (!updateTexts && textControl != null && textControl.LoadedImage == photo && !textControl.IsTextsChanged(photo.Texts))
                    {
                        return;
                    }
                    updateTexts = false;
                    TextEditorContainer.Visibility = Visibility.Visible;

                    previewControl.SizeChanged += (sender, e) => { UpdateTextEditContainer(); };
                }
            }
            else
            {
                hide = true;
            }

            if (hide)
            {
                TextEditorContainer.Child = null;
                TextEditorContainer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Converts the display crop to pixels and, only when the result differs from the photo's
        /// crop, stores it and marks the photo changed.
        /// </summary>
        private void SaveCropRect()
        {
            Rect convertedRect = ConvertCropTinyRegionToFull();
            if (photo.CropRect != convertedRect)
            {
                photo.CropRect = convertedRect;
                photo.SetChanged();
            }
        }

        /// <summary>
        /// The generated element is used only when the photo supplies no inside-crop image. It is
        /// sized to the current thumb, so it is rebuilt whenever the crop is applied.
        /// </summary>
        private void UpdateInsideCropElement()
        {
            if (InsideCropImage.Source == null)
            {
                Size size = new Size(CropThumb.Width, CropThumb.Height);
                InsideCropElementContainer.Child = photo.GetInsideCropElement(size);
            }
        }

        /// <summary>
        /// Sets ShowOverlay to true, then prefers the photo's ready-made inside-crop image and
        /// clears the source otherwise. With the source cleared, UpdateInsideCropElement builds the
        /// element.
        /// </summary>
        private void UpdateOverlay()
        {
            if (photo == null)
            {
                return;
            }

            ShowOverlay = true;

            if (ShowOverlay && photo.InsideCropImage != null)
            {
                InsideCropImage.Source = photo.InsideCropImage;
            }
            else
            {
                InsideCropImage.Source = null;
            }

            UpdateInsideCropElement();
        }

        /// <summary>
        /// Fits the preview's actual size into the control's size through SizeUtils.GetInnerSize
        /// and stops if the result is empty. It then replaces the text editor with a new one sized
        /// to match, loaded from the photo.
        /// </summary>
        private void UpdateTextEditContainer()
        {
            if (EditingPreviewControl.Content == null)
            {
                return;
            }

            FrameworkElement previewElement = (FrameworkElement)EditingPreviewControl.Content;

            Size innerSize = SizeUtils.GetInnerSize(
                new Size(previewElement.ActualWidth, previewElement.ActualHeight),
                new Size(this.ActualWidth, this.ActualHeight)
                );

            if (innerSize.IsEmpty)
            {
                return;
            }
            TextEditorContainer.Width = innerSize.Width;
            TextEditorContainer.Height = innerSize.Height;
            TextEditorContainer.Child = null;
            TextEditorContainer.ClipToBounds = true;

            var textContainer = new EditImageTextControl();
            if (CornerCropSize == 0)
            {
                textContainer.IsHitTestVisible = false;
            }
            textContainer.LoadTexts(photo, innerSize.Width, innerSize.Height);
            TextEditorContainer.Child = textContainer;
        }

        /// <summary>
        /// Measures imageRect as EditingImage's offset and size within EditingGrid, and stops while
        /// the image has no width yet, with no photo, or with an empty crop. A zero-width crop gets
        /// a default rect fitted to cropSize and marked as a pending save. An existing crop is
        /// converted to display units and not saved, so it is not written back right after being
        /// read.
        /// </summary>
        private void UpdateThumb()
        {
            var loc = EditingImage.TransformToAncestor(EditingGrid).Transform(new Point(0, 0));
            imageRect = new Rect(loc.X, loc.Y, EditingImage.ActualWidth, EditingImage.ActualHeight);

            if (imageRect.Width == 0)
            {
                return;
            }

            if (photo == null)
            {
                return;
            }
            var currentCropRect = photo.CropRect;

            if (currentCropRect.IsEmpty)
            {
                return;
            }

            if (photo.CropRect.Width == 0)
            {
                cropRect = SizeUtils.GetInnerRect(imageRect, cropSize, true);
                ApplyNewCropRect(cropRect, true);
            }
            else
            {                
                cropRect = ConvertCropFullRegionToTiny();                
                cropSize = SizeUtils.GetAdjustedSize(cropSize, cropRect.Size);
                ApplyNewCropRect(cropRect, false);
            }
        }
        /// <summary>
        /// The thumb's alignment gives one sign per axis. 1 is used for a left or top thumb, where
        /// dragging right or down shrinks the crop. -1 is used for right or bottom, where dragging
        /// grows it. 0 marks an axis the thumb does not move. For example, a top-left drag of
        /// (+10,+5) gives width w-10 and height h-5.
        /// </summary>
        private void WhenCornerCropThumbDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (CanMoveCrop)
            {
                Thumb thumb = (Thumb)sender;

                Rect candidateRect = cropRect;
                double newWidth = candidateRect.Width;
                double newHeight = candidateRect.Height;

                int elementFlow = 1;
                int verticalFlow = 1;
                if (thumb.VerticalAlignment == VerticalAlignment.Top)
                {
                    if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        elementFlow = 1;
                        verticalFlow = 1;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        elementFlow = 0;
                        verticalFlow = 1;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        elementFlow = -1;
                        verticalFlow = 1;
                    }
                }
                else if (thumb.VerticalAlignment == VerticalAlignment.Center)
                {
                    if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        elementFlow = 1;
                        verticalFlow = 0;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        elementFlow = -1;
                        verticalFlow = 0;
                    }
                }
                else if (thumb.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        elementFlow = 1;
                        verticalFlow = -1;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        elementFlow = 0;
                        verticalFlow = -1;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        elementFlow = -1;
                        verticalFlow = -1;
                    }
                }

                // Edge thumbs drive one axis from the drag and derive the other from the ratio. In
                // free crop mode the other side keeps its current value.
                if (elementFlow == 0)
                {
                    newHeight = candidateRect.Height - e.VerticalChange * verticalFlow;
                    newWidth = CalcNewCropWidth(newHeight);

                }
                else if (verticalFlow == 0)
                {
                    newWidth = candidateRect.Width - e.HorizontalChange * elementFlow;
                    newHeight = CalcNewCropHeight(newWidth);
                }
                else
                {
                    // Corner thumbs in free crop mode change both sides independently, each
                    // floored at minSize. With a fixed ratio, the floored candidate and the
                    // current size go through SizeUtils.GetInnerSize to get the final size.
                    if (photo != null && photo.IsFreeCrop)
                    {
                        var candiadateNewWidth = candidateRect.Width - e.HorizontalChange * elementFlow;
                        var candiadateNewHeight = candidateRect.Height - e.VerticalChange * verticalFlow;

                        newWidth = candiadateNewWidth > minSize ? candiadateNewWidth : minSize;
                        newHeight = candiadateNewHeight > minSize ? candiadateNewHeight : minSize;
                    }
                    else
                    {
                        var candiadateNewWidth = candidateRect.Width - e.HorizontalChange * elementFlow;
                        var candiadateNewHeight = candidateRect.Height - e.VerticalChange * verticalFlow;
                        candiadateNewWidth = candiadateNewWidth > minSize ? candiadateNewWidth : minSize;
                        candiadateNewHeight = candiadateNewHeight > minSize ? candiadateNewHeight : minSize;
                        var adaptedSize = SizeUtils.GetInnerSize(cropRect.Size, new Size(candiadateNewWidth, candiadateNewHeight));

                        newWidth = adaptedSize.Width;
                        newHeight = adaptedSize.Height;
                    }
                }


                // Edge thumbs are not floored above, so any result below minSize drops this drag
                // step.
                if (newHeight < minSize || newWidth < minSize)
                {
                    return;
                }

                // Moves the origin so the edge opposite the thumb stays put; center thumbs shift
                // by half so that axis stays centered. For example, a top-left thumb that narrows
                // the width from 200 to 190 moves X right by 10.
                if (thumb.VerticalAlignment == VerticalAlignment.Top)
                {
                    if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        candidateRect.X += candidateRect.Width - newWidth;
                        candidateRect.Y += candidateRect.Height - newHeight;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        candidateRect.X += (candidateRect.Width - newWidth) / 2;
                        candidateRect.Y += candidateRect.Height - newHeight;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        candidateRect.Y += candidateRect.Height - newHeight;
                    }
                }
                else if (thumb.VerticalAlignment == VerticalAlignment.Center)
                {
                    if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        candidateRect.X += candidateRect.Width - newWidth;
                        candidateRect.Y += (candidateRect.Height - newHeight) / 2;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        candidateRect.Y += (candidateRect.Height - newHeight) / 2;
                    }
                }
                else if (thumb.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        candidateRect.X += candidateRect.Width - newWidth;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        candidateRect.X += (candidateRect.Width - newWidth) / 2;
                    }
                    else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                    }
                }

                candidateRect.Width = newWidth;
                candidateRect.Height = newHeight;

                // Applied only when the whole rect lies inside the image. A step that would cross
                // an edge is dropped rather than clamped, so resizing stops at the border without
                // sliding the crop.
                if (imageRect.Contains(candidateRect))
                {
                    ApplyAndSaveNewCropRect(candidateRect);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// AttachPhoto does nothing if a CurrentPhoto change already attached the photo. It
        /// re-attaches after an Unloaded and Loaded cycle. With CornerCropSize zero, touch
        /// manipulation is turned off on every child of CropThumb.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            AttachPhoto();

            if (CornerCropSize == 0)
            {
                foreach (var item in CropThumb.Children.OfType<FrameworkElement>())
                {
                    item.IsManipulationEnabled = false;
                }
            }
        }

        /// <summary>
        /// Applies the vertical scale through ChangeCropWidth, which keeps the center and saves,
        /// then moves by the translation with a pending save. Inertia is stopped once the element
        /// leaves the control's bounds. When CornerCropSize is zero, the manipulation is cancelled.
        /// </summary>
        private void WhenManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (CornerCropSize > 0)
            {
                FrameworkElement element = (FrameworkElement)e.OriginalSource;

                Rect elementBounds = element.RenderTransform.TransformBounds(new Rect(element.RenderSize));
                Rect containerBounds = new Rect(this.RenderSize);

                ManipulationDelta delta = e.DeltaManipulation;

                if (e.IsInertial && !containerBounds.Contains(elementBounds))
                {
                    e.Complete();
                }


                ChangeCropWidth(cropRect.Width * delta.Scale.Y);

                Rect candidateRect = cropRect; //calc new translation
                candidateRect.X += delta.Translation.X;
                candidateRect.Y += delta.Translation.Y;
                ApplyNewCropRect(candidateRect, true);
            }
            else
            {
                e.Cancel();
            }
        }

        /// <summary>
        /// Uses the sender as the container, so deltas are reported relative to it.
        /// </summary>
        private void WhenManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            e.ManipulationContainer = (FrameworkElement)sender;
            e.Handled = true;
        }
        /// <summary>
        /// The control's own resize can move the image within EditingGrid, so imageRect and the
        /// thumb are measured again.
        /// </summary>
        private void WhenSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumb();
        }

        /// <summary>
        /// Removes the photo handlers while unloaded. WhenLoaded adds them back.
        /// </summary>
        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            DetachPhoto();
        }
    }
}
