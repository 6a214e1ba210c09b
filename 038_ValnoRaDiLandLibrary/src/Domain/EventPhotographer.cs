/*
 * Defines a photographer as an orderable XPO object whose first save also links it to the current
 * event through a new EventPartecipation. GetFields returns the field list used to edit it.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
        [DomainObject("S_Config_EventPhotographer_SingularName", "Name", "Name")]
    [Persistent("EventPhotographer2")]
    public class EventPhotographer : OrderableObject {
        public EventPhotographer(Session session) : base(session) { }

        [Association]
        public XPCollection<EventPartecipation> Partecipations {
            get { return GetCollection<EventPartecipation>("Partecipations"); }
        }

        protected override void OnSaving() {
            base.OnSaving();
            // IsNewObject is true only before the object is first committed, so the participation
            // is added on the first save alone and later saves leave the event's participations as
            // they are.
            if(Session.IsNewObject(this)) {
                var ev = DomainHelper.GetCurrentEvent(Session);
                // The participation is created in the photographer's own session, so it is
                // committed together with the photographer.
                ev.Partecipations.Add(new EventPartecipation(Session) { Photographer = this });
            }
        }

        public override string GetFields() {
            return "Name,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
        }
    }
}
