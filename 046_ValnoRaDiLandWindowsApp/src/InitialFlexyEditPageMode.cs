/*
 * Two unlabelled starting page modes: Default is 0 and Creative is 1.
 */
namespace ValnoRa.DiLand.WindowsApp
{
	public enum InitialFlexyEditPageMode
	{
		Default,
		Creative
	}
}
