/*
 * Mutable value type holding a cuboid's three sizes and one WPF Brush for each of its six faces.
 */
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Controls
{
    public struct Cuboid3DInfo
    {
        public Brush Back;
        public Brush Bottom;
        public double Depth;
        public Brush Front;
        public double Height;
        public Brush Left;
        public Brush Right;
        public Brush Top;
        public double Width;
    }
}
