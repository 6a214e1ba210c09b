/*
 * Orders photos with directories first, then by OriginalImagePath using a culture-sensitive string
 * comparison.
 */
using System;
using System.Collections;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for PhotoComparer.
	/// </summary>
	public class OriginalPathPhotoComparer : IComparer
	{
		public OriginalPathPhotoComparer()
		{
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			Photo px = (Photo) x;
			Photo py = (Photo) y;

			if(px.IsDirectory != py.IsDirectory)
			{
				if(px.IsDirectory) return -1;
				return 1;
			}

			string fx = px.OriginalImagePath;
			string fy = py.OriginalImagePath;
			return fx.CompareTo(fy);
		}

		#endregion
	}
}
