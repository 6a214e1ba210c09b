/*
 * Base for classes whose properties are filled from a FileSystem. The constructor calls the
 * inherited Reload, and GetProperty resolves DirectoryInfoEx and FileInfoEx properties by property
 * name. Other property types, or names the file system does not return, throw
 * ApplicationException.
 */
using System;
using System.Reflection;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp.IO.Serialization;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.Base.WindowsApp.IO
{
	public abstract class FileSystemEntriesBase : AutoSetPropertiesObject
	{
		private readonly FileSystem fileSystem;
		public FileSystemEntriesBase(FileSystem fileSystem)
		{
			// The field is set first because Reload may use it.
			this.fileSystem = fileSystem;
			Reload();
		}

		protected override object GetProperty(PropertyInfo pi, object defaultValue)
		{
			object temp = null;
			if (pi.PropertyType == typeof(DirectoryInfoEx))
			{
				temp = fileSystem.GetDirectory(pi.Name);
			}
			else if (pi.PropertyType == typeof(FileInfoEx))
			{
				temp = fileSystem.GetFile(pi.Name);
			}
			if (temp != null)
			{
				return temp;
			}
			throw new ApplicationException(string.Format("L'elemento '{0}' non è stato trovato nel file system.", pi.Name));
		}
	}
}
