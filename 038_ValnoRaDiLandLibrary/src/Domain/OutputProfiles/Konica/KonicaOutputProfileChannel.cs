/*
 * A Konica output channel that maps each paper type to a printer channel name, with glossy and
 * matte names and an orientation kept as custom properties. GetPaperTypes offers only the paper
 * types whose channel name is set, and validation requires at least one of them.
 * GetChannelByPaperType turns a chosen paper type back into its channel name.
 */
using System;
using System.Collections.Generic;

using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Konica {

    [MapInheritance(MapInheritanceType.ParentTable)]
    public class KonicaOutputProfileChannel : OutputProfileChannel {

        public KonicaOutputProfileChannel(Session session) : base(session) { }
        /// <summary>
        /// Orientation is not set here and keeps whatever value the custom property store returns
        /// when nothing has been stored.
        /// </summary>
        public KonicaOutputProfileChannel(Session session, string glossyChannel, string matteChannel, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm) : base(session) {
            GlossyChannel = glossyChannel;
            MatteChannel = matteChannel;
            IsVariable = isVariable;
            MinHeightInMm = minHeightInMm;
            MaxHeightInMm = maxHeightInMm;
            MinWidthInMm = minWidthInMm;
            MaxWidthInMm = maxWidthInMm;
        }

        [Exportable, DomainField("S_Config_OutputProfileChannels_Noritsu_GlossyChannel", DomainFieldType.String), NonPersistent]
        public string GlossyChannel {
            get { return GetCustomPropertyValue<string>("GlossyChannel"); }
            set { SetCustomPropertyValue<string>("GlossyChannel", value); }
        }

        [Exportable, DomainField("S_Config_OutputProfileChannels_Noritsu_MatteChannel", DomainFieldType.String), NonPersistent]
        public string MatteChannel {
            get { return GetCustomPropertyValue<string>("MatteChannel"); }
            set { SetCustomPropertyValue<string>("MatteChannel", value); }
        }

        [Exportable, DomainField("S_Config_OutputProfileChannels_Orientation", DomainFieldType.ProductOrientation), NonPersistent]
        public ProductOrientation Orientation {
            get { return GetCustomPropertyValue<ProductOrientation>("Orientation"); }
            set { SetCustomPropertyValue<ProductOrientation>("Orientation", value); }
        }

        /// <summary>
        /// Returns the stored name as it is, which can be null or empty for a paper type whose
        /// channel was never set.
        /// </summary>
        public string GetChannelByPaperType(PaperType paperType) {
            switch (paperType) {
                case PaperType.Glossy:
                    return GlossyChannel;
                case PaperType.Matte:
                    return MatteChannel;
            }
            // Any paper type other than Glossy or Matte reaches this throw.
            throw new NotSupportedException("Formato carta non supportato");
        }

        /// <summary>
        /// The '+'-joined names are the same keys used by the custom property getters and setters
        /// above.
        /// </summary>
        public override string GetCustomFields() {
            return "GlossyChannel+MatteChannel+Orientation";
        }

        /// <summary>
        /// For example, with only MatteChannel set, the result is a single Matte entry; with
        /// neither set, the list is empty.
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes() {
            var result = new List<PaperType>();
            if (!String.IsNullOrEmpty(GlossyChannel)) {
                result.Add(PaperType.Glossy);
            }
            if (!String.IsNullOrEmpty(MatteChannel)) {
                result.Add(PaperType.Matte);
            }
            return result;
        }

        protected override void AddValidationErrors(Action<string> add) {
            base.AddValidationErrors(add);
            // An error is added only when both names are null or empty, so one channel is enough
            // to pass.
            if (String.IsNullOrEmpty(GlossyChannel) && String.IsNullOrEmpty(MatteChannel)) {
                add("S_Config_OutputProfileChannels_Errors_ChannelIsMandatory");
            }
        }

    }

}
