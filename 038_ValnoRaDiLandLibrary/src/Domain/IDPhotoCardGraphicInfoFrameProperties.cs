namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// How a frame of an ID photo card graphic is drawn: a mask over the photo, a text with its
    /// colour and font, a calendar's style.
    /// </summary>
    public class IDPhotoCardGraphicInfoFrameProperties
    {
        public double? Angle { get; set; }

        public bool ApplyMask { get; set; }

        public string Color { get; set; }

        public string Font { get; set; }

        public string FontWeight { get; set; }

        public string Style { get; set; }

        public string Text { get; set; }
    }
}
