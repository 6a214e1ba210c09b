/*
 * Represents one photo held by a remote kiosk app, identified by the Id from an XML element and
 * fetched through the KioskConnectAppServer it is given. Size and orientation come either from the
 * element itself, when it carries Width, or from a GetPhotoInfo call during InitializeInternal. In
 * the first case the rotation stays in Angle and is applied to the thumbnail; in the second it
 * moves to internalAngle and is burned into the original when CopyLocal runs. The thumbnail is
 * downloaded once into a DOWN_ file in the preview directory, and the original into a GUID-named
 * file in the full images directory, which then replaces the thumbnail as the file to display.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    internal class KioskConnectAppPhotoItem : PhotoItem
    {
        /// <summary>
        /// Shared by every instance and guarded by counterSyncObject, so fallback names keep
        /// increasing across all items in the process: the first unnamed photo becomes "1.jpg", the
        /// next "2.jpg".
        /// </summary>
        private static int counter = 0;
        private static object counterSyncObject = new object();
        private readonly FileInfoEx downloadedFile;
        private readonly FileInfoEx fullFile;
        private readonly string fullFileName;
        private readonly string name;
        private string id;
        private int internalAngle;
        private bool isAndroid;
        private XElement photoElement;
        private KioskConnectAppServer server;

        public KioskConnectAppPhotoItem(Order order, MediaGroup parent, XElement photoElement, KioskConnectAppServer server)
            : base(order, parent)
        {
            // The Name attribute must be present; only an empty value falls back to a generated
            // name.
            this.name = photoElement.Attribute("Name").Value;
            if (StringUtils.IsNullOrEmpty(this.name))
            {
                lock (counterSyncObject)
                {
                    counter++;
                    this.name = counter.ToString() + ".jpg";
                }
            }

            this.id = photoElement.Attribute("Id").Value;

            if (photoElement.Attribute("Width") != null)
            {
                // A Width attribute marks an element that already carries size and orientation,
                // and isAndroid later decides whether the thumbnail is rotated by Angle.
                this.isAndroid = true;
                int w, h, o;
                w = Int32.Parse(photoElement.Attribute("Width").Value);
                h = Int32.Parse(photoElement.Attribute("Height").Value);
                o = Int32.Parse(photoElement.Attribute("Orientation").Value);
                

                // Orientation 6 or 8 swaps the stored size: a 4000 by 3000 photo with orientation
                // 6 gets PixelSize 3000 by 4000 and Angle 90; any value other than 3, 6 or 8
                // leaves Angle untouched.
                this.PixelSize = new Size(w, h);
                if (o == 8)
                {
                    this.Angle = 270;
                    this.PixelSize = new Size(h, w);
                }
                else if (o == 6)
                {
                    this.PixelSize = new Size(h, w);
                    this.Angle = 90;
                }
                else if (o == 3) //ribaltata
                {
                    this.Angle = 180;
                }
            }

            // A fresh GUID name per instance, so a clone gets its own full file and downloads the
            // original again.
            this.fullFileName = Path.ChangeExtension(Guid.NewGuid().ToString(), ".jpg");
            this.fullFile = order.FullImagesDirectory.GetChildFile(this.fullFileName);
            

            this.server = server;
            this.downloadedFile = order.PreviewImagesDirectory.GetChildFile("DOWN_" + Guid.NewGuid().ToString() + ".jpg");

            this.photoElement = photoElement;
        }

        public override string ComparisionId => name;

        public override bool Exists => true;

        public override FileInfoEx FullFile => fullFile;

        /// <summary>
        /// All instances return the same constant, so every photo from this source compares as one
        /// group.
        /// </summary>
        public override string GroupComparisionId => "aaa";

        public override string Name => name;

        protected override string FullFileName => fullFileName;

        public override void Copy()
        {
            // Only selected photos are fetched, and an existing full file is not downloaded again.
            if (Selected && !fullFile.Exists)
            {
                CopyLocal();
                Copied = true;
                UpdateAfterDelayedCopy();
            }
        }

        public override void CopyLocal()
        {
            if (!fullFile.Exists)
            {
                // Downloading into a temporary sibling means fullFile only appears once it is
                // complete and, when needed, rotated.
                FileInfoEx tf = fullFile.Parent.GetNewTemporaryChildFile();
                server.DownloadOriginal(this.id, tf);
                // internalAngle is non-zero only after InitializeInternal fetched the orientation
                // from the server; the rotated result is saved as JPEG at quality 90.
                if (this.internalAngle != 0)
                {
                    using (IImage img = ImagingUtils.OpenImage(tf.FullName))
                    {
                        img.Rotate(this.internalAngle);
                        img.Save(this.fullFile.FullName, ImageFileFormat.Jpeg, 90);
                    }
                }
                else
                {
                    tf.CopyTo(fullFile.FullName, true);
                }
            }
        }

        public override void GenerateThumbnailInternal()
        {
            // The thumbnail is downloaded once per instance; later calls do nothing.
            if (!this.downloadedFile.Exists)
            {
                server.DownloadThumb(this.id, this.downloadedFile);
                // Only elements that carried Width at construction keep their rotation in Angle;
                // otherwise Angle was reset to 0 in InitializeInternal and the thumbnail is copied
                // as delivered.
                if (this.Angle != 0 && this.isAndroid)
                {
                    using (IImage img = ImagingUtils.OpenImage(downloadedFile.FullName))
                    {
                        img.Rotate(this.Angle);
                        img.Save(this.thumbFile.FullName, ImageFileFormat.Jpeg, 90);
                    }
                }
                else
                {
                    downloadedFile.CopyTo(thumbFile.FullName, true);
                }
                hasThumb = true;
            }
        }

        protected override OrderLineImage CreateOrderLineImage()
        {
            return new OrderImageOrderLineImage(this.order.Session) { OriginalFileName = this.name, FileName = this.fullFileName };
        }

        protected override PhotoItem GetClonedInternal()
        {
            // Built from the current photoElement, which after InitializeInternal is the element
            // returned by the server, so the clone takes the Width branch of the constructor.
            return new KioskConnectAppPhotoItem(this.order, this.Parent, this.photoElement, this.server);
        }

        /// <summary>
        /// The width is ignored: the full file wins once it exists, otherwise the downloaded
        /// thumbnail is used.
        /// </summary>
        protected override FileInfoEx GetFileToUseByWidth(int width)
        {
            if (this.fullFile.Exists)
                return this.fullFile;
            return this.downloadedFile;
        }

        protected override void InitializeInternal()
        {
            base.InitializeInternal();
            // Only elements without Width need the extra round trip to the server for size and
            // orientation.
            if (this.photoElement.Attribute("Width") == null)
            {
                this.photoElement = this.server.GetPhotoInfo(this.id);
                int w, h, o;
                w = Int32.Parse(this.photoElement.Attribute("Width").Value);
                h = Int32.Parse(this.photoElement.Attribute("Height").Value);
                o = Int32.Parse(this.photoElement.Attribute("Orientation").Value);
                this.PixelSize = new Size(w, h);
                if (o == 8)
                {
                    this.Angle = 270;
                    this.PixelSize = new Size(h, w);
                }
                else if (o == 6)
                {
                    this.PixelSize = new Size(h, w);
                    this.Angle = 90;
                }
                else if (o == 3) //ribaltata
                {
                    this.Angle = 180;
                }
                // The rotation is moved out of Angle so that CopyLocal rotates the original's
                // pixels instead of the item being rotated at display, while PixelSize already
                // holds the swapped size.
                this.internalAngle = (int)this.Angle;
                this.Angle = 0;
            }
        }
    }
}
