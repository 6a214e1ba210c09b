/*
 * Event-photo order-line image that returns the photo's chosen original file both as its original
 * and for every preview or full request.
 */
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    public class OriginalEventPhotoOrderLineImage : EventPhotoOrderLineImage
    {
        public OriginalEventPhotoOrderLineImage(Session session)
            : base(session)
        {
        }

        public override FileInfoEx GetOriginalImageFile()
        {
            return this.EventPhoto.OriginalFullFileToUse;
        }

        protected override FileInfoEx GetImageFile(bool isPreview, Size imagePixelSize)
        {
            // Load runs on the photo before its file is read; GetOriginalImageFile skips this
            // step.
            this.EventPhoto.Load();
            return this.EventPhoto.OriginalFullFileToUse;
        }
    }
}
