/*
 * Shows one FlexyPage as an editable WPF canvas. When loaded, it sizes the canvas from the page
 * size and rebuilds the page's background and items as child controls in RenderPage, and
 * SaveToPage writes those controls back into the page model. Mouse handlers on the canvas do three
 * things: select an item, move it while snapping to other items and to the page's edges and
 * centre, and start a drag of either the item or the whole page. OnDrop turns the "fBackground",
 * "fFill", "fImage", "fClipart", "fPage", "fLayout" and "fControl" formats into background
 * changes, new items, inserted pages or layouts. An optional associated page control adds its
 * items to the snap targets and mirrors the horizontal guide line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using ValnoRa.Base;
using System.Xml.Linq;
using System.Windows.Input;
using System.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Logging;
using System.Windows.Threading;
using ValnoRa.Base.WindowsApp.Components;
using System.Windows.Media.Animation;
using ValnoRa.Base.Imaging;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyPageControl : FlexyControl
    {
        #region Private Fields

        /// <summary>
        /// Queues actions on the dispatcher for this view; EnqueueOperation feeds it and
        /// AbortPendingOperations drops whatever it still holds.
        /// </summary>
        private readonly DispatcherViewManager dispatcherViewManager;

        /// <summary>
        /// Fetched again on each successful Select and reused by Unselect to strip adorners, so it
        /// only holds a value once something has been selected.
        /// </summary>
        private AdornerLayer adornerLayer;

        /// <summary>
        /// Stays false until RenderPage has run once, so SaveToPage cannot clear fPage.Items from a
        /// canvas that was never filled from the page.
        /// </summary>
        private bool canSaveToPage = false;

        /// <summary>
        /// Template part PART_Canvas, holding the background control, the item controls and any
        /// crop overlay grids. It is null until OnApplyTemplate has run, and most members assume it
        /// is set.
        /// </summary>
        private Canvas canvas;

        /// <summary>
        /// Creative allows free moving and shows the safe margin; EasyModeDragOut refuses most
        /// drops and in-page moves in OnDrop.
        /// </summary>
        private FlexyEditPageMode editPageMode = FlexyEditPageMode.Creative;

        /// <summary>
        /// The model being edited: RenderPage reads it, and SaveToPage rewrites its Items and
        /// Background.
        /// </summary>
        private FlexyPage fPage;

        /// <summary>
        /// Template part PART_Grid; WhenLoaded does nothing while it is null, which is the case
        /// before the template has been applied.
        /// </summary>
        private Grid grid;

        /// <summary>
        /// Guide line drawn at the snapped y position; ShowSmartLines moves it through its top
        /// margin.
        /// </summary>
        private Border horizontalLine;

        /// <summary>
        /// Armed by a left press on a movable item in Creative mode. It is cleared on button up and
        /// on each move event where the button is no longer pressed, and it also drives dragging an
        /// item out of the page.
        /// </summary>
        private bool isDown;

        /// <summary>
        /// Canvas left of the selected item at press time; a move adds the mouse's travel since
        /// startPoint to it.
        /// </summary>
        private double originalLeft;

        /// <summary>
        /// Canvas top of the selected item at press time, used the same way as originalLeft.
        /// </summary>
        private double originalTop;

        private FrameworkElement overlayElement;

        /// <summary>
        /// Template part showing the page's reduced layout area; it is visible only in Creative
        /// mode when that area is not empty.
        /// </summary>
        private FrameworkElement safeMarginElement;

        /// <summary>
        /// Item carrying the selection adorner, which may be the background control; SelectedItem
        /// and SelectedBackgroundPageItemControl split it by IsBackground.
        /// </summary>
        private FlexyPageItemControl selectedElement;

        /// <summary>
        /// Template part PART_SelectionPageBorder; ShowSelection shows it after each Select and
        /// hides it after each Unselect.
        /// </summary>
        private Border selectionPageBorder;

        /// <summary>
        /// Canvas position of the last left press on an item. It is the origin both for the drag
        /// thresholds and for the move offset.
        /// </summary>
        private Point startPoint;

        /// <summary>
        /// Guide line drawn at the snapped x position, placed through its left margin.
        /// </summary>
        private Border verticalLine;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Handlers for Loaded and Unloaded attach and detach the window and page events, so those
        /// subscriptions follow the control's time in the visual tree.
        /// </summary>
        public FlexyPageControl(FlexyPage fPage)
        {
            this.fPage = fPage;
            // A transparent brush, unlike a null one, is hit-tested, so the whole control area
            // receives mouse and drop events.
            this.Background = Brushes.Transparent;
            this.Loaded += WhenLoaded;
            this.Unloaded += WhenUnloaded;
            this.AllowDrop = true;

            this.dispatcherViewManager = new DispatcherViewManager(this);
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Raised after items are added, cut or removed and after every RenderPage.
        /// </summary>
        public event EventHandler ContentChanged;

        /// <summary>
        /// Raised by EditElement; the element it was given is not passed on.
        /// </summary>
        public event EventHandler Edit;

        /// <summary>
        /// Raised only by CutElement, carrying the removed control.
        /// </summary>
        public event EventHandler<FlexyPageItemEventArgs> ItemCut;

        /// <summary>
        /// Raised only through OnItemRemoved, which passes its three arguments into
        /// FlexyCutItemEventArgs.
        /// </summary>
        public event EventHandler<FlexyCutItemEventArgs> ItemRemoved;

        /// <summary>
        /// Raised by every Select call, including Select(null) and selections that fail.
        /// </summary>
        public event EventHandler SelectionChanged;

        #endregion Public Events

        #region Public Constructors

        static FlexyPageControl()
        {
            // Points the default style key at this type, so the theme's template supplies the
            // PART_ elements that OnApplyTemplate looks up.
            FlexyPageControl.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyPageControl), new FrameworkPropertyMetadata(typeof(FlexyPageControl)));
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// A second page control whose items join the snap and z-order candidates in
        /// GetChildrenToDetect and which mirrors this control's horizontal guide line.
        /// ShowSmartLines calls it with recurse false, so the two controls do not call each other
        /// back.
        /// </summary>
        public FlexyPageControl AssociatedPageControl { get; set; }

        /// <summary>
        /// Asked by the Silverlight kiosk's editor (043); this page control draws no selection border.
        /// </summary>
        public bool DisableSelectionPageBorder { get; set; }

        /// <summary>
        /// The layout mode the creative editor works in on this page.
        /// </summary>
        public FlexyEditPageCreativeLayoutMode CreativeLayoutMode { get; set; }

        /// <summary>
        /// With false, an item moved on the page does not snap to the other items' edges.
        /// </summary>
        public bool UseSmartPoints { get; set; } = true;

        /// <summary>
        /// The height set in WhenLoaded; it needs the template to be applied, because canvas is
        /// null before then.
        /// </summary>
        public double CanvasHeight { get { return canvas.Height; } }

        public double CanvasWidth { get { return canvas.Width; } }

        /// <summary>
        /// Setting a different mode re-selects the current item so its adorner is rebuilt for the
        /// new mode, then refreshes the safe margin. Assigning the current value does nothing.
        /// </summary>
        public FlexyEditPageMode EditPageMode
        {
            get
            {
                return editPageMode;
            }
            set
            {
                if (value != editPageMode)
                {
                    editPageMode = value;

                    if (selectedElement != null)
                    {
                        // The item is re-selected only while it still sits inside this control,
                        // because a drag may have moved it onto another page.
                        FlexyPageControl ctrl = WindowsUtils.FindAncestor<FlexyPageControl>(selectedElement);
                        if (ctrl == this)
                        {
                            // Kept aside because Unselect sets selectedElement to null.
                            FlexyPageItemControl copy = selectedElement;
                            Unselect();
                            Select(copy);
                        }
                    }

                    UpdateSafePaddingElement();
                }
            }
        }

        public FlexyPage FlexyPage { get { return fPage; } }

        /// <summary>
        /// Non-null only when the selection is the background control; SelectedItem covers the
        /// opposite case, so at most one of the two returns a control.
        /// </summary>
        public FlexyPageItemControl SelectedBackgroundPageItemControl
        {
            get
            {
                if (selectedElement != null && selectedElement.IsBackground)
                    return selectedElement;

                return null;
            }
        }

        public FlexyPageItemControl SelectedItem
        {
            get
            {
                if (selectedElement != null && selectedElement.IsBackground)
                    return null;

                return selectedElement;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public void AbortPendingOperations()
        {
            this.dispatcherViewManager.AbortPendingOperations();
        }

        /// <summary>
        /// Refuses image drags ("fImage") only in EasyModeDragOut on a page without auto layout.
        /// Every other format, and images in every other case, are accepted, which matches the
        /// early return in OnDrop.
        /// </summary>
        public override bool AcceptDrag(DragEventArgs e)
        {
            return (!e.Data.GetDataPresent("fImage")
                || editPageMode != FlexyEditPageMode.EasyModeDragOut
                || this.FlexyPage.IsAutoLayoutApplied);
        }

        public void AddClipart(string imageRefId)
        {
            // Height is a third of this control's ActualHeight (600 gives 200), with AutoWidth
            // called after it. AddItem reads the point (-1, -1) as "centre it".
            FlexyClipartControl ctrl = new FlexyClipartControl(imageRefId, fPage.Composition.ImageProvider)
            {
                ShadowDepth = fPage.Composition.DefaultShadowDepth
            };

            ctrl.Height = this.ActualHeight / 3;
            ctrl.AutoWidth();
            AddItem(ctrl, new Point(-1, -1));
        }

        /// <summary>
        /// A filled rectangle item, a third of the page wide and high, placed as new items are.
        /// </summary>
        public void AddRectangle(Brush background)
        {
            AddItem(new FlexyRectangleControl(background) { Width = this.ActualWidth / 3, Height = this.ActualHeight / 3 }, new Point(-1, -1));
        }

        /// <summary>
        /// The colour seen where the page itself is transparent.
        /// </summary>
        public void SetTransparentBackground(Color color)
        {
            Background = new SolidColorBrush(color);
        }

        public void AddControl(FlexyTextControl control)
        {
            AddItem(control, new Point(-1, -1));
        }

        public void AddImage(FlexyImageRef imageRef)
        {
            // On an auto-laid-out page that can take another image, the page model places the
            // image and the selection is cleared. Otherwise a free image control is built with the
            // composition's default border and shadow and is centred.
            if (fPage.IsAutoLayoutApplied && fPage.CanAddImageOnAutoLayout())
            {
                fPage.AddImage(imageRef);
                Select(null);
            }
            else
            {
                FlexyImage img = new FlexyImage(fPage)
                {
                    ImageRefId = imageRef.ImageRefId,
                    ImageSource = imageRef.ImageSource,
                    Commands = imageRef.Commands,
                    BorderBrush = fPage.Composition.DefaultImageBorderBrush,
                    BorderThickness = fPage.Composition.DefaultImageBorderThickness,
                    ShadowDepth = fPage.Composition.DefaultShadowDepth
                };

                FlexyImageControl ctrl = new FlexyImageControl(img);
                ctrl.Height = this.ActualHeight / 3;
                ctrl.AutoWidth();
                AddItem(ctrl, new Point(-1, -1));
            }

            // Runs after either path, so the defaults are re-applied to every item on the page.
            fPage.ApplyDefaultParametersOnPageItems();
        }

        public void ApplyLayout(FlexyPageLayout layout)
        {
            // The page model applies the layout; the selection is cleared because the selected
            // control may no longer match the new items.
            fPage.ApplyLayout(layout);
            Select(null);
        }

        public void BringToFront(FlexyPageItemControl control)
        {
            // One above the highest z among the hit-testable items of both pages. UpdateZIndexes
            // then renumbers, so items at 1, 2 and 3 end up as 2 and 3 becoming 1 and 2, with the
            // moved one at 3.
            int zIndex = GetNextZIndex();
            Canvas.SetZIndex(control, zIndex);
            UpdateZIndexes();
        }

        /// <summary>
        /// An existing background control is reused: the new image is applied to it and the canvas
        /// is saved back. Without such a control, the page model receives the image directly.
        /// Afterwards, a Cached image source selects the background so it can be edited, and any
        /// other source clears the selection.
        /// </summary>
        public void ChangeBackground(string imageRefId, FlexyImageSource imageSource, double opacity = 1, List<ImageCommand> commands = null)
        {
            FlexyImage img = new FlexyImage(fPage)
            {
                ImageRefId = imageRefId,
                ImageSource = imageSource,
                Opacity = opacity
            };

            // The list is copied so later changes to the caller's list do not reach the page.
            if (commands != null)
                img.Commands = commands.ToList();

            var background = canvas.Children.OfType<FlexyImageControl>().FirstOrDefault(x => x.IsBackground);
            if (background != null)
            {
                background.XOffsetInPerc = int.MinValue;
                background.YOffsetInPerc = int.MinValue;

                background.ApplyImage(img);
                background.Opacity = opacity;
                SaveToPage();
            }
            else
            {
                fPage.ChangeBackground(img);
            }

            // Only the Cached case looks the background control up again, because only then is it
            // selected.
            switch (imageSource)
            {
                case FlexyImageSource.Cached:
                    FlexyImageControl bg = canvas.Children.OfType<FlexyImageControl>().FirstOrDefault(x => x.IsBackground);
                    Select(bg);
                    break;

                default:
                    Select(null);
                    break;
            }

            // Runs on both paths so the composition registers the new background.
            fPage.Composition.VerifyChanges();
        }

        public void ChangeBackground(FlexyImageRef imageRef, double opacity = 1)
        {
            // Commands is copied with ToList before it is passed on, so it must not be null.
            ChangeBackground(imageRef.ImageRefId, imageRef.ImageSource, opacity, imageRef.Commands.ToList());
        }

        /// <summary>
        /// Hides the angle, width and height markers on this canvas's items and both guide lines;
        /// the associated page's items keep their markers.
        /// </summary>
        public void ClearAllIndicators()
        {
            foreach (var item in canvas.Children.OfType<FlexyPageItemControl>())
            {
                item.ShowSameAngle(Visibility.Collapsed);
                item.ShowSameWidth(Visibility.Collapsed);
                item.ShowSameHeight(Visibility.Collapsed);
            }

            horizontalLine.Visibility = System.Windows.Visibility.Collapsed;
            verticalLine.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void CutElement(FlexyPageItemControl element)
        {
            // Acts only on an element that is on this canvas; anything else is ignored without
            // events.
            if (canvas.Children.Contains(element))
            {
                var opacity = element.Opacity;
                canvas.Children.Remove(element);
                element.Opacity = opacity;
                // The model is rebuilt without the element before ItemCut and ContentChanged are
                // raised, so handlers see the page without it.
                SaveToPage();
                fPage.Composition.ResetChanges();

                OnElementCut(element);
                OnContentChanged();

                // Cleared after the events, so handlers still find the element through
                // SelectedItem.
                if (element == selectedElement)
                {
                    selectedElement = null;
                }
            }
        }

        /// <summary>
        /// Compares the source's angle with every other hit-testable item that supports same-angle
        /// detection. Every match is marked and the last match in list order wins: with angle 43
        /// and acceptedDiff 3, items at 45 and then 41 are both marked and 41 is returned. With no
        /// match, the angle comes back unchanged.
        /// </summary>
        public double DetectAngle(double angle, double acceptedDiff, FlexyPageItemControl source)
        {
            double detected = angle;

            ClearAllIndicators();
            foreach (var item in GetChildrenToDetect(source))
            {
                if (item.SupportsSameAngleDetection && Math.Abs(item.Angle - angle) < acceptedDiff)
                {
                    item.ShowSameAngle(Visibility.Visible);
                    detected = item.Angle;

                    source.ShowSameAngle(Visibility.Visible);
                }
            }

            return detected;
        }

        /// <summary>
        /// A Value of -1 on an axis means no snap. For each axis, the source's smart points
        /// (sorted) are checked against the destinations: the page's start, centre and end
        /// (positions 0, 0.5 and 1) plus the points of the other items. The first destination
        /// within acceptedDiff is taken, and once an axis has a value, later source points are
        /// skipped by the Value &lt; 0 test. A snap to the left or top edge gives 0, which callers
        /// treat as found (&gt;= 0), although ShowSmartLines draws no line for it.
        /// </summary>
        public AttachPoints DetectAttachPoint(FlexyPageItemControl source, double acceptedDiff, double nearX = -1, double nearY = -1)
        {
            AttachPoints points = new AttachPoints();
            points.X.Value = -1;
            points.Y.Value = -1;
            if (!UseSmartPoints)
            {
                return points;
            }

            List<SmartPoint> sourceX = new List<SmartPoint>();
            List<SmartPoint> sourceY = new List<SmartPoint>();
            source.AddSmartPoints(sourceX, sourceY);

            // A given nearX replaces all of the source's x points with a single point at position
            // 0; nearY does the same for y.
            if (nearX >= 0)
            {
                sourceX.Clear();
                sourceX.Add(new SmartPoint(nearX, 0));
            }

            if (nearY >= 0)
            {
                sourceY.Clear();
                sourceY.Add(new SmartPoint(nearY, 0));
            }

            // Both lists use SmartPoint's own ordering, which decides which candidate is tried
            // first.
            sourceX.Sort();
            sourceY.Sort();

            List<SmartPoint> destX = new List<SmartPoint>();
            List<SmartPoint> destY = new List<SmartPoint>();
            destX.Add(new SmartPoint(0, 0));
            destX.Add(new SmartPoint(canvas.Width / 2, 0.5));
            destX.Add(new SmartPoint(canvas.Width, 1));

            destY.Add(new SmartPoint(0, 0));
            destY.Add(new SmartPoint(canvas.Height / 2, 0.5));
            destY.Add(new SmartPoint(canvas.Height, 1));

            // Destination points come from both pages, excluding the source and any items that are
            // not hit-testable.
            foreach (var item in this.GetChildrenToDetect(source))
            {
                item.AddSmartPoints(destX, destY);
            }

            destX.Sort();
            destY.Sort();

            foreach (var item in sourceX)
            {
                foreach (var dest in destX)
                {
                    if (points.X.Value < 0 && Math.Abs(item.Value - dest.Value) < acceptedDiff)
                    {
                        points.X.Value = dest.Value;
                        points.X.Position = item.Position;
                        break;
                    }
                }
            }

            foreach (var item in sourceY)
            {
                foreach (var dest in destY)
                {
                    if (points.Y.Value < 0 && Math.Abs(item.Value - dest.Value) < acceptedDiff)
                    {
                        points.Y.Value = dest.Value;
                        points.Y.Position = item.Position;
                        break;
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Returns 0 when no other item's height is within acceptedDiff; otherwise it returns the
        /// last match. For a source 200 high with acceptedDiff 5, an item 203 high gives 203.
        /// </summary>
        public double DetectHeight(double acceptedDiff, FlexyPageItemControl source)
        {
            double detected = 0;

            ClearAllIndicators();
            foreach (var item in GetChildrenToDetect(source))
            {
                if (Math.Abs(item.Height - source.Height) < acceptedDiff)
                {
                    item.ShowSameHeight(Visibility.Visible);
                    detected = item.Height;

                    source.ShowSameHeight(Visibility.Visible);
                }
            }

            return detected;
        }

        /// <summary>
        /// Same rule as DetectHeight applied to Width: 0 means no match, otherwise the last
        /// matching width.
        /// </summary>
        public double DetectWidth(double acceptedDiff, FlexyPageItemControl source)
        {
            double detected = 0;

            ClearAllIndicators();
            foreach (var item in GetChildrenToDetect(source))
            {
                if (Math.Abs(item.Width - source.Width) < acceptedDiff)
                {
                    item.ShowSameWidth(Visibility.Visible);
                    detected = item.Width;

                    source.ShowSameWidth(Visibility.Visible);
                }
            }

            return detected;
        }

        public void EditElement(FlexyPageItemControl element)
        {
            if (Edit != null)
                DelegateUtils.Invoke(Edit, new object[] { this, EventArgs.Empty });
        }

        public void EnqueueOperation(Action action)
        {
            // Queues the action through the dispatcher view manager; AbortPendingOperations can
            // still drop it before it runs.
            this.dispatcherViewManager.BeginInvoke(action);
        }

        /// <summary>
        /// Keeps at least offset (a third of the larger of the control's actual width and height)
        /// of the item inside the canvas on every side. With an actual size of 300 by 150, offset
        /// is 100: an item 300 wide at x = -250 moves to -200, and on an 800-wide canvas an x of
        /// 750 becomes 700. A control not yet measured has an actual size of 0, which makes offset
        /// 0.
        /// </summary>
        public new void ForcePosition(FrameworkElement control)
        {
            double x = Canvas.GetLeft(control);
            double y = Canvas.GetTop(control);
            double offset = Math.Max(control.ActualWidth / 3, control.ActualHeight / 3);

            if (x + control.Width < offset)
            {
                x = -1 * control.Width + offset;
            }

            if (y + control.Height < offset)
            {
                y = -1 * control.Height + offset;
            }

            if (x > canvas.ActualWidth - offset)
            {
                x = canvas.ActualWidth - offset;
            }

            if (y > canvas.ActualHeight - offset)
            {
                y = canvas.ActualHeight - offset;
            }

            Canvas.SetLeft(control, x);
            Canvas.SetTop(control, y);
        }

        /// <summary>
        /// Serialises the page's XML node to a string; the "fPage" branch of OnDrop parses it back
        /// with XElement.Parse.
        /// </summary>
        public FlexyPageDataObjectInfo GetDataObjectInfo()
        {
            return new FlexyPageDataObjectInfo()
            {
                Content = fPage.GetNode().ToString()
            };
        }

        /// <summary>
        /// Looks at the hit-testable items of both pages and returns 1 when there are none.
        /// </summary>
        public int GetNextZIndex()
        {
            var list = GetChildrenToDetect(null);
            if (list.Count > 0)
            {
                return list.Max(x => Canvas.GetZIndex(x)) + 1;
            }

            return 1;
        }

        /// <summary>
        /// Fades each crop overlay to 0 over 60 ms and removes it from the canvas when its
        /// animation completes. The list is copied first because removal changes Children.
        /// </summary>
        public void HideImageCropBackgroundOpacity()
        {
            Canvas parent = canvas;
            foreach (Grid child in parent.Children.OfType<Grid>().Where(x => x.Tag == "CROP_OVERLAY").ToList())
            {
                DoubleAnimation db = new DoubleAnimation(0, TimeSpan.FromMilliseconds(60));
                db.Completed += (s, a) => { parent.Children.Remove(child); };
                child.BeginAnimation(Grid.OpacityProperty, db);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            selectionPageBorder = (Border)this.GetTemplateChild("PART_SelectionPageBorder");
            canvas = (Canvas)this.GetTemplateChild("PART_Canvas");
            // White and clipped, so items moved past an edge are cut off at the page boundary.
            canvas.Background = Brushes.White;
            canvas.ClipToBounds = true;
            // Preview events tunnel from the canvas to the items, so these handlers run before the
            // items' own mouse handlers and can mark the press as handled.
            canvas.PreviewMouseMove += WhenCanvasPreviewMouseMove;
            canvas.PreviewMouseLeftButtonDown += WhenCanvasPreviewMouseLeftButtonDown;
            canvas.PreviewMouseLeftButtonUp += WhenCanvasPreviewMouseLeftButtonUp;

            horizontalLine = (Border)this.GetTemplateChild("PART_HorizontalLine");
            verticalLine = (Border)this.GetTemplateChild("PART_VerticalLine");

            grid = (Grid)this.GetTemplateChild("PART_Grid");

            overlayElement = (FrameworkElement)this.GetTemplateChild("PART_OverlayElement");
            safeMarginElement = (FrameworkElement)this.GetTemplateChild("PART_SafeMarginElement");

            // Starts with every marker and guide line hidden.
            ClearAllIndicators();
        }

        public void OnContentChanged()
        {
            DelegateUtils.Invoke(ContentChanged, new object[] { this, EventArgs.Empty });
        }

        public void OnItemRemoved(bool onlyIfNotExsts, string format, FlexyDataObject obj)
        {
            DelegateUtils.Invoke(ItemRemoved, new object[] { this, new FlexyCutItemEventArgs(onlyIfNotExsts, format, obj) });
        }

        public void ReleaseResources()
        {
            // Does nothing before the template has been applied; afterwards each item control on
            // this canvas releases its own resources.
            if (canvas == null)
                return;

            foreach (var item in canvas.Children.OfType<FlexyPageItemControl>())
            {
                item.ReleaseResources();
            }
        }

        /// <summary>
        /// Works like CutElement but raises no ItemCut and leaves selectedElement as it is.
        /// </summary>
        public void RemoveElement(FlexyPageItemControl element)
        {
            if (canvas.Children.Contains(element))
            {
                var opacity = element.Opacity;
                canvas.Children.Remove(element);
                element.Opacity = opacity;
                SaveToPage();
                fPage.Composition.ResetChanges();

                OnContentChanged();
            }
        }

        /// <summary>
        /// Rebuilds the model from the canvas. It does nothing while the control is not loaded or
        /// before the first RenderPage. Item controls are walked in ascending z order: the
        /// background control becomes fPage.Background, and each other control becomes an item
        /// whose rect, from ToReducedRect(fPage.Width, fPage.Height), is truncated to int, with
        /// angle 12.7 stored as 12.
        /// </summary>
        public void SaveToPage()
        {
            if (!this.IsLoaded)
                return;

            if (!canSaveToPage)
                return;

            // Cleared before the walk, so an item whose conversion throws is logged and left out
            // of the model while the rest are still saved.
            fPage.Items.Clear();

            var ordered = canvas.Children.OfType<FlexyPageItemControl>()
                .OrderBy(x => Canvas.GetZIndex(x));

            foreach (var itemControl in ordered)
            {
                if (itemControl != null)
                {
                    var item = itemControl.ToFlexyPageItem(fPage);
                    if (item != null)
                    {
                        if (itemControl.IsBackground)
                        {
                            fPage.Background = item;
                        }
                        else
                        {
                            try
                            {
                                // Only non-background items get position, size, z and flags
                                // written here; the background item is stored exactly as
                                // ToFlexyPageItem returned it.
                                Rect rect = itemControl.ToReducedRect(fPage.Width, fPage.Height);
                                item.X = (int)rect.X;
                                item.Y = (int)rect.Y;
                                item.Width = (int)rect.Width;
                                item.Height = (int)rect.Height;
                                item.ZIndex = Canvas.GetZIndex(itemControl);
                                item.Angle = (int)itemControl.Angle;
                                item.ShadowDepth = itemControl.ShadowDepth;

                                item.Opacity = itemControl.Opacity;
                                item.CanMoveAndResize = itemControl.CanMoveAndResize;
                                item.CanDelete = itemControl.CanDelete;
                                item.IsHitTestVisible = itemControl.IsHitTestVisible;
                                fPage.Items.Add(item);
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetLogger(this).Error(ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always unselects first, so Select(null) just clears the selection. An element is
        /// selected only when GetAdornerControl returns a control for the current mode; then any
        /// stale adorners on it are removed and a FlexyPageItemAdorner is added. The border is
        /// shown and SelectionChanged is raised whatever the outcome, and the return value tells
        /// whether the element was selected.
        /// </summary>
        public bool Select(FlexyPageItemControl element)
        {
            bool result = false;
            this.Unselect();

            if (element != null)
            {
                var control = element.GetAdornerControl(editPageMode);

                if (control != null)
                {
                    selectedElement = element;

                    // Looked up from this control and kept so that Unselect can remove the adorner
                    // later.
                    this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    var adorners = this.adornerLayer.GetAdorners(selectedElement);

                    if (adorners != null && adorners.Length > 0)
                    {
                        foreach (var item in adorners)
                        {
                            this.adornerLayer.Remove(item);
                        }
                    }

                    this.adornerLayer.Add(new FlexyPageItemAdorner(selectedElement, control));
                    result = true;
                }
            }

            ShowSelection(true);
            OnSelectionChanged();
            return result;
        }

        public void SendToBack(FlexyPageItemControl control)
        {
            // -1 puts it below every other item before renumbering, so it ends up at 1. The
            // background is skipped by the renumbering, and because RenderPage never sets its z it
            // stays at the default 0, below the items.
            Canvas.SetZIndex(control, -1);
            UpdateZIndexes();
        }

        /// <summary>
        /// Adds a black, non-hit-testable grid over the whole canvas at z int.MaxValue - 1 and
        /// fades it to 0.6 opacity over 100 ms. It is not an item control, so SaveToPage and
        /// UpdateZIndexes ignore it. Each call adds another grid, and
        /// HideImageCropBackgroundOpacity removes them all.
        /// </summary>
        public void ShowImageCropBackgroundOpacity()
        {
            Canvas parent = canvas;

            Grid grid = new Grid()
            {
                Background = Brushes.Black,
                Opacity = 0,
                IsHitTestVisible = false,
                Width = parent.ActualWidth,
                Height = parent.ActualHeight,
                Tag = "CROP_OVERLAY"
            };

            parent.Children.Add(grid);
            Canvas.SetZIndex(grid, int.MaxValue - 1);
            DoubleAnimation db = new DoubleAnimation(0.6, TimeSpan.FromMilliseconds(100));
            grid.BeginAnimation(Grid.OpacityProperty, db);
        }

        /// <summary>
        /// A value above 0 shows the line at that offset and 0 or below hides it. The associated
        /// control receives only y, with x = 0, which hides its vertical line.
        /// </summary>
        public void ShowSmartLines(double x, double y, bool recurse = true)
        {
            if (y > 0)
            {
                horizontalLine.Visibility = Visibility.Visible;
                horizontalLine.Margin = new Thickness(0, y, 0, 0);
            }
            else
            {
                horizontalLine.Visibility = Visibility.Collapsed;
            }

            if (x > 0)
            {
                verticalLine.Visibility = Visibility.Visible;
                verticalLine.Margin = new Thickness(x, 0, 0, 0);
            }
            else
            {
                verticalLine.Visibility = Visibility.Collapsed;
            }

            if (recurse && this.AssociatedPageControl != null)
            {
                this.AssociatedPageControl.ShowSmartLines(0, y, false);
            }
        }

        public void Shuffle()
        {
            // Saves first so the shuffle starts from the positions currently on the canvas.
            SaveToPage();
            fPage.ManualShuffle();
        }

        public void ShuffleOnlyTheImages()
        {
            // Saves first, as Shuffle does, before only the images are reshuffled.
            SaveToPage();
            fPage.ShuffleOnlyTheImages();
        }

        /// <summary>
        /// Adorners are removed only while the element is still on this canvas; a control already
        /// removed by RenderPage or CutElement is simply forgotten. The border is always hidden,
        /// and no SelectionChanged is raised here.
        /// </summary>
        public void Unselect()
        {
            if (selectedElement != null)
            {
                if (canvas.Children.Contains(selectedElement))
                {
                    var adorners = this.adornerLayer.GetAdorners(selectedElement);

                    if (adorners != null && adorners.Length > 0)
                    {
                        foreach (var item in adorners)
                        {
                            this.adornerLayer.Remove(item);
                        }
                    }
                }

                selectedElement = null;
            }

            ShowSelection(false);
        }

        /// <summary>
        /// Saves, then sets the element's image as the background at opacity 0.6; the element
        /// itself stays on the canvas as an item.
        /// </summary>
        public void UseAsBackground(FlexyImageControl element)
        {
            if (canvas.Children.Contains(element))
            {
                SaveToPage();
                ChangeBackground(element.ImageRef, 0.6);
            }
        }

        protected override FrameworkElement GetAdornerContainer()
        {
            return canvas;
        }

        /// <summary>
        /// The size comes from fitting the canvas size into maxSize with GetInnerSize. The canvas
        /// is painted through a frozen, uniformly stretched VisualBrush onto a new grid of that
        /// size.
        /// </summary>
        protected override FrameworkElement GetThumbnailInternal(Size maxSize)
        {
            Size size = SizeUtils.GetInnerSize(new Size(canvas.ActualWidth, canvas.ActualHeight), maxSize);

            VisualBrush vb = new VisualBrush(canvas)
            {
                Stretch = Stretch.Uniform
            };

            if (vb.CanFreeze)
                vb.Freeze();

            Grid grid = new Grid()
            {
                Width = size.Width,
                Height = size.Height,
                Background = vb
            };

            return grid;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired size is the page size fitted into the available size by
            // SizeUtils.GetInnerSize.
            Size size = new Size(fPage.Width, fPage.Height);
            return SizeUtils.GetInnerSize(size, availableSize);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // Drop position relative to the canvas; new or moved items are centred on it.
            Point point = e.GetPosition(canvas);

            // Checked on its own, so it runs before the else-if chain below and can combine with
            // any other format present.
            if (e.Data.GetDataPresent("fBackground") && fPage.CanChangeBackground)
            {
                var flexyDataObject = e.Data.GetData("fBackground") as FlexyDataObject;

                FlexyImageDataObjectInfo info = flexyDataObject.DataInfo as FlexyImageDataObjectInfo;
                ChangeBackground(info.ImageRef);
            }

            // When "fFill" is present the chain stops here, even if the page cannot change its
            // background and nothing happens.
            if (e.Data.GetDataPresent("fFill"))
            {
                if (fPage.CanChangeBackground)
                {
                    var flexyDataObject = e.Data.GetData("fFill") as FlexyDataObject;

                    FlexyRectangleDataObjectInfo info = flexyDataObject.DataInfo as FlexyRectangleDataObjectInfo;
                    fPage.ChangeBackground(new FlexyRectangle(fPage) { Background = info.Background });
                    Select(null);
                    fPage.Composition.VerifyChanges();
                }
            }
            else if (e.Data.GetDataPresent("fImage"))
            {
                var flexyDataObject = e.Data.GetData("fImage") as FlexyDataObject;

                FlexyImageDataObjectInfo info = flexyDataObject.DataInfo as FlexyImageDataObjectInfo;

                // A non-null Control means an existing control is being dragged. If it came from
                // this page, the drop just centres it under the pointer (outside EasyModeDragOut)
                // and returns.
                if (flexyDataObject.Control != null)
                {
                    var otherParent = flexyDataObject.Parent;
                    if (otherParent == this)
                    {
                        if (editPageMode != FlexyEditPageMode.EasyModeDragOut)
                        {
                            Canvas.SetTop(flexyDataObject.Control, point.Y - flexyDataObject.Control.Height / 2);
                            Canvas.SetLeft(flexyDataObject.Control, point.X - flexyDataObject.Control.Width / 2);
                        }

                        return;
                    }
                    else
                    {
                        // Matches AcceptDrag: in EasyModeDragOut an image from elsewhere is
                        // refused unless the page has auto layout.
                        if (editPageMode == FlexyEditPageMode.EasyModeDragOut && !this.FlexyPage.IsAutoLayoutApplied)
                            return;

                        // Working-area items are removed from their source before being placed
                        // here.
                        if (flexyDataObject.Control is FlexyWorkingAreaItemControl && flexyDataObject.RemoveFromSource != null)
                        {
                            flexyDataObject.RemoveFromSource();
                        }
                    }
                }

                // An auto-laid-out page that can take another image places it itself; the source
                // is told to remove it, and the selection is cleared.
                if (fPage.IsAutoLayoutApplied && fPage.CanAddImageOnAutoLayout())
                {
                    fPage.AddImage(info.ImageRef);
                    if (flexyDataObject.RemoveFromSource != null)
                    {
                        flexyDataObject.RemoveFromSource();
                    }

                    Select(null);
                }
                else
                {
                    // Free placement happens only outside EasyModeDragOut. An existing image
                    // control is detached from its panel and re-added at the drop point with its
                    // own size.
                    if (editPageMode != FlexyEditPageMode.EasyModeDragOut)
                    {
                        FlexyImageControl old = flexyDataObject.Control as FlexyImageControl;
                        if (old != null)
                        {
                            System.Windows.Controls.Panel parent = flexyDataObject.Control.Parent as System.Windows.Controls.Panel;
                            if (parent != null)
                            {
                                parent.Children.Remove(old);
                            }

                            AddItem(old, point);
                            return;
                        }
                        else
                        {
                            // Otherwise a new image control is built from the dragged reference
                            // using the composition's default border and shadow.
                            FlexyImage img = new FlexyImage(fPage)
                            {
                                ImageRefId = info.ImageRef.ImageRefId,
                                ImageSource = info.ImageRef.ImageSource,
                                Commands = info.ImageRef.Commands,
                                BorderBrush = fPage.Composition.DefaultImageBorderBrush,
                                BorderThickness = fPage.Composition.DefaultImageBorderThickness,
                                ShadowDepth = fPage.Composition.DefaultShadowDepth
                            };

                            FlexyImageControl ctrl = new FlexyImageControl(img);

                            var draggingFromWorkingArea = flexyDataObject.Control as FlexyImageControl;
                            if (draggingFromWorkingArea != null)
                            {
                                ctrl.Width = draggingFromWorkingArea.Width;
                                ctrl.Height = draggingFromWorkingArea.Height;
                                ctrl.Opacity = draggingFromWorkingArea.Opacity;
                                ctrl.Angle = draggingFromWorkingArea.Angle;
                            }
                            else
                            {
                                ctrl.Height = this.ActualHeight / 3;
                                ctrl.AutoWidth();
                            }

                            AddItem(ctrl, point);
                        }
                    }
                }
            }
            else if (e.Data.GetDataPresent("fClipart"))
            {
                // Clipart is ignored in EasyModeDragOut; otherwise it is placed at the drop point
                // with a height of a third of this control's ActualHeight.
                if (editPageMode != FlexyEditPageMode.EasyModeDragOut)
                {
                    var flexyDataObject = e.Data.GetData("fClipart") as FlexyDataObject;

                    FlexyImageDataObjectInfo info = flexyDataObject.DataInfo as FlexyImageDataObjectInfo;

                    FlexyClipartControl ctrl = new FlexyClipartControl(info.ImageRef.ImageRefId, fPage.Composition.ImageProvider);
                    ctrl.Height = this.ActualHeight / 3;
                    ctrl.AutoWidth();

                    AddItem(ctrl, point);
                }
            }
            else if (e.Data.GetDataPresent("fPage"))
            {
                // Page drops need both the composition and this page to allow moving, and dropping
                // a page on itself is ignored.
                if (this.CanDrag())
                {
                    var flexyDataObject = e.Data.GetData("fPage") as FlexyDataObject;

                    if (flexyDataObject.Control == this)
                        return;

                    // BeginInit and EndInit bracket the removal and the insert, with EndInit in
                    // finally so it runs even if parsing fails.
                    fPage.Composition.BeginInit();
                    try
                    {
                        FlexyPageDataObjectInfo info = flexyDataObject.DataInfo as FlexyPageDataObjectInfo;
                        XElement xel = XElement.Parse(info.Content);
                        if (flexyDataObject.RemoveFromSource != null)
                        {
                            flexyDataObject.RemoveFromSource();
                        }

                        // The source page is removed before this index is read. With pages A, B
                        // and C and C dropped on A, C is removed first, A is at 0, and InsertPage
                        // receives 0.
                        int pos = fPage.Composition.Pages.IndexOf(fPage);
                        fPage.Composition.InsertPage(pos, xel);
                        Select(null);
                    }
                    finally
                    {
                        fPage.Composition.EndInit();
                    }
                }
            }
            else if (e.Data.GetDataPresent("fLayout"))
            {
                // Applies the dropped layout only when the page allows layout changes and the
                // layout is not null.
                if (fPage.CanChangeLayout)
                {
                    var flexyDataObject = e.Data.GetData("fLayout") as FlexyDataObject;
                    FlexyLayoutDataObjectInfo info = flexyDataObject.DataInfo as FlexyLayoutDataObjectInfo;

                    if (info.Layout != null)
                    {
                        this.ApplyLayout(info.Layout);
                        Select(null);
                    }
                }
            }
            else if (e.Data.GetDataPresent("fControl"))
            {
                // Pairs with the "fControl" drag started when an item leaves another page. The
                // control is removed from its source and then added here at the drop point,
                // keeping its size.
                if (editPageMode != FlexyEditPageMode.EasyModeDragOut)
                {
                    var flexyDataObject = e.Data.GetData("fControl") as FlexyDataObject;
                    FlexyControlDataObjectInfo info = flexyDataObject.DataInfo as FlexyControlDataObjectInfo;

                    FlexyPageItemControl ctrl = info.Control;
                    if (flexyDataObject.RemoveFromSource != null)
                        flexyDataObject.RemoveFromSource();

                    AddItem(ctrl, point);
                }
            }
        }

        /// <summary>
        /// Every left button release on this control writes the canvas back to the model, which
        /// commits moves and resizes.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            SaveToPage();
        }

        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // This control's preview handler runs before the canvas's one as the event tunnels
            // down, so each press clears the selection first, and only a press on an item selects
            // again.
            base.OnPreviewMouseLeftButtonDown(e);

            this.Unselect();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// The point is the item's centre, and only a point with both coordinates negative means
        /// "centre of the canvas". On an 800 by 600 canvas, an item 200 by 150 lands at left 300
        /// and top 225. It is then clamped, stacked on top, added and selected.
        /// </summary>
        private void AddItem(FlexyPageItemControl control, Point point)
        {
            if (point.X < 0 && point.Y < 0)
            {
                point = new Point(canvas.ActualWidth / 2, canvas.ActualHeight / 2);
            }

            double x = point.X - control.Width / 2;
            double y = point.Y - control.Height / 2;

            Canvas.SetLeft(control, x);
            Canvas.SetTop(control, y);

            ForcePosition(control);

            Canvas.SetZIndex(control, GetNextZIndex());
            canvas.Children.Add(control);
            control.Visibility = Visibility.Visible;
            Select(control);
            // Save, ContentChanged and ResetChanges run when the new control raises Loaded. The
            // handler stays attached, so it runs on every Loaded of that control.
            control.Loaded += (s, a) =>
                {
                    SaveToPage();
                    OnContentChanged();

                    fPage.Composition.ResetChanges();
                };

            // Opacity is forced to 1 whatever the control carried before.
            control.Opacity = 1;
        }

        /// <summary>
        /// Starts a Move drag of the whole page as "fPage" data, with a 200 by 200 thumbnail
        /// cursor. DoDragDrop blocks until the drop has finished.
        /// </summary>
        private void BeginDragDrop()
        {
            var thumbnail = GetThumbnail(new Size(200, 200));
            PrepareCursor(thumbnail);

            DataObject data = new DataObject("fPage", GetFlexyDataObject());
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
        }

        private bool CanDrag()
        {
            // Both the composition's behaviour and the page itself must allow moving.
            if (!this.FlexyPage.Composition.Behaviour.CanMovePages)
                return false;

            return fPage.CanMove;
        }

        /// <summary>
        /// Snapshot of the item controls on this canvas; the associated control reads it through
        /// GetChildrenToDetect.
        /// </summary>
        public List<FlexyPageItemControl> GetChildren()
        {
            List<FlexyPageItemControl> result = new List<FlexyPageItemControl>();

            foreach (var item in canvas.Children.OfType<FlexyPageItemControl>())
            {
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// The associated page's items come first, then this page's. Items that are not
        /// hit-testable and the source are left out, and a null source keeps every hit-testable
        /// item. The order decides which match wins in the Detect methods.
        /// </summary>
        private List<FlexyPageItemControl> GetChildrenToDetect(FlexyPageItemControl source)
        {
            List<FlexyPageItemControl> list = new List<FlexyPageItemControl>();
            List<FlexyPageItemControl> raw = new List<FlexyPageItemControl>();

            if (this.AssociatedPageControl != null)
                raw.AddRange(this.AssociatedPageControl.GetChildren());

            foreach (var item in canvas.Children.OfType<FlexyPageItemControl>())
            {
                raw.Add(item);
            }

            foreach (var item in raw)
            {
                if (item.IsHitTestVisible && item != source)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// The thumbnail is rendered at 180 by 180 and 96 dpi. RemoveFromSource, run by the
        /// receiving page's OnDrop, removes this page from its composition and resets the change
        /// tracking.
        /// </summary>
        private FlexyDataObject GetFlexyDataObject()
        {
            return new FlexyDataObject()
            {
                Thumbnail = GetThumbnail(new Size(180, 180)).ConvertToBitmapSource(96, 96),
                Parent = this,
                Control = this,
                RemoveFromSource = () =>
                    {
                        fPage.Remove();
                        fPage.Composition.ResetChanges();
                    },

                DataInfo = this.GetDataObjectInfo()
            };
        }

        private void OnElementCut(FlexyPageItemControl item)
        {
            DelegateUtils.Invoke(ItemCut, new object[] { this, new FlexyPageItemEventArgs(item) });
        }

        private void OnSelectionChanged()
        {
            DelegateUtils.Invoke(SelectionChanged, new object[] { this, EventArgs.Empty });
        }

        /// <summary>
        /// Clears the canvas, including crop overlays, and rebuilds every child from the model,
        /// then renumbers z, raises ContentChanged and finally allows saving. The background is
        /// laid out from BackgroundArea, scaled to the canvas, cannot be moved or deleted, and has
        /// no z set.
        /// </summary>
        public void RenderPage()
        {
            canvas.Children.Clear();

            if (fPage.Background != null)
            {
                FlexyPageItem item = fPage.Background;
                // The background item's stored position and size are overwritten with
                // BackgroundArea on every render.
                item.X = fPage.BackgroundArea.X;
                item.Y = fPage.BackgroundArea.Y;
                item.Width = fPage.BackgroundArea.Width;
                item.Height = fPage.BackgroundArea.Height;

                Rect rect = item.ToReducedRect(canvas.Width, canvas.Height);
                var child = item.ToDesignerElement();
                child.IsBackground = true;
                child.Width = rect.Width;
                child.Height = rect.Height;
                child.CanDelete = false;
                child.CanMoveAndResize = false;

                Canvas.SetTop(child, rect.Y);
                Canvas.SetLeft(child, rect.X);
                canvas.Children.Add(child);
            }

            foreach (var item in fPage.Items)
            {
                FlexyPageItemControl child = item.ToDesignerElement();
                Rect rect = item.ToReducedRect(canvas.Width, canvas.Height);
                child.Width = rect.Width;
                child.Height = rect.Height;
                child.Angle = item.Angle;

                Canvas.SetTop(child, rect.Y);
                Canvas.SetLeft(child, rect.X);
                Canvas.SetZIndex(child, item.ZIndex);
                canvas.Children.Add(child);
            }

            UpdateZIndexes();
            OnContentChanged();
            canSaveToPage = true;
        }

        private void ShowSelection(bool isSelected)
        {
            // Does nothing before the template has been applied.
            if (canvas == null)
                return;

            if (isSelected)
            {
                selectionPageBorder.Visibility = Visibility.Visible;
            }
            else
            {
                selectionPageBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hidden first, then shown only in Creative mode when the reduced layout area computed for
        /// the canvas rect is not empty.
        /// </summary>
        private void UpdateSafePaddingElement()
        {
            if (safeMarginElement != null)
            {
                safeMarginElement.Visibility = Visibility.Collapsed;
                if (this.editPageMode == FlexyEditPageMode.Creative)
                {
                    Rect safeArea = fPage.GetReducedLayoutAreaRect(new Rect(0, 0, canvas.Width, canvas.Height));
                    if (!safeArea.IsEmpty)
                    {
                        Canvas.SetLeft(safeMarginElement, safeArea.X);
                        Canvas.SetTop(safeMarginElement, safeArea.Y);

                        safeMarginElement.Width = safeArea.Width;
                        safeMarginElement.Height = safeArea.Height;
                        safeMarginElement.Visibility = Visibility.Visible;
                    }
                }

            }
        }

        /// <summary>
        /// Renumbers the non-background items on this canvas to 1..n in their current z order.
        /// LINQ's OrderBy is stable, so z values 5, -1, 5 become 2, 1, 3, with ties kept in child
        /// order.
        /// </summary>
        private void UpdateZIndexes()
        {
            int pos = 1;
            foreach (var item in canvas.Children.OfType<FlexyPageItemControl>().OrderBy(x => Canvas.GetZIndex(x)))
            {
                if (!item.IsBackground)
                {
                    Canvas.SetZIndex(item, pos);
                    pos++;
                }
            }
        }

        private void WhenCanvasPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the selection even when the press lands on empty canvas.
            Unselect();
            // Only a press whose Source is an item control starts selection and moving.
            FlexyPageItemControl ctrl = e.Source as FlexyPageItemControl;

            if (ctrl != null)
            {
                startPoint = e.GetPosition(canvas);
                if (Select(ctrl))
                {
                    this.originalLeft = Canvas.GetLeft(ctrl);
                    this.originalTop = Canvas.GetTop(ctrl);

                    // In Creative mode a movable item arms the move and marks the press handled,
                    // so the item does not process it. In other modes, a non-background item
                    // decides for itself through OnEasyModeLeftButtonDown.
                    if (this.editPageMode == FlexyEditPageMode.Creative)
                    {
                        if (ctrl.CanMoveAndResize)
                        {
                            this.isDown = true;
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        if (!ctrl.IsBackground)
                            e.Handled = ctrl.OnEasyModeLeftButtonDown();
                    }
                }
            }
        }

        private void WhenCanvasPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClearAllIndicators();
            // Disarms the move, so later move events leave the item alone.
            this.isDown = false;
        }

        private void WhenCanvasPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // With nothing or only the background selected, a held press becomes a whole-page drag
            // once CanBeginDragOperation accepts the distance from startPoint. This state always
            // returns, so item moving never runs.
            if (this.CanDrag() && (this.selectedElement == null || this.selectedElement.IsBackground))
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    Point position = e.GetPosition(canvas);
                    if (this.CanBeginDragOperation(this.startPoint, position))
                    {
                        BeginDragDrop();
                        e.Handled = true;
                    }
                }

                return;
            }

            if (this.selectedElement == null)
                return;

            // Images cannot be moved while the composition's behaviour is CreativeLimited.
            if (this.selectedElement is FlexyImageControl && this.FlexyPage.Composition.Behaviour.CreativeLimited)
                return;

            if (this.editPageMode == FlexyEditPageMode.Creative)
            {
                // Disarms when the button was released outside the canvas handlers.
                this.isDown = this.isDown && Mouse.LeftButton == MouseButtonState.Pressed;
                if (this.isDown)
                {
                    Point p = e.GetPosition(canvas);
                    if (Math.Abs(p.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(e.GetPosition(canvas).Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        Point mousePoint = System.Windows.Input.Mouse.GetPosition(canvas);
                        // The press offset is kept: a press at (150,120) on an item at (100,100)
                        // with the mouse now at (300,200) gives left 250 and top 180.
                        double y = mousePoint.Y - (startPoint.Y - this.originalTop);
                        double x = mousePoint.X - (startPoint.X - this.originalLeft);

                        Canvas.SetTop(this.selectedElement, y);
                        Canvas.SetLeft(this.selectedElement, x);

                        AttachPoints attach = DetectAttachPoint(this.selectedElement, 8);
                        ShowSmartLines(attach.X.Value, attach.Y.Value);

                        if (attach.X.Value >= 0)
                        {
                            // Aligns the matched source point with the target. Snapping to 400
                            // with Position 0.5 and width 200 gives left 300.
                            Canvas.SetLeft(this.selectedElement, attach.X.Value - attach.X.Position * this.selectedElement.Width);
                        }

                        if (attach.Y.Value >= 0)
                        {
                            Canvas.SetTop(this.selectedElement, attach.Y.Value - attach.Y.Position * this.selectedElement.Height);
                        }

                        // Any manual move marks the page as no longer auto-laid-out.
                        this.fPage.IsAutoLayoutApplied = false;

                        // Runs after snapping, so the keep-on-canvas rule overrides a snap.
                        ForcePosition(this.selectedElement);
                        e.Handled = true;
                    }
                }
            }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Nothing is set up before the template has been applied.
            if (grid == null)
                return;

            var main = System.Windows.Application.Current.MainWindow;
            // Watching the main window lets a held item be dragged out as soon as the pointer
            // leaves this control.
            if (main != null)
                main.PreviewMouseMove += WhenMainWindowPreviewMouseMove;

            fPage.Changed += WhenPageChanged;

            // The grid and canvas are sized to the rect that GetInnerRect gives for the control's
            // actual size and the page size; RenderPage scales items to this canvas size.
            var size = SizeUtils.GetInnerRect(new Rect(0, 0, this.ActualWidth, this.ActualHeight),
                new Size(fPage.Width, fPage.Height));

            grid.Width = size.Width;
            grid.Height = size.Height;

            canvas.Width = size.Width;
            canvas.Height = size.Height;

            RenderPage();
            UpdateSafePaddingElement();
        }

        /// <summary>
        /// While a move is armed and the pointer leaves this control's bounds, the selected item is
        /// dragged out as "fControl" data. Images are kept back when the composition does not allow
        /// dragging them. The selection is cleared before the blocking DoDragDrop, and the move is
        /// disarmed once it returns.
        /// </summary>
        private void WhenMainWindowPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDown)
            {
                System.Windows.Point relativePoint = e.GetPosition(this);

                if (relativePoint.X < 0 || relativePoint.Y < 0 || relativePoint.X > this.ActualWidth || relativePoint.Y > this.ActualHeight)
                {
                    if (this.selectedElement != null)
                    {
                        if (this.selectedElement is FlexyImageControl && !this.FlexyPage.Composition.Behaviour.CanDragImages)
                            return;

                        FlexyPageItemControl copy = this.selectedElement;
                        FlexyDataObject flexyDataObject = copy.GetFlexyDataObjectControl();

                        var thumbnail = copy.GetThumbnail(new Size(180, 180));
                        PrepareCursor(thumbnail);

                        Select(null);
                        this.ClearAllIndicators();

                        DataObject data = new DataObject("fControl", flexyDataObject);
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                        this.isDown = false;
                    }
                }
            }
        }

        private void WhenPageChanged(object sender, EventArgs e)
        {
            // Every change to the page model rebuilds the whole canvas.
            RenderPage();
        }

        /// <summary>
        /// Removes the handlers added in WhenLoaded; removing a handler that was never added has no
        /// effect.
        /// </summary>
        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            var main = System.Windows.Application.Current.MainWindow;
            if (main != null)
                main.PreviewMouseMove -= WhenMainWindowPreviewMouseMove;

            fPage.Changed -= WhenPageChanged;
        }

        #endregion Private Methods
    }
}
