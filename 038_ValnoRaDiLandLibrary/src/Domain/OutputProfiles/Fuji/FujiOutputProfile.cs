/*
 * Minilab output profile for Fuji devices, listed for creation under its CreableType label and
 * stored in its parent's table. Its device name and DSC flag are kept in the base class's custom
 * property store rather than in their own columns. It names FujiOutputProfileChannel as its
 * channel type. When an envelope is processed, it hands the envelope key and destination directory
 * to FujiProcessOrderEnvelopeJob.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Fuji {
    using System;

    using DevExpress.Xpo;

    using ValnoRa.Base;
    using ValnoRa.Base.IO;
    using ValnoRa.DiLand.Library.Jobs;

    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("Fuji / C8")]
    public class FujiOutputProfile : MinilabOutputProfile {

        public FujiOutputProfile(Session session)
            : base(session) {
        }

        /// <summary>
        /// Defaults to false when unset, and the job writes it as DSC_Chk TRUE or FALSE for every
        /// image.
        /// </summary>
        [NonPersistent, Exportable]
        [DomainField("S_Config_OutputProfiles_Fuji_ApplyDSCCnk", DomainFieldType.Boolean)]
        public bool ApplyDSCCnk {
            get { return GetCustomPropertyValue("ApplyDSCCnk", false); }
            set { SetCustomPropertyValue("ApplyDSCCnk", value); }
        }

        /// <summary>
        /// Marked mandatory and also checked in AddValidationErrors, and its value becomes the
        /// DeviceName line of each condition file.
        /// </summary>
        [NonPersistent, Exportable]
        [DomainField("S_Config_OutputProfiles_Fuji_DeviceName", DomainFieldType.String, Mandatory = true)]
        public string DeviceName {
            get { return GetCustomPropertyValue<string>("DeviceName", null); }
            set { SetCustomPropertyValue<string>("DeviceName", value); }
        }

        public override bool SupportsChannelsGeneration {
            get { return false; }
        }

        public override bool SupportsEnvelopeNumbersByOrderAffinity {
            get { return true; }
        }

        public override void AfterConstruction() {
            base.AfterConstruction();
            Name = "Fuji";
            DeviceName = "sRGBFMPC";
            // The default destination is a Fuji folder at the root of the system folder's drive,
            // for example C:\Windows\System32 gives C:\Fuji.
            Destination = System.IO.Path.Combine(System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Fuji");
        }

        public override string GetCustomFields() {
            // When order transfer is supported, Destination is left out of the field list.
            // Otherwise "Destination," is inserted after the shared minilab fields.
            string purgeDestinationField = SupportsOrderTransfer ? string.Empty : "Destination,";
            return MinilabTransferOrderFields + purgeDestinationField + "DeviceName+ApplyDSCCnk,CanReduceImages+CanEnlargeImages,BackPrint1,BackPrint2,,MaximumPrintsPerPhisicalOrder";
        }

        public override Type GetOutputProfileChannelType() {
            return typeof(FujiOutputProfileChannel);
        }

        /// <summary>
        /// The envelope key is passed on unchanged, and the job resolves the envelope itself.
        /// </summary>
        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey) {
            return new FujiProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
        }

        protected override void AddValidationErrors(Action<string> add) {
            base.AddValidationErrors(add);
            // The message is added after the base class's own checks, so it is appended to their
            // errors.
            if(String.IsNullOrEmpty(DeviceName)) add("S_Config_OutputProfiles_Fuji_Errors_DeviceNameIsMandatory");
        }

    }

}
