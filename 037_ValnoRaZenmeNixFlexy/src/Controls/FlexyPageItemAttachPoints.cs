/*
 * Holds, for each of the X and Y axes, an attach point: a FrameworkElement to bind to, plus a
 * Position and a Value.
 */
using System.Windows;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public struct AttachPoints
    {
        public AttachPoint X;
        public AttachPoint Y;
    }

    public struct AttachPoint
    {
        /// <summary>
        /// The element to bind to.
        /// </summary>
        public FrameworkElement Element;
        public double Position;
        public double Value;
    }
}
