/*
 * Wraps a supplied element as the content of an adorner over another element, giving it the
 * adorned element as data context and stretching it over the adorner's whole arranged size.
 */
using System.Windows;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    internal class FlexyPageItemAdorner_DELETE : Adorner
    {
        private readonly FrameworkElement adorner;

        public FlexyPageItemAdorner_DELETE(FrameworkElement adornedElement, FrameworkElement adornerControl) : base(adornedElement)
        {
            adorner = adornerControl;
            adorner.DataContext = adornedElement;
            base.Content =adorner;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            adorner.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }
    }
}
