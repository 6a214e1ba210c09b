/*
 * Persisted category of graphic elements that belongs to one business category and owns its
 * elements through an aggregated association. Its GraphicType decides which repository directory
 * the elements' files are looked up in. IsDefault marks the category that
 * GraphicBusinessCategory.GetDefaultCategory searches for or creates.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using DevExpress.Xpo;

    public class GraphicCategory : DomainObject {

        public GraphicCategory(Session session)
            : base(session) {
        }

        /// <summary>
        /// This is the other end of GraphicBusinessCategory.Categories.
        /// </summary>
        [Association]
        public GraphicBusinessCategory BusinessCategory {
            get { return GetPropertyValue<GraphicBusinessCategory>("BusinessCategory"); }
            set { SetPropertyValue<GraphicBusinessCategory>("BusinessCategory", value); }
        }

        [Association, Aggregated]
        public XPCollection<GraphicElement> Elements {
            get { return GetCollection<GraphicElement>("Elements"); }
        }

        /// <summary>
        /// GraphicElement.GetDirectory reads this value from an element's category to pick its
        /// directory.
        /// </summary>
        public GraphicType GraphicType {
            get { return GetPropertyValue<GraphicType>("GraphicType"); }
            set { SetPropertyValue<GraphicType>("GraphicType", value); }
        }

        public bool IsDefault {
            get { return GetPropertyValue<bool>("IsDefault"); }
            set { SetPropertyValue<bool>("IsDefault", value); }
        }

        public string Name {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        public bool Visible {
            get { return GetPropertyValue<bool>("Visible"); }
            set { SetPropertyValue<bool>("Visible", value); }
        }

        /// <summary>
        /// Only new categories get Visible set to true here; stored ones keep their saved flag.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            Visible = true;
        }

    }

}
