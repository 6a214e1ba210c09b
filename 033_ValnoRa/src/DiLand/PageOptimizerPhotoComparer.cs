/*
 * Sorts photos by how far their page is from the page given at construction, so that page comes
 * first. Within one page, when completeLoad is set, photos without thumbnails come first, then
 * photos are ordered by Number.
 */
using System;
using System.Collections;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for PhotoComparer.
	/// </summary>
	public class PageOptimizerPhotoComparer : IComparer
	{
		private int pageNumber;
		private bool completeLoad = false;

		public PageOptimizerPhotoComparer(int pageNumber, bool completeLoad)
		{
			this.pageNumber = pageNumber;
			this.completeLoad = completeLoad;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			Photo px = (Photo) x;
			Photo py = (Photo) y;

			if(px.Number == py.Number) return 0;

			if(px.PageNumber == py.PageNumber)
			{
				if(completeLoad && px.HasThumb != py.HasThumb)
				{
					if(!px.HasThumb) return -1;
					return 1;
				}

				return px.Number - py.Number;
			}

			// With pageNumber 3, photos on pages 2 and 4 both have distance 1, so they compare
			// equal.
			return Math.Abs(px.PageNumber - pageNumber) - Math.Abs(py.PageNumber - pageNumber);
		}

		#endregion
	}
}
