/*
 * Known lab identifiers, with Unknown at 0 and so the default.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys
{
	public enum LuminSysKnownLab
	{
		Unknown = 0,
		Unicolor = 1,
		Labocolor = 2,
		Photorec= 3,
		Extracolor = 4,
		FotoService = 5,
		Velatec = 6,
	}
}
