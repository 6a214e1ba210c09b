using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp.IO.Serialization;

namespace ValnoRa.Base.WindowsApp.IO
{
	/// <summary>
	/// The application's files and folders by name, read from an XML tree of base directories
	/// (root FileSystem, children BaseDirectory, Directory and File, each with Name and Path).
	/// </summary>
	[XmlRoot("FileSystem")]
	public class FileSystem
	{
		private readonly Dictionary<string, string> directories = new Dictionary<string, string>();
		private readonly Dictionary<string, string> files = new Dictionary<string, string>();

		[XmlElement("BaseDirectory")]
		public List<FileSystemBaseDirectory> BaseDirectories = new List<FileSystemBaseDirectory>();

		public static FileSystem Load(Stream stream)
		{
			var fileSystem = (FileSystem)new XmlSerializer(typeof(FileSystem)).Deserialize(stream);
			foreach (FileSystemBaseDirectory baseDirectory in fileSystem.BaseDirectories)
			{
				fileSystem.Add(baseDirectory, GetBaseDirectoryPath(baseDirectory.Type));
			}
			return fileSystem;
		}

		/// <summary>
		/// Null when no directory has this name; otherwise the directory, created if missing.
		/// </summary>
		public DirectoryInfoEx GetDirectory(string name)
		{
			string path;
			return directories.TryGetValue(name, out path) ? new DirectoryInfoEx(path) : null;
		}

		public FileInfoEx GetFile(string name)
		{
			string path;
			return files.TryGetValue(name, out path) ? new FileInfoEx(path) : null;
		}

		private static string GetBaseDirectoryPath(FileSystemBaseDirectoryType type)
		{
			switch (type)
			{
				case FileSystemBaseDirectoryType.Program: return AppDomain.CurrentDomain.BaseDirectory;
				case FileSystemBaseDirectoryType.RoamingUserData: return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				case FileSystemBaseDirectoryType.LocalUserData: return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				case FileSystemBaseDirectoryType.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				case FileSystemBaseDirectoryType.CommonDocuments: return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
				case FileSystemBaseDirectoryType.MyDocuments: return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				default: return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
		}

		private void Add(FileSystemItem item, string parentPath)
		{
			// A rooted Path replaces the parent's, as Path.Combine does.
			string path = Path.Combine(parentPath, item.Path ?? string.Empty);
			var directory = item as FileSystemDirectory;
			if (item.Name != null)
			{
				(directory != null ? directories : files)[item.Name] = path;
			}
			if (directory != null)
			{
				foreach (FileSystemItem child in directory.Items)
				{
					Add(child, path);
				}
			}
		}
	}
}
