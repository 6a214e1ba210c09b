/*
 * Static string helpers, mostly extension methods, for casing, joining, parsing range lists, AES
 * encryption, MD5 hashing, prefix and suffix checks, trimming to length, replacing characters,
 * repeating and ROT13. The methods are independent of one another except where one calls another:
 * Hash and HashInDigitsOnly build on HashInBytes, and the parameterless Purge calls the full
 * Purge. Encrypt and Decrypt share the static Key and IV fields, which nothing in this class
 * assigns after initialization. No method needs to be called before another.
 */
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base {
	public static class StringUtils {
		/// <summary>
		/// Encrypt and Decrypt both read these, so a string only round-trips if both calls see the
		/// same Key and IV. A 32-byte key selects AES-256, and 16 bytes matches the AES block size.
		/// </summary>
		static byte[] Key = new byte[32];
		static byte[] IV = new byte[16];

		/// <summary>
		/// Null comes back as null and empty as itself. Otherwise the first character and every
		/// character after whitespace are uppercased, and all others are lowercased, so "hELLO
		/// wORLD" becomes "Hello World" and "McKay" becomes "Mckay".
		/// </summary>
		public static string ToTitleCase(this string value) {
			if (value == null) {
                return null;
            }

			if (value.Length == 0) {
                return value;
            }

			var sb = new StringBuilder(value);
			sb[0] = Char.ToUpper(sb[0]);
			for (int i = 1; i < sb.Length; i++) {
				if (Char.IsWhiteSpace(sb[i - 1])) {
					sb[i] = Char.ToUpper(sb[i]);
				} else {
					sb[i] = Char.ToLower(sb[i]);
				}
			}

			return sb.ToString();
		}

        /// <summary>
        /// With a null separator the items are glued together, so ["a","b"] gives "ab". With ","
        /// the result is "a,b".
        /// </summary>
        public static string Concat(this IEnumerable<string> strings, string separator = null)
        {
            if (separator == null)
            {
                return string.Concat(strings);
            }
            return string.Join(separator, strings);
        }

        /// <summary>
        /// Spaces are stripped and entries are split on ',' or ';'. "-5" gives int.MinValue..5,
        /// "7-" gives 7..int.MaxValue, "2-4" gives 2..4 and "9" gives 9..9. A leading '-' always
        /// means an open start, so negative numbers cannot be written. Null or empty text gives an
        /// empty list.
        /// </summary>
        public static IList<Range<int>> ConvertStringToRanges(string text)
        {
            var result = new List<Range<int>>();
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Replace(" ", "");
                foreach (string p in text.Split(',', ';'))
                {
                    try
                    {
                        int t1 = int.MinValue, t2 = int.MaxValue;

                        if (p.Contains('-'))
                        {
                            if (p.StartsWith("-"))
                            {
                                t2 = int.Parse(p.Substring(1, p.Length - 1));    
                            }
                            else if (p.EndsWith("-"))
                            {
                                t1 = int.Parse(p.Substring(0, p.Length - 1));
                            }
                            else
                            {
                                // An entry with more than one '-', such as "1-2-3", is skipped.
                                string[] parts = p.Split('-');
                                if (parts.Length == 2)
                                {
                                    t1 = int.Parse(parts[0]);
                                    t2 = int.Parse(parts[1]);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            t1 = int.Parse(p);
                            t2 = t1;
                        }

                        // An entry that fails to parse, such as an empty entry from "1,,2" or a
                        // lone "-", throws inside the try and is dropped silently by the empty
                        // catch.
                        result.Add(new Range<int>(t1, t2));
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Expects the string form produced by Encrypt. Its UTF-16 bytes are decrypted byte by byte
		/// until the stream returns -1, and the CryptoStream strips the block padding at the end.
		/// The plaintext bytes are then decoded back as UTF-16.
		/// </summary>
		public static string Decrypt(this string str) {
			string text;
			using (MemoryStream msEncrypted = new MemoryStream(Encoding.Unicode.GetBytes(str))) {
				var aes = new AesManaged();
				using (var stream = new CryptoStream(msEncrypted, aes.CreateDecryptor(Key, IV), CryptoStreamMode.Read)) {
					var listTemp = new List<byte>();
					int tempByte = stream.ReadByte();
					while (tempByte != -1) {
						listTemp.Add((byte)tempByte);
						tempByte = stream.ReadByte();
					}

					var arr = listTemp.ToArray();
					text = Encoding.Unicode.GetString(arr, 0, arr.Length);
				}
			}

			return text;
		}

		public static string Encrypt(this string str) {
			string encryptString;
			using (var ms = new MemoryStream()) {
				var aes = new AesManaged();
				// The plaintext is written as UTF-16 bytes. The ciphertext bytes are then turned
				// into a string by decoding them as UTF-16, which is the form Decrypt reads back.
				using (var stream = new CryptoStream(ms, aes.CreateEncryptor(Key, IV), CryptoStreamMode.Write)) {
					var content = Encoding.Unicode.GetBytes(str);
					stream.Write(content, 0, content.Length);
					stream.Flush();
					// Close writes the final padded block into ms. Reading ms.ToArray before this
					// would miss the last block.
					stream.Close();
					encryptString = Encoding.Unicode.GetString(ms.ToArray());
				}
			}

			return encryptString;
		}

		public static bool HasContent(this string source) {
			return !string.IsNullOrEmpty(source);
		}

		/// <summary>
		/// string.Format with the invariant culture.
		/// </summary>
		public static string FormatInvariant(this string format, params object[] args) {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Every one of the old characters becomes the new one.
		/// </summary>
		public static string ReplaceChars(string str, char newChar, params char[] oldChars) {
			foreach (char oldChar in oldChars)
				str = str.Replace(oldChar, newChar);
			return str;
		}

		/// <summary>
		/// MD5 yields 16 bytes, each written as two uppercase hex digits, so the result is always
		/// 32 characters. The StringBuilder size is only an initial capacity.
		/// </summary>
		public static string Hash(this string str) {
			var dataHashed = str.HashInBytes();
			var sb = new StringBuilder(str.Length * 2);
			foreach (byte dataByte in dataHashed) {
				sb.Append(dataByte.ToString("X2"));
			}

			return sb.ToString();
		}

		public static byte[] HashInBytes(this string str) {
			using (var md = new MD5CryptoServiceProvider()) {
				return md.ComputeHash(Encoding.UTF8.GetBytes(str));
			}
		}

		public static string HashInDigitsOnly(this string str, int limit) {
			var utf8hash = str.HashInBytes();

			var result = string.Empty;
			const double base10 = 10.0;
			foreach (byte number in utf8hash) {
				// Each hash byte is scaled to one digit as floor(b * 10 / 255). For example 128
				// gives 1280 / 255 = 5.02, which becomes "5". Only 255 reaches 10, and it is
				// folded to 0.
				double div = Convert.ToDouble(number) * base10 / 255.0;
				div = Math.Truncate(div);
				if (div == base10) {
					div = 0;
				}

				result += div.ToString("0");
			}

			// The decimal text of every byte, one to three digits each, is appended after the 16
			// scaled digits. The string is then padded with '0' to limit and cut to exactly limit
			// characters. A negative limit makes PadRight throw.
			foreach (byte number in utf8hash) {
				result += Convert.ToString(number);
			}

			result = result.PadRight(limit, '0');
			return result.Substring(0, limit);
		}

        public static string EnsurePrefix(this string str, string prefix)
        {
            // Returns str unchanged when it already starts with prefix, otherwise prepends it. A
            // null str throws.
            if (str.StartsWith(prefix))
            {
                return str;
            }
            return prefix + str;
        }

        public static string EnsureSuffix(this string str, string suffix)
        {
            if (str.EndsWith(suffix))
            {
                return str;
            }
            return str + suffix;
        }

        public static string FirstValidOrDefault(params string[] strings)
        {
            // Returns the first argument that is neither null nor empty, or null when there is
            // none.
            return strings.FirstOrDefault(str => !string.IsNullOrEmpty(str));
        }

        /// <summary>
        /// Determines whether string has value.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>True if it has value, otherwise false</returns>
        public static bool IsValid(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Determines whether the string is null or empty.
        /// </summary>
        /// <param name="val">The string.</param>
        /// <returns>True if it is null or empty, otherwise false</returns>
        public static bool IsNullOrEmpty(this string val)
        {
            // Unlike string.IsNullOrEmpty, this trims first, so whitespace-only text such as "  "
            // counts as empty here while IsValid and HasContent return true for it.
            return (null != val) ? string.Empty.Equals(val.Trim()) : true;
        }

        /// <summary>
        /// The values that have content, joined by the separator.
        /// </summary>
        public static string Separate(string separator, params string[] values)
        {
            // Null and empty values are skipped, but whitespace-only values are kept.
            return string.Join(separator, values.Where(x => !string.IsNullOrEmpty(x)));
        }

        public static string OrDefault(this string str, string defaultValue = "")
        {
            return string.IsNullOrEmpty(str) ? defaultValue : str;
        }

        /// <summary>
        /// string.Equals that also takes null on either side.
        /// </summary>
        public static bool SafeEquals(this string str, string other, StringComparison comparisonType)
        {
            return string.Equals(str, other, comparisonType);
        }

        /// <summary>
        /// Drops a leading number and one separator after it: "01 Gifts" and "01_Gifts" give "Gifts".
        /// </summary>
        public static string RemoveFirstInt32Token(this string str)
        {
            // Digits are skipped first, then at most one of ' ', '_', '-' or '.' is dropped, and
            // only if a digit came before it. "01  Gifts" gives " Gifts", "123" gives "", and
            // "Gifts" is returned unchanged.
            int i = 0;
            while (i < str.Length && char.IsDigit(str[i])) i++;
            if (i > 0 && i < str.Length && " _-.".IndexOf(str[i]) >= 0) i++;
            return str.Substring(i);
        }

        /// <summary>
        /// Gets left side substring.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="maxNoOfChars">The max no of chars.</param>
        /// <returns>Left substring.</returns>
        public static string Left(this string str, int maxNoOfChars)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // A negative maxNoOfChars makes Substring throw for any non-empty string. Right has
            // the same rule.
            return (str.Length > maxNoOfChars) ? str.Substring(0, maxNoOfChars) : str;
        }

        public static string Right(this string str, int maxNoOfChars)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            return (str.Length > maxNoOfChars) ? str.Substring(str.Length - maxNoOfChars) : str;
        }

        public static string Purge(this string str, char safeChar, params char[] validChars)
        {
            if (str == null)
            {
                return string.Empty;
            }
            // Letters, including non-ASCII ones, digits and validChars are kept, and everything
            // else becomes safeChar. For example ("a-b!", '_', '-') gives "a-b_". Null gives an
            // empty string, unlike PurgeFileName, which returns null.
            return string.Concat(str.Select(c => char.IsLetterOrDigit(c) || validChars.Contains( c) ? c : safeChar));
        }


        /// <summary>
        /// Keeps letters, digits and spaces; any other character becomes '_'.
        /// </summary>
        public static string Purge(this string str)
        {
            return Purge(str, '_', ' ');
        }

        public static string PurgeFileName(string fileName, char safeChar)
        {
            if (fileName == null)
            {
                return null;
            }
            // The invalid character set comes from the platform, so the result can differ between
            // operating systems.
            var invalidChars = Path.GetInvalidFileNameChars();
            return string.Concat(fileName.Select(c => invalidChars.Contains(c) ? safeChar : c));
        }

        public static string Repeat(this string str, int count)
        {
            // A count of zero or less gives an empty string.
            if (count > 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    sb.Append(str);
                }
                return sb.ToString();
            }
            return string.Empty;
        }

		/// <summary>
		/// Only ASCII letters move: 'a' to 'm' add 13 and 'n' to 'z' subtract 13, and the same
		/// holds for uppercase. So 'a' becomes 'n' and 'N' becomes 'A', and applying the method
		/// twice restores the input. All other characters pass through unchanged.
		/// </summary>
		public static string Rot13(this string str) {
			char[] chars = str.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				int number = (int)chars[i];

				if (number >= 'a' && number <= 'z') {
					if (number > 'm') {
						number -= 13;
					}else {
						number += 13;
					}
				} else if (number >= 'A' && number <= 'Z') {
					if (number > 'M') {
						number -= 13;
					} else {
						number += 13;
					}
				}
				
				chars[i] = (char)number;
			}

			return new string(chars);
		}
    }
}
