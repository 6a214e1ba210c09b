/*
 * Mirrors a directory tree of event images into a local cache. For each folder it writes a resized
 * JPEG and a 200x200 thumbnail for each image, and records image metadata in a FileDetails.txt
 * properties file. It then deletes local files and subfolders whose names no longer match the
 * source. OnExecute starts the walk only when the source directory exists, and PrepareCache
 * recurses into every subfolder except one named _Cache. Each per-item step runs through
 * ExecuteSafeAction, so a failure on one file or folder is logged and the walk continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.ZenmeNix.Flexy.Calendars;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Componente di preparazione della cache degli eventi
    /// </summary>
    public class PrepareEventsCacheJob : Job
    {
        private readonly DirectoryInfoEx eventsDir;
        private readonly DirectoryInfoEx localCacheDirectory;

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="eventsDir"></param>
        /// <param name="localCacheDirectory"></param>
        public PrepareEventsCacheJob(String eventsDir, String localCacheDirectory)
        {
            this.eventsDir = new DirectoryInfoEx(eventsDir, false);
            this.localCacheDirectory = new DirectoryInfoEx(localCacheDirectory, true);
        }

        protected override void OnExecute()
        {
            //Se la directory eventi esiste
            if (eventsDir.Exists)
            {
                //Preparo la cache
                PrepareCache(eventsDir, localCacheDirectory);
            }
        }

        /// <summary>
        /// Esecuzione di un'azione
        /// </summary>
        /// <param name="action"></param>
        private void ExecuteSafeAction(Action action)
        {
            // CheckStatus runs before every item and sits outside the try, so an exception it
            // raises is not swallowed by the catch below.
            CheckStatus();

            //Eseguo l'azione
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Controllo la validità del file da copiare
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool IsValid(FileInfoEx file)
        {
            // escludo file di sistema, nascosti o che iniziano con il punto
            if (file.IsSystem
                || file.IsHidden
                || file.Name.StartsWith("."))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Preparo la cache di ogni evento
        /// </summary>
        /// <param name="remoteDir"></param>
        /// <param name="localDir"></param>
        private void PrepareCache(DirectoryInfoEx remoteDir, DirectoryInfoEx localDir)
        {
            // These name lists decide what survives the cleanup loops: any local file or subfolder
            // whose name is not recorded here is deleted.
            List<String> files = new List<String>();
            List<String> dirs = new List<String>();

            FileInfoEx propsFile = localDir.GetChildFile("FileDetails.txt");
            // Recording the properties file's own name keeps the cleanup from deleting it.
            files.Add(propsFile.Name);
            Props props = new Props(propsFile.FullName);

            //Copio i file
            ICollection<FileInfoEx> remoteFiles = remoteDir.GetFiles("*.jpg");
            // Files named exactly Icon and Image are cached too when present, in addition to the
            // *.jpg matches.
            FileInfoEx icon = remoteDir.GetChildFile("Icon");
            if (icon.Exists)
            {
                remoteFiles.Add(icon);
            }
            FileInfoEx image = remoteDir.GetChildFile("Image");
            if (image.Exists)
            {
                remoteFiles.Add(image);
            }

            foreach (FileInfoEx remoteFile in remoteFiles)
            {
                ExecuteSafeAction(() =>
                {
                    //Se il file è valido
                    if (IsValid(remoteFile))
                    {
                        FileInfoEx imagesFile = localDir.GetChildFile(remoteFile.Name);
                        FileInfoEx thumbFile = imagesFile.GetFileWithChangedExtension(".thumb");
                        // Both names are recorded before any conversion, so existing local copies
                        // are kept even if the conversion below throws. Files rejected by IsValid
                        // are never recorded, so their local copies are deleted later.
                        files.Add(imagesFile.Name);
                        files.Add(thumbFile.Name);

                        //Se il file non esiste o è diverso nella dimensione
                        Int64 length = props.GetProperty<Int64>(remoteFile.Name, "Length", 0);
                        // A file is rebuilt when either cached copy is missing or its size differs
                        // from the stored Length. With no stored entry the default 0 applies, so a
                        // 350000-byte photo seen for the first time fails the check and gets
                        // cached.
                        if (!imagesFile.Exists || !thumbFile.Exists || remoteFile.Length != length)
                        {
                            Logger.Info("CACHE FILE", LogParams.Add("RemoteFile", remoteFile.FullName));

                            Int32 maxWidth = 1280;
                            Int32 maxHeight = 1024;

                            //Recupero le dimensioni dell'immagine
                            System.Windows.Size imageSize = ImagingUtils.GetImageSizeInPixel(remoteFile.FullName);
                            //Recupero i dati opzionali se presenti
                            Int32 angle = ImagingUtils.GetExifRotationAngle(remoteFile.FullName);
                            DateTime? dataTaken = ImagingUtils.GetExifDateTaken(remoteFile.FullName);

                            //Scrivo le dimensioni nel file
                            props.SetProperty(remoteFile.Name, "Width", (Int32)imageSize.Width);
                            // Width and Height are the source image's pixel size, truncated to
                            // Int32.
                            props.SetProperty(remoteFile.Name, "Height", (Int32)imageSize.Height);
                            props.SetProperty(remoteFile.Name, "Angle", angle); //Correzione angolo di rotazione
                            // The stored Length lets the next run skip an unchanged file. The
                            // properties file is saved after each rebuilt image, so entries for
                            // earlier images persist even if a later one fails.
                            props.SetProperty(remoteFile.Name, "Length", remoteFile.Length);
                            // CachedFileWidth stores the 1280 limit, not the actual width of the
                            // resized image.
                            props.SetProperty(remoteFile.Name, "CachedFileWidth", maxWidth);

                            //Se la foto ha dei dati opzionali
                            if (dataTaken.HasValue)
                            {
                                props.SetProperty(remoteFile.Name, "DateTaken", dataTaken.Value);
                            }

                            //Carico l'immagine in locale effettuandone il resize
                            using (IImage resizedImage = ImagingUtils.OpenResizedImage(remoteFile.FullName, new System.Windows.Size(maxWidth, maxHeight), ImageDecodeResizeMode.Inner, 0))
                            {
                                // The cached image is saved before Rotate, so it keeps the source
                                // orientation and the stored Angle describes the correction. Only
                                // the thumbnail, made from the same resized image after rotating
                                // and resizing to 200x200, has the rotation applied.
                                resizedImage.Save(imagesFile.FullName, ImageFileFormat.Jpeg, 90);
                                resizedImage.Rotate(angle); //Correzione angolo di rotazione
                                resizedImage.Resize(new System.Windows.Size(200, 200));
                                resizedImage.Save(thumbFile.FullName, ImageFileFormat.Jpeg, 90);
                            }

                            //Salvo
                            props.Save(propsFile.FullName);
                        }
                    }
                });
            }

            //Cancello i file in più
            foreach (FileInfoEx localFile in localDir.GetFiles("*"))
            {
                ExecuteSafeAction(() =>
                {
                    // This also removes cached copies of images that were deleted from the source.
                    if (!files.Contains(localFile.Name))
                    {
                        Logger.Info("DELETE FILE", LogParams.Add("LocalFile", localFile.FullName));
                        localFile.SafeDelete();
                    }
                });
            }

            //Copio le directory
            foreach (DirectoryInfoEx remoteSubDir in remoteDir.GetDirectories("*"))
            {
                ExecuteSafeAction(() =>
                {
                    // The comparison ignores case, so _CACHE is skipped as well. Skipped names are
                    // not added to dirs, so a local folder with that name is removed by the
                    // cleanup below.
                    Boolean isCache = remoteSubDir.Name.Equals("_Cache", StringComparison.OrdinalIgnoreCase);
                    if (!isCache)
                    {
                        dirs.Add(remoteSubDir.Name);
                        // Each call mirrors one level of the remote tree. An exception from the
                        // child call is caught and logged by this action, so sibling folders are
                        // still processed.
                        PrepareCache(remoteSubDir, localDir.GetChildDirectory(remoteSubDir.Name));
                    }
                });
            }

            //Cancello le directory in più
            foreach (DirectoryInfoEx localSubDir in localDir.GetDirectories("*"))
            {
                ExecuteSafeAction(() =>
                {
                    if (!dirs.Contains(localSubDir.Name))
                    {
                        Logger.Info("DELETE DIR", LogParams.Add("LocalDir", localSubDir.FullName));
                        localSubDir.SafeDelete();
                    }
                });
            }
        }
    }
}
