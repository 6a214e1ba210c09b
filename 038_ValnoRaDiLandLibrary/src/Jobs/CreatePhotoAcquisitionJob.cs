/*
 * Base for jobs that build one new photo acquisition for an event. OnExecute creates the
 * acquisition in the shared unit of work, attaches it to the event, and lets the subclass fill it
 * through AddPhotos. It then sets on each photo the product and frame matching its orientation,
 * along with the group, event, crop and tags. Only when at least one photo was added does it
 * commit, call OnAfterAcquisition and publish the new acquisition's key as the result. With no
 * photos, nothing is committed and Result stays unset.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System.Collections.Generic;
	using DevExpress.Xpo;
	using ValnoRa.Base.IO;
	using ValnoRa.Base.Jobs;
	using ValnoRa.DiLand.Library.Domain;

	public abstract class CreatePhotoAcquisitionJob : Job
	{
		private readonly Event eventToUse;
		private readonly ProductFrame frameForHorizontalPhotos;
		private readonly ProductFrame frameForVerticalPhotos;
		private readonly string group;
		private readonly string name;
		private readonly Product productForHorizontalPhotos;
		private readonly Product productForVerticalPhotos;
		private readonly IEnumerable<EventTag> tags;
		private readonly UnitOfWork unitOfWork;

		protected CreatePhotoAcquisitionJob(UnitOfWork unitOfWork, Event eventToUse, string name, string group, Product productForHorizontalPhotos, ProductFrame frameForHorizontalPhotos, Product productForVerticalPhotos, ProductFrame frameForVerticalPhotos, IEnumerable<EventTag> tags)
		{
			this.unitOfWork = unitOfWork;
			this.eventToUse = eventToUse;
			this.name = name;
			this.group = group;
			this.productForHorizontalPhotos = productForHorizontalPhotos;
			this.productForVerticalPhotos = productForVerticalPhotos;
			this.frameForHorizontalPhotos = frameForHorizontalPhotos;
			this.frameForVerticalPhotos = frameForVerticalPhotos;
			this.tags = tags;
		}

		protected UnitOfWork UnitOfWork
		{
			get { return this.unitOfWork; }
		}

		/// <summary>
		/// Subclasses add photos to acquisition.Photos; product, frame, group and tags are set
		/// afterwards by OnExecute.
		/// </summary>
		protected abstract void AddPhotos(EventPhotoAcquisition acquisition);

		/// <summary>
		/// Runs only after a successful commit of a non-empty acquisition.
		/// </summary>
		protected virtual void OnAfterAcquisition()
		{
		}

		protected override void OnExecute()
		{
			EventPhotoAcquisition acquisition = new EventPhotoAcquisition(this.unitOfWork);
			acquisition.Name = this.name;
			acquisition.Group = this.group;
			this.eventToUse.PhotoAcquisitions.Add(acquisition);

			this.AddPhotos(acquisition);
			// An empty acquisition is left uncommitted in the unit of work and no result is
			// produced.
			if (acquisition.Photos.Count > 0)
			{
				foreach (EventPhoto photo in acquisition.Photos)
				{
					if (photo.IsHorizontal)
					{
						photo.Product = this.productForHorizontalPhotos;
						photo.ProductFrame = this.frameForHorizontalPhotos;
					}
					else
					{
						photo.Product = this.productForVerticalPhotos;
						photo.ProductFrame = this.frameForVerticalPhotos;
					}

					photo.Group = this.group;
					photo.Event = this.eventToUse;
					// Called after this photo's product and frame are assigned.
					photo.UpdateCrop();
					photo.ReplaceTags(this.tags);
				}

				this.unitOfWork.CommitChanges();
				// The hook follows CommitChanges, so follow-up work such as removing source files
				// happens only once the photos are saved.
				this.OnAfterAcquisition();
				this.Result = new CreatePhotoAcquisitionJobResult(this.unitOfWork.GetKeyValue(acquisition));
			}
		}
	}
}
