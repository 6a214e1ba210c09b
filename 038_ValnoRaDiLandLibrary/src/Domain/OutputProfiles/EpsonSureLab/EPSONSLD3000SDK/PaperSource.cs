namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// Paper source
	/// </summary>
	public enum PaperSource
	{
		/// <summary>
		/// Auto is 127, not 2, so values cannot be treated as a contiguous range.
		/// </summary>
		Rear	= 0,
		Front	= 1,
		Auto	= 127,
	}
}
