/*
 * Exposes a page layout's image grid counts, total images, background, content and server-side
 * code.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public interface IProductPageLayout
    {
        int HorizontalImages { get; }
        int VerticalImages { get; }
        int NumberOfImages { get; }
        string Background { get; }
        string Content { get; }
        string ServerSideCode { get; }
    }
}
