/*
 * Extends the page-item adorner with image cropping. When the template is applied, the crop thumb
 * is wired so that a drag calls the image control's begin, per-delta and complete crop methods in
 * that order, and the control grid is hidden while the crop runs. The adorner follows the image's
 * content changes so the crop thumb shows only while there is content, and it drops that
 * subscription on unload. In creative mode, if the template is applied while the left button is
 * already down, the control grid ignores hits until the next left-button release on the page.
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
    /// Reprezinta adorenerul pentru un element de tip <see cref="FlexyImageControl"/>
    /// </summary>
    public class FlexyImageAdornerControl : FlexyPageItemAdornerControl
    {
        #region Fields

        Grid controlGrid;

        Slider cropSlider;

        Thumb cropThumb;

        #endregion Fields

        #region Constructors

        static FlexyImageAdornerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyImageAdornerControl), new FrameworkPropertyMetadata(typeof(FlexyImageAdornerControl)));
        }

        public FlexyImageAdornerControl(FlexyEditPageMode editPageMode) : base(editPageMode)
        {
            // Enabling drop lets the inherited OnDrop receive drag-and-drop data and pass it to
            // the item's DoDrop.
            this.AllowDrop = true;
            // The unload handler removes the ContentChanged subscription that OnApplyTemplate
            // adds.
            this.Unloaded += new RoutedEventHandler(WhenUnloaded);
        }

        #endregion Constructors

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The adorned image is taken from DataContext and used below without a null check, so
            // this override expects a FlexyImageControl there.
            FlexyImageControl item = DataContext as FlexyImageControl;

            item.ContentChanged += new EventHandler(WhenElementContentChanged);

            controlGrid = GetTemplateChild("PART_ControlGrid") as Grid;
            if (controlGrid != null)
            {
                // The grid stops taking hits only when the press is already in progress at
                // template time; WhenPageMouseLeftButtonUp turns hit testing back on.
                if (EditPageMode == FlexyEditPageMode.Creative && Mouse.LeftButton == MouseButtonState.Pressed)
                    controlGrid.IsHitTestVisible = false;
            }

            cropThumb = GetTemplateChild("PART_CropThumb") as Thumb;
            if (cropThumb != null)
            {
                // Opacity 0 hides the grid while keeping its layout, and DragCompleted restores it
                // to 1.
                cropThumb.DragStarted += delegate
                {
                    item.BeginCropImage();
                    if (controlGrid != null)
                        controlGrid.Opacity = 0;
                };
                cropThumb.DragDelta += delegate(object sender, DragDeltaEventArgs e)
                {
                    item.DoCropImage(e.HorizontalChange, e.VerticalChange);

                    Point pt = Mouse.GetPosition(item);
                    Rect r = new Rect(0, 0, item.Width, item.Height);
                    bool containsPt = r.Contains(pt);
                };
                cropThumb.DragCompleted += delegate
                {
                    item.CompleteCropImage();

                    if (controlGrid != null)
                        controlGrid.Opacity = 1;
                };

                // This adds the base drag handlers, so the page's indicators are cleared when a
                // crop drag ends.
                RegisterThumbs(cropThumb);
            }
            // The crop handle is hidden while the image has no content; the content handler shows it again.
            if (!item.HasContent() && cropThumb != null)
                cropThumb.Visibility = Visibility.Hidden;

            cropSlider = GetTemplateChild("PART_CropSlider") as Slider;

            FlexyPageControl page = WindowsUtils.FindAncestor<FlexyPageControl>(item);
            if (page != null)
            {  
                // Removing the handler before adding it keeps one subscription if the template is
                // applied more than once.
                page.PreviewMouseLeftButtonUp -= WhenPageMouseLeftButtonUp;
                page.PreviewMouseLeftButtonUp += WhenPageMouseLeftButtonUp;
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself from the page on the first left-button release
        /// and re-enables the grid.
        /// </summary>
        void WhenPageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).PreviewMouseLeftButtonUp -= WhenPageMouseLeftButtonUp;
            if (controlGrid != null)
                controlGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// Shows the crop thumb when the image has content and hides it otherwise, which reverses
        /// the hiding done in OnApplyTemplate.
        /// </summary>
        void WhenElementContentChanged(object sender, EventArgs e)
        {
            FlexyImageControl flexyImage = DataContext as FlexyImageControl;
            if (cropThumb != null)
                cropThumb.Visibility = flexyImage.HasContent() ? Visibility.Visible : Visibility.Hidden;
        }

        void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            FlexyImageControl flexyImage = DataContext as FlexyImageControl;
            if (flexyImage != null)
            { 
                flexyImage.ContentChanged -= new EventHandler(WhenElementContentChanged);
            }
        }

        #endregion Methods
    }
}
