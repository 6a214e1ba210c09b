using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.Base.Libraries.PortableDeviceLib
{
    /// <summary>
    /// A Windows Portable Device (camera, phone) found by PortableDeviceCollection. Stand-in: the
    /// device API is not there under Mono, so a device shows no content and downloads nothing.
    /// </summary>
    public class PortableDevice
    {
        public PortableDevice(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }

        public string FriendlyName
        {
            get { return DeviceId; }
        }

        public static PortableDevice GetFirstConnected(IEnumerable<PortableDevice> devices)
        {
            return devices.FirstOrDefault();
        }

        public void Connect()
        {
        }

        public int CountFolderChildren(PortableDeviceFolder folder)
        {
            return 0;
        }

        public void Disconnect()
        {
        }

        public void DownloadFile(PortableDeviceFile file, string path)
        {
            throw new NotSupportedException("Portable devices are not available.");
        }

        public PortableDeviceFolder GetRoot()
        {
            return new PortableDeviceFolder(this, "DEVICE", FriendlyName);
        }

        public bool IsUnlocked()
        {
            return false;
        }

        public void LoadFolderChildren(PortableDeviceFolder folder, Action onChildLoad)
        {
        }
    }
}
