/*
 * Background pipeline that runs photos through two single-worker stages in list order, first
 * ReadExif and then GenerateTiny. Enqueue pushes the whole batch onto every stage with priority.
 * Each stage's Processed event then forwards a finished photo to the next stage, so the second
 * stage receives each photo both from Enqueue and again after its EXIF step. The stages are
 * registered as child workers through AddWorkers, and Clear and StopAndClear act on all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.Base.Workers;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public class PhotoLoader : CompositeWorker
    {
        /// <summary>
        /// Set to the last batch passed to Enqueue; each call replaces it.
        /// </summary>
        private List<PhotoItem> photos;
        /// <summary>
        /// The index of a processor in this list is its pipeline stage, which WhenProcessed relies
        /// on.
        /// </summary>
        private readonly List<PhotoProcessor> processors = new List<PhotoProcessor>();

        public PhotoLoader()
            : base()
        {
            var actions = new List<Action<PhotoItem>>();

            actions.Add(photo => photo.ReadExif());

            actions.Add(photo => photo.GenerateTiny());

            // One processor per action, each subscribed to WhenProcessed before any work is
            // queued.
            foreach (var action in actions)
            {
                PhotoProcessor processor = new PhotoProcessor(action);
                processors.Add(processor);
                processor.Processed += WhenProcessed;
            }
        }

        public void Enqueue(List<PhotoItem> photos)
        {
            this.photos = photos;

            foreach (var processor in processors)
            {
                // Each stage gets its own array copy of the batch.
                processor.PriorityEnqueue(photos.ToArray());
            }
        }

        protected override void AddWorkers(Action<IWorker> add)
        {
            // The base class's workers are added first, then the processors in stage order.
            base.AddWorkers(add);
            foreach (var processor in processors)
            {
                add(processor);
            }
        }

        public void Clear()
        {
            foreach (var worker in processors)
            {
                worker.ClearPendingOperations();
            }
        }

        public void StopAndClear()
        {
            foreach (var processor in processors)
            {
                processor.StopAndClearPendingOperations();
            }
        }

        private void WhenProcessed(object sender, PhotoEventArgs e)
        {
            PhotoProcessor processor = (PhotoProcessor)sender;

            // With two processors, a photo finished at index 0 is enqueued on index 1, while one
            // finished at index 1 ends the chain.
            var i = processors.IndexOf(processor);
            if (i < processors.Count - 1)
            {
                // Chain with next processor
                processors[i + 1].Enqueue(e.Photo);
            }
        }
    }

    /// <summary>
    /// Carries the photo that a processor has just finished.
    /// </summary>
    class PhotoEventArgs : EventArgs
    {
        public PhotoEventArgs(PhotoItem photo)
        {
            this.Photo = photo;
        }
        public PhotoItem Photo { get; private set; }
    }

    class PhotoProcessor : AsyncProcessor<PhotoItem>
    {
        private Action<PhotoItem> action;

        public PhotoProcessor(Action<PhotoItem> action)
            : base(1)
        {
            this.action = action;
        }

        public event EventHandler<PhotoEventArgs> Processed;

        protected override void Process(PhotoItem item)
        {
            // Locks on the photo itself, so two stages never run their actions on the same
            // PhotoItem at the same time.
            lock (item)
            {
                action(item);
            }

            // Raised outside the lock, so the next stage's Enqueue runs without holding the
            // photo's lock.
            if (Processed != null)
                Processed(this, new PhotoEventArgs(item));
        }
    }
}
