/*
 * Lists five image file formats: BMP, GIF, JPEG, PNG and TIFF.
 */
namespace ValnoRa.DiLand
{
	public enum ScannedFileFormat
	{
		BMP,
		GIF,
		JPEG,
		PNG,
		TIFF
	}
}
