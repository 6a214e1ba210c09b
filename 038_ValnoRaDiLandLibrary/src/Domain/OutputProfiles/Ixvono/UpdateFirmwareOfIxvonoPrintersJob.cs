/*
 * Finds IXVONO printers that need a firmware update and flashes them through CspStatApi.
 * GetPrintersToUpdate refreshes every known printer and drops those that cannot be updated, are
 * virtual, come from a tower controller or are unavailable. It pairs each remaining printer with
 * its Firmware entry when the installed version lies in that entry's range. OnExecute rebuilds
 * this list, then for each printer switches it to update mode, writes the firmware text and waits
 * until it is idle. If the entry lists ColorData files, it then clears and rewrites the colour
 * data. Each printer's steps run under a lock on the CspStatApi type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.IO;
using System.Windows;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using System.Threading;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    /// <summary>
    /// Updates the firmware and color data of connected IXVONO printers whose installed version is
    /// older than the version listed in the bundled Firmware.xml.
    /// </summary>
    public class UpdateFirmwareOfIxvonoPrintersJob : Job
    {
        #region Overridden Properties

        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads Firmware.xml again and returns a new dictionary on every call.
        /// HasToUpdateOneOrMorePrinters and OnExecute both rescan the printers through it.
        /// </summary>
        public static Dictionary<IxvonoPrinter, XElement> GetPrintersToUpdate()
        {
            Logger logger = LogManager.GetLogger("UpdateFirmwareOfIxvonoPrintersJob");
            Dictionary<IxvonoPrinter, XElement> printersToUpdate = new Dictionary<IxvonoPrinter, XElement>();

            string filePath = ResourceProviderUtils.GetFile("Firmwares/Firmware.xml");
            XElement root = XElement.Load(filePath);

            logger.Info("GetPrintersToUpdate BEGIN");
            foreach (IxvonoPrinter printer in IxvonoHelper.GetPrinters(IxvonoPrinterType.All))
            {
                // Refresh runs before the checks so they see the printer's current state.
                printer.Refresh();

                if (!printer.CanUpdateFirmware)
                    continue;

                if (printer.IsVirtual)
                    continue;

                if (printer.IsFromTowerControllerByFirmware)
                    continue;

                if (!printer.IsAvailable())
                    continue;

                // DS620EX printers look for Firmware entries with Type EX. All other printers
                // match only entries whose Type is missing or empty.
                string type = string.Empty;
                if (printer.IsDS620EX)
                    type = "EX";

                XElement firmware = GetFirmwareByDeviceID(root, printer.DeviceID, type);
                if (firmware != null)
                {
                    // A missing FromVersion counts as 0. Example: with FromVersion 1.20 and
                    // Version 1.50, a printer on 1.10 is skipped, 1.30 is added and 1.50 is left
                    // as is.
                    decimal fromVersion = firmware.GetAttributeDecimalValueOrDefault("FromVersion", 0);
                    if (printer.FirmwareVersion < fromVersion)
                        continue;

                    // Version must be present. XmlConvert parses it with invariant formatting, so
                    // a decimal point is expected whatever the machine's culture.
                    decimal toVersion = XmlConvert.ToDecimal(firmware.Attribute("Version").Value);
                    bool hasToUpdate = printer.FirmwareVersion < toVersion;
                    if (hasToUpdate)
                        printersToUpdate.Add(printer, firmware);

                    // Logged for every printer with a matching entry, whether or not it was added.
                    logger.Info("Printer", LogParams.Add("SerialNumber", printer.SerialNumber).And("Firmware", printer.Firmware).And("FirmwareVersion", printer.FirmwareVersion).And("HasToUpdate", hasToUpdate).And("ToVersion", toVersion));
                }
            }
            logger.Info("GetPrintersToUpdate END");

            return printersToUpdate;
        }

        public static bool HasToUpdateOneOrMorePrinters()
        {
            // Runs the full scan, including a Refresh of each printer.
            return GetPrintersToUpdate().Count > 0;
        }

        #endregion

        #region Overridden Methods

        protected override void OnExecute()
        {
            Dictionary<IxvonoPrinter, XElement> printersToUpdate = GetPrintersToUpdate();

            // Firmware and colour data files are looked up relative to the folder that holds
            // Firmware.xml.
            string filePath = ResourceProviderUtils.GetFile("Firmwares/Firmware.xml");
            DirectoryInfoEx firmwaresDirectory = new FileInfoEx(filePath).Parent;

            CspStatApi rep = new CspStatApi();
            foreach (KeyValuePair<IxvonoPrinter, XElement> item in printersToUpdate)
            {
                IxvonoPrinter printer = item.Key;
                Logger.Info("Printer", LogParams.Add("SerialNumber", printer.SerialNumber).And("Firmware", printer.Firmware).And("FirmwareVersion", printer.FirmwareVersion));

                XElement firmware = item.Value;
                FileInfoEx firmwateFile = firmwaresDirectory.GetChildFile(firmware.Attribute("File").Value);
                // The firmware is read and sent as text, while the colour data below is sent as
                // raw bytes.
                string firmwateData = File.ReadAllText(firmwateFile.FullName);

                // Locking on the CspStatApi type serialises these printer calls with any other
                // code that locks the same type. A continue inside the block releases the lock
                // before moving to the next printer.
                lock (typeof(CspStatApi))
                {
                    int result = rep.SetFirmwUpdateMode(printer.Port);
                    Logger.Info("SetFirmwUpdateMode DONE", LogParams.Add("Result", result));

                    // A result of 0 means the step failed and the printer is skipped; any other
                    // value counts as success.
                    if (result == 0)
                    {
                        Logger.Error("Error => Next printer");
                        continue;
                    }

                    // Fixed pauses after switching mode and after writing give the printer time
                    // before the next call.
                    Thread.Sleep(TimeSpan.FromSeconds(11));

                    result = rep.SetFirmwDataWrite(printer.Port, firmwateData);
                    Logger.Info("SetFirmwDataWrite DONE", LogParams.Add("Result", result));

                    if (result == 0)
                    {
                        Logger.Error("Error => Next printer");
                        continue;
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(5));

                    // Polls every 2 seconds until the printer reports idle. The raw GetStatus
                    // value is only logged, not used to decide when to stop.
                    while (!printer.IsIdle)
                    {
                        uint status = rep.GetStatus(printer.Port);
                        Logger.Info("IsIdle", LogParams.Add("StatusDescription", printer.Status).And("StatusValue", status));
                        Thread.Sleep(TimeSpan.FromSeconds(2));
                    }

                    // Colour data is cleared once, and only when at least one ColorData element
                    // exists. Then each file's name is set as the version before its bytes are
                    // written, with a one-second pause after each call.
                    List<XElement> colorsData = firmware.Descendants("ColorData").ToList();
                    if (colorsData.Count > 0)
                    {
                        rep.SetColorDataClear(printer.Port);
                        Logger.Info("SetColorDataClear DONE");

                        foreach (XElement colorData in colorsData)
                        {
                            FileInfoEx colorDataFile = firmwaresDirectory.GetChildFile(colorData.Attribute("File").Value);

                            rep.SetColorDataVersion(printer.Port, colorDataFile.Name);
                            Logger.Info("SetColorDataVersion DONE");

                            Thread.Sleep(TimeSpan.FromSeconds(1));

                            rep.SetColorDataWrite(printer.Port, File.ReadAllBytes(colorDataFile.FullName));
                            Logger.Info("SetColorDataWrite DONE");

                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }
                    }

                }
            }
        }

        #endregion

        #region Private Methods

        static XElement GetFirmwareByDeviceID(XElement element, IxvonoDeviceIDs device, string type)
        {
            // Returns the first Firmware element anywhere under the root whose DeviceID text
            // equals the device's ToString text and whose Type equals the given type. Returns null
            // when none match.
            return element.Descendants("Firmware").Where(x => device.ToString() == x.Attribute("DeviceID").Value &&
                x.GetAttributeValueOrDefault("Type", string.Empty) == type
            ).FirstOrDefault();
        }

        #endregion
    }
}
