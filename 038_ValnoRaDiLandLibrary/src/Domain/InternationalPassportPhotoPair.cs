namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A country of the passport photos file with one of its documents.
    /// </summary>
    public class InternationalPassportPhotoPair
    {
        public InternationalPassportPhotoPair(PassportPhotoCountry country, PassportPhotoDocument document)
        {
            Country = country;
            Document = document;
        }

        public PassportPhotoCountry Country { get; private set; }

        public PassportPhotoDocument Document { get; private set; }
    }
}
