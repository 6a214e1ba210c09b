/*
 * Registers the profile as a domain object with its display names, and GetOutputProfileType links
 * it to the matching shared OutputProfile type.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
	[DomainObjectAttribute("S_Config_OutputProfiles_SingularName", "EpsonSureLab", "EpsonSureLab")]
	public class EpsonSureLabOutputProfile : OutputProfile
	{
		public EpsonSureLabOutputProfile(Session session)
			: base(session)
		{
		}

		protected override Type GetOutputProfileType()
		{
			return typeof(ValnoRa.DiLand.Shared.OutputProfiles.EpsonSureLab.OutputProfile);
		}
	}
}
