/*
 * Helpers that locate the license file by name under a root path: GetLicenseFile only builds the
 * file object without checking it, while IsHardwareKey tests whether the file exists.
 */
using System;
using ValnoRa.Base.IO;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Licensing.ComputerCodeGenerators;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.Logging;
using System.IO;
using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.DiLand.SL.SilverlightApp.Licensing
{
    public static class HardwareKeyUtils
    {
        public static FileInfoEx GetLicenseFile(string rootPath)
        {
            string licFilePath = Path.Combine(rootPath, DiLandActivationHelper.LicenseFileName);
            var licFile = new FileInfoEx(licFilePath);
            return licFile;
        }
        /// <summary>
        /// Any exception, such as Path.Combine throwing on a null or invalid root, is logged and
        /// reported as false, so callers only ever get true or false.
        /// </summary>
        public static bool IsHardwareKey(string root)
        {
            try
            {
                string hardwareKeyLicFilePath = Path.Combine(root, DiLandActivationHelper.LicenseFileName);
                if (File.Exists(hardwareKeyLicFilePath)) return true;
                return false;
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error("Errore in IsHardwareKey", ex);
                return false;
            }
        }
    }
}
