/*
 * Mirrors the WIA device type enumeration; the explicit values must match the COM type.
 */
using System;
using System.Runtime.InteropServices;

namespace WIA
{
    [
    TypeIdentifier("94a0e92d-43c0-494e-ac29-fd45948a5221", "WIA.WiaDeviceType"),
    Guid("E1FCB780-C848-4076-9637-7609156F47A2")]
    public enum WiaDeviceType
    {
        CameraDeviceType = 2,
        ScannerDeviceType = 1,
        UnspecifiedDeviceType = 0,
        VideoDeviceType = 3
    }
}
