/*
 * Three license providers each report which features are enabled and whether a license is valid.
 * MachineLicenseProvider reads an XML resource built into the application, finds the Application
 * element for the requested license id, and accepts when any of its Machine elements has every
 * child condition met on this machine. Conditions check the primary screen size, whether a license
 * file exists, or WMI property values. The other two providers accept any license id and computer
 * code and differ only in their feature lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using System.Management;
using System.Windows.Forms;
using ValnoRa.Base.Licensing.LicenseProviders;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
    public sealed class MachineLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Path tested by the LicenseFileExists condition; only its existence is checked, not its
        /// contents.
        /// </summary>
        private readonly string licenseFullFile;

        public MachineLicenseProvider(string licenseFullFile)
        {
            this.licenseFullFile = licenseFullFile;
        }

        public override void EnumerateLicensedFeatures(Action<String, object> collector)
        {
            // The feature list is fixed and does not depend on the license check.
            collector.Invoke("Events", true);
            collector.Invoke("SocialNetworks", true);
            collector.Invoke("DigitalSignage", true);
            collector.Invoke("QuickBook", true);
            collector.Invoke("SupportsLanrenexMaticEnhance", true);
            collector.Invoke("CreativeDesign", true);
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            try
            {
                // Any failure to load or parse the resource is caught, logged and answered with
                // false.
                Uri uri = new Uri("pack://application:,,,/ValnoRa.DiLand.WindowsApp;component/Licensing/Machines.xml");
                using (Stream stream = System.Windows.Application.GetResourceStream(uri).Stream)
                {
                    XElement element = XElement.Load(stream);

                    // The first Application with a matching LicenseId is used; an Application
                    // without that attribute throws on .Value, which the catch turns into false.
                    XElement application = element.Descendants("Application")
                        .FirstOrDefault(x => x.Attribute("LicenseId").Value == applicationLicenseId);
                    if (application != null)
                    {
                        // A Machine with no child elements passes, since All over an empty set is
                        // true.
                        return application.Elements("Machine")
                            .Any(machine => machine.Elements().All(condition => IsValidCondition(condition)));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Unknown condition names fall through to false, as does DebugOnly, so a Machine
        /// containing either one never matches.
        /// </summary>
        private bool IsValidCondition(XElement condition)
        {
            try
            {
                // With Width="1920" and Height="1080", only a primary screen of exactly 1920 by
                // 1080 pixels matches; a non-numeric attribute throws and gives false through the
                // catch.
                if (condition.Name == "PrimaryMonitorSize")
                {
                    var monitorSize = SystemInformation.PrimaryMonitorSize;
                    return monitorSize.Width == int.Parse(condition.Attribute("Width").Value) &&
                           monitorSize.Height == int.Parse(condition.Attribute("Height").Value);
                }
                else if (condition.Name == "LicenseFileExists")
                {
                    return File.Exists(licenseFullFile);
                }
                else if (condition.Name == "DebugOnly")
                {
                    return false;

                }
                else if (condition.Name == "ManagementObject")
                {
                    // Columns A and B with Name="C" build the query "select A, B from C".
                    string columns = string.Join(", ", condition.Elements("Column")
                                                                .Select(x => x.Attribute("Name").Value));

                    Dictionary<string, string> queryResults = Query(string.Format(
                        @"select {0} from {1}", columns, condition.Attribute("Name").Value));

                    foreach (var column in condition.Elements("Column"))
                    {
                        String name = column.Attribute("Name").Value;
                        // A column fails if the query returned no non-null value for it or if the
                        // text differs; the comparison is exact and case-sensitive.
                        if (!queryResults.ContainsKey(name) || queryResults[name] != column.Attribute("Value").Value)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Merges every returned object into one name-to-text map: properties with null values are
        /// left out, and when several objects come back a later object's value overwrites an
        /// earlier one of the same name.
        /// </summary>
        private Dictionary<string, string> Query(string query)
        {
            var dictionary = new Dictionary<string, string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject info in searcher.Get())
                {
                    List<PropertyData> data = new List<PropertyData>(info.Properties.Cast<PropertyData>());
                    foreach (PropertyData prop in data)
                    {
                        if (prop.Value != null)
                        {
                            string name = prop.Name.ToString();
                            string value = prop.Value.ToString();
                            dictionary[name] = value;
                        }
                    }
                }
            }
            return dictionary;
        }
    }

    /// <summary>
    /// Accepts any license; lists the six features of MachineLicenseProvider plus "Demo" set to
    /// false and three more features.
    /// </summary>
    public sealed class ZenmeNixDebugProvider : LicenseProvider
    {
        #region LicenseProvider implementation
        public override void EnumerateLicensedFeatures(Action<String, object> collector)
        {
            collector.Invoke("Events", true);
            collector.Invoke("SocialNetworks", true);
            collector.Invoke("DigitalSignage", true);
            collector.Invoke("Demo", false);
            collector.Invoke("CreateOrEditZenmeNixStudioOrders", true);

            collector.Invoke("QuickBook", true);
            collector.Invoke("SupportsLanrenexMaticEnhance", true);
            collector.Invoke("CreativeDesign", true);

            collector.Invoke("SupportsEpsonAndFujiPrinters", true);
            collector.Invoke("GarlaRaDigital", true);
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            // True whatever the arguments.
            return true;
        }
        #endregion LicenseProvider implementation
    }

    /// <summary>
    /// Accepts any license ID and computer code. Its feature list is the debug list without
    /// "GarlaRaDigital".
    /// </summary>
    public sealed class ZenmeNixHomeLicenseProvider : LicenseProvider
    {
        #region LicenseProvider implementation
        public override void EnumerateLicensedFeatures(Action<String, object> collector)
        {
            collector.Invoke("Events", true);
            collector.Invoke("SocialNetworks", true);
            collector.Invoke("DigitalSignage", true);
            collector.Invoke("Demo", false);
            collector.Invoke("CreateOrEditZenmeNixStudioOrders", true);

            collector.Invoke("QuickBook", true);
            collector.Invoke("SupportsLanrenexMaticEnhance", true);
            collector.Invoke("CreativeDesign", true);
            collector.Invoke("SupportsEpsonAndFujiPrinters", true);
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            return true;
        }
        #endregion LicenseProvider implementation
    }
}
