/*
 * Orders photos page by page, and within a page by Number modulo rowCount, then by Number divided
 * by rowCount, so numbering that runs down the columns is read across the rows.
 */
using System.Collections;
using ValnoRa.DiLand;

namespace ValnoRa.DiLand
{
	public class VerticalModePhotoComparer : IComparer 
	{
		private int rowCount;
		private int columnCount;

		public VerticalModePhotoComparer(int rowCount, int columnCount)
		{
			this.rowCount = rowCount;
			this.columnCount = columnCount;
		}

		#region Members of IComparer

		public int Compare(object x, object y)
		{
			Photo p1 = (Photo) x;
			Photo p2 = (Photo) y;
			// With rowCount 3 on one page, the numbers 0 to 5 sort as 0, 3, 1, 4, 2, 5.
			if (p1.Number == p2.Number)
				return 0;
			if (p1.PageNumber == p2.PageNumber)
			{
				int posInPage1 = (p1.Number % rowCount);
				int posInPage2 = (p2.Number % rowCount);
				if (posInPage1 == posInPage2)
				{
					int col1 = (p1.Number / rowCount);
					int col2 = (p2.Number / rowCount);
					return (col1 - col2);
				}
				else
					return (posInPage1 - posInPage2);
			}
			else
				return (p1.PageNumber - p2.PageNumber);
		}
		#endregion

	}
}
