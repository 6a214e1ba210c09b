/*
 * Serves as the base for presentation items that point at another orderable object. Visibility,
 * display name and button content all come from the object returned by the abstract
 * GetLinkedObject, which subclasses supply.
 */
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain {

        [DomainObject("S_Config_Links_SingularName", "Name", "Name")]
    public abstract class PresentationLink : PresentationItem {
        public PresentationLink(Session session) : base(session) { }

        public override bool ComputedVisible {
            // A link is visible only when both the link and its target are visible. A null target
            // throws here.
            get { return base.ComputedVisible && GetLinkedObject().ComputedVisible; }
        }
        public override string Header {
            get { 
                if(!string.IsNullOrEmpty(Name)) {
                    // A link named "Promo" pointing at an object named "Prints" shows as "Promo
                    // (Prints)", and with no name it shows just "Prints".
                    return Name + " (" + LinkedObjectName + ")";
                }
                return LinkedObjectName;
            }
        }

        [DomainField("S_Config_Links_SingularName", DomainFieldType.ReadOnlyString)]
        public string LinkedObjectName { get { return GetLinkedObject().Name; } }

        protected abstract OrderableObject GetLinkedObject();

        /// <summary>
        /// Name may be left empty, because Header then falls back to the linked object's name.
        /// </summary>
        protected override bool IsNameRequired {
            get { return false; }
        }

        public override ButtonContentContext GetButtonContentContext(string language, bool loadImages) {
            // Button content is taken entirely from the linked object, so a link renders like its
            // target.
            return GetLinkedObject().GetButtonContentContext(language, loadImages);
        }

        public override string GetFields() {
            return "LinkedObjectName,Visible+MinDate+MaxDate";
        }

        // Used during configuration export
        public override bool IsSameObjectComparedToNode(XElement node) {
            // Any time we need to clear all products, or categories, before export to trigger 'real' export (time consuming)
            return false;
        }
    }
}
