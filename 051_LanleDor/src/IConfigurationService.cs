using System.Collections.Generic;

namespace LanleDor
{
    /// <summary>
    /// Configuration functionnalities for Kiosk standard models.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// smartphoneType selects which platform's application list is returned.
        /// </summary>
        List<LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType);
        /// <summary>
        /// Takes key/value settings; returns false when they are not applied.
        /// </summary>
        bool SetSmartphoneApplications(Dictionary<string, object> data);
    }
}
