using System.Collections;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// Orders the page images or texts of a line by the z-order of their page template items.
	/// </summary>
	internal class OrderPageItemZOrderComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return ((OrderPageItem)x).GetPageTemplateItem().CompareZOrderTo(((OrderPageItem)y).GetPageTemplateItem());
		}
	}
}
