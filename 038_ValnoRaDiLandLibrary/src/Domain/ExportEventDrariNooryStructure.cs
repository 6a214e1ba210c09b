/*
 * Lists four structures for event export, from None as value 0 to EventTag.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public enum ExportEventDrariNooryStructure
    {
        None,
        Group,
        EventPhotographer,
        EventTag
    }
}
