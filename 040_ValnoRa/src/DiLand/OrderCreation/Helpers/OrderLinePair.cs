/*
 * Pairs a product with a paper type for order lines. It builds a display name from the product's
 * size text and a paper-type token, and sorts pairs by product Oid and then by that name.
 */
using System;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Helpers {
    internal class OrderLinePair : IComparable {

        public OrderLinePair(Product product, PaperType paperType) {
            Product = product;
            PaperType = paperType;
        }

        public string Name {
            get { return string.Join(" ", Product.NameInCentimetersOrInches, GetPaperTypeName()); }
        }

        public PaperType PaperType {
            get;
            set;
        }

        public Product Product {
            get;
            set;
        }

        /// <summary>
        /// The sort key is the product Oid's text followed by Name, compared with the current
        /// culture, so any Oid is ordered by its characters. A null argument throws
        /// NullReferenceException when the other pair's Product is read, and a non-pair throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) {
            OrderLinePair otherAsCustomerAndAmount = (OrderLinePair)obj;
            string me = Product.Oid + Name;
            string other = otherAsCustomerAndAmount.Product.Oid + otherAsCustomerAndAmount.Name;
            return string.Compare(me, other);
        }

        /// <summary>
        /// Four known paper types map to fixed percent-wrapped tokens, and any other value falls
        /// back to the enum's string value from EnumUtils.
        /// </summary>
        private string GetPaperTypeName() {
            switch (PaperType) {
                case PaperType.Glossy:
                    return "%glossy%";
                case PaperType.Matte:
                    return "%matte%";
                case PaperType.Luster:
                    return "%luster%";
                case PaperType.FineMatte:
                    return "%finematte%";
                default:
                    return EnumUtils.GetStringValue(PaperType);
            }
        }

    }
}
