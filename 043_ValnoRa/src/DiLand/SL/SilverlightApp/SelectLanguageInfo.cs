/*
 * Describes one selectable language: an id, a Name used as a string id, and a fixed FullName.
 * TranslatedName resolves Name through ValnoRa.Base.Lang.LocManager on every read, so it follows
 * the current language.
 */
using ValnoRa.Base;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class SelectLanguageInfo

    public class SelectLanguageInfo
    {
        public SelectLanguageInfo(string id, string name, string fullName)
        {
            Id = id;
            Name = name;
            FullName = fullName;
        }

        public string FullName { get; private set; }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string TranslatedName
        {
            get { return ValnoRa.Base.Lang.LocManager.GetString(Name); }
        }
    }

    #endregion
}
