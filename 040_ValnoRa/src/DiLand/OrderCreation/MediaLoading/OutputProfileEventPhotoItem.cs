/*
 * Wraps an event photo that already exists as a local file, so nothing is downloaded or copied:
 * Copy only sets Copied, FullFile is null and every image request returns eventPhoto.GetFile().
 * The constructor calls Initialize, which reads the pixel size from that file and resets the crop,
 * and order lines refer to the photo by its Oid rather than by a file name.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    internal class OutputProfileEventPhotoItem : PhotoItem
    {
        private readonly string fullFileName;
        private readonly bool isCloned;
        private OrderableEventPhoto eventPhoto;

        public OutputProfileEventPhotoItem(Order order, MediaGroup parent, OrderableEventPhoto eventPhoto, 
            bool isCloned = false)
            : base(order, parent)
        {
            this.eventPhoto = eventPhoto;
            // A new GUID name per instance, so each clone gets a different one.
            this.fullFileName = Guid.NewGuid().ToString() + ".jpg";
            this.isCloned = isCloned;
            Initialize();
        }

        public override string ComparisionId => eventPhoto.Oid.ToString();

        public override bool Exists => true;

        public override FileInfoEx FullFile => null;

        public override string GroupComparisionId => eventPhoto.Oid.ToString();

        public override bool LowQuality => false;

        public override string Name => eventPhoto.Name;

        public override string SortId => eventPhoto.SortId;

        protected override string FullFileName => fullFileName;

        public override void Copy()
        {
            Copied = true;
        }

        /// <summary>
        /// The reduced file and the display file are the same event photo file, whatever width is
        /// asked for.
        /// </summary>
        public override FileInfoEx GetReducedFile()
        {
            return eventPhoto.GetFile();
        }

        protected override OrderLineImage CreateOrderLineImage()
        {
            return new OutputProfileEventPhotoOrderLineImage(order.Session) { EventPhotoOid = eventPhoto.Oid };
        }

        protected override PhotoItem GetClonedInternal()
        {
            return new OutputProfileEventPhotoItem(order, Parent, eventPhoto, true);
        }

        protected override FileInfoEx GetFileToUseByWidth(int width)
        {
            return eventPhoto.GetFile();
        }

        protected override void InitializeInternal()
        {
            base.InitializeInternal();
            this.PixelSize = ImagingUtils.GetImageSizeInPixel(this.eventPhoto.GetFile().FullName);
            ResetCrop();
        }
    }
}
