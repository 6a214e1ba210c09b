/*
 * Copies every image of the current order into a local photo storage folder nested by user and
 * album, and writes a small JPEG thumbnail beside each copy. OnExecute reads the user name,
 * password and album name from the shared view state and passes each folder name through
 * GetRelativeChildName. It then purges empty lines before walking each line's images.
 * GetRelativeChildName rejects rooted names and dot-only ".." segments.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    class PhotoStoragePreparationViewStep : ExecuteRelayJobViewStep
    {
        #region ViewStep logic

        protected override void OnExecute()
        {
            DirectoryInfoEx photoStorageDirectory = DiLandApp.Core.FileSystemEntries.DefaultLocalPhotoStorageDirectory;

            #region Directory dell'utente

            // The user folder name joins user name and password with an underscore, e.g. "u" and
            // "p" give "u_p".
            string userName = ViewNavigator.ViewState.PhotoStorageUserName + "_"
                                  + ViewNavigator.ViewState.PhotostoragePassword;
            DirectoryInfoEx userDirectory = photoStorageDirectory.GetChildDirectory(GetRelativeChildName(userName));
            #endregion
            #region Directory degli album
            string albumName = ViewNavigator.ViewState.PhotoStorageAlbumName;
            DirectoryInfoEx albumsDirectory = userDirectory.GetChildDirectory(GetRelativeChildName(albumName));

            #endregion

            Order order = ViewNavigator.ViewState.Order;

            // Purging first keeps emptied lines out of the loop below.
            order.PurgeEmptyLines();

            foreach (OrderLine line in order.Lines)
            {
                foreach (OrderLineImage image in line.GetImages())
                {
                    FileInfoEx fileInPub = image.GetImageFilePub(new Size(1000, 1000));
                    // GetUniqueChildFile derives the target from image.Name inside the album
                    // folder.
                    FileInfoEx savedImageFile = albumsDirectory.GetUniqueChildFile(image.Name );

                    // Overwrite is true, so an existing file at that path is replaced.
                    fileInPub.CopyTo(savedImageFile.FullName, true);

                    #region Thumbnail
                    // creo anche il thumbnail
                    using (IImage thumnail = ImagingUtils.OpenResizedImage(savedImageFile.FullName, new Size(100, 100), ImageDecodeResizeMode.Inner, 0.0))
                    {
                        // The thumbnail is saved as JPEG at quality 90, with the ".thumb"
                        // extension replacing the original one.
                        thumnail.Save(savedImageFile.GetFileWithChangedExtension(".thumb").FullName, ImageFileFormat.Jpeg, 90);
                    }
                    #endregion
                }
            }
        }
        #endregion

        internal static string GetRelativeChildName(string name)
        {
            // A null name is returned as is, without checks.
            if (name == null)
                return name;

            if (System.IO.Path.IsPathRooted(name))
                throw new ArgumentException("Nome di cartella non valido: " + name);

            foreach (string segment in name.Split(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar))
            {
                // A segment fails only if it contains ".." and holds nothing but dots and spaces,
                // e.g. ".." or " .. " throw, while "a..b" passes.
                if (segment.Contains("..") && segment.Trim(' ', '.').Length == 0)
                    throw new ArgumentException("Nome di cartella non valido: " + name);
            }

            return name;
        }

    }
}
