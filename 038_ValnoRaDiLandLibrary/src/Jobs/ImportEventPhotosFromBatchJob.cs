/*
 * Imports edited photos back from a directory of JPEGs named by GlobalUniqueId, as written by
 * ExportEventPhotosForBatchJob. Each file whose name parses as a GUID and matches an EventPhoto
 * overwrites that photo's ModifiedOriginalFullFile. Then the photo and each photo duplicated from
 * it get a version bump, lose their tiny and thumb files and are reloaded. Database changes go
 * through one unit of work, committed after the loop, and the touched photos are returned in the
 * result.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System;
using System.Windows;
using Rebex.Net;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ImportEventPhotosFromBatchJob : Job
    {
        private readonly DirectoryInfoEx sourceDirectory;

        public ImportEventPhotosFromBatchJob(string sourceDirectory)
        {
            this.sourceDirectory = new DirectoryInfoEx(sourceDirectory, true);
        }

        /// <summary>
        /// The maximum counts every .jpg file, including skipped ones. OnExecute increments
        /// progress once per file either way, so the count matches.
        /// </summary>
        protected override int GetProgressMaximum()
        {
            return this.sourceDirectory.GetFiles("*.jpg").Count;
        }

        protected override void OnExecute()
        { 
            var result = new ImportEventPhotosFromBatchJobResult();
            using (var unitOfWork = new UnitOfWork())
            {
                foreach (var file in this.sourceDirectory.GetFiles("*.jpg"))
                {
                    CheckStatus();

                    // Names that are not GUIDs, and GUIDs with no matching photo, are skipped
                    // without logging.
                    var idString = Path.GetFileNameWithoutExtension(file.FullName);

                    Guid parsedGuid;
                    if (Guid.TryParse(idString, out parsedGuid))
                    {
                        // The lookup uses the file name string as is, and parsing only validates
                        // it.
                        var photo = unitOfWork.FindObject<EventPhoto>(new BinaryOperator("GlobalUniqueId", idString));
                        if (photo != null)
                        {
                            file.CopyTo(photo.ModifiedOriginalFullFile.FullName, true);

                            var photos = new List<EventPhoto> { photo };
                            photos.AddRange(photo.PhotosDuplicatedFromThisPhoto);

                            // Each duplicate is treated like the photo itself: its version is
                            // bumped, its tiny and thumb files are deleted, and it is reloaded.
                            foreach (var p in photos)
                            {
                                p.Version++;
                                p.OriginalTinyFile.SafeDelete();
                                p.OriginalThumbFile.SafeDelete();
                                p.Load();
                            }
                            result.ImportedPhotos.AddRange(photos);
                        }
                    }

                    IncrementProgressValue();
                }
                unitOfWork.CommitChanges();
            }
            Result = result;
        }
    }

    public class ImportEventPhotosFromBatchJobResult : JobResult
    {
        public List<EventPhoto> ImportedPhotos { get; private set; }

        public ImportEventPhotosFromBatchJobResult()
        {
            ImportedPhotos = new List<EventPhoto>();
        }
    }
}
