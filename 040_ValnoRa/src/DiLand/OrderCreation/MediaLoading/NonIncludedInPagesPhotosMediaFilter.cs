/*
 * Lists the photo items that are selected but not yet used, taken from the loader's items.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	public class NonIncludedInPagesPhotosMediaFilter : MediaFilter
	{
		private readonly PhotoLoader photoLoader;

		public NonIncludedInPagesPhotosMediaFilter(PhotoLoader photoLoader)
		{
			this.photoLoader = photoLoader;
		}

		protected override ICollection<MediaItem> GetFilteredItemsInternal()
		{
			// The result is a new list, so later changes to the loader do not affect it.
			return new List<MediaItem>(
				photoLoader.Items.FilterByType<PhotoItem>()
					.Where(p => p.Selected && !p.IsUsed));
		}
	}
}
