/*
 * Sets up a minilab output profile called "Service Photo Orange" and its channel type.
 * AfterConstruction gives new profiles a destination under the system drive and turns off image
 * resizing before it generates channels. It also supplies the process job and a disc backup job
 * whose target directory falls back to Destination. The channel class only adds a fixed-size
 * constructor.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.ServicePhoto
{
    [CreableType("Service Photo Orange")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ServicePhotoOutputProfile : MinilabOutputProfile
    {
        public ServicePhotoOutputProfile(Session session)
            : base(session)
        {
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Minilab_DiscDestination", DomainFieldType.Directory, Mandatory = true)]
        [Exportable]
        public string DiscDestination
        {
            get { return GetCustomPropertyValue<string>("DiscDestination", null); }
            set { SetCustomPropertyValue("DiscDestination", value); }
        }

        public override bool SupportsDeviceBackupOnDisc
        {
            get { return true; }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Name = "Service Photo Orange";
            // Default output goes to a Minilab folder at the system drive root; the user can
            // change it later through the Destination custom field.
            Destination = System.IO.Path.Combine(PathUtils.SystemDriveRoot, "Minilab");
            //Minilab images are supposed not to be modified
            CanReduceImages = false;
            CanEnlargeImages = false;
            FillImageBehaviour = FillImageBehaviour.CropOnlyIfChanged;
            FitImageBehaviour = FitImageBehaviour.LeaveOriginal;

            // Runs after the image behaviour settings above, so channels are generated once those
            // defaults are in place.
            GenerateChannels(null);
        }

        /// <summary>
        /// Any two order lines may share an envelope under this profile.
        /// </summary>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return true;
        }

        public override String GetCustomFields()
        {
            return "Destination,DiscDestination";
        }

        public override Job GetDeviceBackupOnDiscJob(Order order)
        {
            // An empty or null DiscDestination makes the backup write to Destination; otherwise
            // the disc destination is used.
            string destinationFullDirectoryName = string.IsNullOrEmpty(DiscDestination) ? Destination : DiscDestination;
            return (new ServicePhotoDeviceBackupOnDiscJob(order, destinationFullDirectoryName));
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(ServicePhotoOutputProfileChannel);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new ServicePhotoProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
        }

        /// <summary>
        /// Returns null for every candidate number.
        /// </summary>
        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            return null;
        }
    }

    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ServicePhotoOutputProfileChannel : OutputProfileChannel
    {
        public ServicePhotoOutputProfileChannel(Session session)
            : base(session)
        { }

        /// <summary>
        /// Min and max are set equal, so the channel accepts exactly one height and width.
        /// </summary>
        public ServicePhotoOutputProfileChannel(Session session, double heightInMm, double widthInMm)
            : base(session)
        {
            IsVariable = false;
            MinHeightInMm = heightInMm;
            MaxHeightInMm = heightInMm;
            MinWidthInMm = widthInMm;
            MaxWidthInMm = widthInMm;
        }
    }
}
