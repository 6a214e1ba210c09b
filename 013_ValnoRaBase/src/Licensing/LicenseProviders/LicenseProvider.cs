/*
 * Base for license sources queried by LicenseManager. Subclasses decide validity per application
 * id and computer code and report features through a callback. The expiration date defaults to
 * DateTime.MaxValue, and Refresh does nothing unless overridden.
 */
using System;

using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Licensing.LicenseProviders
{
    public abstract class LicenseProvider
    {
        public LicenseProvider()
        {
            this.Logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
        }

        public abstract void EnumerateLicensedFeatures(Action<string, object> a);

        public abstract bool HasValidLicense(string applicationLicenseId, string computerCode);

        public virtual DateTime ExpirationDate
        {
            get { return DateTime.MaxValue; }
        }

        /// <summary>
        /// Gets or sets the component logger.
        /// </summary>
        /// <value>The component logger.</value>
        protected Logger Logger { get; private set; }

        public virtual void Refresh()
        {
            // Overridable
        }
    }
}
