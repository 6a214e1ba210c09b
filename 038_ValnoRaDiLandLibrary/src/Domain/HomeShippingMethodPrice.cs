/*
 * Holds one row of a shipping method's weight-based price table: FromWeight is the lower weight
 * bound of the tier and Price is the amount charged. HomeShippingMethod.GetPrice picks, for a
 * given weight, the row with the highest FromWeight not above it.
 */
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain {
    [CreableType("S_Config_ShippingMethods_SingularName")]
    [DomainObjectAttribute("S_Config_ShippingMethods_SingularName", "Name", "FromWeight")]
    public class HomeShippingMethodPrice : DomainObject {
        public HomeShippingMethodPrice(DevExpress.Xpo.Session session) : base(session) { }

        [DomainField("S_Config_ShippingMethods_FromWeight", DomainFieldType.Integer)]
        [Exportable]
        public int FromWeight {
            get { return GetPropertyValue<int>("FromWeight"); }
            set { SetPropertyValue<int>("FromWeight", value); }
        }

        [Exportable]
        [DomainField("S_Config_ProductPrices_Price", DomainFieldType.Money)]
        public decimal Price {
            get { return GetPropertyValue<decimal>("Price"); }
            set { SetPropertyValue<decimal>("Price", value); }
        }

        /// <summary>
        /// Reference side of the association whose collection side is HomeShippingMethod.Prices.
        /// Setting it ties this tier to that method's Prices.
        /// </summary>
        [DevExpress.Xpo.Association(@"ShippingMethodReferencesHomeShippingMethodPrices", typeof(HomeShippingMethod))]
        [Exportable]
        public HomeShippingMethod ShippingMethod {
            get { return GetPropertyValue<HomeShippingMethod>("ShippingMethod"); }
            set { SetPropertyValue<HomeShippingMethod>("ShippingMethod", value); }
        }

        public override void AfterConstruction() {
            base.AfterConstruction();            
            // New tiers start at the lowest bound, so a tier left unedited applies to every
            // non-negative weight.
            FromWeight = 0;
        }

        public override string GetFields() {
            return "FromWeight,Price";
        }
    }
}
