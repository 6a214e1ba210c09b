/*
 * Lists three page item anchor positions: near, center and far.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public enum FlexyPageItemAnchor
    {
        Near,
        Center,
        Far,
    }
}
