// Stand-in for the COM interop of Windows Portable Devices (PortableDeviceApiLib), which Mono does
// not have: the device manager lists no device.
namespace PortableDeviceApiLib
{
    public class PortableDeviceManager
    {
        public void RefreshDeviceList()
        {
        }

        /// <summary>
        /// Fills pPnPDeviceIDs with up to pcPnPDeviceIDs device ids and sets pcPnPDeviceIDs to the
        /// number found: always none here.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            pcPnPDeviceIDs = 0;
        }
    }
}
