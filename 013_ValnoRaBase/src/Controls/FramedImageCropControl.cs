/*
 * A WPF control for placing an image behind a frame: it pans the image by thumb drag and zooms it
 * by mouse wheel or by ZoomIn and ZoomOut. It reports the result as offsets in percent of the
 * frame size plus a scale factor. Initialize must run before the zoom and reset calls, since they
 * read the stored image and the control's actual size. A drag start records the image position,
 * and each drag delta moves the image relative to it. Every change raises Changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ValnoRa.Base.Utils;
using System.Windows.Media.Imaging;

namespace ValnoRa.Base.Controls {
	public partial class FramedImageCropControl : UserControl {
		public event EventHandler Changed;

		public double NewOffsetXInPerc {
			get {
				// Canvas left as a percent of frame width; left -50 with frame width 200 gives
				// -25.
				return Canvas.GetLeft( img ) * 100 / fr.Width;
			}
		}

		public double NewOffsetYInPerc {
			get {
				return Canvas.GetTop( img ) * 100 / fr.Height;
			}
		}

		public double NewScale {
			get {
				// Before Initialize sets originalWidth, this reports 1 instead of dividing by
				// zero.
				if( originalWidth == 0 ) return 1;
				return img.Width / originalWidth;
			}
		}

		private BitmapSource frame;
		private BitmapSource image;
		private double originalWidth;
		private double origX;
		private double origY;

		public FramedImageCropControl() {
			InitializeComponent();
		}

		public void Initialize( BitmapSource image, BitmapSource frame, double offsetXInPerc, double offsetYInPerc, double scale ) {
			this.image = image;
			this.frame = frame;

			img.Source = image;
			fr.Source = frame;

			bool resetScale = false;
			// A scale of 0 means reset: fit at scale 1 and center, ignoring the given offsets.
			if( scale == 0 ) {
				scale = 1;
				resetScale = true;
			}

			Rect imgRect = GetScaledImageRect( scale );
			img.Width = imgRect.Width;
			img.Height = imgRect.Height;

			// Only the first call takes the base width from the fitted width; later calls reuse
			// the stored value.
			if( originalWidth == 0 ) {
				originalWidth = img.Width;
			}
			// Dividing by the scale makes NewScale return it: fitted width 400 at scale 2 gives
			// img.Width 800 and originalWidth 400.
			if( !resetScale ) {
				originalWidth = originalWidth * 1 / scale;
			}

			double left = fr.Width * offsetXInPerc / 100;
			double top = fr.Height * offsetYInPerc / 100;
			// On reset, the centered position from GetScaledImageRect replaces the percent
			// offsets.
			if( resetScale ) {
				left = imgRect.X;
				top = imgRect.Y;
			}

			Canvas.SetLeft( img, left );
			Canvas.SetTop( img, top );

			OnChanged();
		}

		public void Reset() {
			// Changed is raised inside Initialize and again here.
			Initialize( image, frame, 0, 0, 0 );
			OnChanged();
		}

		public void ZoomIn() {
			// The step is one twentieth of the larger pixel side; 1000x800 pixels gives 50.
			double incrementAmont = Math.Max( image.PixelWidth, image.PixelHeight ) / 20d;
			double w = img.Width;
			double h = img.Height;
			img.Width += incrementAmont;
			// Height follows the width ratio to keep the aspect.
			img.Height = img.Height * img.Width / w;
			// Shifting by half the size change keeps the image's center in place.
			Canvas.SetLeft( img, Canvas.GetLeft( img ) + ( w - img.Width ) / 2 );
			Canvas.SetTop( img, Canvas.GetTop( img ) + ( h - img.Height ) / 2 );
			OnChanged();
		}

		public void ZoomOut() {
			double incrementAmont = Math.Max( image.PixelWidth, image.PixelHeight ) / 20d;
			double w = img.Width;
			double h = img.Height;
			// Refuses a step that would make the width zero or negative.
			if( w - incrementAmont <= 0 ) return;
			img.Width -= incrementAmont;
			img.Height = img.Height * img.Width / w;
			Canvas.SetLeft( img, Canvas.GetLeft( img ) + ( w - img.Width ) / 2 );
			Canvas.SetTop( img, Canvas.GetTop( img ) + ( h - img.Height ) / 2 );
			OnChanged();
		}

		protected override void OnMouseWheel( MouseWheelEventArgs e ) {
			base.OnMouseWheel( e );
			// A positive wheel delta zooms in; zero or negative zooms out.
			if( e.Delta > 0 ) {
				ZoomIn();
			} else {
				ZoomOut();
			}
		}

		#region Methods

		private Rect GetScaledImageRect( double scaleValue ) {
			Rect canvasRect = new Rect( 0, 0, this.ActualWidth, this.ActualHeight );
			Size size = new Size( image.PixelWidth, image.PixelHeight );
			// The image is sized to cover the whole control, then centered.
			Rect rect = SizeUtils.GetOuterRect( canvasRect, size );

			// Scaling is about the rect's center; width 400 at scale 1.5 moves X left by 100 and
			// widens to 600.
			double sign = ( scaleValue >= 1.0 ) ? -1 : 1;
			rect.X += sign * Math.Abs( rect.Width - rect.Width * scaleValue ) / 2;
			rect.Y += sign * Math.Abs( rect.Height - rect.Height * scaleValue ) / 2;
			rect.Height *= scaleValue;
			rect.Width *= scaleValue;
			return rect;
		}

		private void OnChanged() {
			DelegateUtils.Invoke( Changed, this, EventArgs.Empty );
		}

		#endregion

		#region "Drag shiz"

		private void WhenThumbDragDelta( object sender, DragDeltaEventArgs e ) {
			double dx = e.HorizontalChange;
			double dy = e.VerticalChange;

			double origX = this.origX;
			double origY = this.origY;

			Rect r = new Rect( Canvas.GetLeft( img ), Canvas.GetTop( img ), img.Width, img.Height );

			Rect rFrame = new Rect( 0, 0, fr.Width, fr.Height );

			Rect p = r;
			// The new position is the drag-start position plus the reported change.
			p.X = origX + dx;
			p.Y = origY + dy;

			// be sure not to get outside of control
			if( !AllowsWhiteMargins ) {
				// These clamps keep the image covering the frame on every side.
				if( p.Y + p.Height < rFrame.Y + rFrame.Height ) {
					p.Y = rFrame.Y + rFrame.Height - p.Height;
				}
				if( p.Y > rFrame.Y ) {
					p.Y = rFrame.Y;
				}
				if( p.X + p.Width < rFrame.X + rFrame.Width ) {
					p.X = rFrame.X + rFrame.Width - p.Width;
				}
				if( p.X > rFrame.X ) {
					p.X = rFrame.X;
				}
			}

			Canvas.SetLeft( img, p.X );
			Canvas.SetTop( img, p.Y );

			OnChanged();
		}

		/* O----> X
		 * |
		 * |
		 * V 
		 * Y 
		 */
		private void WhenThumbDragStarted( object sender, DragStartedEventArgs e ) {
			// Stored for WhenThumbDragDelta.
			origX = Canvas.GetLeft( img );
			origY = Canvas.GetTop( img );
		}

		#endregion

		#region SizeUtils

		internal class SizeUtils {
			public static Rect GetOuterRect( Rect rect, Size proportion ) {
				Size innerRect = GetOuterSize( proportion, rect.Size );
				return new Rect( rect.X + rect.Width / 2 - innerRect.Width / 2, rect.Y + rect.Height / 2 - innerRect.Height / 2, innerRect.Width, innerRect.Height );
			}

			/// <summary>
			/// Returns the smallest size with the first argument's aspect that covers the second;
			/// 1000x500 over 400x400 gives 800x400.
			/// </summary>
			public static Size GetOuterSize( Size size, Size proportion ) {
				double k1 = size.Height / size.Width;
				double k2 = proportion.Height / proportion.Width;
				double width = proportion.Width;
				double height = width * k1;

				if( k1 < k2 ) {
					height = proportion.Height;
					width = height / k1;
				}

				return new Size( width, height );
			}
		}

		#endregion

		private bool AllowsWhiteMargins {
			get { return true; }
		}
	}
}
