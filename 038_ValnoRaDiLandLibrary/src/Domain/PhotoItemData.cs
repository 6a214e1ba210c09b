namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// What the end user set on a photo that a product's preview shows.
    /// </summary>
    public class PhotoItemData
    {
        public string SingleText { get; set; }
    }
}
