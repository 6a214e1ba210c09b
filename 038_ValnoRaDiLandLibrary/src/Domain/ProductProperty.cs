/*
 * Persisted XPO object describing a named property of a product, with a code, a sort position, a
 * flag for choosing after product preview and a presentation category for its values. Each
 * property reads and writes through GetPropertyValue and SetPropertyValue, keyed by a string equal
 * to the property's own name. The attributes supply the display labels and the export behaviour.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using DevExpress.Xpo;

    [DomainObject("S_Config_ProductProperty_SingularName", "Name", "Name")]
    public class ProductProperty : DomainObject {
        public ProductProperty(Session session) : base(session) {
        }

        [DomainField("S_Config_ProductProperty_ChooseAfterProductPreview", DomainFieldType.Boolean)]
        [Exportable]
        public bool ChooseAfterProductPreview {
            get {
                // Every accessor in this class uses its own property name as the key, so renaming
                // a property means changing its key string too.
                return this.GetPropertyValue<bool>("ChooseAfterProductPreview");
            }
            set {
                this.SetPropertyValue("ChooseAfterProductPreview", value);
            }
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

        /// <summary>
        /// Mandatory and localizable. It is exported as comparable, with null written as an empty
        /// string.
        /// </summary>
        [DomainField("S_Config_OrderableObjects_Name", DomainFieldType.LocalizableString, Mandatory=true)]
        [Exportable(Comparable=true, NullValue="")]
        public string Name {
            get {
                return this.GetPropertyValue<string>("Name");
            }
            set {
                this.SetPropertyValue("Name", value);
            }
        }

        [DomainField("S_Config_DigitalSignageText_Position", DomainFieldType.Integer)]
        [Exportable]
        public int Position {
            get {
                return this.GetPropertyValue<int>("Position");
            }
            set {
                this.SetPropertyValue("Position", value);
            }
        }

        /// <summary>
        /// This is the association side linking the property to its Product.
        /// </summary>
        [Association]
        public Product Product {
            get {
                return this.GetPropertyValue<Product>("Product");
            }
            set {
                this.SetPropertyValue("Product", value);
            }
        }

        /// <summary>
        /// Exported as the full presentation category object.
        /// </summary>
        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.FullObject)]
        public PresentationCategory ValuesPresentationCategory {
            get {
                return this.GetPropertyValue<PresentationCategory>("ValuesPresentationCategory");
            }
            set {
                this.SetPropertyValue("ValuesPresentationCategory", value);
            }
        }

        /// <summary>
        /// Adds nothing beyond the base construction.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        /// <summary>
        /// Lists only the four scalar fields; Product and ValuesPresentationCategory are left out.
        /// </summary>
        public override string GetFields() {
            return "Code,Name,Position,ChooseAfterProductPreview";
        }
    }
}
