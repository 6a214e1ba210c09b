/*
 * Usage contexts numbered implicitly from 0, with ApplicationRunning as the default.
 */
namespace ValnoRa.DiLand.Library.Domain
{
	public enum UsageType
	{
		ApplicationRunning,
		OrderComposition,
		PhotoOrderEditing,
		CompositionOrderEditing,
		Configuration
	}
}
