/*
 * Three unlabelled import strategies: Auto is 0, Manual is 1 and Never is 2.
 */
namespace ValnoRa.DiLand.WindowsApp
{
	public enum ImportLanrenexZeroConfigurationStrategy
	{
		Auto,
		Manual,
		Never
	}
}
