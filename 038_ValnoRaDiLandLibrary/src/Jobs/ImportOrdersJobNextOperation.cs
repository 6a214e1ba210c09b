/*
 * Three follow-up operations numbered from 0, with Ignore as the default.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	public enum ImportOrdersJobNextOperation
	{
		Ignore,
		Delete,
		MarkAsImported
	}
}
