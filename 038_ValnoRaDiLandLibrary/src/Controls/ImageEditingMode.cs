/*
 * Names which image edit is in progress, with None as value 0.
 */
namespace ValnoRa.DiLand.Library.Controls
{
    public enum ImageEditingMode
    {
        None,
        ChangingArea,
        ChangingCrop,
        Rotating,
    }
}
