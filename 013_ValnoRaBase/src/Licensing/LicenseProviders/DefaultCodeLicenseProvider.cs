namespace ValnoRa.Base.Licensing.LicenseProviders
{
    /// <summary>
    /// License can be verified using the license file and activation code.
    /// </summary>
    public class DefaultCodeLicenseProvider : DefaultCodeBasedLicenseProvider
    {
        /// <summary>
        /// Fixed at construction. Refresh is not overridden, so the code never changes.
        /// </summary>
        private readonly string activationCode;

        public DefaultCodeLicenseProvider(string activationCode)
        {
            this.activationCode = activationCode;
        }

        protected override string GetActivationCode()
        {
            return this.activationCode;
        }
    }
}
