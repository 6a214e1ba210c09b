/*
 * Three anchor positions for a page item: near, center or far.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public enum FlexyPageItemAnchor
    {
        Near,
        Center,
        Far
    }
}
