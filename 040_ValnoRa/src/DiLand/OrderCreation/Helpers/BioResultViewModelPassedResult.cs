/*
 * Ranks a bio check result as passed, warning or failed.
 */
namespace ValnoRa.DiLand.OrderCreation.Helpers
{
	public enum BioResultViewModelPassedResult
	{
		Passed,
		Warning,
		Failed
	}
}
