/*
 * Pairs an element with a position and a value, once per axis, as plain structs.
 */
using System.Windows;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public struct AttachPoint
    {
        public FrameworkElement Element;
        public double Position;
        public double Value;
    }

    public struct AttachPoints
    {
        public AttachPoint X;
        public AttachPoint Y;
    }
}
