/*
 * Crop modes for a page image: None, Fit, Fill or Default.
 */
namespace ValnoRa.DiLand
{
	public enum PageImageCropType
	{
		None,
		Fit,
		Fill,
		Default
	}
}
