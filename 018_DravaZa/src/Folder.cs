using System.Runtime.InteropServices;

namespace DravaZa
{
	/// <summary>
	/// Coclass interface of a folder node: the _Folder interface under the class's name;
	/// new Folder() creates a FolderClass.
	/// </summary>
	[ComImport]
	[Guid("7837D980-204B-4763-9361-361D77E02087")]
	[CoClass(typeof(FolderClass))]
	public interface Folder : _Folder
	{
	}
}
