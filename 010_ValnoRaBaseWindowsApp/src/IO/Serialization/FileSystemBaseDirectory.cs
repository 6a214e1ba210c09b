/*
 * Serializable directory entry whose Type, an XML attribute, defaults to AllUsersData.
 */
using System;
using System.Xml.Serialization;

namespace ValnoRa.Base.WindowsApp.IO.Serialization
{
	public class FileSystemBaseDirectory : FileSystemDirectory
	{
		[XmlAttribute]
		public FileSystemBaseDirectoryType Type = FileSystemBaseDirectoryType.AllUsersData;
	}
}
