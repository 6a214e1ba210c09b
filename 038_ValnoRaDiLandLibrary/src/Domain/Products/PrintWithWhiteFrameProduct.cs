namespace ValnoRa.DiLand.Library.Domain.Products
{
    using DevExpress.Xpo;

    /// <summary>
    /// A photo print inside a white border (a border frame of the product).
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_PrintWithWhiteFrame_SingularName")]
    public class PrintWithWhiteFrameProduct : PrintWithFrameProduct
    {
        public PrintWithWhiteFrameProduct(Session session)
            : base(session)
        {
        }
    }
}
