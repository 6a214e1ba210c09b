// Stand-in for ExifLib's ExifTags (the outside library is not to be had): the EXIF tag ids the
// callers read.
namespace ExifLib
{
    public enum ExifTags : ushort
    {
        Orientation = 0x0112,
        DateTime = 0x0132,
        DateTimeDigitized = 0x9004,
        ColorSpace = 0xA001
    }
}
