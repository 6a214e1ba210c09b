/*
 * Builds one XML "Machine" element that describes this installation for a remote service, covering
 * shop, license and machine settings, hardware read through WMI, printers, recent statistics
 * records and transfer orders. GetMachineElement is the only non-private entry point and calls the
 * other methods in a fixed order. Plain attributes are written first, then the WMI values as more
 * attributes, then child elements for printers, Stats, UsageSession, Event and TransferOrder.
 * Statistics come from the caller's session and are flagged Uploaded there. Printer profiles,
 * transfer orders and the wholesale lab code each open and dispose their own Session.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using System.Management;
using System.Threading;
using System.Windows;
using System.Drawing.Printing;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab;
using ValnoRa.Base.Logging;

#endregion

namespace ValnoRa.DiLand.WindowsApp.Utils
{
    static class RemoteServiceStatsUtils
    {
        /// <summary>
        /// Returns a new element and does not save anything. When includePrices is true, only the
        /// Stats children may carry price-typed properties; usage sessions and events always get
        /// false.
        /// </summary>
        internal static XElement GetMachineElement(Session session, bool includePrices)
        {
            ValnoRa.DiLand.Library.Domain.Settings settings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(null);
            AppSettings appSettings = DiLandApp.Core.Settings;
            var driveInfo = new System.IO.DirectoryInfo(Environment.SystemDirectory).Root.FullName;
            // The size is read in megabytes and divided by 1024 to give gigabytes, so 476937 MB
            // becomes about 465.76 after the rounding below.
            var sizeOnDisk = IOUtils.GetDiskSpace(driveInfo, FileSystemLengthUnit.MegaBytes) / 1024d;
            var freeSpace = IOUtils.GetDiskFreeSpace(driveInfo, FileSystemLengthUnit.MegaBytes) / 1024d;
            var ram = Win32Utils.GetTotalMemoryInGigaBytes();
            var licenseManager = DiLandApp.Core.CreateLicenseManager();

            XElement machineElement = new XElement("Machine");
            machineElement.SetAttributeValue("LastStartupOn", DiLandApp.Core.StartupOn);
            // The "" fallback keeps the attribute present when the setting is unset, because
            // SetAttributeValue removes an attribute when it is given null.
            machineElement.SetAttributeValue("Group", StringUtils.OrDefault(DiLandApp.Core.GetMachineGroup(), ""));
            machineElement.SetAttributeValue("LocalMachineCode", StringUtils.OrDefault(appSettings.MachineCode, ""));
            machineElement.SetAttributeValue("LocalDescription", StringUtils.OrDefault(appSettings.MachineDescription, ""));
            machineElement.SetAttributeValue("SoftwareName", DiLandApp.Core.PublicGetApplicationName());
            machineElement.SetAttributeValue("SoftwareVersion", DiLandApp.Core.ApplicationVersion);
            machineElement.SetAttributeValue("OSVersion", Environment.OSVersion);
            machineElement.SetAttributeValue("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem);
            machineElement.SetAttributeValue("CurrentCulture", Thread.CurrentThread.CurrentCulture.ToString());
            machineElement.SetAttributeValue("CurrentUICulture", Thread.CurrentThread.CurrentUICulture.ToString());
            machineElement.SetAttributeValue("PrimaryScreenWidth", System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width);
            machineElement.SetAttributeValue("PrimaryScreenHeight", System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
            machineElement.SetAttributeValue("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem);
            machineElement.SetAttributeValue("Is64BitProcess", Environment.Is64BitProcess);
            machineElement.SetAttributeValue("ProcessorCount", Environment.ProcessorCount);
            machineElement.SetAttributeValue("MachineName", Environment.MachineName);
            machineElement.SetAttributeValue("UserName", Environment.UserName);
            machineElement.SetAttributeValue("LocalDate", DateTime.Now);
            // All MAC addresses go into one comma-separated attribute.
            machineElement.SetAttributeValue("MACAddresses", StringUtils.OrDefault(String.Join(",", DiLandActivationHelper.GetMacAddresses().ToArray()), ""));
            machineElement.SetAttributeValue("DiskSpace", Math.Round(sizeOnDisk, 2));
            machineElement.SetAttributeValue("DiskFreeSpace", Math.Round(freeSpace, 2));
            machineElement.SetAttributeValue("RAM", Math.Round(ram, 2));
            machineElement.SetAttributeValue("ReceiptTitle", StringUtils.OrDefault(appSettings.ReceiptTitle, ""));
            machineElement.SetAttributeValue("WholesaleLabCode", GetWholesaleLabCode());
            machineElement.SetAttributeValue("InTouchKioskCode", StringUtils.OrDefault(settings.InTouchKioskCode, ""));
            // Only a true or false flag is sent, and it is true only when both the SumUp client id
            // and secret have content; neither value itself is written.
            machineElement.SetAttributeValue("SumUpEnabled", new string[] { settings.SumUpClientId, settings.SumUpClientSecret }.All(x => ValnoRa.Base.StringUtils.HasContent(x)));
            // The license manager created above is used only for this computer code.
            machineElement.SetAttributeValue("CustomerCode", licenseManager.GetComputerCode());
            machineElement.SetAttributeValue("ActivationCode", StringUtils.OrDefault(DiLandApp.Core.LicenseSettings.ActivationCode, ""));
            machineElement.SetAttributeValue("ActivationSticker", StringUtils.OrDefault(DiLandApp.Core.LicenseSettings.ActivationSticker, ""));
            machineElement.SetAttributeValue("ShopName", StringUtils.OrDefault(appSettings.ShopName, ""));
            machineElement.SetAttributeValue("ShopAddressLine1", StringUtils.OrDefault(appSettings.ShopAddressLine1, ""));
            machineElement.SetAttributeValue("ShopAddressLine2", StringUtils.OrDefault(appSettings.ShopAddressLine2, ""));
            machineElement.SetAttributeValue("ShopPostalCode", StringUtils.OrDefault(appSettings.ShopPostalCode, ""));
            machineElement.SetAttributeValue("ShopCity", StringUtils.OrDefault(appSettings.ShopCity, ""));
            machineElement.SetAttributeValue("ShopEmail", StringUtils.OrDefault(appSettings.ShopEmail, ""));
            machineElement.SetAttributeValue("ShopPhone", StringUtils.OrDefault(appSettings.ShopPhone, ""));
            machineElement.SetAttributeValue("GetRenewalInfoFlags", StringUtils.OrDefault(appSettings.GetRenewalInfoFlags, ""));

            // WMI values become attributes named by this prefix plus the WMI property name, for
            // example BaseBoardManufacturer.
            AddManagementObjectValues(machineElement, "BaseBoard",
                "select Model, Manufacturer, Name, Product, SerialNumber from Win32_BaseBoard");

            AddManagementObjectValues(machineElement, "Processor",
                "select ProcessorId, UniqueId, Name, Manufacturer from Win32_Processor");

            AddManagementObjectValues(machineElement, "VideoController",
                "select Name from Win32_VideoController");

            AddPrinters(machineElement);

            // Each call appends at most twenty pending records of its type, each as its own child
            // element.
            Add<Stats>(session, "Stats", machineElement, includePrices, 50);
            Add<StatsUsageSession>(session, "UsageSession", machineElement, false, 50);
            Add<StatsEvent>(session, "Event", machineElement, false, 50);

            AddTransferOrders(machineElement);

            return machineElement;
        }

        /// <summary>
        /// For every selected record, copies each readable property that carries a StatsAttribute
        /// onto a new child element. The attribute name is StatsAttribute.Name when set, otherwise
        /// the property name. Properties whose attribute type is Prices are copied only when
        /// includePrices is true.
        /// </summary>
        static void Add<T>(Session session, string name, XElement element, bool includePrices, int itemsToTakePerCall = 50) where T : StatsBase
        {
            Type type = typeof(T);

            // StatsBase.GetUploadCriteria selects the candidate records, which are sorted oldest
            // StartTimeStamp first so that the twenty taken are the earliest ones.
            var sessions = new XPCollection<T>(session, StatsBase.GetUploadCriteria())
                .OrderBy(x => x.StartTimeStamp)
                .Take(20);

            foreach (T statsObject in sessions)
            {
                // Sets the flag on the object in the caller's session as soon as it is emitted.
                // Persisting the flag is left to whoever commits that session.
                statsObject.Uploaded = true;
                XElement sessionElement = new XElement(name);
                element.Add(sessionElement);
                // GetProperties returns public properties, including inherited ones, and
                // GetCustomAttributes is called with inherit set to true, so StatsAttribute
                // markings declared on base classes also count.
                foreach (PropertyInfo property in type.GetProperties())
                {
                    if (property.CanRead)
                    {
                        StatsAttribute attribute = property.GetCustomAttributes(typeof(StatsAttribute), true).FirstOrDefault() as StatsAttribute;
                        if (attribute != null)
                        {
                            if (attribute.Type != StatsType.Prices || includePrices)
                            {
                                object value = property.GetValue(statsObject, null);
                                // Null values are skipped, so the attribute is simply absent
                                // rather than written empty.
                                if (value != null)
                                {
                                    sessionElement.SetAttributeValue(StringUtils.OrDefault(attribute.Name, property.Name), value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the WQL query and writes every non-null property of every returned object onto the
        /// element. If several objects come back, for example two video controllers, they share
        /// attribute names and the later object's values overwrite the earlier ones.
        /// </summary>
        static void AddManagementObjectValues(XElement element, string prefix, string query)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    // Copies the property collection into a list before iterating over it.
                    List<PropertyData> properties = new List<PropertyData>(managementObject.Properties.Cast<PropertyData>());

                    foreach (PropertyData propertyData in properties)
                    {
                        if (propertyData.Value != null)
                        {
                            element.SetAttributeValue(prefix + propertyData.Name, propertyData.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the registry's printer elements first, then lets each output profile append its
        /// own extra printers.
        /// </summary>
        static void AddPrinters(XElement element)
        {
            foreach (var printer in PrinterQueuePrinterRegistry.Instance.Printers)
            {
                element.Add(printer.GetStatsPrinterElement());
            }

            using (var domainSession = new Session())
            {
                foreach (var outputProfile in DomainHelper.GetOutputProfiles(domainSession))
                {
                    // Each profile is isolated, so an exception in one is logged and the remaining
                    // profiles still contribute.
                    try
                    {
                        outputProfile.AddAdditionalPrintersToStats(element);
                    }
                    catch (Exception exception)
                    {
                        LogManager.GetLogger(typeof(RemoteServiceStatsUtils)).Error(exception);
                    }
                }
            }

        }

        /// <summary>
        /// Adds one TransferOrder child for each order that is not trashed. Each order is handled
        /// inside its own try block, so one failing order is logged and skipped while the others
        /// are still reported.
        /// </summary>
        static void AddTransferOrders(XElement element)
        {
            using (var domainSession = new Session())
            {
                XPCollection<TransferOrder> transferOrders = new XPCollection<TransferOrder>(domainSession);
                foreach (TransferOrder transferOrder in transferOrders)
                {
                    try
                    {
                        if (transferOrder.Status == TransferOrderStatus.Trashed)
                            continue;

                        // The child is added to the parent only after all its attributes are set,
                        // so an exception partway through leaves no half-filled element in the
                        // output.
                        XElement transferOrderElement = new XElement("TransferOrder");
                        transferOrderElement.SetAttributeValue("Number", transferOrder.Number);
                        transferOrderElement.SetAttributeValue("OrderDate", transferOrder.CreatedOn);
                        transferOrderElement.SetAttributeValue("Products", transferOrder.Products);
                        transferOrderElement.SetAttributeValue("Price", transferOrder.Price);
                        transferOrderElement.SetAttributeValue("Status", transferOrder.Status);
                        transferOrderElement.SetAttributeValue("SizeInMB", transferOrder.SizeInMB);
                        // When a date property is null, SetAttributeValue leaves that attribute
                        // out of the element.
                        transferOrderElement.SetAttributeValue("TransferredDate", transferOrder.TransferredDate);
                        transferOrderElement.SetAttributeValue("TrashedDate", transferOrder.TrashedDate);
                        transferOrderElement.SetAttributeValue("ReplicationId", transferOrder.ReplicationId);
                        element.Add(transferOrderElement);
                    }
                    catch (Exception exception)
                    {
                        LogManager.GenericLogger.Error(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ShopCode of the first output profile of the Qualanex wholesale lab type,
        /// using "" as its fallback. Returns an empty string when no such profile exists.
        /// </summary>
        private static string GetWholesaleLabCode()
        {
            using (var session = new Session())
            {
                var outputProfiles = DomainHelper.GetOutputProfiles(session);
                var qualanexWholesaleLabOutputProfile = outputProfiles.OfType<QualanexWholesaleLabOutputProfile>().FirstOrDefault();
                if (qualanexWholesaleLabOutputProfile != null)
                    return StringUtils.OrDefault(qualanexWholesaleLabOutputProfile.ShopCode, "");
            }
            return string.Empty;
        }
    }
}
