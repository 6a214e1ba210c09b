/*
 * Carries page content as a string, extending FlexyDataObjectInfo.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyPageDataObjectInfo : FlexyDataObjectInfo
    {
        public string Content { get; set; }
    }
}
