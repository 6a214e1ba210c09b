/*
 * Links a product to an output profile and exposes six generic slots, Custom1 to Custom6, whose
 * meaning comes from the profile type's descriptor. Each slot reads and writes the inherited
 * CustomProperties dictionary under the name of the descriptor's product custom property at the
 * same position, so slot values only make sense once OutputProfile is set. Deletion is guarded by
 * CanDelete and also clears an entry in the owning product's output profile cache.
 */
namespace ValnoRa.DiLand.Domain {
    #region using

    using System;
    using System.ComponentModel;

    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using DevExpress.Xpo.Metadata.Helpers;

    using ValnoRa.Common;
    using ValnoRa.DiLand;

    #endregion
    
    public class ProductOutputProfile : ValnoRa.DiLand.Domain.SimpleObject {

        public ProductOutputProfile() : base() {
        }

        private Product product;
        [Association("Product-ProductOutputProfile")]
        public Product Product {
            get { return product; }
            set { product = value; }
       }

        private OutputProfile outputProfile;
        [Association("OutputProfile-ProductOutputProfile")]
        public OutputProfile OutputProfile {
            get { return outputProfile; }
            set { outputProfile = value; }
        }

        /// <summary>
        /// Unsaved objects show a fixed placeholder text; saved ones use the output profile name,
        /// which is empty when no profile is linked.
        /// </summary>
        public override string Caption {
            get {
                if (!IsNewObject) {
                    return this.OutputProfileName;
                }
                else
                    return "Senza nome";
            }
        }

        /// <summary>
        /// The slot position picks a property name from the descriptor's product custom property
        /// list; e.g. Custom3 uses index 2, and a descriptor with only two such properties makes it
        /// throw IndexOutOfRangeException. The property's DefaultValue is passed along as the
        /// fallback for a missing value.
        /// </summary>
        private Object GetByIndex(int index) {
            ProfilePropertyInfo[] infos = outputProfile.OutputProfileType.OutputProfileDescriptor.GetProductCustomProperties();
            ProfilePropertyInfo info = infos[index];
            return DictionaryHelper.GetObject(CustomProperties, info.Name, info.DefaultValue);
        }

        private void SetByIndex(int index, Object obj) {
            ProfilePropertyInfo[] infos = outputProfile.OutputProfileType.OutputProfileDescriptor.GetProductCustomProperties();
            CustomProperties[infos[index].Name] = obj;
        }

        [NonPersistent]
        public Object Custom1 {
            get { return GetByIndex(0); }
            set { SetByIndex(0, value); }
        }
        [NonPersistent]
        public Object Custom2 {
            get { return GetByIndex(1); }
            set { SetByIndex(1, value); }
        }
        [NonPersistent]
        public Object Custom3 {
            get { return GetByIndex(2); }
            set { SetByIndex(2, value); }
        }
        [NonPersistent]
        public Object Custom4 {
            get { return GetByIndex(3); }
            set { SetByIndex(3, value); }
        }
        [NonPersistent]
        public Object Custom5 {
            get { return GetByIndex(4); }
            set { SetByIndex(4, value); }
        }
        [NonPersistent]
        public Object Custom6 {
            get { return GetByIndex(5); }
            set { SetByIndex(5, value); }
        }  
      
        /// <summary>
        /// Drops the cache entry keyed by the product's Oid before the base deletion runs; skipped
        /// when no product is linked.
        /// </summary>
        protected override void OnDeleting() {
            if (this.Product != null) {
                Product.CachedOutputProfiles.Remove(this.Product.Oid);
            }
            base.OnDeleting();
        }
        /// <summary>
        /// Refuses deletion when this link is the product's default profile or when any OrderLine
        /// still refers to it through its ProductOutputProfile property.
        /// </summary>
        public override bool CanDelete() {
            // Non si può cancellare il default del profilo
            if (this.Product.DefaultProductOutputProfile == this){ 
                return false;
            }
            // Non si può cancellare se è utilizzato da un ordine
            XPCollection orders = new XPCollection(typeof(OrderLine), new BinaryOperator("ProductOutputProfile", this));
            if (orders.Count > 0) {
                return false;
            }
            return true;
        }

        public string ProductDescription {
            get {
                if (this.product != null) {
                    return this.product.Description;                
                }
                return string.Empty;
            }
        }
        public string OutputProfileName {
            get {
                if (this.outputProfile != null) {
                    return this.outputProfile.Name;
                }
                return string.Empty;
            }
        }

    }
}
