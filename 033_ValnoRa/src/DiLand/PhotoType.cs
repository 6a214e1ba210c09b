/*
 * Marks a photo entry as either a File or a Directory.
 */
namespace ValnoRa.DiLand
{
	public enum PhotoType
	{
		File,
		Directory
	}
}
