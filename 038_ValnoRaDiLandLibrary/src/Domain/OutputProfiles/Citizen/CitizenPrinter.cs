using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    /// <summary>
    /// One Citizen printer found through CsjCx2Sts.dll, or a virtual one from VirtualCitizen.ini.
    /// </summary>
    public class CitizenPrinter
    {
        public static List<CitizenDeviceIDs> UseOnlyTheseDevices = new List<CitizenDeviceIDs>();

        private readonly CitizenApi citizenApi = new CitizenApi();

        private bool? isAvailableCachedValue;

        /// <summary>
        /// A printer on a physical port; the hardware is queried at once.
        /// </summary>
        public CitizenPrinter(int port, int portNumber, int deviceId)
        {
            IsOnline = true;
            IsSupported = true;
            Port = port;
            PortNumber = portNumber;
            DeviceID = (CitizenDeviceIDs)deviceId;
            InstalledMediaSize = citizenApi.GetMedia(port);
            SerialNumber = new string((citizenApi.GetSerialNo(port) ?? "").Where(char.IsLetterOrDigit).ToArray());
            FirmwareVersion = ParseFirmwareVersion(citizenApi.GetFirmwVersion(port));
            Refresh();
        }

        /// <summary>
        /// A virtual printer: no hardware access, always available.
        /// </summary>
        public CitizenPrinter(int port, CitizenDeviceIDs deviceId, CitizenMediaSize installedMediaSize, string serialNumber, int remainingPrints)
        {
            IsOnline = true;
            IsSupported = true;
            IsVirtual = true;
            Port = port;
            DeviceID = deviceId;
            InstalledMediaSize = installedMediaSize;
            SerialNumber = serialNumber;
            RemainingPrints = remainingPrints;
            FirmwareVersion = 999m;
            LifeCount = 100;
        }

        public CitizenDeviceIDs DeviceID { get; private set; }

        public decimal FirmwareVersion { get; private set; }

        public bool HasRemainingPrints => RemainingPrints > 0 || HalfUsedCondition();

        public CitizenMediaSize InstalledMediaSize { get; private set; }

        public bool IsDS620 => DeviceID == CitizenDeviceIDs.DS620_DEF;

        public bool IsDS820 => DeviceID == CitizenDeviceIDs.DS820;

        public bool IsOnline { get; private set; }

        public bool IsSupported { get; set; }

        public bool IsVirtual { get; private set; }

        public int LifeCount { get; private set; }

        public int MatteCount { get; private set; }

        public CitizenMediaClass MediaClass { get; set; }

        public int Port { get; private set; }

        public int PortNumber { get; private set; }

        public CitizenPrinterType PrinterType => CitizenPrinterType.SingleSide;

        /// <summary>
        /// -1 when the installed size is not in the list.
        /// </summary>
        public int PriorityInstalledMediaSizeKey => new List<CitizenMediaSize>
        {
            CitizenMediaSize.CSP_4x6, CitizenMediaSize.CSP_4x8, CitizenMediaSize.CSP_5x3, CitizenMediaSize.CSP_5x7,
            CitizenMediaSize.CSP_6x4, CitizenMediaSize.CSP_6x8, CitizenMediaSize.CSP_6x9, CitizenMediaSize.CSP_4P5x6,
            CitizenMediaSize.CSP_4P5x8, CitizenMediaSize.CSP_8x10, CitizenMediaSize.CSP_8x12
        }.IndexOf(InstalledMediaSize);

        public int PriorityKey => new List<CitizenDeviceIDs>
        {
            CitizenDeviceIDs.CY, CitizenDeviceIDs.DS620_DEF, CitizenDeviceIDs.DS820, CitizenDeviceIDs.DP_QW410
        }.IndexOf(DeviceID);

        public string ReadableDeviceName
        {
            get
            {
                switch (DeviceID)
                {
                    case CitizenDeviceIDs.CY:
                        return "CY";
                    case CitizenDeviceIDs.DS620_DEF:
                        return "DS620";
                    case CitizenDeviceIDs.DS820:
                        return "DS820";
                    case CitizenDeviceIDs.DP_QW410:
                        return "DP-QW410";
                    default:
                        return DeviceID.ToString();
                }
            }
        }

        public string ReadableInstalledMediaSize
        {
            get
            {
                switch (InstalledMediaSize)
                {
                    case CitizenMediaSize.CSP_5x3:
                        return "9x13";
                    case CitizenMediaSize.CSP_6x4:
                    case CitizenMediaSize.CSP_4x6:
                        return "10x15";
                    case CitizenMediaSize.CSP_8x4:
                        return "10x20";
                    case CitizenMediaSize.CSP_5x7:
                        return "13x18";
                    case CitizenMediaSize.CSP_6x8:
                    case CitizenMediaSize.CSP_8x6:
                        return "15x20";
                    case CitizenMediaSize.CSP_6x9:
                        return "15x23";
                    case CitizenMediaSize.CSP_8x10:
                        return "20x25";
                    case CitizenMediaSize.CSP_8x12:
                        return "20x30";
                    case CitizenMediaSize.VALNORA_UNKNOWN:
                        return "UNKNOWN";
                    default:
                        return InstalledMediaSize.ToString();
                }
            }
        }

        /// <summary>
        /// The Citizen printers report no lot number for their media.
        /// </summary>
        public string MediaLotNo => string.Empty;

        public string ReadableFirmwareVersion => FirmwareVersion.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);

        public string RemainingMedia { get; private set; }

        public int RemainingPrints { get; private set; }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// The first matching status description, else the profile's recorded error, else "IDLE".
        /// </summary>
        public string Status
        {
            get
            {
                if (!IsVirtual)
                {
                    uint readStatus = citizenApi.GetStatus(Port);
                    foreach (var error in GetErrors(true))
                    {
                        if (VerifyReadStatus(readStatus, error.Value))
                            return error.Key;
                    }
                }
                return CitizenOutputProfile.GetPrinterError(SerialNumber) ?? "IDLE";
            }
        }

        public bool SupportsFineMatte => IsDS820 || IsDS620;

        public bool SupportsLuster => SupportsPanorama;

        public bool SupportsPanorama => IsDS820 || (IsDS620 && FirmwareVersion >= 1.31m);

        public bool SupportsPrintSpeed => DeviceID == CitizenDeviceIDs.DP_QW410 || IsDS820;

        public static bool VerifyReadStatus(uint readStatus, int status)
        {
            return ((long)readStatus & (long)status) == status;
        }

        /// <summary>
        /// IsAvailable is asked once and kept, so printers read from the cache answer with it.
        /// </summary>
        public void CacheValues()
        {
            isAvailableCachedValue = null;
            isAvailableCachedValue = IsAvailable();
        }

        public Size GetChannelSize(CitizenMediaSize mediaSize)
        {
            if (mediaSize == CitizenMediaSize.VALNORA_CSP_2x6)
                return GetChannelSize(CitizenMediaSize.CSP_6x4);
            if (DeviceID == CitizenDeviceIDs.DP_QW410)
            {
                switch (mediaSize)
                {
                    case CitizenMediaSize.VALNORA_CSP_2x4:
                    case CitizenMediaSize.VALNORA_CSP_2x4P5:
                        return InstalledMediaSize == mediaSize ? Size.Empty : GetChannelSize(InstalledMediaSize);
                    case CitizenMediaSize.CSP_5x3:
                        return new Size(92.1, 131.1);
                    case CitizenMediaSize.CSP_6x4:
                    case CitizenMediaSize.CSP_4x6:
                        return new Size(105.0, 156.1);
                    case CitizenMediaSize.CSP_4x4:
                        return new Size(105.0, 105.0);
                    case CitizenMediaSize.CSP_4P5x4P5:
                        return new Size(117.3, 117.3);
                    case CitizenMediaSize.CSP_6x4P5:
                    case CitizenMediaSize.CSP_4P5x6:
                        return new Size(117.3, 156.1);
                    case CitizenMediaSize.CSP_4P5x8:
                        return new Size(117.3, 207.3);
                    case CitizenMediaSize.CSP_8x4:
                        return new Size(104.6, 207.3);
                }
            }
            else if (IsDS820)
            {
                switch (mediaSize)
                {
                    case CitizenMediaSize.CSP_6x4:
                    case CitizenMediaSize.CSP_5x7:
                        return new Size(181.0, 131.1);
                    case CitizenMediaSize.CSP_8x4:
                        return new Size(207.3, 104.6);
                    case CitizenMediaSize.CSP_8x5:
                        return new Size(207.3, 130.0);
                    case CitizenMediaSize.CSP_6x8:
                    case CitizenMediaSize.CSP_8x6:
                        return new Size(207.3, 155.4);
                    case CitizenMediaSize.CSP_8x8:
                        return new Size(207.3, 206.2);
                    case CitizenMediaSize.CSP_8x10:
                        return new Size(207.3, 257.0);
                    case CitizenMediaSize.CSP_8x12:
                        return new Size(207.3, 307.8);
                    case CitizenMediaSize.CSP_A4:
                        return new Size(214.0, 300.0);
                }
            }
            else
            {
                switch (mediaSize)
                {
                    case CitizenMediaSize.CSP_5x3:
                    case CitizenMediaSize.CSP_L_REWIND:
                        return new Size(131.1, 92.1);
                    case CitizenMediaSize.CSP_6x4:
                    case CitizenMediaSize.CSP_PC_REWIND:
                        return new Size(156.1, 105.0);
                    case CitizenMediaSize.CSP_6x4P5:
                    case CitizenMediaSize.CSP_6x4P5x2:
                    case CitizenMediaSize.CSP_6x4P5_REWIND:
                        return new Size(156.1, 117.3);
                    case CitizenMediaSize.CSP_5x5:
                        return new Size(131.1, 130.4);
                    case CitizenMediaSize.CSP_5x7:
                        return new Size(131.1, 181.0);
                    case CitizenMediaSize.CSP_6x6:
                        return new Size(156.1, 155.4);
                    case CitizenMediaSize.CSP_6x8:
                        return new Size(156.3, 206.5);
                    case CitizenMediaSize.CSP_6x9:
                        return new Size(156.1, 232.0);
                }
            }
            return Size.Empty;
        }

        /// <summary>
        /// The rule with the most images per page wins; 0 when no rule fits the installed roll.
        /// </summary>
        public int GetImagesPerPageByMediaSize(CitizenMediaSize mediaSize)
        {
            var rule = CitizenHelper.GetMediaSizePrintRules(this)
                .Where(x => x.InstalledMediaSize == InstalledMediaSize && x.RequiredMediaSize == mediaSize)
                .OrderByDescending(x => x.NumberOfImagesPerPage).FirstOrDefault();
            return rule == null ? 0 : rule.NumberOfImagesPerPage;
        }

        /// <summary>
        /// The remaining sheets times the prints each sheet gives of that size.
        /// </summary>
        public int GetRemainingPrintsPerMediaSize(CitizenMediaSize mediaSize)
        {
            return RemainingPrints * GetImagesPerPageByMediaSize(mediaSize);
        }

        public PaperMediaType GetSupportedPaperMediaType()
        {
            return PaperMediaType.Normal;
        }

        /// <summary>
        /// A sheet cut in half with one half left: an odd counter H on a DS620/DS820/QW410.
        /// </summary>
        public bool HalfUsedCondition()
        {
            if (IsVirtual || DeviceID == CitizenDeviceIDs.CY)
                return false;
            return citizenApi.GetMediaCounterH(Port) % 2 == 1;
        }

        /// <summary>
        /// False while any fault (not a plain activity state) is set in the status.
        /// </summary>
        public bool IsAvailable()
        {
            if (IsVirtual)
                return true;
            if (isAvailableCachedValue.HasValue)
                return isAvailableCachedValue.Value;
            uint readStatus = citizenApi.GetStatus(Port);
            return !GetErrors(false).Any(x => VerifyReadStatus(readStatus, x.Value));
        }

        public bool IsPrinting()
        {
            return !IsVirtual && VerifyReadStatus(citizenApi.GetStatus(Port), CitizenConsts.STATUS_USUALLY_PRINTING);
        }

        public bool IsSupportedMediaSize(CitizenMediaSize mediaSize)
        {
            return CitizenHelper.GetSupportedMediaSizes(this, InstalledMediaSize).Contains(mediaSize);
        }

        /// <summary>
        /// The same printer is still on this port when its serial number reads the same.
        /// </summary>
        public bool IsYetValid()
        {
            if (IsVirtual)
                return true;
            string serialNumber = new string((citizenApi.GetSerialNo(Port) ?? "").Where(char.IsLetterOrDigit).ToArray());
            return SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reloads the counters. The CY keeps 49 prints in reserve, the others report a usable count.
        /// </summary>
        public void Refresh()
        {
            if (IsVirtual)
                return;
            RemainingPrints = citizenApi.GetMediaCounter(Port) - (DeviceID == CitizenDeviceIDs.CY ? 49 : 0);
            RemainingMedia = RemainingPrints == 0 && HalfUsedCondition() ? "½" : null;
            MatteCount = citizenApi.GetCounterMatte(Port);
            LifeCount = citizenApi.GetCounterL(Port);
        }

        public bool SupportsPanoramaForMediaSize(CitizenMediaSize mediaSize)
        {
            if (!SupportsPanorama)
                return false;
            if (IsDS820)
                return mediaSize == CitizenMediaSize.CSP_8x10 || mediaSize == CitizenMediaSize.CSP_8x12;
            return mediaSize == CitizenMediaSize.CSP_8x6 || mediaSize == CitizenMediaSize.CSP_6x8;
        }

        public string LongReadableDeviceName => ToString();

        public override string ToString()
        {
            return string.Format("{0} ({1}) / {2}", ReadableDeviceName, ReadableInstalledMediaSize, SerialNumber);
        }

        /// <summary>
        /// Status descriptions and their codes, in the order they are matched; the activity states
        /// only with includeStatus.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, int>> GetErrors(bool includeStatus)
        {
            var list = new Dictionary<string, int>
            {
                { "Cover Open", CitizenConsts.STATUS_SETTING_COVER_OPEN },
                { "Paper Jam", CitizenConsts.STATUS_SETTING_PAPER_JAM },
                { "Ribbon Error", CitizenConsts.STATUS_SETTING_RIBBON_ERR },
                { "Paper Definition Error", CitizenConsts.STATUS_SETTING_PAPER_ERR },
                { "Data Error", CitizenConsts.STATUS_SETTING_DATA_ERR },
                { "Scrap Box Error", CitizenConsts.STATUS_SETTING_SCRAPBOX_ERR },
                { "Hardware Error", CitizenConsts.GROUP_HARDWARE },
                { "System Error", CitizenConsts.STATUS_SYSTEM_ERR01 },
                { "Paper End", CitizenConsts.STATUS_USUALLY_PAPER_END },
                { "Ribbon End", CitizenConsts.STATUS_USUALLY_RIBBON_END },
            };
            if (includeStatus)
            {
                list.Add("Printing", CitizenConsts.STATUS_USUALLY_PRINTING);
                list.Add("Head Cooling Down", CitizenConsts.STATUS_USUALLY_COOLING);
                list.Add("Main Motor Cooling Down", CitizenConsts.STATUS_USUALLY_MOTCOOLING);
            }
            return list;
        }

        /// <summary>
        /// The second word of the firmware string, e.g. "CY 1.31" gives 1.31; 999 when it does not
        /// parse, which enables every firmware-gated feature.
        /// </summary>
        private static decimal ParseFirmwareVersion(string firmware)
        {
            string[] words = (firmware ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal result;
            if (words.Length > 1 && decimal.TryParse(new string(words[1].Where(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
                return result;
            return 999m;
        }
    }
}
