using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// One import of photos into an event (a card, a folder, a photographer's batch): its photos'
    /// originals and worked copies are kept in a sub-folder of the event's folders.
    /// </summary>
    public class EventPhotoAcquisition : DomainObject
    {
        public EventPhotoAcquisition(Session session)
            : base(session)
        { }

        public string DirectoryName
        {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue("DirectoryName", value); }
        }

        [Association]
        public Event Event
        {
            get { return GetPropertyValue<Event>("Event"); }
            set { SetPropertyValue("Event", value); }
        }

        public string Group
        {
            get { return GetPropertyValue<string>("Group"); }
            set { SetPropertyValue("Group", value); }
        }

        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue("Name", value); }
        }

        public DirectoryInfoEx OriginalImagesDirectory
        {
            get { return Event.AllOriginalImagesDirectory.GetChildDirectory(DirectoryName); }
        }

        [Association]
        public EventPartecipation Partecipation
        {
            get { return GetPropertyValue<EventPartecipation>("Partecipation"); }
            set { SetPropertyValue("Partecipation", value); }
        }

        [Association, Aggregated]
        public XPCollection<EventPhoto> Photos
        {
            get { return GetCollection<EventPhoto>("Photos"); }
        }

        [Association("EventPhotoSearchSchemaAcquisitions", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPhotoSearchSchema> PhotoSearchSchemas
        {
            get { return GetCollection<EventPhotoSearchSchema>("PhotoSearchSchemas"); }
        }

        public DirectoryInfoEx WorkingImagesDirectory
        {
            get { return Event.AllWorkingImagesDirectory.GetChildDirectory(DirectoryName); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            DirectoryName = PathUtils.CreateDirectoryName();
        }
    }
}
