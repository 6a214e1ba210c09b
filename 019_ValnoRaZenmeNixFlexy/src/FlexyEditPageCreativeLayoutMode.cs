/*
 * Lists two creative layout modes, MoveBox and MoveContent.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
	public enum FlexyEditPageCreativeLayoutMode
	{
        MoveBox,
        MoveContent
	}
}
