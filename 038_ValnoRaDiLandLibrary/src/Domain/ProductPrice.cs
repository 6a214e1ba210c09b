/*
 * Persistent price tier attached to a `ProductVisibility`. It holds the quantity from which it
 * applies, a price with its mode, and fixed and service fees. New tiers start at quantity 1, the
 * lowest value validation accepts. Validation rejects tiers that repeat another tier's quantity
 * and price type within the same visibility.
 */
using System;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
	[DomainObject("S_Config_ProductPrices_SingularName", "FromQuantity,Price,FixFee", "FromQuantity")]
	public class ProductPrice : DomainObject {
		#region Initializazion

		public ProductPrice(Session session)
			: base(session) {
		}

		public override void AfterConstruction() {
			base.AfterConstruction();
			FromQuantity = 1;
		}

		/// <summary>
		/// Field layout string listing the tier's properties, with `FromQuantity`, `Price` and
		/// `Mode` grouped by `+`.
		/// </summary>
		public override string GetFields() {
			return "FromQuantity+Price+Mode,FixFee,ServiceFee";
		}

		#endregion

		[DomainField("S_Config_ProductPrices_FixFee", DomainFieldType.Money)]
		[Exportable]
		public decimal FixFee {
			get { return GetPropertyValue<decimal>("FixFee"); }
			set { SetPropertyValue("FixFee", value); }
		}

		[DomainField("S_Config_ProductPrices_ServiceFee", DomainFieldType.Money)]
		[Exportable]
		public decimal ServiceFee {
			get { return GetPropertyValue<decimal>("ServiceFee"); }
			set { SetPropertyValue("ServiceFee", value); }
		}

		[Exportable]
		[DomainField("S_Config_ProductPrices_Mode", DomainFieldType.ProductPriceMode)]
		public ProductPriceMode Mode {
			get { return GetPropertyValue<ProductPriceMode>("Mode"); }
			set { SetPropertyValue("Mode", value); }
		}

		[Exportable]
		[DomainField("S_Config_ProductPrices_FromQuantity", DomainFieldType.Integer)]
		public int FromQuantity {
			get { return GetPropertyValue<int>("FromQuantity"); }
			set { SetPropertyValue("FromQuantity", value); }
		}

		[Exportable]
		[DomainField("S_Config_ProductPrices_Price", DomainFieldType.Money)]
		public decimal Price {
			get { return GetPropertyValue<decimal>("Price"); }
			set { SetPropertyValue("Price", value); }
		}

		[Exportable]
		public ProductPriceType ProductPriceType {
			get { return GetPropertyValue<ProductPriceType>("ProductPriceType"); }
			set { SetPropertyValue("ProductPriceType", value); }
		}

		[Association]
		public ProductVisibility ProductVisibility {
			get { return GetPropertyValue<ProductVisibility>("ProductVisibility"); }
			set { SetPropertyValue("ProductVisibility", value); }
		}

		/// <summary>
		/// The duplicate error is added once for each sibling in `ProductVisibility.Prices` that
		/// shares both `FromQuantity` and `ProductPriceType`. Tiers of different price types may
		/// share a quantity.
		/// </summary>
		protected override void AddValidationErrors(Action<string> add) {
			base.AddValidationErrors(add);

			if (FromQuantity < 1) {
				add("S_Config_ProductPrices_Errors_FromQuantity");
			}

			foreach (ProductPrice x in ProductVisibility.Prices) {
				if (x != this && x.FromQuantity == FromQuantity && x.ProductPriceType == ProductPriceType) {
					add("S_Config_ProductPrices_Errors_FromQuantityExists");
				}
			}
		}
	}
}
