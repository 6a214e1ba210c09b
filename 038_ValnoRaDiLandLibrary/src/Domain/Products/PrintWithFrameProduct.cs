namespace ValnoRa.DiLand.Library.Domain.Products
{
    using DevExpress.Xpo;

    /// <summary>
    /// A photo print that always goes in one of the product's frames.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_PrintWithFrame_SingularName")]
    public class PrintWithFrameProduct : PrintProduct
    {
        public PrintWithFrameProduct(Session session)
            : base(session)
        {
        }

        public override bool CanChangeCropOrientation()
        {
            return false;
        }
    }
}
