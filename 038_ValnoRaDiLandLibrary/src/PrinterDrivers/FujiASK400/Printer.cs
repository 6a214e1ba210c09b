/*
 * A value type holding one Fuji printer's ID, media, name, port and paper sizes, with a shared
 * PaperSizes list across copies.
 */
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400
{
    public struct Printer
    {
        public FujiDeviceIDs DeviceID { get; set; }
        public FujiMediaSize Media { get; set; }
        public string Name { get; set; }
        public List<PaperSize> PaperSizes { get; set; }
        public string PortName { get; set; }
        public int PortNumber { get; set; }
    }
}
