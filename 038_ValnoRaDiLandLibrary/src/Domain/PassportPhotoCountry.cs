using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A country of the passport photos file with its documents.
    /// </summary>
    public class PassportPhotoCountry
    {
        public PassportPhotoCountry(string englishName)
        {
            EnglishName = englishName;
            Documents = new List<PassportPhotoDocument>();
        }

        public string EnglishName { get; private set; }

        public string DisplayName
        {
            get { return EnglishName; }
        }

        public bool IsDefault { get; set; }

        public List<PassportPhotoDocument> Documents { get; private set; }
    }
}
