/*
 * Splits a List into pages of PageSize items. The default size of int.MaxValue gives one page.
 */
using System.Collections.Generic;

namespace ValnoRa.Base.Collections
{
	public class PaginatedList<T> : List<T>
	{
		/// <summary>
		/// With Count 10 and size 4, this is (9/4)+1 = 3 pages.
		/// </summary>
		public int PageCount { get { return ((Count - 1) / pageSize) + 1; } }

		int pageSize = int.MaxValue;

		public int PageSize
		{
			get { return pageSize; }
			set { pageSize = value; }
		}

		public IList<T> GetPageRange(int page)
		{
			int start = page * pageSize;
			int numElem = pageSize;
			// Shortens the last page. For page 2 of 10 items, start is 8, so it returns 2 items.
			if ((start + numElem) > Count)
				numElem = Count - start;

			return GetRange(start, numElem);
		}
	}
}
