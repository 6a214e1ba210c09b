/*
 * Reads a single activation code from the "ActivationCode" property of a properties file,
 * reloading it on each Refresh; a missing file yields empty properties, so the lookup falls back
 * to its default.
 */
using System.Collections.Generic;
using ValnoRa.Base.Configuration;
using System.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.Licensing
{
    public class LocalFileDiLandLicenseProvider:DiLandLicenseProvider
    {
        private readonly string path;
        private Props props;

        public LocalFileDiLandLicenseProvider(string path)
        {
            this.path = path;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (File.Exists(path))
            {
                props = new Props(path);
            }
            else
            {
                props = new Props();
            }
        }

        protected override ICollection<string> GetActivationCodes()
        {
            // Always offers exactly one candidate to the base validation.
            return new[] { props.GetProperty("ActivationCode", string.Empty) };
        }
    }
}
