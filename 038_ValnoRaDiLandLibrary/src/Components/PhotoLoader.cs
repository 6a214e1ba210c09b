/*
 * Owns one PhotoProcessor and feeds it EventPhoto items at a chosen priority. The photos come from
 * several sources: every photo that needs preparing, collections passed in by the caller, photos
 * sharing an update key, or the photos of a single acquisition. The processor gets the tiny
 * preview width and height from the stored settings at construction time. AddWorkers registers it
 * as a child of this composite worker.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    public class PhotoLoader : CompositeWorker
    {
        private readonly PhotoProcessor photoProcessor;

        public PhotoLoader()
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                // Settings are read only once, so later changes to the tiny preview size do not
                // reach this instance.
                Settings settings = Settings.GetSettings(unitOfWork);
                photoProcessor = new PhotoProcessor(
                    settings.EventPhotoTinyWidthInPixel,
                    settings.EventPhotoTinyHeightInPixel
                );
            }
        }

        public void ReloadAllPhotos()
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                IList<EventPhoto> photos = DomainHelper.GetPhotosToPrepare(unitOfWork);
                // Nothing is enqueued when the list is empty.
                if (photos.Count > 0) photoProcessor.Enqueue(PhotoProcessor.Priorities.NormalLoad, photos);
            }
        }

        public void ReloadUpdatedPhotos(IEnumerable<EventPhoto> photos)
        {
            photoProcessor.Enqueue(PhotoProcessor.Priorities.NormalLoad, photos);
        }

        public void ReloadPriorizedPhotos(IEnumerable<EventPhoto> photos)
        {
            // Uses PriorityLoad (3) instead of the NormalLoad (2) used by the other reload
            // methods.
            photoProcessor.Enqueue(PhotoProcessor.Priorities.PriorityLoad, photos);
        }

        public void ReloadPhotosByUpdateKey(string updateKey)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                photoProcessor.Enqueue(PhotoProcessor.Priorities.NormalLoad, DomainHelper.GetPhotosByUpdateKey(unitOfWork, updateKey));
            }
        }

        public void ReloadPhotosByAcquisitionKey(Object photoAcquisitionKey)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                // The photos are read from the acquisition loaded in this short-lived unit of
                // work.
                EventPhotoAcquisition photoAcquisition = unitOfWork.GetObjectByKey<EventPhotoAcquisition>(photoAcquisitionKey);
                photoProcessor.Enqueue(PhotoProcessor.Priorities.NormalLoad, photoAcquisition.Photos);
            }
        }

        protected override void AddWorkers(Action<ValnoRa.Base.Workers.IWorker> add)
        {
            base.AddWorkers(add);
            // The processor is added after the base class has added its own workers.
            add(photoProcessor);
        }
    }
}
