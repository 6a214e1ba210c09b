namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Makes a mouse cursor of an element, as the drag cursor of the composition editors.
    /// </summary>
    internal static class CursorHelper
    {
        /// <summary>
        /// The element is laid out at its own Width and Height and drawn into a cursor file (a PNG
        /// in the .cur format, sizes up to 256) whose hot spot is its centre.
        /// </summary>
        public static Cursor CreateCursor(FrameworkElement element)
        {
            var size = new Size(element.Width, element.Height);
            element.Measure(size);
            element.Arrange(new Rect(size));
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var png = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(png);

            var cursor = new MemoryStream();
            var writer = new BinaryWriter(cursor);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)bitmap.PixelWidth);
            writer.Write((byte)bitmap.PixelHeight);
            writer.Write((short)0);
            writer.Write((short)(bitmap.PixelWidth / 2));
            writer.Write((short)(bitmap.PixelHeight / 2));
            writer.Write((int)png.Length);
            writer.Write(22);
            png.WriteTo(cursor);
            cursor.Position = 0;
            return new Cursor(cursor);
        }
    }
}
