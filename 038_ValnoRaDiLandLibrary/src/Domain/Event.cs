using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// An event whose photos are taken on site (acquisitions) and offered at the kiosk: its files
    /// live in a folder of the events directory (or of the settings' external one).
    /// </summary>
    public class Event : PresentationItem, IOrderableEvent
    {
        public Event(Session session)
            : base(session)
        { }

        /// <summary>
        /// The originals of every acquisition, one sub-folder each.
        /// </summary>
        public DirectoryInfoEx AllOriginalImagesDirectory
        {
            get { return Directory.GetChildDirectory("O"); }
        }

        /// <summary>
        /// The worked copies of every acquisition, one sub-folder each.
        /// </summary>
        public DirectoryInfoEx AllWorkingImagesDirectory
        {
            get { return Directory.GetChildDirectory("W"); }
        }

        [Association, Aggregated]
        public XPCollection<EventDailyRegistration> DailyRegistrations
        {
            get { return GetCollection<EventDailyRegistration>("DailyRegistrations"); }
        }

        [Exportable]
        public string DefaultCropForHorizontalPhotos
        {
            get { return GetPropertyValue<string>("DefaultCropForHorizontalPhotos"); }
            set { SetPropertyValue("DefaultCropForHorizontalPhotos", value); }
        }

        [Exportable]
        public string DefaultCropForVerticalPhotos
        {
            get { return GetPropertyValue<string>("DefaultCropForVerticalPhotos"); }
            set { SetPropertyValue("DefaultCropForVerticalPhotos", value); }
        }

        public ProductFrame DefaultFrameForHorizontalPhotos
        {
            get { return GetPropertyValue<ProductFrame>("DefaultFrameForHorizontalPhotos"); }
            set { SetPropertyValue("DefaultFrameForHorizontalPhotos", value); }
        }

        public ProductFrame DefaultFrameForVerticalPhotos
        {
            get { return GetPropertyValue<ProductFrame>("DefaultFrameForVerticalPhotos"); }
            set { SetPropertyValue("DefaultFrameForVerticalPhotos", value); }
        }

        public Product DefaultProductForHorizontalPhotos
        {
            get { return GetPropertyValue<Product>("DefaultProductForHorizontalPhotos"); }
            set { SetPropertyValue("DefaultProductForHorizontalPhotos", value); }
        }

        public Product DefaultProductForVerticalPhotos
        {
            get { return GetPropertyValue<Product>("DefaultProductForVerticalPhotos"); }
            set { SetPropertyValue("DefaultProductForVerticalPhotos", value); }
        }

        /// <summary>
        /// The event's folder: under the settings' external events directory when one is set,
        /// else under the repository's.
        /// </summary>
        public DirectoryInfoEx Directory
        {
            get
            {
                string external = Settings.GetSettings(Session).DefaultExternalEventsDirectory;
                var root = external.HasContent() ? new DirectoryInfoEx(external, true) : DiLandRepository.Current.EventsDirectory;
                return root.GetChildDirectory(DirectoryName);
            }
        }

        public string DirectoryName
        {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue("DirectoryName", value); }
        }

        /// <summary>
        /// Acquisitions of the event's photos are numbered per group, asked before the import.
        /// </summary>
        public bool SupportsGroups
        {
            get { return GetCustomPropertyValue("SupportsGroups", false); }
            set { SetCustomPropertyValue("SupportsGroups", value); }
        }

        /// <summary>
        /// Each acquisition of the event's photos is given a name, asked before the import.
        /// </summary>
        public bool RequiresPhotoAcquisitionName
        {
            get { return GetCustomPropertyValue("RequiresPhotoAcquisitionName", false); }
            set { SetCustomPropertyValue("RequiresPhotoAcquisitionName", value); }
        }

        /// <summary>
        /// The products and frames of the event's photos can be changed at each acquisition.
        /// </summary>
        public bool CanChangeDefaultProductsAndFramesDuringPhotoAcquisitions
        {
            get { return GetCustomPropertyValue("CanChangeDefaultProductsAndFramesDuringPhotoAcquisitions", false); }
            set { SetCustomPropertyValue("CanChangeDefaultProductsAndFramesDuringPhotoAcquisitions", value); }
        }

        /// <summary>
        /// The event's photos are imported per photographer, asked before the import.
        /// </summary>
        public bool SupportsEventPhotographers
        {
            get { return GetCustomPropertyValue("SupportsEventPhotographers", false); }
            set { SetCustomPropertyValue("SupportsEventPhotographers", value); }
        }

        /// <summary>
        /// The event's photos can be tagged at the import.
        /// </summary>
        public bool SupportsEventTags
        {
            get { return GetCustomPropertyValue("SupportsEventTags", false); }
            set { SetCustomPropertyValue("SupportsEventTags", value); }
        }

        [Association, Aggregated]
        public XPCollection<EventPhotoAcquisitionGroupCounter> GroupCounters
        {
            get { return GetCollection<EventPhotoAcquisitionGroupCounter>("GroupCounters"); }
        }

        [Association, Aggregated]
        public XPCollection<EventPartecipation> Partecipations
        {
            get { return GetCollection<EventPartecipation>("Partecipations"); }
        }

        [Association, Aggregated]
        public XPCollection<EventPhotoAcquisition> PhotoAcquisitions
        {
            get { return GetCollection<EventPhotoAcquisition>("PhotoAcquisitions"); }
        }

        /// <summary>
        /// The prepared copies the kiosks show, one sub-folder per acquisition.
        /// </summary>
        public DirectoryInfoEx PublicDirectory
        {
            get { return Directory.GetChildDirectory("P"); }
        }

        [Association, Aggregated]
        public XPCollection<EventTagFamily> TagFamilies
        {
            get { return GetCollection<EventTagFamily>("TagFamilies"); }
        }

        public PresentationCategory FramePresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("FramePresentationCategory"); }
            set { SetPropertyValue("FramePresentationCategory", value); }
        }

        /// <summary>
        /// The family of the lowest level; one is made when the event has none.
        /// </summary>
        public EventTagFamily GetDefaultTagFamily()
        {
            var family = TagFamilies.OrderBy(x => x.Level).FirstOrDefault();
            if (family == null)
            {
                family = new EventTagFamily(Session);
                TagFamilies.Add(family);
            }
            return family;
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            DirectoryName = PathUtils.CreateDirectoryName();
        }

        /// <summary>
        /// The event as its published file lists it, with the given photos and the visible tags.
        /// </summary>
        public EventInfo GetExportableObject(ICollection<EventPhoto> photos)
        {
            var result = new EventInfo { Name = Name, DirectoryName = DirectoryName };
            foreach (EventPhoto photo in photos)
            {
                EventPhotoInfo info = photo.GetExportableObject();
                if (info != null)
                {
                    result.Photos.Add(info);
                }
            }
            foreach (EventTagFamily family in TagFamilies.Where(x => x.Visible).OrderBy(x => x.Level))
            {
                var category = new EventTagCategoryInfo { Name = family.Name };
                foreach (EventTag tag in family.GetAllTags())
                {
                    EventTagInfo tagInfo = tag.GetExportableObject();
                    if (tagInfo != null)
                    {
                        category.Tags.Add(tagInfo);
                    }
                }
                result.Category.Categories.Add(category);
            }
            return result;
        }

        public ICollection<OrderableEventPhoto> GetSlideshowPhotos()
        {
            var schema = DomainHelper.GetSlideshowByCodeOrDefault(Session, null);
            if (schema == null)
            {
                return new List<OrderableEventPhoto>();
            }
            return schema.SearchPhotos().Select(x => (OrderableEventPhoto)new LocalOrderableEventPhoto(x)).ToList();
        }

        public ICollection<IOrderableEventTag> GetTags()
        {
            return TagFamilies.Where(x => x.Visible).SelectMany(x => x.GetAllTags()).Where(x => x.Visible).Cast<IOrderableEventTag>().ToList();
        }
    }
}
