/*
 * Describes a document-printing product as a domain object derived from GenericProduct, with
 * attributes that mark it as creatable and name its caption resource and display field. Color,
 * Price, PricePerPage and SimplexDuplex are read and written through the persistent-property
 * accessors. Destination, PrinterName and PrintProduct go through the custom-property accessors,
 * with null as the fallback. GetFields and GetDefaultIconName are overrides that give the base
 * type this product's field list and icon file.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.Base;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_Doc2PrintProduct_SingularName", "Name", "Name")]
    [CreableType("S_Config_Doc2PrintProduct_SingularName")]
    public class Doc2PrintProduct : GenericProduct
    {
        public Doc2PrintProduct(Session session)
            : base(session)
        {
        }

        

        [Exportable]
        [DomainField("S_Config_Doc2PrintProduct_Color", DomainFieldType.Doc2PrintColor)]
        public Doc2PrintColor Color
        {
            get
            {
                // The string key must match the property name exactly, and the same holds for
                // every accessor in this class, custom ones included.
                return GetPropertyValue<Doc2PrintColor>("Color");
            }
            set
            {
                SetPropertyValue<Doc2PrintColor>("Color", value);
            }
        }

        /// <summary>
        /// Marked NonPersistent, so the value is kept only through the custom-property accessors.
        /// It is also the only field here flagged Mandatory.
        /// </summary>
        [DomainField("S_Config_OutputProfiles_Minilab_Destination", DomainFieldType.Directory, Mandatory = true)]
        [Exportable(Overwrite=false)]
        [NonPersistent]
        public string Destination
        {
            get
            {
                return this.GetCustomPropertyValue<string>("Destination", null);
            }
            set
            {
                this.SetCustomPropertyValue<string>("Destination", value);
            }
        }

        [DomainField("S_Texts_Price", DomainFieldType.Money)]
        [Exportable]
        public decimal Price
        {
            get
            {
                return GetPropertyValue<decimal>("Price");
            }
            set
            {
                SetPropertyValue<decimal>("Price", value);
            }
        }

        [Exportable]
        [DomainField("S_Texts_PricePerPage", DomainFieldType.Money)]
        public decimal PricePerPage
        {
            get
            {
                return GetPropertyValue<decimal>("PricePerPage");
            }
            set
            {
                SetPropertyValue<decimal>("PricePerPage", value);
            }
        }

        [DomainField("S_Config_OutputProfiles_WindowsPrinter_PrinterName", DomainFieldType.PrinterName)]
        [Exportable(Overwrite = false)]
        [NonPersistent]
        public string PrinterName
        {
            get
            {
                // Like Destination, this is NonPersistent and stored through the custom-property
                // accessors, and it is exported with Overwrite set to false.
                return this.GetCustomPropertyValue<string>("PrinterName", null);
            }
            set
            {
                this.SetCustomPropertyValue<string>("PrinterName", value);
            }
        }

        /// <summary>
        /// Unlike Destination and PrinterName, this carries no NonPersistent attribute, yet it is
        /// still kept through the custom-property accessors rather than a persistent property.
        /// </summary>
        [DomainField("S_Config_Doc2PrintProduct_PrintProduct", DomainFieldType.SinglePrintProduct, ImplementationDate = "2020-09")]
        [Exportable(Overwrite = false)]
        public string PrintProduct
        {
            get
            {
                return this.GetCustomPropertyValue<string>("PrintProduct", null);
            }
            set
            {
                this.SetCustomPropertyValue<string>("PrintProduct", value);
            }
        }

        [Exportable]
        [DomainField("S_Config_Doc2PrintProduct_SimplexDuplex", DomainFieldType.Doc2PrintSimplexDuplex)]
        public Doc2PrintSimplexDuplex SimplexDuplex
        {
            get
            {
                return GetPropertyValue<Doc2PrintSimplexDuplex>("SimplexDuplex");
            }
            set
            {
                SetPropertyValue<Doc2PrintSimplexDuplex>("SimplexDuplex", value);
            }
        }

        /// <summary>
        /// Returns one comma-separated string, so each name must match a property name exactly, and
        /// a new property needs its name appended here. Name is not declared in this class, and the
        /// order differs from declaration order.
        /// </summary>
        public override string GetFields()
        {
            return "Name,Price,PricePerPage,PrinterName,Color,SimplexDuplex,Destination,PrintProduct";

        }
        
        protected override string GetDefaultIconName()
        {
            return "Doc2Print.png";
        }
    }
}
