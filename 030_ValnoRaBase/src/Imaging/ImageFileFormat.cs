/*
 * Image file formats, where Jpg is an alias equal to Jpeg.
 */
namespace ValnoRa.Base.Imaging
{
    public enum ImageFileFormat
    {
        Original,
        Jpeg,
        Jpg = Jpeg,
        Png,
        Any,
        Bitmap
    }
}
