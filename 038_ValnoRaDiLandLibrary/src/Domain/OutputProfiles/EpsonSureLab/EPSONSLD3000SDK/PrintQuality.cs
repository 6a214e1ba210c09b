/*
 * Quality levels declared as flags, so Normal and High can combine to 3.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	[Flags]
	public enum PrintQuality
	{
		Undefined = 0,
		Normal		= 1,
		High		= 2,
	}
}
