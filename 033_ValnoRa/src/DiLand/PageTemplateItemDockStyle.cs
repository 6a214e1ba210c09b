/*
 * Dock styles for a page template item: None or Fill.
 */
namespace ValnoRa.DiLand
{
	public enum PageTemplateItemDockStyle
	{
		None,
		Fill
	}
}
