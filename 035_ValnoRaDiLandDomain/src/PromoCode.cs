/*
 * Promotional codes bound to one product, valid inside a date range and optionally limited by
 * total quantity and by number of orders. Each use is recorded as a PromoCodeUsage child, and
 * limits are computed from those children: GetUsedQuantity sums their quantities, the remaining
 * getters subtract from the limits, and IsValid combines the dates with both remainders.
 * UsedQuantity and RemainingQuantity are stored snapshots refreshed on every save. Codes can be
 * bulk imported from XML, looked up by code, or all deleted.
 */
namespace ValnoRa.DiLand.Domain {
    #region using

    using System;
    using System.Collections;

    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;

    using ValnoRa.Common;
    using ValnoRa.DiLand;
	
	#endregion
    
    public class PromoCode : ValnoRa.DiLand.Domain.SimpleObject {

        #region static
        /// <summary>
        /// Each child node of the root must carry ProductCode, Code, StartDate and EndDate; dates
        /// use the pattern ddMMyyyy, and InitialQuantity and MaxNoOfOrders default to 0, which
        /// means no limit. An existing code is updated in place, otherwise a new one is created.
        /// Saving waits until every node is read, so an unknown product code throws before anything
        /// from the file is saved.
        /// </summary>
        public static void ImportPromoCodesFromFile(string path) {

            // Sul file XML
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            ArrayList objects = new ArrayList();
            foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes) {

                // Cerco prodotto
                string productCode = node.Attributes["ProductCode"].Value;
                Product product = Product.GetProductByCode(productCode);
                if (product == null) {
                    throw new ApplicationException(string.Format("La lavorazione '{0}' non esiste.", productCode));
                }

                // Cerco il codice promozionale
                string code = node.Attributes["Code"].Value;
                PromoCode promoCode = GetPromoCodeByCode(code);
                if (promoCode == null) {
                    promoCode = new PromoCode();
                    promoCode.Code = code;
                }        
                promoCode.StartDate = DateTime.ParseExact(node.Attributes["StartDate"].Value, "ddMMyyyy", null);
                promoCode.EndDate = DateTime.ParseExact(node.Attributes["EndDate"].Value, "ddMMyyyy", null);
                promoCode.Product = product;
                promoCode.InitialQuantity = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "InitialQuantity", 0));
                promoCode.MaxNoOfOrders = int.Parse(CommonHelper.GetXmlAttrValueOrDefault(node, "MaxNoOfOrders", 0));
                objects.Add(promoCode);
            }

            // Salvo
            foreach (PromoCode pcodeToBeSaved in objects) {
                pcodeToBeSaved.Save();
            }
            
        }
        public static XPCollection GetAllPromoCodes() {
            return new XPCollection(typeof(PromoCode)); 
        }
        public static void ClearAllPromoCodes() {
            XPCollection collection = new XPCollection(typeof(PromoCode));
            // Deletes every promo code in one call through the default session.
            Session.DefaultSession.Delete(collection);
        }
        /// <summary>
        /// Returns null when no code matches; Code is an indexed column.
        /// </summary>
        public static PromoCode GetPromoCodeByCode(string code) {
            return Session.DefaultSession.FindObject(typeof(PromoCode), new BinaryOperator("Code", code)) as PromoCode;
        }
        #endregion

        private string code = string.Empty;
        [Indexed]
        public string Code {
            get { return code; }
            set { code = value; }
        }

        private DateTime registrationDate;
        public DateTime RegistrationDate {
            get { return registrationDate; }
            set { registrationDate= value; }
        }

        private DateTime startDate;
        public DateTime StartDate {
            get { return startDate; }
            set { startDate= value; }
        }
        private DateTime endDate;
        public DateTime EndDate {
            get { return endDate; }
            set { endDate= value; }
        }

        private Product product = null;
        [Association("Product-PromoCode")]
        public Product Product {
            get { return product; }
            set { product= value; }
        }

        private int initialQuantity = 0;
        public int InitialQuantity {
            get { return initialQuantity; }
            set { initialQuantity= value; }
        }

        private int usedQuantity = 0;
        public int UsedQuantity {
            get { return usedQuantity; }
            set { usedQuantity= value; }
        }

        private int remainingQuantity = 0;
        public int RemainingQuantity {
            get { return remainingQuantity; }
            set { remainingQuantity= value; }
        }
        
        public bool HasQuantityLimit {
            get { return this.InitialQuantity > 0; }
        }

        private int maxNoOfOrders = 0;
        public int MaxNoOfOrders {
            get { return maxNoOfOrders; }
            set { maxNoOfOrders = value; }
        }
        public bool HasNoOfOrdersLimit {
            get { return this.MaxNoOfOrders > 0; }
        }

        [Aggregated,
        Association("PromoCode-PromoCodeUsage", typeof(PromoCodeUsage))]
        public XPCollection PromoCodeUsages {
            get { return GetCollection("PromoCodeUsages"); }
        }

        #region Constructors
        public PromoCode() : base() {
        }
        #endregion

        /// <summary>
        /// Refreshes the stored UsedQuantity and RemainingQuantity snapshots from the current
        /// usages just before persisting; without a quantity limit RemainingQuantity is stored as
        /// int.MaxValue.
        /// </summary>
        protected override void OnSaving() {
            this.usedQuantity = GetUsedQuantity();
            this.remainingQuantity = GetRemainingQuantity();
            base.OnSaving();
        }

        /// <summary>
        /// XPO calls this only for newly created objects, so the registration date is stamped once
        /// and not overwritten when an existing code is loaded.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            this.registrationDate = DateTime.Now;
        }

        #region Methods

        /// <summary>
        /// Indica se il codice promozionale è valido oppure no
        /// </summary>
        public bool IsValid() {
            // Valid means today lies inside the inclusive date range and both remainders are
            // positive; e.g. MaxNoOfOrders 2 with two usages gives 0 remaining orders, so the code
            // is invalid even if quantity is left.
            DateTime today = DateTime.Today;
            if (this.startDate <= today &&
                this.endDate >= today &&
                this.GetRemainingQuantity() > 0 &&
                this.GetRemainingNoOfOrders() > 0) {
                return true;
            }
            return false;
        }
        public int GetUsedQuantity() {
            int usedQuantity = 0;
            foreach (PromoCodeUsage promoCodeUsage in PromoCodeUsages) {
                usedQuantity += promoCodeUsage.UsedQuantity;
            }
            return usedQuantity;
        }
        /// <summary>
        /// Example: InitialQuantity 10 and usages of 3 and 4 give 10 - 7 = 3; with InitialQuantity
        /// 0 there is no limit and int.MaxValue is returned. The result goes negative if usages
        /// exceed the limit.
        /// </summary>
        public int GetRemainingQuantity() {
            if (this.HasQuantityLimit)
                return this.InitialQuantity - this.GetUsedQuantity();
            else
                return int.MaxValue;
        }
        /// <summary>
        /// Counts each usage as one order, whatever its quantity.
        /// </summary>
        public int GetRemainingNoOfOrders() {
            if (this.HasNoOfOrdersLimit)
                return this.MaxNoOfOrders - this.PromoCodeUsages.Count;
            else
                return int.MaxValue;
        }
        /// <summary>
        /// The usage is added to the aggregated PromoCodeUsages collection; neither IsValid nor the
        /// limits are consulted here.
        /// </summary>
        public void RegisterUsage(string orderDetails, int usedQuantity) {
            PromoCodeUsage promoCodeUsage = new PromoCodeUsage();
            promoCodeUsage.OrderDetails = orderDetails;
            promoCodeUsage.UsedQuantity = usedQuantity;
            this.PromoCodeUsages.Add(promoCodeUsage);
        }
        #endregion
    }
}
