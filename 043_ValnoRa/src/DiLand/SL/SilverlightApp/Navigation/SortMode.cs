/*
 * Defines five list orderings: by name or date, each ascending or descending, or by position.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    public enum SortMode
    {
        ByNameAsc,
        ByNameDesc,
        ByDateAsc,
        ByDateDesc,
        ByPosition
    }
}
