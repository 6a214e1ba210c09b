using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A frame of an ID photo card graphic, in the graphic's pixels: a part of the graphic, the
    /// customer's photo, a text or a month, with its properties as JSON.
    /// </summary>
    public class IDPhotoCardGraphicInfoFrame
    {
        public double Angle { get; set; }

        public double Height { get; set; }

        public string Id { get; set; }

        public bool IsMonth { get; set; }

        public bool IsUserPhoto { get; set; }

        public bool IsUserText { get; set; }

        public string Name { get; set; }

        public string Properties { get; set; }

        public double Width { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public IDPhotoCardGraphicInfoFrameProperties GetProperties()
        {
            return string.IsNullOrEmpty(Properties) ? new IDPhotoCardGraphicInfoFrameProperties() : JsonConvert.DeserializeObject<IDPhotoCardGraphicInfoFrameProperties>(Properties);
        }
    }
}
