/*
 * Two preparation modes, with Auto at 0 and therefore the default.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	public enum CompositionPreparationMode
	{
		Auto,
		Manual
	}
}
