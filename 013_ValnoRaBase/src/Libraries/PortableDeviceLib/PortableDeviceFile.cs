/*
 * Represents a file on a portable device; DownloadTo hands this file and the target path to the
 * owning device, and DateModified stays DateTime.MinValue until set.
 */
using System;

namespace ValnoRa.Base.Libraries.PortableDeviceLib
{
    public class PortableDeviceFile : PortableDeviceObject
    {
        public PortableDeviceFile(PortableDevice portableDevice, string id, string name) : base(portableDevice, id, name)
        {
            DateModified = DateTime.MinValue;
        }
        
        public DateTime DateModified { get; set; }

        public void DownloadTo(string path)
        {
            this.PortableDevice.DownloadFile(this, path);
        }
    }
}
