/*
 * Carries the key of the photo acquisition a job created, set once at construction.
 */
using System;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
	public class CreatePhotoAcquisitionJobResult : JobResult
	{
		public CreatePhotoAcquisitionJobResult(Object photoAcquisitionKey)
		{
			this.PhotoAcquisitionKey = photoAcquisitionKey;
		}
		
		public Object PhotoAcquisitionKey { get; private set; }
	}
}
