/*
 * A product option that carries only the shared item fields.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public class SLProductOption : SLItem
    {
    }
}
