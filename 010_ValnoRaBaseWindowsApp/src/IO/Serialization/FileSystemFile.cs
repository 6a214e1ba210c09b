/*
 * Serializable file entry that adds only a parameterless constructor to FileSystemItem.
 */
namespace ValnoRa.Base.WindowsApp.IO.Serialization
{
	public class FileSystemFile : FileSystemItem
	{
		public FileSystemFile()
			: base()
		{
		}
	}
}
