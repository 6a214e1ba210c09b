/*
 * Builds an XML description of which event photos each initialized slideshow monitor should show,
 * and publishes it as EventPhotos.txt in a multi-version directory. OnInvoke serializes into a
 * temporary file and then hands that file to the directory. Executed is raised from CreateFile
 * after serialization, before UpdateFile runs.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Serialization;
using DevExpress.Xpo;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Components
{
    public class EventPhotosFileCreator : SleepingWorker
    {
        readonly MultiVersionFileDirectory directory;

        public EventPhotosFileCreator(MultiVersionFileDirectory directory)
        {
            this.directory = directory;
        }

        public event EventHandler Executed;
        protected override void OnInvoke()
        {
            using (var ctx = new TemporaryContext())
            {
                var file = ctx.GetFile(null);
                CreateFile(file);
                directory.UpdateFile(file.FullName, "EventPhotos.txt");
            }
        }
        private void CreateFile(FileInfoEx file)
        {
            var info = new EventFileInfo();

            using (var uow = new UnitOfWork())
            {
                // The list holds only the current event; if none exists, the list is left empty
                // and each monitor gets no events.
                var events = new List<Event> { DomainHelper.GetCurrentEvent(uow) };
                events.Remove(null);
                // Each initialized valid slideshow becomes one monitor named by its code, even
                // when there is no current event and its event list stays empty.
                foreach (var slideshow in DomainHelper.GetValidSlideshows(uow))
                {
                    if (slideshow.IsInitialized)
                    {
                        var monitor = new MonitorInfo() { Name = slideshow.Code };
                        info.Monitors.Add(monitor);
                        foreach (var event2 in events)
                        {
                            // The photo set comes from this slideshow's own search, so the same
                            // event can carry different photos on different monitors.
                            monitor.Events.Add(event2.GetExportableObject(slideshow.SearchPhotos()));
                        }
                    }
                }
            }
            SerializationUtils.SerializeToXmlFile(info, file.FullName);
            OnExecuted();
        }
        private void OnExecuted()
        {
            DelegateUtils.Invoke(this.Executed, new object[] { this, EventArgs.Empty });
        }
    }
}
