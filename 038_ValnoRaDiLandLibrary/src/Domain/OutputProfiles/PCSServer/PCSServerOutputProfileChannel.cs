/*
 * Defines the output channel for PCS server profiles, stored in the parent channel table. Its only
 * addition is a size identifier, kept in the custom property store and shown as the sole custom
 * field; a channel without one fails validation.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PCSServer {
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.DiLand.Interfaces;
    using System;
    using System.Collections.Generic;




    [MapInheritance(MapInheritanceType.ParentTable)]
    public class PCSServerOutputProfileChannel : OutputProfileChannel {

        public PCSServerOutputProfileChannel(Session session) : base(session) { }

        /// <summary>
        /// Sets the size id, whether the size is variable, and the allowed height and width ranges
        /// in millimetres.
        /// </summary>
        public PCSServerOutputProfileChannel(
            Session session,
            string sizeID,
            bool isVariable,
            double minHeightInMm,
            double maxHeightInMm,
            double minWidthInMm,
            double maxWidthInMm
                ) : base(session)
        {
            SizeID = sizeID;
            IsVariable = isVariable;
            MinHeightInMm = minHeightInMm;
            MaxHeightInMm = maxHeightInMm;
            MinWidthInMm = minWidthInMm;
            MaxWidthInMm = maxWidthInMm;
        }



        [NonPersistent]
        [DomainField("Size ID", DomainFieldType.String)]
        [Exportable]
        public string SizeID {
            get { return GetCustomPropertyValue<string>("SizeID"); }
            set { SetCustomPropertyValue<string>("SizeID", value); }
        }


        public override string GetCustomFields()
        {
            return "SizeID";
        }
        public override ICollection<PaperType> GetPaperTypes()
        {
            return base.GetPaperTypes();
        }


        /// <summary>
        /// Base errors are reported first; then a null or empty SizeID adds the mandatory-channel
        /// message.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            if (string.IsNullOrEmpty(SizeID))
                add("S_Config_OutputProfileChannels_Errors_ChannelIsMandatory");
        }
    }
}
