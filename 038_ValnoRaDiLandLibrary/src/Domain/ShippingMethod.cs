/*
 * Defines a shipping method with a code, links to the orders and order lines that use it, and an
 * owned set of per-product price tiers; GetPrice picks the tier that applies to a given product
 * and quantity.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Domain {
	[DomainObject("S_Config_ShippingMethods_SingularName", "Name", "Name")]
	[CreableType("S_Config_ShippingMethods_SingularName")]
	public class ShippingMethod : PresentationItem {
		public ShippingMethod(Session session)
			: base(session) { }

		#region Properties

		[Exportable]
		[DomainField("Code", DomainFieldType.String)]
		public string Code {
			get { return (string)(GetPropertyValue("Code")); }
			set { SetPropertyValue("Code", value); }
		}

		[Association]
		public XPCollection<OrderLine> OrderLinesWithThisShippingMethod {
			get { return GetCollection<OrderLine>("OrderLinesWithThisShippingMethod"); }
		}

		[Association]
		public XPCollection<Order> OrdersWithThisShippingMethod {
			get { return GetCollection<Order>("OrdersWithThisShippingMethod"); }
		}

        /// <summary>
        /// Aggregated, so these price rows belong to this method and are deleted with it.
        /// </summary>
        [Association]
        [Aggregated]
		public XPCollection<ShippingMethodPrice> Prices {
			get { return GetCollection<ShippingMethodPrice>("Prices"); }
		}

		#endregion

		public override string GetFields() {
			return "Code,Name,Description,"
			+ "Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
		}

		#region Plui

		public ShippingMethodPrice GetPrice(Product product, int quantity) {
			// Picks the tier with the highest FromQuantity not above quantity for that product.
			// With tiers 1, 10 and 50, quantity 25 gives tier 10. Quantity 0, or a product with no
			// tiers, gives null.
			return Prices.Where(x => x.Product == product && quantity >= x.FromQuantity).OrderByDescending(x => x.FromQuantity).FirstOrDefault();
		}

		#endregion
	}
}
