using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using Org.Mentalis.Files;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    /// <summary>
    /// Finds the IXVONO printers (the photo printers on the status library, the card printers
    /// installed in Windows, the simulated ones of CspStat.ini on the desktop) and knows which
    /// print sizes each installed roll can give.
    /// </summary>
    public static class IxvonoHelper
    {
        public static bool RequiresOnlyAlviVikPrinters = false;

        public static bool IsCspStatApiBlocked = false;

        public static bool IsBramerenLab = false;

        public static int MaxAllowedPrinters = Int32.MaxValue;

        // The kiosk (046) sets these from its features and system settings.
        public static bool IxvonoQW410 = false;

        public static bool IxvonoDS820 = false;

        public static bool IsIxvonoPrintToolFamilyProduct = false;

        /// <summary>
        /// The printer's state by name, for the kiosk's logs and web API.
        /// </summary>
        public static Dictionary<string, object> GetPrintersDataDictionary(IxvonoPrinter printer)
        {
            return new Dictionary<string, object>
            {
                { "SerialNumber", printer.SerialNumber },
                { "Model", printer.DeviceIDVariantName },
                { "Port", printer.Port },
                { "Firmware", printer.Firmware },
                { "InstalledMediaSize", printer.InstalledMediaSize.ToString() },
                { "RemainingPrints", printer.RemainingPrints },
                { "LifeCounter", printer.CounterP },
                { "Status", printer.Status.ToString() }
            };
        }

        private static IList<IxvonoPrinter> cacheOfPrinters = null;

        private static int createCacheOfPrintersCalls = 0;

        /// <summary>
        /// The cache is reference counted: each call must be matched by one DeleteCacheOfPrinters.
        /// </summary>
        public static void CreateCacheOfPrinters()
        {
            lock (typeof(CspStatApi))
            {
                if (createCacheOfPrintersCalls == 0)
                {
                    cacheOfPrinters = null;
                    cacheOfPrinters = GetPrinters();
                    CollectionUtils.ForEach<IxvonoPrinter>(cacheOfPrinters, x => x.CacheValues());
                }
                createCacheOfPrintersCalls += 1;
            }
        }

        public static void DeleteCacheOfPrinters()
        {
            lock (typeof(CspStatApi))
            {
                createCacheOfPrintersCalls -= 1;
                if (createCacheOfPrintersCalls <= 0)
                {
                    cacheOfPrinters = null;
                }
            }
        }

        /// <summary>
        /// The same size in the other orientation (CSP_6x8 for CSP_8x6), when the printers know it.
        /// </summary>
        public static IEnumerable<IxvonoMediaSize> GetAlternativeMediaSizesFor(IxvonoMediaSize mediaSize)
        {
            string[] parts = mediaSize.ToString().Split('_', 'x');
            IxvonoMediaSize alternative;
            if (parts.Length == 3 && parts[0] == "CSP" && Enum.TryParse("CSP_" + parts[2] + "x" + parts[1], out alternative) && alternative != mediaSize)
            {
                yield return alternative;
            }
        }

        public static ICollection<IxvonoPrinter> GetAvailablePrintersByMediaSize(ICollection<IxvonoPrinter> initialPrinters, IxvonoMediaSize mediaSize, IxvonoPrinterType printerType, bool panorama, bool limitOnFirstModel = true)
        {
            return GetPrintersByMediaSize(initialPrinters, mediaSize, printerType, panorama, limitOnFirstModel).Where(x => x.IsAvailable()).ToList();
        }

        /// <summary>
        /// The printers that can give the size, best installed roll first, then by model priority;
        /// with limitOnFirstModel only those of the first printer's model and roll are kept.
        /// </summary>
        public static ICollection<IxvonoPrinter> GetPrintersByMediaSize(ICollection<IxvonoPrinter> initialPrinters, IxvonoMediaSize mediaSize, IxvonoPrinterType printerType, bool panorama, bool limitOnFirstModel = true)
        {
            List<IxvonoPrinter> printers = initialPrinters
                .Where(x => printerType == IxvonoPrinterType.All || x.PrinterType == printerType)
                .Where(x => x.IsSupportedMediaSize(mediaSize))
                .OrderBy(x => x, new IxvonoPrinterComparer()).ToList();
            if (panorama)
            {
                printers = printers.Where(x => x.SupportsPanoramaForMediaSize(mediaSize)).ToList();
            }
            IxvonoPrinter firstPrinter = printers.FirstOrDefault();
            if (firstPrinter != null && limitOnFirstModel)
            {
                printers = printers.Where(p => p.DeviceID == firstPrinter.DeviceID && p.InstalledMediaSize == firstPrinter.InstalledMediaSize).ToList();
            }
            return printers;
        }

        /// <summary>
        /// Returns null when no serial number matches.
        /// </summary>
        public static IxvonoPrinter GetPrinterBySerialNumber(string serialNumber)
        {
            return GetPrinters().FirstOrDefault(x => x.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether a connected printer has this serial number.
        /// </summary>
        public static bool ExistsSerialNumber(string serialNumber)
        {
            return GetPrinterBySerialNumber(serialNumber) != null;
        }

        public static IList<IxvonoPrinter> GetPrinters(IxvonoPrinterType type = IxvonoPrinterType.All)
        {
            lock (typeof(CspStatApi))
            {
                if (cacheOfPrinters != null)
                    return cacheOfPrinters;

                // port, model and unit of each printer, three slots apiece
                var portCount = new int[36];
                int? portNum = new CspStatApi().GetPrinterPortNum(portCount, portCount.Length);
                // a null count means the status API failed: "API down", not "no printers"
                IsCspStatApiBlocked = portNum == null;
                if (portNum == null)
                    return new List<IxvonoPrinter>();

                var temp = new List<IxvonoPrinter>();
                for (int index = 0; index < portNum.Value; index++)
                {
                    temp.Add(new IxvonoPrinter(portCount[index * 3], portCount[index * 3 + 1], portCount[index * 3 + 2]));
                }

                // the card printers are Windows printers
                foreach (string printerName in PrinterSettings.InstalledPrinters)
                {
                    if (printerName.IndexOf("FARGO", StringComparison.OrdinalIgnoreCase) >= 0)
                        temp.Add(new IxvonoPrinter(IxvonoDeviceIDs.VALNORA_FARGO, printerName));
                }

                // with no printer attached, the simulated ones of CspStat.ini (one section each, named by the serial number)
                string virtualPrinterIniFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "CspStat.ini");
                if (temp.Count == 0 && File.Exists(virtualPrinterIniFile))
                {
                    IniReader ini = new IniReader(virtualPrinterIniFile);
                    int number = 100;
                    foreach (string section in ini.GetSectionNames())
                    {
                        IxvonoDeviceIDs deviceID = (IxvonoDeviceIDs)Enum.Parse(typeof(IxvonoDeviceIDs), ini.ReadString(section, "DeviceID", "DS620_DEF"));
                        IxvonoMediaSize mediaSize = (IxvonoMediaSize)Enum.Parse(typeof(IxvonoMediaSize), ini.ReadString(section, "MediaSize", "CSP_6x8"));
                        temp.Add(new IxvonoPrinter(number++, deviceID, mediaSize, section, ini.ReadInteger(section, "Prints", 1), ini.ReadString(section, "MediaLotNo", "")));
                    }
                }

                if (IxvonoPrinter.UseOnlyTheseDevices.Count > 0)
                {
                    temp.Where(x => !IxvonoPrinter.UseOnlyTheseDevices.Contains(x.DeviceID)).ToList().ForEach(x => x.IsSupported = false);
                }

                return temp.Where(x => type == IxvonoPrinterType.All || x.PrinterType == type).Take(MaxAllowedPrinters).ToList();
            }
        }

        /// <summary>
        /// The sizes the installed roll can give: those its print rules require.
        /// </summary>
        public static ICollection<IxvonoMediaSize> GetSupportedMediaSizes(IxvonoPrinter printer, IxvonoMediaSize installedMediaSize)
        {
            return new HashSet<IxvonoMediaSize>(GetMediaSizePrintRules(printer).Where(x => x.InstalledMediaSize == installedMediaSize).Select(x => x.RequiredMediaSize));
        }

        /// <summary>
        /// Each rule says: with InstalledMediaSize loaded, a RequiredMediaSize print is given
        /// NumberOfImagesPerPage at a time on OutputMediaSize. The rules of more prints on one
        /// sheet are left out while half a sheet is left over. Fine matte prints follow the same
        /// rules.
        /// </summary>
        public static ICollection<MediaSizePrintRule> GetMediaSizePrintRules(IxvonoPrinter printer, bool includeFineMatte = false)
        {
            var rules = new List<MediaSizePrintRule>();
            bool halfUsed = printer.HalfUsedCondition();
            Action<IxvonoMediaSize, IxvonoMediaSize, int, IxvonoMediaSize> add = (installed, required, images, output) =>
            {
                if (images == 1 || !halfUsed)
                    rules.Add(new MediaSizePrintRule(installed, required, images, output));
            };

            if (printer.DeviceID == IxvonoDeviceIDs.VALNORA_FARGO)
            {
                add(IxvonoMediaSize.VALNORA_PCCR80, IxvonoMediaSize.VALNORA_PCCR80, 1, IxvonoMediaSize.VALNORA_PCCR80);
            }
            else if (printer.DeviceID == IxvonoDeviceIDs.DP_QW410)
            {
                foreach (var installed in new[] { IxvonoMediaSize.CSP_4x6, IxvonoMediaSize.CSP_4x8 })
                {
                    add(installed, IxvonoMediaSize.CSP_5x3, 1, IxvonoMediaSize.CSP_4x6);
                    add(installed, IxvonoMediaSize.VALNORA_CSP_2x4, 1, installed);
                    add(installed, IxvonoMediaSize.CSP_4x4, 1, IxvonoMediaSize.CSP_4x4);
                    add(installed, IxvonoMediaSize.CSP_6x4, 1, IxvonoMediaSize.CSP_4x6);
                }
                add(IxvonoMediaSize.CSP_4x8, IxvonoMediaSize.CSP_4x4, 2, IxvonoMediaSize.CSP_4x4);
                add(IxvonoMediaSize.CSP_4x8, IxvonoMediaSize.CSP_8x4, 1, IxvonoMediaSize.CSP_4x8);
                foreach (var installed in new[] { IxvonoMediaSize.CSP_4P5x6, IxvonoMediaSize.CSP_4P5x8 })
                {
                    add(installed, IxvonoMediaSize.CSP_5x3, 1, IxvonoMediaSize.CSP_4P5x6);
                    add(installed, IxvonoMediaSize.VALNORA_CSP_2x4P5, 1, installed);
                    add(installed, IxvonoMediaSize.CSP_4P5x4P5, 1, IxvonoMediaSize.CSP_4P5x4P5);
                    add(installed, IxvonoMediaSize.CSP_4P5x6, 1, IxvonoMediaSize.CSP_4P5x6);
                    add(installed, IxvonoMediaSize.CSP_6x4P5, 1, IxvonoMediaSize.CSP_4P5x6);
                }
                add(IxvonoMediaSize.CSP_4P5x8, IxvonoMediaSize.CSP_4x4, 1, IxvonoMediaSize.CSP_4x4);
                add(IxvonoMediaSize.CSP_4P5x8, IxvonoMediaSize.CSP_6x4, 1, IxvonoMediaSize.CSP_4P5x6);
                add(IxvonoMediaSize.CSP_4P5x8, IxvonoMediaSize.CSP_4x6, 1, IxvonoMediaSize.CSP_4P5x6);
                add(IxvonoMediaSize.CSP_4P5x8, IxvonoMediaSize.CSP_4P5x8, 1, IxvonoMediaSize.CSP_4P5x8);
                add(IxvonoMediaSize.CSP_4P5x8, IxvonoMediaSize.CSP_8x4, 1, IxvonoMediaSize.CSP_4P5x8);
            }
            else if (printer.IsDS820 || printer.IsDS820DX || printer.DeviceID == IxvonoDeviceIDs.CXW || printer.DeviceID == IxvonoDeviceIDs.DS80DUP_DEF)
            {
                // 8-inch printers: the smaller sizes are cut from an 8x10 or 8x12 sheet
                foreach (var installed in new[] { IxvonoMediaSize.CSP_8x10, IxvonoMediaSize.CSP_8x12 })
                {
                    foreach (var required in new[] { IxvonoMediaSize.CSP_8x4, IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4, IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4, IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4 })
                    {
                        add(installed, required, 1, IxvonoMediaSize.CSP_8x4_REWIND);
                        add(installed, required, 2, IxvonoMediaSize.CSP_8x4x2);
                    }
                    foreach (var required in new[] { IxvonoMediaSize.CSP_8x5, IxvonoMediaSize.CSP_5x7, IxvonoMediaSize.VALNORA_CSP_5x7_ON_8x5 })
                    {
                        add(installed, required, 1, IxvonoMediaSize.CSP_8x5_REWIND);
                        add(installed, required, 2, IxvonoMediaSize.CSP_8x5x2);
                    }
                    foreach (var required in new[] { IxvonoMediaSize.CSP_6x8, IxvonoMediaSize.CSP_8x6, IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6 })
                    {
                        add(installed, required, 1, IxvonoMediaSize.CSP_8x6);
                    }
                    foreach (var required in new[] { IxvonoMediaSize.CSP_8x7, IxvonoMediaSize.CSP_8x8, IxvonoMediaSize.VALNORA_CSP_3_9x8x2_ON_8x8, IxvonoMediaSize.CSP_8x9, IxvonoMediaSize.CSP_8x10 })
                    {
                        add(installed, required, 1, required);
                    }
                }
                add(IxvonoMediaSize.CSP_8x12, IxvonoMediaSize.CSP_8x4, 3, IxvonoMediaSize.CSP_8x4x3);
                add(IxvonoMediaSize.CSP_8x12, IxvonoMediaSize.CSP_6x8, 2, IxvonoMediaSize.CSP_8x6x2);
                add(IxvonoMediaSize.CSP_8x12, IxvonoMediaSize.CSP_8x6, 2, IxvonoMediaSize.CSP_8x6x2);
                add(IxvonoMediaSize.CSP_8x12, IxvonoMediaSize.CSP_8x12, 1, IxvonoMediaSize.CSP_8x12);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A4, 1, IxvonoMediaSize.CSP_A4);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A5, 1, IxvonoMediaSize.CSP_A5_REWIND);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A5, 2, IxvonoMediaSize.CSP_A5x2);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A4x5, 1, IxvonoMediaSize.CSP_A4x5_REWIND);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A4x5, 2, IxvonoMediaSize.CSP_A4x5x2);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A4x6, 1, IxvonoMediaSize.CSP_A4x6);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A4x8, 1, IxvonoMediaSize.CSP_A4x8);
                add(IxvonoMediaSize.CSP_A4, IxvonoMediaSize.CSP_A4x10, 1, IxvonoMediaSize.CSP_A4x10);
            }
            else
            {
                // 6-inch printers
                add(IxvonoMediaSize.CSP_5x3, IxvonoMediaSize.CSP_5x3, 1, IxvonoMediaSize.CSP_5x3);
                add(IxvonoMediaSize.CSP_6x4, IxvonoMediaSize.CSP_6x4, 1, IxvonoMediaSize.CSP_6x4);
                add(IxvonoMediaSize.CSP_6x4, IxvonoMediaSize.VALNORA_CSP_2x6, 1, IxvonoMediaSize.CSP_6x4);
                add(IxvonoMediaSize.CSP_6x4, IxvonoMediaSize.CSP_5x3, 1, IxvonoMediaSize.CSP_5x3);
                add(IxvonoMediaSize.CSP_5x7, IxvonoMediaSize.CSP_5x3, 1, IxvonoMediaSize.CSP_L_REWIND);
                add(IxvonoMediaSize.CSP_5x7, IxvonoMediaSize.CSP_5x3, 2, IxvonoMediaSize.CSP_Lx2);
                add(IxvonoMediaSize.CSP_5x7, IxvonoMediaSize.CSP_5x5, 1, IxvonoMediaSize.CSP_5x5);
                add(IxvonoMediaSize.CSP_5x7, IxvonoMediaSize.CSP_5x7, 1, IxvonoMediaSize.CSP_5x7);
                foreach (var installed in new[] { IxvonoMediaSize.CSP_6x8, IxvonoMediaSize.CSP_6x9 })
                {
                    add(installed, IxvonoMediaSize.CSP_5x3, 1, IxvonoMediaSize.CSP_L_REWIND);
                    add(installed, IxvonoMediaSize.CSP_5x3, 2, IxvonoMediaSize.CSP_Lx2);
                    add(installed, IxvonoMediaSize.CSP_6x4, 1, IxvonoMediaSize.CSP_PC_REWIND);
                    add(installed, IxvonoMediaSize.CSP_6x4, 2, IxvonoMediaSize.CSP_6x4x2);
                    add(installed, IxvonoMediaSize.VALNORA_CSP_2x6, 1, IxvonoMediaSize.CSP_PC_REWIND);
                    add(installed, IxvonoMediaSize.VALNORA_CSP_2x6, 2, IxvonoMediaSize.CSP_6x4x2);
                    add(installed, IxvonoMediaSize.CSP_5x5, 1, IxvonoMediaSize.CSP_5x5);
                    add(installed, IxvonoMediaSize.CSP_5x7, 1, IxvonoMediaSize.CSP_5x7);
                    add(installed, IxvonoMediaSize.CSP_6x6, 1, IxvonoMediaSize.CSP_6x6);
                    add(installed, IxvonoMediaSize.CSP_6x8, 1, IxvonoMediaSize.CSP_6x8);
                }
                add(IxvonoMediaSize.CSP_6x8, IxvonoMediaSize.CSP_8x6, 1, IxvonoMediaSize.CSP_6x8);
                add(IxvonoMediaSize.CSP_6x9, IxvonoMediaSize.CSP_6x4P5, 1, IxvonoMediaSize.CSP_6x4P5_REWIND);
                add(IxvonoMediaSize.CSP_6x9, IxvonoMediaSize.CSP_6x4P5, 2, IxvonoMediaSize.CSP_6x4P5x2);
                add(IxvonoMediaSize.CSP_6x9, IxvonoMediaSize.CSP_6x9, 1, IxvonoMediaSize.CSP_6x9);
            }
            return rules;
        }
    }
}
