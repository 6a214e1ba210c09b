/*
 * Two stats kinds, with Information at 0 and so the default.
 */
namespace ValnoRa.DiLand.Library.Domain
{
	public enum StatsType
	{
		Information = 0,
		Price = 1,
	}
}
