/*
 * Abstract persisted graphic whose image files live on disk in a repository directory chosen by
 * its category's GraphicType. The full, thumbnail and tiny variants are located by building a file
 * name from FileName, a variant tag and Version. The image properties load a bitmap from that
 * path. AfterImport is an empty hook that subclasses override. New elements start visible.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using System;
    using System.Windows.Media.Imaging;

    using DevExpress.Xpo;

    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;

    public abstract class GraphicElement : DomainObject {

        public GraphicElement(Session session)
            : base(session) {
        }

        [Association]
        public GraphicCategory Category {
            get { return GetPropertyValue<GraphicCategory>("Category"); }
            set { SetPropertyValue<GraphicCategory>("Category", value); }
        }

        public string FileName {
            get { return GetPropertyValue<string>("FileName"); }
            set { SetPropertyValue<string>("FileName", value); }
        }

        public FileInfoEx FullFile {
            get { return GetFile("FULL"); }
        }

        /// <summary>
        /// Calls ImagingUtils every time the property is read, and nothing is held in this class
        /// between reads.
        /// </summary>
        public BitmapSource FullImage {
            get { return ImagingUtils.GetBitmapImage(FullFile.FullName, true); }
        }

        public int Height {
            get { return GetPropertyValue<int>("Height"); }
            set { SetPropertyValue<int>("Height", value); }
        }

        public string Name {
            get { return this.GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        public FileInfoEx ThumbFile {
            get { return GetFile("THUMB"); }
        }

        public BitmapSource ThumbImage {
            get { return ImagingUtils.GetBitmapImage(ThumbFile.FullName, true); }
        }

        public FileInfoEx TinyFile {
            get { return GetFile("TINY"); }
        }

        public BitmapSource TinyImage {
            get { return ImagingUtils.GetBitmapImage(TinyFile.FullName, true); }
        }

        /// <summary>
        /// Part of every variant file name, so changing it points all three file properties at
        /// different files.
        /// </summary>
        public int Version {
            get { return GetPropertyValue<int>("Version"); }
            set { SetPropertyValue<int>("Version", value); }
        }

        public bool Visible {
            get { return GetPropertyValue<bool>("Visible"); }
            set { SetPropertyValue<bool>("Visible", value); }
        }

        public int Width {
            get { return GetPropertyValue<int>("Width"); }
            set { SetPropertyValue<int>("Width", value); }
        }

        public override void AfterConstruction() {
            base.AfterConstruction();
            Visible = true;
        }

        public virtual void AfterImport() {
        }

        /// <summary>
        /// Requires Category to be set, because its GraphicType is read directly.
        /// </summary>
        private DirectoryInfoEx GetDirectory() {
            switch (Category.GraphicType) {
                case GraphicType.Background:
                    return DiLandRepository.Current.BackgroundsDirectory;
                case GraphicType.Foreground:
                    return DiLandRepository.Current.ForegroundsDirectory;
                case GraphicType.Clipart:
                    return DiLandRepository.Current.ClipartsDirectory;
                case GraphicType.Mask:
                    return DiLandRepository.Current.MasksDirectory;
                // A GraphicType with no case yields null, and GetFile then has no directory to
                // resolve against.
                default:
                    return null;
            }
        }

        /// <summary>
        /// fileType is the variant tag, which is FULL, THUMB or TINY from the file properties
        /// above.
        /// </summary>
        private FileInfoEx GetFile(string fileType) {
            string extension = System.IO.Path.GetExtension(FileName);
            // For example, FileName "sunset.jpg" with tag "THUMB" and Version 7 gives
            // "sunset_THUMB_00000007.jpg". Version is zero-padded to eight digits, and the
            // original extension follows the tag.
            return GetDirectory().GetChildFile(String.Format("{0}_{1}_{2:00000000}{3}", System.IO.Path.GetFileNameWithoutExtension(FileName), fileType, Version, extension));
        }

    }

}
