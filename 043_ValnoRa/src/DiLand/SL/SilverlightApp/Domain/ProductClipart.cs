/*
 * Describes a clipart picture by its serialized Id and finds its full and tiny PNG files in the
 * repository's cliparts directory from that Id.
 */
using System.IO;
using System.Runtime.Serialization;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
	[DataContract]
    public class ProductClipart
    {
        public FileInfoEx FullFile
        {
            get { return GetFile(".png"); }
        }

        [DataMember]
        public string Id { get; set; }

        public FileInfoEx TinyFile
        {
            get { return GetFile("-TINY.png"); }
        }

        #region Helpers

        /// <summary>
        /// Any extension on Id is replaced, so "star.svg" becomes "star-TINY.png".
        /// </summary>
        private FileInfoEx GetFile(string ext)
        {
            var file = Path.GetFileNameWithoutExtension(Id) + ext;
            var directory = DiLandRepository.Current.ClipartsDirectory;
            return directory.GetChildFile(file);
        }

        #endregion
    }
}
