/*
 * Defines a persisted shipping option that records which payment methods it accepts and owns a
 * weight-tiered price table of HomeShippingMethodPrice rows. Each property reads and writes
 * through the XPO property store, so its values are loaded and saved with the object's Session.
 * GetPrice picks the tier whose FromWeight is the highest one not above a given weight. The three
 * field-list methods return layout strings. The print-tool and SLPro lists are identical to each
 * other and carry fewer payment flags than GetFields.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.Drawing;

namespace ValnoRa.DiLand.Library.Domain {
    [CreableType("S_Config_ShippingMethods_SingularName")]
    [DomainObjectAttribute("S_Config_ShippingMethods_SingularName", "Name", "Name")]
    public class HomeShippingMethod : PresentationItem {

        public HomeShippingMethod(Session session) : base(session) { }

        [Exportable]
        [DomainField("S_Config_RemoteConfiguration_Code", DomainFieldType.String)]
        public string Code {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue<string>("Code", value); }
        }

        /// <summary>
        /// Collection side of the OrdersReferencesShippingMethod association: XPO loads into it the
        /// Order objects whose reference points at this shipping method.
        /// </summary>
        [DevExpress.Xpo.Association(@"OrdersReferencesShippingMethod", typeof(Order))]
        public XPCollection<Order> OrdersWithThisShippingMethod {
            get { return GetCollection<Order>("OrdersWithThisShippingMethod"); }
        }

        /// <summary>
        /// Aggregated makes the price tiers part of this object in XPO, so deleting the shipping
        /// method deletes its tiers too. The other end of the association is
        /// HomeShippingMethodPrice.ShippingMethod.
        /// </summary>
        [DevExpress.Xpo.Association(@"ShippingMethodReferencesHomeShippingMethodPrices", typeof(HomeShippingMethodPrice)), DevExpress.Xpo.Aggregated]
        [Exportable]
        public XPCollection<HomeShippingMethodPrice> Prices {
            get { return GetCollection<HomeShippingMethodPrice>("Prices"); }
        }

        [Exportable]
        [DomainField("S_Config_ShippingMethods_ShippingMethodType", DomainFieldType.ShippingMethodType)]
        public ShippingMethodType ShippingMethodType {
            get { return GetPropertyValue<ShippingMethodType>("ShippingMethodType"); }
            set { SetPropertyValue<ShippingMethodType>("ShippingMethodType", value); }
        }

        [Exportable]
        [DomainField("S_Config_HomeShippingMethod_SupportsCashByDeliveryPayment", DomainFieldType.Boolean)]
        public bool SupportsCashByDeliveryPayment {
            get { return GetPropertyValue<bool>("SupportsCashByDeliveryPayment"); }
            set { SetPropertyValue<bool>("SupportsCashByDeliveryPayment", value); }
        }

        [DomainField("Checkout Fi", DomainFieldType.Boolean)]
        [Exportable]
        public bool SupportsCheckoutFiPayment {
            get { return GetPropertyValue<bool>("SupportsCheckoutFiPayment"); }
            set { SetPropertyValue<bool>("SupportsCheckoutFiPayment", value); }
        }

        [Exportable]
        [DomainField("S_Config_HomeShippingMethod_SupportsInvoicePayment", DomainFieldType.Boolean)]
        public bool SupportsInvoicePayment {
            get { return GetPropertyValue<bool>("SupportsInvoicePayment"); }
            set { SetPropertyValue<bool>("SupportsInvoicePayment", value); }
        }

        [Exportable]
        [DomainField("S_Config_HomeShippingMethod_SupportsPayInTheShopPayment", DomainFieldType.Boolean)]
        public bool SupportsPayInTheShopPayment {
            get { return GetPropertyValue<bool>("SupportsPayInTheShopPayment"); }
            set { SetPropertyValue<bool>("SupportsPayInTheShopPayment", value); }
        }

        [DomainField("S_Config_HomeShippingMethod_SupportsPayNlPayment", DomainFieldType.Boolean)]
        [Exportable]
        public bool SupportsPayNlPayment {
            get { return GetPropertyValue<bool>("SupportsPayNlPayment"); }
            set { SetPropertyValue<bool>("SupportsPayNlPayment", value); }
        }

        [Exportable]
        [DomainField("S_Config_HomeShippingMethod_SupportsPayPalPayment", DomainFieldType.Boolean)]
        public bool SupportsPayPalPayment {
            get { return GetPropertyValue<bool>("SupportsPayPalPayment"); }
            set { SetPropertyValue<bool>("SupportsPayPalPayment", value); }
        }

        [DomainField("PaysonAB", DomainFieldType.Boolean)]
        [Exportable]
        public bool SupportsPaysonABPayment {
            get { return GetPropertyValue<bool>("SupportsPaysonABPayment"); }
            set { SetPropertyValue<bool>("SupportsPaysonABPayment", value); }
        }

        [DomainField("Stripe", DomainFieldType.Boolean)]
        [Exportable]
        public bool SupportsStripePayment {
            get { return GetPropertyValue<bool>("SupportsStripePayment"); }
            set { SetPropertyValue<bool>("SupportsStripePayment", value); }
        }

        /// <summary>
        /// XPO runs this only for newly created objects, not for ones loaded from the database. New
        /// shipping methods therefore start as StorePickup, while stored ones keep their saved
        /// type.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            ShippingMethodType = ShippingMethodType.StorePickup;
        }

        /// <summary>
        /// Entries are separated by commas, and + joins several names within one entry. This list
        /// covers every payment flag declared in this class, plus fields that are not declared
        /// here.
        /// </summary>
        public override string GetFields() {
            return "Code,Name,ShippingMethodType,SupportsPayInTheShopPayment+SupportsPayPalPayment+SupportsPayNlPayment,SupportsStripePayment+SupportsCheckoutFiPayment+SupportsPaysonABPayment,SupportsInvoicePayment+SupportsCashByDeliveryPayment,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
        }

        /// <summary>
        /// Picks the tier with the largest FromWeight that is still at or below weight. With tiers
        /// at 0, 1000 and 5000, a weight of 2500 keeps 0 and 1000 and returns the 1000 tier.
        /// Returns null when Prices is empty or every tier starts above weight, so callers must
        /// handle a missing price. Tiers are filtered in memory after the whole collection loads,
        /// and among tiers with equal FromWeight the first in collection order wins.
        /// </summary>
        public HomeShippingMethodPrice GetPrice(int weight) {            
            return Prices.Where(x => weight >= x.FromWeight).OrderByDescending(x => x.FromWeight).FirstOrDefault();
        }

        /// <summary>
        /// Same string as GetSLProFields. It offers only the PayInTheShop, PayPal and Stripe flags,
        /// and leaves out BackgroundColor, the password and language entries, the URL entries and
        /// ObjectTag that GetFields lists.
        /// </summary>
        public override string GetPrintToolFields() {
            return "Code,Name,ShippingMethodType,SupportsPayInTheShopPayment+SupportsPayPalPayment+SupportsStripePayment,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,CustomUniformColor+BoxTextColor,TextFont,Icon+Image,LinkName+OrderSummaryName";
        }


        public override string GetSLProFields() {
            return "Code,Name,ShippingMethodType,SupportsPayInTheShopPayment+SupportsPayPalPayment+SupportsStripePayment,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,CustomUniformColor+BoxTextColor,TextFont,Icon+Image,LinkName+OrderSummaryName";
        }
    }
}
