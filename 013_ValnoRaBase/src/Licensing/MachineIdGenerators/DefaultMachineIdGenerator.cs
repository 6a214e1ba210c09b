/*
 * Builds a machine id by joining a Windows code, processor properties and baseboard properties
 * queried through WMI. The Windows code is kept in a DPAPI-protected file. Once that file is
 * written, its stored value is reused instead of the freshly read one.
 */
namespace ValnoRa.Base.Licensing.MachineIdGenerators
{
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Security.Cryptography;
    using System.Text;

    public class DefaultMachineIdGenerator : MachineIdGenerator
    {
        protected override string GenerateMachineIdInternal()
        {
            return ((this.GetOrReadCachedWindowsCode() + this.GetProcessorValues()) + this.GetBaseBoardValues());
        }

        private string GetBaseBoardValues()
        {
            return this.GetManagementObjectSortedValues("select Manufacturer, Name, Model, Product, SerialNumber from Win32_BaseBoard");
        }

        /// <summary>
        /// Joins the non-null property values of every object the query returns, with no
        /// separators. Properties are sorted by name with an ordinal comparison, so the output does
        /// not depend on the column order in the select text.
        /// </summary>
        private string GetManagementObjectSortedValues(string query)
        {
            StringBuilder builder = new StringBuilder();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject obj2 in searcher.Get())
                {
                    List<PropertyData> collection = new List<PropertyData>(obj2.Properties.Cast<PropertyData>());
                    Comparison<PropertyData> comparison = (a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal);
                    collection.Sort(comparison);
                    foreach (PropertyData data in collection)
                    {
                        if (data.Value != null)
                        {
                            builder.Append(data.Value);
                        }
                    }
                }
            }
            return builder.ToString();
        }

        private string GetOrReadCachedWindowsCode()
        {
            // Read first, so there is a value to return if anything below fails.
            string windowsCode = Win32Utils.GetWindowsCode();
            try
            {
                byte[] optionalEntropy = new byte[] { 0, 0, 0, 0, 0 };
                string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sample Vendor", "Shared");
                DirectoryInfoEx ex = new DirectoryInfoEx(fileName, true);
                FileInfoEx childFile = ex.GetChildFile("WinFootprint.dat");
                // A readable stored code takes the place of the current one. A file that cannot be
                // read or unprotected is deleted, then rewritten below with the current code.
                if (childFile.Exists)
                {
                    try
                    {
                        byte[] bytes = File.ReadAllBytes(childFile.FullName);
                        byte[] buffer3 = ProtectedData.Unprotect(bytes, optionalEntropy, DataProtectionScope.LocalMachine);
                        return Encoding.Unicode.GetString(buffer3);
                    }
                    catch
                    {
                        childFile.SafeDelete();
                    }
                }
                if (!childFile.Exists)
                {
                    byte[] buffer5 = Encoding.Unicode.GetBytes(windowsCode);
                    // LocalMachine scope ties the protected bytes to this computer rather than to
                    // the current user.
                    byte[] buffer6 = ProtectedData.Protect(buffer5, optionalEntropy, DataProtectionScope.LocalMachine);
                    File.WriteAllBytes(childFile.FullName, buffer6);
                }
                return windowsCode;
            }
            catch
            {
                return windowsCode;
            }
        }

        private string GetProcessorValues()
        {
            return this.GetManagementObjectSortedValues("select UniqueId, ProcessorId, Name, Manufacturer from Win32_Processor");
        }
    }
}
