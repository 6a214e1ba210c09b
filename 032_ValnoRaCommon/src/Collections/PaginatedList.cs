using System.Collections;

namespace ValnoRa.Common.Collections
{
	/// <summary>
	/// ArrayList split into pages of height × width items, with page count and page slices computed
	/// from Count.
	/// </summary>
	public class PaginatedList : ArrayList 
	{
		private int _pageHeight;
		private int _pageWidth;
		private int _pageSize;

		public PaginatedList( int pageHeight, int pageWidth ) 
		{
			this._pageHeight	= pageHeight;
			this._pageWidth	= pageWidth;
			this._pageSize		= pageHeight * pageWidth;
		}

		public int PageHeight
		{
			get	
			{ 
				return this._pageHeight; 
			}
		}

		public int PageWidth
		{
			get	
			{ 
				return this._pageWidth; 
			}
		}

		public int PageSize
		{
			get
			{ 
				return this._pageSize; 
			}
		}

		public int PageCount
		{
			get
			{
				// Ceiling division: 25 items with page size 10 gives 24/10+1 = 3, and an empty
				// list gives 1 because integer division truncates toward zero.
				return ( Count - 1 ) / this._pageSize + 1; 
			}
		}

		public ArrayList GetPageRange( int page )
		{
			// Pages are zero-based and the last one is clipped; for example, page 2 of 25 items
			// gives index 20 and count 5.
			int index1 = page * this._pageSize;
			int count1 = this._pageSize;

			if ( index1 + count1 > Count )
			{
				count1 = Count - index1;
			}

			return GetRange( index1, count1 );
		}
	}
}
