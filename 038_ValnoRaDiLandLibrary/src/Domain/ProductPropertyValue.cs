/*
 * Presentation item with a code and a money-typed price, both stored through XPO accessors keyed
 * by their property names, with the attributes driving labels and export.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using DevExpress.Xpo;

    [DomainObject("S_Config_ProductPropertyValue_SingularName", "Name", "Name")]
    public class ProductPropertyValue : PresentationItem {
        public ProductPropertyValue(Session session) : base(session) {
        }

        [DomainField("S_Texts_Code", DomainFieldType.String)]
        [Exportable]
        public string Code {
            get {
                return this.GetPropertyValue<string>("Code");
            }
            set {
                this.SetPropertyValue("Code", value);
            }
        }

        [DomainField("S_Texts_Price", DomainFieldType.Money)]
        [Exportable]
        public decimal Price {
            get {
                return this.GetPropertyValue<decimal>("Price");
            }
            set {
                this.SetPropertyValue("Price", value);
            }
        }

        /// <summary>
        /// Name is not declared in this class, yet it is listed here alongside Code and Price.
        /// </summary>
        public override string GetFields() {
            return "Code,Name,Price";
        }
    }
}
