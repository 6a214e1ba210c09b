/*
 * Holds two shared disc-type lists: the types treated as writable and the CD types. CD-ROM appears
 * only in the CD list, so it never counts as writable.
 */
using StarBurn;

namespace ValnoRa.Extensions.StarBurn
{
	internal class BurnerHelper
	{
		#region Static Fields
		internal static readonly SBX_DISC_TYPE[] WriteableDiscTypes =
			{ SBX_DISC_TYPE.SBX_DT_CD_R, SBX_DISC_TYPE.SBX_DT_CD_RW,
				SBX_DISC_TYPE.SBX_DT_DVD_PLUS_RW, SBX_DISC_TYPE.SBX_DT_DVD_RAM,
				SBX_DISC_TYPE.SBX_DT_RECORDABLE, SBX_DISC_TYPE.SBX_DT_DVD_MINUS_RW,
				SBX_DISC_TYPE.SBX_DT_DVD_PLUS_R };

		internal static readonly SBX_DISC_TYPE[] CdDiscTypes =
			{ SBX_DISC_TYPE.SBX_DT_CD_R, SBX_DISC_TYPE.SBX_DT_CD_ROM, SBX_DISC_TYPE.SBX_DT_CD_RW };
		#endregion
	}
}
