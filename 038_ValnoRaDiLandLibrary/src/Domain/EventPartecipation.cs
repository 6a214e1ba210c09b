using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A photographer's part in an event; acquisitions and photos tell whose they are through it.
    /// </summary>
    public class EventPartecipation : DomainObject
    {
        public EventPartecipation(Session session)
            : base(session)
        { }

        [Association, Aggregated]
        public XPCollection<EventPhotoAcquisition> Acquisitions
        {
            get { return GetCollection<EventPhotoAcquisition>("Acquisitions"); }
        }

        [Association]
        public Event Event
        {
            get { return GetPropertyValue<Event>("Event"); }
            set { SetPropertyValue("Event", value); }
        }

        [Association]
        public EventPhotographer Photographer
        {
            get { return GetPropertyValue<EventPhotographer>("Photographer"); }
            set { SetPropertyValue("Photographer", value); }
        }

        public string PhotographerName
        {
            get { return Photographer == null ? null : Photographer.Name; }
        }

        [Association]
        public XPCollection<EventPhoto> Photos
        {
            get { return GetCollection<EventPhoto>("Photos"); }
        }

        [Association("EventPhotoSearchSchemaPartecipations", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPhotoSearchSchema> PhotoSearchSchemas
        {
            get { return GetCollection<EventPhotoSearchSchema>("PhotoSearchSchemas"); }
        }
    }
}
