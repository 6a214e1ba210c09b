/*
 * Holds a calendar region's code and its native and English names, all fixed at construction; the
 * constructor's id argument is stored as Name.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class SelectRegionInfo

    public class SelectRegionInfo
    {
        #region constructors

        public SelectRegionInfo(string id, string nativeName, string englishName)
        {
            Name = id;
            NativeName = nativeName;
            EnglishName = englishName;
        }

        #endregion

        #region properties

        public string EnglishName { get; private set; }

        public string Name { get; private set; }

        public string NativeName { get; private set; }

        #endregion
    }

    #endregion
}
