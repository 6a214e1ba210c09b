/*
 * Two dialects numbered implicitly, so NoritsuTenbyten is 0 and the default.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu
{
	public enum NoritsuOutputProfileDialect
	{
		NoritsuTenbyten,
		SurelabOrderController,
	}
}
