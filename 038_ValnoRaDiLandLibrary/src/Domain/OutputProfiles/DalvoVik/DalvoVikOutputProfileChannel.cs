/*
 * Describes a print channel for this output profile family, with a size range and two paper-finish
 * flags that are stored as custom properties instead of their own columns. The constructors set
 * the size bounds, and AfterConstruction clears both finish flags. GetPaperTypes then turns the
 * flags into the list of paper types the channel offers.
 */
using System.Collections.Generic;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DalvoVik
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    public class DalvoVikOutputProfileChannel : OutputProfileChannel
    {
        public DalvoVikOutputProfileChannel(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Fixed-size channel: both bounds take the given size, so 102 by 152 gives a min and max
        /// height of 102 and a min and max width of 152.
        /// </summary>
        public DalvoVikOutputProfileChannel(Session session,
                                             double heightInMm, double widthInMm) : base(session)
        {
            IsVariable = false;

            MinHeightInMm = heightInMm;
            MaxHeightInMm = heightInMm;

            MinWidthInMm = widthInMm;
            MaxWidthInMm = widthInMm;
        }

        public DalvoVikOutputProfileChannel(Session session,
                                             bool isVariable,
                                             double minHeightInMm, double maxHeightInMm,
                                             double minWidthInMm, double maxWidthInMm)
            : base(session)
        {
            IsVariable = isVariable;

            MinHeightInMm = minHeightInMm;
            MaxHeightInMm = maxHeightInMm;

            MinWidthInMm = minWidthInMm;
            MaxWidthInMm = maxWidthInMm;
        }

        /// <summary>
        /// XPO calls this only for newly created objects, so loaded channels keep their stored
        /// flags and new ones start with no finish selected.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            SupportsGlossy = false;
            SupportsMatte = false;
        }

        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsGlossy
        {
            // The key must match a name listed in GetCustomFields, and a missing value reads as
            // false.
            get { return GetCustomPropertyValue("SupportsGlossy", false); }
            set { SetCustomPropertyValue("SupportsGlossy", value); }
        }

        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool SupportsMatte
        {
            get { return GetCustomPropertyValue("SupportsMatte", false); }
            set { SetCustomPropertyValue("SupportsMatte", value); }
        }

        public override string GetCustomFields()
        {
            return "SupportsGlossy+SupportsMatte";
        }

        public override ICollection<PaperType> GetPaperTypes()
        {
            List<PaperType> paperTypes = new List<PaperType>();

            if (this.SupportsGlossy) paperTypes.Add(PaperType.Glossy);
            if (this.SupportsMatte) paperTypes.Add(PaperType.Matte);

            // With neither flag set, the channel does not narrow the choice and defers to the base
            // list.
            if (paperTypes.Count == 0) return base.GetPaperTypes();

            return paperTypes;
        }
    }
}
