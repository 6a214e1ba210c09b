/*
 * Decides whether the application is licensed on this machine and which features it unlocks.
 * Computer codes come from pairing every computer-code generator with every machine-id generator.
 * Each license provider is then asked, code by code, whether it holds a valid license for the
 * application id. VerifyActivation must run before GetFeature, which otherwise throws, and it
 * refills the feature table from every provider that accepts a code. Providers are added by
 * callers through LicenseProviders.
 */
using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base.Licensing.ComputerCodeGenerators;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.Licensing.MachineIdGenerators;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Licensing
{
    public sealed class LicenseManager
    {
        private readonly string applicationLicenseId;
        private bool activationVerified;
        /// <summary>
        /// Defaults are added in the constructor and callers may add more; later additions are
        /// tried first because GetValidComputerCodes walks the collections in reverse.
        /// </summary>
        private readonly ICollection<ComputerCodeGenerator> computerCodeGenerators = new List<ComputerCodeGenerator>();
        /// <summary>
        /// Filled only by VerifyActivation; the first provider to report a feature wins, and later
        /// duplicates are ignored.
        /// </summary>
        private readonly IDictionary<string, object> features = new Dictionary<string, object>();
        private readonly ICollection<LicenseProvider> licenseProviders = new List<LicenseProvider>();
        private readonly ICollection<MachineIdGenerator> machineIdGenerators = new List<MachineIdGenerator>();

        public LicenseManager(string applicationLicenseId)
        {
            this.applicationLicenseId = applicationLicenseId;
            this.machineIdGenerators.Add(new DefaultMachineIdGenerator());
            this.computerCodeGenerators.Add(new DefaultComputerCodeGenerator());
            this.Logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
        }

        /// <summary>
        /// For a machine id given from outside (the Silverlight client asks its local server for
        /// it) instead of read from this machine.
        /// </summary>
        public LicenseManager(string applicationLicenseId, string machineId)
            : this(applicationLicenseId)
        {
            // Only the given id is used, replacing the default generator added by the chained
            // constructor.
            this.machineIdGenerators.Clear();
            this.machineIdGenerators.Add(new GivenMachineIdGenerator(machineId));
        }

        /// <summary>
        /// Gets the computer code generators.
        /// </summary>
        public ICollection<ComputerCodeGenerator> ComputerCodeGenerators
        {
            get { return this.computerCodeGenerators; }
        }

        public ICollection<LicenseProvider> LicenseProviders
        {
            get { return this.licenseProviders; }
        }

        /// <summary>
        /// Gets or sets the component logger.
        /// </summary>
        public Logger Logger { get; set; }

        /// <summary>
        /// Gets the machine id generators.
        /// </summary>
        public ICollection<MachineIdGenerator> MachineIdGenerators
        {
            get { return this.machineIdGenerators; }
        }

        public string GetActivatedComputerCode()
        {
            var computerCodes = this.GetValidComputerCodes();

            // Providers are tried in registration order and codes in generator order, and the
            // first match wins. With no match, the first code is returned anyway, and First throws
            // when no generator produced any code.
            foreach (var licenseProvider in this.licenseProviders)
            {
                foreach (var computerCode in computerCodes)
                {
                    // Refresh runs before every check, so a provider that overrides it reloads
                    // once per code tried.
                    licenseProvider.Refresh();
                    if (licenseProvider.HasValidLicense(this.applicationLicenseId, computerCode))
                    {
                        return computerCode;
                    }
                }
            }

            return computerCodes.First();
        }

        /// <summary>
        /// Returns the first valid computer code. Note: computer code generated has the same length allways.
        /// </summary>
        /// <returns></returns>
        public string GetComputerCode()
        {
            // First throws InvalidOperationException when no machine-id generator returns a
            // non-empty id.
            return this.GetValidComputerCodes().First();
        }

        public T GetFeature<T>(string feature, T defaultValue)
        {
            this.CheckActivationVerified();

            object result;
            if (this.features.TryGetValue(feature, out result))
            {
                // The stored object is cast directly, so a value of another type throws
                // InvalidCastException; a missing feature returns defaultValue.
                return (T)result;
            }

            return defaultValue;
        }

        public bool VerifyActivation()
        {
            var hasValidLicense = false;
            // The table is cleared first, so features from an earlier verification never survive;
            // activationVerified stays true afterwards even when this returns false.
            this.features.Clear();
            
            var computerCodes = this.GetValidComputerCodes();
            foreach (var licenseProvider in this.licenseProviders)
            {
                foreach (var computerCode in computerCodes)
                {
                    licenseProvider.Refresh();
                    if (licenseProvider.HasValidLicense(this.applicationLicenseId, computerCode))
                    {
                        hasValidLicense = true;
                        licenseProvider.EnumerateLicensedFeatures((feature, value) =>
                        {
                            if (!this.features.ContainsKey(feature))
                            {
                                this.features.Add(feature, value);
                            }
                        });
                        
                        // Stops trying codes for this provider once one matches, but every
                        // provider is still checked, so features from all valid providers are
                        // merged.
                        break;
                    }
                }
            }

            this.activationVerified = true;
            
            return hasValidLicense;
        }

        public bool VerifyLicenseProvider(LicenseProvider p)
        {
            // Checks a single provider, registered or not, without calling Refresh and without
            // touching the feature table.
            return this.GetValidComputerCodes().Any((code) => p.HasValidLicense(this.applicationLicenseId, code));
        }

        private void CheckActivationVerified()
        {
            if (!this.activationVerified)
            {
                throw new System.InvalidOperationException();
            }
        }

        private IEnumerable<string> GetValidComputerCodes()
        {
            // Lazy, so each enumeration regenerates machine ids, and the callers above enumerate
            // it again for every provider. The reversed order puts the most recently added
            // generators first. A machine id that is null or empty contributes no code.
            foreach (var computerCodeGenerator in this.computerCodeGenerators.Reverse())
            {
                foreach (var machineIdGenerator in this.machineIdGenerators.Reverse())
                {
                    var machineId = machineIdGenerator.GenerateMachineId();
                    if (!string.IsNullOrEmpty(machineId))
                    {
                        yield return computerCodeGenerator.GenerateComputerCode(machineId);
                    }
                }
            }
        }
    }
}
