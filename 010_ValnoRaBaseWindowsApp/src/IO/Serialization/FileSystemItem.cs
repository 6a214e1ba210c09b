using System.Xml.Serialization;

namespace ValnoRa.Base.WindowsApp.IO.Serialization
{
	/// <summary>
	/// An entry of the serialized file system. Name is the key it is looked up by (entries without
	/// one only give structure); Path is its location relative to the directory holding it.
	/// </summary>
	public abstract class FileSystemItem
	{
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public string Path;
	}
}
