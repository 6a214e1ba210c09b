/*
 * An order line image that has no picture data of its own and takes its name, files and layout
 * from an EventPhoto found by the key in EventPhotoOid. Every lookup goes through GetEventPhoto,
 * which keeps the first photo it finds. When no photo is found, the names are empty and the files
 * are null. On save, the photo's rotation, size, crop and commands are copied onto the line once.
 */
using ValnoRa.Base.IO;
using System;
using System.Windows;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain {
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class OutputProfileEventPhotoOrderLineImage : OrderLineImage {

        public OutputProfileEventPhotoOrderLineImage(Session session) : base(session) { }

        /// <summary>
        /// The key is kept as a custom property, not a column, and is read by GetEventPhoto on each
        /// lookup until a photo has been cached.
        /// </summary>
        [Exportable, NonPersistent]
        public int EventPhotoOid {
            get { return GetCustomPropertyValue<int>("EventPhotoOid"); }
            set { SetCustomPropertyValue<int>("EventPhotoOid", value); }
        }

        public override string Name {
            get {
                EventPhoto eventPhoto = GetEventPhoto();
                return eventPhoto != null ? eventPhoto.DisplayedName : String.Empty;
            }
        }

        public override string OriginalName {
            get {
                EventPhoto eventPhoto = GetEventPhoto();
                return eventPhoto != null ? eventPhoto.OriginalFileName : String.Empty;
            }
        }

        public override FileInfoEx GetOriginalImageFile() {
            EventPhoto eventPhoto = GetEventPhoto();
            return eventPhoto != null ? eventPhoto.OriginalFullFileToUse : null;
        }

        /// <summary>
        /// isPreview and imagePixelSize play no part: the photo is loaded and its original file is
        /// returned for every request.
        /// </summary>
        protected override FileInfoEx GetImageFile(bool isPreview, Size imagePixelSize) {
            EventPhoto eventPhoto = GetEventPhoto();
            if (eventPhoto != null) {
                eventPhoto.Load();
                return eventPhoto.OriginalFullFileToUse;
            }
            else {
                return null;
            }
        }

        private EventPhoto cachedEventPhoto;
        /// <summary>
        /// A null lookup result is not cached, so a missing photo is searched for again on the next
        /// call; once a photo is found, the same instance is returned from then on.
        /// </summary>
        private EventPhoto GetEventPhoto() {
            if (cachedEventPhoto == null) {
                cachedEventPhoto = Session.GetObjectByKey<EventPhoto>(EventPhotoOid);
            }
            return cachedEventPhoto;
        }

        public bool Updated {
            get {
                return GetPropertyValue<bool>("Updated");
            }
            set {
                SetPropertyValue<bool>("Updated", value);
            }
        }

        protected override void OnSaving() {
            base.OnSaving();
            // Updated makes the copy run on the first save that finds a photo; later saves keep
            // any edits made on the line since then.
            if (!Updated) {
                EventPhoto eventPhoto = GetEventPhoto();
                if (eventPhoto != null) {

                    Angle = eventPhoto.RotationAngle;
                    // A rotated photo swaps the dimensions: a 4000 x 3000 photo with IsRotated
                    // gives Width 3000 and Height 4000.
                    if (eventPhoto.IsRotated) {
                        Height = eventPhoto.Width;
                        Width = eventPhoto.Height;
                    }
                    else {
                        Width = eventPhoto.Width;
                        Height = eventPhoto.Height;
                    }

                    FineRotationAngle = eventPhoto.FineRotationAngle;
                    CropX = eventPhoto.CropX;
                    CropY = eventPhoto.CropY;
                    CropWidth = eventPhoto.CropWidth;
                    CropHeight = eventPhoto.CropHeight;
                    ProductFrame = eventPhoto.ProductFrame;
                    // Marks the crop as chosen, since it now comes from the photo rather than from
                    // a default.
                    IsDefaultCropChanged = true;
                    Commands = eventPhoto.Commands;
                    DateTaken = eventPhoto.DateTaken;
                    Updated = true;
                }
            }
        }

    }
}
