/*
 * A page element on a canvas, placed by Canvas.Left/Top and its Width/Height, and rotated about
 * its center by the RotateTransform that backs Angle. Each instance registers named commands in a
 * CommandRegistry while it is constructed, and ExecuteCommand runs them by id, which is how
 * adorner buttons act on the element. Page-level actions go through OnPageControl, which finds the
 * ancestor FlexyPageControl and does nothing when there is none. The control also provides
 * guideline points for snapping, drag data, measure indicator toggles and ToReducedRect, whose
 * fallback canvas size is a static shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
    public class FlexyPageItemControl : FlexyControl {
        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth", typeof(int), typeof(FlexyPageItemControl), new PropertyMetadata(0));
        /// <summary>
        /// Shared by all instances: the last non-zero canvas size seen by ToReducedRect, used while
        /// a canvas reports zero size.
        /// </summary>
        static Size cachedCanvasSize = Size.Empty;
        readonly CommandRegistry registry;
        FlexyMeasureIndicatorControl measureIndicator;

        /// <summary>
        /// Chains to the parameterless constructor first, so its defaults are set and then replaced
        /// by the model's values; the model can only turn hit testing off, never back on.
        /// </summary>
        public FlexyPageItemControl(FlexyPageItem item) : this() {
            CanDelete = item.CanDelete;
            CanMoveAndResize = item.CanMoveAndResize;
            IsHitTestVisible = IsHitTestVisible && item.IsHitTestVisible;
            Opacity = item.Opacity;
            Angle = item.Angle;
        }
        /// <summary>
        /// Field initializers run before any constructor body, so Angle can already be set from the
        /// model constructor.
        /// </summary>
        readonly RotateTransform rotateTransform = new RotateTransform();

        static FlexyPageItemControl() {
            // In the metadata rather than set on each instance, so the keys that the derived image,
            // clipart and month controls register for themselves take effect.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyPageItemControl), new FrameworkPropertyMetadata(typeof(FlexyPageItemControl)));
        }

        public FlexyPageItemControl() {
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = rotateTransform;
            CanDelete = true;
            CanMoveAndResize = true;
            // RegisterCommands is virtual and called here, so an override runs before the subclass
            // constructor body and cannot rely on fields that body sets.
            registry = new CommandRegistry(this);
            RegisterCommands(registry);
        }

        public event EventHandler ContentChanged;

        public FlexyPageItemAdornerControl CurrentAdorner { get; private set; }

        public double IncrementalHeight { get; set; }
        public double IncrementalWidth { get; set; }

        /// <summary>
        /// will contain all points for an image
        /// </summary>
        public void AddSmartPoints(ICollection<SmartPoint> xx, ICollection<SmartPoint> yy) {
            // Edge points are offered only when the element is unrotated, because only then do
            // Left/Top and Width/Height match its visible bounds. The second SmartPoint argument
            // is 0 at the left/top edge, 1 at the right/bottom edge and 0.5 at the center; Left
            // 100 with Width 50 gives x values 100, 150 and 125.
            if (Angle == 0 && SupportsBorderGuidelines) {
                xx.Add(new SmartPoint(Canvas.GetLeft(this), 0));
                xx.Add(new SmartPoint(Canvas.GetLeft(this) + Width, 1));
                yy.Add(new SmartPoint(Canvas.GetTop(this), 0));
                yy.Add(new SmartPoint(Canvas.GetTop(this) + Height, 1));
            }
            if (SupportsCenterGuideLines) {
                xx.Add(new SmartPoint(Canvas.GetLeft(this) + Width / 2, 0.5));
                yy.Add(new SmartPoint(Canvas.GetTop(this) + Height / 2, 0.5));
            }
            AddAdditionalSmartPoints(xx, yy);
        }

        public void AutoWidth(Rect? originalRect = null) {
            // Keeps Height and sets Width from the real aspect ratio: a real size of 800 by 600 at
            // Height 300 gives Width 400. The real height must not be zero.
            var realSize = GetRealObjectSize();
            Width = Height * realSize.Width / realSize.Height;
            if (originalRect.HasValue) {
                if (originalRect.Value.IsEmpty == false) {
                    var origin = originalRect.Value;
                    var top = Canvas.GetTop(this);
                    var left = Canvas.GetLeft(this);
                    // Re-centers on the given rect: an origin of (100, 50, 300, 300) with the new
                    // 400 by 300 size puts Left at 50 and Top at 50.
                    var centerOriginY = origin.Y + origin.Height / 2;
                    var centerOriginX = origin.X + origin.Width / 2;
                    top = centerOriginY - Height / 2;
                    left = centerOriginX - Width / 2;
                    Canvas.SetTop(this, top);
                    Canvas.SetLeft(this, left);
                }
            }
        }

        public void BringToFront() {
            OnPageControl(x => x.BringToFront(this));
        }

        public virtual bool CanEdit() {
            return true;
        }

        public virtual bool CanOpenContextMenu() {
            return false;
        }

        public void ChangeOpacity(double diff) {
            // The opacity commands pass plus or minus 1, so each step moves Opacity by 0.1,
            // clamped to 0..1.
            var newValue = Opacity + diff / 10;
            AnimateDouble(OpacityProperty, newValue, 0, 1, x => Opacity = x);
        }

        public void Cut() {
            OnPageControl(page => page.CutElement(this));
        }

        public void DeleteElement() {
            OnPageControl(page => {
                // The element is hidden first. One with content then goes through the page's cut
                // path, and one without is removed outright; the base HasContent is true.
                Visibility = Visibility.Collapsed;
                if (HasContent()) {
                    page.CutElement(this);
                } else {
                    page.RemoveElement(this);
                }
            });
        }

        public void EditElement() {
            OnPageControl(page => page.EditElement(this));
        }

        public FlexyPageItemAdornerControl GetAdornerControl(FlexyEditPageMode editPageMode) {
            // The result, null included, is kept as CurrentAdorner until ReleaseResources clears
            // it.
            this.CurrentAdorner = GetAdornerControlInternal(editPageMode);
            return this.CurrentAdorner;
        }

        protected virtual FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode) {
            return null;
        }

        public virtual string GetContextMenuStyle(FlexyEditPageMode pageMode) {
            if (pageMode == FlexyEditPageMode.Creative) {
                return "FlexyImageContextMenuStyle";
            }
            return null;
        }

        public virtual ImageSource GetDragImage() {
            return null;
        }

        public FlexyDataObject GetFlexyDataObjectControl() {
            // Thumbnail and preview are built for a 180 by 180 cell, and the thumbnail is
            // flattened to a 96 dpi bitmap.
            var cellSize = new Size(180, 180);
            var thumbControl = GetThumbnail(cellSize);
            var previewControl = GetWorkingAreaItemPreviewControl(cellSize);
            return new FlexyDataObject() {
                Thumbnail = WindowsUtils.ConvertToBitmapSource(thumbControl, 96, 96),
                WorkingAreaItemPreviewControl = previewControl,

                Parent = GetPageControl(),
                Control = this,
                RemoveFromSource = () => {
                    // The page is looked up when the drop side calls this, not when the data
                    // object is built, and its indicators are cleared before the element is
                    // removed.
                    OnPageControl(page => {
                        page.ClearAllIndicators();
                        page.RemoveElement(this);
                    });
                },
                DataInfo = new FlexyControlDataObjectInfo() {
                    Control = this
                }
            };
        }

        public FlexyPageControl GetPageControl() {
            return WindowsUtils.FindAncestor<FlexyPageControl>(this);
        }

        public virtual bool HasContent() {
            return true;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            measureIndicator = GetTemplateChild("PART_MeasureIndicator") as FlexyMeasureIndicatorControl;
        }

        public virtual bool OnEasyModeLeftButtonDown() {
            return false;
        }

        public virtual void ReleaseResources() {
            this.CurrentAdorner = null;
        }

        public void SendToBack() {
            OnPageControl(x => x.SendToBack(this));
        }

        public void ShowSameAngle(Visibility vis) {
            if (measureIndicator != null) {
                measureIndicator.SameAngleVisibility = vis;
            }
        }

        public void ShowSameHeight(Visibility vis = Visibility.Visible) {
            if (measureIndicator != null) {
                measureIndicator.SameHeightVisibility = vis;
            }
        }

        public void ShowSameWidth(Visibility vis = Visibility.Visible) {
            if (measureIndicator != null) {
                measureIndicator.SameWidthVisibility = vis;
            }
        }

        public virtual FlexyPageItem ToFlexyPageItem(FlexyPage parent) {
            // Throws here; a subclass must override it before its control can be turned into a
            // model.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the existing values from width, height,x,y and the measures from width() & height()
        /// and creates a shape from the total values, after that shape is re-positioned in the new rect area
        /// </summary>
        public Rect ToReducedRect(double width, double height) {
            var adornerCanvas = WindowsUtils.FindAncestor<Canvas>(this);
            // An element without a usable size gets a centered rect half the target's size: for
            // 800 by 600 that is (200, 150, 400, 300).
            if (this.Width == 0 || this.Height == 0 || double.IsNaN(this.Width) || double.IsNaN(this.Height)) {
                return new Rect(width / 4, height / 4, width / 2, height / 2);
            }
            // Needs a Canvas ancestor. A zero canvas size, as before layout, falls back to the
            // size cached by any earlier call, or, when none exists, to the same centered half
            // rect; a non-zero size refreshes the cache.
            var originalSize = new Size(adornerCanvas.ActualWidth, adornerCanvas.ActualHeight);
            if (originalSize.Width == 0 || originalSize.Height == 0) {
                if (cachedCanvasSize.IsEmpty) {
                    return new Rect(width / 4, height / 4, width / 2, height / 2);
                } else {
                    originalSize = cachedCanvasSize;
                }
            } else {
                cachedCanvasSize = originalSize;
            }
            var left = Canvas.GetLeft(this);
            var top = Canvas.GetTop(this);
            // SizeUtils.GetReducedRect maps the element's rect from the canvas size to the
            // requested size.
            return SizeUtils.GetReducedRect(originalSize, new Rect(left, top, this.Width, this.Height), new Size(width, height));
        }
        protected virtual void AddAdditionalSmartPoints(ICollection<SmartPoint> xx, ICollection<SmartPoint> yy) {
        }

        protected virtual Size GetRealObjectSize() {
            throw new NotImplementedException();
        }

        protected System.Windows.Media.Effects.Effect GetShadowEffect(double shadowDepth) {
            // No effect when shadowDepth is zero or less; Direction 270 puts the shadow below the
            // element.
            if (shadowDepth > 0) {
                return new System.Windows.Media.Effects.DropShadowEffect {
                    Color = Colors.DarkGray,
                    BlurRadius = 2.5,
                    ShadowDepth = ShadowDepth,
                    Direction = 270,
                };
            }
            return null;
        }

        protected void OnContentChanged() {
            DelegateUtils.Invoke(ContentChanged, this, EventArgs.Empty);
        }

        protected void OnPageControl(Action<FlexyPageControl> action) {
            // With no page ancestor, as when the element is detached, the actions routed through
            // here do nothing.
            var page = GetPageControl();
            if (page != null) {
                action(page);
            }
        }

        public void ExecuteCommand(string commandId) {
            // Ids are the strings registered in RegisterCommands, such as a button's
            // CommandParameter.
            if (registry != null) {
                registry.Execute(commandId);
            }
        }

        /// <summary>
        /// Overrides can add ids; calling base keeps these six.
        /// </summary>
        protected virtual void RegisterCommands(CommandRegistry r) {
            r.Register("EditElement", () => EditElement());
            r.Register("DeleteElement", () => DeleteElement());
            r.Register("SendToBack", () => SendToBack());
            r.Register("BringToFront", () => BringToFront());
            r.Register("IncrementOpacity", () => ChangeOpacity(1.0d));
            r.Register("DecrementOpacity", () => ChangeOpacity(-1.0d));
        }

        public bool CanDelete { get; set; }
        public bool CanMoveAndResize { get; set; }
        public virtual bool CanRezize {
            get { return true; }
        }

        public bool IsBackground { get; set; }

        public int ShadowDepth {
            get { return (int)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        public virtual bool SupportsSameAngleDetection {
            get { return true; }
        }

        /// <summary>
        /// Stored only in the RotateTransform, not as a dependency property; positive values turn
        /// the element clockwise about its center.
        /// </summary>
        public double Angle {
            get {
                return rotateTransform.Angle;
            }
            set {
                rotateTransform.Angle = value;
            }
        }

        /// <summary>
        /// These two flags gate the edge and center points in AddSmartPoints.
        /// </summary>
        protected virtual bool SupportsBorderGuidelines {
            get { return true; }
        }

        protected virtual bool SupportsCenterGuideLines {
            get { return true; }
        }
    }
}
