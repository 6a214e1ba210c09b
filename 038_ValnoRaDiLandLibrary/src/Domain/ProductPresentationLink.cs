/*
 * Links a presentation item to a Product, stored in the parent class's table. When exported, it
 * adds the product's size name to the XML node if one is set.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain {

    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ProductPresentationLink : PresentationLink {
        public ProductPresentationLink(Session session) : base(session) { }

        public override string Header {
            get {
                // Replaces the base header: there is no Name prefix, only the product's FullName,
                // and the header is empty when no product is linked.
                if(Product == null) {return string.Empty;}                
                return Product.FullName;
            }
        }

        [Association, Exportable]
        public Product Product {
            get { return GetPropertyValue<Product>("Product"); }
            set { SetPropertyValue<Product>("Product", value); }
        }

        [Exportable(Comparable = true)]
        public string ProductName {
            // Marked comparable for export, and falls back to an empty string when no product is
            // linked.
            get { return Product != null ? Product.Name : string.Empty; }
        }

        public override XElement GetExpNode(ICollection<ExportDataJobFileInfo> filesToCopy, bool useTinies) {
            var exportNode = base.GetExpNode(filesToCopy, useTinies);
            // The attribute is written only when a product is linked and HasContent holds for its
            // size name, so other exports leave it out.
            if(Product != null && Product.NameInCentimetersOrInches.HasContent()) {
                exportNode.SetAttributeConvertedValue("NameInCentimetersOrInches", Product.NameInCentimetersOrInches);
            }
            return exportNode;
        }

        protected override OrderableObject GetLinkedObject() {
            // May return null when no product is set, which the base class members then
            // dereference.
            return Product;
        }
    }
}
