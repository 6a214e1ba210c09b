/*
 * Supplies a nameless, parentless group that creates an event-photo item for each event photo.
 * Every item is pre-selected when autoSelect is true.
 */
using System.Collections.Generic;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
	internal class EventPriroTiadiaGroup : MediaGroup
	{
		private readonly bool autoSelect;
		private readonly ICollection<EventPhoto> eventPhotos;
		private readonly Order order;

		public EventPriroTiadiaGroup(Order order, ICollection<EventPhoto> eventPhotos, bool autoSelect)
			: base(null)
		{
			this.order = order;
			this.eventPhotos = eventPhotos;
			this.autoSelect = autoSelect;
		}

		public override string Name
		{
			get { return string.Empty; }
		}

		public override FrameworkElement CreateControl()
		{
			return new ShellFolderControl();
		}

		/// <summary>
		/// This is an iterator, so each enumeration builds new item instances rather than reusing
		/// earlier ones.
		/// </summary>
		protected override IEnumerable<MediaItem> EnumItems()
		{
			foreach (var eventPhoto in eventPhotos)
			{
				var eventPhotoItem = new EventPhotoItem(order, this, eventPhoto);
				eventPhotoItem.Selected = autoSelect;
				yield return eventPhotoItem;
			}
		}
	}
}
