using System;

namespace ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts
{
    /// <summary>
    /// The status word GetStatus returns: a group bit with detail bits (see CitizenConsts).
    /// </summary>
    enum PrinterStatus : UInt32
    {
        GROUP_USUALLY = 0x10000,
        GROUP_SETTING = 0x20000,
        GROUP_HARDWARE = 0x40000,
        GROUP_SYSTEM = 0x80000,
        STATUS_ERROR = 0x80000000
    }
}
