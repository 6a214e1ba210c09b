/*
 * Adorner that overlays one ImageTextDragControl on the adorned element, passing that element as
 * the drag control's DataContext so the handles act on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace ValnoRa.Base.Controls
{
    public class ResizingAdorner : Adorner
    {
        private ImageTextDragControl dragControl;
        private VisualCollection visualChildren;

        public ResizingAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Holding the drag control in a VisualCollection makes it a visual child of the
            // adorner, so it is rendered and receives input. VisualChildrenCount and
            // GetVisualChild expose it to WPF.
            this.visualChildren = new VisualCollection(this);
                        
            dragControl = new ImageTextDragControl();
            dragControl.DataContext = adornedElement;
            
            this.visualChildren.Add(dragControl);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return this.visualChildren.Count;
            }
        }

        /// <summary>
        /// Gives the drag control the adorner's full final size, so the handles span the adorned
        /// element.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            dragControl.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visualChildren[index];
        }
    }
}
