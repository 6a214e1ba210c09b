using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Connection options an installer leaves beside the repository; the program only reads them.
    /// </summary>
    public class ReadOnlyConnectionSettings : PropsSettingsBase
    {
        private readonly string path;

        public ReadOnlyConnectionSettings(string path)
        {
            this.path = path;
            Reload();
        }

        [DefaultValue(false)]
        public bool SupportsAutoImportData { get; set; }

        public override Props GetProps()
        {
            return new Props(path);
        }
    }
}
