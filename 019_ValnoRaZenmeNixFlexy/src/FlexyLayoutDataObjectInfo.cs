/*
 * Carries a FlexyPageLayout in a settable property, extending FlexyDataObjectInfo.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyLayoutDataObjectInfo : FlexyDataObjectInfo
    {
        public FlexyPageLayout Layout { get; set; }
    }
}
