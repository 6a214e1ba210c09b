using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLandStudioV1
{
    /// <summary>
    /// Canale di output del profilo DiLand Studio 1.6.x
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DiLandStudioV1OutputProfileChannel : OutputProfileChannel
    {
        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="DiLandStudioV1OutputProfileChannel"/>.
        /// </summary>
        /// <param name="session">Sessione XPO.</param>
        public DiLandStudioV1OutputProfileChannel(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Ottiene o imposta il codice dati della carta glossy.
        /// </summary>
        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_Noritsu_GlossyChannel", DomainFieldType.String)]
        public string GlossyChannel
        {
            get { return this.GetCustomPropertyValue<string>("GlossyChannel", null); }
            set
            {
                SetCustomPropertyValue<string>("GlossyChannel", value);
            }
        }

        /// <summary>
        /// Ottiene o imposta il codice dati della carta matte.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_Noritsu_MatteChannel", DomainFieldType.String)]
        [NonPersistent]
        public string MatteChannel
        {
            get { return this.GetCustomPropertyValue<string>("MatteChannel", null); }
            set
            {
                SetCustomPropertyValue<string>("MatteChannel", value);
            }
        }

        /// <summary>
        /// Ottiene il codice del canale a partire dal tipo carta.
        /// </summary>
        /// <param name="paperType">Tipo carta.</param>
        /// <returns></returns>
        public string GetChannelByPaperType(PaperType paperType)
        {
            switch (paperType)
            {
                case PaperType.Glossy:
                    return this.GlossyChannel;

                case PaperType.Matte:
                    return this.MatteChannel;

                default:
                    // Paper types other than glossy and matte have no code on this channel.
                    throw new System.NotSupportedException("Formato carta non supportato");
            }
        }

        public override string GetCustomFields()
        {
            return "GlossyChannel+MatteChannel";
        }

        /// <summary>
        /// Only paper types that have a non-empty code are offered, so a channel with only a glossy
        /// code lists just Glossy.
        /// </summary>
        public override ICollection<PaperType> GetPaperTypes()
        {
            var result = new List<PaperType>();
            if (!string.IsNullOrEmpty(this.GlossyChannel))
            {
                result.Add(PaperType.Glossy);
            }
            if (!string.IsNullOrEmpty(this.MatteChannel))
            {
                result.Add(PaperType.Matte);
            }
            return result;
        }

        /// <summary>
        /// A channel is valid when at least one of the two paper codes is set; both empty adds the
        /// mandatory-channel error.
        /// </summary>
        protected override void AddValidationErrors(System.Action<string> add)
        {
            base.AddValidationErrors(add);
            if (string.IsNullOrEmpty(this.GlossyChannel) && string.IsNullOrEmpty(this.MatteChannel))
            {
                // This value is a resource key for the message, not the message text.
                add("S_Config_OutputProfileChannels_Errors_ChannelIsMandatory");
            }
        }
    }
}
