/*
 * Event provider backed by the local database through a single UnitOfWork that callers supply and
 * keep.
 */
using System.Collections.Generic;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	public class LocalEventProvider : IEventProvider
	{
		public readonly UnitOfWork unitOfWork;

		public LocalEventProvider(UnitOfWork unitOfWork)
		{
			this.unitOfWork = unitOfWork;
		}

		public ICollection<IOrderableEvent> GetEvents(string slideshowCode)
		{
			// slideshowCode is ignored; the list always holds exactly one entry, whatever
			// GetCurrentEvent returns, null included.
			return new List<IOrderableEvent> { DomainHelper.GetCurrentEvent(unitOfWork) };
		}

		public ICollection<OrderableEventPhoto> GetSlideshowPhotos(string slideshowCode)
		{
			var result = new List<OrderableEventPhoto>();
			EventPhotoSearchSchema schema = DomainHelper.GetSlideshowByCodeOrDefault(unitOfWork, slideshowCode);
			// When no schema is found, the empty list is returned rather than null.
			if (schema != null)
			{
				ICollection<EventPhoto> photos = schema.SearchPhotos();
				foreach (EventPhoto photo in photos)
				{
					result.Add(new LocalOrderableEventPhoto(photo));
				}
			}
			return result;
		}
	}
}
