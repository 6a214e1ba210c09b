namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// What the order line being made has chosen so far, as products need it to tell how many
    /// photos they accept.
    /// </summary>
    public class OrderLineContext
    {
        public bool HasIDPhotoCardGraphics
        {
            get { return IDPhotoCardGraphic != null; }
        }

        public IDPhotoCardGraphic IDPhotoCardGraphic { get; set; }

        public QuickBookTheme QuickBookTheme { get; set; }
    }
}
