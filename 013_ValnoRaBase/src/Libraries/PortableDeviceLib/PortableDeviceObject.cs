/*
 * Base for files and folders on a portable device: holds the owning device plus the object's id
 * and name, all fixed at construction, and ToString shows the name.
 */
namespace ValnoRa.Base.Libraries.PortableDeviceLib
{
    public abstract class PortableDeviceObject
    {
        protected PortableDeviceObject(PortableDevice portableDevice, string id, string name)
        {
            this.PortableDevice = portableDevice;
            this.Id = id;
            this.Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public PortableDevice PortableDevice { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
