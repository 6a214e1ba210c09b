/*
 * Represents one printer in one of three forms: a physical device reached by port through
 * CspStatApi, a Windows-installed printer whose data comes from CommonUtils.RunFargoNetAPI, or a
 * virtual test device built from constructor arguments. Each constructor fills identity fields in
 * a fixed order, and for real devices Refresh then reads counters, media class and lot number; the
 * derived properties turn these into readable names, capability flags and media-size math. Status
 * words read from the port are decoded by testing each code from GetErrors or GetTowerErrors with
 * VerifyReadStatus, and the first match or every match becomes a description, a name list or an
 * availability answer. Fargo data and last-used times live in static dictionaries that all
 * instances share under locks, while availability can be cached per instance through CacheValues.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Helpers;
using Org.Mentalis.Files;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    public class IxvonoPrinter
    {
        /// <summary>
        /// Firmware level from which a CY device counts as the HS variant. ReadableDeviceName and
        /// GetIXVONOPrintSpeedReadableDeviceNames compare FirmwareVersion with an equal 2.04m
        /// literal instead of reading this field.
        /// </summary>
        public static readonly decimal CYHSMinFirmwareVersion = 2.04m;

        public static List<IxvonoDeviceIDs> UseOnlyTheseDevices = new List<IxvonoDeviceIDs>();

        /// <summary>
        /// Per-instance gateway to the device. Every live query (status, counters, media, serial,
        /// firmware) passes Port to it, so most getters below perform device I/O on each access
        /// rather than returning stored values.
        /// </summary>
        private readonly CspStatApi ixvonoApi = new CspStatApi();

        /// <summary>
        /// Fargo GetData results keyed by WindowsInstalledPrinterName and shared by every instance.
        /// RefreshFargo fills it, DropCacheOfFargoPrinters empties it, and every access locks on
        /// the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> cacheOfFargoPrinters = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Last-used time per SerialNumber, shared by every instance, so a printer object recreated
        /// for the same serial sees the stored value. GetUsedOn and SetUsedOn read and write it
        /// only under a lock on the dictionary.
        /// </summary>
        private static readonly Dictionary<string, DateTime> lastUsedPrinters = new Dictionary<string, DateTime>();

        /// <summary>
        /// Availability snapshot for IsAvailable. Null means there is no snapshot, so IsAvailable
        /// reads the device; a value is returned unchanged until CacheValues replaces it.
        /// </summary>
        private bool? isAvailableCachedValue;

        /// <summary>
        /// Builds a virtual printer from the given values without any device query. IsVirtual makes
        /// IsAvailable, IsFromTowerControllerByFirmware and HalfUsedCondition take their virtual
        /// branches, and ReadFromIni looks up per-serial overrides in CspStat.ini on the desktop.
        /// </summary>
        public IxvonoPrinter(int port, IxvonoDeviceIDs deviceId, IxvonoMediaSize installedMediaSize, string serialNumber, int remainingPrints, string mediaLotNo = null)
        {
            IsOnline = true;
            IsSupported = true;
            Port = port;
            UnitID = 0;
            DeviceID = deviceId;
            InstalledMediaSize = installedMediaSize;
            SerialNumber = serialNumber;
            Firmware = "DS-TEST 09.00";
            // FirmwareVersion is set directly to 999 rather than parsed from Firmware, so every
            // firmware threshold check passes: a CY device reads as "DS-RX1 HS" and a DS620
            // supports panorama.
            FirmwareVersion = 999m;
            RemainingPrints = remainingPrints;
            LifeCount = 100;
            IsVirtual = true;
            RemainingMedia = null;
            if (RemainingPrints == 0 && HalfUsedCondition())
            {
                RemainingMedia = "½";
            }
            // A virtual device counts as an AlviVik printer exactly when it is a DS620 or DS621;
            // GetIsAlviVikPrinter is not used on this path.
            IsAlviVikPrinter = IsDS620;
            MediaLotNo = StringUtils.OrDefault(mediaLotNo, "");
            // The short identifier and prints-per-job come from the shared short-identifiers INI
            // file, in a section named ReadableDeviceName + "." + SerialNumber, e.g. "DS620EX."
            // followed by the serial for a DS620 whose serial starts with DS6E. ReadableDeviceName
            // depends on DeviceID, serial and firmware, so these lines must stay after those are
            // assigned. Missing keys yield an empty identifier and 0.
            IniReader iniReader = new IniReader(PrinterQueuePrinter.ShortIdentifiersFile.FullName);
            string section = string.Join(".", ReadableDeviceName, SerialNumber);
            ShortIdentifier = iniReader.ReadString(section, "Value", string.Empty);
            NumberOfPrintsPerJob = iniReader.ReadInteger(section, "NumberOfPrintsPerJob", 0);
        }

        /// <summary>
        /// Builds a physical printer found on a port. The order matters: DeviceID must be resolved
        /// before GetMedia and Refresh branch on it, and Firmware must be set before Refresh,
        /// because HalfUsedCondition may check IsFromTowerController, which looks for tower models
        /// inside the firmware string.
        /// </summary>
        public IxvonoPrinter(int port, int deviceId, int unitId)
        {
            CanUpdateFirmware = true;
            IsOnline = true;
            IsSupported = true;
            Port = port;
            UnitID = unitId;
            DeviceID = (IxvonoDeviceIDs)deviceId;
            // The CY_DISUP id is folded into CY so that every CY rule applies. The variant
            // survives only in DeviceIDVariantName, which ReadableDeviceName shows as "DS-RX1
            // (DISUP)". Such devices never allow firmware updates, and they are unsupported unless
            // DomainFeatures.SupportsCY_DISUP is on.
            if (DeviceID == IxvonoDeviceIDs.CY_DISUP)
            {
                CanUpdateFirmware = false;
                DeviceID = IxvonoDeviceIDs.CY;
                DeviceIDVariantName = "DISUP";
                if (!DomainFeatures.SupportsCY_DISUP)
                {
                    IsSupported = false;
                }
            }
            InstalledMediaSize = GetMedia();
            SerialNumber = GetSerialNumber();
            // Line breaks become spaces and the ends are trimmed so that ParseFirmwareVersion can
            // split on spaces. A null reply becomes an empty string, which parses to 999.
            Firmware = (ixvonoApi.GetFirmwVersion(port) ?? "").Replace('\r', ' ').Replace('\n', ' ').Trim();
            FirmwareVersion = ParseFirmwareVersion(Firmware);
            Refresh();
            IsVirtual = false;
            // Only DS620, DS621, DS820 and DS820DX support stand-by. For them the free buffer is
            // queried once at construction, and the returned value is not kept.
            if (SupportsStandBy)
            {
                ixvonoApi.GetFreeBuffer(port);
            }
            // Read after Refresh, so ReadableDeviceName already reflects the AlviVik check and the
            // tower firmware. The section scheme is the same as in the virtual constructor.
            IniReader iniReader = new IniReader(PrinterQueuePrinter.ShortIdentifiersFile.FullName);
            string section = string.Join(".", ReadableDeviceName, SerialNumber);
            ShortIdentifier = iniReader.ReadString(section, "Value", string.Empty);
            NumberOfPrintsPerJob = iniReader.ReadInteger(section, "NumberOfPrintsPerJob", 0);
        }

        /// <summary>
        /// Builds a Windows-installed printer. Only VALNORA_FARGO is handled: the Windows name
        /// becomes the identity, media is fixed at VALNORA_PCCR80, and Refresh routes to
        /// RefreshFargo. For any other id only IsSupported is set, and DeviceID stays at its
        /// default value.
        /// </summary>
        public IxvonoPrinter(IxvonoDeviceIDs deviceId, string windowsInstalledPrinterName)
        {
            IsSupported = true;
            if (deviceId == IxvonoDeviceIDs.VALNORA_FARGO)
            {
                WindowsInstalledPrinterName = windowsInstalledPrinterName;
                InstalledMediaSize = IxvonoMediaSize.VALNORA_PCCR80;
                DeviceID = deviceId;
                Refresh();
                IsVirtual = false;
            }
        }

        public bool CanUpdateFirmware { get; set; }

        public int CounterP { get; private set; }

        public IxvonoDeviceIDs DeviceID { get; private set; }

        public string DeviceIDVariantName { get; private set; }

        /// <summary>
        /// Model name used in system file names. Models that distinguish media classes get a
        /// suffix: DS620EX, DP-QW410 and DS820DX add "(PD)" for HQL and "(SD)" otherwise, while
        /// DS820 adds "(PP)" for HDM. A DS621 shares the DS620 name, and unlisted ids fall back to
        /// the enum name.
        /// </summary>
        public string DeviceNameUsedInSystemFiles
        {
            get
            {
                switch (DeviceID)
                {
                    case IxvonoDeviceIDs.CX:
                        return "DS40";
                    case IxvonoDeviceIDs.DS620_DEF:
                        if (IsDS620EX)
                        {
                            return $"DS620EX ({((MediaClass == IxvonoMediaClass.HQL) ? "PD" : "SD")})";
                        }
                        return "DS620";
                    case IxvonoDeviceIDs.DS621_DEF:
                        return "DS620";
                    case IxvonoDeviceIDs.CXW:
                        return "DS80";
                    case IxvonoDeviceIDs.DS80DUP_DEF:
                        return "DS80DX";
                    case IxvonoDeviceIDs.CY:
                        return "RX1";
                    case IxvonoDeviceIDs.DP_QW410:
                        return $"DP-QW410 ({((MediaClass == IxvonoMediaClass.HQL) ? "PD" : "SD")})";
                    case IxvonoDeviceIDs.DS820:
                        return $"DS820 ({((MediaClass == IxvonoMediaClass.HDM) ? "PP" : "SD")})";
                    case IxvonoDeviceIDs.DP_DS820DX:
                        return $"DS820DX ({((MediaClass == IxvonoMediaClass.HQL) ? "PD" : "SD")})";
                    default:
                        return DeviceID.ToString();
                }
            }
        }

        /// <summary>
        /// Metric size label for print-speed lookups. Unlike ReadableInstalledMediaSizeOnly it
        /// ignores DomainHelper.ShowNameInInches and has no Windows-printer or tower handling, so
        /// CSP_6x4 always gives "10x15".
        /// </summary>
        public string IXVONOPrintSpeedReadableInstalledMediaSizeOnly
        {
            get
            {
                switch (InstalledMediaSize)
                {
                    case IxvonoMediaSize.CSP_5x3:
                        return "9x13";
                    case IxvonoMediaSize.CSP_6x4:
                        return "10x15";
                    case IxvonoMediaSize.CSP_8x4:
                        return "10x20";
                    case IxvonoMediaSize.CSP_4P5x6:
                        return "11x11";
                    case IxvonoMediaSize.CSP_4P5x8:
                        return "11x20";
                    case IxvonoMediaSize.CSP_5x7:
                        return "13x18";
                    case IxvonoMediaSize.CSP_8x5:
                        return "13x20";
                    case IxvonoMediaSize.CSP_6x8:
                    case IxvonoMediaSize.CSP_8x6:
                        return "15x20";
                    case IxvonoMediaSize.CSP_6x9:
                        return "15x23";
                    case IxvonoMediaSize.CSP_8x8:
                        return "20x20";
                    case IxvonoMediaSize.CSP_8x10:
                        return "20x25";
                    case IxvonoMediaSize.CSP_8x12:
                        return "20x30";
                    case IxvonoMediaSize.CSP_A4:
                        return "A4";
                    default:
                        return InstalledMediaSize.ToString();
                }
            }
        }

        /// <summary>
        /// Only DS80DUP_DEF and DS820DX report a duplex mode. VALNORA_FARGO is Duplex in
        /// PrinterType but still gets None here.
        /// </summary>
        public IxvonoDuplexMode DuplexMode
        {
            get
            {
                if (DeviceID == IxvonoDeviceIDs.DS80DUP_DEF)
                {
                    return IxvonoDuplexMode.DS80DUP;
                }
                if (IsDS820DX)
                {
                    return IxvonoDuplexMode.DS820DX;
                }
                return IxvonoDuplexMode.None;
            }
        }

        public string Firmware { get; private set; }

        public decimal FirmwareVersion { get; private set; }

        /// <summary>
        /// Counts a leftover half sheet as remaining: with RemainingPrints 0 and an odd counter H
        /// on a physical newer model, this is still true. Each access may query counter H.
        /// </summary>
        public bool HasRemainingPrints => RemainingPrints > 0 || HalfUsedCondition();

        public IxvonoMediaSize InstalledMediaSize { get; private set; }

        public bool IsCVOrCW => DeviceID == IxvonoDeviceIDs.CV || DeviceID == IxvonoDeviceIDs.CW;

        public bool IsDS620 => DeviceID == IxvonoDeviceIDs.DS620_DEF || DeviceID == IxvonoDeviceIDs.DS621_DEF;

        /// <summary>
        /// Decided from the serial prefix alone (DS6E, DA6E or DB6E), matched case-sensitively, and
        /// not from the device id; callers combine it with DeviceID where the model matters.
        /// </summary>
        public bool IsDS620EX
        {
            get
            {
                if (SerialNumber.StartsWith("DS6E"))
                {
                    return true;
                }
                if (SerialNumber.StartsWith("DA6E"))
                {
                    return true;
                }
                if (SerialNumber.StartsWith("DB6E"))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsDS820 => DeviceID == IxvonoDeviceIDs.DS820;

        public bool IsDS820DX => DeviceID == IxvonoDeviceIDs.DP_DS820DX;

        /// <summary>
        /// True only for a physical DS820DX; a virtual device with the same id is excluded.
        /// </summary>
        public bool IsBramerenLabActivationPrinter
        {
            get
            {
                IxvonoDeviceIDs[] list = new IxvonoDeviceIDs[1]
                {
                    IxvonoDeviceIDs.DP_DS820DX
                };
                if (list.Contains(DeviceID))
                {
                    return !IsVirtual;
                }
                return false;
            }
        }

        /// <summary>
        /// Tower detection applies only when DomainGlobal.IsIxvonoPrintToolFamilyProduct is set.
        /// Otherwise this is false for every printer, which changes ReadableDeviceName, Status,
        /// PrinterTowerStatus, IsAvailable and HalfUsedCondition.
        /// </summary>
        public bool IsFromTowerController
        {
            get
            {
                if (DomainGlobal.IsIxvonoPrintToolFamilyProduct)
                {
                    return IsFromTowerControllerByFirmware;
                }
                return false;
            }
        }

        /// <summary>
        /// Virtual devices read the IsFromTowerController key from CspStat.ini, defaulting to
        /// false. Physical devices count as tower units when the firmware string contains DS40M or
        /// DS80M anywhere, matched case-sensitively.
        /// </summary>
        public bool IsFromTowerControllerByFirmware
        {
            get
            {
                if (IsVirtual)
                {
                    return ReadFromIni("IsFromTowerController", defaultValue: false);
                }
                string[] towerFirmwareModels = new string[2]
                {
                    "DS40M",
                    "DS80M"
                };
                return towerFirmwareModels.Any((string x) => (Firmware ?? "").Contains(x));
            }
        }

        /// <summary>
        /// Fargo printers always report idle. Others read the live status word on each access and
        /// are idle only when every bit of 65537 is set. That value is the 65536 group bit, which
        /// GetErrors calls usuallyGroup, combined with bit 1, and no entry in GetErrors uses that
        /// code.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                if (IsFargo)
                {
                    return true;
                }
                uint readStatus = ixvonoApi.GetStatus(Port);
                if (VerifyReadStatus(readStatus, 65537))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsAlviVikPrinter { get; set; }

        public bool IsOnline { get; private set; }

        public bool IsSupported { get; set; }

        public bool IsVirtual { get; private set; }

        public int LifeCount { get; private set; }

        /// <summary>
        /// Combines name, media label and serial. For example, a non-EX DS620 with 6x4 media,
        /// metric labels and a media class other than HDM or HQL gives "DS620 (10x15 (PD)) / "
        /// followed by the serial.
        /// </summary>
        public string LongReadableDeviceName => $"{ReadableDeviceName} ({ReadableInstalledMediaSize}) / {SerialNumber}";

        public int MatteCount { get; private set; }

        public IxvonoMediaClass MediaClass { get; set; }

        /// <summary>
        /// Two-letter media code chosen in strict priority: a special paper type from the lot
        /// number wins, then the queried media class (HDM or HQL), then a per-model default. An
        /// unlisted model such as VALNORA_FARGO yields an empty string, which
        /// ReadableInstalledMediaSize then leaves out.
        /// </summary>
        public string MediaClassDescription
        {
            get
            {
                PaperMediaType supportedPaperMediaType = GetSupportedPaperMediaType();
                if (supportedPaperMediaType == PaperMediaType.Metallic)
                {
                    return "MM";
                }
                if (supportedPaperMediaType == PaperMediaType.Perfo1)
                {
                    return "PC";
                }
                if (supportedPaperMediaType == PaperMediaType.Perfo2)
                {
                    return "PA";
                }
                if (supportedPaperMediaType == PaperMediaType.Perfo3)
                {
                    return "PB";
                }
                if (supportedPaperMediaType == PaperMediaType.Sticker)
                {
                    return "SA";
                }
                if (supportedPaperMediaType == PaperMediaType.SuperMatte)
                {
                    return "MA";
                }
                if (MediaClass == IxvonoMediaClass.HDM)
                {
                    return "PP";
                }
                if (MediaClass == IxvonoMediaClass.HQL)
                {
                    return "PD";
                }
                // The serial-based EX check comes before the DS620_DEF default, so a DS620_DEF
                // with an EX serial shows "SD" rather than "PD".
                if (IsDS620EX)
                {
                    return "SD";
                }
                if (DeviceID == IxvonoDeviceIDs.DS820)
                {
                    return "SD";
                }
                if (DeviceID == IxvonoDeviceIDs.DP_DS820DX)
                {
                    return "SD";
                }
                if (DeviceID == IxvonoDeviceIDs.DP_QW410)
                {
                    return "SD";
                }
                if (DeviceID == IxvonoDeviceIDs.DS620_DEF)
                {
                    return "PD";
                }
                if (DeviceID == IxvonoDeviceIDs.DS621_DEF)
                {
                    return "PD";
                }
                if (DeviceID == IxvonoDeviceIDs.CX)
                {
                    return "PD";
                }
                if (DeviceID == IxvonoDeviceIDs.CXW)
                {
                    return "PD";
                }
                if (DeviceID == IxvonoDeviceIDs.DS80DUP_DEF)
                {
                    return "PD";
                }
                if (DeviceID == IxvonoDeviceIDs.CY)
                {
                    return "SD";
                }
                return string.Empty;
            }
        }

        public string MediaLotNo { get; private set; }

        public int NumberOfPrintsPerJob { get; set; }

        public int Port { get; private set; }

        /// <summary>
        /// Returns the description of the first tower code whose bits are all set in the tower
        /// status word, including the sensor-on status entry. It returns null when nothing matches
        /// or the printer is not a tower unit. Each access reads the tower status from the port.
        /// </summary>
        public string PrinterTowerStatus
        {
            get
            {
                if (IsFromTowerController)
                {
                    uint miniLabTowerStatus = ixvonoApi.GetMiniLabTowerStatus(Port);
                    {
                        foreach (IxvonoError towerError in GetTowerErrors(includeStatus: true))
                        {
                            if (VerifyReadStatus(miniLabTowerStatus, towerError.Code))
                            {
                                return towerError.Description;
                            }
                        }
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Separates duplex from single-sided devices; the VALNORA_FARGO printer counts as duplex
        /// here.
        /// </summary>
        public IxvonoPrinterType PrinterType
        {
            get
            {
                switch (DeviceID)
                {
                    case IxvonoDeviceIDs.DS80DUP_DEF:
                    case IxvonoDeviceIDs.DP_DS820DX:
                    case IxvonoDeviceIDs.VALNORA_FARGO:
                        return IxvonoPrinterType.Duplex;
                    default:
                        return IxvonoPrinterType.SingleSide;
                }
            }
        }

        /// <summary>
        /// Sort key taken from the position of InstalledMediaSize in the list below: CSP_4x6 gives
        /// 0, CSP_8x12 gives 10, and any unlisted size such as A4, 8x8 or unknown gives -1 from
        /// IndexOf.
        /// </summary>
        public int PriorityInstalledMediaSizeKey => new List<IxvonoMediaSize>
        {
            IxvonoMediaSize.CSP_4x6,
            IxvonoMediaSize.CSP_4x8,
            IxvonoMediaSize.CSP_5x3,
            IxvonoMediaSize.CSP_5x7,
            IxvonoMediaSize.CSP_6x4,
            IxvonoMediaSize.CSP_6x8,
            IxvonoMediaSize.CSP_6x9,
            IxvonoMediaSize.CSP_4P5x6,
            IxvonoMediaSize.CSP_4P5x8,
            IxvonoMediaSize.CSP_8x10,
            IxvonoMediaSize.CSP_8x12
        }.IndexOf(InstalledMediaSize);

        /// <summary>
        /// Uses the same IndexOf scheme over device ids: CV gives 0, DP_QW410 gives 10, and
        /// unlisted ids such as VALNORA_FARGO or TOWER_CONTROLLER give -1.
        /// </summary>
        public int PriorityKey => new List<IxvonoDeviceIDs>
        {
            IxvonoDeviceIDs.CV,
            IxvonoDeviceIDs.CW,
            IxvonoDeviceIDs.CY,
            IxvonoDeviceIDs.CX,
            IxvonoDeviceIDs.DS620_DEF,
            IxvonoDeviceIDs.DS621_DEF,
            IxvonoDeviceIDs.CXW,
            IxvonoDeviceIDs.DS820,
            IxvonoDeviceIDs.DP_DS820DX,
            IxvonoDeviceIDs.DS80DUP_DEF,
            IxvonoDeviceIDs.DP_QW410
        }.IndexOf(DeviceID);

        /// <summary>
        /// Puts DP-QW410 at 1 and every other model at 0.
        /// </summary>
        public int PriorityPrinterKey
        {
            get
            {
                if (DeviceID == IxvonoDeviceIDs.DP_QW410)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Display name. A Windows-installed printer always shows its Windows name; otherwise the
        /// name is picked per model, tower units get a trailing T (DS40T, DS80T), and unlisted ids
        /// show the enum name. The result also names the short-identifier INI section, so changing
        /// it moves a printer to a different section.
        /// </summary>
        public string ReadableDeviceName
        {
            get
            {
                if (StringUtils.HasContent(WindowsInstalledPrinterName))
                {
                    return WindowsInstalledPrinterName;
                }
                switch (DeviceID)
                {
                    case IxvonoDeviceIDs.CX:
                        if (IsFromTowerController)
                        {
                            return "DS40T";
                        }
                        return "DS40";
                    case IxvonoDeviceIDs.CY:
                        // CY names are chosen in order: a variant such as DISUP wins, then
                        // AlviVik-only mode shows "ID600", then the firmware check decides. For
                        // example, with no variant and outside that mode, firmware 2.04 gives
                        // "DS-RX1 HS" and 2.03 gives "DS-RX1".
                        if (StringUtils.HasContent(DeviceIDVariantName))
                        {
                            return "DS-RX1 (" + DeviceIDVariantName + ")";
                        }
                        if (IxvonoHelper.RequiresOnlyAlviVikPrinters)
                        {
                            return "ID600";
                        }
                        if (FirmwareVersion >= 2.04m)
                        {
                            return "DS-RX1 HS";
                        }
                        return "DS-RX1";
                    case IxvonoDeviceIDs.DS620_DEF:
                        if (IsDS620EX)
                        {
                            return "DS620EX";
                        }
                        return "DS620";
                    case IxvonoDeviceIDs.DS621_DEF:
                        return "DS621";
                    case IxvonoDeviceIDs.CXW:
                        if (IsFromTowerController)
                        {
                            return "DS80T";
                        }
                        return "DS80";
                    case IxvonoDeviceIDs.DS80DUP_DEF:
                        return "DP-DS80D";
                    case IxvonoDeviceIDs.DP_QW410:
                        return "DP-QW410";
                    case IxvonoDeviceIDs.DS820:
                        return "DS820";
                    case IxvonoDeviceIDs.DP_DS820DX:
                        return "DS820DX";
                    default:
                        return DeviceID.ToString();
                }
            }
        }

        /// <summary>
        /// In AlviVik-only mode the parsed number is shown with two decimals in invariant culture,
        /// so 2.04 appears as "2.04" and the fallback 999 as "999.00". Otherwise the raw firmware
        /// string is shown.
        /// </summary>
        public string ReadableFirmwareVersion
        {
            get
            {
                if (IxvonoHelper.RequiresOnlyAlviVikPrinters)
                {
                    return FirmwareVersion.ToString("F2", CultureInfo.InvariantCulture);
                }
                return Firmware;
            }
        }

        /// <summary>
        /// Appends the media code in parentheses when there is one, so "10x15" and "PD" give "10x15
        /// (PD)". A Windows printer's size label is empty, so only a code, if any, appears.
        /// </summary>
        public string ReadableInstalledMediaSize
        {
            get
            {
                string readableSize = ReadableInstalledMediaSizeOnly;
                string mediaClassDescription = MediaClassDescription;
                if (StringUtils.HasContent(mediaClassDescription))
                {
                    readableSize = readableSize + " (" + mediaClassDescription + ")";
                }
                return readableSize;
            }
        }

        public string RemainingMedia { get; private set; }

        public int RemainingPrints { get; private set; }

        public string SerialNumber { get; private set; }

        public string ShortIdentifier { get; set; }

        /// <summary>
        /// Single status line, checked in order: an externally set TowerStatus, then a Windows
        /// printer error, then a blank for Fargo printers, then the first GetErrors entry (status
        /// entries included) whose bits are all set in the live status word. After that, tower
        /// units report "Printing", then any error IxvonoOutputProfile holds for this serial is
        /// returned, and "IDLE" is returned only when nothing else applies.
        /// </summary>
        public string Status
        {
            get
            {
                if (StringUtils.HasContent(TowerStatus))
                {
                    return TowerStatus;
                }
                if (StringUtils.HasContent(WindowsInstalledPrinterError))
                {
                    return WindowsInstalledPrinterError;
                }
                if (IsFargo)
                {
                    return " ";
                }
                uint readStatus = ixvonoApi.GetStatus(Port);
                // Error entries come before the status-only entries in the list, so a fault wins
                // over Printing or Cooling when both are flagged. Entries sharing a code, such as
                // STATUS_CXM_RS422_STOP and STATUS_UNIT_RS422_STOP, resolve to the earlier one.
                ICollection<IxvonoError> errors = GetErrors(includeStatus: true);
                {
                    foreach (IxvonoError item in errors)
                    {
                        if (VerifyReadStatus(readStatus, item.Code))
                        {
                            return item.Description;
                        }
                    }
                    // Reached only when no entry matched, and that includes the printing code
                    // 65538 in the first read. For tower units this branch therefore catches the
                    // 65792 pattern or a status change between the two reads.
                    if (IsFromTowerController && IsPrinting())
                    {
                        return "Printing";
                    }
                    string printerError = IxvonoOutputProfile.GetPrinterError(SerialNumber);
                    if (printerError != null)
                    {
                        return printerError;
                    }
                    return "IDLE";
                }
            }
        }

        /// <summary>
        /// Fine matte is offered on DS620, DS621, DS820 and DS820DX.
        /// </summary>
        public bool SupportsFineMatte
        {
            get
            {
                if (!IsDS820 && !IsDS620)
                {
                    return IsDS820DX;
                }
                return true;
            }
        }

        /// <summary>
        /// Luster is offered on EX DS620 units (judged by serial), on DS820DX, and on any model
        /// that supports panorama.
        /// </summary>
        public bool SupportsLuster
        {
            get
            {
                if (!IsDS620EX && !IsDS820DX)
                {
                    return SupportsPanorama;
                }
                return true;
            }
        }

        /// <summary>
        /// Panorama needs a DS820, or a DS620 or DS621 with firmware 1.31 or later; the 999
        /// fallback version always passes.
        /// </summary>
        public bool SupportsPanorama
        {
            get
            {
                if (IsDS820)
                {
                    return true;
                }
                if (IsDS620)
                {
                    return FirmwareVersion >= 1.31m;
                }
                return false;
            }
        }

        /// <summary>
        /// Print speed can be set on DP-QW410, DS820 and DS820DX.
        /// </summary>
        public bool SupportsPrintSpeed
        {
            get
            {
                if (DeviceID == IxvonoDeviceIDs.DP_QW410)
                {
                    return true;
                }
                if (!IsDS820)
                {
                    return IsDS820DX;
                }
                return true;
            }
        }

        /// <summary>
        /// Decurl control is limited to DP-QW410.
        /// </summary>
        public bool SupportsSetDecurlCtrl => new IxvonoDeviceIDs[1]
        {
            IxvonoDeviceIDs.DP_QW410
        }.Contains(DeviceID);

        public bool SupportsStandBy
        {
            get
            {
                if (!IsDS620 && !IsDS820)
                {
                    return IsDS820DX;
                }
                return true;
            }
        }

        /// <summary>
        /// Set from outside the class; when it has content, Status returns it before reading the
        /// device.
        /// </summary>
        public string TowerStatus { get; set; }

        public int UnitID { get; private set; }

        /// <summary>
        /// RefreshFargo fills this with "OFFLINE", "IDLE" or the reported error text. IsAvailable
        /// treats empty or "IDLE" as available, and Status shows any other non-empty value.
        /// </summary>
        public string WindowsInstalledPrinterError { get; set; }

        public string WindowsInstalledPrinterName { get; set; }

        private bool IsFargo => DeviceID == IxvonoDeviceIDs.VALNORA_FARGO;

        /// <summary>
        /// Media size label for ReadableInstalledMediaSize. Windows printers get an empty label and
        /// tower controllers a single space, so neither reads UNKNOWN. The unit system follows
        /// DomainHelper.ShowNameInInches.
        /// </summary>
        private string ReadableInstalledMediaSizeOnly
        {
            get
            {
                if (StringUtils.HasContent(WindowsInstalledPrinterName))
                {
                    return string.Empty;
                }
                if (DeviceID == IxvonoDeviceIDs.TOWER_CONTROLLER)
                {
                    return " ";
                }
                if (InstalledMediaSize == IxvonoMediaSize.VALNORA_UNKNOWN)
                {
                    return "UNKNOWN";
                }
                // Inch labels mostly put the shorter side first, so CSP_5x3 shows as "3.5x5" and
                // both CSP_6x8 and CSP_8x6 as "6x8"; CSP_8x4 still shows as "8x4".
                if (DomainHelper.ShowNameInInches)
                {
                    switch (InstalledMediaSize)
                    {
                        case IxvonoMediaSize.CSP_4P5x6:
                            return "4.5x6";
                        case IxvonoMediaSize.CSP_4P5x8:
                            return "4.5x8";
                        case IxvonoMediaSize.CSP_5x3:
                            return "3.5x5";
                        case IxvonoMediaSize.CSP_6x4:
                        case IxvonoMediaSize.CSP_4x6:
                            return "4x6";
                        case IxvonoMediaSize.CSP_8x4:
                            return "8x4";
                        case IxvonoMediaSize.CSP_5x7:
                            return "5x7";
                        case IxvonoMediaSize.CSP_8x5:
                            return "5x8";
                        case IxvonoMediaSize.CSP_6x8:
                        case IxvonoMediaSize.CSP_8x6:
                            return "6x8";
                        case IxvonoMediaSize.CSP_6x9:
                            return "6x9";
                        case IxvonoMediaSize.CSP_8x8:
                            return "8x8";
                        case IxvonoMediaSize.CSP_8x10:
                            return "8x10";
                        case IxvonoMediaSize.CSP_8x12:
                            return "8x12";
                        case IxvonoMediaSize.CSP_A4:
                            return "A4";
                        default:
                            return InstalledMediaSize.ToString();
                    }
                }
                // Metric labels: CSP_6x4 and CSP_4x6 both give "10x15", and sizes not listed show
                // their enum name.
                switch (InstalledMediaSize)
                {
                    case IxvonoMediaSize.CSP_5x3:
                        return "9x13";
                    case IxvonoMediaSize.CSP_6x4:
                    case IxvonoMediaSize.CSP_4x6:
                        return "10x15";
                    case IxvonoMediaSize.CSP_8x4:
                        return "10x20";
                    case IxvonoMediaSize.CSP_4P5x6:
                        return "11x11";
                    case IxvonoMediaSize.CSP_4P5x8:
                        return "11x20";
                    case IxvonoMediaSize.CSP_5x7:
                        return "13x18";
                    case IxvonoMediaSize.CSP_8x5:
                        return "13x20";
                    case IxvonoMediaSize.CSP_6x8:
                    case IxvonoMediaSize.CSP_8x6:
                        return "15x20";
                    case IxvonoMediaSize.CSP_6x9:
                        return "15x23";
                    case IxvonoMediaSize.CSP_8x8:
                        return "20x20";
                    case IxvonoMediaSize.CSP_8x10:
                        return "20x25";
                    case IxvonoMediaSize.CSP_8x12:
                        return "20x30";
                    case IxvonoMediaSize.CSP_A4:
                        return "A4";
                    default:
                        return InstalledMediaSize.ToString();
                }
            }
        }

        /// <summary>
        /// Makes the next RefreshFargo of any instance call the Fargo API again instead of reusing
        /// stored data.
        /// </summary>
        public static void DropCacheOfFargoPrinters()
        {
            lock (cacheOfFargoPrinters)
            {
                cacheOfFargoPrinters.Clear();
            }
        }

        /// <summary>
        /// Builds a fresh table of status codes on each call. Each code is a group bit (65536,
        /// 131072, 262144, 524288, 2097152 or 4194304) joined with a detail value, so
        /// VerifyReadStatus needs both the group bit and the detail bits in the status word. With
        /// includeStatus false the busy states (printing, cooling, tower shooting) are left out,
        /// while standstill, paper end and ribbon end are always included.
        /// </summary>
        public static ICollection<IxvonoError> GetErrors(bool includeStatus)
        {
            int usuallyGroup = 65536;
            int settingGroup = 131072;
            int hardwareGroup = 262144;
            int systemGroup = 524288;
            int unitGroup = 2097152;
            int hardware2Group = 4194304;
            List<IxvonoError> errors = new List<IxvonoError>();
            errors.Add(new IxvonoError("STATUS_SETTING_COVER_OPEN", "Cover Open", settingGroup | 1));
            errors.Add(new IxvonoError("STATUS_SETTING_PAPER_JAM", "Paper Jam", settingGroup | 2));
            errors.Add(new IxvonoError("STATUS_SETTING_RIBBON_ERR", "Ribbon Error", settingGroup | 4));
            errors.Add(new IxvonoError("STATUS_SETTING_PAPER_ERR", "Paper Definition Error", settingGroup | 8));
            errors.Add(new IxvonoError("STATUS_SETTING_DATA_ERR", "Data Error", settingGroup | 0x10));
            errors.Add(new IxvonoError("STATUS_SETTING_SCRAPBOX_ERR", "Scrap Box Error", settingGroup | 0x20));
            errors.Add(new IxvonoError("STATUS_SETTING_TRAY_OPEN", "Paper Tray Open", settingGroup | 0x40));
            errors.Add(new IxvonoError("STATUS_SETTING_TRASHBOX_FULL", "Trash Box Full", settingGroup | 0x80));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR01", "Head Voltage Error", hardwareGroup | 1));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR02", "Head Position Error", hardwareGroup | 2));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR03", "Power Supply Fan Stopped", hardwareGroup | 4));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR04", "Cutter Error", hardwareGroup | 8));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR05", "Pinch Roller Position Error", hardwareGroup | 0x10));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR06", "Abnormal Head Temperature", hardwareGroup | 0x20));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR07", "Abnormal Media Temperature", hardwareGroup | 0x40));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR08", "Ribbon Tension Error", hardwareGroup | 0x80));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR09", "RFID Module Error", hardwareGroup | 0x100));
            errors.Add(new IxvonoError("STATUS_HARDWARE_ERR10", "Paper Rewind Motor Abnormal Temperature", hardwareGroup | 0x200));
            errors.Add(new IxvonoError("STATUS_CXM_RS422_STOP", "DP-DS80D RS422 Connection Stop", hardwareGroup | 0x400));
            errors.Add(new IxvonoError("STATUS_SYSTEM_ERR01", "System Error", systemGroup | 1));
            // Unit codes add a detail number to the unit group instead of setting one bit, so
            // several codes share bits. For example, 2097152 + 19 contains every bit of 2097152 +
            // 17, so a status word carrying +19 also matches the +17 entries, which come earlier
            // in the list.
            errors.Add(new IxvonoError("UCS_JAMMING_SUPPLY_SENS_ON", unitGroup + 17));
            errors.Add(new IxvonoError("UCS_JAMMING_SUPPLY_SENS_OFF", unitGroup + 18));
            errors.Add(new IxvonoError("UCS_JAMMING_SLOT_SENS_ON", unitGroup + 19));
            errors.Add(new IxvonoError("UCS_JAMMING_SLOT_SENS_OFF", unitGroup + 20));
            errors.Add(new IxvonoError("UCS_JAMMING_PASS_SENS_ON", unitGroup + 21));
            errors.Add(new IxvonoError("UCS_JAMMING_PASS_SENS_OFF", unitGroup + 22));
            errors.Add(new IxvonoError("UCS_JAMMING_SHELL_SENS1_ON", unitGroup + 23));
            errors.Add(new IxvonoError("UCS_JAMMING_SHELL_SENS1_OFF", unitGroup + 24));
            errors.Add(new IxvonoError("UCS_JAMMING_SHELL_SENS2_ON", unitGroup + 25));
            errors.Add(new IxvonoError("UCS_JAMMING_SHELL_SENS2_OFF", unitGroup + 26));
            errors.Add(new IxvonoError("UCS_JAMMING_EJECT_SENS_ON", unitGroup + 27));
            errors.Add(new IxvonoError("UCS_JAMMING_EJECT_SENS_OFF", unitGroup + 28));
            errors.Add(new IxvonoError("UCS_JAMMING_SLOT_FG_SENS", unitGroup + 29));
            errors.Add(new IxvonoError("UCS_JAMMING_SHELL_FG_SENS", unitGroup + 30));
            errors.Add(new IxvonoError("UCS_JAMMING_PAPER_JAM", unitGroup + 31));
            errors.Add(new IxvonoError("UCS_REMAIN_SUPPLY_SENS", unitGroup + 33));
            errors.Add(new IxvonoError("UCS_REMAIN_SLOT_SENS", unitGroup + 34));
            errors.Add(new IxvonoError("UCS_REMAIN_PASS_SENS", unitGroup + 35));
            errors.Add(new IxvonoError("UCS_REMAIN_SHELL_SENS1", unitGroup + 36));
            errors.Add(new IxvonoError("UCS_REMAIN_SHELL_SENS2", unitGroup + 37));
            errors.Add(new IxvonoError("UCS_REMAIN_EJECT_SENS", unitGroup + 38));
            errors.Add(new IxvonoError("UCS_CAPSTAN_TRAPZ_ERROR", unitGroup + 49));
            errors.Add(new IxvonoError("UCS_SHELL_ROLLER_ERROR", unitGroup + 65));
            errors.Add(new IxvonoError("UCS_PINCH_OPEN_ERROR", unitGroup + 81));
            errors.Add(new IxvonoError("UCS_PINCH_CLOSE_ERROR", unitGroup + 82));
            errors.Add(new IxvonoError("UCS_PINCH_INIT_ERROR", unitGroup + 83));
            errors.Add(new IxvonoError("UCS_PINCH_POS_UNKNOWN", unitGroup + 84));
            errors.Add(new IxvonoError("UCS_PASS_GUIDE_SUPPLY_ERROR", unitGroup + 97));
            errors.Add(new IxvonoError("UCS_PASS_GUIDE_SHELL_ERROR", unitGroup + 98));
            errors.Add(new IxvonoError("UCS_PASS_GUIDE_EJECT_ERROR", unitGroup + 99));
            errors.Add(new IxvonoError("UCS_PASS_GUIDE_INIT_ERROR", unitGroup + 100));
            errors.Add(new IxvonoError("UCS_PASS_GUIDE_POS_UNKNOWN", unitGroup + 101));
            errors.Add(new IxvonoError("UCS_SIDE_GUIDE_HOME_ERROR", unitGroup + 113));
            errors.Add(new IxvonoError("UCS_SIDE_GUIDE_POS_ERROR", unitGroup + 114));
            errors.Add(new IxvonoError("UCS_SIDE_GUIDE_INIT_ERROR", unitGroup + 115));
            errors.Add(new IxvonoError("UCS_ACT_GUIDE_HOME_ERROR", unitGroup + 129));
            errors.Add(new IxvonoError("UCS_SHELL_ROTATE_HOME_ERROR", unitGroup + 145));
            errors.Add(new IxvonoError("UCS_SHELL_ROTATE_REV_ERROR", unitGroup + 146));
            errors.Add(new IxvonoError("UCS_LEVER_DOWN_ERROR", unitGroup + 161));
            errors.Add(new IxvonoError("UCS_LEVER_LOCK_ERROR", unitGroup + 162));
            errors.Add(new IxvonoError("UCS_LEVER_UP_ERROR", unitGroup + 163));
            errors.Add(new IxvonoError("UCS_CUTTER_HOME_ERROR", unitGroup + 177));
            errors.Add(new IxvonoError("UCS_CUTTER_AWAY_ERROR", unitGroup + 178));
            errors.Add(new IxvonoError("UCS_CUTTER_INIT_ERROR", unitGroup + 179));
            errors.Add(new IxvonoError("UCS_CUTTER_POS_UNKNOWN", unitGroup + 180));
            errors.Add(new IxvonoError("UCS_TRAY_OUT", unitGroup + 193));
            errors.Add(new IxvonoError("UCS_TOP_COVER_OPEN", unitGroup + 209));
            errors.Add(new IxvonoError("UCS_SYSTEM_ERROR", unitGroup + 241));
            errors.Add(new IxvonoError("UCS_NONCONNECT", unitGroup + 500));
            // These UNIT_ERROR entries reuse codes already listed above (such as +17, +19 and
            // +23). A match therefore yields both names in GetRunningErrorDescriptions, while
            // Status returns the earlier UCS entry, whose description is its name.
            errors.Add(new IxvonoError("UNIT_ERROR_JAMMING_SUPPLY", "Paper jam in supply slot", unitGroup + 17));
            errors.Add(new IxvonoError("UNIT_ERROR_JAMMING_PASS", "Paper jam in upper feed area", unitGroup + 19));
            errors.Add(new IxvonoError("UNIT_ERROR_JAMMING_SHELL", "Paper jam in shell area", unitGroup + 23));
            errors.Add(new IxvonoError("UNIT_ERROR_JAMMING_EJECT", "Paper jam in ejection slot area", unitGroup + 27));
            errors.Add(new IxvonoError("UNIT_ERROR_JAMMING_REMOVE", unitGroup + 30));
            errors.Add(new IxvonoError("UNIT_ERROR_CAPSTAN_MOTOR", unitGroup + 49));
            errors.Add(new IxvonoError("UNIT_ERROR_SHELL_MOTOR", unitGroup + 65));
            errors.Add(new IxvonoError("UNIT_ERROR_PINCH", unitGroup + 81));
            errors.Add(new IxvonoError("UNIT_ERROR_PASS_GUIDE", unitGroup + 97));
            errors.Add(new IxvonoError("UNIT_ERROR_SKEW_GUIDE", unitGroup + 113));
            errors.Add(new IxvonoError("UNIT_ERROR_SKEW_REJECT", unitGroup + 129));
            errors.Add(new IxvonoError("UNIT_ERROR_SHELL_ROTATE", unitGroup + 145));
            errors.Add(new IxvonoError("UNIT_ERROR_LEVER", unitGroup + 161));
            errors.Add(new IxvonoError("UNIT_ERROR_CUTTER", unitGroup + 177));
            errors.Add(new IxvonoError("UNIT_ERROR_TRASHBOX_OUT", unitGroup + 193));
            errors.Add(new IxvonoError("UNIT_ERROR_COVER_OUT", unitGroup + 209));
            errors.Add(new IxvonoError("UNIT_ERROR_SYSTEM", unitGroup + 241));
            // Uses the same code as STATUS_CXM_RS422_STOP above.
            errors.Add(new IxvonoError("STATUS_UNIT_RS422_STOP", hardwareGroup | 0x400));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR01", "Paper feed lever position error", hardware2Group | 1));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR02", "Turn roller position error", hardware2Group | 2));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR03", "Turn unit error", hardware2Group | 4));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR04", "Creaser unit error", hardware2Group | 8));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR05", "Slitter unit error", hardware2Group | 0x10));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR06", "Too many protective sheets", hardware2Group | 0x20));
            errors.Add(new IxvonoError("STATUS_HARDWARE2_ERR07", "Unusable paper detected", hardware2Group | 0x40));
            // Listed after every hardware and unit fault, so a first-match search reports those
            // before standstill, paper end or ribbon end.
            errors.Add(new IxvonoError("STATUS_USUALLY_STANDSTILL", usuallyGroup | 4));
            errors.Add(new IxvonoError("STATUS_USUALLY_PAPER_END", "Paper End", usuallyGroup | 8));
            errors.Add(new IxvonoError("STATUS_USUALLY_RIBBON_END", "Ribbon End", usuallyGroup | 0x10));
            // Busy states are added only when includeStatus is true, which Status and the logging
            // pass in HasRetryToPrint request.
            if (includeStatus)
            {
                errors.Add(new IxvonoError("STATUS_USUALLY_PRINTING", "Printing", usuallyGroup | 2));
                errors.Add(new IxvonoError("STATUS_USUALLY_COOLING", "Head Cooling Down", usuallyGroup | 0x20));
                errors.Add(new IxvonoError("STATUS_USUALLY_MOTCOOLING", "Main Motor Cooling Down", usuallyGroup | 0x40));
                errors.Add(new IxvonoError("STATUS_USUALLY_SHOOTING", "Tower Shooting", usuallyGroup | 0x80));
            }
            return errors;
        }

        /// <summary>
        /// Classifies a stored status string. A numeric string is read as a status word and counts
        /// as an error only when it matches a non-busy entry: "131074" (settingGroup | 2, paper
        /// jam) gives true, while "65538" (printing) gives false. Any other non-empty text counts
        /// as an error, and null or empty text does not.
        /// </summary>
        public static bool IsStatusError(string statusString)
        {
            if (uint.TryParse(statusString, out var result))
            {
                foreach (IxvonoError error in GetErrors(includeStatus: false))
                {
                    if (VerifyReadStatus(result, error.Code))
                    {
                        return true;
                    }
                }
                return false;
            }
            return !StringUtils.IsNullOrEmpty(statusString);
        }

        /// <summary>
        /// True when every bit of the code is set in the status word, not merely some of them. Both
        /// sides are widened to long so the unsigned word and the signed code combine without sign
        /// issues. Example: the word 0x00020003 matches 131073 (0x20001) and 131074 (0x20002) but
        /// not 262145 (0x40001).
        /// </summary>
        public static bool VerifyReadStatus(uint readStatus, int status)
        {
            return ((long)readStatus & (long)status) == status;
        }

        /// <summary>
        /// Takes a fresh availability snapshot. The cache is cleared first because IsAvailable
        /// returns any cached value without reading the device; without the clear, the old snapshot
        /// would just be copied back.
        /// </summary>
        public void CacheValues()
        {
            isAvailableCachedValue = null;
            isAvailableCachedValue = IsAvailable();
        }

        /// <summary>
        /// Lists the media classes the printer can offer, always starting with "SD", then a
        /// model-specific class, then a special-paper class from the lot number. For example, a
        /// DS820 with paper types enabled and an MLMA lot gives SD, PP, SuperMatte.
        /// </summary>
        public List<string> GetAllMediaClasses()
        {
            List<string> mediaClasses = new List<string>();
            PaperMediaType supportedPaperMediaType = GetSupportedPaperMediaType();
            mediaClasses.Add("SD");
            if (DeviceID == IxvonoDeviceIDs.DS820)
            {
                mediaClasses.Add("PP");
            }
            if (DeviceID == IxvonoDeviceIDs.DP_DS820DX)
            {
                mediaClasses.Add("PD");
            }
            if (DeviceID == IxvonoDeviceIDs.DP_QW410)
            {
                mediaClasses.Add("PD");
            }
            if (supportedPaperMediaType == PaperMediaType.Metallic)
            {
                mediaClasses.Add("Metallic");
            }
            if (supportedPaperMediaType == PaperMediaType.SuperMatte)
            {
                mediaClasses.Add("SuperMatte");
            }
            return mediaClasses;
        }

        /// <summary>
        /// Printable area for a media size, chosen per model family; any size the model does not
        /// map returns Size.Empty. DP-QW410 values put width below height, while the CY, CX and
        /// DS620_DEF branch lists the longer side first: CSP_6x4 is 105.0 by 156.1 on DP-QW410 but
        /// 156.1 by 105.0 on DS620_DEF.
        /// </summary>
        public Size GetChannelSize(IxvonoMediaSize mediaSize)
        {
            if (DeviceID == IxvonoDeviceIDs.DP_QW410)
            {
                // The two strip sizes on DP-QW410 take the area of the installed sheet, so
                // VALNORA_CSP_2x4 on installed CSP_4x6 gives 105.0 by 156.1.
                if (mediaSize == IxvonoMediaSize.VALNORA_CSP_2x4)
                {
                    return GetChannelSize(InstalledMediaSize);
                }
                if (mediaSize == IxvonoMediaSize.VALNORA_CSP_2x4P5)
                {
                    return GetChannelSize(InstalledMediaSize);
                }
                switch (mediaSize)
                {
                    case IxvonoMediaSize.CSP_5x3:
                        return new Size(92.1, 131.1);
                    case IxvonoMediaSize.CSP_6x4:
                    case IxvonoMediaSize.CSP_4x6:
                        return new Size(105.0, 156.1);
                    case IxvonoMediaSize.CSP_6x4P5:
                        return new Size(117.3, 156.1);
                    case IxvonoMediaSize.CSP_4x4:
                        return new Size(105.0, 105.0);
                    case IxvonoMediaSize.CSP_4P5x4P5:
                        return new Size(117.3, 117.3);
                    case IxvonoMediaSize.CSP_4P5x6:
                        return new Size(117.3, 156.1);
                    case IxvonoMediaSize.CSP_4P5x8:
                        return new Size(117.3, 207.3);
                    case IxvonoMediaSize.CSP_8x4:
                        return new Size(104.6, 207.3);
                }
            }
            // A 2x6 strip uses the 6x4 area of the same model. On DS621_DEF, which no branch below
            // lists, the recursive call also ends in Size.Empty.
            if (mediaSize == IxvonoMediaSize.VALNORA_CSP_2x6)
            {
                return GetChannelSize(IxvonoMediaSize.CSP_6x4);
            }
            if (DeviceID == IxvonoDeviceIDs.CY || DeviceID == IxvonoDeviceIDs.CX || DeviceID == IxvonoDeviceIDs.DS620_DEF)
            {
                // Rewind media share the area of their cut size; for example, CSP_PC_REWIND gives
                // the same area as CSP_6x4.
                switch (mediaSize)
                {
                    case IxvonoMediaSize.CSP_5x3:
                    case IxvonoMediaSize.CSP_L_REWIND:
                        return new Size(131.1, 92.1);
                    case IxvonoMediaSize.CSP_6x4:
                    case IxvonoMediaSize.CSP_PC_REWIND:
                        return new Size(156.1, 105.0);
                    case IxvonoMediaSize.CSP_6x4P5:
                    case IxvonoMediaSize.CSP_6x4P5x2:
                    case IxvonoMediaSize.CSP_6x4P5_REWIND:
                        return new Size(156.1, 117.3);
                    case IxvonoMediaSize.CSP_5x5:
                        return new Size(131.1, 130.4);
                    case IxvonoMediaSize.CSP_5x7:
                        return new Size(131.1, 181.0);
                    case IxvonoMediaSize.CSP_6x6:
                        return new Size(156.1, 155.4);
                    case IxvonoMediaSize.CSP_6x8:
                        return new Size(156.3, 206.5);
                    case IxvonoMediaSize.CSP_6x9:
                        return new Size(156.1, 232.0);
                }
            }
            else if (DeviceID == IxvonoDeviceIDs.CXW || DeviceID == IxvonoDeviceIDs.DS80DUP_DEF || IsDS820 || IsDS820DX)
            {
                // Wide-format models: combined layouts such as VALNORA_CSP_6x4_ON_8x4 take the
                // area of the carrier sheet, and A-series sizes use a width of 214.0.
                switch (mediaSize)
                {
                    case IxvonoMediaSize.CSP_6x4:
                    case IxvonoMediaSize.CSP_5x7:
                        return new Size(181.0, 131.1);
                    case IxvonoMediaSize.CSP_8x4:
                    case IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4:
                    case IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4:
                    case IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4:
                        return new Size(207.3, 104.6);
                    case IxvonoMediaSize.CSP_8x5:
                    case IxvonoMediaSize.VALNORA_CSP_5x7_ON_8x5:
                        return new Size(207.3, 130.0);
                    case IxvonoMediaSize.CSP_6x8:
                    case IxvonoMediaSize.CSP_8x6:
                    case IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6:
                        return new Size(207.3, 155.4);
                    case IxvonoMediaSize.CSP_8x7:
                        return new Size(207.3, 180.8);
                    case IxvonoMediaSize.CSP_8x8:
                    case IxvonoMediaSize.VALNORA_CSP_3_9x8x2_ON_8x8:
                    case IxvonoMediaSize.VALNORA_CSP_8x8_LF:
                    case IxvonoMediaSize.VALNORA_CSP_8x6_ON_8x8_LF:
                    case IxvonoMediaSize.VALNORA_CSP_6x4_FOLDED_ON_8x8:
                        return new Size(207.3, 206.2);
                    case IxvonoMediaSize.CSP_8x9:
                        return new Size(207.3, 231.6);
                    case IxvonoMediaSize.CSP_8x10:
                    case IxvonoMediaSize.VALNORA_CSP_5x7_FOLDED_ON_8x10:
                    case IxvonoMediaSize.VALNORA_CSP_8x5_FOLDED_ON_8x10:
                        return new Size(207.3, 257.0);
                    case IxvonoMediaSize.VALNORA_CSP_8x6_50:
                        return new Size(207.3, 168.1);
                    case IxvonoMediaSize.VALNORA_CSP_8x10_50:
                        return new Size(207.3, 269.7);
                    case IxvonoMediaSize.VALNORA_CSP_8x10_75:
                    case IxvonoMediaSize.VALNORA_CSP_8x10_75_LF:
                        return new Size(207.3, 269.7);
                    case IxvonoMediaSize.CSP_8x12:
                    case IxvonoMediaSize.VALNORA_CSP_8x12_LF:
                    case IxvonoMediaSize.VALNORA_CSP_6x8_FOLDED_ON_8x12:
                        return new Size(207.3, 307.8);
                    case IxvonoMediaSize.CSP_A4:
                        return new Size(214.0, 300.0);
                    case IxvonoMediaSize.CSP_A5:
                        return new Size(214.0, 151.0);
                    case IxvonoMediaSize.CSP_A4x5:
                        return new Size(214.0, 130.0);
                    case IxvonoMediaSize.CSP_A4x6:
                        return new Size(214.0, 155.4);
                    case IxvonoMediaSize.CSP_A4x8:
                        return new Size(214.0, 206.2);
                    case IxvonoMediaSize.CSP_A4x10:
                        return new Size(214.0, 257.0);
                }
            }
            else if (IsCVOrCW)
            {
                // CV and CW map only 6x4 and 6x8.
                switch (mediaSize)
                {
                    case IxvonoMediaSize.CSP_6x4:
                        return new Size(155.0, 105.0);
                    case IxvonoMediaSize.CSP_6x8:
                        return new Size(155.0, 206.2);
                }
            }
            return Size.Empty;
        }

        /// <summary>
        /// Media class for job settings: special paper first, then the queried class, otherwise
        /// "SD". There is no per-model default here, so a plain DS620 with a class other than HDM
        /// or HQL gives "SD" here but "PD" from MediaClassDescription.
        /// </summary>
        public string GetCurrentMediaClass()
        {
            PaperMediaType supportedPaperMediaType = GetSupportedPaperMediaType();
            if (supportedPaperMediaType == PaperMediaType.Metallic)
            {
                return "Metallic";
            }
            if (supportedPaperMediaType == PaperMediaType.SuperMatte)
            {
                return "SuperMatte";
            }
            if (MediaClass == IxvonoMediaClass.HDM)
            {
                return "PP";
            }
            if (MediaClass == IxvonoMediaClass.HQL)
            {
                return "PD";
            }
            return "SD";
        }

        /// <summary>
        /// Cut-paper information is queried only from DS820DX; other models return an empty string
        /// without device I/O.
        /// </summary>
        public string GetCutPaper()
        {
            if (IsDS820DX)
            {
                return ixvonoApi.GetCutPaper(Port);
            }
            return string.Empty;
        }

        /// <summary>
        /// Candidate model names for print-speed lookups in order of preference; a DS80DUP_DEF, for
        /// example, yields ds80d, ds80, ds820d, ds820 and then the empty string. The sequence is
        /// lazy, so FirmwareVersion and ReadableDeviceName are read when it is enumerated, not when
        /// the method is called.
        /// </summary>
        public IEnumerable<string> GetIXVONOPrintSpeedReadableDeviceNames()
        {
            switch (DeviceID)
            {
                case IxvonoDeviceIDs.CX:
                    yield return "ds40";
                    yield return "ds620";
                    break;
                case IxvonoDeviceIDs.CXW:
                    yield return "ds80";
                    yield return "ds820";
                    break;
                case IxvonoDeviceIDs.DS80DUP_DEF:
                    yield return "ds80d";
                    yield return "ds80";
                    yield return "ds820d";
                    yield return "ds820";
                    break;
                case IxvonoDeviceIDs.CY:
                    if (FirmwareVersion >= 2.04m)
                    {
                        yield return "rx1hs";
                    }
                    yield return "rx1";
                    break;
                case IxvonoDeviceIDs.DS620_DEF:
                case IxvonoDeviceIDs.DS621_DEF:
                    yield return "ds620";
                    yield return "ds40";
                    break;
                case IxvonoDeviceIDs.DS820:
                    yield return "ds820";
                    yield return "ds80";
                    break;
                case IxvonoDeviceIDs.DP_DS820DX:
                    yield return "ds820d";
                    yield return "ds820";
                    yield return "ds80d";
                    yield return "ds80";
                    break;
                default:
                    yield return ReadableDeviceName;
                    break;
            }
            // Every sequence ends with an empty string as its last candidate.
            yield return string.Empty;
        }

        /// <summary>
        /// Returns how many images of the requested size fit on one sheet of the installed media.
        /// The rules hard-coded here take priority over the IxvonoHelper rules. The result is 0 when
        /// no rule matches.
        /// </summary>
        public int GetImagesPerPageByMediaSize(IxvonoMediaSize mediaSize)
        {
            // Any requested size gives 1 for the VALNORA_FARGO printer.
            if (DeviceID == IxvonoDeviceIDs.VALNORA_FARGO)
            {
                return 1;
            }
            // Hard-coded DS820 and DS820DX layouts: installed CSP_8x12 fits 3 of CSP_8x4 and 6 of
            // VALNORA_CSP_3_9x4x2_ON_8x4. Combinations not listed fall through to the DS620 checks
            // and then to the helper rules.
            if (IsDS820 || IsDS820DX)
            {
                if (InstalledMediaSize == IxvonoMediaSize.CSP_8x10)
                {
                    if (mediaSize == IxvonoMediaSize.CSP_8x4)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_8x5)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_5x7_ON_8x5)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4)
                    {
                        return 4;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x8x2_ON_8x8)
                    {
                        return 2;
                    }
                }
                if (InstalledMediaSize == IxvonoMediaSize.CSP_8x12)
                {
                    if (mediaSize == IxvonoMediaSize.CSP_8x4)
                    {
                        return 3;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_8x5)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_6x8)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_8x6)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4)
                    {
                        return 3;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4)
                    {
                        return 3;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_5x7_ON_8x5)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4)
                    {
                        return 6;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6)
                    {
                        return 4;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x8x2_ON_8x8)
                    {
                        return 2;
                    }
                }
                if (InstalledMediaSize == IxvonoMediaSize.CSP_A4)
                {
                    if (mediaSize == IxvonoMediaSize.CSP_A5)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_A4x5)
                    {
                        return 2;
                    }
                }
            }
            // DS620 and DS621 split larger sheets in two; installed CSP_6x8 gives 2 for CSP_6x4 or
            // VALNORA_CSP_2x6.
            if (IsDS620)
            {
                if (InstalledMediaSize == IxvonoMediaSize.CSP_5x7 && mediaSize == IxvonoMediaSize.CSP_5x3)
                {
                    return 2;
                }
                if (InstalledMediaSize == IxvonoMediaSize.CSP_6x8)
                {
                    if (mediaSize == IxvonoMediaSize.CSP_5x3)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_6x4)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_2x6)
                    {
                        return 2;
                    }
                }
                if (InstalledMediaSize == IxvonoMediaSize.CSP_6x9)
                {
                    if (mediaSize == IxvonoMediaSize.CSP_6x4)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.VALNORA_CSP_2x6)
                    {
                        return 2;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_6x4P5)
                    {
                        return 2;
                    }
                }
            }
            // Among the helper rules for this installed size and exactly this requested size, the
            // rule with the most images per page wins. Unlike GetRemainingPrintsPerMediaSize, no
            // alternative sizes are tried.
            ICollection<MediaSizePrintRule> mediaSizePrintRules = IxvonoHelper.GetMediaSizePrintRules(this, includeFineMatte: false);
            IOrderedEnumerable<MediaSizePrintRule> orderedEnumerable = from x in mediaSizePrintRules
                                                                                 where x.InstalledMediaSize == this.InstalledMediaSize && x.RequiredMediaSize == mediaSize
                                                                                 orderby x.NumberOfImagesPerPage descending
                                                                                 select x;
            MediaSizePrintRule mediaSizePrintRule = orderedEnumerable.FirstOrDefault();
            if (mediaSizePrintRule == null)
            {
                return 0;
            }
            return mediaSizePrintRule.NumberOfImagesPerPage;
        }

        /// <summary>
        /// For these older models and the non-IXVONO devices, the media class is not queried and RX is
        /// assumed.
        /// </summary>
        public IxvonoMediaClass GetMediaClass()
        {
            if (new IxvonoDeviceIDs[10]
            {
                default(IxvonoDeviceIDs),
                IxvonoDeviceIDs.CV,
                IxvonoDeviceIDs.CW,
                IxvonoDeviceIDs.CX,
                IxvonoDeviceIDs.CXW,
                IxvonoDeviceIDs.CY,
                IxvonoDeviceIDs.CW02,
                IxvonoDeviceIDs.DS80DUP_DEF,
                IxvonoDeviceIDs.TOWER_CONTROLLER,
                IxvonoDeviceIDs.VALNORA_FARGO
            }.Contains(DeviceID))
            {
                return IxvonoMediaClass.RX;
            }
            // Every other model is asked over its port, so this performs device I/O on each call.
            return ixvonoApi.GetMediaClass(Port);
        }

        /// <summary>
        /// Estimates how many prints of the requested size remain on the installed media.
        /// Hard-coded split layouts use a half-sheet count; otherwise helper rules multiply the
        /// remaining sheets by images per sheet, trying alternative sizes when no direct rule
        /// exists. 0 means no rule applies. For Fargo printers RemainingPrints holds the ribbon
        /// percentage, which is returned unchanged.
        /// </summary>
        public int GetRemainingPrintsPerMediaSize(IxvonoMediaSize mediaSize)
        {
            if (IsFargo)
            {
                return RemainingPrints;
            }
            // Sheets are doubled for layouts that cut one sheet in two; when no whole sheet
            // remains but a half sheet is left over, one print is still possible. Example:
            // RemainingPrints 10 gives 20, and 0 with an odd counter H gives 1.
            int halfSheetPrints = RemainingPrints * 2;
            if (halfSheetPrints == 0 && HalfUsedCondition())
            {
                halfSheetPrints = 1;
            }
            // A DS620 or DS621 with 6x8 or 5x7 media cuts each sheet into two 6x4 or 5x3 prints.
            // Counter H is queried here, and its value is not used.
            if (IsDS620 && (mediaSize == IxvonoMediaSize.CSP_6x4 || mediaSize == IxvonoMediaSize.CSP_5x3) && (InstalledMediaSize == IxvonoMediaSize.CSP_6x8 || InstalledMediaSize == IxvonoMediaSize.CSP_5x7))
            {
                ixvonoApi.GetCounterH(Port);
                return halfSheetPrints;
            }
            // On DS820 and DS820DX, 8x6-class sizes double only on 8x12 sheets, 8x5-class sizes
            // double on any sheet, and 8x4-class sizes triple on 8x12 and double on 8x10. Other
            // combinations continue to the helper rules.
            if (IsDS820 || IsDS820DX)
            {
                if (mediaSize == IxvonoMediaSize.CSP_8x6 || mediaSize == IxvonoMediaSize.CSP_6x8 || mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x6x2_ON_8x6)
                {
                    if (InstalledMediaSize == IxvonoMediaSize.CSP_8x12)
                    {
                        return halfSheetPrints;
                    }
                }
                else
                {
                    if (mediaSize == IxvonoMediaSize.CSP_8x5 || mediaSize == IxvonoMediaSize.VALNORA_CSP_5x7_ON_8x5)
                    {
                        return halfSheetPrints;
                    }
                    if (mediaSize == IxvonoMediaSize.CSP_8x4 || mediaSize == IxvonoMediaSize.VALNORA_CSP_4x4_ON_8x4 || mediaSize == IxvonoMediaSize.VALNORA_CSP_6x4_ON_8x4 || mediaSize == IxvonoMediaSize.VALNORA_CSP_3_9x4x2_ON_8x4)
                    {
                        if (InstalledMediaSize == IxvonoMediaSize.CSP_8x12)
                        {
                            // Only whole sheets are tripled, so a leftover half sheet adds nothing
                            // here; 10 sheets of 8x12 give 30 prints of 8x4.
                            return RemainingPrints * 3;
                        }
                        if (InstalledMediaSize == IxvonoMediaSize.CSP_8x10)
                        {
                            return halfSheetPrints;
                        }
                    }
                }
            }
            // From here on half-used sheets are not counted; the result is whole sheets times the
            // best rule's images per page.
            int remainingPrints = RemainingPrints;
            ICollection<MediaSizePrintRule> mediaSizePrintRules = IxvonoHelper.GetMediaSizePrintRules(this, includeFineMatte: false);
            MediaSizePrintRule mediaSizePrintRule = (from x in mediaSizePrintRules
                                                               where x.InstalledMediaSize == this.InstalledMediaSize && x.RequiredMediaSize == mediaSize
                                                               orderby x.NumberOfImagesPerPage descending
                                                               select x).FirstOrDefault();
            if (mediaSizePrintRule == null)
            {
                // Alternative sizes are tried in the order the helper returns them, and the first
                // one with any rule wins, even if a later alternative would fit more per page.
                foreach (IxvonoMediaSize alternativeMediaSize in IxvonoHelper.GetAlternativeMediaSizesFor(mediaSize))
                {
                    mediaSizePrintRule = (from x in mediaSizePrintRules
                                          where x.InstalledMediaSize == this.InstalledMediaSize && x.RequiredMediaSize == alternativeMediaSize
                                          orderby x.NumberOfImagesPerPage descending
                                          select x).FirstOrDefault();
                    if (mediaSizePrintRule != null)
                    {
                        break;
                    }
                }
            }
            if (mediaSizePrintRule == null)
            {
                return 0;
            }
            int numberOfImagesPerPage = mediaSizePrintRule.NumberOfImagesPerPage;
            // Example: 12 sheets and a rule of 2 images per page give 24.
            return remainingPrints * numberOfImagesPerPage;
        }

        /// <summary>
        /// Collects the Name, not the Description, of every non-busy code set in the live status
        /// word, and codes listed twice add both names. Fargo printers return an empty list without
        /// I/O.
        /// </summary>
        public List<string> GetRunningErrorDescriptions()
        {
            List<string> errorNames = new List<string>();
            if (IsFargo)
            {
                return errorNames;
            }
            uint readStatus = ixvonoApi.GetStatus(Port);
            ICollection<IxvonoError> errors = GetErrors(includeStatus: false);
            {
                foreach (IxvonoError item in errors)
                {
                    if (VerifyReadStatus(readStatus, item.Code))
                    {
                        errorNames.Add(item.Name);
                    }
                }
                return errorNames;
            }
        }

        /// <summary>
        /// Special paper is recognised from the upper-cased lot number's prefix, so "mlmm..." and
        /// "MLMM..." both give Metallic. With DomainFeatures.SupportsPaperMediaTypes off, or for
        /// any other prefix or a null lot number, the paper is Normal.
        /// </summary>
        public PaperMediaType GetSupportedPaperMediaType()
        {
            if (DomainFeatures.SupportsPaperMediaTypes)
            {
                string mediaLotNo = (MediaLotNo ?? "").ToUpperInvariant();
                if (mediaLotNo.StartsWith("MLMM"))
                {
                    return PaperMediaType.Metallic;
                }
                if (mediaLotNo.StartsWith("MLPC"))
                {
                    return PaperMediaType.Perfo1;
                }
                if (mediaLotNo.StartsWith("MLPA"))
                {
                    return PaperMediaType.Perfo2;
                }
                if (mediaLotNo.StartsWith("MLPB"))
                {
                    return PaperMediaType.Perfo3;
                }
                if (mediaLotNo.StartsWith("MLSA"))
                {
                    return PaperMediaType.Sticker;
                }
                if (mediaLotNo.StartsWith("MLMA"))
                {
                    return PaperMediaType.SuperMatte;
                }
            }
            return PaperMediaType.Normal;
        }

        /// <summary>
        /// Returns the time that SetUsedOn stored for this serial on any instance, or
        /// DateTime.MinValue when none was stored.
        /// </summary>
        public DateTime GetUsedOn()
        {
            lock (lastUsedPrinters)
            {
                if (lastUsedPrinters.ContainsKey(SerialNumber))
                {
                    return lastUsedPrinters[SerialNumber];
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns true when a sheet was split in half and one half is still available. This is
        /// read from an odd value of counter H, only for newer IXVONO models that are physically
        /// present.
        /// </summary>
        public bool HalfUsedCondition()
        {
            if (IsVirtual)
            {
                return false;
            }
            if (IsFromTowerController)
            {
                return false;
            }
            if (IsFargo)
            {
                return false;
            }
            // Older models never report a half sheet, so counter H is read only for DS620, DS621,
            // DS820, DS820DX, DP-QW410 and any other id not listed here.
            if (new IxvonoDeviceIDs[8]
            {
                IxvonoDeviceIDs.VALNORA_FARGO,
                IxvonoDeviceIDs.TOWER_CONTROLLER,
                IxvonoDeviceIDs.CV,
                IxvonoDeviceIDs.CW,
                IxvonoDeviceIDs.CX,
                IxvonoDeviceIDs.CXW,
                IxvonoDeviceIDs.CY,
                IxvonoDeviceIDs.DS80DUP_DEF
            }.Contains(DeviceID))
            {
                return false;
            }
            // Counter H is read live on each call: an odd value such as 7 means a half sheet is
            // left, and an even value such as 8 means none.
            int counterH = ixvonoApi.GetCounterH(Port);
            return counterH % 2 == 1;
        }

        /// <summary>
        /// Returns true when the live status word shows a non-busy fault other than the four
        /// tolerated ones. DS80DUP_DEF always returns false without reading the device.
        /// </summary>
        public bool HasRetryToPrint(Logger logger)
        {
            if (DeviceID == IxvonoDeviceIDs.DS80DUP_DEF)
            {
                return false;
            }
            // Tolerated codes, matching entries in GetErrors: 65544 paper end and 65552 ribbon end
            // (usuallyGroup | 8 and | 0x10), 131073 cover open and 131104 scrap box error
            // (settingGroup | 1 and | 0x20). A status with only cover open gives false, while a
            // head voltage error (262145) or standstill (65540) gives true.
            int[] retryableCodes = new int[4]
            {
                65544,
                65552,
                131073,
                131104
            };
            uint readStatus = ixvonoApi.GetStatus(Port);
            // The first pass only logs every matching entry, busy states included; both passes use
            // the single status word read above.
            ICollection<IxvonoError> errors = GetErrors(includeStatus: true);
            {
                foreach (IxvonoError item in errors)
                {
                    if (VerifyReadStatus(readStatus, item.Code))
                    {
                        LogParams parameters = LogParams.Add("SerialNumber", SerialNumber).And("Name", item.Description);
                        logger.Info("HasRetryToPrint?", parameters);
                    }
                }
            }
            ICollection<IxvonoError> faults = GetErrors(includeStatus: false);
            {
                foreach (IxvonoError fault in faults)
                {
                    if (VerifyReadStatus(readStatus, fault.Code) && !retryableCodes.Contains(fault.Code))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Decides whether jobs may be sent. Virtual devices take the IsAvailable key from
        /// CspStat.ini (default true) and ignore the cache. Otherwise a snapshot from CacheValues
        /// is returned if present; without one, Fargo printers are judged by their Windows error
        /// text, and others by the live status word and then, for tower units, the tower status
        /// word. Any matching non-busy code makes the printer unavailable and is logged.
        /// </summary>
        public bool IsAvailable()
        {
            Logger logger = LogManager.GetLogger("IsAvailable");
            if (IsVirtual)
            {
                return ReadFromIni("IsAvailable", defaultValue: true);
            }
            // A cached false is logged on every read so that repeated refusals stay visible; a
            // cached true is returned without logging.
            if (isAvailableCachedValue.HasValue)
            {
                if (!isAvailableCachedValue.Value)
                {
                    logger.Info("isAvailableCachedValue", LogParams.Add("SerialNumber", SerialNumber).And("Value", isAvailableCachedValue.Value));
                }
                return isAvailableCachedValue.Value;
            }
            // Available when no error text is set or it is exactly "IDLE"; "OFFLINE" from
            // RefreshFargo or any reported error text makes it unavailable.
            if (DeviceID == IxvonoDeviceIDs.VALNORA_FARGO)
            {
                if (StringUtils.IsNullOrEmpty(WindowsInstalledPrinterError) || WindowsInstalledPrinterError == "IDLE")
                {
                    return true;
                }
                logger.Info("Fargo", LogParams.Add("Error", WindowsInstalledPrinterError));
                return false;
            }
            uint readStatus = ixvonoApi.GetStatus(Port);
            foreach (IxvonoError error2 in GetErrors(includeStatus: false))
            {
                if (VerifyReadStatus(readStatus, error2.Code))
                {
                    logger.Info("GetErrors", LogParams.Add("Code", error2.Code).And("Description", error2.Description).And("SerialNumber", SerialNumber));
                    return false;
                }
            }
            // Tower units are checked a second time, against the tower status word and without the
            // sensor-on status entry.
            if (IsFromTowerController)
            {
                uint miniLabTowerStatus = ixvonoApi.GetMiniLabTowerStatus(Port);
                {
                    foreach (IxvonoError towerError in GetTowerErrors(includeStatus: false))
                    {
                        if (VerifyReadStatus(miniLabTowerStatus, towerError.Code))
                        {
                            logger.Info("GetTowerErrors", LogParams.Add("Code", towerError.Code).And("Description", towerError.Description).And("SerialNumber", SerialNumber));
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when the status word carries 65538 (usuallyGroup | 2, the STATUS_USUALLY_PRINTING
        /// code) or 65792 (the 65536 group bit with 0x100). Each VerifyStatus call reads the status
        /// word again, so the two checks may see different words.
        /// </summary>
        public bool IsPrinting()
        {
            if (!VerifyStatus(65538))
            {
                return VerifyStatus(65792);
            }
            return true;
        }

        /// <summary>
        /// Membership test against the helper's list of sizes this printer supports for its
        /// installed media.
        /// </summary>
        public bool IsSupportedMediaSize(IxvonoMediaSize mediaSize)
        {
            return IxvonoHelper.GetSupportedMediaSizes(this, InstalledMediaSize).Contains(mediaSize);
        }

        /// <summary>
        /// Checks that the port still holds the same device by re-reading its serial and comparing
        /// case-insensitively. An empty reply yields false unless the stored serial is also empty.
        /// Virtual and Fargo printers always pass.
        /// </summary>
        public bool IsYetValid()
        {
            if (IsVirtual)
            {
                return true;
            }
            if (DeviceID == IxvonoDeviceIDs.VALNORA_FARGO)
            {
                return true;
            }
            return SerialNumber.Equals(GetSerialNumber(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reloads counters and media data for physical devices. Virtual devices keep their
        /// constructor values, Fargo printers go to RefreshFargo, and tower controllers get
        /// unlimited prints and no media.
        /// </summary>
        public void Refresh()
        {
            // Prints withheld from the media counter: 49 by default, and none for DS620, DS621,
            // DS820, DS820DX, DP-QW410 and CY units with an AC-F-M lot. For example, a counter of
            // 100 becomes RemainingPrints 51, and a counter of 30 becomes -19.
            int reservedPrints = 49;
            if (IsDS620)
            {
                reservedPrints = 0;
            }
            else if (IsDS820)
            {
                reservedPrints = 0;
            }
            else if (IsDS820DX)
            {
                reservedPrints = 0;
            }
            else if (DeviceID == IxvonoDeviceIDs.DP_QW410)
            {
                reservedPrints = 0;
            }
            else if (DeviceID == IxvonoDeviceIDs.CY && (MediaLotNo ?? "").StartsWith("AC-F-M"))
            {
                // The lot number checked here is the one from the previous Refresh, because
                // MediaLotNo is reloaded further down. On the first call from the port constructor
                // it is still null, so the reserve of 49 applies then.
                reservedPrints = 0;
            }
            if (!IsVirtual)
            {
                if (DeviceID == IxvonoDeviceIDs.VALNORA_FARGO)
                {
                    RefreshFargo();
                    return;
                }
                // A tower controller has no media of its own: it gets unlimited prints, a blank
                // media label and IxvonoMediaSize.Null, and no counters are read.
                if (DeviceID == IxvonoDeviceIDs.TOWER_CONTROLLER)
                {
                    RemainingPrints = int.MaxValue;
                    RemainingMedia = " ";
                    InstalledMediaSize = IxvonoMediaSize.Null;
                    return;
                }
                RemainingPrints = GetRemainingPrints() - reservedPrints;
                RemainingMedia = null;
                // The marker is cleared on every refresh and set to "½" only when no whole sheet
                // remains and counter H is odd.
                if (RemainingPrints == 0 && HalfUsedCondition())
                {
                    RemainingMedia = "½";
                }
                // Each of these lines is a separate query to the port.
                MatteCount = ixvonoApi.GetCounterMatte(Port);
                LifeCount = ixvonoApi.GetCounterL(Port);
                CounterP = ixvonoApi.GetCounterP(Port);
                MediaClass = GetMediaClass();
                MediaLotNo = GetMediaLotNo();
                IsAlviVikPrinter = GetIsAlviVikPrinter();
                // In AlviVik-only mode, a printer that fails the serial and lot test is marked
                // unsupported. This method never sets IsSupported back to true, so a later refresh
                // that passes does not restore it.
                if (IxvonoHelper.RequiresOnlyAlviVikPrinters && !IsAlviVikPrinter)
                {
                    IsSupported = false;
                }
            }
        }

        /// <summary>
        /// Stores the time under this printer's serial for every instance to see; a later call for
        /// the same serial overwrites it.
        /// </summary>
        public void SetUsedOn(DateTime value)
        {
            lock (lastUsedPrinters)
            {
                lastUsedPrinters[SerialNumber] = value;
            }
        }

        /// <summary>
        /// Panorama sizes are CSP_8x10 and CSP_8x12 on DS820, and CSP_8x6 and CSP_6x8 on DS620 or
        /// DS621 with firmware 1.31 or later. DS820DX always gets false because SupportsPanorama is
        /// false for it.
        /// </summary>
        public bool SupportsPanoramaForMediaSize(IxvonoMediaSize mediaSize)
        {
            if (!SupportsPanorama)
            {
                return false;
            }
            if (IsDS820)
            {
                return new IxvonoMediaSize[2]
                {
                    IxvonoMediaSize.CSP_8x10,
                    IxvonoMediaSize.CSP_8x12
                }.Contains(mediaSize);
            }
            if (IsDS620)
            {
                return new IxvonoMediaSize[2]
                {
                    IxvonoMediaSize.CSP_8x6,
                    IxvonoMediaSize.CSP_6x8
                }.Contains(mediaSize);
            }
            return false;
        }

        /// <summary>
        /// Short label of port and model, e.g. "PORT3 DS40" for a CX on port 3; models without a
        /// special case use the enum name.
        /// </summary>
        public override string ToString()
        {
            string description = $"PORT{Port} ";
            switch (DeviceID)
            {
                case IxvonoDeviceIDs.CX:
                    description += "DS40";
                    break;
                case IxvonoDeviceIDs.CXW:
                    description += "DS80";
                    break;
                case IxvonoDeviceIDs.DS80DUP_DEF:
                    description += "DP-DS80D";
                    break;
                case IxvonoDeviceIDs.CY:
                    description += "DS-RX1";
                    break;
                default:
                    description += DeviceID;
                    break;
            }
            return description;
        }

        /// <summary>
        /// An AlviVik printer needs a serial starting with CY2K or CB2K, in any case, and a lot
        /// number containing MLEU. The lot number is queried from the device here rather than taken
        /// from MediaLotNo, and the query is skipped when the serial does not match.
        /// </summary>
        private bool GetIsAlviVikPrinter()
        {
            if (!(StringUtils.OrDefault(SerialNumber, "").ToUpperInvariant().StartsWith("CY2K") ||
                  StringUtils.OrDefault(SerialNumber, "").ToUpperInvariant().StartsWith("CB2K")))
            {
                return false;
            }
            return StringUtils.OrDefault(ixvonoApi.GetMediaLotNo(Port), "").ToUpperInvariant().Contains("MLEU");
        }

        private IxvonoMediaSize GetMedia()
        {
            if (DeviceID == IxvonoDeviceIDs.TOWER_CONTROLLER)
            {
                return IxvonoMediaSize.Null;
            }
            return ixvonoApi.GetMedia(Port);
        }

        /// <summary>
        /// Fargo printers and tower controllers get a single space, so StartsWith checks on the lot
        /// number fail without a device query.
        /// </summary>
        private string GetMediaLotNo()
        {
            if (IsFargo)
            {
                return " ";
            }
            if (DeviceID == IxvonoDeviceIDs.TOWER_CONTROLLER)
            {
                return " ";
            }
            return (ixvonoApi.GetMediaLotNo(Port) ?? "").Trim();
        }

        /// <summary>
        /// Raw media counter before Refresh subtracts the reserve; tower controllers report
        /// int.MaxValue.
        /// </summary>
        private int GetRemainingPrints()
        {
            if (DeviceID == IxvonoDeviceIDs.TOWER_CONTROLLER)
            {
                return int.MaxValue;
            }
            return ixvonoApi.GetMediaCounter(Port);
        }

        /// <summary>
        /// Keeps only letters and digits from the reported serial, so "AB-12 34\r" becomes
        /// "AB1234". A null or empty reply, and any Fargo printer, gives an empty string.
        /// IsYetValid compares against this cleaned value.
        /// </summary>
        private string GetSerialNumber()
        {
            if (IsFargo)
            {
                return string.Empty;
            }
            string serialNo = ixvonoApi.GetSerialNo(Port);
            if (string.IsNullOrEmpty(serialNo))
            {
                return string.Empty;
            }
            string serialNumber = string.Empty;
            foreach (char c in serialNo)
            {
                if (char.IsLetterOrDigit(c))
                {
                    serialNumber += c;
                }
            }
            return serialNumber;
        }

        /// <summary>
        /// Tower error table, tested against the tower status word rather than the printer status
        /// word. It uses the same group-bit scheme as GetErrors, with four groups starting at
        /// 65536. The sensor-on entry is added only when includeStatus is true, so IsAvailable does
        /// not treat it as a fault.
        /// </summary>
        private ICollection<IxvonoError> GetTowerErrors(bool includeStatus)
        {
            int shooterGroup = 65536;
            int backPrintGroup = 131072;
            int sorterGroup = 262144;
            int num4 = 524288;
            List<IxvonoError> errors = new List<IxvonoError>();
            errors.Add(new IxvonoError("STATUS_CXM_SHT_PJAM", "Shooter Paper Jam Error", shooterGroup | 1));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_PJAM_B", "Shooter Paper Jam Error B", shooterGroup | 2));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_PJAM_A", "Shooter Paper Jam Error A", shooterGroup | 4));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_PJAM_CORNER", "Shooter Paper Jam Error Corner", shooterGroup | 8));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_COPEN", "Shooter Cover Open Error", shooterGroup | 0x10));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_COPENA", "Shooter Cover A Open Error", shooterGroup | 0x20));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_COPENB", "Shooter Cover B Open Error", shooterGroup | 0x40));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_COPENC", "Shooter Cover C Open Error", shooterGroup | 0x80));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_COPEND", "Shooter Cover D Open Error", shooterGroup | 0x100));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_DOPEN", "Shooter Door Open Error", shooterGroup | 0x200));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_DOPENA", "Shooter Door A Open Error", shooterGroup | 0x400));
            errors.Add(new IxvonoError("STATUS_CXM_SHT_DOPENB", "Shooter Door B Open Error", shooterGroup | 0x800));
            errors.Add(new IxvonoError("STATUS_CXM_BP_PJAM", "Back Print Unit Paper Jam Error", backPrintGroup | 1));
            errors.Add(new IxvonoError("STATUS_CXM_BP_PJAM_A", "Back Print Unit Paper Jam Error A", backPrintGroup | 2));
            errors.Add(new IxvonoError("STATUS_CXM_BP_PJAM_ABC", "Back Print Unit Paper Jam Error A or B or C", backPrintGroup | 4));
            errors.Add(new IxvonoError("STATUS_CXM_BP_DOPEN", "Back Print Unit Door Open Error", backPrintGroup | 8));
            errors.Add(new IxvonoError("STATUS_CXM_BP_DOPENA", "Back Print Unit Door A Open Error", backPrintGroup | 0x10));
            errors.Add(new IxvonoError("STATUS_CXM_BP_DOPENB", "Back Print Unit Door B Open Error", backPrintGroup | 0x20));
            errors.Add(new IxvonoError("STATUS_CXM_BP_DOPENC", "Back Print Unit Door C Open Error", backPrintGroup | 0x40));
            errors.Add(new IxvonoError("STATUS_CXM_BP_DOPEND", "Back Print Unit Door D Open Error", backPrintGroup | 0x80));
            errors.Add(new IxvonoError("STATUS_CXM_BP_WDP", "Back Print Unit Wire Dot Printer Error ", backPrintGroup | 0x100));
            errors.Add(new IxvonoError("STATUS_CXM_BP_DOPENE", "Back Print Unit Door E Open Error", backPrintGroup | 0x200));
            errors.Add(new IxvonoError("STATUS_CXM_SRT_MAXERR", "Sorter Unit Paper Max Position Error", sorterGroup | 2));
            errors.Add(new IxvonoError("STATUS_CXM_SRT_SYSERR", "Sorter Unit System Error", sorterGroup | 4));
            errors.Add(new IxvonoError("STATUS_CXM_SRT_MOTERR", "Sorter Unit Motor Error", sorterGroup | 8));
            errors.Add(new IxvonoError("STATUS_CXM_SRT_TIMEOUT", "Sorter Unit Working Timeout", sorterGroup | 0x10));
            errors.Add(new IxvonoError("STATUS_CXM_KIOSK_MODERR", "KIOSK Mode Error", num4 | 1));
            errors.Add(new IxvonoError("STATUS_CXM_BP_MODERR", "Sorter Mode Error", num4 | 2));
            errors.Add(new IxvonoError("STATUS_CXM_TMP_MAXERR", "STATUS_CXM_TMP_MAXERR", num4 | 4));
            errors.Add(new IxvonoError("STATUS_CXM_TMP_GRPERR", "STATUS_CXM_TMP_GRPERR", num4 | 8));
            if (includeStatus)
            {
                errors.Add(new IxvonoError("STATUS_CXM_SRT_SENSON", "Sorter Unit Paper Max Position Sensor On", sorterGroup | 1));
            }
            return errors;
        }

        /// <summary>
        /// Extracts the version from the second space-separated word of the firmware string, so
        /// "DS-TEST 09.00" gives 9.00. Any failure, such as a string with fewer than two words or a
        /// word without digits, yields 999, which passes every firmware threshold.
        /// </summary>
        private decimal ParseFirmwareVersion(string firmware)
        {
            try
            {
                // Collapses every run of spaces to a single space, longest runs first, so Split('
                // ') yields no empty words; "X   1.5" becomes "X 1.5".
                for (int i = firmware.Length; i >= 2; i--)
                {
                    firmware = firmware.Replace(new string(' ', i), " ");
                }
                string[] tokens = firmware.Split(' ');
                string versionToken = tokens[1];
                string versionDigits = string.Empty;
                foreach (char c in versionToken)
                {
                    // Only digits and dots are kept, so "V2.04a" becomes "2.04". A result with two
                    // dots fails to parse and gives 999.
                    if (char.IsDigit(c) || c == '.')
                    {
                        versionDigits += c;
                    }
                }
                // Parsed with en-US rules so the dot is always the decimal separator, whatever the
                // system culture.
                if (decimal.TryParse(versionDigits, NumberStyles.Any, new CultureInfo("en-US"), out var result))
                {
                    return result;
                }
                return 999m;
            }
            catch
            {
                return 999m;
            }
        }

        /// <summary>
        /// Per-device overrides for virtual printers. Reads the key from the section named after
        /// SerialNumber in CspStat.ini on the desktop and converts it with the type's converter in
        /// invariant culture. The default is converted to a string and passed as the INI fallback,
        /// so a missing key returns defaultValue. Physical devices throw NotSupportedException.
        /// </summary>
        private T ReadFromIni<T>(string property, T defaultValue)
        {
            if (IsVirtual)
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "CspStat.ini");
                IniReader iniReader = new IniReader(path);
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                return (T)converter.ConvertFromInvariantString(iniReader.ReadString(SerialNumber, property, converter.ConvertToInvariantString(defaultValue)));
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads a Windows-installed printer's data from the shared cache, or from the Fargo API on
        /// a cache miss. The printer starts as offline and becomes online only when the reported
        /// ribbon percentage is above 0; it then takes its card count, serial, firmware and error
        /// state from the data. Missing keys or unparsable numbers are caught and logged, leaving
        /// whatever was set before the failure.
        /// </summary>
        private void RefreshFargo()
        {
            try
            {
                Dictionary<string, string> cachedInfo = null;
                // The lookup and the store use separate locks, and the API call runs between them
                // outside any lock. Two refreshes of the same printer may therefore both call the
                // API, and the later store wins.
                lock (cacheOfFargoPrinters)
                {
                    if (!cacheOfFargoPrinters.TryGetValue(WindowsInstalledPrinterName, out cachedInfo))
                    {
                        cachedInfo = null;
                    }
                }
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary["PrinterName"] = WindowsInstalledPrinterName;
                if (cachedInfo == null)
                {
                    cachedInfo = CommonUtils.RunFargoNetAPI("GetData", dictionary);
                    // Empty results are not cached, so a printer that returned no data is asked
                    // again on the next refresh.
                    if (cachedInfo.Count > 0)
                    {
                        lock (cacheOfFargoPrinters)
                        {
                            cacheOfFargoPrinters[WindowsInstalledPrinterName] = cachedInfo;
                        }
                    }
                }
                // The Windows name serves as the serial and the printer is marked offline; these
                // values remain when the data is empty or the ribbon is at 0%.
                SerialNumber = WindowsInstalledPrinterName;
                WindowsInstalledPrinterError = "OFFLINE";
                IsOnline = false;
                if (cachedInfo.Count > 0)
                {
                    // RemainingPrints holds the ribbon percentage: "37" gives 37, and
                    // RemainingMedia becomes "37 %".
                    RemainingPrints = int.Parse(cachedInfo["RibbonPercentRemaining"]);
                    if (RemainingPrints > 0)
                    {
                        IsOnline = true;
                        LifeCount = int.Parse(cachedInfo["CardCount"]);
                        RemainingMedia = cachedInfo["RibbonPercentRemaining"] + " %";
                        SerialNumber = cachedInfo["SerialNumber"];
                        Firmware = cachedInfo["FirmwareVersion"];
                        string printerError = cachedInfo["PrinterError"];
                        // The success code is compared case-insensitively and mapped to "IDLE",
                        // which IsAvailable accepts. Any other error text is kept as is and blocks
                        // availability.
                        if (!string.Equals(printerError, "PrinterErrorSuccess", StringComparison.OrdinalIgnoreCase))
                        {
                            WindowsInstalledPrinterError = printerError;
                        }
                        else
                        {
                            WindowsInstalledPrinterError = "IDLE";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the printer keeps the partially filled state.
                LogManager.GenericLogger.Error(ex);
            }
        }

        /// <summary>
        /// Reads the status word from the port on every call and applies the same all-bits test as
        /// VerifyReadStatus.
        /// </summary>
        private bool VerifyStatus(int status)
        {
            uint readStatus = ixvonoApi.GetStatus(Port);
            return ((long)readStatus & (long)status) == status;
        }

        /// <summary>
        /// One entry of a status table. Code is the bit pattern that must be fully present in a
        /// status word, Name is the identifier listed by GetRunningErrorDescriptions, and
        /// Description is the text Status shows and the availability checks log.
        /// </summary>
        public class IxvonoError
        {
            public IxvonoError(string name, string description, int code)
            {
                Name = name;
                Description = description;
                Code = code;
            }

            /// <summary>
            /// Entries without their own text use the name as description, so Status shows the
            /// identifier, e.g. "UCS_TRAY_OUT".
            /// </summary>
            public IxvonoError(string name, int code)
                : this(name, name, code)
            {
            }

            public int Code { get; private set; }

            public string Description { get; private set; }

            public string Name { get; private set; }
        }
    }
}
