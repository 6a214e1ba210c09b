/*
 * Localization contract giving the current language and a string lookup by id with optional
 * arguments.
 */
namespace ValnoRa.Base
{
    public interface ILocManager
    {
        string CurrentLanguage { get; }

        string GetString(string stringId, params object[] args);
    }
}
