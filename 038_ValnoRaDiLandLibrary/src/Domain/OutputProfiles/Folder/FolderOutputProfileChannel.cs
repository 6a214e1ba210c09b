/*
 * Describes one print size of the folder profile: a height and width range in millimetres, plus
 * glossy, matte and luster flags stored as custom properties. Each constructor sets either a fixed
 * size (the minimum equals the maximum) or separate ranges with a variable flag. GetPaperTypes
 * turns the set flags into a list and falls back to the base class when no flag is set.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder
{
    using System;
    using System.Collections.Generic;
    using global::DevExpress.Xpo;
    using global::ValnoRa.Base;
    using global::ValnoRa.ZenmeNix.Flexy.Calendars;


    /// <summary>
    /// This class is a folder output profile channel for DiLand.
    /// 
    /// Properties:
    /// - Heights and widths in mm that can be printed
    /// - The paper types (glossy, matte, luster) that are supported
    /// 
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class FolderOutputProfileChannel : OutputProfileChannel
    {
        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
        public bool SupportsGlossy
        {
            // The flag is read from a custom property and is false until it is set.
            get { return this.GetCustomPropertyValue<bool>("SupportsGlossy", false); }
            set { this.SetCustomPropertyValue("SupportsGlossy", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsLuster", DomainFieldType.Boolean)]
        public bool SupportsLuster
        {
            get { return this.GetCustomPropertyValue<bool>("SupportsLuster", false); }
            set { this.SetCustomPropertyValue("SupportsLuster", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
        public bool SupportsMatte
        {
            get { return this.GetCustomPropertyValue<bool>("SupportsMatte", false); }
            set { this.SetCustomPropertyValue("SupportsMatte", value); }
        }

        public FolderOutputProfileChannel(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// This is a fixed-size channel: the minimum and maximum are equal in each dimension, and
        /// the height comes first.
        /// </summary>
        public FolderOutputProfileChannel(Session session, double heightInMm, double widthInMm)
            : base(session)
        {
            this.IsVariable = false;
            this.MinHeightInMm = heightInMm;
            this.MaxHeightInMm = heightInMm;
            this.MinWidthInMm = widthInMm;
            this.MaxWidthInMm = widthInMm;
        }

        /// <summary>
        /// The values are stored exactly as given, so the caller must pass each minimum no larger
        /// than its maximum.
        /// </summary>
        public FolderOutputProfileChannel(Session session, bool isVariable, double minHeightInMm, double maxHeightInMm,
            double minWidthInMm, double maxWidthInMm)
            : base(session)
        {
            this.IsVariable = isVariable;
            this.MinHeightInMm = minHeightInMm;
            this.MaxHeightInMm = maxHeightInMm;
            this.MinWidthInMm = minWidthInMm;
            this.MaxWidthInMm = maxWidthInMm;
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New channels start with every paper type off, so GetPaperTypes falls back to the
            // base class until a flag is enabled.
            this.SupportsGlossy = false;
            this.SupportsMatte = false;
            this.SupportsLuster = false;
        }

        public override string GetCustomFields()
        {
            return "SupportsGlossy+SupportsMatte+SupportsLuster";
        }

        public override ICollection<PaperType> GetPaperTypes()
        {
            // Types are added in a fixed order: glossy, matte, then luster. For example, matte and
            // luster set gives [Matte, Luster].
            var list = new List<PaperType>();
            if (this.SupportsGlossy)
            {
                list.Add(PaperType.Glossy);
            }
            if (this.SupportsMatte)
            {
                list.Add(PaperType.Matte);
            }
            if (this.SupportsLuster)
            {
                list.Add(PaperType.Luster);
            }
            // When no flag is set, the base class list is returned instead of an empty one.
            if (list.Count == 0)
            {
                return base.GetPaperTypes();
            }
            return list;
        }
    }
}
