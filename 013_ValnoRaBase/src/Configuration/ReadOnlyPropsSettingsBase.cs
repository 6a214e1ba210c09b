/*
 * Holds settings bytes read once from a file or a stream and builds a new Props from them on each
 * GetProps call. A missing file leaves no bytes, and an empty Props is built instead.
 */
using System.IO;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Configuration
{
    public abstract class ReadOnlyPropsSettingsBase : PropsSettingsBase
    {
        private readonly byte[] bytes;

        public ReadOnlyPropsSettingsBase(string path)
        {
            if (File.Exists(path))
            {
                this.bytes = File.ReadAllBytes(path); 
            }

            this.Reload();
        }

        public ReadOnlyPropsSettingsBase(Stream stream)
        {
            // The stream must be seekable, since its Length sizes the buffer and reading starts at
            // position zero.
            this.bytes = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(this.bytes, 0, this.bytes.Length);

            this.Reload();
        }

        public override Props GetProps()
        {
            if (this.bytes != null)
            {
                return new Props(bytes);
            }

            return new Props();
        }
    }
}
