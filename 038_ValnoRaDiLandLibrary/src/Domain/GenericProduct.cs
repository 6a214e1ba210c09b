/*
 * Non-persistent product base that adds an exportable ProductCode, kept in the XPO property store
 * under the key "ProductCode", on top of a presentation item.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    [NonPersistent]
    public class GenericProduct : PresentationItem
    {
        public GenericProduct(Session session) : base(session) { }

        [Exportable,
        DomainField("S_Config_Products_ProductCode", DomainFieldType.String)]
        public string ProductCode
        {
            get { return GetPropertyValue<string>("ProductCode"); }
            set { SetPropertyValue("ProductCode", value); }
        }
    }
}
