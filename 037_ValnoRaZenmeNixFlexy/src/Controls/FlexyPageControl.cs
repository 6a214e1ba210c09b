/*
 * Shows one page of a composition as an editable canvas. It turns the page's items into controls,
 * and it writes the canvas back into the page model when edits happen. Template parts are bound in
 * OnApplyTemplate. Each size change rebuilds the canvas from the page through RenderPage.
 * SaveToPage rebuilds the page's item list from the canvas children, ordered by z-index. Mouse
 * handlers share state: pressing selects an item and records its start position. Moving drags the
 * item, snapping it to other items and the canvas edges, or drags the whole page. If a moved item
 * leaves the page bounds, it becomes an "fControl" drag that another page's DoDrop can accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy.Navigation;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.SL;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.SL.Compatibility.Imaging;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
    /// <summary>
    /// A canvas-based page editor; an AssociatedPageControl can be linked so that snapping and
    /// guide lines also consider that control's items.
    /// </summary>
    public class FlexyPageControl : FlexyControl {
        /// <summary>
        /// True between a left press on the canvas and the release. Leaving the canvas also clears
        /// it; this is what arms the whole-page drag in the mouse-move handler.
        /// </summary>
        private bool isDown = false;
        /// <summary>
        /// Set when the pressed item may be moved in the current mode. It is deliberately not
        /// cleared on mouse leave, so the root-level move handler can still turn a drag that leaves
        /// the page into an "fControl" drag.
        /// </summary>
        private bool isDownAndMove = false;
        /// <summary>
        /// Canvas left of the selected item at press time; the move handler combines it with
        /// startPoint to keep the grab offset.
        /// </summary>
        private double originalLeft;
        private double originalTop;
        private FlexyPageItemControl selectedElement;
        /// <summary>
        /// Pointer position on the canvas at press time; it is the reference for the move threshold
        /// and for drag offsets.
        /// </summary>
        private Point startPoint;
        private FlexyEditPageMode editPageMode = FlexyEditPageMode.Creative;
        private FlexyPage fPage;
        /// <summary>
        /// Stays false until RenderPage has run once. SaveToPage clears the page's items and
        /// rebuilds them from the canvas, so saving an empty, unrendered canvas would erase the
        /// page.
        /// </summary>
        private bool canSaveToPage;
        FrameworkElement safeMarginElement;

        Canvas canvas;
        Grid grid;
        Border selectionPageBorder;
        Border horizontalLine;
        Border verticalLine;       
        FrameworkElement overlayElement;

        public FlexyPageControl(FlexyPage fPage)
        {
            DefaultStyleKey = typeof(FlexyPageControl);

            this.fPage = fPage;
            AllowDrop = true;
            Background = ValnoRa.Base.SL.Compatibility.Brushes.Transparent;
            this.Unloaded += WhenUnloaded;
            this.SizeChanged += FlexyPageControl_SizeChanged;
        }

        /// <summary>
        /// Raised after items are added, removed or cut, and after each RenderPage.
        /// </summary>
        public event EventHandler ContentChanged;
        public event EventHandler Edit;
        /// <summary>
        /// Raised by CutElement with the removed control, after the page has been saved without it.
        /// </summary>
        public event EventHandler<FlexyPageItemEventArgs> ItemCut;
        public event EventHandler<FlexyCutItemEventArgs> ItemRemoved;
        public event EventHandler SelectionChanged;

        public bool DisableSelectionPageBorder {
            get;
            set;
        }

        
        /// <summary>
        /// Another page control whose items take part in snapping and size detection. Horizontal
        /// guide lines are mirrored onto it.
        /// </summary>
        public FlexyPageControl AssociatedPageControl {
            get;
            set;
        }

        /// <summary>
        /// Canvas size is set in the size-change handler; these read the template canvas, so they
        /// need OnApplyTemplate to have run first.
        /// </summary>
        public double CanvasHeight {
            get { return this.canvas.Height; }
        }

        public double CanvasWidth {
            get { return this.canvas.Width; }
        }

        /// <summary>
        /// When the mode really changes and this control owns the current selection, the element is
        /// unselected and selected again. This way it gets the adorner that GetAdornerControl
        /// returns for the new mode. The safe-margin element is then refreshed, because it is shown
        /// only in Creative mode.
        /// </summary>
        public FlexyEditPageMode EditPageMode {
            get {
                return this.editPageMode;
            }
            set {
                if (value != this.editPageMode) {
                    this.editPageMode = value;
                    if (this.selectedElement != null && WindowsUtils.FindAncestor<FlexyPageControl>(this.selectedElement) == this) {
                        FlexyPageItemControl e = this.selectedElement;
                        this.Unselect();
                        this.Select(e);
                    }
                    UpdateSafePaddingElement();
                }
            }
        }

        public FlexyPage FlexyPage {
            get { return this.fPage; }
        }

        /// <summary>
        /// The selection is split by IsBackground: this returns the element only when it is the
        /// background, and SelectedItem only when it is not. At most one of the two is non-null.
        /// </summary>
        public FlexyPageItemControl SelectedBackgroundPageItemControl {
            get {
                if (this.selectedElement != null && this.selectedElement.IsBackground) {
                    return this.selectedElement;
                } else {
                    return null;
                }
            }
        }

        public FlexyPageItemControl SelectedItem {
            get {
                if (this.selectedElement != null && !this.selectedElement.IsBackground) {
                    return this.selectedElement;
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only FlexyDataObject payloads are accepted, and Frame mode refuses all of them. Images
        /// ("fImage") are also refused in Creative mode while no auto layout is applied to the
        /// page, which matches the early returns in DoDrop.
        /// </summary>
        public override bool AcceptDrag(DropData data) {
            if (data != null && data.Data != null && data.Data is FlexyDataObject) {
                if (this.editPageMode == FlexyEditPageMode.Frame) {
                    return false;
                }

                FlexyDataObject obj = data.Data as FlexyDataObject;
                if (obj.Format == "fImage" && this.editPageMode == FlexyEditPageMode.Creative && !this.FlexyPage.IsAutoLayoutApplied) {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// The point (-1, -1) makes AddItem centre the control on the canvas.
        /// </summary>
        public void AddControl(FlexyTextControl control) {
            this.AddItem(control, new Point(-1, -1));
        }

        /// <summary>
        /// The image height is one third of this control's current height; AutoWidth then sets the
        /// width. The image is centred, selected and saved once it loads.
        /// </summary>
        public void AddImage(FlexyImageRef imageRef) {
            FlexyImage img = new FlexyImage(this.fPage, null) {
                ImageRefId = imageRef.ImageRefId,
                ImageSource = imageRef.ImageSource,
                Commands = imageRef.Commands,
                BorderBrush = this.fPage.Composition.DefaultImageBorderBrush,
                BorderThickness = this.fPage.Composition.DefaultImageBorderThickness
            };

            FlexyImageControl imageControl = new FlexyImageControl(img, null, 0, 0);
            imageControl.Height = this.ActualHeight / 3;
            imageControl.AutoWidth();

            this.AddItem(imageControl, new Point(-1, -1));
        }

        /// <summary>
        /// The selection is cleared, because applying a layout changes the page's items.
        /// </summary>
        public void ApplyLayout(FlexyPageLayout layout) {
            this.fPage.ApplyLayout(layout);
            this.Select(null);
        }

        /// <summary>
        /// Adorners live in root-visual coordinates: the canvas origin in the root plus the
        /// element's canvas offsets. Example: canvas at (100, 50) in the root and element at left
        /// 20, top 30 gives an adorner at (120, 80), sized like the element. Null arguments do
        /// nothing.
        /// </summary>
        public void AttachAdornerToElement(FlexyPageItemAdornerControl adornerControl, FlexyPageItemControl element) {
            if (adornerControl != null && element != null) {
                adornerControl.Width = element.Width;
                adornerControl.Height = element.Height;
                var transform = this.canvas.TransformToVisual(Application.Current.RootVisual);
                var origin = transform.Transform(new Point(0, 0));
                Canvas.SetTop(adornerControl, origin.Y + Canvas.GetTop(element));
                Canvas.SetLeft(adornerControl, origin.X + Canvas.GetLeft(element));
            }
        }

        /// <summary>
        /// The control gets a z-index one above the highest detectable child, and then all
        /// non-background items are renumbered from 1.
        /// </summary>
        public void BringToFront(FlexyPageItemControl control) {
            int ix = this.GetNextZIndex();
            Canvas.SetZIndex(control, ix);
            this.UpdateZIndexes();
        }

        /// <summary>
        /// If a background control already exists on the canvas, its offsets are reset to
        /// int.MinValue and the new image is applied in place, then the page is saved. Otherwise
        /// the change goes straight to the page model. Afterwards the background control is
        /// selected only for a Background-source image; for any other source the selection is
        /// cleared.
        /// </summary>
        public void ChangeBackground(String imageRefId, FlexyImageSource imageSource, double opacity = 1, List<ImageCommand> commands = null) {
            FlexyImage newBackground = new FlexyImage(this.fPage, null) {
                ImageRefId = imageRefId,
                ImageSource = imageSource,
                Opacity = opacity
            };

            if (commands != null) {
                // ToList gives the new background its own list instead of sharing the caller's.
                newBackground.Commands = commands.ToList();
            }

            // The canvas holds the background as an image control marked IsBackground.
            FlexyImageControl imageControl = this.canvas.Children.OfType<FlexyImageControl>().FirstOrDefault(x => x.IsBackground);
            if (imageControl != null) {
                imageControl.XOffsetInPerc = int.MinValue;
                imageControl.YOffsetInPerc = int.MinValue;

                imageControl.ApplyImage(newBackground);
                imageControl.Opacity = opacity;

                this.SaveToPage();
            }
            else {
                this.fPage.ChangeBackground(newBackground);
            }

            if (imageSource == FlexyImageSource.Background) {
                FlexyImageControl img = this.canvas.Children.OfType<FlexyImageControl>().FirstOrDefault(x => x.IsBackground);
                this.Select(img);

            }
            else {
                this.Select(null);
            }

            this.fPage.Composition.VerifyChanges();
        }

        /// <summary>
        /// Passes a copy of the reference's commands; this overload throws if imageRef.Commands is
        /// null.
        /// </summary>
        public void ChangeBackground(FlexyImageRef imageRef, double opacity = 1) {
            this.ChangeBackground(imageRef.ImageRefId, imageRef.ImageSource, opacity, imageRef.Commands.ToList());
        }

        /// <summary>
        /// Hides every same-angle, same-width and same-height marker and both guide lines. It uses
        /// the template lines, so it must run after OnApplyTemplate.
        /// </summary>
        public void ClearAllIndicators() {
            foreach (var element in this.canvas.Children.OfType<FlexyPageItemControl>()) {
                element.ShowSameAngle(Visibility.Collapsed);
                element.ShowSameWidth(Visibility.Collapsed);
                element.ShowSameHeight(Visibility.Collapsed);
            }
            this.horizontalLine.Visibility = Visibility.Collapsed;
            this.verticalLine.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Does nothing unless the element is a child of this canvas. Adorners and pending drop
        /// state are cleared first. The page is saved without the element and change tracking is
        /// reset. Then ItemCut and ContentChanged are raised, and finally the selection is dropped
        /// if it pointed at the element.
        /// </summary>
        public void CutElement(FlexyPageItemControl element) {
            if (this.canvas.Children.Contains(element)) {
                ViewUtils.RemoveAllAdorners(this);
                DropManager.Clean();
                // The opacity read before removal is written back afterwards, so ItemCut handlers
                // get the control with its opacity unchanged.
                double op =  element.Opacity;
                this.canvas.Children.Remove(element);
                element.Opacity = op;
                this.SaveToPage();
                this.fPage.Composition.ResetChanges();
                this.OnElementCut(element);
                this.OnContentChanged();
                if (element == this.selectedElement) {
                    this.selectedElement = null;
                }
            }
        }

        /// <summary>
        /// Snaps a rotation: every detectable item that supports angle detection and lies within
        /// acceptedDiff of the angle is marked, along with the source. The last match in list order
        /// gives the returned angle. With no match, the input angle comes back unchanged.
        /// </summary>
        public double DetectAngle(double angle, double acceptedDiff, FlexyPageItemControl source) {
            var res = angle;
            this.ClearAllIndicators();
            foreach (var element in this.GetChildrenToDetect(source)) {
                if (element.SupportsSameAngleDetection) {
                    if (Math.Abs(element.Angle - angle) < acceptedDiff) {
                        res = element.Angle;
                        element.ShowSameAngle(Visibility.Visible);
                        source.ShowSameAngle(Visibility.Visible);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Finds at most one snap per axis. Value -1 means no snap. Otherwise Value is the target
        /// coordinate and Position is the source point's fractional anchor. Passing nearX or nearY
        /// (&gt;= 0) replaces the source's own points on that axis with a single point at anchor 0.
        /// </summary>
        public AttachPoints DetectAttachPoint(FlexyPageItemControl source,  double acceptedDiff, double nearX = -1, double nearY = -1) {
            AttachPoints res;
            res = new AttachPoints();
            res.X.Value = -1;
            res.Y.Value = -1;

            List<SmartPoint> sourcePointsX = new List<SmartPoint>();
            List<SmartPoint> sourcePointsY = new List<SmartPoint>();

            source.AddSmartPoints(sourcePointsX, sourcePointsY);

            if (nearX >= 0) {
                sourcePointsX.Clear();
                sourcePointsX.Add(new SmartPoint(nearX, 0));
            }
            if (nearY >= 0) {
                sourcePointsY.Clear();
                sourcePointsY.Add(new SmartPoint(nearY, 0));
            }

            sourcePointsX.Sort();
            sourcePointsY.Sort();

            List<SmartPoint> destinationPointsX = new List<SmartPoint>();
            List<SmartPoint> destinationPointsY = new List<SmartPoint>();

            // The canvas start, centre and end are always targets, with anchors 0, 0.5 and 1, in
            // addition to the other items' smart points.
            destinationPointsX.Add(new SmartPoint(0, 0));
            destinationPointsX.Add(new SmartPoint(this.canvas.Width / 2, 0.5));
            destinationPointsX.Add(new SmartPoint(this.canvas.Width, 1));

            destinationPointsY.Add(new SmartPoint(0, 0));
            destinationPointsY.Add(new SmartPoint(this.canvas.Height / 2, 0.5));
            destinationPointsY.Add(new SmartPoint(this.canvas.Height, 1));

            foreach (var element in this.GetChildrenToDetect(source)) {
                element.AddSmartPoints(destinationPointsX, destinationPointsY);
            }

            destinationPointsX.Sort();
            destinationPointsY.Sort();

            // Both lists are sorted with SmartPoint's own ordering. The first source point, in
            // that order, that lies within acceptedDiff of any target wins. Once res.X.Value is
            // set, the condition stops every later match.
            foreach (SmartPoint sourcePoint in sourcePointsX) {
                foreach (SmartPoint destinationPoint in destinationPointsX) {
                    if (res.X.Value < 0 && Math.Abs(sourcePoint.Value - destinationPoint.Value) < acceptedDiff) {
                        res.X.Value = destinationPoint.Value;
                        res.X.Position = sourcePoint.Position;
                        break;
                    }
                }
            }

            foreach (SmartPoint sourcePoint in sourcePointsY) {
                foreach (SmartPoint destinationPoint in destinationPointsY) {
                    if (res.Y.Value < 0 && Math.Abs(sourcePoint.Value - destinationPoint.Value) < acceptedDiff) {
                        res.Y.Value = destinationPoint.Value;
                        res.Y.Position = sourcePoint.Position;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the height of the last detectable item whose height lies within acceptedDiff of
        /// the source's, or 0 when none does. Every matching item and the source show the
        /// same-height marker.
        /// </summary>
        public double DetectHeight(double acceptedDiff, FlexyPageItemControl source) {
            double res = 0;

            this.ClearAllIndicators();
            foreach (var element in this.GetChildrenToDetect(source)) {
                if (Math.Abs(element.Height - source.Height) < acceptedDiff) {
                    element.ShowSameHeight(Visibility.Visible);
                    res = element.Height;
                    source.ShowSameHeight(Visibility.Visible);
                }
            }
            return res;
        }

        /// <summary>
        /// Same as DetectHeight but for widths; 0 means no match.
        /// </summary>
        public double DetectWidth(double acceptedDiff, FlexyPageItemControl source) {
            double res = 0;

            this.ClearAllIndicators();
            foreach (var element in this.GetChildrenToDetect(source)) {
                if (Math.Abs(element.Width - source.Width) < acceptedDiff) {
                    element.ShowSameWidth(Visibility.Visible);
                    res = element.Width;
                    source.ShowSameWidth(Visibility.Visible);
                }
            }
            return res;
        }

        /// <summary>
        /// Handles a drop by payload format. With no PositionFunc the drop point is (50, 50) in
        /// canvas coordinates. Some branches do their work and still return false, such as
        /// repositioning an image that was dropped on its own page outside Creative mode.
        /// </summary>
        public override bool DoDrop(DropData data) {
            if (data == null || data.Data == null || !(data.Data is FlexyDataObject)) {
                return false;
            }

            Point droppedPoint = data.PositionFunc == null ? new Point(50, 50) : data.PositionFunc(this.canvas);
            FlexyDataObject obj = data.Data as FlexyDataObject;
            // This check runs before the format chain and does not return, so the chain below is
            // still evaluated afterwards.
            if (obj.Format == "fBackground" && this.fPage.CanChangeBackground) {
                FlexyImageDataObjectInfo info = obj.DataInfo as FlexyImageDataObjectInfo;
                this.ChangeBackground(info.ImageRef, 1);
            }

            if (obj.Format == "fFill") {
                if (this.fPage.CanChangeBackground) {
                    FlexyRectangleDataObjectInfo info = obj.DataInfo as FlexyRectangleDataObjectInfo;
                    FlexyRectangle r = new FlexyRectangle(this.fPage, null) {
                        Background = info.Background
                    };

                    this.fPage.ChangeBackground(r);
                    this.Select(null);
                    this.fPage.Composition.VerifyChanges();
                }
            }
            else if (obj.Format == "fImage") {
                FlexyImageDataObjectInfo info = obj.DataInfo as FlexyImageDataObjectInfo;
                // A dropped image control whose Parent is this page is only moved, and only
                // outside Creative mode: it is centred on the drop point. An image coming from a
                // working-area item is removed from its source first.
                if (obj.Control != null) {
                    var p = obj.Parent;
                    if (p == this) {
                        if (this.editPageMode == FlexyEditPageMode.Creative) {
                            return false;
                        }
                        else {
                            Canvas.SetTop(obj.Control, droppedPoint.Y - obj.Control.Height / 2);
                            Canvas.SetLeft(obj.Control, droppedPoint.X - obj.Control.Width / 2);
                            return false;
                        }
                    }
                    else {
                        if (this.editPageMode == FlexyEditPageMode.Creative && !this.FlexyPage.IsAutoLayoutApplied) {
                            return false;
                        }

                        if (obj.Control is FlexyWorkingAreaItemControl && obj.RemoveFromSource != null) {
                            obj.RemoveFromSource();
                        }
                    }
                }

                // With auto layout, the page model places the image itself and the source is
                // cleared. Without it, image controls are moved here as-is. Any other payload
                // becomes a new image control that copies the dragged control's size, opacity and
                // angle when it has one, and otherwise is a third of this control's height.
                if (this.fPage.IsAutoLayoutApplied) {
                    this.fPage.AddImage(info.ImageRef);
                    if (obj.RemoveFromSource != null) {
                        obj.RemoveFromSource();
                    }
                    this.Select(null);
                }
                else {
                    if (this.editPageMode == FlexyEditPageMode.Creative) {
                        return false;
                    }

                    if (obj.Control is FlexyImageControl) {
                        FlexyImageControl imgControl = obj.Control as FlexyImageControl;

                        // The control is detached from its current panel before AddItem, because
                        // an element can have only one parent.
                        var p = obj.Control.Parent as Panel;

                        if (p != null) {
                            p.Children.Remove(imgControl);
                        }

                        this.AddItem(imgControl, droppedPoint);
                        return false;
                    }

                    FlexyImage img = new FlexyImage(this.fPage, null) {
                        ImageRefId = info.ImageRef.ImageRefId,
                        ImageSource = info.ImageRef.ImageSource,
                        Commands = info.ImageRef.Commands,
                        BorderBrush = this.fPage.Composition.DefaultImageBorderBrush,
                        BorderThickness = this.fPage.Composition.DefaultImageBorderThickness                       
                    };

                    FlexyImageControl imageControl = new FlexyImageControl(img, null, 0, 0);

                    var j = obj.Control as FlexyImageControl;
                    if (j != null) {
                        imageControl.Width = j.Width;
                        imageControl.Height = j.Height;
                        imageControl.Opacity = j.Opacity;
                        imageControl.Angle = j.Angle;
                    }
                    else {
                        imageControl.Height = this.ActualHeight / 3;
                        imageControl.AutoWidth();
                    }

                    this.AddItem(imageControl, droppedPoint);
                }
            }
            else if (obj.Format == "fClipart") {

                if (this.editPageMode == FlexyEditPageMode.Creative) {
                    return false;
                }
                FlexyImageDataObjectInfo info = obj.DataInfo as FlexyImageDataObjectInfo;

                FlexyClipartControl control = new FlexyClipartControl(info.ImageRef.ImageRefId, this.fPage.Composition.ImageProvider);
                control.Height = this.ActualHeight / 3;
                control.AutoWidth();

                this.AddItem(control, droppedPoint);
            }
            else if (obj.Format == "fPage") {
                if (this.CanDrag()) {
                    if (obj.Control == this) {
                        return false;
                    }
                    this.fPage.Composition.BeginInit();
                    try {
                        FlexyPageDataObjectInfo info = obj.DataInfo as FlexyPageDataObjectInfo;
                        var page = System.Xml.Linq.XElement.Parse(info.Content);
                        if (obj.RemoveFromSource != null) {
                            obj.RemoveFromSource();
                        }
                        // The index is read after the source page is removed, because that removal
                        // can shift this page's position. The dropped page is then inserted at
                        // that position.
                        int ix = this.fPage.Composition.Pages.IndexOf(this.fPage);
                        this.fPage.Composition.InsertPage(ix, page);
                        this.Select(null);
                    }
                    finally {
                        this.fPage.Composition.EndInit();
                    }
                }
            }
            else if (obj.Format == "fLayout") {
                if (this.fPage.CanChangeLayout) {
                    FlexyLayoutDataObjectInfo info = obj.DataInfo as FlexyLayoutDataObjectInfo;
                    if (info.Layout != null) {
                        this.ApplyLayout(info.Layout);
                        this.Select(null);
                    }
                }
            }
            else if (obj.Format == "fControl") {
                if (this.editPageMode == FlexyEditPageMode.Creative) {
                    return false;
                }
                FlexyControlDataObjectInfo info = obj.DataInfo as FlexyControlDataObjectInfo;
                FlexyPageItemControl control = info.Control;
                if (obj.RemoveFromSource != null) {
                    obj.RemoveFromSource();
                }
                this.AddItem(control, droppedPoint);
            }
            else {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both coordinates negative means "centre on the canvas". Example: canvas 600x400, control
        /// 120x80 → point (300, 200), left 240, top 160. The control goes on top of the z-order, is
        /// clamped by ForcePosition, added and selected. Saving waits for its Loaded event, since
        /// SaveToPage reads the canvas children.
        /// </summary>
        private void AddItem(FlexyPageItemControl control, Point point) {
            if (point.X < 0 && point.Y < 0) {
                point = new Point(this.canvas.ActualWidth / 2, this.canvas.ActualHeight / 2);
            }


            Canvas.SetLeft(control, point.X - control.Width / 2);
            Canvas.SetTop(control, point.Y - control.Height / 2);
            Canvas.SetZIndex(control, GetNextZIndex());
            this.ForcePosition(control);
            // This handler stays attached, so it runs each time the control raises Loaded.
            control.Loaded += (s, ee) => {
                this.SaveToPage();
                this.OnContentChanged();
                this.fPage.Composition.ResetChanges();
            };
            this.canvas.Children.Add(control);
            control.Visibility = Visibility.Visible;
            control.Opacity = 1;
            this.Select(control);
        }


        /// <summary>
        /// Only raises Edit; the element argument is not passed on to handlers.
        /// </summary>
        public void EditElement(FlexyPageItemControl element) {
            DelegateUtils.Invoke(this.Edit, this, EventArgs.Empty);
        }

        /// <summary>
        /// Queues the action on the dispatcher, so it runs later on the UI thread, not during this
        /// call.
        /// </summary>
        public void EnqueueOperation(Action action) {
            this.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Keeps a control at least partly on the canvas. The margin is a third of its larger
        /// actual dimension. Example: actual and set width 90 → margin 30. A left of -80 gives -80
        /// + 90 = 10 &lt; 30, so left becomes -60 and 30 px stay visible. On a 600-wide canvas, a
        /// left above 570 is clamped to 570. The top and bottom edges work the same way.
        /// </summary>
        public void ForcePosition(FrameworkElement control) {
            double left = Canvas.GetLeft(control);
            double top = Canvas.GetTop(control);
            double margine = Math.Max(control.ActualWidth / 3, control.ActualHeight / 3);

            if (left + control.Width < margine) {
                left = -1 * control.Width + margine;
            }

            if (top + control.Height < margine) {
                top = -1 * control.Height + margine;
            }

            if (left > this.canvas.ActualWidth - margine) {
                left = this.canvas.ActualWidth - margine;
            }

            if (top > this.canvas.ActualHeight - margine) {
                top = this.canvas.ActualHeight - margine;
            }

            Canvas.SetLeft(control, left);
            Canvas.SetTop(control, top);
        }

        /// <summary>
        /// Serialises the whole page node to a string; the "fPage" branch of DoDrop parses it back.
        /// </summary>
        public FlexyPageDataObjectInfo GetDataObjectInfo() {
            return new FlexyPageDataObjectInfo() {
                Content = this.fPage.GetNode().ToString()
            };
        }

        /// <summary>
        /// One more than the highest z-index among detectable children, including the associated
        /// control's hit-testable items; 1 when there are none. Example: z-indexes 1, 2 and 5 → 6.
        /// </summary>
        public int GetNextZIndex() {
            var children = GetChildrenToDetect(null);
            if (children.Count > 0) {
                return children.Max(x => Canvas.GetZIndex(x)) + 1;
            }

            return 1;
        }

        /// <summary>
        /// Removes every overlay grid tagged "CROP_OVERLAY", so repeated Show calls are undone by
        /// one Hide.
        /// </summary>
        public void HideImageCropBackgroundOpacity() {
            Canvas c = this.canvas;

            List<Grid> grids = c.Children.OfType<Grid>().Where(x => (x.Tag as string) == "CROP_OVERLAY").ToList();
            foreach (Grid grid in grids) {
                c.Children.Remove(grid);
            }
        }

        /// <summary>
        /// Adds an image without a drop point. Background images replace the page background.
        /// Gallery images go through auto layout when it is applied, and otherwise are centred at a
        /// third of this control's height. Clipart is centred at a quarter of that height. Any
        /// other source does nothing.
        /// </summary>
        public void InserisciPercheIlDragNonEsiste(FlexyImageDataObjectInfo obj) {
            Point randomPoint = new Point(-1, -1);
            if (obj.ImageRef.ImageSource == FlexyImageSource.Background) {
                FlexyImage imageBg = new FlexyImage(this.fPage, null) {
                    ImageRefId = obj.ImageRef.ImageRefId,
                    ImageSource = obj.ImageRef.ImageSource
                };
                this.fPage.ChangeBackground(imageBg);
            }
            else if (obj.ImageRef.ImageSource == FlexyImageSource.Gallery) {
                {
                    FlexyImageDataObjectInfo info = obj;
                    if (this.fPage.IsAutoLayoutApplied) {
                        this.fPage.AddImage(info.ImageRef);
                        this.Select(null);
                    }
                    else {
                        FlexyImage img = new FlexyImage(this.fPage, null)
                        {
                            ImageRefId = info.ImageRef.ImageRefId,
                            ImageSource = info.ImageRef.ImageSource,
                            Commands = info.ImageRef.Commands,
                            BorderBrush = this.fPage.Composition.DefaultImageBorderBrush,
                            BorderThickness = this.fPage.Composition.DefaultImageBorderThickness
                        };
                        FlexyImageControl imageControl = new FlexyImageControl(img, null, 0, 0);
                        imageControl.Height = this.ActualHeight / 3;
                        imageControl.AutoWidth();

                        this.AddItem(imageControl, randomPoint);
                    }
                }
            }
            else if (obj.ImageRef.ImageSource == FlexyImageSource.Clipart) {
                FlexyClipartControl control = new FlexyClipartControl(new FlexyImage(this.fPage, null) { ImageRefId = obj.ImageRef.ImageRefId, ImageSource = obj.ImageRef.ImageSource, Commands = obj.ImageRef.Commands, BorderBrush = this.fPage.Composition.DefaultImageBorderBrush, BorderThickness = this.fPage.Composition.DefaultImageBorderThickness });
                control.Height = this.ActualHeight / 4;
                control.AutoWidth();

                this.AddItem(control, randomPoint);
            }

        }

        /// <summary>
        /// Binds the template parts. PART_Canvas is used right away, so the template must provide
        /// it. The root-visual MouseMove and the page's Changed subscriptions made here are removed
        /// again in WhenUnloaded.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this.selectionPageBorder = this.GetTemplateChild("PART_SelectionPageBorder") as Border;
            this.canvas = this.GetTemplateChild("PART_Canvas") as Canvas;
            this.canvas.Background = ValnoRa.Base.SL.Compatibility.Brushes.White;
            // The canvas clips to its bounds, so items pushed partly off-page by ForcePosition are
            // cut at the page edge.
            ClipUtils.SetToBounds(this.canvas, true);
            this.canvas.MouseMove += this.WhenCanvasPreviewMouseMove;
            this.canvas.MouseLeftButtonDown += this.WhenCanvasPreviewMouseLeftButtonDown;
            this.canvas.MouseLeftButtonUp += this.WhenCanvasPreviewMouseLeftButtonUp;
            this.canvas.MouseLeave += this.WhenCanvasMouseLeave;

            this.horizontalLine = this.GetTemplateChild("PART_HorizontalLine") as Border;
            this.verticalLine = this.GetTemplateChild("PART_VerticalLine") as Border;
            this.grid = this.GetTemplateChild("PART_Grid") as Grid;
            this.overlayElement = this.GetTemplateChild("PART_OverlayElement") as FrameworkElement;
            this.safeMarginElement = this.GetTemplateChild("PART_SafeMarginElement") as FrameworkElement;
            this.ClearAllIndicators();

            UIElement main = Application.Current.RootVisual;
            if (main != null) {
                // Listening at the root visual lets the control see the pointer after it leaves
                // the page, which the drag-out logic needs.
                main.MouseMove += this.WhenMainWindowPreviewMouseMove;
            }

            this.fPage.Changed += this.WhenPageChanged;
        }

        public void OnContentChanged() {
            DelegateUtils.Invoke(this.ContentChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises ItemRemoved with the given flag, format and data object; nothing in this control
        /// calls it.
        /// </summary>
        public void OnItemRemoved(bool onlyIfNotExsts, string format, FlexyDataObject obj) {
            DelegateUtils.Invoke(this.ItemRemoved, this, new FlexyCutItemEventArgs(onlyIfNotExsts, format, obj));
        }

        /// <summary>
        /// Before the template is applied there is no canvas, and so nothing to release.
        /// </summary>
        public void ReleaseResources() {
            if (this.canvas == null) {
                return;
            }

            foreach (var item in this.canvas.Children.OfType<FlexyPageItemControl>()) {
                item.ReleaseResources();
            }
        }

        /// <summary>
        /// Like CutElement, but without clearing drop state, raising ItemCut or touching the
        /// selection field.
        /// </summary>
        public void RemoveElement(FlexyPageItemControl element) {
            if (this.canvas.Children.Contains(element)) {
                ViewUtils.RemoveAllAdorners(this);
                double op = element.Opacity;
                this.canvas.Children.Remove(element);
                element.Opacity = op;
                this.SaveToPage();
                this.fPage.Composition.ResetChanges();
                this.OnContentChanged();
            }
        }

        /// <summary>
        /// Rebuilds every control from the page model: the background first, stretched over the
        /// page's BackgroundArea and locked against delete, move and resize, then each item with
        /// its stored size, angle and z-index. Clearing the canvas also removes any crop overlays.
        /// Setting canSaveToPage at the end allows SaveToPage from then on.
        /// </summary>
        public void RenderPage() {
            this.canvas.Children.Clear();

            if (this.fPage.Background != null) {
                FlexyPageItem background = this.fPage.Background;
                background.X = this.fPage.BackgroundArea.X;
                background.Y = this.fPage.BackgroundArea.Y;
                background.Width = this.fPage.BackgroundArea.Width;
                background.Height = this.fPage.BackgroundArea.Height;
                // Page items are mapped against the canvas size here; SaveToPage maps controls
                // against the page size.
                Rect rb = background.ToReducedRect(this.canvas.Width, this.canvas.Height);
                FlexyPageItemControl bg = background.ToDesignerElement();
                bg.IsBackground = true;
                bg.Width = rb.Width;
                bg.Height = rb.Height;
                bg.CanDelete = false;
                bg.CanMoveAndResize = false;

                Canvas.SetTop(bg, rb.Y);
                Canvas.SetLeft(bg, rb.X);
                this.canvas.Children.Add(bg);
            }

            foreach (FlexyPageItem item in this.fPage.Items) {
                FlexyPageItemControl control = item.ToDesignerElement();
                Rect r = item.ToReducedRect(this.canvas.Width, this.canvas.Height);
                control.Width = r.Width;
                control.Height = r.Height;
                control.Angle = item.Angle;

                Canvas.SetTop(control, r.Y);
                Canvas.SetLeft(control, r.X);
                Canvas.SetZIndex(control, item.ZIndex);
                this.canvas.Children.Add(control);
            }

            this.UpdateZIndexes();
            this.OnContentChanged();
            this.canSaveToPage = true;
        }

        /// <summary>
        /// Rebuilds the page's item list from the canvas in ascending z-index order. The background
        /// control is written to Background; every other control is mapped into page units and
        /// truncated to int. Controls whose mapped rect is empty are left out, and controls that
        /// return no page item are skipped.
        /// </summary>
        public void SaveToPage() {
            if (!this.canSaveToPage) {
                return;
            }
            this.fPage.Items.Clear();

            var children = this.canvas.Children.OfType<FlexyPageItemControl>().OrderBy(x => Canvas.GetZIndex(x));
            foreach (FlexyPageItemControl element in children) {
                FlexyPageItemControl fe = element as FlexyPageItemControl;
                if (fe != null) {
                    FlexyPageItem fes = fe.ToFlexyPageItem(this.fPage);
                    if (fes != null) {
                        if (fe.IsBackground) {
                            this.fPage.Background = fes;
                        }
                        else {
                            Rect r = fe.ToReducedRect(this.fPage.Width, this.fPage.Height);
                            if (r.IsEmpty == false) {
                                fes.X = (int)r.X;
                                fes.Y = (int)r.Y;
                                fes.Width = (int)r.Width;
                                fes.Height = (int)r.Height;
                                fes.ZIndex = Canvas.GetZIndex(fe);
                                fes.Angle = (int)fe.Angle;
                                fes.ShadowDepth = fe.ShadowDepth;
                                fes.Opacity = fe.Opacity;
                                fes.CanMoveAndResize = fe.CanMoveAndResize;
                                fes.CanDelete = fe.CanDelete;
                                fes.IsHitTestVisible = fe.IsHitTestVisible;
                                this.fPage.Items.Add(fes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous selection and all adorners first. The element becomes selected only
        /// if it provides an adorner for the current mode; the return value reports that. The page
        /// selection border and SelectionChanged follow even when nothing was selected.
        /// </summary>
        public bool Select(FlexyPageItemControl element) {
            bool res = false;

            this.Unselect();
            ViewUtils.RemoveAllAdorners(this);

            if (element != null) {

                FlexyPageItemAdornerControl adorner = element.GetAdornerControl(this.editPageMode);
                if (adorner != null) {
                    this.selectedElement = element;

                    this.AttachAdornerToElement(adorner, element);

                    ViewUtils.ShowAdorner(this, adorner);
                    res = true;
                }
            }

            this.ShowSelection(true);

            this.OnSelectionChanged();
            return res;
        }

        /// <summary>
        /// The temporary -1 is below every item, so after renumbering the control has z-index 1.
        /// Example: z-indexes 3, -1, 7 become 2, 1, 3.
        /// </summary>
        public void SendToBack(FlexyPageItemControl control) {
            Canvas.SetZIndex(control, -1);
            this.UpdateZIndexes();
        }

        /// <summary>
        /// Adds a black, non-hit-testable overlay over the whole canvas at z-index 32765, tagged so
        /// HideImageCropBackgroundOpacity can find it. Each call adds another overlay.
        /// </summary>
        public void ShowImageCropBackgroundOpacity() {
            Canvas c = this.canvas;

            Grid overlayGrid = new Grid();
            overlayGrid.Background = Brushes.Black;
            overlayGrid.Opacity = 0;
            overlayGrid.IsHitTestVisible = false;
            overlayGrid.Width = this.canvas.ActualWidth;
            overlayGrid.Height = this.canvas.ActualHeight;
            overlayGrid.Tag = "CROP_OVERLAY";

            c.Children.Add(overlayGrid);
            Canvas.SetZIndex(overlayGrid, 32765);
            overlayGrid.Opacity = 0.6;

        }

        /// <summary>
        /// A coordinate of 0 or less hides its line, so a snap to the canvas start at 0 shows no
        /// guide. The associated control mirrors only the horizontal line. recurse is false there,
        /// so the two controls do not call each other back and forth.
        /// </summary>
        public void ShowSmartLines(double x, double y, bool recurse = true) {
            if (y > 0) {
                this.horizontalLine.Visibility = Visibility.Visible;
                this.horizontalLine.Margin = new Thickness { Left = 0, Top = y, Right = 0, Bottom = 0 };
            }
            else {
                this.horizontalLine.Visibility = Visibility.Collapsed;
            }

            if (x > 0) {
                this.verticalLine.Visibility = Visibility.Visible;
                this.verticalLine.Margin = new Thickness { Left = x, Top = 0, Right = 0, Bottom = 0 };
            }
            else {
                this.verticalLine.Visibility = Visibility.Collapsed;
            }

            if (recurse && this.AssociatedPageControl != null) {
                this.AssociatedPageControl.ShowSmartLines(0, y, false);
            }
        }

        /// <summary>
        /// Saves first, so the shuffle starts from the current canvas positions rather than stale
        /// page items.
        /// </summary>
        public void Shuffle() {
            this.SaveToPage();
            this.fPage.Shuffle();
        }

        public void Unselect() {
            if (this.selectedElement != null) {
                this.selectedElement = null;
            }
            this.ShowSelection(false);
        }

        /// <summary>
        /// The page is saved before the element's image becomes the background at 0.6 opacity. The
        /// element only takes effect if it is on this canvas.
        /// </summary>
        public void UseAsBackground(FlexyImageControl element) {
            if (this.canvas.Children.Contains(element)) {
                this.SaveToPage();
                this.ChangeBackground(element.ImageRef, 0.6);
            }
        }

        protected override FrameworkElement GetAdornerContainer() {
            return this.canvas;
        }

        /// <summary>
        /// Renders the canvas to a 96-dpi bitmap and shows it in an Image sized to fit the canvas
        /// inside maxSize.
        /// </summary>
        protected override FrameworkElement GetThumbnailInternal(Size maxSize) {
            Size size = SizeUtils.GetInnerSize(new Size(this.canvas.ActualWidth, this.canvas.ActualHeight), maxSize);

            System.Windows.Media.Imaging.BitmapSource b = WindowsUtils.ConvertToBitmapSource(this.canvas, 96, 96);
            Image image = new Image() {
                Source = b,
                Height = size.Height,
                Width = size.Width
            };
            return image;
        }

        /// <summary>
        /// The desired size is the page's own size fitted into the available space, so the page
        /// keeps its proportions.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            return SizeUtils.GetInnerSize(new Size(this.fPage.Width, this.fPage.Height), availableSize);
        }

        /// <summary>
        /// Every left release saves, which keeps the page model current after a mouse move or
        /// resize.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            this.SaveToPage();
        }

        /// <summary>
        /// Starts a whole-page drag; the "fPage" format routes it to the page-reordering branch of
        /// DoDrop.
        /// </summary>
        private void BeginDragDrop() {
            FlexyDataObject dataObject = this.GetFlexyDataObject();

            dataObject.Format = "fPage";

            DropManager.DoDragDrop(dataObject);
        }

        private bool CanDrag() {
            return this.fPage.CanMove;
        }

        /// <summary>
        /// Runs only after the template is applied and the control has a non-zero size. The grid
        /// and canvas get the rect that SizeUtils fits for the page size inside the control. The
        /// page is then rendered again at the new scale. Selection and adorners are cleared,
        /// because adorners were placed for the old coordinates.
        /// </summary>
        private void FlexyPageControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (this.grid == null) {
                return;
            }

            if (this.ActualWidth == 0 || this.ActualHeight == 0) {
                return;
            }

            Rect r = SizeUtils.GetInnerRect(new Rect(0, 0, this.ActualWidth, this.ActualHeight), new Size(this.fPage.Width, this.fPage.Height));

            this.grid.Width = r.Width;
            this.grid.Height = r.Height;
            this.canvas.Width = r.Width;
            this.canvas.Height = r.Height;
            this.RenderPage();
            this.UpdateSafePaddingElement();
            this.Unselect();
            ViewUtils.RemoveAllAdorners(this);
        }

        /// <summary>
        /// Items used for snapping and size detection: the associated control's items plus this
        /// canvas's items, without the source and without any that are not hit-testable. A
        /// background that is hit-testable is included.
        /// </summary>
        private List<FlexyPageItemControl> GetChildrenToDetect(FlexyPageItemControl source) {
            List<FlexyPageItemControl> list = new List<FlexyPageItemControl>();

            List<FlexyPageItemControl> cc = new List<FlexyPageItemControl>();
            if (this.AssociatedPageControl != null) {
                cc.AddRange(this.AssociatedPageControl.GetChildren());
            }
            foreach (var item in this.canvas.Children.OfType<FlexyPageItemControl>()) {
                cc.Add(item);
            }

            foreach (var element in cc) {
                if (element.IsHitTestVisible && element != source) {
                    list.Add(element);
                }
            }

            return list;
        }

        /// <summary>
        /// Packages this page as a drag payload with a 180x180 thumbnail. Its RemoveFromSource
        /// removes the page from its composition and resets change tracking.
        /// </summary>
        private FlexyDataObject GetFlexyDataObject() {
            return new FlexyDataObject() {
                Thumbnail = WindowsUtils.ConvertToBitmapSource(this.GetThumbnail(new Size(180, 180)), 96, 96),
                Parent = this,
                Control = this,
                RemoveFromSource = () => {
                    this.fPage.Remove();
                    this.fPage.Composition.ResetChanges();
                },
                DataInfo = this.GetDataObjectInfo()
            };
        }

        public List<FlexyPageItemControl> GetChildren() {
            List<FlexyPageItemControl> list = new List<FlexyPageItemControl>();
            foreach (var element in this.canvas.Children.OfType<FlexyPageItemControl>()) {
                list.Add(element);
            }
            return list;
        }

        /// <summary>
        /// Inside test against this control's bounds, with the edges counted as inside.
        /// </summary>
        private bool IsInPage(MouseEventArgs e) {
            Point ptYour = e.GetPosition(this);

            if (ptYour.X < 0 || ptYour.Y < 0 || ptYour.X > this.ActualWidth || ptYour.Y > this.ActualHeight) {
                return false;
            }
            return true;
        }

        private void OnElementCut(FlexyPageItemControl item) {
            DelegateUtils.Invoke(this.ItemCut, this, new FlexyPageItemEventArgs(item));
        }

        private void OnSelectionChanged() {
            DelegateUtils.Invoke(this.SelectionChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Before the template is applied this does nothing. With DisableSelectionPageBorder set,
        /// the border always stays collapsed.
        /// </summary>
        private void ShowSelection(bool isSelected) {
            if (this.canvas == null) {
                return;
            }

            if (this.DisableSelectionPageBorder == false) {
                if (isSelected) {
                    this.selectionPageBorder.Visibility = Visibility.Visible;
                }
                else {
                    this.selectionPageBorder.Visibility = Visibility.Collapsed;
                }
            }
            else {
                this.selectionPageBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collapsed first. Creative mode positions, sizes and shows it for a non-empty safe area.
        /// </summary>
        private void UpdateSafePaddingElement() {
            if (this.safeMarginElement != null) {
                this.safeMarginElement.Visibility = Visibility.Collapsed;
                if (this.editPageMode == FlexyEditPageMode.Creative) {
                    Rect rect = this.fPage.GetReducedLayoutAreaRect(new Rect(0, 0, this.canvas.Width, this.canvas.Height));

                    if (!rect.IsEmpty) {
                        Canvas.SetLeft(this.safeMarginElement, rect.X);
                        Canvas.SetTop(this.safeMarginElement, rect.Y);

                        this.safeMarginElement.Width = rect.Width;
                        this.safeMarginElement.Height = rect.Height;
                        this.safeMarginElement.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Gives non-background items consecutive z-indexes from 1, keeping their relative order.
        /// The background keeps whatever z-index it has.
        /// </summary>
        private void UpdateZIndexes() {
            int ix = 1;
            foreach (var item in this.canvas.Children.OfType<FlexyPageItemControl>().OrderBy(x => Canvas.GetZIndex(x))) {
                if (item.IsBackground == false) {
                    Canvas.SetZIndex(item, ix);
                    ix++;
                }
            }
        }

        /// <summary>
        /// Only isDown is cleared; isDownAndMove survives so that a drag leaving the page still
        /// reaches the root-level handler.
        /// </summary>
        private void WhenCanvasMouseLeave(object sender, MouseEventArgs e) {
            isDown = false;
        }

        /// <summary>
        /// A press clears the selection first, so clicking empty canvas deselects. The press is
        /// recorded even when no item is hit, which arms the whole-page drag. Items can move by
        /// drag when Creative mode allows move and resize. In Frame mode they can too, except image
        /// controls.
        /// </summary>
        private void WhenCanvasPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.Unselect();

            if (e.OriginalSource == null) {
                return;
            }

            this.isDown = true;

            var cell = WindowsUtils.FindAncestor<FlexyPageItemControl>(e.OriginalSource as DependencyObject);
            if (cell != null) {
                this.startPoint = e.GetPosition(this.canvas);

                if (this.Select(cell)) {
                    this.originalLeft = Canvas.GetLeft(cell);
                    this.originalTop = Canvas.GetTop(cell);

                    if (this.editPageMode == FlexyEditPageMode.Creative) {
                        if (cell.CanMoveAndResize) {
                            this.isDownAndMove = true;
                        }
                    }
                    else {
                        if (this.editPageMode == FlexyEditPageMode.Frame) {
                            if (cell.CanMoveAndResize && !(cell is FlexyImageControl)) {
                                this.isDownAndMove = true;
                            }
                        }
                    }
                }
            }
        }

        private void WhenCanvasPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.ClearAllIndicators();

            this.isDown = this.isDownAndMove = false;
        }

        /// <summary>
        /// If the page can move and no item (or only the background) is selected, a press-and-move
        /// beyond CanBeginDragOperation's threshold drags the whole page. Otherwise, outside
        /// Creative mode, the selected item follows the pointer once it has moved more than 6 px on
        /// either axis.
        /// </summary>
        private void WhenCanvasPreviewMouseMove(object sender, MouseEventArgs e) {
            if (this.CanDrag()) {
                if (this.selectedElement == null || this.selectedElement.IsBackground == true) {
                    if (this.isDown) {
                        Point p = e.GetPosition(this.canvas);
                        if (this.CanBeginDragOperation(this.startPoint, p)) {
                            this.BeginDragDrop();
                        }
                    }
                    return;
                }
            }

            if (this.selectedElement == null) {
                return;
            }
            if (this.editPageMode != FlexyEditPageMode.Creative && this.isDownAndMove) {
                Point currentPoint = e.GetPosition(this.canvas);
                if ((Math.Abs(currentPoint.X - this.startPoint.X) > 6) || (Math.Abs(currentPoint.Y - this.startPoint.Y) > 6)) {
                    // Keeps the grab offset. Example: press at (200, 150) on an item at top-left
                    // (180, 120); pointer at (260, 170) → top 140, left 240.
                    var top = currentPoint.Y - (this.startPoint.Y - this.originalTop);
                    var left = currentPoint.X - (this.startPoint.X - this.originalLeft);

                    Canvas.SetTop(this.selectedElement, top);
                    Canvas.SetLeft(this.selectedElement, left);

                    // Snapping uses an 8 px tolerance. A snapped coordinate places the matched
                    // anchor on the target. Example: target 300, anchor 0.5, width 100 → left 250,
                    // so the item's centre sits on 300.
                    AttachPoints points = this.DetectAttachPoint(this.selectedElement, 8);

                    this.ShowSmartLines(points.X.Value, points.Y.Value);
                    if (points.X.Value >= 0) {
                        Canvas.SetLeft(this.selectedElement, points.X.Value - points.X.Position * this.selectedElement.Width);
                    }

                    if (points.Y.Value >= 0) {
                        Canvas.SetTop(this.selectedElement, points.Y.Value - points.Y.Position * this.selectedElement.Height);
                    }

                    // A manual move marks the page as no longer auto-laid-out, which changes how
                    // AcceptDrag and DoDrop treat later image drops.
                    this.fPage.IsAutoLayoutApplied = false;
                    this.ForcePosition(this.selectedElement);
                    this.AttachAdornerToElement(this.selectedElement.CurrentAdorner, this.selectedElement);
                }
            }
        }

        /// <summary>
        /// When a movable item is being pressed and the pointer leaves the page, the item's data
        /// object becomes an "fControl" drag. Selection and markers are cleared first, and both
        /// press flags are reset after DoDragDrop returns.
        /// </summary>
        private void WhenMainWindowPreviewMouseMove(object sender, MouseEventArgs e) {
            if (this.isDownAndMove && !this.IsInPage(e) && this.selectedElement != null) {
                FlexyPageItemControl cell = this.selectedElement;
                FlexyDataObject obj = cell.GetFlexyDataObjectControl();
                this.Select(null);
                this.ClearAllIndicators();
                obj.Format = "fControl";
                DropManager.DoDragDrop(obj);
                this.isDown = this.isDownAndMove = false;
            }
        }

        /// <summary>
        /// Any change in the page model rebuilds the canvas through RenderPage.
        /// </summary>
        private void WhenPageChanged(object sender, EventArgs e) {
            this.RenderPage();
        }

        /// <summary>
        /// Saves the canvas into the page before detaching the handlers that OnApplyTemplate
        /// attached.
        /// </summary>
        private void WhenUnloaded(object sender, RoutedEventArgs e) {
            this.SaveToPage();
            UIElement main = Application.Current.RootVisual;
            if (main != null) {
                main.MouseMove -= this.WhenMainWindowPreviewMouseMove;
            }
            this.fPage.Changed -= this.WhenPageChanged;
        }
    }
}
