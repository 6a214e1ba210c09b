using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The tags an acquisition's photos get when they are imported.
    /// </summary>
    public class EventPhotoAcquisitionSchema : DomainObject
    {
        public EventPhotoAcquisitionSchema(Session session)
            : base(session)
        { }

        [Association("EventPhotoAcquisitionSchemaTags2", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventTag> Tags
        {
            get { return GetCollection<EventTag>("Tags"); }
        }
    }
}
