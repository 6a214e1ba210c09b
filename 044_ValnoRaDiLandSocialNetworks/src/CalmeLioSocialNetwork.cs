/*
 * Serves a local folder tree as a photo network. Login picks a per-user subdirectory of the root
 * folder, and GetAlbums turns each subfolder of it into an album and each .jpg inside into a
 * photo. Login must succeed before GetAlbums, which reads the userDirectory that Login sets.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Web;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.SocialNetworks
{
    public class CalmeLioSocialNetwork : ValnoRa.DiLand.SocialNetworks.SocialNetwork
    {
        private readonly DirectoryInfoEx directory;
        private DirectoryInfoEx userDirectory;
        private string password = String.Empty;

        string username = String.Empty;

        public CalmeLioSocialNetwork(string directoryFullPath)
        {
            directory = new DirectoryInfoEx(directoryFullPath, true);
        }

        public bool SupportsUpload { get { return true; } }
        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            List<SocialNetworkAlbum> retorno = new List<SocialNetworkAlbum>(); ;

            foreach (DirectoryInfoEx subDir in userDirectory.GetDirectories("*"))
            {
                SocialNetworkAlbum album = new SocialNetworkAlbum(subDir.Name);
                foreach (FileInfoEx file in subDir.GetFiles("*.jpg"))
                {
                    Size size = Base.Imaging.ImagingUtils.GetImageSizeInPixel(file.FullName);
                    int width = (int)size.Width;
                    int height = (int)size.Height;
                    UriBasedSocialNetworkPhoto photo = new UriBasedSocialNetworkPhoto(file.Name, width, height);
                    // Each photo gets two local URIs: the sibling .thumb file ranked 1 and the
                    // .jpg itself ranked 100, so for a.jpg the thumb is a.thumb.
                    photo.AddPhotoUri(new Uri(file.GetFileWithChangedExtension(".thumb").FullName), 1);
                    photo.AddPhotoUri(new Uri(file.FullName), 100);
                    album.Photos.Add(photo);
                }
                retorno.Add(album);
            }

            return retorno;
        }

        public bool Login(string username, string password)
        {
            // The folder name joins both credentials, so Login("user", "pw") looks for user_pw; a
            // name holding characters not allowed in file names is rejected before any disk
            // access.
            string dirname = username + "_" + password;
            if (dirname.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                return false;
            userDirectory = directory.GetChildDirectory(dirname,false);
            // Returns false when no such folder exists, though userDirectory has already been
            // replaced.
            return userDirectory.Exists;
        }

        public override void Logout()
        {
        }
    }
}
