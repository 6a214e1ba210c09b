using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts;

namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400
{
    /// <summary>
    /// The ASK-400 as the driver sees it: the Windows printers of that model, and their state and
    /// finish read and set on the device port through CsjCx2Sts.dll.
    /// </summary>
    public class FujiASK400Api
    {
        /// <summary>
        /// The installed Windows printers whose driver is an ASK-400, with their port; none where
        /// there is no Windows spooler to ask.
        /// </summary>
        public IEnumerable<Printer> GetValidPrintersData()
        {
            var printers = new List<Printer>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return printers;
            using (var searcher = new ManagementObjectSearcher("SELECT Name, PortName, DriverName FROM Win32_Printer"))
            {
                foreach (ManagementBaseObject printer in searcher.Get())
                {
                    if (((string)printer["DriverName"] ?? "").Replace("-", "").IndexOf("ASK400", StringComparison.OrdinalIgnoreCase) >= 0)
                        printers.Add(new Printer { DeviceID = FujiDeviceIDs.ASK400, Name = (string)printer["Name"], PortName = (string)printer["PortName"] });
                }
            }
            return printers;
        }

        /// <summary>
        /// The papers of the Windows printer, by name and DEVMODE code.
        /// </summary>
        public List<PaperSize> GetPaperSizes(string printerName, string portName)
        {
            var settings = new System.Drawing.Printing.PrinterSettings { PrinterName = printerName };
            return settings.PaperSizes.Cast<System.Drawing.Printing.PaperSize>()
                .Select(x => new PaperSize { Name = x.PaperName, Code = (short)x.RawKind }).ToList();
        }

        public int PortInitialize(string portName)
        {
            return CsjCx2StsNativeMethods.PortInitialize(portName);
        }

        public string GetSerialNo(int port)
        {
            var sb = new StringBuilder(256);
            CsjCx2StsNativeMethods.GetSerialNo(port, sb);
            return sb.ToString();
        }

        public string GetFirmwVersion(int port)
        {
            var sb = new StringBuilder(256);
            CsjCx2StsNativeMethods.GetFirmwVersion(port, sb);
            return sb.ToString();
        }

        public uint GetStatus(int port)
        {
            return (uint)CsjCx2StsNativeMethods.GetStatus(port);
        }

        /// <summary>
        /// "IDLE" and "Printing" for the two working states; an error names its group.
        /// </summary>
        public string GetStatusDescription(uint status)
        {
            if ((status & (uint)PrinterStatus.STATUS_ERROR) != 0)
                return "Communication Error";
            if ((status & (uint)PrinterStatus.GROUP_USUALLY) != 0)
            {
                if ((status & 0x2) != 0)
                    return "Printing";
                if ((status & 0x1) != 0)
                    return "IDLE";
                if ((status & 0x8) != 0)
                    return "Paper End";
                if ((status & 0x10) != 0)
                    return "Ribbon End";
                return "Busy";
            }
            if ((status & (uint)PrinterStatus.GROUP_SETTING) != 0)
                return "Setting Error";
            if ((status & (uint)PrinterStatus.GROUP_HARDWARE) != 0)
                return "Hardware Error";
            return "System Error";
        }

        public FujiMediaSize GetMedia(int port)
        {
            int media = CsjCx2StsNativeMethods.GetMedia(port, new StringBuilder(256));
            return Enum.IsDefined(typeof(FujiMediaSize), media) ? (FujiMediaSize)media : FujiMediaSize.Null;
        }

        public int GetMediaCounter(int port)
        {
            return CsjCx2StsNativeMethods.GetMediaCounter(port);
        }

        public int GetCounterL(int port)
        {
            return CsjCx2StsNativeMethods.GetCounterL(port);
        }

        public int GetCounterH(int port)
        {
            return CsjCx2StsNativeMethods.GetMediaCounterH(port);
        }

        public bool SetOvercoatFinish(int port, FujiOvercoat overcoat)
        {
            return CsjCx2StsNativeMethods.SetOvercoatFinish(port, (OvercoatFinish)overcoat);
        }

        public bool SetCutterMode(int port, FujiCutter cutter)
        {
            return CsjCx2StsNativeMethods.SetCutterMode(port, (CutterMode)cutter);
        }

        /// <summary>
        /// The roll as the formats name it: "15x20" for the 6-inch rolls, "13x18" for the 5-inch.
        /// </summary>
        public string GetReadableInstalledMediaSize(FujiMediaSize media)
        {
            switch (media)
            {
                case FujiMediaSize.CSP_6x4:
                case FujiMediaSize.CSP_6x8:
                case FujiMediaSize.CSP_6x4x2:
                    return "15x20";
                case FujiMediaSize.CSP_5x3:
                case FujiMediaSize.CSP_5x7:
                    return "13x18";
                default:
                    return media.ToString();
            }
        }
    }
}
