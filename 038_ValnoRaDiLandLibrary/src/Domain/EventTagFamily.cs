/*
 * Groups event tags into a named, levelled family owned by an event. The family's tags are kept as
 * children of a PresentationCategory that is created together with the family, and GetAllTags
 * reads those children by type and sorts them by name.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Serialization;

namespace ValnoRa.DiLand.Library.Domain {
    [Persistent("EventTagFamily2")]
    public class EventTagFamily : DomainObject {
        public EventTagFamily(Session session)
            : base(session) {
        }

        [Association]
        public Event Event {
            get { return GetPropertyValue<Event>("Event"); }
            set { SetPropertyValue<Event>("Event", value); }
        }

        public int Level {
            get { return GetPropertyValue<int>("Level"); }
            set { SetPropertyValue<int>("Level", value); }
        }

        public string Name {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        public PresentationCategory TagPresentationCategory {
            get { return GetPropertyValue<PresentationCategory>("TagPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("TagPresentationCategory", value); }
        }

        public bool Visible {
            get { return GetPropertyValue<bool>("Visible"); }
            set { SetPropertyValue<bool>("Visible", value); }
        }

        public override void AfterConstruction() {
            base.AfterConstruction();
            
            // Each new family gets its own category in the same session. AfterConstruction runs
            // only when an object is first created, not when XPO loads an existing row.
            this.TagPresentationCategory = new PresentationCategory(Session);

            // New families start visible.
            this.Visible = true;
        }

        public IEnumerable<EventTag> GetAllTags(bool reload = false) {
            // The reload flag is passed straight to the category's child lookup, and the ordering
            // by Name runs only when the caller enumerates the result.
            return TagPresentationCategory.GetAllChildrenByType<EventTag>(reload).OrderBy(x => x.Name);
        }

        public EventTagFamilyInfo GetExportableObject() {
            if (!this.Visible) { return null; }

            return null;
        }
    }
}
