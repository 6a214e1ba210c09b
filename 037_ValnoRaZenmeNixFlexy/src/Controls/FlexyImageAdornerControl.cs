/*
 * Adorner for an image page item that drives cropping through a template thumb and keeps that
 * thumb's visibility in step with the image's content. Once the template is applied, drags on
 * PART_CropThumb call the image control's BeginCropImage, DoCropImage and CompleteCropImage in
 * turn, with PART_ControlGrid faded out while the drag lasts. The image control comes from
 * DataContext; its ContentChanged event is subscribed when the template is applied and dropped on
 * Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyImageAdornerControl : FlexyPageItemAdornerControl
    {
        public FlexyImageAdornerControl(FlexyEditPageMode editPageMode, FrameworkElement adornedElement)
            : base(editPageMode, adornedElement)
        {
            // Makes WPF look up the default style keyed by this type, whose template supplies the
            // PART_ elements fetched in OnApplyTemplate.
            DefaultStyleKey = typeof(FlexyImageAdornerControl);

            AllowDrop = true;
            Unloaded += WhenUnloaded;
        }

        Grid controlGrid;
        Slider cropSlider;
        Thumb cropThumb;
        /// <summary>
        /// Running totals of the current drag's offsets, reset to zero when a drag starts.
        /// </summary>
        double cropThumbHorizontalChange;
        double cropThumbVerticalChange;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            FlexyImageControl fileEditor = DataContext as FlexyImageControl;
            fileEditor.ContentChanged += WhenElementContentChanged;

            controlGrid = GetTemplateChild("PART_ControlGrid") as Grid;

            cropThumb = GetThumbElement("PART_CropThumb");
            if (cropThumb != null)
            {
                cropThumb.DragStarted += (param0, param1) =>
                {
                    cropThumbHorizontalChange = cropThumbVerticalChange = 0;

                    fileEditor.BeginCropImage();

                    // The grid is hidden only while cropping and made opaque again on
                    // DragCompleted.
                    if (controlGrid != null) controlGrid.Opacity = 0;
                };

                cropThumb.DragDelta += (sender, e) =>
                {
                    cropThumbHorizontalChange += e.HorizontalChange;
                    cropThumbVerticalChange += e.VerticalChange;
                    // The image control receives the offset from the drag start, not each step:
                    // deltas of 5 then 3 arrive as 5 then 8.
                    fileEditor.DoCropImage(cropThumbHorizontalChange, cropThumbVerticalChange);
                };

                cropThumb.DragCompleted += (param0, param1) =>
                {
                    fileEditor.CompleteCropImage();

                    if (controlGrid != null) controlGrid.Opacity = 1;
                };

                RegisterThumbs(new Thumb[] { cropThumb });
            }

            // The crop handle starts hidden when there is no image content;
            // WhenElementContentChanged shows or collapses it as the content changes.
            if (!fileEditor.HasContent())
            {
                if (cropThumb != null)
                    cropThumb.Visibility = Visibility.Collapsed;
            }

            cropSlider = GetTemplateChild("PART_CropSlider") as Slider;

            var pageControl = WindowsUtils.FindAncestor<FlexyPageControl>(fileEditor);
            if (pageControl != null)
            {
                // Removing before adding keeps a single subscription if the template is applied
                // again.
                pageControl.MouseLeftButtonUp -= WhenPageMouseLeftButtonUp;
                pageControl.MouseLeftButtonUp += WhenPageMouseLeftButtonUp;
            }
        }

        void WhenPageMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((UIElement)sender).MouseLeftButtonUp -= WhenPageMouseLeftButtonUp;
            if (controlGrid != null)
                controlGrid.IsHitTestVisible = true;
        }

        void WhenElementContentChanged(object sender, EventArgs e)
        {
            FlexyImageControl fileEditor = DataContext as FlexyImageControl;
            if (!fileEditor.HasContent())
            {
                if (cropThumb != null)
                    cropThumb.Visibility = Visibility.Collapsed;
            }
            else if (cropThumb != null)
                cropThumb.Visibility = Visibility.Visible;
        }

        void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            FlexyImageControl fileEditor = DataContext as FlexyImageControl;
            if (fileEditor != null)
            {
                // Detaching stops the image control from calling into this adorner after it is
                // unloaded.
                fileEditor.ContentChanged -= WhenElementContentChanged;
            }
        }
    }
}
