/*
 * Defines an output channel that stores a marketing name and a product id as custom properties and
 * allows variable sizes. Its parameterized constructor also creates a QuickBookProduct in the same
 * session and sets this channel as that product's default. This ties every channel built by the
 * profile to one photobook product.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.CalmelioBooks {
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class CalmelioBooksOutputProfileChannel : OutputProfileChannel {
        public CalmelioBooksOutputProfileChannel(Session session) : base(session) { }

        /// <summary>
        /// The size limits are the same for every channel, 4 to 999 mm in both directions. The page
        /// dimensions passed in go to the product, not to the channel.
        /// </summary>
        public CalmelioBooksOutputProfileChannel(Session session, string marketingName, string productId, double pageWidthInMm, double pageHeightInMm) : base(session) {
            MarketingName = marketingName;
            ProductId = productId;
            IsVariable = true;
            MinWidthInMm = 4;
            MaxWidthInMm = 999;
            MinHeightInMm = 4;
            MaxHeightInMm = 999;
            // The product is created in the channel's session and points back to this channel
            // through DefaultOutputProfileChannel. Its pages, cover and spine settings are fixed
            // here except for the internal page size. The page count is limited to 12 to 60.
            var qbq = new Products.QuickBookProduct(session);
            qbq.DefaultOutputProfileChannel = this;
            qbq.Name = marketingName;
            qbq.IsCoverPageDouble = true;
            qbq.IsInternalPageDouble = true;
            qbq.InternalPageWidthInMm = pageWidthInMm;
            qbq.InternalPageHeightInMm = pageHeightInMm;
            qbq.AdditionalCoverSizeInMm = 13;
            qbq.SpineSizePerPageInMm = 0.6;
            qbq.MinNumberOfPages = 12;
            qbq.MaxNumberOfPages = 60;
        }

        [DomainField("Marketing Name", DomainFieldType.String)]
        [NonPersistent]
        [Exportable]
        public string MarketingName {
            get { return GetCustomPropertyValue<string>("MarketingName"); }
            set { SetCustomPropertyValue("MarketingName", value); }
        }
        [DomainField("Product Id", DomainFieldType.String)]
        [NonPersistent]
        [Exportable]
        public string ProductId {
            get { return GetCustomPropertyValue<string>("ProductId"); }
            set { SetCustomPropertyValue("ProductId", value); }
        }

        /// <summary>
        /// Must list the same keys the two properties use for their custom values.
        /// </summary>
        public override string GetCustomFields() {
            return "MarketingName,ProductId";
        }

        /// <summary>
        /// Returns a one-element array holding default(PaperType), not an empty collection.
        /// </summary>
        public override System.Collections.Generic.ICollection<PaperType> GetPaperTypes() {
            return new PaperType[] { default(PaperType) };
        }
    }
}
