/*
 * Describes a picture frame by Id, with serialized measurements of the frame image and of the
 * photo window inside it. Prepare reads the full PNG through ImagingUtils and fills in those
 * measurements, so Id must be set and DiLandRepository.Current must be available first. The file
 * properties are resolved from Id in the frames directory on every read.
 */
using System.IO;
using System.Runtime.Serialization;using ValnoRa.Base.Collections;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    [DataContract]
    public class ProductFrame
    {
        public FileInfoEx FullFile
        {
            get { return GetFile(".png"); }
        }

        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Unlike GetFile, this keeps Id unchanged and only appends ".png".
        /// </summary>
        public string DisplayName
        {
            get { return Id + ".png"; }
        }

        public FileInfoEx TinyFile
        {
            get { return GetFile("-TINY.png"); }
        }

        public FileInfoEx ThumbFile
        {
            get { return GetFile("-THUMB.png"); }
        }

        [DataMember]
        public int FrameHeight { get; set; }

        [DataMember]
        public int FrameWidth { get; set; }

        [DataMember]
        public int ImageHeight { get; set; }

        [DataMember]
        public int ImageWidth { get; set; }

        [DataMember]
        public int ImageX { get; set; }

        [DataMember]
        public int ImageY { get; set; }

        [DataMember]
        public bool IsOverlay { get; set; }

        public FileInfoEx InsideCropFile
        {
            get { return GetFile("-INSIDE.png"); }
        }

        /// <summary>
        /// Fixed value that Prepare passes to ImagingUtils.GetImagePositionInsideFrame when it
        /// locates the photo window.
        /// </summary>
        public int IsNotTransparencyAlpha
        {
            get { return 235; }
        }

        #region Helpers

        private FileInfoEx GetFile(string ext)
        {
            var file = Path.GetFileNameWithoutExtension(Id) + ext;
            var directory = DiLandRepository.Current.FramesDirectory;
            return directory.GetChildFile(file);
        }

        #endregion
        
        public void Prepare()
        {
            string fileName = FullFile.FullName;
            Int32Rect imagePosition = ImagingUtils.GetImagePositionInsideFrame(fileName, IsNotTransparencyAlpha);
            System.Windows.Size size = ImagingUtils.GetImageSizeInPixel(fileName);

            this.ImageX = imagePosition.X;
            this.ImageY = imagePosition.Y;
            this.ImageWidth = imagePosition.Width;
            this.ImageHeight = imagePosition.Height;

            // The casts truncate the pixel size, so 799.6 becomes 799.
            this.FrameWidth = (int)size.Width;
            this.FrameHeight = (int)size.Height;

            // Overlay is set only when the window comes within 5 pixels of the frame on both axes:
            // a 1000x800 frame with a 996x797 window gives 1001 > 1000 and 802 > 800, so true.
            this.IsOverlay = this.ImageWidth + 5 > this.FrameWidth && this.ImageHeight + 5 > this.FrameHeight;
        }
    }
}
