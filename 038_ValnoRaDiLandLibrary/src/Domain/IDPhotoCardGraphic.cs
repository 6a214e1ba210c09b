using System;
using System.IO;
using System.Windows;
using DevExpress.Xpo;
using Newtonsoft.Json;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A graphic (PNG or PSD of the ID photo card graphics folder) that a card or a page is laid
    /// out on: Prepare measures it and writes the description of its frames beside it, in the
    /// folder named DirectoryName.
    /// </summary>
    public class IDPhotoCardGraphic : PresentationItem, IGraphicItemToPrepare
    {
        public IDPhotoCardGraphic(Session session)
            : base(session)
        { }

        public string DirectoryName
        {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue("DirectoryName", value); }
        }

        /// <summary>
        /// The id of the graphic's layout among the layouts a composition offers.
        /// </summary>
        public Guid FlexyGlobalUniqueId
        {
            get { return GetPropertyValue<Guid>("FlexyGlobalUniqueId"); }
            set { SetPropertyValue("FlexyGlobalUniqueId", value); }
        }

        [Exportable(FileInFolder = "IDPhotoCardGraphics")]
        public string Graphic
        {
            get { return GetPropertyValue<string>("Graphic"); }
            set { SetPropertyValue("Graphic", value); }
        }

        public FileInfoEx GraphicFile
        {
            get { return DiLandRepository.Current.IDPhotoCardGraphicsDirectory.GetChildFile(Graphic); }
        }

        public bool HasToPrepare
        {
            get { return GetPropertyValue<bool>("HasToPrepare"); }
            set { SetPropertyValue("HasToPrepare", value); }
        }

        public int Height
        {
            get { return GetPropertyValue<int>("Height"); }
            set { SetPropertyValue("Height", value); }
        }

        [Exportable]
        public int Page
        {
            get { return GetPropertyValue<int>("Page"); }
            set { SetPropertyValue("Page", value); }
        }

        /// <summary>
        /// The folder of the graphic's prepared files.
        /// </summary>
        public DirectoryInfoEx PreparedDirectory
        {
            get { return DiLandRepository.Current.IDPhotoCardGraphicsDirectory.GetChildDirectory(DirectoryName.OrDefault(ReplicationId.ToString())); }
        }

        public int Version
        {
            get { return GetPropertyValue<int>("Version"); }
            set { SetPropertyValue("Version", value); }
        }

        public int Width
        {
            get { return GetPropertyValue<int>("Width"); }
            set { SetPropertyValue("Width", value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            FlexyGlobalUniqueId = Guid.NewGuid();
            Page = 1;
        }

        /// <summary>
        /// The frames of the graphic, as Prepare described them (none before).
        /// </summary>
        public IDPhotoCardGraphicInfo GetIDPhotoCardGraphicInfo()
        {
            FileInfoEx file = PreparedDirectory.GetChildFile("Info.json");
            return file.Exists ? JsonConvert.DeserializeObject<IDPhotoCardGraphicInfo>(File.ReadAllText(file.FullName)) : new IDPhotoCardGraphicInfo();
        }

        public void MarkToPrepare()
        {
            HasToPrepare = true;
            Settings.GetSettings(Session).HasToPrepareFrames = true;
        }

        /// <summary>
        /// Measures the graphic and describes it as two frames: the graphic itself as background
        /// and the photo in its transparent window.
        /// </summary>
        public void Prepare()
        {
            string fileName = GraphicFile.FullName;
            Size size = ImagingUtils.GetImageSizeInPixel(fileName);
            Width = (int)size.Width;
            Height = (int)size.Height;
            var window = ImagingUtils.GetImagePositionInsideFrame(fileName, 235);
            var info = new IDPhotoCardGraphicInfo();
            info.Frames.Add(new IDPhotoCardGraphicInfoFrame { Id = "1", Name = "Photo", IsUserPhoto = true, X = window.X, Y = window.Y, Width = window.Width, Height = window.Height });
            info.Frames.Add(new IDPhotoCardGraphicInfoFrame { Id = "0", Name = "Overlay", X = 0, Y = 0, Width = Width, Height = Height });
            PreparedDirectory.Require();
            GraphicFile.CopyTo(PreparedDirectory.GetChildFile(String.Format("{0}_0{1}", ReplicationId, GraphicFile.Extension)).FullName, true);
            File.WriteAllText(PreparedDirectory.GetChildFile("Info.json").FullName, JsonConvert.SerializeObject(info));
        }
    }
}
