/*
 * Lists four ways an image can be stretched to fit.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public enum FlexyImageStretchMode
    {
        UniformToFill,
        Uniform,
        Fill,
        None,
    }
}
