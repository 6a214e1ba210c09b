using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A document of the passport photos file; Props holds the attributes of its element (Width,
    /// Height, FaceHeight, Quantity...).
    /// </summary>
    public class PassportPhotoDocument
    {
        public PassportPhotoDocument(string displayName, Props props)
        {
            DisplayName = displayName;
            Props = props;
        }

        public string DisplayName { get; private set; }

        public Props Props { get; private set; }
    }
}
