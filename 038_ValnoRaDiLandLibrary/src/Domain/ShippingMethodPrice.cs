/*
 * Holds one price tier of a shipping method for one product: a fixed fee and a price that apply
 * from FromQuantity upward, which ShippingMethod.GetPrice uses to choose the tier.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
	public class ShippingMethodPrice : DomainObject {
		public ShippingMethodPrice(Session session)
			: base(session) { }

		#region Properties

		[Exportable]
		public decimal FixFee {
			get { return GetPropertyValue<decimal>("FixFee"); }
			set { SetPropertyValue("FixFee", value); }
		}

		[Exportable]
		public int FromQuantity {
			get { return GetPropertyValue<int>("FromQuantity"); }
			set { SetPropertyValue("FromQuantity", value); }
		}

		public bool HasPrice {
			// True when either amount is positive; zero or negative values in both count as having
			// no price.
			get { return FixFee > 0 || Price > 0; }
		}

		[Exportable]
		public decimal Price {
			get { return GetPropertyValue<decimal>("Price"); }
			set { SetPropertyValue("Price", value); }
		}

		[Association]
		public Product Product {
			get { return (Product)(GetPropertyValue("Product")); }
			set { SetPropertyValue("Product", value); }
		}

		[Exportable]
		[Association]
		public ShippingMethod ShippingMethod {
			get { return (ShippingMethod)(GetPropertyValue("ShippingMethod")); }
			set { SetPropertyValue("ShippingMethod", value); }
		}

		#endregion

		public override void AfterConstruction() {
			base.AfterConstruction();

			// New tiers start at 1, so they cover every positive quantity until a tier with a
			// higher FromQuantity exists.
			FromQuantity = 1;
		}
	}
}
