/*
 * Defines a composition product whose accepted photo count lies in a range kept in custom
 * properties; new objects default to 28–300. The same range bounds both accepted photos and pages
 * per order line. When a selected count falls outside it, another Pictureplix product whose range
 * fits is suggested.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using System.Windows;
using DevExpress.Data.Filtering;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("Pictureplix")]
    public class PictureplixProduct : CompositionProduct
    {
        public PictureplixProduct(Session session)
            : base(session) { }

        public override bool DisplayPreviewComposition {
            get { return false; }
        }

        #region Custom

        /// <summary>
        /// Kept as a custom property rather than a column of its own; an unset, zero or negative
        /// value reads as 1.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_Products_MaxNoOfAcceptedPhotos", DomainFieldType.Integer)]
        [Exportable]
        public int MaxNoOfAcceptedPhotos {
            get {
                return Math.Max(1, GetCustomPropertyValue<int>("MaxNoOfAcceptedPhotos", 0));
            }
            set { SetCustomPropertyValue("MaxNoOfAcceptedPhotos", value); }
        }

        [DomainField("S_Config_Products_MinNoOfAcceptedPhotos", DomainFieldType.Integer)]
        [Exportable]
        [NonPersistent]
        public int MinNoOfAcceptedPhotos {
            get {
                // Like the maximum, reads never go below 1; nothing here keeps the minimum under
                // the maximum.
                return Math.Max(1, GetCustomPropertyValue<int>("MinNoOfAcceptedPhotos", 0));
            }
            set { SetCustomPropertyValue("MinNoOfAcceptedPhotos", value); }
        }

        /// <summary>
        /// Scans every product and keeps the Pictureplix ones whose range includes the count. It
        /// returns the one with the smallest minimum, or null if none fits. With ranges 28–300 and
        /// 10–50, a count of 40 picks 10–50.
        /// </summary>
        public static PictureplixProduct GetPictureplixProductByNumberOfPhotos(Session session, int photos) {
            return
                 DomainHelper.GetAllProducts(session).OfType<PictureplixProduct>()
                    .Where(x => x.MinNoOfAcceptedPhotos <= photos && x.MaxNoOfAcceptedPhotos >= photos)
                    .OrderBy(x => x.MinNoOfAcceptedPhotos).FirstOrDefault();
        }

        #endregion

        #region Overrides

        public override bool SupportsSortPages {
            get { return false; }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // These defaults apply only to newly constructed objects, not to ones loaded from the
            // database.
            MinNoOfAcceptedPhotos = 28;
            MaxNoOfAcceptedPhotos = 300;
        }

        public override bool CanChangeCropOrientation() {
            return true;
        }

        public override string GetCustomFields() {
            return "MinNoOfAcceptedPhotos+MaxNoOfAcceptedPhotos";
        }

        public override Size GetDefaultCropSize(Size originalSize) {
            return originalSize;
        }

        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context) {
            return new Range<int>(MinNoOfAcceptedPhotos, MaxNoOfAcceptedPhotos);
        }

        /// <summary>
        /// The Pictureplix product whose photo range holds that number, when this one's does not.
        /// </summary>
        public override Product SuggestProductByNumberOfSelectedPhotos(int numberOfPhotos) {
            // Returns null when this product already fits, so a non-null result means switching
            // products; the lookup itself also returns null when no product fits.
            if (numberOfPhotos >= MinNoOfAcceptedPhotos && numberOfPhotos <= MaxNoOfAcceptedPhotos)
                return null;
            return GetPictureplixProductByNumberOfPhotos(Session, numberOfPhotos);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine() {
            return new Range<int>(MinNoOfAcceptedPhotos, MaxNoOfAcceptedPhotos);
        }

        #endregion

        protected override void AddValidationErrors(Action<string> add) {
            base.AddValidationErrors(add);
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root) {
            return base.GetDefaultAutoCategory(root);
        }

        protected override string GetDefaultIconName() {
            return "PhotoCollection.png";
        }
    }
}
