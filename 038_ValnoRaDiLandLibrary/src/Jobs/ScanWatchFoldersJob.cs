/*
 * Scans the configured watch folders and imports their photos into the current event. For each
 * existing folder, it builds an ImportEventPhotosJob with the event's default horizontal and
 * vertical products and frames and the folder's group, then executes it synchronously. The photo
 * acquisition key from each result is collected into a MultiPhotoAcquisitionKeysJobResult. All
 * imports share one unit of work and this job's logger.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System.Windows;
using Rebex.Net;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.Base.IO;
using UnitOfWork = DevExpress.Xpo.UnitOfWork;
using System.Drawing.Imaging;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ScanWatchFoldersJob : Job
    {
        public ScanWatchFoldersJob()
        {
            Logger = LogManager.GetLogger(this);
        }

        protected override void OnExecute()
        {
            var result = new List<object>();
            using (var unitOfWork = new UnitOfWork())
            {
                foreach (var watchFolder in DomainHelper.GetWatchFolders(unitOfWork))
                {
                    CheckStatus();
                    // Folders whose directory does not exist are skipped without logging.
                    if (Directory.Exists(watchFolder.Directory))
                    {
                        // The current event is read again for each folder. If either default
                        // product is missing, the error is logged and the folder is skipped.
                        var currentEvent = Settings.GetSettings(unitOfWork).CurrentEvent;
                        if (currentEvent.DefaultProductForHorizontalPhotos != null && currentEvent.DefaultProductForVerticalPhotos != null)
                        {
                            // A null group becomes an empty string.
                            var group = watchFolder.Group ?? string.Empty;
                            var importJob = new ImportEventPhotosJob(unitOfWork, currentEvent, string.Empty, null, watchFolder.Directory, group, currentEvent.DefaultProductForHorizontalPhotos, currentEvent.DefaultFrameForHorizontalPhotos, currentEvent.DefaultProductForVerticalPhotos, currentEvent.DefaultFrameForVerticalPhotos, string.Empty, new List<EventTag>())
                                               {
                                                   Strategy = watchFolder.DeletePhotosAfterAcquisition ? ImportEventPhotosStrategy.ImportAndDelete : ImportEventPhotosStrategy.ImportOnlyNewPhotos,
                                                   Logger = Logger
                                               };
                            var jobExecution = importJob.Execute();
                            // A result of another type, or null, adds no key, so the list can hold
                            // fewer keys than there are folders, or none.
                            var jobResult = jobExecution.Result as CreatePhotoAcquisitionJobResult;
                            if (jobResult != null) result.Add(jobResult.PhotoAcquisitionKey);
                        } else
                        {
                            Logger.Error("Non ci sono prodotti predefiniti per l'evento!");
                        }
                    }
                }
            }
            Result = new MultiPhotoAcquisitionKeysJobResult(result);
        }
    }

    /// <summary>
    /// Holds the acquisition keys of the imports that returned one, in watch-folder order.
    /// </summary>
    public class MultiPhotoAcquisitionKeysJobResult : JobResult
    {
        public List<object> PhotoAcquisitionKeys { get; private set; }

        public MultiPhotoAcquisitionKeysJobResult(List<object> photoAcquisitionKeys)
        {
            PhotoAcquisitionKeys = photoAcquisitionKeys;
        }
    }
}
