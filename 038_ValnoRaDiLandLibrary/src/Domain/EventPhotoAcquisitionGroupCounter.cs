/*
 * Stores a running LastNumber counter as an XPO object in table
 * EventPhotoAcquisitionGroupCounter2, tied to an event through an association and to an indexed
 * Group string, so a counter row can be looked up by event and group.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
    [Persistent("EventPhotoAcquisitionGroupCounter2")]
    public class EventPhotoAcquisitionGroupCounter : DomainObject {
        public EventPhotoAcquisitionGroupCounter(Session session) : base(session) { }

        [Association]
        public Event Event {
            get { return GetPropertyValue<Event>("Event"); }
            set { SetPropertyValue<Event>("Event", value); }
        }

        [Indexed]
        public string Group {
            get { return GetPropertyValue<string>("Group"); }
            set { SetPropertyValue<string>("Group", value); }
        }

        /// <summary>
        /// A new counter row starts at the int default of zero until a value is set and saved.
        /// </summary>
        public int LastNumber {
            get { return GetPropertyValue<int>("LastNumber"); }
            set { SetPropertyValue<int>("LastNumber", value); }
        }
    }
}
