/*
 * Describes a background picture by Id and text color. Only those two values are serialized; the
 * full, icon and tiny image files are worked out from Id in the repository's backgrounds directory
 * each time they are read.
 */
using System.IO;
using System.Runtime.Serialization;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    [DataContract]
    public class ProductBackground
    {
        public FileInfoEx FullFile
        {
            get { return GetFile(".jpg"); }
        }

        public FileInfoEx IconFile
        {
            get { return GetFile("-ICON.jpg"); }
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string TextColor { get; set; }

        public FileInfoEx TinyFile
        {
            get { return GetFile("-TINY.jpg"); }
        }

        #region Helpers

        /// <summary>
        /// Drops any extension from Id and appends the suffix, so an Id of "sea.png" gives
        /// "sea-ICON.jpg" for the icon.
        /// </summary>
        private FileInfoEx GetFile(string ext)
        {
            var file = Path.GetFileNameWithoutExtension(Id) + ext;
            var directory = DiLandRepository.Current.BackgroundsDirectory;
            return directory.GetChildFile(file);
        }

        #endregion
    }
}
