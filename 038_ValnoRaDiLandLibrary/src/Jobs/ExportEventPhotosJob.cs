/*
 * Exports event photos into a destination directory, optionally split into subdirectories by
 * group, photographer or tag. For each photo, GetDirectoryNames yields the target subdirectories.
 * When framing, cropping, commands or a size limit apply, the photo is rendered once through
 * EventPhoto.Export into the first directory, and the other directories receive copies of that
 * file. Otherwise the source file itself is copied to every directory.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System;
using System.Windows;
using Rebex.Net;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.Base.IO;
using System.Collections;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ExportEventPhotosJob : CollectionJob<EventPhoto>
    {
        private readonly bool applyCommands;
        private readonly ExportEventPhotoCropMode cropMode;
        private readonly DirectoryInfoEx destinationDirectory;
        private readonly ExportEventDrariNooryStructure directoryStructure;
        private readonly int maxSize;
        private readonly Session session;

        public ExportEventPhotosJob(Session session, ICollection<EventPhoto> eventPhotos, string destinationDirectory, ExportEventPhotoCropMode cropMode, bool applyCommands, int maxSize, ExportEventDrariNooryStructure directoryStructure)
            : base(eventPhotos)
        {
            this.session = session;
            this.destinationDirectory = new DirectoryInfoEx(destinationDirectory, true);
            this.cropMode = cropMode;
            this.applyCommands = applyCommands;
            this.maxSize = maxSize;
            this.directoryStructure = directoryStructure;
        }

        protected override void ExecuteOnItem(EventPhoto item)
        {
            item.Load();

            // Original mode reads OriginalFullFile, and every other mode reads
            // OriginalFullFileToUse.
            var calculateGenericStream = cropMode != ExportEventPhotoCropMode.Original;
            var sourceFile = (calculateGenericStream)
                                 ? item.OriginalFullFileToUse
                                 : item.OriginalFullFile;
            var sourceFileFullName = sourceFile.FullName;

            var framed = cropMode == ExportEventPhotoCropMode.Framed;

            var recalculate = (framed || cropMode == ExportEventPhotoCropMode.Cropped);

            var photoName = item.DisplayedName + ".jpg";

            // Holds the path that later directories copy from. Example: with maxSize 0, cropMode
            // Original and applyCommands false, it is the source path, so each directory gets a
            // straight copy. With maxSize 1600 it stays null, and the first directory triggers
            // Export.
            string singleDestinationFullName = null;
            if ((maxSize == 0) && !recalculate && !framed && !applyCommands)
            {
                singleDestinationFullName = sourceFileFullName;
            }                

            foreach (var directoryName in GetDirectoryNames(item))
            {
                var specificDestinationDirectory = destinationDirectory;

                // An empty or null name means the destination root itself.
                if (!string.IsNullOrEmpty(directoryName))
                {
                    specificDestinationDirectory = specificDestinationDirectory.GetChildDirectory(directoryName);
                }
                var destinationFilename = specificDestinationDirectory.GetChildFile(photoName);
                // This branch runs only for the first directory when processing is required, and
                // its output becomes the copy source for the rest. If the source is missing or
                // Export throws, the error is logged. Later directories copy only when that file
                // exists and log an error otherwise.
                if (singleDestinationFullName == null)
                {
                    singleDestinationFullName = destinationFilename.FullName;
                    if (File.Exists(sourceFileFullName))
                    {
                        try
                        {
                            item.Export(sourceFile, destinationFilename, cropMode, applyCommands, maxSize);
                        } catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    } else
                    {
                        Logger.Error("Il file sorgente non esiste", LogParams.Add("File", sourceFileFullName));
                    }
                } else
                {
                    if (File.Exists(singleDestinationFullName))
                    {
                        File.Copy(singleDestinationFullName, destinationFilename.FullName, true);
                    } else
                    {
                        Logger.Error("Il file non esiste", LogParams.Add("File", singleDestinationFullName));
                    }
                }
            }
        }

        /// <summary>
        /// Yields the subdirectory names for a photo, where an empty string stands for the root.
        /// Group mode yields photo.Group as is. Photographer mode falls back to the root when
        /// either the participation or the photographer is null. Tag mode yields one name per tag,
        /// so a photo with three tags is written three times and a photo with no tags is not
        /// exported.
        /// </summary>
        private IEnumerable<string> GetDirectoryNames(EventPhoto photo)
        {
            switch (directoryStructure)
            {
                case ExportEventDrariNooryStructure.Group:
                    yield return photo.Group;
                    break;
                case ExportEventDrariNooryStructure.EventPhotographer:
                    if ((photo.Partecipation != null) && (photo.Partecipation.Photographer != null))
                    {
                        yield return photo.Partecipation.Photographer.Name;
                    } else
                    {
                        yield return string.Empty;
                    }
                    break;
                case ExportEventDrariNooryStructure.EventTag:
                    foreach (var tag in photo.Tags)
                    {
                        yield return tag.Name;
                    }
                    break;
                case ExportEventDrariNooryStructure.None:
                    yield return string.Empty;
                    break;
            }
        }
    }
}
