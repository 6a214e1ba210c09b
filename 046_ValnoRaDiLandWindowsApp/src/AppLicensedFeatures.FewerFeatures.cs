/*
 * Exposes the application's licensed features as read-only Boolean flags on top of
 * LicensedFeaturesBase, which receives the license manager through the constructor. Two computed
 * properties classify the license: it is partial when either output-profile flag is set, and full
 * otherwise.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    using ValnoRa.Base.Licensing;
    using System;
    using System.ComponentModel;

    public class AppLicensedFeatures : LicensedFeaturesBase
    {
        #region Constructors

        public AppLicensedFeatures(LicenseManager licenseManager)
            : base(licenseManager)
        { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Each flag carries DefaultValue(false), and as a Boolean auto-property it also starts out
        /// false. Its private setter means code outside this class can only read it.
        /// </summary>
        [DefaultValue(false)]
        public Boolean CreateOrEditDiLandStudioOrders
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean CreativeDesign
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean Demo
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean DigitalSignage
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean IxvonoOutputProfile
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean Events
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean GarlaRaDigital
        {
            get;
            private set;
        }
        /// <summary>
        /// Always the opposite of IsPartialLicense, so the two never agree.
        /// </summary>
        public Boolean IsFullLicense
        {
            get
            {
                return !this.IsPartialLicense;
            }
        }
        public Boolean IsPartialLicense
        {
            get
            {
                // Only the two output-profile flags count here. For example,
                // WindowsPrinterOutputProfile true with every other flag false gives a partial
                // license, while every flag except these two set still gives a full one.
                return this.IxvonoOutputProfile || this.WindowsPrinterOutputProfile;
            }
        }
        [DefaultValue(false)]
        public Boolean QuickBook
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean RikordaFull
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean SocialNetworks
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean SupportsEpsonAndFujiPrinters
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean SupportsEpsonSLD3000
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean SupportsLanrenexMaticEnhance
        {
            get;
            private set;
        }
        [DefaultValue(false)]
        public Boolean WindowsPrinterOutputProfile
        {
            get;
            private set;
        }

        #endregion Properties
    }
}
