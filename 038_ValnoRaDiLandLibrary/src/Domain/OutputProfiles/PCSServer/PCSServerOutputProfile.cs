/*
 * Defines a minilab output profile type for a PCS server destination, creatable under that label
 * and stored in its parent's table. Several overrides return fixed answers. Four string settings
 * are kept in the custom property store. Order processing goes to a
 * PCSServerProcessOrderEnvelopeJob aimed at the destination directory, and
 * PCSServerOutputProfileChannel is the channel type.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PCSServer {
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.IO;
    using ValnoRa.DiLand.Interfaces;
    using System;
    using System.IO;








    [CreableType("PCS Server")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class PCSServerOutputProfile : MinilabOutputProfile {

        public PCSServerOutputProfile(Session session) : base(session) { }

        public override bool ComposeAllPagesBeforeProcess {
            get { return true; }
        }


        /// <summary>
        /// The four string settings below are read and written by name through the custom property
        /// store rather than as mapped columns, which is why each is marked NonPersistent.
        /// </summary>
        [DomainField("COOPID", DomainFieldType.String)]
        [NonPersistent]
        [Exportable(Overwrite = false)]
        public string COOPID {
            get { return GetCustomPropertyValue<string>("COOPID"); }
            set { SetCustomPropertyValue<string>("COOPID", value); }
        }
        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Creator name", DomainFieldType.String)]
        public string CreatorName {
            get { return GetCustomPropertyValue<string>("CreatorName"); }
            set { SetCustomPropertyValue<string>("CreatorName", value); }
        }
        [DomainField("GID", DomainFieldType.String)]
        [NonPersistent]
        [Exportable(Overwrite = false)]
        public string GID {
            get { return GetCustomPropertyValue<string>("GID"); }
            set { SetCustomPropertyValue<string>("GID", value); }
        }
        [Exportable(Overwrite = false)]
        [NonPersistent]
        [DomainField("LABID", DomainFieldType.String)]
        public string LABID {
            get { return GetCustomPropertyValue<string>("LABID"); }
            set { SetCustomPropertyValue<string>("LABID", value); }
        }





        /// <summary>
        /// For a newly created profile, sets the default name and a destination folder named
        /// PCSServer at the system drive root, after the base initialization has run.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            Name = "PCSServer";
            Destination = Path.Combine(PathUtils.SystemDriveRoot, "PCSServer");
        }
        public override bool ApplyWhiteBorders()
        {
            return true;
        }
        /// <summary>
        /// Any two order lines may share an envelope under this profile.
        /// </summary>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return true;
        }


        /// <summary>
        /// Destination is offered only when the profile does not support order transfer. In that
        /// case it is inserted after the minilab transfer fields and just before the image-size and
        /// back-print fields.
        /// </summary>
        public override string GetCustomFields()
        {
            string destinationPropName = SupportsOrderTransfer ? string.Empty : "Destination,";
            return MinilabTransferOrderFields + destinationPropName + "CanReduceImages+CanEnlargeImages,BackPrint1,CreatorName*+COOPID+GID+LABID";
        }
        public override Type GetOutputProfileChannelType()
        {
            return typeof(PCSServerOutputProfileChannel);
        }
        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new PCSServerProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
        }



        /// <summary>
        /// Envelope numbers are formatted by the shared base helper with a limit of six digits.
        /// </summary>
        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            return FormatEnvelopeNumberByMaxDigits(candidateNumber, 6);
        }
    }
}
