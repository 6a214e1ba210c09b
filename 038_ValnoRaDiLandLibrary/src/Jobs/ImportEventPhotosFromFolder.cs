/*
 * Imports photos from a folder into the current event. When the folder exists, it reads the
 * current event from the settings and runs ImportEventPhotosJob synchronously with the event's
 * default products and frames. The resulting acquisition key, if any, is wrapped in a
 * MultiPhotoAcquisitionKeysJobResult.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
    using DevExpress.Xpo;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Logging;
    using ValnoRa.DiLand.Library.Domain;
    using System.Collections.Generic;

    public class ImportEventPhotosFromFolder : Job
    {
        private readonly DirectoryInfoEx directory;
        private readonly string group;
        /// <summary>
        /// The constructor always replaces this initial value.
        /// </summary>
        private readonly ImportEventPhotosStrategy strategy = ImportEventPhotosStrategy.ImportOnlyNewPhotos;

        public ImportEventPhotosFromFolder(string directory, string group, ImportEventPhotosStrategy strategy)
        {
            this.directory = new DirectoryInfoEx(directory);
            this.group = group;
            this.strategy = strategy;
            // The same logger is handed to the inner import job, so both write to one log.
            base.Logger = LogManager.GetLogger(this);
        }

        protected override void OnExecute()
        {
            // A missing folder leaves Result unset.
            if (this.directory.Exists)
            {
                List<object> photoAcquisitionKeys = new List<object>();
                using (UnitOfWork uow = new UnitOfWork())
                {
                    Event currentEvent = Settings.GetSettings(uow).CurrentEvent;
                    // Only the two default products are required; the default frames are passed as
                    // they are, possibly null.
                    if ((currentEvent.DefaultProductForHorizontalPhotos != null) && (currentEvent.DefaultProductForVerticalPhotos != null))
                    {
                        JobExecution jobExecution = new ImportEventPhotosJob(uow, currentEvent, string.Empty, null, this.directory.FullName, this.group, currentEvent.DefaultProductForHorizontalPhotos, currentEvent.DefaultFrameForHorizontalPhotos, currentEvent.DefaultProductForVerticalPhotos, currentEvent.DefaultFrameForVerticalPhotos, string.Empty, new List<EventTag>()) { Strategy = this.strategy, Logger = base.Logger }.Execute();
                        // A key is collected only when the inner result is a
                        // CreatePhotoAcquisitionJobResult. Otherwise, or when the default products
                        // are missing, Result holds an empty list.
                        CreatePhotoAcquisitionJobResult createPhotoAcquisitionsResult = jobExecution.Result as CreatePhotoAcquisitionJobResult;
                        if (createPhotoAcquisitionsResult != null)
                        {
                            photoAcquisitionKeys.Add(createPhotoAcquisitionsResult.PhotoAcquisitionKey);
                        }
                    }
                    else
                    {
                        base.Logger.Error("Non ci sono prodotti predefiniti per l'evento!", null, null);
                    }
                }
                base.Result = new MultiPhotoAcquisitionKeysJobResult(photoAcquisitionKeys);
            }
        }
    }
}
