/*
 * Holds a media control's grid size, horizontal scroll offset, active filter and selected item as
 * plain settable properties.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	using ValnoRa.DiLand.OrderCreation.MediaLoading;

	public class MediaItemsControlState
    {
        
		public int Columns { get; set; }

		public MediaFilter CurrentFilter { get; set; }

		public MediaItem CurrentItem { get; set; }

		public double HorizontalOffset { get; set; }

		public int Rows { get; set; }
	}
}
