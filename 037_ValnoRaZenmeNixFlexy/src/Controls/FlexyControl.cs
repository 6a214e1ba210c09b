/*
 * Base control for page elements that can be dragged. Drag and drop runs through two
 * AcceptDrag/DoDrop pairs, one taking DropData and one taking DragEventArgs, and both refuse here
 * until a subclass overrides them; OnDragOver turns a refusal of the DragEventArgs form into no
 * drop effect. Thumbnails are made by rendering the control to a bitmap and wrapping it in a
 * Viewbox that takes no hit tests. Helpers cover the drag start threshold and setting a clamped
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using System.Windows.Documents;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
    public class FlexyControl : Control, IDroppable {
        protected const double MinimumHorizontalDragDistance = 6;
        protected const double MinimumVerticalDragDistance = 6;
        protected const int MaxZIndexValue = 32766;
        readonly Stack<List<Adorner>> adornersStack = new Stack<List<Adorner>>();
        Cursor customCursor;
        Adorner draggingOverAdorner;

        public FlexyControl() {
            DataContext = this;
        }

        public virtual bool AcceptDrag(DropData data) {
            return false;
        }

        public virtual bool DoDrop(DropData data) {
            return false;
        }

        /// <summary>
        /// The format is stored on the data object before DoDragDrop, so it travels with the drag.
        /// </summary>
        public void BeginDragDrop(string format, FlexyDataObject dataObject) {
            dataObject.Format = format;
            DropManager.DoDragDrop(dataObject);
        }

        public virtual bool DoDrop(DragEventArgs e) {
            return false;
        }

        public virtual bool AcceptDrag(DragEventArgs e) {
            return false;
        }

        /// <summary>
        /// A drag that AcceptDrag refuses shows no drop effect, so WPF raises no Drop for it.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e) {
            base.OnDragOver(e);
            if (!AcceptDrag(e)) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        public virtual FrameworkElement GetThumbnail(Size maxSize) {
            // GetThumbnailInternal supplies the element. Its Width and Height, fitted into maxSize
            // by SizeUtils.GetInnerSize, give the Viewbox size, and the Viewbox scales the element
            // uniformly.
            var thumbSize = GetThumbnailInternal(maxSize);
            var thumbSizeUsed = SizeUtils.GetInnerSize(new Size(thumbSize.Width, thumbSize.Height), maxSize);
            return new Viewbox {
                Width = thumbSizeUsed.Width,
                Height = thumbSizeUsed.Height,
                Child = thumbSize,
                Stretch = Stretch.Uniform,
                IsHitTestVisible = false
            };
        }

        public virtual FrameworkElement GetWorkingAreaItemPreviewControl(Size maxSize) {
            return null;
        }

        public void PrepareCursor(FrameworkElement element) {
        }

        protected void AnimateDouble(DependencyProperty dp, double newValue, double min, double max, Action<double> set) {
            // Clamps newValue into [min, max] and applies it through set with no animation: an
            // opacity of 0.95 plus 0.1 gives 1.05, which is stored as 1.
            if (newValue < min) {
                newValue = min;
            }
            if (newValue > max) {
                newValue = max;
            }
            set(newValue);
        }

        /// <summary>
        /// True when either axis moved strictly more than 6: from (0,0) to (6,6) gives false, and
        /// to (7,0) gives true.
        /// </summary>
        protected bool CanBeginDragOperation(Point startPoint, Point position) {
            return Math.Abs(position.X - startPoint.X) > MinimumHorizontalDragDistance ||
                   Math.Abs(position.Y - startPoint.Y) > MinimumVerticalDragDistance;
        }

        protected virtual FrameworkElement GetAdornerContainer() {
            return this;
        }

        protected virtual FrameworkElement GetThumbnailInternal(Size maxSize) {
            var thumbSize = SizeUtils.GetInnerSize(new Size(Width, Height), maxSize);
            // Renders the control itself at 96 dpi and shows the result at its Width and Height
            // fitted into maxSize.
            var src = WindowsUtils.ConvertToBitmapSource(this, 96, 96);
            return new Image {
                Source = src,
                Height = thumbSize.Height,
                Width = thumbSize.Width
            };
        }

        public void ShowDraggingOverAdorner(bool show) {
        }
    }
}
