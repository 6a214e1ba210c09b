/*
 * Models a presentation tag tied to photos, acquisition schemas and search schemas through
 * many-to-many tables named after each association. GetExportableObject turns a visible tag into
 * an EventTagInfo holding the Oids of its visible photos. The explicit IOrderableEventTag members
 * give the ordering side the tag's icon image and its visible photos wrapped as
 * LocalOrderableEventPhoto.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Serialization;

namespace ValnoRa.DiLand.Library.Domain {
    [DomainObject("Tag", "Name", "Name")]
    [Persistent("EventTag2")]
    public class EventTag : PresentationItem, IOrderableEventTag {
        public EventTag(Session session) : base(session) { }

        [Association("EventPhotoAcquisitionSchemaTags2", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPhotoAcquisitionSchema> PhotoAcquisitionSchemas {
            get { return GetCollection<EventPhotoAcquisitionSchema>("PhotoAcquisitionSchemas"); }
        }

        [Association("EventPhotoSearchSchemaTags", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPhotoSearchSchema> PhotoSearchSchemas {
            get { return GetCollection<EventPhotoSearchSchema>("PhotoSearchSchemas"); }
        }

        [Association("EventPhotoTags2", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPhoto> Photos {
            get { return GetCollection<EventPhoto>("Photos"); }
        }

        /// <summary>
        /// Marked NonPersistent, so XPO keeps this flag only in memory and it is lost when the
        /// object is loaded again.
        /// </summary>
        [NonPersistent]
        public bool Slideshow {
            get { return GetPropertyValue<bool>("Slideshow"); }
            set { SetPropertyValue<bool>("Slideshow", value); }
        }

        /// <summary>
        /// Always an empty string for a tag of this type.
        /// </summary>
        public string TagFamilyName {
            get { return string.Empty; }
        }

        #region IOrderableEventTag Members
        ImageSource IOrderableEventTag.Icon {
            get {
                // A null or empty Icon key yields null without asking the repository for an image.
                if(!string.IsNullOrEmpty(Icon)) {
                    return DiLandRepository.Current.GetImage(Icon);
                }
                return null;
            }
        }
        #endregion

        public EventTagInfo GetExportableObject() {
            // A hidden tag is not exported at all.
            if(!this.Visible) { return null; }

            var eti = new EventTagInfo { 
                Name = this.Name, 
            };

            // Only visible photos contribute their Oid, so a tag with three photos, one of them
            // hidden, exports two ids.
            foreach(var ep in this.Photos) {
                if(!ep.Visible) {continue;}
                eti.PhotoIds.Add(ep.Oid);
            }

            // A tag with no visible photos also returns null, so callers get null both for hidden
            // tags and for tags with nothing to show.
            if(eti.PhotoIds.Count > 0) { return eti; }
            return null;
        }

        public override string GetFields() {
            return "Name,Visible,Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
        }

        #region IOrderableEventTag Members

        ICollection<OrderableEventPhoto> IOrderableEventTag.GetPhotos() {
            var result = new List<OrderableEventPhoto>();

            // Reload makes the collection fetch its contents again before filtering, so photos
            // associated since it was first loaded are included.
            Photos.Reload();
            foreach(var photo in Photos.Where(p => p.Visible)) {
                result.Add(new LocalOrderableEventPhoto(photo));
            }

            return result;
        }
        #endregion
    }
}
