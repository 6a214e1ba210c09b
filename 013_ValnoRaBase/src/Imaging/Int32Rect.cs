/*
 * Defines mutable integer rectangle and size value types.
 */
using System.Windows;

namespace ValnoRa.Base.Imaging
{
    public struct Int32Rect
    {
        /// <summary>
        /// The default value has every field zero; Empty returns a copy of it, so changing the
        /// result leaves this field unchanged.
        /// </summary>
        private static Int32Rect empty = new Int32Rect();

        public Int32Rect(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static Int32Rect Empty
        {
            get
            {
                return empty;
            }
        }

        public int Height { get; set; }

        public int Width { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// Empty converts to a zero-size rectangle at the origin, not to Rect.Empty.
        /// </summary>
        public Rect ToRect()
        {
            return new Rect(X, Y, Width, Height);
        }
    }

    public struct Int32Size
    {
        public int Height { get; set; }

        public int Width { get; set; }
    }
}
