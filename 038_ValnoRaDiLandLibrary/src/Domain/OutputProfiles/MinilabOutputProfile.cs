/*
 * Base class for minilab output profiles. It holds their shared settings (destination folder,
 * transfer-order creation, resizing, fill and fit behaviour, notes) as custom property values
 * rather than mapped columns. The capability methods and the SupportsNotes and
 * SupportsOrderTransfer properties read these settings, so subclasses that override those methods
 * bypass the stored values. CreateTransferOrder selects the output mode: when it is false,
 * Destination is mandatory and GetDestinationDirectory returns it to the process job; when it is
 * true, the job receives null and builds a transfer order instead.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;
using ValnoRa.Base.Utils;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles
{
    [NonPersistent]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public abstract class MinilabOutputProfile : TransferOrderOutputProfile
    {
        public const String MinilabTransferOrderFields = "CreateTransferOrder,";

        public MinilabOutputProfile(Session session)
            : base(session)
        {
        }

        [Exportable]
        [DomainField("S_Config_OutputProfiles_Minilab_ApplyWhiteBordersOnImages", DomainFieldType.Boolean)]
        [NonPersistent]
        public Boolean ApplyWhiteBordersOnImages
        {
            get
            {
                return GetCustomPropertyValue<Boolean>("ApplyWhiteBordersOnImages", false);
            }
            set
            {
                SetCustomPropertyValue<Boolean>("ApplyWhiteBordersOnImages", value);
            }
        }

        [DomainField("S_Config_OutputProfiles_Minilab_CanEnlargeImages", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public Boolean CanEnlargeImages
        {
            get
            {
                return GetCustomPropertyValue<Boolean>("CanEnlargeImages", false);
            }
            set
            {
                SetCustomPropertyValue<Boolean>("CanEnlargeImages", value);
            }
        }

        [DomainField("S_Config_OutputProfiles_Minilab_CanReduceImages", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public Boolean CanReduceImages
        {
            get
            {
                return GetCustomPropertyValue<Boolean>("CanReduceImages", false);
            }
            set
            {
                SetCustomPropertyValue<Boolean>("CanReduceImages", value);
            }
        }

        [DomainField("S_Config_OutputProfiles_Minilab_CreateTransferOrder", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public Boolean CreateTransferOrder
        {
            get
            {
                return GetCustomPropertyValue<Boolean>("CreateTransferOrder", false);
            }
            set
            {
                SetCustomPropertyValue<Boolean>("CreateTransferOrder", value);

                // The presentation-change notification is raised on every set; validation and
                // GetDestinationDirectory both branch on this flag.
                this.OnPresentationChanged();
            }
        }

        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OutputProfiles_Minilab_Destination", DomainFieldType.Directory, Mandatory = true)]
        [NonPersistent]
        public String Destination
        {
            get
            {
                return GetCustomPropertyValue<String>("Destination", null);
            }
            set
            {
                SetCustomPropertyValue<String>("Destination", value);
            }
        }

        /// <summary>
        /// Unset values read as Crop and LeaveOriginal, the same values AfterConstruction writes,
        /// so loaded profiles with no stored value behave like new ones.
        /// </summary>
        [DomainField("S_Config_OutputProfiles_Minilab_FillImageBehaviour", DomainFieldType.FillImageBehaviour)]
        [Exportable]
        [NonPersistent]
        public FillImageBehaviour FillImageBehaviour
        {
            get
            {
                return GetCustomPropertyValue<FillImageBehaviour>("FillImageBehaviour", Domain.FillImageBehaviour.Crop);
            }
            set
            {
                SetCustomPropertyValue<FillImageBehaviour>("FillImageBehaviour", value);
            }
        }

        [DomainField("S_Config_OutputProfiles_Minilab_FitImageBehaviour", DomainFieldType.FitImageBehaviour)]
        [Exportable]
        [NonPersistent]
        public FitImageBehaviour FitImageBehaviour
        {
            get
            {
                return GetCustomPropertyValue<FitImageBehaviour>("FitImageBehaviour", Domain.FitImageBehaviour.LeaveOriginal);
            }
            set
            {
                SetCustomPropertyValue<FitImageBehaviour>("FitImageBehaviour", value);
            }
        }

        [DomainField("S_Config_OutputProfiles_Minilab_RequiresNotes", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public Boolean RequiresNotes
        {
            get
            {
                return GetCustomPropertyValue<Boolean>("RequiresNotes", false);
            }
            set
            {
                SetCustomPropertyValue<Boolean>("RequiresNotes", value);
            }
        }

        public override Boolean SupportsNotes
        {
            // Notes support is tied directly to RequiresNotes, and order-transfer support to
            // CreateTransferOrder.
            get { return RequiresNotes; }
        }

        public override Boolean SupportsOrderTransfer
        {
            get { return CreateTransferOrder; }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // CanReduceImages is set to true here although its getter defaults to false. New
            // profiles therefore reduce images, while a profile with no stored value reads false.
            CanReduceImages = true;
            CanEnlargeImages = false;
            FillImageBehaviour = Domain.FillImageBehaviour.Crop;
            FitImageBehaviour = Domain.FitImageBehaviour.LeaveOriginal;
        }

        public override Boolean ApplyWhiteBorders()
        {
            // White borders come from the fit behaviour, not from the ApplyWhiteBordersOnImages
            // property: only FitImageBehaviour.ApplyWhiteBorders returns true.
            return FitImageBehaviour == Domain.FitImageBehaviour.ApplyWhiteBorders;
        }

        public override Boolean CanEnlarge()
        {
            return CanEnlargeImages;
        }

        public override Boolean CanReduce()
        {
            return CanReduceImages;
        }

        public override FillImageBehaviour GetFillImageBehaviour()
        {
            return FillImageBehaviour;
        }

        protected override void AddSupportedUploadProfileType(Action<Type> add)
        {
            base.AddSupportedUploadProfileType(add);

            // FTP upload profiles are added after whatever the base class supports.
            add(typeof(FtpUploadProfile));
        }

        protected override void AddValidationErrors(Action<String> add)
        {
            base.AddValidationErrors(add);

            // Destination is checked only when transfer orders are off, since only then is it
            // handed to the job; a null or empty value adds the mandatory-destination error key.
            if (!CreateTransferOrder)
            {
                if (String.IsNullOrEmpty(Destination))
                {
                    add("S_Config_OutputProfiles_Minilab_Errors_DestinationIsMandatory");
                }
            }
        }

        protected String GetDestinationDirectory()
        {
            // A null result makes TransferOrderCreationProcessOrderEnvelopeJob create a transfer
            // order. An empty Destination takes the same path, because the job tests the value
            // with String.IsNullOrEmpty.
            if (!CreateTransferOrder)
            {
                return Destination;
            }
            return null;
        }
    }
}
