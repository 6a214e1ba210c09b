/*
 * One recorded use of a promo code: the owning PromoCode, free-text order details, the quantity
 * consumed and when it was registered. PromoCode sums UsedQuantity over these records and counts
 * them as orders.
 */
namespace ValnoRa.DiLand.Domain {
    #region using

    using System;

    using DevExpress.Xpo;
    using DevExpress.Data.Filtering;

    using ValnoRa.Common;
    using ValnoRa.DiLand;
    #endregion
    
    public class PromoCodeUsage : ValnoRa.DiLand.Domain.SimpleObject {

        #region Constructors
        public PromoCodeUsage() : base() {
        }
        #endregion
        
        private PromoCode promoCode = null;
        [Association("PromoCode-PromoCodeUsage")]
        public PromoCode PromoCode {
            get { return promoCode; }
            set { promoCode = value; }
        }

        private DateTime registrationDate;
        public DateTime RegistrationDate {
            get { return registrationDate; }
            set { registrationDate= value;}
        }

        private string orderDetails= string.Empty;
        public string OrderDetails {
            get { return orderDetails; }
            set { orderDetails= value;}
        }
        
        /// <summary>
        /// Summed by the owning code to measure quantity used; defaults to 0.
        /// </summary>
        private int usedQuantity = 0;
        public int UsedQuantity {
            get { return usedQuantity; }
            set { usedQuantity = value; }
        }

        #region Methods

        /// <summary>
        /// Stamps the registration time only on creation, since XPO skips AfterConstruction when
        /// loading stored objects.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            this.registrationDate = DateTime.Now;
        }
        #endregion

    }
}
