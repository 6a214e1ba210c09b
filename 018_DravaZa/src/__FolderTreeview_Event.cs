using System.Runtime.InteropServices;

namespace DravaZa
{
	/// <summary>
	/// .NET event view of the control's __FolderTreeview events. Nothing subscribes through it:
	/// AxFolderTreeview takes the events through its own sink, so it declares no events.
	/// </summary>
	[ComVisible(false)]
	public interface __FolderTreeview_Event
	{
	}
}
