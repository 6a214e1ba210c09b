using System;
using System.Windows;

namespace ValnoRa.Base.ComponentModel
{
    /// <summary>
    /// The state of a drag and drop operation, handed to the IDroppable targets.
    /// </summary>
    public class DropData
    {
        public UIElement ContainerElement { get; set; }
        public object Data { get; set; }
        public Func<UIElement, Point> PositionFunc { get; set; }
        public FrameworkElement SourceElement { get; set; }
    }
}
