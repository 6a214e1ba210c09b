/*
 * Assembles the licensing parts: computer-code generators for the machine and for each USB serial
 * number, license providers for each hardware-key root that holds the license file, and a checksum
 * test for serial numbers. Both factory methods are lazy iterators, so no generator or provider is
 * built, and no file is checked, until the result is enumerated.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Licensing.ComputerCodeGenerators;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.Licensing
{
    public static class DiLandActivationHelper
    {
        public static readonly string ActivationProductKey = "31";
        public static readonly string LicenseFileName = "License.mac";

        /// <summary>
        /// The first generator has no hardware key and empty serial numbers, so its code starts
        /// with "1" and hashes the machine id; each USB serial number then yields a generator whose
        /// code starts with "5".
        /// </summary>
        public static IEnumerable<ComputerCodeGenerator> GetComputerCodeGenerators(IEnumerable<string> usbSerialNumbers)
        {
            string serialNumber = "";
            string ixvonoSerialNumber = "";
            string productKey = ActivationProductKey;

            // CPU
            yield return new DiLandComputerCodeGenerator(productKey, serialNumber, ixvonoSerialNumber, null);
            
            // Hardware key
            foreach (string hardwareKey in usbSerialNumbers)
            {
                yield return new DiLandComputerCodeGenerator(productKey, serialNumber, ixvonoSerialNumber, hardwareKey);
            }
        }

        /// <summary>
        /// Roots without the license file are skipped; the in-memory provider always comes last, so
        /// even an empty root list yields one provider.
        /// </summary>
        public static IEnumerable<LicenseProvider> GetLicenseProviders(IEnumerable<string> hardwareKeyRootPaths)
        {
            foreach (string rootPath in hardwareKeyRootPaths)
            {
                string hardwareKeyLicFilePath = Path.Combine(rootPath, LicenseFileName);
                var hardwareKeyLicFile = new FileInfoEx(hardwareKeyLicFilePath);
                if (hardwareKeyLicFile.Exists)
                {
                    var provider = new HardwareKeyLicenceFileDiLandLicenseProvider(hardwareKeyLicFile.FullName);
                    // Features are registered before the provider is yielded, so a caller never
                    // sees a hardware-key provider without them.
                    RegisterCodeBasedFeatures(provider);
                    yield return provider;
                }
            }

            yield return new InMemoryLicenseProvider();
        }

        /// <summary>
        /// Requires 16 characters starting with "1"; the characters at indexes 3 and 4 must equal
        /// ActivationProductKey ignoring case, and the last five must equal the digit hash of the
        /// first eleven computed with prefixLength as its length argument.
        /// </summary>
        public static bool IsValidSerialNumber(string value)
        {
            if (!string.IsNullOrEmpty(value) && value.StartsWith("1") && value.Length == 16)
            {
                int prefixLength = 5;

                string prefix = value.Substring(0, value.Length - prefixLength);
                string controlDigits = value.Substring(value.Length - prefixLength, prefixLength);

                string productKey = value.Substring(3, 2);

                if (!productKey.Equals(ActivationProductKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (!controlDigits.Equals(StringUtils.HashInDigitsOnly(prefix, prefixLength)))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers ten features, numbered 1 to 10, each with the value true.
        /// </summary>
        private static void RegisterCodeBasedFeatures(DiLandLicenseProvider provider)
        {
            provider.RegisterCodeBasedFeature(1, "Events", true);
            provider.RegisterCodeBasedFeature(2, "SocialNetworks", true);
            provider.RegisterCodeBasedFeature(3, "DigitalSignage", true);
            provider.RegisterCodeBasedFeature(4, "IxvonoOutputProfile", true);
            provider.RegisterCodeBasedFeature(5, "WindowsPrinterOutputProfile", true);
            provider.RegisterCodeBasedFeature(6, "CreateOrEditDiLandStudioOrders", true);
            provider.RegisterCodeBasedFeature(7, "QuickBook", true);
            provider.RegisterCodeBasedFeature(8, "SupportsLanrenexMaticEnhance", true);
            provider.RegisterCodeBasedFeature(9, "CreativeDesign", true);
            provider.RegisterCodeBasedFeature(10, "SupportsEpsonAndFujiPrinters", true);
        }
    }
}
