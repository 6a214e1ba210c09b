/*
 * A WPF control in which the user drags a line over a photo and types the real length in
 * millimetres that the line stands for. From that the code works out the printed size of the whole
 * photo and keeps only the products whose output channel can hold it. Canvas mouse handlers start,
 * stretch and end the red measuring line, and the key previews re-run UpdateLine so Ctrl or Shift
 * can snap the line mid-drag. Two yellow crosshair lines follow the pointer. Validate runs
 * silently on mouse-up and on text change, and with messages through Confirm; it writes the
 * measure-print sizes into the PhotoItem and refills the product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.Library;
using Point = System.Windows.Point;
using ValnoRa.Base.Utils;



namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public partial class MeasurePrintControl : IConfirmable
	{
		#region Enums
		private enum LineType
		{
			Diagonal,
			Horizontal,
			Vertical
		}
		#endregion

		#region Fields
		/// <summary>
		/// True only from a left-button press on the canvas until the next mouse-up; UpdateLine
		/// does nothing outside that span.
		/// </summary>
		private bool isDragging;
		/// <summary>
		/// Red measuring line, created on the first left press and reused after that; while it is
		/// null, Validate reports that no line is present.
		/// </summary>
		private Line line;
		private LineType lineType;
		private Point startPoint;
		/// <summary>
		/// Yellow crosshairs, shown while the pointer is over the canvas and stretched across the
		/// displayed image on each mouse move.
		/// </summary>
		private readonly Line horizontalLine;
		private readonly Line verticalLine;
		private readonly ICollection<Key> horizontalLineControlKeys;
		private readonly ICollection<Key> verticalLineControlKeys;
		private readonly PhotoItem photoItem;
		private readonly ICollection<Product> products;
		#endregion

		#region Constructors
		public MeasurePrintControl() { InitializeComponent(); }
		public MeasurePrintControl(PhotoItem photoItem, ICollection<Product> products) : this()
		{
			this.photoItem = photoItem;
			this.products = products;

			// The constructor needs photoItem, because its image is shown here and its pixel size
			// is read in Validate.
			WorkingImage.Source = photoItem.Original;

			horizontalLine = CreateAndAddMonitorLine();
			verticalLine = CreateAndAddMonitorLine();

			horizontalLineControlKeys = new List<Key>
			                            	{
			                            		Key.LeftCtrl,
			                            		Key.RightCtrl
			                            	};
			verticalLineControlKeys = new List<Key>
			                          	{
			                          		Key.LeftShift,
			                          		Key.RightShift
			                          	};

			WorkingCanvas.MouseEnter += (sender, e) =>
			                            	{
			                            		horizontalLine.Visibility = Visibility.Visible;
			                            		verticalLine.Visibility = Visibility.Visible;
			                            	};
			WorkingCanvas.MouseLeave += (sender, e) =>
			                            	{
			                            		horizontalLine.Visibility = Visibility.Hidden;
			                            		verticalLine.Visibility = Visibility.Hidden;
			                            	};
			// A silent Validate keeps the product list in step with the typed measure, without
			// popping up messages while the user types.
			MeasureInMmTextBox.TextChanged += (sender, e) => Validate(false);

			MeasureInMmTextBox.Focus();
		}
		#endregion

		#region Properties
		public Product SelectedProduct { get { return ProductsListBox.SelectedItem as Product; } }
		#endregion

		#region Methods
		public bool Confirm() { return Validate(true); }
		/// <summary>
		/// Re-running UpdateLine on key down and key up lets pressing or releasing Ctrl or Shift
		/// re-snap the line while the mouse stays still.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			UpdateLine();
		}
		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			base.OnPreviewKeyUp(e);
			UpdateLine();
		}
		private Line CreateAndAddMonitorLine()
		{
			Line newLine = new Line { Stroke = Brushes.Yellow, StrokeThickness = 2 };
			WorkingCanvas.Children.Add(newLine);

			return newLine;
		}
		private void UpdateLine()
		{
			if(!isDragging) return;

			Point mousePosition = Mouse.GetPosition(WorkingCanvas);

			// Ctrl is checked first, so it wins when both Ctrl and Shift are held.
			if(horizontalLineControlKeys.Any(x => Keyboard.IsKeyDown(x))) lineType = LineType.Horizontal;
			else if(verticalLineControlKeys.Any(x => Keyboard.IsKeyDown(x))) lineType = LineType.Vertical;
			else lineType = LineType.Diagonal;

			if(lineType == LineType.Diagonal)
			{
				line.X1 = startPoint.X;
				line.Y1 = startPoint.Y;
				line.X2 = mousePosition.X;
				line.Y2 = mousePosition.Y;

				horizontalLine.Visibility = Visibility.Visible;
				verticalLine.Visibility = Visibility.Visible;
			}
			else if(lineType == LineType.Horizontal)
			{
				// Only X follows the pointer and Y stays pinned to the start point; the horizontal
				// crosshair is hidden because the line itself lies along it.
				line.X1 = Math.Min(startPoint.X, mousePosition.X);
				line.X2 = Math.Max(startPoint.X, mousePosition.X);
				line.Y1 = startPoint.Y;
				line.Y2 = startPoint.Y;

				horizontalLine.Visibility = Visibility.Hidden;
				verticalLine.Visibility = Visibility.Visible;
			}
			else if(lineType == LineType.Vertical)
			{
				line.Y1 = Math.Min(startPoint.Y, mousePosition.Y);
				line.Y2 = Math.Max(startPoint.Y, mousePosition.Y);
				line.X1 = startPoint.X;
				line.X2 = startPoint.X;

				horizontalLine.Visibility = Visibility.Visible;
				verticalLine.Visibility = Visibility.Hidden;
			}
		}
		private bool Validate(bool ui)
		{
			const double minDistanceInPx = 5;

			if(line == null)
			{
				if(ui) ViewUtils.DisplayMessage(this, "S_Controls_MeasurePrint_LineNotPresent");
				return false;
			}

			double lineWidth = Math.Abs(line.X2 - line.X1);
			double lineHeight = Math.Abs(line.Y2 - line.Y1);
			// A line is rejected only when both sides are under 5 px, so a 3 by 40 line passes.
			if (lineWidth < minDistanceInPx && lineHeight < minDistanceInPx)
			{
				if (ui) ViewUtils.DisplayMessage(this, "S_Controls_MeasurePrint_LineIsShort");
				return false;
			}

			double measureInMm;
			if (!(Double.TryParse(MeasureInMmTextBox.Text, out measureInMm)))
			{
				if(ui)
				{
					MeasureInMmTextBox.Focus();
					ViewUtils.DisplayMessage(this, "S_Controls_MeasurePrint_MeasureNotValid");                
				}
				return false;
			}

			if (measureInMm <= 0)
			{
				if (ui)
				{
					MeasureInMmTextBox.Focus();
					ViewUtils.DisplayMessage(this, "S_Controls_MeasurePrint_MeasureNotValid");
				}
				return false;
			}

			// The typed length is spread over the line's sides in proportion: for a 30 by 40 line
			// the hypotenuse is 50, so if the measure converts to 100 px the sides become 60 and
			// 80.
			double measureInPx = Base.Utils.MeasureUtils.ConvertMmToPx(measureInMm);
			double hypotenuse = Math.Pow(lineWidth*lineWidth + lineHeight*lineHeight, 0.5);
			double newRealWidthInPx = lineWidth*measureInPx/hypotenuse;
			double newRealHeightInPx = lineHeight*measureInPx/hypotenuse;

			// Maps the on-screen line onto the photo's own pixels; a 2000 px wide photo shown 500
			// wide turns a 30 wide line into 120 source pixels.
			double srcWidth = (photoItem.PixelWidth*lineWidth)/WorkingImage.ActualWidth;
			double srcHeight = (photoItem.PixelHeight*lineHeight)/WorkingImage.ActualHeight;

			double finalWidthInPx = 0;
			double finalHeightInPx = 0;
			
			// Taking the longer side as the reference means a purely horizontal or vertical line
			// never divides by a zero source size; on a tie the height branch is used.
			if (newRealWidthInPx > newRealHeightInPx)
			{
				photoItem.MeasurePrintDestinationSizeInPx = (int) newRealWidthInPx;
				photoItem.MeasurePrintSourceSizeInPixel= Convert.ToInt32(srcWidth);

				// measureInPx divided by the source size gives output pixels per photo pixel, and
				// that scale is applied to the whole photo.
				finalWidthInPx = photoItem.PixelWidth*measureInPx/srcWidth;
				finalHeightInPx = photoItem.PixelHeight*measureInPx/srcWidth;
			}
			else
			{
				photoItem.MeasurePrintDestinationSizeInPx = (int) newRealHeightInPx;
				photoItem.MeasurePrintSourceSizeInPixel = Convert.ToInt32(srcHeight);

				finalWidthInPx = photoItem.PixelWidth*measureInPx/srcHeight;
				finalHeightInPx = photoItem.PixelHeight*measureInPx/srcHeight;
			}

			// A product is kept if the photo fits its channel either upright or rotated by a
			// quarter turn.
			var products = this.products.Where(p =>
				(
                    finalWidthInPx <= p.DefaultOutputProfileChannel.MaxWidth
                    && finalHeightInPx <= p.DefaultOutputProfileChannel.MaxHeight
				) || (
					finalHeightInPx <= p.DefaultOutputProfileChannel.MaxWidth
					&& finalWidthInPx <= p.DefaultOutputProfileChannel.MaxHeight
				)).ToList();

			ProductsListBox.ItemsSource = products;

			// The first product is picked only when the filtered list has items and nothing is
			// selected.
			if (products.Count > 0 && ProductsListBox.SelectedItem == null)
				ProductsListBox.SelectedIndex = 0;

			// An empty filtered list leaves nothing selected, so validation fails.
			if(ProductsListBox.SelectedItem == null)
			{
				if(ui) ViewUtils.DisplayMessage(this, "S_Controls_MeasurePrint_NoProductsAvailable");
				return false;
			}
            
			return true;
		}
		#endregion

		#region Event Handler & Delegate Methods

		/// <summary>
		/// A new press moves the start of the existing line instead of adding another one; X2 and
		/// Y2 keep their old values until the next move.
		/// </summary>
		private void WhenWorkingCanvasPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if(e.LeftButton == MouseButtonState.Pressed)
			{
				if(line == null)
				{
					line = new Line { Stroke = Brushes.Red, StrokeThickness = 4 };
					WorkingCanvas.Children.Add(line);
				}

				startPoint = e.GetPosition(WorkingCanvas);
				line.X1 = startPoint.X;
				line.Y1 = startPoint.Y;

				isDragging = true;
			}
		}

		/// <summary>
		/// The crosshairs track the pointer even when no drag is under way.
		/// </summary>
		private void WhenWorkingCanvasPreviewMouseMove(object sender, MouseEventArgs e)
		{
			Point mousePosition = e.GetPosition(WorkingCanvas);

			horizontalLine.X1 = 0;
			horizontalLine.X2 = WorkingImage.ActualWidth;
			horizontalLine.Y1 = mousePosition.Y;
			horizontalLine.Y2 = mousePosition.Y;

			verticalLine.X1 = mousePosition.X;
			verticalLine.X2 = mousePosition.X;
			verticalLine.Y1 = 0;
			verticalLine.Y2 = WorkingImage.ActualHeight;

			UpdateLine();
		}

		/// <summary>
		/// Any button release ends the drag, refreshes the product list silently and puts focus
		/// back on the measure box.
		/// </summary>
		private void WhenWorkingCanvasPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			isDragging = false;
			Validate(false);
			MeasureInMmTextBox.Focus();
		}

		#endregion
	}
}
