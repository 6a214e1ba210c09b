using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A page of a generic composition product, in its position among the product's pages.
    /// </summary>
    [DomainObjectAttribute("S_Config_Products_GenericCompositionProductPages_SingularName", "Name,Position", "Position")]
    public class GenericCompositionProductPage : DomainObject
    {
        public GenericCompositionProductPage(Session session)
            : base(session)
        {
        }

        [Exportable]
        [DomainField("S_Texts_Name", DomainFieldType.String)]
        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue("Name", value); }
        }

        [Exportable]
        [DomainField("S_Texts_Position", DomainFieldType.Integer)]
        public int Position
        {
            get { return GetPropertyValue<int>("Position"); }
            set { SetPropertyValue("Position", value); }
        }

        [Association]
        public Product Product
        {
            get { return GetPropertyValue<Product>("Product"); }
            set { SetPropertyValue("Product", value); }
        }

        public override string GetFields()
        {
            return "Name,Position";
        }
    }
}
