/*
 * Holds a saved photo search, also used as a slideshow definition, as a persistent XPO object.
 * GetCondition turns its option indexes, date bounds, count, group list, number text and linked
 * collections into a SearchPhotoCondition, and SearchPhotos runs that condition through
 * DomainHelper.SearchEventPhotos. Validation requires a code and a name, and the code must be
 * unique among the schemas visible in the session. The schema that Settings names as the default
 * slideshow schema is given the code "*" every time it is saved, and it cannot be deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Utils;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("Slideshow", "Code", "Code")]
    [Persistent("EventPhotoSearchSchema")]
    public class EventPhotoSearchSchema : DomainObject
    {
        #region Constructor

        public EventPhotoSearchSchema(Session session) : base(session)
        { }

        /// <summary>
        /// Builds a new schema that is not yet saved. Its code is "*", the same value OnSaving
        /// forces on the default schema. IsInitialized is set to true here, while AfterConstruction
        /// defaults it to false.
        /// </summary>
        static public EventPhotoSearchSchema GetDefaultSlideshowSchema(Session session)
        {
            return new EventPhotoSearchSchema(session) 
            {
                Code = "*",
                Name = "Default",

                IsActive = true,
                IsInitialized = true
            };
        }
        
        #endregion

        #region Public Properties

        public int MoreRecentPhotosCount
        {
            get { return GetPropertyValue<int>("MoreRecentPhotosCount"); }
            set { SetPropertyValue<int>("MoreRecentPhotosCount", value); }
        }

        public DateTime TakenTo
        {
            get { return GetPropertyValue<DateTime>("TakenTo"); }
            set { SetPropertyValue<DateTime>("TakenTo", value); }
        }

        public DateTime TakenFrom
        {
            get { return GetPropertyValue<DateTime>("TakenFrom"); }
            set { SetPropertyValue<DateTime>("TakenFrom", value); }
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Every problem is reported through add, one message per problem, after the base class has
        /// added its own messages.
        /// </summary>
        protected override void AddValidationErrors(Action<String> add)
        {
            base.AddValidationErrors(add);
            
            if (String.IsNullOrEmpty(Code))
            {
                add("Il codice è obbligatorio.");
            }
            if (String.IsNullOrEmpty(Name))
            {
                add("Il nome è obbligatorio.");
            }

            // InTransaction evaluation also sees objects that are created or changed in this
            // session but not yet committed. So two unsaved schemas with the same code report each
            // other.
            XPCollection<EventPhotoSearchSchema> schemas = new XPCollection<EventPhotoSearchSchema>(PersistentCriteriaEvaluationBehavior.InTransaction, Session, new BinaryOperator("Code", Code));
            foreach (EventPhotoSearchSchema schema in schemas)
            {
                // Uses reference comparison to skip the object being validated. Each other schema
                // with the same code adds its own message, so two duplicates produce the message
                // twice.
                if (schema != this)
                {
                    add("Esiste già uno slideshow con lo stesso codice.");
                }
            }
        }

        /// <summary>
        /// Returns the field names as one comma-separated string.
        /// </summary>
        public override string GetFields()
        {
            return "Code,Name,IsActive";
        }

        /// <summary>
        /// VisibleIndex 1 means GetCondition filters for visible photos (Visible = true) by
        /// default. IsInitialized starts false for schemas created this way.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            this.VisibleIndex = 1;
            this.IsActive = true;

            this.IsInitialized = false;
        }

        /// <summary>
        /// The code is reset before the base save runs. Any code typed for the default schema is
        /// therefore replaced by "*" when it is saved.
        /// </summary>
        protected override void OnSaving()
        {
            if (this == Settings.GetSettings(this.Session).DefaultSlideshowPhotoSearchSchema)
            {
                this.Code = "*";
            }

            base.OnSaving();
        }

        /// <summary>
        /// Builds a fresh condition on each call and copies the search result into a list. Each
        /// call queries again.
        /// </summary>
        public ICollection<EventPhoto> SearchPhotos()
        {
            SearchPhotoCondition condition = this.GetCondition();
            return DomainHelper.SearchEventPhotos(this.Session, condition, 0).ToList();
        }
        
        /// <summary>
        /// Blocks deletion only for the schema that Settings currently names as the default. Every
        /// other schema can be deleted.
        /// </summary>
        public override bool CanDelete()
        {
            if (this == Settings.GetSettings(this.Session).DefaultSlideshowPhotoSearchSchema)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Xpo Associations

        /// <summary>
        /// Many-to-many link whose intermediate table takes the association name. GetCondition
        /// copies the linked acquisitions into the condition. The other associations below follow
        /// the same pattern.
        /// </summary>
        [Association("EventPhotoSearchSchemaAcquisitions", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPhotoAcquisition> PhotoAcquisitions
        {
            get { return GetCollection<EventPhotoAcquisition>("PhotoAcquisitions"); }
        }

        #endregion
        
        #region Xpo Persistent Properties
       
        /// <summary>
        /// This and the other *Index options are read through ConvertOptionToNullableBoolean: 0
        /// means no filter, 1 means true, and any other value means false.
        /// </summary>
        public int CorrectedIndex
        {
            get { return GetPropertyValue<int>("CorrectedIndex"); }
            set { SetPropertyValue<int>("CorrectedIndex", value); }
        }

        public int ExaminedIndex
        {
            get { return GetPropertyValue<int>("ExaminedIndex"); }
            set { SetPropertyValue<int>("ExaminedIndex", value); }
        }

        /// <summary>
        /// Read as a comma-separated list, split without trimming. For example, "A, B" gives the
        /// groups "A" and " B".
        /// </summary>
        public string Group
        {
            get { return GetPropertyValue<string>("Group"); }
            set { SetPropertyValue<string>("Group", value); }
        }

        public int LastDays
        {
            get { return GetPropertyValue<int>("LastDays"); }
            set { SetPropertyValue<int>("LastDays", value); }
        }

        public int ModifiedPhotoOrientationIndex
        {
            get { return GetPropertyValue<int>("ModifiedPhotoOrientationIndex"); }
            set { SetPropertyValue<int>("ModifiedPhotoOrientationIndex", value); }
        }

        /// <summary>
        /// Computed and not stored. For example, Name "Default" with Code "*" gives "Default (*)".
        /// </summary>
        public string FullName
        {
            get { return this.Name + " (" + this.Code + ")"; }
        }

        [DomainField("Codice", DomainFieldType.String)]
        public string Code
        {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue<string>("Code", value); }
        }

        [DomainField("Attivo", DomainFieldType.Boolean)]
        public bool IsActive
        {
            get { return GetPropertyValue<bool>("IsActive"); }
            set { SetPropertyValue<bool>("IsActive", value); }
        }
        
        public bool IsInitialized
        {
            get { return GetPropertyValue<bool>("IsInitialized"); }
            set { SetPropertyValue<bool>("IsInitialized", value); }
        }
        
        [DomainField("Nome", DomainFieldType.String)]
        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        /// <summary>
        /// Converted into number ranges by StringUtils.ConvertStringToRanges inside GetCondition.
        /// </summary>
        public string Numbers
        {
            get { return GetPropertyValue<string>("Numbers"); }
            set { SetPropertyValue<string>("Numbers", value); }
        }

        public int OriginalPhotoOrientationIndex
        {
            get { return GetPropertyValue<int>("OriginalPhotoOrientationIndex"); }
            set { SetPropertyValue<int>("OriginalPhotoOrientationIndex", value); }
        }

        #endregion

        #region Xpo Associations

        [Association("EventPhotoSearchSchemaPartecipations", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventPartecipation> Partecipations
        {
            get { return GetCollection<EventPartecipation>("Partecipations"); }
        }

        [Association("EventPhotoSearchSchemaProductFrames", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<ProductFrame> Frames
        {
            get { return GetCollection<ProductFrame>("Frames"); }
        }

        [Association("EventPhotoSearchSchemaProducts", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<Product> Products
        {
            get { return GetCollection<Product>("Products"); }
        }

        [Association("EventPhotoSearchSchemaTags", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<EventTag> Tags
        {
            get { return GetCollection<EventTag>("Tags"); }
        }
        
        #endregion

        #region Public Properties

        public int VisibleIndex
        {
            get { return GetPropertyValue<int>("VisibleIndex"); }
            set { SetPropertyValue<int>("VisibleIndex", value); }
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// The event is always the current one from DomainHelper, not one stored on the schema. A
        /// date bound is used only when it is later than DomainHelper.NullDateTime; otherwise it is
        /// null, which leaves that side of the range open.
        /// </summary>
        public SearchPhotoCondition GetCondition()
        {
            SearchPhotoCondition condition = new SearchPhotoCondition()
            {
                Event = DomainHelper.GetCurrentEvent(this.Session),

                Visible = ConvertOptionToNullableBoolean(this.VisibleIndex),
                Examined = ConvertOptionToNullableBoolean(this.ExaminedIndex),
                Corrected = ConvertOptionToNullableBoolean(this.CorrectedIndex),
                IsOriginalPhotoHorizontal = ConvertOptionToNullableBoolean(this.OriginalPhotoOrientationIndex),
                IsModifiedPhotoHorizontal = ConvertOptionToNullableBoolean(this.ModifiedPhotoOrientationIndex),

                MoreRecentPhotosCount = this.MoreRecentPhotosCount,

                TakenFrom = (this.TakenFrom > DomainHelper.NullDateTime ? this.TakenFrom : (DateTime?)null),
                TakenTo = (this.TakenTo > DomainHelper.NullDateTime ? TakenTo : (DateTime?)null),
            };

            // When Group is empty or null, no group filter is added.
            if (!String.IsNullOrEmpty(this.Group))
            {
                condition.Groups.AddRange(this.Group.Split(','));
            }

            // Numbers is passed even when it is null or empty.
            condition.NumberRanges.AddRange(StringUtils.ConvertStringToRanges(Numbers));

            condition.PhotoAcquisitions.AddRange(this.PhotoAcquisitions);
            condition.Partecipations.AddRange(this.Partecipations);
            condition.Tags.AddRange(this.Tags);
            condition.Products.AddRange(this.Products);
            condition.Frames.AddRange(Frames);

            // A stored count of 0 means 8000. For example, 0 becomes 8000, while 50 stays 50.
            if (condition.MoreRecentPhotosCount == 0)
            {
                condition.MoreRecentPhotosCount = 8000;
            }

            return condition;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Maps 0 to null, 1 to true, and every other value, including 2 or a negative number, to
        /// false.
        /// </summary>
        private bool? ConvertOptionToNullableBoolean(int option)
        {
            switch (option)
            {
                case 0: return null;
                case 1: return true;
                default: return false;
            }
        }
        
        #endregion
    }
}
