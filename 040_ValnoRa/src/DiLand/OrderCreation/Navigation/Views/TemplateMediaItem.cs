/*
 * Wraps a value of type T as a media item whose picture is a live rendering of a given WPF
 * control, drawn through a VisualBrush.
 */
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class TemplateMediaItem<T> : MediaItem
    {
        private FrameworkElement control;

        public TemplateMediaItem(T value, FrameworkElement control, MediaGroup parent = null) : base(parent)
        {
            Value = value;
            this.control = control;
        }

        /// <summary>
        /// Builds a new uniformly stretched brush on each read, so every caller gets its own brush
        /// over the same control.
        /// </summary>
        public Brush Content => new VisualBrush(control) { Stretch = Stretch.Uniform };

        public T Value { get; private set; }

        public override FrameworkElement CreateControl()
        {
            Border border = new Border();
            border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding(nameof(Content)));
            return border;
        }

        public override FrameworkElement CreateDragControl()
        {
            // Takes the control's Width and Height; if these are unset they are NaN, and the Grid
            // sizes itself from layout.
            return new Grid() { Width = control.Width, Height = control.Height, Background = Content };
        }
    }
}
