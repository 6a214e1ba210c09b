/*
 * Contract for controls that take an image: a settable id and source, plus read-only parent page
 * and pixel size.
 */
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Controls
{
    public interface IImageAssignable
    {
        string ImageRefId { get; set; }
        PageImageSource PageImageSource { get; set; }
        PageControl ParentPage { get; }
        double PixelHeight { get; }
        double PixelWidth { get; }
    }
}
