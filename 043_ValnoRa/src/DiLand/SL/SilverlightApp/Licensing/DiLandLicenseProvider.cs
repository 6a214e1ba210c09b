/*
 * Checks 24-character activation codes against a computer code and an application license id,
 * remembers the first code that passes, and derives an expiry date and a set of enabled features
 * from it. Subclasses supply the candidate codes through GetActivationCodes. HasValidLicense must
 * succeed before EnumerateLicensedFeatures is called, because that method reads the code
 * HasValidLicense stored. Features are registered under a bit number and reported when that bit is
 * set in the stored code. A comma-separated file class loads and saves codes, and one provider
 * subclass reads its candidates from such a file on each Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Licensing.LicenseProviders;
using System.IO;

namespace ValnoRa.DiLand.SL.SilverlightApp.Licensing
{
    public abstract class DiLandLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Maps a 1-based bit number to the features it enables; several features may share one
        /// bit.
        /// </summary>
        private readonly IDictionary<int, List<Feature>> codeBasedFeatures = new Dictionary<int, List<Feature>>();
        /// <summary>
        /// Set only when HasValidLicense accepts a code, and null until then.
        /// </summary>
        private string validActivationCode;

        protected DiLandLicenseProvider()
        {
        }

        protected abstract ICollection<string> GetActivationCodes();

        public override DateTime ExpirationDate
        {
            get
            {
                // With no accepted code yet, the license is treated as never expiring.
                return validActivationCode != null ? GetExpirationDateByActivationCode(validActivationCode) : DateTime.MaxValue;
            }
        }

        public override void EnumerateLicensedFeatures(Action<string, object> a)
        {
            string activationCode = validActivationCode;
            // Characters 12 to 16 of the accepted code are read as one decimal number whose binary
            // bits select features; for example "00005" gives 5, binary 101, which enables bits 1
            // and 3.
            string sin = activationCode.Substring(12, 5);
            int bits = Convert.ToInt32(sin);

            foreach (int bit in codeBasedFeatures.Keys)
            {
                // Bit 1 gives mask 1 and bit 3 gives mask 4; with bits = 5, 4 & 5 equals 4, so bit
                // 3's features are reported.
                int mask = Convert.ToInt32(Math.Pow(2, bit - 1));
                bool exists = (mask & bits) == mask;
                if (exists)
                {
                    foreach (var f in codeBasedFeatures[bit])
                        a(f.Name, f.Value);
                }
            }
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            foreach (string activationCode in GetActivationCodes())
            {
                // The first valid candidate wins, and the codes after it are not checked.
                if (IsValidActivationCode(activationCode, applicationLicenseId, computerCode))
                {
                    validActivationCode = activationCode;
                    return true;
                }
                // Each rejected candidate blocks the calling thread for 100 ms, so three
                // rejections cost about 300 ms.
                System.Threading.Thread.Sleep(100);
            }

            return false;
        }

        /// <summary>
        /// Registering under the same bit again appends to that bit's list, and duplicates are
        /// reported twice.
        /// </summary>
        public void RegisterCodeBasedFeature(int bit, string feature, object value)
        {
            List<Feature> featureInBit;
            if (!codeBasedFeatures.TryGetValue(bit, out featureInBit))
            {
                featureInBit = new List<Feature>();
                codeBasedFeatures.Add(bit, featureInBit);
            }
            featureInBit.Add(new Feature(feature, value));
        }

        private DateTime GetExpirationDateByActivationCode(string activationCode)
        {
            // Only codes starting with "3" expire; characters 8 to 11 give a day count added to a
            // fixed base date, so "0365" means 365 days after it. int.Parse throws if those
            // characters are not digits.
            if (activationCode.StartsWith("3"))
            {
                int currentDigitValues = int.Parse(activationCode.Substring(8, 4));
                var d = new DateTime(2013, 01, 01);
                return d.AddDays(currentDigitValues);
            }
            return DateTime.MaxValue;
        }

        private bool IsValidActivationCode(string activationCode, string applicationLicenseId, string computerCode)
        {
            // Input of any other length is rejected without parsing.
            if (computerCode.Length == 24 && activationCode != null && activationCode.Length == 24)
            {
                // The first character of the computer code selects how characters 3 to 23 are
                // split into groups; each layout covers all 21 of them, and characters 1 and 2 are
                // never used.
                char presets = computerCode[0];
                string reservedIncrementals = String.Empty;
                string integrators = String.Empty;
                string agents = String.Empty;
                string reservedFixeds = String.Empty;

                switch (presets)
                {
                    case '1':
                        {
                            integrators = computerCode.Substring(3, 21);
                            break;
                        }
                    case '2':
                        {
                            reservedIncrementals = computerCode.Substring(3, 11);
                            integrators = computerCode.Substring(14, 10);
                            break;
                        }
                    case '3':
                        {
                            reservedIncrementals = computerCode.Substring(3, 11);
                            integrators = computerCode.Substring(14, 6);
                            agents = computerCode.Substring(20, 4);
                            break;
                        }
                    case '4':
                        {
                            integrators = computerCode.Substring(3, 13);
                            agents = computerCode.Substring(16, 8);
                            break;
                        }
                    case '5':
                        {
                            reservedFixeds = computerCode.Substring(3, 21);
                            break;
                        }
                    default:
                        // An unknown layout character rejects the code.
                        return false;
                }

                // Number of hash digits the activation code must carry after its first character.
                int codeLength = 11;

                // A leading "1" replaces the agents group with zeros of the same length, so those
                // computer-code characters stop mattering; "2" does the same to the integrators
                // group.
                if (activationCode.StartsWith("1"))
                {
                    agents = StringUtils.Repeat("0", agents.Length);
                }
                else if (activationCode.StartsWith("2"))
                {
                    integrators = StringUtils.Repeat("0", integrators.Length);
                }
                else if (activationCode.StartsWith("3"))
                {
                    // A leading "3" keeps every group but checks only 7 hash digits, and is
                    // rejected once its expiry date has passed.
                    codeLength = 7;
                    var d = GetExpirationDateByActivationCode(activationCode);
                    if (DateTime.Now > d)
                        return false;
                }

                // Rebuilds the computer code without characters 1 and 2, with any zeroed group,
                // and appends the license id before hashing.
                string available = presets + reservedIncrementals + integrators + agents + reservedFixeds;
                string requested = available + applicationLicenseId;
                string shouldCode = StringUtils.HashInDigitsOnly(requested, codeLength);
                // The code must be its own first character followed by the expected digits, so
                // characters 1 to 11 (or 1 to 7 for type 3) are compared.
                if (activationCode.StartsWith(activationCode[0] + shouldCode))
                {
                    // A second check: the last 7 characters must equal a 7-digit hash of the first
                    // 17.
                    string toHash = activationCode.Substring(0, 17);
                    string current = activationCode.Substring(17, 7);
                    return StringUtils.HashInDigitsOnly(toHash, current.Length).Equals(current, StringComparison.OrdinalIgnoreCase);
                }
            }

            return false;
        }

        private class Feature : NameValue<string, object>
        {
            public Feature(string name, object value)
                : base(name, value)
            {
            }
        }
    }

    /// <summary>
    /// Holds activation codes stored as one comma-separated line in a text file.
    /// </summary>
    public class HardwareKeyLicenceFile
    {
        private readonly string path;

        public HardwareKeyLicenceFile(string path)
        {
            this.path = path;
            Codes = new List<string>();
            LoadCodes();
        }

        public List<string> Codes { get; private set; }

        public void Save()
        {
            // Duplicates are dropped only in the written text; Codes itself keeps them.
            string encoded = string.Join(",", Codes.Distinct());

            if (File.Exists(path))
                File.Delete(path);
            File.WriteAllText(path, encoded);
        }

        private void LoadCodes()
        {
            Codes.Clear();

            try
            {
                if (File.Exists(path))
                {
                    string encodedWithHeader = File.ReadAllText(path);
                    // An empty file yields one empty-string entry.
                    Codes.AddRange(encodedWithHeader.Split(new[] { ',' }));
                }
            }
            catch (Exception ex)
            {
                // A read failure is logged and leaves Codes empty.
                ValnoRa.Base.Logging.LogManager.GetLogger(this).Error(ex);
            }
        }
    }

    public class HardwareKeyLicenceFileDiLandLicenseProvider : DiLandLicenseProvider
    {
        private readonly string path;
        private List<string> activationCodes = new List<string>();

        public HardwareKeyLicenceFileDiLandLicenseProvider(string path)
        {
            this.path = path;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            // If the file is missing, the codes from the last successful load stay in use.
            if (File.Exists(path))
            {
                var hwFile = new HardwareKeyLicenceFile(path);
                // Copies the list so that later changes to the file object do not affect this
                // provider.
                activationCodes = hwFile.Codes.ToList();
            }
        }

        protected override ICollection<string> GetActivationCodes()
        {
            return activationCodes;
        }
    }
}
