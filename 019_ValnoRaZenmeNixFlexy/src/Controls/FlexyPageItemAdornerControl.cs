/*
 * Default adorner drawn over a page item. It looks up named parts in its template, wires thumbs
 * for moving, edge resizing and a combined resize-and-rotate, and sets the edit, delete and
 * context-menu buttons from what the item allows. Each handler reads the item from DataContext and
 * finds its FlexyPageControl ancestor, which supplies snapping to attach points, matching sizes
 * and angles, smart lines, indicators and saving. The drag-start handler records the centre, start
 * vector and angle that the resize-and-rotate delta reads afterwards, so these fields carry state
 * between the two calls. Button clicks go through ApplicationCommands.New with a string parameter
 * and are re-raised on the item, and any mouse release saves the page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    /// <summary>
    /// Reprezinta adornerul default pentru un element de tip FlexyPageItemControl  
    /// </summary>
    public class FlexyPageItemAdornerControl : Control
    {
        #region Fields

        /// <summary>
        /// Snap tolerance passed to the page's attach, width and height detection; the edge resize
        /// handlers also use it for their near-square check.
        /// </summary>
        readonly double AcceptedDiff = 8;
        /// <summary>
        /// Lower bound for any width or height set through ValidateAndGetMeasure.
        /// </summary>
        readonly double MinMeasure = 20;

        Thumb bottomResizeThumb;

        /// <summary>
        /// The item's transform origin in parent-canvas coordinates, captured at drag start; the
        /// resize-and-rotate delta measures angles around it and re-centres the item on it.
        /// </summary>
        Point centerPoint = new Point();

        Button deleteButton;

        Button editButton;

        /// <summary>
        /// Fixed at construction. Only Creative mode allows moving and edge resizing.
        /// </summary>
        FlexyEditPageMode editPageMode;

        /// <summary>
        /// The item's angle at drag start; each resize-and-rotate delta adds the swept angle to
        /// this value instead of to the current angle.
        /// </summary>
        double initialAngle = 0.0;

        Thumb leftResizeThumb;

        Thumb moveThumb;

        FrameworkElement openContextMenuButton;

        /// <summary>
        /// The nearest Canvas ancestor of the item, found at drag start; mouse positions and the
        /// centre point are expressed in its coordinates.
        /// </summary>
        FrameworkElement parent;

        Thumb resizeAndRotateThumb;

        Thumb resizeThumb;

        Thumb rightResizeThumb;

        Thumb rotateThumb;

        /// <summary>
        /// Vector from centerPoint to the mouse at drag start, the reference for the rotation
        /// angle.
        /// </summary>
        Vector startVector;

        Thumb topResizeThumb;

        #endregion Fields

        #region Constructors

        static FlexyPageItemAdornerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyPageItemAdornerControl), new FrameworkPropertyMetadata(typeof(FlexyPageItemAdornerControl)));
        }

        /// <summary>
        /// Chains to the parameterless constructor so event and command wiring happen before the
        /// mode is stored.
        /// </summary>
        public FlexyPageItemAdornerControl(FlexyEditPageMode editPageMode) : this()
        {
            this.editPageMode = editPageMode;
        }

        public FlexyPageItemAdornerControl()
        {
            DataContextChanged += new DependencyPropertyChangedEventHandler(WhenDataContextChanged);
            // Every mouse release over the adorner saves the page, which covers the end of every
            // thumb drag.
            PreviewMouseUp += new MouseButtonEventHandler(WhenPreviewMouseUp);

            // Template buttons execute ApplicationCommands.New; this binding catches the command
            // on the adorner and forwards it to the item.
            CommandBinding cmdNew = new CommandBinding(ApplicationCommands.New);
            cmdNew.Executed += new ExecutedRoutedEventHandler(WhenCommandBindingExecuted);
            CommandBindings.Add(cmdNew);
        }

        #endregion Constructors

        #region Properties

        public FlexyEditPageMode EditPageMode
        {
            get
            {
                return editPageMode;
            }
        }

        #endregion Properties

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Permissions are read once here and again when DataContext changes. The item is
            // dereferenced directly, so a FlexyPageItemControl must be the DataContext by now.
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;

            bool canEdit = item.CanEdit();
            bool canDelete = item.CanDelete;
            bool canOpenContextMenu = item.CanOpenContextMenu();
            // Moving and edge resizing need both Creative mode and the item's permission.
            bool canMoveAndResize = editPageMode == FlexyEditPageMode.Creative && item.CanMoveAndResize;
            bool canResize = item.CanRezize;

            resizeAndRotateThumb = GetTemplateChild("PART_ResizeRotateThumb") as Thumb;
            if (resizeAndRotateThumb != null)
            {
                // Several thumbs share this drag-start handler, so each of them records centre,
                // start vector and angle, but only the resize-and-rotate delta reads these values.
                resizeAndRotateThumb.DragStarted += new DragStartedEventHandler(WhenResizeRotateThumbDragStarted);
                resizeAndRotateThumb.DragDelta += new DragDeltaEventHandler(WhenResizeRotateThumbDragDelta);
            }

            resizeThumb = GetTemplateChild("PART_ResizeThumb") as Thumb;
            if (resizeThumb != null)
            {
                resizeThumb.DragStarted += new DragStartedEventHandler(WhenResizeRotateThumbDragStarted);
                resizeThumb.DragDelta += new DragDeltaEventHandler(WhenResizeThumbDragDelta);
            }

            rotateThumb = GetTemplateChild("PART_RotateThumb") as Thumb;
            if (rotateThumb != null)
            {
                rotateThumb.DragStarted += new DragStartedEventHandler(WhenResizeRotateThumbDragStarted);
                rotateThumb.DragDelta += new DragDeltaEventHandler(WhenRotateThumbDragDelta);
            }

            moveThumb = GetTemplateChild("PART_MoveThumb") as Thumb;
            if (moveThumb != null)
            {
                moveThumb.DragStarted += new DragStartedEventHandler(WhenResizeRotateThumbDragStarted);
                moveThumb.DragDelta += new DragDeltaEventHandler(WhenMoveThumbDragDelta);
                moveThumb.DragCompleted += new DragCompletedEventHandler(WhenMoveThumbDragCompleted);
            }

            editButton = GetTemplateChild("PART_EditButton") as Button;
            if (editButton != null)
            {
                // The parameter string names the action; WhenCommandBindingExecuted passes it on
                // as a string.
                editButton.Command = ApplicationCommands.New;
                editButton.CommandParameter = "EditElement";
                editButton.Visibility = canEdit ? Visibility.Visible : Visibility.Collapsed;

            }

            deleteButton = GetTemplateChild("PART_DeleteButton") as Button;
            if (deleteButton != null)
            {
                deleteButton.Command = ApplicationCommands.New;
                deleteButton.CommandParameter = "DeleteElement";
                deleteButton.Visibility = canDelete ? Visibility.Visible : Visibility.Collapsed;
            }

            leftResizeThumb = GetTemplateChild("PART_LeftResizeThumb") as Thumb;
            if (leftResizeThumb != null)
            { 
                leftResizeThumb.DragDelta += new DragDeltaEventHandler(WhenLeftResizeThumbDragDelta);
            }

            rightResizeThumb = GetTemplateChild("PART_RightResizeThumb") as Thumb;
            if (rightResizeThumb != null)
            {
                rightResizeThumb.DragDelta += new DragDeltaEventHandler(WhenRightResizeThumbDragDelta);
            }

            topResizeThumb = GetTemplateChild("PART_TopResizeThumb") as Thumb;
            if (topResizeThumb != null)
            {
                topResizeThumb.DragDelta += new DragDeltaEventHandler(WhenTopResizeThumbDragDelta);
            }

            bottomResizeThumb = GetTemplateChild("PART_BottomResizeThumb") as Thumb;
            if (bottomResizeThumb != null)
            {
                bottomResizeThumb.DragDelta += new DragDeltaEventHandler(WhenBottomResizeThumbDragDelta);
            }

            // The two checks overlap. Edge thumbs collapse if either check fails, while the
            // resize-and-rotate thumb collapses only when moving and resizing is refused. Example:
            // Creative mode with CanMoveAndResize true and CanRezize false hides the four edges
            // and keeps resize-and-rotate.
            if (!canMoveAndResize)
            {
                ChangeThumbsVisibility(Visibility.Collapsed, leftResizeThumb, rightResizeThumb, topResizeThumb, bottomResizeThumb, resizeAndRotateThumb);
            }

            if (!canResize)
            {
                ChangeThumbsVisibility(Visibility.Collapsed, leftResizeThumb, rightResizeThumb, topResizeThumb, bottomResizeThumb);
            }

            openContextMenuButton = GetTemplateChild("PART_ContextButton") as FrameworkElement;
            if (openContextMenuButton != null)
            {
                openContextMenuButton.PreviewMouseDown += new MouseButtonEventHandler(WhenOpenContextMenuButtonPreviewMouseDown);
                openContextMenuButton.Visibility = canOpenContextMenu ? Visibility.Visible : Visibility.Collapsed;
            }

            // The move, resize and rotate thumbs are not registered, so their drag end does not
            // clear indicators here.
            RegisterThumbs(leftResizeThumb, rightResizeThumb, topResizeThumb, bottomResizeThumb, resizeAndRotateThumb);
        }

        /// <summary>
        /// Null entries are skipped, because any template part may be absent.
        /// </summary>
        protected void ChangeThumbsVisibility(Visibility visibility, params Thumb[] thumbs)
        {
            foreach (Thumb thumb in thumbs)
            {
                if (thumb != null)
                {
                    thumb.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// The item decides whether the drop counts as handled.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                e.Handled = item.DoDrop(e);
            }
        }

        /// <summary>
        /// Each call adds another pair of handlers, so a thumb registered twice runs them twice per
        /// drag.
        /// </summary>
        protected void RegisterThumbs(params Thumb[] thumbs)
        {
            foreach (Thumb thumb in thumbs)
            {
                if (thumb != null)
                {
                    thumb.DragStarted += new DragStartedEventHandler(WhenThumbDragStarted);
                    thumb.DragCompleted += new DragCompletedEventHandler(WhenThumbDragCompleted);
                }
            }
        }


        /// <summary>
        /// Asks the enclosing page to raise the item above its siblings; it does nothing when there
        /// is no item or no page.
        /// </summary>
        void BringToFront()
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    page.BringToFront(item);
                }
            }
        }

        /// <summary>
        /// Clamps from below only. For example, 12 becomes 20, while 35 and 5000 are returned
        /// unchanged.
        /// </summary>
        double ValidateAndGetMeasure(double value)
        {
            return Math.Max(value, MinMeasure);
        }

        /// <summary>
        /// Resizes from the bottom edge with the top kept fixed. The height first follows the drag,
        /// then one snap applies in priority order: attach point, page-detected height, then
        /// near-square. Example: top 100, height 50, drag +30 gives height 80 and edge 180; if the
        /// page reports attach Y 183, the height becomes 83.
        /// </summary>
        void WhenBottomResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    // Indicators from the previous delta are cleared first, so only the current
                    // snap is shown.
                    page.ClearAllIndicators();

                    double topPoint = Canvas.GetTop(item);

                    item.Height = ValidateAndGetMeasure(item.Height + e.VerticalChange);
                    double yPoint = topPoint + item.Height;
                    // Only the vertical edge is passed and the other coordinate is given as -1; a
                    // negative Y in the result is treated as no snap.
                    AttachPoints attachPoint = page.DetectAttachPoint(item, AcceptedDiff, -1, yPoint);


                    if (attachPoint.Y.Value >= 0)
                    {
                        page.ShowSmartLines(0, attachPoint.Y.Value);
                        item.Height = ValidateAndGetMeasure(attachPoint.Y.Value - topPoint);

                        return;
                    }

                    // A positive result means the page found a height to match, which overrides
                    // the dragged height.
                    double autoHeight = page.DetectHeight(AcceptedDiff, item);
                    if (autoHeight > 0)
                    {
                        item.Height = ValidateAndGetMeasure(autoHeight);
                        return;
                    }

                    // Near-square snap: width 100 with height 95 differs by less than 8, so the
                    // height becomes 100 and both same-size markers show.
                    if (Math.Abs(item.Height - item.Width) < AcceptedDiff)
                    {
                        item.Height = ValidateAndGetMeasure(item.Width);
                        item.ShowSameHeight();
                        item.ShowSameWidth();
                    }
                }
            }
        }

        /// <summary>
        /// Re-raises ApplicationCommands.New with the adorned item as target and the parameter
        /// converted to a string, so the action runs from the item's place in the tree rather than
        /// from the adorner's.
        /// </summary>
        void WhenCommandBindingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                ApplicationCommands.New.Execute(Convert.ToString(e.Parameter), item);
            }
        }

        /// <summary>
        /// Refreshes button visibility when the item changes after the template is applied; before
        /// that the buttons are null and OnApplyTemplate sets them.
        /// </summary>
        void WhenDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FlexyPageItemControl item = e.NewValue as FlexyPageItemControl;

            if (item != null)
            {
                if (editButton != null)
                {
                    editButton.Visibility = item.CanEdit() ? Visibility.Visible : Visibility.Collapsed;
                }

                if (deleteButton != null)
                {
                    deleteButton.Visibility = item.CanDelete ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Resizes from the left edge with the right edge fixed. rightPoint is computed before the
        /// width changes, and the left position is recomputed from it. Example: left 100, width 50
        /// gives right 150; a drag of -20 makes width 70 and left 80.
        /// </summary>
        void WhenLeftResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    page.ClearAllIndicators();

                    double rightPoint = (Canvas.GetLeft(item) + item.Width);

                    item.Width = ValidateAndGetMeasure(item.Width + -1 * e.HorizontalChange);

                    double calculatedLeftPoint = (rightPoint - item.Width);

                    Canvas.SetLeft(item, calculatedLeftPoint);
                    AttachPoints attachPoint = page.DetectAttachPoint(item, AcceptedDiff, calculatedLeftPoint, -1);

                    // On an attach snap the left edge moves to the attach X and the width fills
                    // the gap to the fixed right edge.
                    if (attachPoint.X.Value >= 0)
                    {
                        page.ShowSmartLines(attachPoint.X.Value, 0);
                        item.Width = ValidateAndGetMeasure(rightPoint - attachPoint.X.Value);

                        Canvas.SetLeft(item, attachPoint.X.Value);
                        return;
                    }

                    double autoWidth = page.DetectWidth(AcceptedDiff, item);
                    if (autoWidth > 0)
                    {
                        item.Width = ValidateAndGetMeasure(autoWidth);

                        // After matching a detected width, left is recomputed so the right edge
                        // stays at rightPoint.
                        Canvas.SetLeft(item, rightPoint - item.Width);
                        return;
                    }

                    if (Math.Abs(item.Height - item.Width) < AcceptedDiff)
                    {
                        item.Width = ValidateAndGetMeasure(item.Height);

                        Canvas.SetLeft(item, rightPoint - item.Width);
                        item.ShowSameHeight();
                        item.ShowSameWidth();
                    }
                }
            }
        }

        /// <summary>
        /// Pulls an item back only when it lies wholly outside the canvas; partly visible items
        /// stay put. Example: canvas width 800, an item 100 wide dropped at left 850 moves to left
        /// 700, and one whose right edge is at -10 moves to left 0.
        /// </summary>
        void WhenMoveThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                double top = Canvas.GetTop(item);
                double left = Canvas.GetLeft(item);

                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    // The vertical clamp runs first, and the horizontal clamp still runs after it.
                    if (top + item.Height < 0)
                    {
                        Canvas.SetTop(item, 0);
                    }
                    else
                        if (top > page.CanvasHeight)
                        {
                            Canvas.SetTop(item, page.CanvasHeight - item.Height);
                        }

                    if (left + item.Width < 0)
                    {
                        Canvas.SetLeft(item, 0);
                        return;
                    }
                    else
                        if (left > page.CanvasWidth)
                        {
                            Canvas.SetLeft(item, page.CanvasWidth - item.Width);
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Rechecks mode and permission on every delta, because OnApplyTemplate never collapses the
        /// move thumb.
        /// </summary>
        void WhenMoveThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                if (editPageMode != FlexyEditPageMode.Creative || !item.CanMoveAndResize)
                {
                    return;
                }

                Canvas.SetTop(item, Canvas.GetTop(item) + e.VerticalChange);
                Canvas.SetLeft(item, Canvas.GetLeft(item) + e.HorizontalChange);
            }
        }

        /// <summary>
        /// Builds a new context menu on each press, using the style the item names for the current
        /// mode, looked up from the page's resources and placed to the right of the button.
        /// </summary>
        void WhenOpenContextMenuButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    string contextMenuStyle = item.GetContextMenuStyle(editPageMode);
                    if (StringUtils.HasContent(contextMenuStyle))
                    {
                        // The template part is only required to be a FrameworkElement, but this
                        // cast expects a button.
                        ButtonBase button = (ButtonBase)sender;

                        ContextMenu cm = new ContextMenu();
                        cm.Style = page.FindResource(contextMenuStyle) as Style;
                        cm.DataContext = item;
                        cm.PlacementTarget = button;
                        cm.Placement = PlacementMode.Right;

                        // The menu gets its own command binding because it opens in its own popup,
                        // outside the adorner's tree, so its commands would not reach the
                        // adorner's binding.
                        CommandBinding cmdNew = new CommandBinding(ApplicationCommands.New);
                        cmdNew.Executed += new ExecutedRoutedEventHandler(WhenCommandBindingExecuted);
                        cm.CommandBindings.Add(cmdNew);

                        button.ContextMenu = cm;
                        cm.IsOpen = true;
                    }
                }

                // The press is marked handled whenever an item exists, even when no style was
                // found and no menu opened.
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Saves the page on every mouse release, whether or not anything changed.
        /// </summary>
        void WhenPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    page.SaveToPage();
                }
            }
        }

        /// <summary>
        /// Rotates and scales together. The angle is the initial angle plus the rounded signed
        /// angle swept from the start vector to the current mouse vector. Example: start vector
        /// (100,0), current (0,100) and initial 10 give 100 degrees. The page may then snap this
        /// within 3 degrees, after which the width follows the drag and the height keeps the aspect
        /// ratio.
        /// </summary>
        void WhenResizeRotateThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                Point point = Mouse.GetPosition(parent);

                Vector endVector = Point.Subtract(point, centerPoint);

                double angle = Vector.AngleBetween(startVector, endVector);

                double itemAngle = initialAngle + Math.Round(angle, 0);

                item.Angle = itemAngle;

                // Angle snap tolerance in degrees, separate from the pixel tolerance AcceptedDiff.
                double acceptedDiff = 3;
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    if (item.SupportsSameAngleDetection)
                    {
                        double detectedAngle = page.DetectAngle(itemAngle, acceptedDiff, item);
                        item.Angle = detectedAngle;
                    }

                    #region Resize Item

                    double width = item.ActualWidth;
                    double height = item.ActualHeight;

                    // The width may not drop below a twentieth of the current height, and
                    // ValidateAndGetMeasure then applies the 20 floor.
                    double minHeight = height/20;

                    double desiredWidth = Math.Max(item.ActualWidth + e.HorizontalChange, minHeight);

                    item.Width = ValidateAndGetMeasure(desiredWidth);
                    // Keeps the aspect ratio. Example: 200x100 with a change of +50 gives width
                    // 250 and height 250/200*100 = 125.
                    item.Height = ValidateAndGetMeasure(item.Width / (width) * height);

                    // Places the item so that its middle sits on the point captured at drag start,
                    // so it grows around that point instead of from its top-left corner.
                    Canvas.SetLeft(item, (centerPoint.X - item.Width / 2));
                    Canvas.SetTop(item, (centerPoint.Y - item.Height / 2));

                    item.InvalidateMeasure();

                    #endregion Resize Item
                }
            }
        }

        /// <summary>
        /// Captures the rotation centre by scaling RenderTransformOrigin by the actual size and
        /// translating it into canvas coordinates. Example: origin (0.5,0.5) on a 200x100 item
        /// gives (100,50) in item space. With no Canvas ancestor, the fields keep their previous
        /// values.
        /// </summary>
        void WhenResizeRotateThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                parent = WindowsUtils.FindAncestor<Canvas>(item);
                if (parent != null)
                {
                    centerPoint = item.TranslatePoint(new Point((item.ActualWidth * item.RenderTransformOrigin.X), (item.ActualHeight * item.RenderTransformOrigin.Y)), parent);

                    Point startPoint = Mouse.GetPosition(parent);
                    startVector = Point.Subtract(startPoint, centerPoint);

                    initialAngle = item.Angle;
                }
            }
        }

        void WhenResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        /// <summary>
        /// Resizes from the right edge with the left position unchanged, using the same snap order
        /// as the other edges.
        /// </summary>
        void WhenRightResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    page.ClearAllIndicators();

                    double leftPoint = Canvas.GetLeft(item);

                    item.Width = ValidateAndGetMeasure(item.Width + e.HorizontalChange);
                    double xPoint = leftPoint + item.Width;
                    AttachPoints attachPoint = page.DetectAttachPoint(item, AcceptedDiff, xPoint, -1);

                    if (attachPoint.X.Value >= 0)
                    {
                        page.ShowSmartLines(attachPoint.X.Value, 0);
                        // The width is stretched so the right edge lands on the attach X.
                        item.Width = ValidateAndGetMeasure(attachPoint.X.Value - leftPoint);

                        return;
                    }

                    double autoWidth = page.DetectWidth(AcceptedDiff, item);
                    if (autoWidth > 0)
                    {
                        item.Width = ValidateAndGetMeasure(autoWidth);

                        return;
                    }

                    if (Math.Abs(item.Height - item.Width) < AcceptedDiff)
                    {
                        item.Width = ValidateAndGetMeasure(item.Height);
                        item.ShowSameHeight();
                        item.ShowSameWidth();
                    }
                }
            }
        }

        void WhenRotateThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        /// <summary>
        /// Runs for the thumbs passed to RegisterThumbs and removes any smart lines or same-size
        /// markers left by the drag.
        /// </summary>
        void WhenThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    page.ClearAllIndicators();
                }
            }
        }

        void WhenThumbDragStarted(object sender, DragStartedEventArgs e)
        {
        }

        /// <summary>
        /// Resizes from the top edge with the bottom fixed, mirroring the left edge. Example: top
        /// 100, height 50 gives bottom 150; a drag of -20 makes height 70 and top 80.
        /// </summary>
        void WhenTopResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            FlexyPageItemControl item = DataContext as FlexyPageItemControl;
            if (item != null)
            {
                FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
                if (page != null)
                {
                    page.ClearAllIndicators();

                    double bottomPoint = Canvas.GetTop(item) + item.Height;

                    item.Height = ValidateAndGetMeasure(item.Height + -1 * e.VerticalChange);

                    double calculatedTopPoint = bottomPoint - item.Height;

                    Canvas.SetTop(item, calculatedTopPoint);
                    AttachPoints attachPoint = page.DetectAttachPoint(item, AcceptedDiff, -1, calculatedTopPoint);

                    if (attachPoint.Y.Value >= 0)
                    {
                        page.ShowSmartLines(attachPoint.X.Value, attachPoint.Y.Value);
                        item.Height = ValidateAndGetMeasure(bottomPoint - attachPoint.Y.Value);

                        // On an attach snap the top moves to the attach Y and the height fills the
                        // gap to the fixed bottom.
                        Canvas.SetTop(item, attachPoint.Y.Value);
                        return;
                    }

                    double autoHeight = page.DetectHeight(AcceptedDiff, item);
                    if (autoHeight > 0)
                    {
                        item.Height = ValidateAndGetMeasure(autoHeight);

                        Canvas.SetTop(item, bottomPoint - item.Height);
                        return;
                    }

                    if (Math.Abs(item.Height - item.Width) < AcceptedDiff)
                    {
                        item.Height = ValidateAndGetMeasure(item.Width);

                        // Top is recomputed so the bottom stays where it was after the near-square
                        // height change.
                        Canvas.SetTop(item, bottomPoint - item.Height);
                        item.ShowSameHeight();
                        item.ShowSameWidth();
                    }
                }
            }
        }

        #endregion Methods
    }
}
