/*
 * Two resize modes for decoding an image: Inner and Outer.
 */
namespace ValnoRa.Base.Imaging
{
    public enum ImageDecodeResizeMode
    {
        Inner,
        Outer
    }
}
