/*
 * Defines the DKS output profile, a minilab profile whose new instances start named DKS at 300×300
 * dpi, with a DKS folder under the system drive root as destination. It opts out of channel
 * generation, white borders and image filling. It pairs itself with DKSOutputProfileChannel and
 * hands envelope processing to a DKS job that writes into the destination directory.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DKS
{
	[CreableType("DKS")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DKSOutputProfile : MinilabOutputProfile
	{
		public DKSOutputProfile(Session session)
			: base(session)
		{
		}

		[DomainField("S_Config_OutputProfiles_DKS_EnableEmbeddedProfile", DomainFieldType.Boolean)]
		[NonPersistent]
		[Exportable]
		public bool EnableEmbeddedProfile
		{
			get { return GetCustomPropertyValue<bool>("EnableEmbeddedProfile"); }
			set { SetCustomPropertyValue("EnableEmbeddedProfile", value); }
		}

		public override bool SupportsChannelsGeneration
		{
			get { return false; }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();

			Name = "DKS";
			DpiX = 300;
			DpiY = 300;
			Destination = System.IO.Path.Combine(ValnoRa.Base.IO.PathUtils.SystemDriveRoot, "DKS");
			EnableEmbeddedProfile = true;
		}

		public override bool ApplyWhiteBorders()
		{
			return false;
		}

		public override string GetCustomFields()
		{
			// The Destination field is offered for editing only when the profile does not support
			// order transfer; otherwise the empty string leaves it out of the list.
			string destination = SupportsOrderTransfer ? "" : "Destination,";
			return MinilabTransferOrderFields+ destination + "CanReduceImages+CanEnlargeImages,BackPrint1,BackPrint2,EnableEmbeddedProfile";
		}

		public override FillImageBehaviour GetFillImageBehaviour()
		{
			return FillImageBehaviour.Never;
		}

		public override System.Type GetOutputProfileChannelType()
		{
			return typeof(DKSOutputProfileChannel);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			return new DKSProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
		}

		protected override string FormatEnvelopeNumber(int candidateNumber)
		{
			return FormatEnvelopeNumberByMaxDigits(candidateNumber, 5);
		}
	}
}
