/*
 * Sorts page items by CompareZOrderTo in non-generic sorts; arguments that are not
 * PageTemplateItem fail the cast.
 */
using System.Collections;

namespace ValnoRa.DiLand
{
	public sealed class PageTemplateItemZOrderComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			PageTemplateItem pi1 = (PageTemplateItem) x;
			PageTemplateItem pi2 = (PageTemplateItem) y;
			return pi1.CompareZOrderTo(pi2);
		}
	}
}
