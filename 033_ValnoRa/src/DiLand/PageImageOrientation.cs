/*
 * Two orientations for a page image: Horizontal or Vertical.
 */
namespace ValnoRa.DiLand
{
	public enum PageImageOrientation
	{
		Horizontal,
		Vertical
	}
}
