namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// Ink colours of the printer SDK as they are compared with SEMLInkInfo.eColor; declared
	/// nowhere in the project, so written here as a plain stand-in of the SDK's values.
	/// </summary>
	public enum EE_INKCOLOR
	{
		BLACK,
		CYAN,
		MAGENTA,
		YELLOW,
		LIGHTCYAN,
		LIGHTMAGENTA,
	}
}
