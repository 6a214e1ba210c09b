/*
 * Draws a supplied control over an adorned element. The control is the adorner's only visual
 * child, gets the adorned element as its DataContext, and is stretched to the whole arranged size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
	internal class FlexyPageItemAdorner : Adorner
	{
		private readonly FrameworkElement dragControl;

		private readonly VisualCollection visualChildren;

		public FlexyPageItemAdorner(FrameworkElement adornedElement, FrameworkElement adornerControl)
			: base(adornedElement)
		{
			visualChildren = new VisualCollection(this);

			dragControl = adornerControl;
			// Bindings inside the supplied control therefore resolve against the adorned element
			// itself.
			dragControl.DataContext = adornedElement;
			visualChildren.Add(dragControl);
		}

		protected override int VisualChildrenCount
		{
			get { return visualChildren.Count; }
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			dragControl.Arrange(new Rect(finalSize));
			return finalSize;
		}

		protected override Visual GetVisualChild(int index)
		{
			return visualChildren[index];
		}
	}
}
