/*
 * Lists two page editing modes, Easy and Creative.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public enum FlexyEditPageMode
    {
        Easy,
        Creative,
    }
}
