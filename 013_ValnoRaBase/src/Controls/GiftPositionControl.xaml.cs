/*
 * Lets the user pan and zoom a user image inside a hole of a background image, and reports the
 * visible part as percentages of the image. Initialize must run first, after layout: it sizes
 * mainCanvas, places userImageCanvas over the hole, and sizes and offsets userImageControl so the
 * requested crop fills that canvas. ZoomIn, ZoomOut, thumb drags and Reset all pass their new
 * rectangle to ApplyNewRect, which keeps the image covering the canvas. Each then raises Changed
 * so listeners can read GetCropRectInPerc. resetValue, shared by these paths, holds the layout
 * from before the first accepted change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Shapes;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Controls
{
    public partial class GiftPositionControl : UserControl
    {
        public GiftPositionControl()
        {
            InitializeComponent();
        }

        Rect cropRectInPerc;
        /// <summary>
        /// Left and top of userImageControl captured when a thumb drag starts; WhenThumbDragDelta
        /// adds the drag offsets to these.
        /// </summary>
        double origX;
        double origY;
        BitmapSource userImage;

        public event EventHandler Changed;

        /// <summary>
        /// Inverts the layout from Initialize by dividing the image's negated canvas offset, and
        /// the canvas size, by the displayed image size. Example: an image shown 400 wide at left
        /// -100 in a 200-wide canvas gives X = 100*100/400 = 25 and Width = 200*100/400 = 50.
        /// </summary>
        public Rect GetCropRectInPerc()
        {
            return new Rect
            {
                X = Canvas.GetLeft(this.userImageControl) * -1 * 100.0 / userImageControl.Width,
                Y = Canvas.GetTop(this.userImageControl) * -1 * 100.0 / userImageControl.Height,
                Width = (userImageCanvas.Width * 100.0 / userImageControl.Width),
                Height = (userImageCanvas.Height * 100.0 / userImageControl.Height)
            };
        }
        public EditImageTextControl GetTextControl()
        {
            return textControl;
        }
        /// <summary>
        /// Must run after layout, because mainCanvas is sized from ActualWidth and ActualHeight.
        /// cropRectInPerc is in percent of the user image, and holePositionBasedOnBackgroundImage
        /// is in background image pixels. A null backgroundImage makes the user image's own size
        /// and bounds stand in for it.
        /// </summary>
        public void Initialize(BitmapSource backgroundImage, BitmapSource userImage, Rect cropRectInPerc, Rect holePositionBasedOnBackgroundImage, BitmapSource imageMaskImage, BitmapSource overlayImage, bool textControlPositionBasedOnBackgroundImage)
        {
            // Holds the same percentage values as the parameter; the pixel conversion is
            // cropRectInPixel below.
            Rect cropRectInPx = cropRectInPerc;

            Size backgroundImageSize = backgroundImage != null ?
                new Size(backgroundImage.PixelWidth, backgroundImage.PixelHeight) :
                new Size(userImage.PixelWidth, userImage.PixelHeight);

            Size backgroundImageContainerSize = SizeUtils.GetInnerSize(backgroundImageSize, new Size(this.ActualWidth, this.ActualHeight));

            // Without a background, the hole is the whole user image, matching the size chosen
            // above.
            if (backgroundImage == null)
            {
                holePositionBasedOnBackgroundImage = new Rect(0, 0, userImage.PixelWidth, userImage.PixelHeight);
            }

            this.mainCanvas.Width = backgroundImageContainerSize.Width;
            this.mainCanvas.Height = backgroundImageContainerSize.Height;

            // Percent to user image pixels, e.g. X of 25% on a 1000 px wide image gives 250.
            Rect cropRectInPixel = new Rect(
                cropRectInPx.X * userImage.PixelWidth / 100.0,
                cropRectInPx.Y * userImage.PixelHeight / 100.0,
                cropRectInPx.Width * userImage.PixelWidth / 100.0,
                cropRectInPx.Height * userImage.PixelHeight / 100.0);

            Rect innerRect = SizeUtils.GetReducedRect2(
                new Size(backgroundImageSize.Width, backgroundImageSize.Height),
                holePositionBasedOnBackgroundImage,
                new Rect(0, 0, this.mainCanvas.Width, this.mainCanvas.Height));

            // A supplied mask image takes precedence; otherwise a rectangular mask is built from
            // the hole, so the overlay canvas shows only inside it.
            if (imageMaskImage != null)
            {
                prCanvasOver.OpacityMask = new ImageBrush() { ImageSource = imageMaskImage };
            }
            else
            {
                prCanvasOver.OpacityMask = GetImageMaskByPosition(innerRect);
            }

            Rect userImageOuterRect = SizeUtils.GetOuterRect(
                new Rect(innerRect.X, innerRect.Y, innerRect.Width, innerRect.Height),
                cropRectInPixel.Size);


            Canvas.SetLeft(userImageCanvas, userImageOuterRect.X);
            Canvas.SetTop(userImageCanvas, userImageOuterRect.Y);
            userImageCanvas.Width = userImageOuterRect.Width;
            userImageCanvas.Height = userImageOuterRect.Height;

            // The border gets the same rectangle as userImageCanvas so it frames the viewport
            // exactly.
            Canvas.SetLeft(userImageCanvasBorder, userImageOuterRect.X);
            Canvas.SetTop(userImageCanvasBorder, userImageOuterRect.Y);
            userImageCanvasBorder.Width = userImageOuterRect.Width;
            userImageCanvasBorder.Height = userImageOuterRect.Height;

            this.cropRectInPerc = cropRectInPerc;
            this.userImage = userImage;

            overlayImageControl.Source = overlayImage;
            userImageControl.Source = userImage;
            backgroundImageControl.Source = backgroundImage;

            // Scales the whole image so the crop part exactly fills the canvas. A 200-wide canvas
            // and a 50% crop width give a 400-wide image. A crop X of 250 px on a 1000 px image
            // becomes 250*400/1000 = 100, and the negative offset below places it at left -100.
            Rect userimageRect = new Rect();
            userimageRect.Width = userImageCanvas.Width * 100.0 / cropRectInPerc.Width;
            userimageRect.Height = userImageCanvas.Height * 100.0 / cropRectInPerc.Height;
            userimageRect.X = cropRectInPixel.X * userimageRect.Width / userImage.PixelWidth;
            userimageRect.Y = cropRectInPixel.Y * userimageRect.Height / userImage.PixelHeight;

            userImageControl.Width = userimageRect.Width;
            userImageControl.Height = userimageRect.Height;
            Canvas.SetLeft(userImageControl, -1 * userimageRect.X);
            Canvas.SetTop(userImageControl, -1 * userimageRect.Y);

            // The text area defaults to the same rectangle as the image viewport, or to the whole
            // canvas when the flag asks for positioning against the background.
            Rect textControlSize = SizeUtils.GetOuterRect(innerRect, cropRectInPixel.Size);

            if (textControlPositionBasedOnBackgroundImage)
            {
                textControlSize = new Rect(0, 0, this.mainCanvas.Width, this.mainCanvas.Height);
            }

            Canvas.SetLeft(textControl, textControlSize.X);
            Canvas.SetTop(textControl, textControlSize.Y);
            textControl.Width = textControlSize.Width;
            textControl.Height = textControlSize.Height;

            // Raised once so listeners pick up the initial crop.
            OnChanged();
        }

        /// <summary>
        /// Null until the first accepted ApplyNewRect, then the userImageControl rectangle from
        /// before that change; it is never cleared, so Reset always returns to that first state.
        /// </summary>
        Nullable<Rect> resetValue = null;

        /// <summary>
        /// With nothing applied yet there is no stored state, and only Changed is raised. Restoring
        /// goes through ApplyNewRect, so the saved rectangle is bounds-checked again.
        /// </summary>
        public void Reset()
        {
            if (resetValue.HasValue)
            {
                ApplyNewRect(resetValue.Value);
            }

            OnChanged();
        }
        /// <summary>
        /// Grows the width by a twentieth of the larger side, scales the height by the same factor,
        /// and shifts left and top by half the growth so the centre stays put. Example: 400x300 at
        /// (-100,-50) gives a step of 20, a size of 420x315 and a position of (-110,-57.5).
        /// ApplyNewRect may then clamp that position.
        /// </summary>
        public void ZoomIn()
        {
            double changeWidth = Math.Max(this.userImageControl.Width, this.userImageControl.Height) / 20.0;

            double oldWidth = this.userImageControl.Width;
            double oldHeight = this.userImageControl.Height;

            Rect newImageRect = new Rect();
            newImageRect.Width = this.userImageControl.Width + changeWidth;
            newImageRect.Height = this.userImageControl.Height * newImageRect.Width / oldWidth;
            newImageRect.X = Canvas.GetLeft(this.userImageControl) + (oldWidth - newImageRect.Width) / 2;
            newImageRect.Y = Canvas.GetTop(this.userImageControl) + (oldHeight - newImageRect.Height) / 2;

            ApplyNewRect(newImageRect);

            OnChanged();
        }
        /// <summary>
        /// Mirror of ZoomIn with the step subtracted. A step that would make the image smaller than
        /// the canvas in either dimension is ignored by ApplyNewRect, so zooming out stops at the
        /// last step that still covers the canvas.
        /// </summary>
        public void ZoomOut()
        {
            double changeWidth = Math.Max(this.userImageControl.Width, this.userImageControl.Height) / 20.0;

            double oldWidth = this.userImageControl.Width;
            double oldHeight = this.userImageControl.Height;

            Rect newImageRect = new Rect();
            newImageRect.Width = this.userImageControl.Width - changeWidth;
            newImageRect.Height = this.userImageControl.Height * newImageRect.Width / oldWidth;
            newImageRect.X = Canvas.GetLeft(this.userImageControl) + (oldWidth - newImageRect.Width) / 2;
            newImageRect.Y = Canvas.GetTop(this.userImageControl) + (oldHeight - newImageRect.Height) / 2;

            ApplyNewRect(newImageRect);

            OnChanged();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Any non-positive delta, including zero, zooms out.
            if (e.Delta > 0)
            {
                ZoomIn();
            }
            else
            {
                ZoomOut();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Escape)
            {
                Reset();
            }
        }

        /// <summary>
        /// Keeps the image covering the whole viewport. Sizes within 0.01 of the canvas snap to it,
        /// a smaller size rejects the rectangle and leaves the image unchanged, and the position is
        /// clamped so X lies between canvas width minus image width and 0, and Y likewise. Example:
        /// canvas 200 and image 420 allow X from -220 to 0, so X 10 becomes 0 and X -300 becomes
        /// -220.
        /// </summary>
        private void ApplyNewRect(Rect newImageRect)
        {
            // The snap lets a rectangle left a hair below the canvas size by the proportional
            // arithmetic still pass the size checks below.
            if (Math.Abs(newImageRect.Width - this.userImageCanvas.Width) < 0.01)
            {
                newImageRect.Width = this.userImageCanvas.Width;
            }

            if (Math.Abs(newImageRect.Height - this.userImageCanvas.Height) < 0.01)
            {
                newImageRect.Height = this.userImageCanvas.Height;
            }

            if (newImageRect.Width < this.userImageCanvas.Width)
            {
                return;
            }
            if (newImageRect.Height < this.userImageCanvas.Height)
            {
                return;
            }

            Rect boundRect = new Rect(0, 0, this.userImageCanvas.Width, this.userImageCanvas.Height);

            // The size checks above guarantee the image is at least as tall and wide as the
            // bounds, so the far-edge clamp and the near-edge clamp can never pull against each
            // other.
            if (newImageRect.Y + newImageRect.Height < (boundRect.Y + boundRect.Height))
            {
                newImageRect.Y = boundRect.Y + boundRect.Height - newImageRect.Height;
            }
            if (newImageRect.Y > boundRect.Y)
            {
                newImageRect.Y = boundRect.Y;
            }

            if (newImageRect.X + newImageRect.Width < boundRect.X + boundRect.Width)
            {
                newImageRect.X = boundRect.X + boundRect.Width - newImageRect.Width;
            }
            if (newImageRect.X > boundRect.X)
            {
                newImageRect.X = boundRect.X;
            }

            // Captured just before the first change is written, so it holds the pre-change layout.
            if (!resetValue.HasValue)
            {
                resetValue = new Rect(Canvas.GetLeft(this.userImageControl), Canvas.GetTop(this.userImageControl), this.userImageControl.Width, this.userImageControl.Height);
            }

            Canvas.SetLeft(this.userImageControl, newImageRect.X);
            Canvas.SetTop(this.userImageControl, newImageRect.Y);
            this.userImageControl.Width = newImageRect.Width;
            this.userImageControl.Height = newImageRect.Height;
        }
        /// <summary>
        /// Builds an opacity mask the size of mainCanvas with an opaque black rectangle over the
        /// hole. Only opaque areas of an opacity mask let content show, so the masked canvas is
        /// visible only inside the rectangle.
        /// </summary>
        private Brush GetImageMaskByPosition(Rect holePositionBasedOnCanvas)
        {
            Canvas maskCanvas = new Canvas();
            maskCanvas.Width = this.mainCanvas.Width;
            maskCanvas.Height = this.mainCanvas.Height;
            // A transparent rather than null background makes the canvas render its full area. The
            // brush therefore spans the whole canvas, and the rectangle keeps its position instead
            // of being stretched to fill the brush.
            maskCanvas.Background = Brushes.Transparent;

            Rectangle rect = new Rectangle();
            rect.Fill = Brushes.Black;
            rect.Width = holePositionBasedOnCanvas.Width;
            rect.Height = holePositionBasedOnCanvas.Height;

            Canvas.SetLeft(rect, holePositionBasedOnCanvas.X);
            Canvas.SetTop(rect, holePositionBasedOnCanvas.Y);

            maskCanvas.Children.Add(rect);

            VisualBrush imageMaskBrush = new VisualBrush();
            imageMaskBrush.Visual = maskCanvas;

            return imageMaskBrush;
        }

        private void OnChanged()
        {
            DelegateUtils.Invoke(this.Changed, this, EventArgs.Empty);
        }
        private void WhenThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {

        }
        /// <summary>
        /// Sets the new position to the start position saved in WhenThumbDragStarted plus the drag
        /// offsets, keeping the current size; ApplyNewRect then clamps it to the canvas bounds.
        /// </summary>
        private void WhenThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            double change = e.HorizontalChange;
            double changeV = e.VerticalChange;

            double curXV = this.origX;
            double curYV = this.origY;

            Rect newImageRect = new Rect(Canvas.GetLeft(this.userImageControl), Canvas.GetTop(this.userImageControl), this.userImageControl.Width, this.userImageControl.Height);

            newImageRect.X = (curXV + change);
            newImageRect.Y = (curYV + changeV);

            ApplyNewRect(newImageRect);
            OnChanged();
        }
        /// <summary>
        /// Must run before any delta so origX and origY hold the position the offsets are measured
        /// from.
        /// </summary>
        private void WhenThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            origX = Canvas.GetLeft(this.userImageControl);
            origY = Canvas.GetTop(this.userImageControl);
        }
    }
}
