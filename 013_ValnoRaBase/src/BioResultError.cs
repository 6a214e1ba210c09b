namespace ValnoRa.Base
{
	/// <summary>
	/// Outcome of one check of a BioResult: a warning (Occurred) or a failure (ErrorOccurred).
	/// </summary>
	public enum BioResultError
	{
		None,
		Passed,
		Occurred,
		ErrorOccurred
	}
}
