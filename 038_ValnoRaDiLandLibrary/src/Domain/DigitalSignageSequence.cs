/*
 * Configures a digital signage sequence that shares its parent table with the other resource kinds
 * and builds the matching runtime sequence.
 */
using ValnoRa.Base.DigitalSignage;
using static ValnoRa.Base.Lang;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObjectAttribute("S_Config_DigitalSignageSequence_SingularName", "", "")]
	[CreableType("S_Config_DigitalSignageSequence_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DigitalSignageSequence : DigitalSignageMultiResourcePresenter
	{
		public DigitalSignageSequence(Session session) : base(session)
		{
		}

		public override string Header
		{
			get { return LocManager.GetString("S_Config_DigitalSignageSequence_SingularName"); }
		}

		public override bool SupportsTexts
		{
			get { return true; }
		}

		public override string GetFields()
		{
			// Unlike the image and web page kinds, the sequence offers no MinimumDurationInSeconds
			// field.
			return "MinDate+MaxDate,Repetitions+Frequence";
		}

		protected override ValnoRa.Base.DigitalSignage.DigitalSignageResource CreateDigitalSignageResource()
		{
			// A sequence without a Parent repeats per whole sequence, while one nested under a
			// parent repeats per image.
			return new ValnoRa.Base.DigitalSignage.DigitalSignageSequence
			       	{
			       		RepetitionMode = Parent == null
			       		                 	? DigitalSignageSequenceRepetitionMode.EachSequence
			       		                 	: DigitalSignageSequenceRepetitionMode.EachImage
			       	};
		}
	}
}
