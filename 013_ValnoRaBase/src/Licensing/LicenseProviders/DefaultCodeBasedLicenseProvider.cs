/*
 * Validates a 16-character activation code and derives licensed features from it. Characters 0–7
 * must equal the first eight characters of StringUtils.Hash over the computer code plus the
 * application id. Characters 8–11 are a hex bit field of enabled features. Characters 12–15 must
 * prefix the hash of GetLicensedFeaturesId, which defaults to the first twelve characters.
 * Subclasses supply the code, and RegisterCodeBasedFeature ties features to bits.
 */
using System;
using System.Collections.Generic;

namespace ValnoRa.Base.Licensing.LicenseProviders
{
    public abstract class DefaultCodeBasedLicenseProvider : LicenseProvider
    {
        private readonly IDictionary<int, List<Feature>> codeBasedFeatures =
                    new Dictionary<int, List<DefaultCodeBasedLicenseProvider.Feature>>();

        protected abstract string GetActivationCode();

        public override void EnumerateLicensedFeatures(Action<string, object> a)
        {
            var activationCode = this.GetActivationCode();
            // Hex digits at index 8–11, e.g. "0005" is 5, which enables bits 1 and 3. A code that
            // is too short or not hex throws here, since this method runs no validity check of its
            // own.
            var featureCode = activationCode.Substring(8, 4);
            var featureFlag = Convert.ToInt32(featureCode, 16);

            foreach (var bit in this.codeBasedFeatures.Keys)
            {
                // Bits are numbered from one: bit 1 gives mask 1 and bit 3 gives mask 4, so with
                // flag 5 both are enabled.
                var position = Convert.ToInt32(Math.Pow(2, bit - 1));
                var featureEnabled = (position & featureFlag) == position;
                if (featureEnabled)
                {
                    foreach (var feature in this.codeBasedFeatures[bit])
                    {
                        a(feature.Name, feature.Value);
                    }
                }
            }
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            var activationCode = this.GetActivationCode();

            if (activationCode.Length == 16)
            {
                var stringToHash = computerCode + applicationLicenseId;
                var compCode = StringUtils.Hash(stringToHash).Substring(0, 8);
                if (activationCode.StartsWith(compCode))
                {
                    // The last four characters act as a check on the first twelve, or on whatever
                    // a subclass returns, so changing the feature bits changes the value they must
                    // match.
                    var featuressReadDataCode = this.GetLicensedFeaturesId();
                    var featuressDataCode = activationCode.Substring(12, 4);

                    return StringUtils.Hash(featuressReadDataCode).StartsWith(featuressDataCode);
                }
            }

            return false;
        }

        /// <summary>
        /// Registers a feature that is licensed using the activation code (not the license file).
        /// </summary>
        /// <param name="bit">Bit indexed from one that will be checked.</param>
        /// <param name="feature">Feature that is enabled when the bit indexed by <paramref name="bit"/> is activated.</param>
        /// <param name="value">Feature's value.</param>
        public void RegisterCodeBasedFeature(int bit, string feature, object value)
        {
            List<Feature> featureList;
            if (!this.codeBasedFeatures.TryGetValue(bit, out featureList))
            {
                featureList = new List<Feature>();
                this.codeBasedFeatures.Add(bit, featureList);
            }

            // Several features may share a bit; all of them are reported together when it is set.
            featureList.Add(new Feature(feature, value));
        }

        protected virtual string GetLicensedFeaturesId()
        {
            return this.GetActivationCode().Substring(0, 12);
        }

        private class Feature : NameValue<string, object>
        {
            public Feature(string name, object value)
                : base(name, value)
            {
            }
        }
    }
}
