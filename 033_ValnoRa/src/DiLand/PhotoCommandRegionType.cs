/*
 * Region kinds for a photo command: Full, Rectangle or Ellipse.
 */
namespace ValnoRa.DiLand
{
	public enum PhotoCommandRegionType
	{
		Full,
		Rectangle,
		Ellipse
	}
}
