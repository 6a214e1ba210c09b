/*
 * Fill modes for page images: Auto, Empty, Fill or NoImages.
 */
namespace ValnoRa.DiLand
{
	public enum PageImagesFillType
	{
		Auto,
		Empty,
		Fill,
		NoImages
	}
}
