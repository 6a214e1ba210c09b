using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValnoRa.Base.WindowsApp.IO.Serialization
{
	public class FileSystemDirectory : FileSystemItem
	{
		[XmlElement("Directory", typeof(FileSystemDirectory))]
		[XmlElement("File", typeof(FileSystemFile))]
		public List<FileSystemItem> Items = new List<FileSystemItem>();
	}
}
