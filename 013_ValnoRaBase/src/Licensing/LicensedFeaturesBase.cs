/*
 * Base for typed feature objects: each property's value is looked up by property name through
 * GetFeature, which throws until VerifyActivation has run; the constructor calls Reload at once.
 */
using System.Reflection;

using ValnoRa.Base.ComponentModel;

namespace ValnoRa.Base.Licensing
{
    public abstract class LicensedFeaturesBase : AutoSetPropertiesObject
    {
        private readonly LicenseManager licenseManager;

        public LicensedFeaturesBase(LicenseManager licenseManager)
        {
            this.licenseManager = licenseManager;
            this.Reload();
        }

        protected override object GetProperty(PropertyInfo pi, object defaultValue)
        {
            return this.licenseManager.GetFeature(pi.Name, defaultValue);
        }
    }
}
