using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using ValnoRa.Base;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.DiLand.Flexy.Controls {
    /// <summary>
    /// Used to resize, rotate and move an element, showing in a page
    /// </summary>
    public class FlexyPageItemAdornerControl : Control {
        #region Members
        private Thumb bottomResizeThumb; //a thumb for resizing when bottom side is dragged
        private Point centerPoint; //stores the center point of element; determined when mouse is down
        private Button deleteButton; //a button for deleting the element
        private Button editButton; // a button for editing the element
        private double initialAngle; //determined when mouse is down, stores the initial angle of element
        private double initialX;
        private double initialY;
        private Thumb leftResizeThumb; //a thumb for resizing when left side is dragged
        private Thumb moveThumb; //a thumb for moving element
        private FrameworkElement openContextMenuButton; //a button for opening context menu on element, if enabled
        private FrameworkElement parent; //the parent of the element to resize/rotate/move
        private Thumb resizeAndRotateThumb; //a thumb for resizing and rotating the element
        private Thumb resizeThumb; //a thumb for resizing
        private Thumb rightResizeThumb; //a thumb for resizing when right side is dragged
        private Thumb rotateThumb; //a thumb for rotation
        private Vector startVector; //determined when mouse is down, stores initial mouse position
        private Thumb topResizeThumb; //a thumb for resizing when top side is dragged

        /// <summary>
        /// Snap tolerance in canvas units: an edge or size within this distance of a neighbour's
        /// edge or size is pulled onto it, and width and height within this distance of each other
        /// are made equal.
        /// </summary>
        private readonly double AcceptedDiff = 8;
        /// <summary>
        /// Floor for any width or height produced by a drag, so no resize can shrink the item below
        /// 12 by 12.
        /// </summary>
        private readonly double MinMeasure = 12;
        #endregion

        /// <summary>
        /// Gets the adored element for this adorner.
        /// </summary>
        /// <value>The adored element.</value>
        public FrameworkElement AdornedElement { get; private set; }

        /// <summary>
        /// Updated by MouseMove on the rotate and move thumbs, because the rotate delta handler
        /// needs the absolute pointer position and DragDeltaEventArgs only gives offsets.
        /// </summary>
        private Point currentMousePosition = new Point();

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexyPageItemAdornerControl"/> class.
        /// </summary>
        /// <param name="editPageMode">The edit page mode.</param>
        /// <param name="adornedElement">The adorned element.</param>
        public FlexyPageItemAdornerControl(FlexyEditPageMode editPageMode ,FrameworkElement adornedElement) {
            // Style key must be set before the template is applied; a derived class replaces it in
            // its own constructor so it picks up its own default style.
            this.DefaultStyleKey = typeof(FlexyPageItemAdornerControl);
            this.editPageMode = editPageMode;
            this.AdornedElement = adornedElement;
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.WhenDataContextChanged);
            // Every left button release over the adorner saves the page, so a finished move,
            // resize or rotate is saved without per-thumb save calls.
            this.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.WhenPreviewMouseUp), true);

            // The adorned element is the DataContext, and every handler reads it back from there,
            // so replacing the DataContext retargets all handlers.
            this.DataContext = adornedElement;

            // Sharing the element's transform and origin makes the adorner rotate with the
            // element, keeping the handles on its rotated edges.
            this.RenderTransform = adornedElement.RenderTransform;
            this.RenderTransformOrigin = adornedElement.RenderTransformOrigin;
        }

        private FlexyEditPageMode editPageMode;

        /// <summary>
        /// Gets the edit page mode.
        /// </summary>
        /// <value>The edit page mode.</value>
        public FlexyEditPageMode EditPageMode {
            get {
                return this.editPageMode;
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate() {
            
            base.OnApplyTemplate();

            // Assumes the DataContext is still a FlexyPageItemControl here; any other value makes
            // the permission reads below throw.
            FlexyPageItemControl element = this.DataContext as FlexyPageItemControl;

            var canEdit = element.CanEdit();
            var canDelete = element.CanDelete;
            var openContextMenu = element.CanOpenContextMenu();
            // Presentation mode overrides the element's own permission and hides the move and
            // resize handles.
            var moveAndResize = (this.editPageMode != FlexyEditPageMode.PresentationMode) && element.CanMoveAndResize;
            var resizable = element.CanRezize;

            this.resizeAndRotateThumb = this.GetThumbElement("PART_ResizeRotateThumb");
            if (this.resizeAndRotateThumb != null) {
                // Shared drag-start handler records the centre, start vector, angle and position
                // that the rotate delta handler needs.
                this.resizeAndRotateThumb.DragStarted += new DragStartedEventHandler(this.WhenResizeRotateThumbDragStarted);
                this.resizeAndRotateThumb.DragDelta += new DragDeltaEventHandler(this.WhenResizeRotateThumbDragDelta);
                // The rotate angle is computed from the live pointer position, so this thumb must
                // feed currentMousePosition.
                this.resizeAndRotateThumb.MouseMove += WhenResizeRotateThumbMouseMove;
            }

            this.resizeThumb = this.GetThumbElement("PART_ResizeThumb");
            if (this.resizeThumb != null) {
                this.resizeThumb.DragStarted += new DragStartedEventHandler(this.WhenResizeRotateThumbDragStarted);
                this.resizeThumb.DragDelta += new DragDeltaEventHandler(this.WhenResizeThumbDragDelta);
            }

            this.rotateThumb = this.GetThumbElement("PART_RotateThumb");
            if (this.rotateThumb != null) {
                this.rotateThumb.DragStarted += new DragStartedEventHandler(this.WhenResizeRotateThumbDragStarted);
                this.rotateThumb.DragDelta += new DragDeltaEventHandler(this.WhenRotateThumbDragDelta);
            }

            this.moveThumb = this.GetThumbElement("PART_MoveThumb");
            if (this.moveThumb != null) {
                this.moveThumb.DragStarted += new DragStartedEventHandler(this.WhenResizeRotateThumbDragStarted);
                this.moveThumb.DragDelta += new DragDeltaEventHandler(this.WhenMoveThumbDragDelta);
                this.moveThumb.DragCompleted += new DragCompletedEventHandler(this.WhenMoveThumbDragCompleted);
                this.moveThumb.MouseMove += WhenResizeRotateThumbMouseMove;
            }

            this.editButton = this.GetTemplateChild("PART_EditButton") as Button;
            if (this.editButton != null) {
                this.editButton.Click += new RoutedEventHandler((ss, ee) =>
                {
                    element.ExecuteCommand("EditElement");
                });
                this.editButton.Visibility = canEdit ? Visibility.Visible : Visibility.Collapsed;
            }

            this.deleteButton = this.GetTemplateChild("PART_DeleteButton") as Button;
            if (this.deleteButton != null) {
                this.deleteButton.Click += new RoutedEventHandler((ss, ee) =>
                {
                    element.ExecuteCommand("DeleteElement");
                });
                this.deleteButton.Visibility = canDelete ? Visibility.Visible : Visibility.Collapsed;
            }

            
            this.leftResizeThumb = this.GetThumbElement("PART_LeftResizeThumb");
            if (this.leftResizeThumb != null) {
                this.leftResizeThumb.DragDelta += new DragDeltaEventHandler(this.WhenLeftResizeThumbDragDelta);
            }

            this.rightResizeThumb = this.GetThumbElement("PART_RightResizeThumb");
            if (this.rightResizeThumb != null) {
                this.rightResizeThumb.DragDelta += new DragDeltaEventHandler(this.WhenRightResizeThumbDragDelta);
            }

            this.topResizeThumb = this.GetThumbElement("PART_TopResizeThumb");
            if (this.topResizeThumb != null) {
                this.topResizeThumb.DragDelta += new DragDeltaEventHandler(this.WhenTopResizeThumbDragDelta);
            }

            this.bottomResizeThumb = this.GetThumbElement("PART_BottomResizeThumb");
            if (this.bottomResizeThumb != null) {
                this.bottomResizeThumb.DragDelta += new DragDeltaEventHandler(this.WhenBottomResizeThumbDragDelta);
            }

            // Runs after all thumbs are fetched, so it hides whichever template parts exist;
            // thumbs that are absent are skipped as null.
            if (!moveAndResize) {
                this.ChangeThumbsVisibility(Visibility.Collapsed, leftResizeThumb, rightResizeThumb, topResizeThumb, bottomResizeThumb, resizeAndRotateThumb, moveThumb);
            }

            // A non-resizable element keeps its combined resize-and-rotate thumb; only the four
            // edge thumbs are hidden.
            if (!resizable) {
                this.ChangeThumbsVisibility(Visibility.Collapsed, leftResizeThumb, rightResizeThumb, topResizeThumb, bottomResizeThumb);
            }

            this.openContextMenuButton = this.GetTemplateChild("PART_ContextButton") as FrameworkElement;
            if (this.openContextMenuButton != null) {
                this.openContextMenuButton.MouseLeftButtonDown += WhenOpenContextMenuButtonPreviewMouseDown;
                this.openContextMenuButton.Visibility = openContextMenu ? Visibility.Visible : Visibility.Collapsed;
            }

            // Edge thumbs and the combined thumb reset the incremental size at both drag start and
            // drag end, so every drag accumulates from the current size.
            this.RegisterThumbs(leftResizeThumb, rightResizeThumb, topResizeThumb, bottomResizeThumb, resizeAndRotateThumb);
        }

        /// <summary>
        /// Null entries are skipped, so template parts that are absent can be passed in directly.
        /// </summary>
        protected void ChangeThumbsVisibility(Visibility visibility, params Thumb[] thumbs) {
            foreach (var thumb in thumbs) {
                if (thumb != null) {
                    thumb.Visibility = visibility;
                }
            }
        }

        protected override void OnDrop(DragEventArgs e) {
            base.OnDrop(e);

            FlexyPageItemControl element = this.DataContext as FlexyPageItemControl;
            if (element != null) {
                // Drop is marked handled only when the item reports it consumed the content.
                e.Handled = element.DoDrop(e);
            }
        }

        protected void RegisterThumbs(params Thumb[] thumbs) {
            foreach (var thumb in thumbs) {
                if (thumb != null) {
                    thumb.DragStarted += new DragStartedEventHandler(this.WhenThumbDragStarted);
                    thumb.DragCompleted += new DragCompletedEventHandler(this.WhenThumbDragCompleted);
                }
            }
        }

        #region Helper methods
        /// <summary>
        /// Gets the thumb.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        protected Thumb GetThumbElement(string elementName) {
            // A template part can be either a bare Thumb or a FlexyThumbControl wrapping one;
            // anything else, or nothing at all, yields null.
            DependencyObject element = this.GetTemplateChild(elementName);
            if (element is Thumb) {
                return element as Thumb;
            } else {
                var thumbControl = element as FlexyThumbControl;
                if (thumbControl != null) {
                    return thumbControl.ThumbElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Brings the control to top.
        /// </summary>
        private void BringToFront() {
            var element = this.DataContext as FlexyPageItemControl;
            if (element != null) {
                var parent = element.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.BringToFront(element);
                }
            }
        }

        private double ValidateAndGetMeasure(double value) {
            // Clamp only from below; no upper bound is applied. For example, 5 becomes 12 and 40
            // stays 40.
            return Math.Max(value, this.MinMeasure);
        }

        #endregion

        #region Overrides to event handlers

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenBottomResizeThumbDragDelta(object sender, DragDeltaEventArgs e) {
            //Adjust the height and top position of the associated UserControl class
            FlexyPageItemControl adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                FlexyPageControl parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.ClearAllIndicators();

                    var elementTop = Canvas.GetTop(adornedControl);
                    // IncrementalHeight is reset to 0 at drag start and end, so the first delta of
                    // a drag seeds it from the current height.
                    if (adornedControl.IncrementalHeight <= 0 || Double.IsNaN(adornedControl.IncrementalHeight)) {
                        adornedControl.IncrementalHeight = adornedControl.Height;
                    }
                    // The running total is kept apart from Height because snapping below can
                    // rewrite Height. Adding each delta to the unsnapped total lets the user drag
                    // past a snap point instead of sticking to it.
                    adornedControl.Height = ValidateAndGetMeasure(adornedControl.IncrementalHeight + e.VerticalChange);
                    adornedControl.IncrementalHeight = adornedControl.Height;

                    //search for nearest points, any element to any element
                    var destinationY = elementTop + adornedControl.Height;
                    // Passing -1 for X restricts the search to horizontal lines near the bottom
                    // edge. A negative result Y means nothing lies within AcceptedDiff.
                    var p = parent.DetectAttachPoint(adornedControl, AcceptedDiff, -1, destinationY);
                    if (p.Y.Value >= 0) {
                        parent.ShowSmartLines(0, p.Y.Value, allowMultipleIndicators: true);
                        // Snaps the bottom edge onto the found line. With top 100 and line 250,
                        // the height becomes 150.
                        adornedControl.Height = ValidateAndGetMeasure(p.Y.Value - elementTop);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }
                    
                    //search for nearest points, relative to a common line that have the same height
                    var sameHeightValue = parent.DetectHeight(AcceptedDiff, adornedControl);
                    if (sameHeightValue > 0) {
                        adornedControl.Height = ValidateAndGetMeasure(sameHeightValue);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    } 
                    
                    // Near-square shapes are made square. For example, width 100 and height 95
                    // differ by 5, which is less than 8, so the height becomes 100.
                    if (Math.Abs(adornedControl.Height - adornedControl.Width) < AcceptedDiff) {
                        adornedControl.Height = ValidateAndGetMeasure(adornedControl.Width);
                        adornedControl.ShowSameHeight();
                        adornedControl.ShowSameWidth();

                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    SetAdornerPositionAndSize(adornedControl, parent);
                }
            }
        }

        /// <summary>
        /// The page positions and sizes the adorner over the element; without a page nothing is
        /// moved.
        /// </summary>
        private void SetAdornerPositionAndSize(FlexyPageItemControl element, FlexyPageControl page) {
            if (page != null) {
                page.AttachAdornerToElement(this, element);
            }
        }

        private void SetAdornerPositionAndSize(FlexyPageItemControl element) {
            SetAdornerPositionAndSize(element, element.FindAncestor<FlexyPageControl>());
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void WhenDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            FlexyPageItemControl element = e.NewValue as FlexyPageItemControl;
            if (element != null) {
                // Buttons are only present once the template is applied; before that,
                // OnApplyTemplate sets their visibility instead.
                if (this.editButton != null) {
                    this.editButton.Visibility = element.CanEdit() ? Visibility.Visible : Visibility.Collapsed;
                }
                if (this.deleteButton != null) {
                    this.deleteButton.Visibility = element.CanDelete ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenLeftResizeThumbDragDelta(object sender, DragDeltaEventArgs e) {
            //Adjust the left position, width and height of the associated UserControl class
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                var parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.ClearAllIndicators();

                    // Right edge is fixed while the left edge moves, so it is captured before
                    // Width changes.
                    var elementRightSide = Canvas.GetLeft(adornedControl) + adornedControl.Width;
                    if (adornedControl.IncrementalWidth <= 0 || Double.IsNaN(adornedControl.IncrementalWidth)) {
                        adornedControl.IncrementalWidth = adornedControl.Width;
                    }
                    // Dragging left gives a negative HorizontalChange, so the sign is flipped to
                    // widen the element.
                    adornedControl.Width = ValidateAndGetMeasure(adornedControl.IncrementalWidth + -1 * e.HorizontalChange);
                    adornedControl.IncrementalWidth = adornedControl.Width;

                    // Moves Left by the same amount the width changed, keeping the right edge in
                    // place.
                    var destinationX = elementRightSide - adornedControl.Width;
                    Canvas.SetLeft(adornedControl, destinationX);
                    
                    //search for nearest points, any element to any element
                    var p = parent.DetectAttachPoint(adornedControl, AcceptedDiff, destinationX, -1);
                    if (p.X.Value >= 0) {
                        parent.ShowSmartLines(p.X.Value, 0, allowMultipleIndicators: true);
                        // Snaps the left edge onto the found line. With right edge 300 and line
                        // 120, the width becomes 180 and Left becomes 120.
                        adornedControl.Width = ValidateAndGetMeasure(elementRightSide - p.X.Value);
                        Canvas.SetLeft(adornedControl, p.X.Value);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    //search for nearest points, relative to a common line that have the same width
                    var sameWidthValue = parent.DetectWidth(AcceptedDiff, adornedControl);
                    if (sameWidthValue > 0) {
                        adornedControl.Width = ValidateAndGetMeasure(sameWidthValue);
                        // After a width snap, the right edge is kept fixed by recomputing Left.
                        Canvas.SetLeft(adornedControl, elementRightSide - adornedControl.Width);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }       
 
                    if (Math.Abs(adornedControl.Height - adornedControl.Width) < AcceptedDiff) {
                        adornedControl.Width = ValidateAndGetMeasure(adornedControl.Height);
                        Canvas.SetLeft(adornedControl, elementRightSide - adornedControl.Width);
                        adornedControl.ShowSameHeight();
                        adornedControl.ShowSameWidth();

                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }       
                    SetAdornerPositionAndSize(adornedControl, parent);
                }
            }
        }


        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragCompletedEventArgs"/> instance containing the event data.</param>
        private void WhenMoveThumbDragCompleted(object sender, DragCompletedEventArgs e) {
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                double canvasTop = Canvas.GetTop(adornedControl);
                double canvasLeft = Canvas.GetLeft(adornedControl);

                var parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    // Only an element that is wholly off the page is pulled back; partial overlap
                    // of the edge is allowed. An element above the top is placed at 0, and one
                    // starting below the bottom is placed flush with the bottom.
                    if ((canvasTop + adornedControl.Height) < 0) {
                        Canvas.SetTop(adornedControl, 0);
                    } else if (canvasTop > parent.CanvasHeight) {
                        Canvas.SetTop(adornedControl, parent.CanvasHeight - adornedControl.Height);
                    }

                    if ((canvasLeft + adornedControl.Width) < 0) {
                        Canvas.SetLeft(adornedControl, 0);
                    } else if (canvasLeft > parent.CanvasWidth) {
                        Canvas.SetLeft(adornedControl, parent.CanvasWidth - adornedControl.Width);
                    }

                    SetAdornerPositionAndSize(adornedControl, parent);
                }
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenMoveThumbDragDelta(object sender, DragDeltaEventArgs e) {
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                double canvasTop = Canvas.GetTop(adornedControl);
                double canvasLeft = Canvas.GetLeft(adornedControl);

                // No snapping or clamping while moving; bounds are corrected only when the drag
                // completes.
                Canvas.SetTop(adornedControl, canvasTop + e.VerticalChange);
                Canvas.SetLeft(adornedControl, canvasLeft + e.HorizontalChange);

                SetAdornerPositionAndSize(adornedControl);
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void WhenOpenContextMenuButtonPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                var parent = adornedControl.FindAncestor<FlexyPageControl>();
                // Mouse-down on the context button is marked handled so it does not go on to the
                // element beneath it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void WhenPreviewMouseUp(object sender, MouseButtonEventArgs e) {
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                var parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.SaveToPage();
                }
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenResizeRotateThumbDragDelta(object sender, DragDeltaEventArgs e) {
            //Adjust the angle of the associated UserControl class
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                // The angle is measured between the centre-to-corner vector taken at drag start
                // and the current centre-to-pointer vector, then added to the start angle.
                var p = this.currentMousePosition;
                var vector = PointUtils.Subtract(p, this.centerPoint);
                double angle = Vector.AngleBetween(startVector, vector);
                // Rounded to whole degrees. For example, start 10 and a measured 33.6 give 44.
                double newAngle = this.initialAngle + Math.Round(angle, 0);
                adornedControl.Angle = newAngle;

                // Angle snap tolerance is tighter, 3 degrees, than the positional AcceptedDiff.
                double acceptedDiff = 3d;
                
                var parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    //search for constant angle
                    if (adornedControl.SupportsSameAngleDetection) {
                        var sameAngle = parent.DetectAngle(newAngle, acceptedDiff, adornedControl);
                        // DetectAngle's result is assigned without a check, so it must return the
                        // input angle when nothing matches.
                        adornedControl.Angle = sameAngle;
                    }

                    var oldWidth = adornedControl.Width;
                    var oldHeight = adornedControl.Height;
                    // Width is kept at or above one twentieth of the height before scaling. For
                    // example, a height of 200 gives a minimum width of 10.
                    var minDimNeeded = oldHeight / 20;

                    var newWidth = Math.Max(adornedControl.Width + e.HorizontalChange, minDimNeeded);
                    adornedControl.Width = ValidateAndGetMeasure(newWidth);
                    // Height scales by the same ratio as width, so the aspect ratio holds except
                    // where MinMeasure clamps. For example, width 100 and height 50 dragged to 150
                    // give height 75.
                    adornedControl.Height = ValidateAndGetMeasure(adornedControl.Width/oldWidth * oldHeight);

                    // Recentred on the centre point captured at drag start, so the element grows
                    // around its centre rather than its top-left corner.
                    Canvas.SetLeft(adornedControl, centerPoint.X - (adornedControl.Width) / 2.0);
                    Canvas.SetTop(adornedControl, centerPoint.Y - (adornedControl.Height) / 2.0);
                    SetAdornerPositionAndSize(adornedControl, parent);

                    adornedControl.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragStartedEventArgs"/> instance containing the event data.</param>
        private void WhenResizeRotateThumbDragStarted(object sender, DragStartedEventArgs e) {
            //Get necessary parameters for adorner
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                this.parent = adornedControl.FindAncestor<Canvas>();
                if (this.parent != null) {

                    // Seeds the pointer position with the element's bottom-right corner, so the
                    // start vector runs from the centre to that corner until a MouseMove arrives.
                    this.currentMousePosition = adornedControl.TranslatePoint(new Point(adornedControl.ActualWidth, adornedControl.ActualHeight), this.parent);
                    // The centre is the render-transform origin, mapped into the canvas, and is
                    // the pivot for both rotation and the recentring during resize.
                    this.centerPoint = adornedControl.TranslatePoint(new Point(adornedControl.ActualWidth * adornedControl.RenderTransformOrigin.X, adornedControl.ActualHeight * adornedControl.RenderTransformOrigin.Y), this.parent);

                    var p = this.currentMousePosition;
                    this.startVector = PointUtils.Subtract(p, this.centerPoint);
                    this.initialAngle = adornedControl.Angle;

                    this.initialX = Canvas.GetLeft(adornedControl);
                    this.initialY = Canvas.GetTop(adornedControl);
                }
            }
        }

        private void WhenResizeRotateThumbMouseMove(object sender, MouseEventArgs e) {
            // Relative to the Canvas found at drag start, so it uses the same coordinate space as
            // centerPoint.
            this.currentMousePosition = e.GetPosition(this.parent);
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenResizeThumbDragDelta(object sender, DragDeltaEventArgs e) {
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenRightResizeThumbDragDelta(object sender, DragDeltaEventArgs e) {
            //Adjust the width of the associated UserControl class
            FlexyPageItemControl adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                FlexyPageControl parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.ClearAllIndicators();

                    var elementLeftSide = Canvas.GetLeft(adornedControl);
                    if (adornedControl.IncrementalWidth <= 0 || Double.IsNaN(adornedControl.IncrementalWidth)) {
                        adornedControl.IncrementalWidth = adornedControl.Width;
                    }
                    // Left edge stays fixed, so only Width changes and Left is never touched.
                    adornedControl.Width = ValidateAndGetMeasure(adornedControl.IncrementalWidth + e.HorizontalChange);
                    adornedControl.IncrementalWidth = adornedControl.Width;

                    var destinationX = elementLeftSide + adornedControl.Width;

                    //search for nearest points, any element to any element
                    var p = parent.DetectAttachPoint(adornedControl, AcceptedDiff, destinationX, -1);
                    if (p.X.Value >= 0) {
                        parent.ShowSmartLines(p.X.Value, 0, allowMultipleIndicators: true);
                        // Snaps the right edge onto the found line. With Left 50 and line 230, the
                        // width becomes 180.
                        adornedControl.Width = ValidateAndGetMeasure(p.X.Value - elementLeftSide);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    //search for nearest points, relative to a common line that have the same width
                    var sameWidthValue = parent.DetectWidth(AcceptedDiff, adornedControl);
                    if (sameWidthValue > 0) {
                        adornedControl.Width = ValidateAndGetMeasure(sameWidthValue);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    if (Math.Abs(adornedControl.Height - adornedControl.Width) < AcceptedDiff) {
                        adornedControl.Width = ValidateAndGetMeasure(adornedControl.Height);
                        adornedControl.ShowSameHeight();
                        adornedControl.ShowSameWidth();

                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }
                    SetAdornerPositionAndSize(adornedControl, parent);
                }
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenRotateThumbDragDelta(object sender, DragDeltaEventArgs e) {
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragCompletedEventArgs"/> instance containing the event data.</param>
        private void WhenThumbDragCompleted(object sender, DragCompletedEventArgs e) {
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                // Reset to 0 so the next edge drag seeds the value again from the element's actual
                // size.
                adornedControl.IncrementalWidth = adornedControl.IncrementalHeight = 0;
                FlexyPageControl parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.ClearAllIndicators();
                }
            }
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragStartedEventArgs"/> instance containing the event data.</param>
        private void WhenThumbDragStarted(object sender, DragStartedEventArgs e) {
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                adornedControl.IncrementalWidth = adornedControl.IncrementalHeight = 0;
            }
        }

        /// <summary>
        /// Handles the DragDelta event of the topResizeThumb control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void WhenTopResizeThumbDragDelta(object sender, DragDeltaEventArgs e) {
            //Adjust the top position and height of the associated UserControl class
            var adornedControl = this.DataContext as FlexyPageItemControl;
            if (adornedControl != null) {
                var parent = adornedControl.FindAncestor<FlexyPageControl>();
                if (parent != null) {
                    parent.ClearAllIndicators();

                    var elementBottomSide = Canvas.GetTop(adornedControl) + adornedControl.Height;
                    if (adornedControl.IncrementalHeight <= 0 || Double.IsNaN(adornedControl.IncrementalHeight)) {
                        adornedControl.IncrementalHeight = adornedControl.Height;
                    }
                    // Dragging up gives a negative VerticalChange, so the sign is flipped to grow
                    // the height.
                    adornedControl.Height = ValidateAndGetMeasure(adornedControl.IncrementalHeight + -1 * e.VerticalChange);
                    adornedControl.IncrementalHeight = adornedControl.Height;

                    // Moves Top by the height change so the bottom edge stays in place.
                    var destinationY = elementBottomSide - adornedControl.Height;
                    Canvas.SetTop(adornedControl, destinationY);

                    //search for nearest points, any element to any element
                    var p = parent.DetectAttachPoint(adornedControl, AcceptedDiff, -1, destinationY);
                    if (p.Y.Value >= 0) {
                        parent.ShowSmartLines(p.X.Value, p.Y.Value, allowMultipleIndicators: true);
                        // Snaps the top edge onto the found line, keeping the bottom edge where it
                        // was.
                        adornedControl.Height = ValidateAndGetMeasure(elementBottomSide - p.Y.Value);
                        Canvas.SetTop(adornedControl, p.Y.Value);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    //search for nearest points, relative to a common line that have the same height
                    var sameHeightValue = parent.DetectHeight(AcceptedDiff, adornedControl);
                    if (sameHeightValue > 0) {
                        adornedControl.Height = ValidateAndGetMeasure(sameHeightValue);
                        Canvas.SetTop(adornedControl, elementBottomSide - adornedControl.Height);
                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    if (Math.Abs(adornedControl.Height - adornedControl.Width) < AcceptedDiff) {
                        adornedControl.Height = ValidateAndGetMeasure(adornedControl.Width);
                        Canvas.SetTop(adornedControl, elementBottomSide - adornedControl.Height);
                        adornedControl.ShowSameHeight();
                        adornedControl.ShowSameWidth();

                        SetAdornerPositionAndSize(adornedControl, parent);
                        return;
                    }

                    SetAdornerPositionAndSize(adornedControl, parent);
                }
            }
        }

        #endregion
    }
}
