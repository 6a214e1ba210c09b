/*
 * Supplies the on-screen handles for one ImageTextControl, taken from its DataContext: delete,
 * edit, and a thumb that rotates and resizes at the same time. Each handler re-reads the
 * DataContext into element. The rotate/resize drag-start handler captures the parent, centre
 * point, start vector and initial angle that the delta handler then uses. Changes are written back
 * through SaveToTexts on the EditImageTextControl ancestor, both on mouse up and after a deletion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ValnoRa.Base.Controls
{
    public partial class ImageTextDragControl : UserControl
    {
        /// <summary>
        /// Values captured at rotate/resize drag start, in the parent's coordinates; element stays
        /// null until a handler reads the DataContext.
        /// </summary>
        private Point centerPoint;
        private ImageTextControl element;
        private double initialAngle;
        private FrameworkElement parent;
        private Vector startVector;

        public ImageTextDragControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any mouse release over the handles saves through the ancestor editor, but only after
        /// some handler has set element.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (element != null)
            {
                EditImageTextControl editImageTextControl = WindowsUtils.FindAncestor<EditImageTextControl>(element);
                if (editImageTextControl != null)
                {
                    editImageTextControl.SaveToTexts();
                }
            }
        }

        private void WhenDeleteButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            element = this.DataContext as ImageTextControl;

            if (element != null)
            {
                Panel parent = element.Parent as Panel;

                if (parent != null)
                {
                    // The ancestor must be looked up before removal, because a removed element no
                    // longer sits in the editor's tree.
                    EditImageTextControl editImageTextControl = WindowsUtils.FindAncestor<EditImageTextControl>(element);

                    parent.Children.Remove(element);

                    editImageTextControl.SaveToTexts();

                    e.Handled = true;
                }
            }
        }
        private void WhenEditButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            element = this.DataContext as ImageTextControl;
            element.EditText();
        }
        /// <summary>
        /// Rotation adds the signed angle from the drag-start vector to the current centre-to-mouse
        /// vector, rounded to whole degrees, to the starting angle, so the element turns with the
        /// pointer around its centre. Resizing grows the width by the horizontal drag change, with
        /// a floor of a twentieth of the height, and scales the height to keep the aspect ratio.
        /// Example: 200x50 with a change of +20 becomes 220x55; the floor there is 2.5.
        /// </summary>
        private void WhenResizeRotateThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            Point position = Mouse.GetPosition(this.parent);

            Vector centerToMouseVector = Point.Subtract(position, this.centerPoint);

            double angle = System.Windows.Vector.AngleBetween(this.startVector, centerToMouseVector);
            this.element.Angle = this.initialAngle + Math.Round(angle, 0);

            double originalWidth = element.ActualWidth;
            double originalHeight = element.ActualHeight;

            double changeWidth = e.HorizontalChange;

            double widthMinimum = originalHeight / 20.0;
            double newWidth = Math.Max(element.ActualWidth + changeWidth, widthMinimum);
            element.Width = newWidth;
            element.Height = (element.Width / originalWidth) * originalHeight;

            // Re-centres on the point captured at drag start, so resizing grows equally on both
            // sides and the element does not drift. Example: width 220 around centre x 300 gives
            // left 190.
            Canvas.SetLeft(this.element, this.centerPoint.X - (element.Width / 2.0));
            Canvas.SetTop(this.element, this.centerPoint.Y - (element.Height / 2.0));

            this.element.InvalidateMeasure();
        }

        /// <summary>
        /// Leaves the captured values unset when the DataContext is not an ImageTextControl or its
        /// parent is not a FrameworkElement.
        /// </summary>
        private void WhenResizeRotateThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            this.element = DataContext as ImageTextControl;

            if (element != null)
            {
                // Store a reference to the Parent Visual of this Control
                this.parent = this.element.Parent as FrameworkElement;
                if (this.parent != null)
                {
                    // We need the absolute center point of the element
                    // Relative Origin (0.5, 0.5) is the middle of the element
                    this.centerPoint = this.element.TranslatePoint(new Point(
                      this.element.ActualWidth * this.element.RenderTransformOrigin.X,
                      this.element.ActualHeight * this.element.RenderTransformOrigin.Y),
                      this.parent);

                    // Get the Size and Position of the Mouse
                    Point position = Mouse.GetPosition(this.parent);

                    // Store a Vector that points from the Mouse Pointer to the Center Point
                    this.startVector = Point.Subtract(position, this.centerPoint);

                    // Store the Initial Angle of the element
                    this.initialAngle = this.element.Angle;
                }
            }
        }
    }
}
