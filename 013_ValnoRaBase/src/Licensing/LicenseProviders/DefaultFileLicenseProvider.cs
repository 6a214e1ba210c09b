/*
 * Supplies licensing data from a properties file on top of the code-based provider. Refresh loads
 * the file into props. Feature enumeration, the activation code and the features id all read that
 * loaded state, and each extends the base result.
 */
namespace ValnoRa.Base.Licensing.LicenseProviders
{
    using ValnoRa.Base.Configuration;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class DefaultFileLicenseProvider : DefaultCodeBasedLicenseProvider
    {
        private readonly string path;

        private Props props;

        public DefaultFileLicenseProvider(string path)
        {
            // Path must be set before Refresh runs, because Refresh reads it to load props.
            this.path = path;
            this.Refresh();
        }

        public override void EnumerateLicensedFeatures(Action<string, object> a)
        {
            base.EnumerateLicensedFeatures(a);
            foreach (KeyValuePair<string, string> pair in this.props.GetProperties("Features"))
            {
                a(pair.Key, pair.Value);
            }
        }

        protected override string GetActivationCode()
        {
            return this.props.GetProperty<string>("ActivationCode", string.Empty);
        }

        protected override string GetLicensedFeaturesId()
        {
            List<string> values = new List<string>();
            // Only the values count, not the keys, and null values are skipped. Sorting makes the
            // id independent of file order: values B then A give AB, with no separator.
            foreach (KeyValuePair<string, string> pair in this.props.GetProperties("Features"))
            {
                if (pair.Value != null)
                {
                    values.Add(pair.Value.ToString());
                }
            }
            values.Sort();
            StringBuilder builder = new StringBuilder();
            foreach (string str in values)
            {
                builder.Append(str);
            }
            return (base.GetLicensedFeaturesId() + builder.ToString());
        }

        public override void Refresh()
        {
            base.Refresh();
            if (File.Exists(this.path))
            {
                this.props = new Props(this.path);
            }
            else
            {
                // A missing file gives empty props, so later lookups fall back to their defaults,
                // such as an empty activation code.
                this.props = new Props();
            }
        }
    }
}
