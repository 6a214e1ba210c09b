using ValnoRa.Common.Collections;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for PaginatedPhotoList.
	/// </summary>
	public class PaginatedPhotoList : PaginatedList
	{
		public PaginatedPhotoList(int pageHeight, int pageWidth) : 
            base(pageHeight, pageWidth)
		{}

		/// <summary>
		/// Updates photo information to all photos on list.
		/// </summary>
		public void UpdatePhotoInformation()
		{
			int index = 0;
			foreach(Photo item in this)
			{
				item.Number = index;
                // Requires a non-zero PageSize. Example: with page size 12, index 25 falls on page
                // 2.
                item.PageNumber = index / PageSize;
				++index;
			}
		}

		/// <summary>
		/// Counte how many copies photos in list have.
		/// </summary>
		/// <returns>How many copies photos in list have.</returns>
		public int CountCopies()
		{
			// Copy counts are summed unchecked, so a very large total would wrap.
			int total = 0;
			foreach(Photo item in this)
			{
				total += item.Copies;
			} 
			return total;
		}
	}
}
