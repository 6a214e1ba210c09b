/*
 * Exposes license activation, license lookup, photo upload and several text queries as commands
 * sent through the PipeProcess base class. Each method passes a fixed command name and, where
 * needed, a dictionary of named string arguments. Single text answers come back through GetValue
 * and structured answers through GetObject, typed as one of the nested result classes. A stop
 * request sends the "Exit" command.
 */
using System.Collections.Generic;
using ValnoRa.Base.Components;

namespace ValnoRa.DiLand.Library.Components
{
    public class UKePassportPipeProcess : PipeProcess
    {
        /// <summary>
        /// DefaultProcessPath is read only when this constructor runs, so it must be assigned
        /// beforehand; changing it later does not affect instances already built.
        /// </summary>
        public UKePassportPipeProcess() : base(DefaultProcessPath)
        {
        }

        public UKePassportPipeProcess(string path) : base(path)
        {
        }

        public ActivateLicenseResult ActivateLicense(string licenseCode)
        {
            // The license code travels under the argument key "LicenseCode", so the key must match
            // what the receiving process expects.
            return base.GetObject<ActivateLicenseResult>("ActivateLicense", new Dictionary<string, string>
            {
                {
                    "LicenseCode",
                    licenseCode
                }
            });
        }

        public string GetApiVersion()
        {
            return base.GetValue("GetApiVersion");
        }

        public string GetCustomerPrivacyPolicyUrl()
        {
            return base.GetValue("GetCustomerPrivacyPolicyUrl");
        }

        public string GetCustomerTermsAndConditionsUrl()
        {
            return base.GetValue("GetCustomerTermsAndConditionsUrl");
        }

        public GetLicenseInfoResult GetLicenseInfo(string licenseID)
        {
            return base.GetObject<GetLicenseInfoResult>("GetLicenseInfo", new Dictionary<string, string>
            {
                {
                    "LicenseID",
                    licenseID
                }
            });
        }

        public string GetPhotographerTermsAndConditionsUrl()
        {
            return base.GetValue("GetPhotographerTermsAndConditionsUrl");
        }

        /// <summary>
        /// Both values are sent as plain strings under "LicenseID" and "FilePath"; the path is
        /// passed through exactly as given.
        /// </summary>
        public UploadResult Upload(string licenseID, string filePath)
        {
            return base.GetObject<UploadResult>("Upload", new Dictionary<string, string>
            {
                {
                    "LicenseID",
                    licenseID
                },
                {
                    "FilePath",
                    filePath
                }
            });
        }

        /// <summary>
        /// When a stop is requested, the "Exit" command is sent and its returned value is
        /// discarded.
        /// </summary>
        protected override void OnRequestStop()
        {
            base.GetValue("Exit");
        }

        public static string DefaultProcessPath;

        /// <summary>
        /// Every field, including dates and photo counts, is a string, so callers must parse any
        /// value they need as a number or date.
        /// </summary>
        public class ActivateLicenseResult
        {
            public string ContractDate { get; set; }

            public string ExpirationDate { get; set; }

            public string LicenseID { get; set; }

            public string LicenseState { get; set; }

            public string Message { get; set; }

            public string PhotosContracted { get; set; }

            public string PhotosLeft { get; set; }
        }

        /// <summary>
        /// Holds the same fields as ActivateLicenseResult except LicenseID, because the ID is
        /// already the lookup key.
        /// </summary>
        public class GetLicenseInfoResult
        {
            public string ContractDate { get; set; }

            public string ExpirationDate { get; set; }

            public string LicenseState { get; set; }

            public string Message { get; set; }

            public string PhotosContracted { get; set; }

            public string PhotosLeft { get; set; }
        }

        /// <summary>
        /// Holds the code assigned to an uploaded photo and that code's expiration date, both as
        /// strings.
        /// </summary>
        public class UploadResult
        {
            public string PhotoCode { get; set; }

            public string PhotoCodeExpirationDate { get; set; }
        }
    }
}
