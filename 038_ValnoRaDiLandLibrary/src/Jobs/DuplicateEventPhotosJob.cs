/*
 * Fills a new acquisition with copies of the given photos and copies their original files. The
 * base then applies the product, frame, group and tags chosen for this job.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System.Collections.Generic;
	using System.Linq;
	using ValnoRa.DiLand.Library.Domain;
	using DevExpress.Xpo;

	public class DuplicateEventPhotosJob : CreatePhotoAcquisitionJob
	{
		private readonly ICollection<EventPhoto> photosToDuplicate;

		public DuplicateEventPhotosJob(UnitOfWork unitOfWork, Event eventToUse, string name, ICollection<EventPhoto> photosToDuplicate, string group, Product productForHorizontalPhotos, ProductFrame frameForHorizontalPhotos, Product productForVerticalPhotos, ProductFrame frameForVerticalPhotos, IEnumerable<EventTag> tags)
			: base(unitOfWork, eventToUse, name, group, productForHorizontalPhotos, frameForHorizontalPhotos, productForVerticalPhotos, frameForVerticalPhotos, tags)
		{
			this.photosToDuplicate = photosToDuplicate;
		}

		protected override void AddPhotos(EventPhotoAcquisition acquisition)
		{
			int number = 0;
			foreach (EventPhoto photoToDuplicate in this.photosToDuplicate)
			{
				// Checked once per photo, before any work on it.
				this.CheckStatus(true);
				EventPhoto photo = photoToDuplicate.Duplicate(false);
				acquisition.Photos.Add(photo);
				photo.DuplicateOriginalPhotoFiles();
				number = System.Math.Max(number, photo.Number);
				// One step per duplicated photo, matching the count returned by
				// GetProgressMaximum.
				this.IncrementProgressValue(1);
			}
		}

		protected override int GetProgressMaximum()
		{
			return this.photosToDuplicate.Count;
		}
	}
}
