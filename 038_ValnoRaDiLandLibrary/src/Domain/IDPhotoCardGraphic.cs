using System;
using System.Linq;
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

        /// <summary>
        /// The graphic whose file has the given name, or null.
        /// </summary>
        public static IDPhotoCardGraphic GetByGraphic(Session session, string fileName)
        {
            return new XPCollection<IDPhotoCardGraphic>(session).FirstOrDefault(x => Path.GetFileName(x.Graphic ?? string.Empty) == fileName);
        }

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

        /// <summary>
        /// Whether the graphic has a frame named Background, which takes a background the customer
        /// chooses.
        /// </summary>
        public bool SupportsBackgroundSelection()
        {
            return GetIDPhotoCardGraphicInfo().Frames.Any(x => "Background".Equals(x.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes the graphic to the file with each field's value drawn in the text frame of the
        /// same name, in the frame's colour and font.
        /// </summary>
        public void Render(System.Collections.Generic.IDictionary<string, string> fields, string fileName)
        {
            using (var bitmap = new System.Drawing.Bitmap(GraphicFile.FullName))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    foreach (var frame in GetIDPhotoCardGraphicInfo().Frames)
                    {
                        string text;
                        if (!frame.IsUserText || frame.Name == null || !fields.TryGetValue(frame.Name, out text))
                        {
                            continue;
                        }
                        var properties = frame.GetProperties();
                        var color = properties.Color.HasContent() ? System.Drawing.ColorTranslator.FromHtml(properties.Color) : System.Drawing.Color.Black;
                        using (var font = new System.Drawing.Font(properties.Font.OrDefault("Arial"), (float)Math.Max(1, frame.Height * 0.7), System.Drawing.GraphicsUnit.Pixel))
                        using (var brush = new System.Drawing.SolidBrush(color))
                        {
                            graphics.DrawString(text, font, brush, new System.Drawing.RectangleF((float)frame.X, (float)frame.Y, (float)frame.Width, (float)frame.Height));
                        }
                    }
                }
                bitmap.Save(fileName, Path.GetExtension(fileName).Equals(".png", StringComparison.OrdinalIgnoreCase) ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
            }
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
