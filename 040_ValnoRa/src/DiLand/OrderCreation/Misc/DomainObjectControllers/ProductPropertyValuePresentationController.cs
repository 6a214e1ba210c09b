/*
 * Lets a caller add ProductPropertyValue items: it reports that adding is supported, creates each
 * new item in the XPO session it is given, and offers the category passed to the constructor as
 * the default for any session.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers {
    using ValnoRa.DiLand.Library.Domain;
    using Misc.PresentationControllers;
    using DevExpress.Xpo;


    public class ProductPropertyValuePresentationController : PresentationController {

        private readonly PresentationCategory category;

        public ProductPropertyValuePresentationController(PresentationCategory category) {
            this.category = category;
        }

        public override bool SupportsAddItem {
            get {
                return true;
            }
        }

        /// <summary>
        /// The item is bound to the caller's session, so it is saved with that session's other
        /// changes.
        /// </summary>
        public override PresentationItem CreateItem(Session session) {
            return new ProductPropertyValue(session);
        }

        public override PresentationCategory GetDefaultCategory(Session session) {
            return category;
        }
    }
}
