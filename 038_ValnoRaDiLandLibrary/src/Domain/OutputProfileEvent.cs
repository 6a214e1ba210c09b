/*
 * Adapts a deserialized EventInfo to IOrderableEvent. The constructor wraps each photo once into a
 * dictionary keyed by Oid. The slideshow list and every tag share that dictionary, so a photo is
 * the same object wherever it is reached. Tags are collected from a tree of categories and
 * returned sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain
{
	public class OutputProfileEvent : IOrderableEvent
	{
		private readonly Serialization.EventInfo eventInfo;

		private readonly IDictionary<int, OrderableEventPhoto> photos = new Dictionary<int, OrderableEventPhoto>();

		public OutputProfileEvent(Serialization.EventInfo eventInfo, string directory)
		{
			this.eventInfo = eventInfo;
			if (this.eventInfo.Photos != null)
			foreach (Serialization.EventPhotoInfo photo in this.eventInfo.Photos)
			{
				// Dictionary.Add throws on a duplicate key, so photo Oids must be unique within
				// one event.
				photos.Add(photo.Oid, new OutputProfileOrderableEventPhoto(photo, directory));
			}
		}

		public string Name
		{
			get { return eventInfo.Name; }
		}

		public ICollection<OrderableEventPhoto> GetSlideshowPhotos()
		{
			var sorted = new List<OrderableEventPhoto>();
			if (eventInfo.Photos != null)
			foreach (Serialization.EventPhotoInfo photo in eventInfo.Photos)
			{
				// Reuses the wrapper the constructor built from the same Photos list instead of
				// making a new one.
				sorted.Add(photos[photo.Oid]);
			}
			// Ordered by SortId with the default string comparer; a null Photos list gives an
			// empty result.
			return sorted.OrderBy(x => x.SortId).ToList();
		}

		/// <summary>
		/// Depth-first: a category's own tags come before those of its subcategories, and either
		/// list may be null.
		/// </summary>
		private void AddTags(IList<IOrderableEventTag> result, Serialization.EventTagCategoryInfo c)
		{
			if (c.Tags != null)
				foreach (Serialization.EventTagInfo t in c.Tags)
				{
					result.Add(new OutputProfileEventTag(t, photos));
				}
			if (c.Categories != null)
				foreach (Serialization.EventTagCategoryInfo cat in c.Categories)
				{
					AddTags(result, cat);
				}
		}

		public ICollection<IOrderableEventTag> GetTags()
		{
			var tags = new List<IOrderableEventTag>();
			AddTags(tags, eventInfo.Category);

			// string.Compare is culture-sensitive and sorts a null name before any other.
			tags.Sort((a, b) => string.Compare(a.Name, b.Name));
			return tags;
		}
	}

	public class OutputProfileEventTag : IOrderableEventTag
	{
		private readonly Serialization.EventTagInfo eventTagInfo;
		private readonly IDictionary<int, OrderableEventPhoto> photos;

		public OutputProfileEventTag(Serialization.EventTagInfo eventTagInfo, IDictionary<int, OrderableEventPhoto> photos)
		{
			this.eventTagInfo = eventTagInfo;
			this.photos = photos;
		}

		public string Name
		{
			get { return eventTagInfo.Name; }
		}

		ImageSource IOrderableEventTag.Icon
		{
			get
			{
				// The icon is the tiny image of the tag's first listed photo, or null for a tag
				// with no photos.
				OrderableEventPhoto first = GetPhotos().FirstOrDefault();
				if (first != null)
				{
					return first.TinyImage;
				}
				return null;
			}
		}

		public ICollection<OrderableEventPhoto> GetPhotos()
		{
			var orderables = new List<OrderableEventPhoto>();
			foreach (int photoId in eventTagInfo.PhotoIds)
			{
				// An id that is not among the event's photos throws KeyNotFoundException.
				orderables.Add(photos[photoId]);
			}
			return orderables;
		}
	}
}
