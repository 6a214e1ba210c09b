/*
 * Decides whether a license file permits this product on this machine. LoadLicense loads the
 * License and ValidateLicense checks it. Each failure is thrown as a SecurityException whose
 * message is an E_LoadLicense name, and LoadLicense parses that name back into its return value.
 * The checks run in a fixed order: the RSA signature over the terms bytes, parsing of the terms,
 * the date window, the product name, and finally whether PrinterLicenseAuthorization accepts at
 * least one printer entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace IXVONO.Imaging.ImageProcess.Security
{
    internal class LicenseAuthorization
    {
        private const string PRODUCT_NAME = "IXVONO.Imaging.ImageProcess.MakeupEngine";
        /// <summary>
        /// Passed to the provider constructor; the public key imported afterwards sets the key that
        /// verification actually uses.
        /// </summary>
        private const int RSA_KEY_SIZE = 2048;

        [Serializable]
        internal class LicenseTerms
        {
            public string Id { get; set; }
            public DateTime StartDate { get; set; }
            public string UserName { get; set; }
            public DateTime EndDate { get; set; }

            public List<string> ProductNames;
            public List<PrinterLicenseAuthorization.PrinterLicenseTerms> printerLicenseTerms;

            /// <summary>
            /// Reads fields from the decoded text with case-insensitive, non-greedy regexes rather
            /// than an XML parser, taking the first s, e and u elements. A missing start, end or
            /// user element, an unparseable date, or any other exception becomes
            /// INVALID_LICENSE_FORMAT. Missing product or printer elements give empty lists, and an
            /// empty product list later fails as a wrong product name.
            /// </summary>
            internal static LicenseTerms FromByte(byte[] terms)
            {
                string xml = null;
                try
                {
                    // A null byte array raises ArgumentNullException here and is reported as a
                    // format error, like the other decoding failures.
                    xml = Encoding.UTF8.GetString(terms);
                }
                catch (ArgumentNullException)
                {
                    throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                }
                catch (DecoderFallbackException)
                {
                    throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                }
                catch (ArgumentException)
                {
                    throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                }

                LicenseTerms licenseTerms = new LicenseTerms();
                try
                {
                    Regex rs = new Regex(@"<s>(?<startDate>.*?)</s>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Match ms = rs.Match(xml);
                    if (ms.Success)
                    {
                        // DateTime.Parse uses the current culture, so the date text must be in a
                        // form that culture accepts.
                        licenseTerms.StartDate = DateTime.Parse(ms.Groups["startDate"].Value);
                    }
                    else
                    {
                        throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                    }

                    Regex re = new Regex(@"<e>(?<endDate>.*?)</e>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Match me = re.Match(xml);
                    if (me.Success)
                    {
                        licenseTerms.EndDate = DateTime.Parse(me.Groups["endDate"].Value);
                    }
                    else
                    {
                        throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                    }

                    Regex ru = new Regex(@"<u>(?<userName>.*?)</u>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Match mu = ru.Match(xml);
                    if (mu.Success)
                    {
                        licenseTerms.UserName = mu.Groups["userName"].Value;
                    }
                    else
                    {
                        throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                    }

                    licenseTerms.ProductNames = new List<string>();
                    Regex rn = new Regex(@"<n>(?<productName>.*?)</n>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    MatchCollection mnc = rn.Matches(xml);
                    foreach (Match mn in mnc)
                    {
                        licenseTerms.ProductNames.Add(mn.Groups["productName"].Value);
                    }


                    licenseTerms.printerLicenseTerms = new List<PrinterLicenseAuthorization.PrinterLicenseTerms>();
                    // Each entry has three fields separated by '|': for example, the text A|B|C|D
                    // inside p tags gives Vid A, Pid B and Descriptor C|D, because the first two
                    // groups stop at the first '|' they reach.
                    Regex rp = new Regex(@"<p>(?<vid>.*?)\|(?<pid>.*?)\|(?<desc>.*?)</p>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    MatchCollection mpc = rp.Matches(xml);
                    foreach (Match mp in mpc)
                    {
                        PrinterLicenseAuthorization.PrinterLicenseTerms li = new PrinterLicenseAuthorization.PrinterLicenseTerms();
                        li.Vid = mp.Groups["vid"].Value;
                        li.Pid = mp.Groups["pid"].Value;
                        li.Descriptor = mp.Groups["desc"].Value;
                        licenseTerms.printerLicenseTerms.Add(li);
                    }
                }
                catch
                {
                    // The broad catch above also catches the SecurityExceptions thrown in the try
                    // block, so every failure in this block leaves as this single format code.
                    throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FORMAT.ToString());
                }

                return licenseTerms;
            }
        }

        /// <summary>
        /// Reports each outcome as a code rather than an exception. A null License gives
        /// LICENSE_FILE_NOT_FOUND, a SecurityException naming an E_LoadLicense value returns that
        /// value, and any other exception leaves LICENSE_ERROR.
        /// </summary>
        internal static E_LoadLicense LoadLicense(string path)
        {
            E_LoadLicense ret = E_LoadLicense.LICENSE_ERROR;
            try
            {
                License license = License.Load(path);
                if (license != null)
                {
                    // The public key is an XML key string from the assembly resources, which is
                    // the form FromXmlString in GetValidTerms expects.
                    ValidateLicense(license,
                                    Properties.Resources.publicKey,
                                    PRODUCT_NAME);
                    ret = E_LoadLicense.LICENSE_OK;
                }
                else
                {
                    ret = E_LoadLicense.LICENSE_FILE_NOT_FOUND;
                }
            }
            catch (SecurityException se)
            {
                // This works because every throw in this class uses an E_LoadLicense value's
                // ToString() as its message, so the name parses back into the same value.
                if (E_LoadLicense.TryParse(se.Message, out ret))
                {
                    return ret;
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Returns normally only when the license is accepted; every rejection is a
        /// SecurityException. Both ends of the date window are inclusive, so a license whose
        /// EndDate equals now still passes. Product names must match exactly and case-sensitively.
        /// The first matching name decides: if that name has no accepted printer, the result is
        /// INVALID_LICENSE_PRINTER.
        /// </summary>
        private static void ValidateLicense(
                License license,
                string publicKey, string productName)
        {
            LicenseTerms terms = GetValidTerms(license, publicKey);
            if (terms != null)
            {
                DateTime now = DateTime.Now;

                // check exprired or not
                if (now.CompareTo(terms.EndDate) <= 0)
                {
                    // check valid until or not
                    if (DateTime.Now.CompareTo(terms.StartDate) >= 0)
                    {
                        foreach (var productNamev in terms.ProductNames)
                        {
                            // check product name
                            if (productName == productNamev)
                            {
                                foreach (var printerLicense in terms.printerLicenseTerms)
                                {
                                    // check printer license
                                    if (PrinterLicenseAuthorization.ValidatePrinterLicense(printerLicense) == true)
                                    {
                                        // license ok
                                        return;
                                    }
                                }
                                // wrong printer
                                throw new SecurityException(E_LoadLicense.INVALID_LICENSE_PRINTER.ToString());
                            }
                        }

                        // wrong product name
                        throw new SecurityException(E_LoadLicense.INVALID_PRODUCT_NAME.ToString());
                    }
                    else
                    {
                        // invalid license - license not valid yet
                        throw new SecurityException(E_LoadLicense.INVALID_LICENSE_VALID_UNTIL.ToString());
                    }
                }
                else
                {
                    // invalid license - license expired
                    throw new SecurityException(E_LoadLicense.INVALID_LICENSE_EXPIRED.ToString());
                }
            }
            else
            {
                // invalid license - no terms
                throw new SecurityException(E_LoadLicense.INVALID_LICENSE_FILE.ToString());
            }
        }

        /// <summary>
        /// Verifies the RSA signature with SHA-1 over the raw decoded bytes before any parsing, so
        /// any change to the terms text fails verification. Invalid Base64 in t or s throws
        /// FormatException, which LoadLicense reports as LICENSE_ERROR. A signature that does not
        /// verify throws INVALID_LICENSE_SIGNATURE.
        /// </summary>
        private static LicenseTerms GetValidTerms(License license, string publicKey)
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(RSA_KEY_SIZE);
            RSA.FromXmlString(publicKey);

            byte[] bdata = Convert.FromBase64String(license.t);
            byte[] bsign = Convert.FromBase64String(license.s);

            bool data_verified =
                RSA.VerifyData(bdata,
                               CryptoConfig.MapNameToOID("SHA1"),
                               bsign);

            if (data_verified == true)
            {
                return LicenseTerms.FromByte(bdata);
            }
            else
            {
                throw new SecurityException(E_LoadLicense.INVALID_LICENSE_SIGNATURE.ToString());
            }
        }
    
    }
}
