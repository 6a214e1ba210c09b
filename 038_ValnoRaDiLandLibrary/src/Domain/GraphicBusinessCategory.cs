/*
 * Persisted grouping that owns a set of graphic categories and can create a default category per
 * graphic type on demand. Its categories sit in an Aggregated association, so XPO treats them as
 * owned by this object. New instances start visible.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using System.Linq;

    using DevExpress.Xpo;

    public class GraphicBusinessCategory : DomainObject {

        public GraphicBusinessCategory(Session session)
            : base(session) {
        }

        [Aggregated, Association]
        public XPCollection<GraphicCategory> Categories {
            get { return GetCollection<GraphicCategory>("Categories"); }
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
        /// AfterConstruction runs only for newly created objects, so loaded records keep their
        /// stored Visible value.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            Visible = true;
        }

        public GraphicCategory GetDefaultCategory(GraphicType graphicType) {
            // SingleOrDefault throws if two default categories of the same type are in the
            // collection, so at most one default per GraphicType must exist.
            GraphicCategory category = Categories.SingleOrDefault(c => c.IsDefault && c.GraphicType == graphicType);
            if(category == null) {
                category = new GraphicCategory(Session) {
                    Name = "Default",
                    IsDefault = true,
                    GraphicType = graphicType
                };
                // Adding to the association collection sets the category's BusinessCategory to
                // this object, so the next call for the same type finds it instead of creating a
                // second default.
                Categories.Add(category);
            }
            return category;
        }

    }

}
