using System.Runtime.InteropServices;

namespace DravaZa
{
	/// <summary>
	/// Coclass interface of the tree control: _FolderTreeview and its events under the class's
	/// name; new FolderTreeview() creates a FolderTreeviewClass.
	/// </summary>
	[ComImport]
	[Guid("9D196968-28E3-11D3-AAE5-00A04B04B698")]
	[CoClass(typeof(FolderTreeviewClass))]
	public interface FolderTreeview : _FolderTreeview, __FolderTreeview_Event
	{
	}
}
