using System.Collections;
using System.IO;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// A folder to take photos from: every file and subfolder below it, at any depth.
	/// </summary>
	public class FileSystemSource
	{
		private string path;

		public FileSystemSource(string path)
		{
			this.path = path;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Adds the full paths of the files and of the subfolders below the folder.
		/// </summary>
		public void GetFileSystemEntries(ArrayList files, ArrayList directories)
		{
			files.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
			directories.AddRange(Directory.GetDirectories(path, "*", SearchOption.AllDirectories));
		}
	}
}
