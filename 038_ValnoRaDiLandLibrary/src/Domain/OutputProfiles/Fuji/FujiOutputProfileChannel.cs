/*
 * Fuji channel that stores one Fuji size name per paper type, glossy and matte, in custom
 * properties. FujiProcessOrderEnvelopeJob asks it for the name matching an order line's paper type
 * and writes it as SizeName. The paper types it reports and its validation both depend on which of
 * the two names are set.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Fuji {
    using System;
    using System.Collections.Generic;

    using DevExpress.Xpo;

    [MapInheritance(MapInheritanceType.ParentTable)]
    public class FujiOutputProfileChannel : OutputProfileChannel {

        public FujiOutputProfileChannel(Session session)
            : base(session) {
        }

        [NonPersistent, Exportable]
        [DomainField("S_Config_OutputProfileChannels_Fuji_GlossyChannel", DomainFieldType.String)]
        public string GlossyChannel {
            get { return GetCustomPropertyValue<string>("GlossyChannel", null); }
            set { SetCustomPropertyValue<string>("GlossyChannel", value); }
        }

        [NonPersistent, Exportable]
        [DomainField("S_Config_OutputProfileChannels_Fuji_MatteChannel", DomainFieldType.String)]
        public string MatteChannel {
            get { return GetCustomPropertyValue<string>("MatteChannel", null); }
            set { SetCustomPropertyValue<string>("MatteChannel", value); }
        }

        /// <summary>
        /// Returns the stored value as is, even if null or empty, and only Glossy and Matte are
        /// mapped.
        /// </summary>
        public string GetChannelByPaperType(PaperType paperType) {
            switch(paperType) {
                case PaperType.Glossy: return GlossyChannel;
                case PaperType.Matte: return MatteChannel;
            }
            // Any other paper type ends here with a NotSupportedException.
            throw new NotSupportedException("Formato carta non supportato");
        }

        public override string GetCustomFields() {
            return "GlossyChannel+MatteChannel";
        }

        /// <summary>
        /// The list is ordered glossy then matte. With neither name set it is empty, the case that
        /// AddValidationErrors reports.
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes() {
            List<PaperType> paperTypes = new List<PaperType>();
            if(!String.IsNullOrEmpty(GlossyChannel)) paperTypes.Add(PaperType.Glossy);
            if(!String.IsNullOrEmpty(MatteChannel)) paperTypes.Add(PaperType.Matte);
            return paperTypes;
        }

        protected override void AddValidationErrors(Action<string> add) {
            base.AddValidationErrors(add);
            // The channel is valid when at least one of the two names is set.
            if(String.IsNullOrEmpty(GlossyChannel) && String.IsNullOrEmpty(MatteChannel)) add("S_Config_OutputProfileChannels_Errors_ChannelIsMandatory");
        }
    }

}
