/*
 * Hands out random barcodes and records each one in a table with a unique index so none is issued
 * twice. GenerateRandomBarcode draws a 12-character candidate, looks it up in a fresh unit of
 * work, and commits it when absent. The candidate joins a three-digit prefix from fixed country
 * ranges, the caller's prefix and zero-padded random digits, then is cut to length. One static
 * Random, seeded from a new GUID, serves every call.
 */
using System;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    public class GeneratedBarcode : DomainObject
    {
        public GeneratedBarcode(Session session) : base(session) {
        }

        /// <summary>
        /// This index rejects a barcode that another commit stored between the lookup and
        /// CommitChanges, and GenerateRandomBarcode catches that clash and retries.
        /// </summary>
        [Indexed(Unique=true)]
        public string Barcode {
            get { return GetPropertyValue<string>("Barcode"); }

            set { SetPropertyValue<string>("Barcode", value); }

        }
        
        static System.Random random = new System.Random(Guid.NewGuid().GetHashCode());
        
        public static string GenerateRandomBarcode(string prefix)
        {
            // Loops until a commit succeeds; a lookup hit or a unique-index clash on commit
            // just draws a new barcode, and any other error is passed to the caller.
            while (true)
            {
                try
                {
                    var barcode = GenerateRandomBarcodeString(random, null, prefix, 12);

                    // A new unit of work per attempt means a candidate whose commit failed is
                    // dropped along with it.
                    using (var uow = new UnitOfWork())
                    {
                        var duplicate = uow.FindObject<GeneratedBarcode>(new DevExpress.Data.Filtering.BinaryOperator("Barcode", barcode));

                        if (duplicate == null)
                        {
                            var g = new GeneratedBarcode(uow);
                            g.Barcode = barcode;
                            uow.CommitChanges();
                            return barcode;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (DevExpress.Xpo.DB.Exceptions.ConstraintViolationException)
                {
                }
            }
        }

        private static string GenerateRandomBarcodeString(Random random, string countryPrefix, string barcodePrefix, int barcodeLength)
        {
            // The only caller passes null, so this branch runs and rebuilds the list on every
            // call.
            if (string.IsNullOrEmpty(countryPrefix))
            {
                var eanCountryPrefixes = new List<int>();
                // Range takes a start and a count, so this yields 300 to 378. The ten ranges give
                // 221 prefixes, each equally likely.
                eanCountryPrefixes.AddRange(Enumerable.Range(300, 79));
                eanCountryPrefixes.AddRange(Enumerable.Range(400, 40));
                eanCountryPrefixes.AddRange(Enumerable.Range(450, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(460, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(490, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(500, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(540, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(570, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(640, 9));
                eanCountryPrefixes.AddRange(Enumerable.Range(800, 39));

                countryPrefix = eanCountryPrefixes[random.Next(0, eanCountryPrefixes.Count)].ToString();
            }

            var barcode = new StringBuilder();
            barcode.Append(countryPrefix);

            // A null barcodePrefix appends nothing.
            barcode.Append(barcodePrefix);

            // Example: prefixes 401 and 77 give 5 characters, so 7 random digits follow, drawn
            // below 10^7. A three-digit country prefix keeps this at most 9, so the power of ten
            // fits in int.
            int digitsLeft = Math.Max(0, barcodeLength - barcode.ToString().Length);
            string randomString = RandomStringBetween(random, 0, (int)Math.Pow(10, digitsLeft), digitsLeft);
            barcode.Append(randomString);

            // When the prefixes reach barcodeLength, digitsLeft is 0, Next(0, 1) yields "0", and
            // this cut removes it along with any overflow.
            return barcode.ToString().Substring(0, barcodeLength);
        }



        // Generate a string with min..max digits, padding it with leading zeros
        private static string RandomStringBetween(Random random, int minIncluded, int maxExcluded, int length)
        {
            // Example: 0, 1000 and length 3 with a draw of 42 give "042".
            return random.Next(minIncluded, maxExcluded).ToString().PadLeft(length, '0');
        }
    }
}
