/*
 * Event-photo order-line image whose original is the photo's chosen original file but whose
 * rendered image is the photo's prepared file.
 */
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    public class PreparedEventPhotoOrderLineImage : EventPhotoOrderLineImage
    {
        #region Constructors and other methods

        public PreparedEventPhotoOrderLineImage(Session session) : base(session)
        {
        }


        #endregion

        public override FileInfoEx GetOriginalImageFile()
        {
            return this.EventPhoto.OriginalFullFileToUse;
        }

        protected override FileInfoEx GetImageFile(bool isPreview, Size imagePixelSize)
        {
            // The prepared file is refreshed on every request, preview or not, before it is
            // returned.
            this.EventPhoto.UpdatePreparedFile();
            return this.EventPhoto.PreparedFile;
        }
    }
}
