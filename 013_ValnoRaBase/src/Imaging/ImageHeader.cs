using System.IO;
using System.Windows;

namespace ValnoRa.Base.Imaging
{
    /// <summary>
    /// Reads an image file's pixel size without decoding its pixels.
    /// </summary>
    public static class ImageHeader
    {
        public static Size GetDimensions(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var image = System.Drawing.Image.FromStream(stream, false, false))
            {
                return new Size(image.Width, image.Height);
            }
        }
    }
}
