/*
 * Abstract persisted base for order-line images backed by an event photo; XPO maps it to its own
 * table, and subclasses supply the image files.
 */
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    [Persistent("EventPhotoOrderLineImage2")]
    public abstract class EventPhotoOrderLineImage : OrderLineImage
    {
        public EventPhotoOrderLineImage(Session session)
            : base(session)
        {
        }

		[Association, Persistent("EventPhoto2")]
		public EventPhoto EventPhoto
		{
			get { return this.GetPropertyValue<EventPhoto>("EventPhoto"); }
			set { this.SetPropertyValue("EventPhoto", value); }
		}

        public override string Name
        {
            get
            {
                // Both names come from the linked photo, so a null EventPhoto throws here and in
                // OriginalName, which delegates to Name.
                return this.EventPhoto.OutputDisplayedName;
            }
        }

        public override string OriginalName
        {
            get
            {
                return this.Name;
            }
        }
    }
}
