/*
 * Turns the outcome of loading and verifying a license file into the E_Initialize codes that
 * engine callers see. Several different failures, such as a bad signature, wrong product name,
 * format problem or no accepted printer, all become E_LICENSE_INVALID. Not found, not yet valid
 * and expired remain separate codes.
 */
using System.Security;
using IXVONO.Imaging.ImageProcess.Security;

namespace IXVONO.Imaging.ImageProcess
{ 
    public class LibraryEngineBase
    {
        public enum E_Initialize : uint
        {
            E_OK = 0,
            E_LICENSE_NOT_FOUND,
            E_LICENSE_NOT_VALID_UNTIL,
            E_LICENSE_EXPIRED,
            E_LICENSE_INVALID,
            E_ERROR
        }

        /// <summary>
        /// Changes no state itself; activating an engine on E_OK is up to the caller. Results with
        /// no matching case, including LICENSE_ERROR, fall through to E_ERROR.
        /// </summary>
        internal LibraryEngineBase.E_Initialize InitializeLibrary(string licenseFile)
        {
            LibraryEngineBase.E_Initialize ret = LibraryEngineBase.E_Initialize.E_ERROR;
            Security.E_LoadLicense result = LicenseAuthorization.LoadLicense(licenseFile);
            switch (result)
            {
                case Security.E_LoadLicense.LICENSE_OK:
                    ret = LibraryEngineBase.E_Initialize.E_OK;
                    break;
                case Security.E_LoadLicense.LICENSE_FILE_NOT_FOUND:
                    ret = LibraryEngineBase.E_Initialize.E_LICENSE_NOT_FOUND;
                    break;
                case Security.E_LoadLicense.INVALID_LICENSE_VALID_UNTIL:
                    ret = LibraryEngineBase.E_Initialize.E_LICENSE_NOT_VALID_UNTIL;
                    break;
                case Security.E_LoadLicense.INVALID_LICENSE_EXPIRED:
                    ret = LibraryEngineBase.E_Initialize.E_LICENSE_EXPIRED;
                    break;
                case Security.E_LoadLicense.INVALID_LICENSE_FILE:
                case Security.E_LoadLicense.INVALID_LICENSE_FORMAT:
                case Security.E_LoadLicense.INVALID_PRODUCT_NAME:
                case Security.E_LoadLicense.INVALID_LICENSE_SIGNATURE:
                case Security.E_LoadLicense.INVALID_LICENSE_PRINTER:
                    ret = LibraryEngineBase.E_Initialize.E_LICENSE_INVALID;
                    break;
                default:
                    ret = LibraryEngineBase.E_Initialize.E_ERROR;
                    break;
            }

            return ret;
        }
    }
}
