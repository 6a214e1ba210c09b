/*
 * Two unlabelled demo variants: Standard is 0 and Creative is 1.
 */
namespace ValnoRa.DiLand.WindowsApp
{
	public enum DemoType
	{
		Standard,

		Creative
	}
}
