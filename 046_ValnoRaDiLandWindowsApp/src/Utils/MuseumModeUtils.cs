/*
 * Turns a scanned barcode into an extended user id, and converts between extended and short ids
 * using the prefix, zero count and id directory from DiLandApp.Core.Settings. For a barcode, it
 * first tries a URL path element, then looks for digit runs in http-style text, and otherwise uses
 * the trimmed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using ValnoRa.Base;

namespace ValnoRa.DiLand.WindowsApp.Utils
{
    public class MuseumModeUtils
    {
        #region Public methods

        public static string GetExtendedUserIdFromBarcode(string barcode)
        {
            string extendedUserId = GetExtendedUserIdFromUrl(barcode);

            if (StringUtils.HasContent(extendedUserId))
            {
                return extendedUserId;
            }

            string idDirectoryPath = DiLandApp.Core.Settings.MuseumModeUserIdDirectory;

            if (barcode.StartsWith("http", StringComparison.OrdinalIgnoreCase) == true)
            {
                List<string> subStrings = new List<string>();
                string subString = string.Empty;

                foreach (char c in barcode)
                {
                    if (char.IsNumber(c) == true)
                    {
                        subString += c;
                    }
                    else if (StringUtils.HasContent(subString) == true)
                    {
                        subStrings.Add(subString);
                        subString = string.Empty;
                    }
                }

                if (StringUtils.HasContent(subString) == true)
                {
                    subStrings.Add(subString);
                }

                foreach (string path in subStrings.Where(x => x.Length > 0))
                {
                    string directoryPath = Path.Combine(idDirectoryPath, path);

                    if (Directory.Exists(directoryPath) == true)
                    {
                        extendedUserId = path;
                        break;
                    }
                }
            }
            else
            {
                extendedUserId = barcode.Trim();
            }

            return extendedUserId;
        }

        /// <summary>
        /// Joins the prefix, the zeros and the short id. With prefix "M", two zeros and "42", the
        /// result is "M0042".
        /// </summary>
        public static string GetExtendedUserIdFromShortUserId(string shortUserId)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(DiLandApp.Core.Settings.MuseumModeUserIdPrefix);
            for (int i = 0; i < DiLandApp.Core.Settings.MuseumModeUserIdNumberOfZeros; i++)
            {
                sb.Append("0");
            }
            sb.Append(shortUserId);

            return sb.ToString();
        }

        /// <summary>
        /// Reverses GetExtendedUserIdFromShortUserId by cutting after the prefix and zeros: with
        /// prefix "M" and two zeros, "M0042" is cut at index 3, giving "42". A shorter string
        /// throws.
        /// </summary>
        public static string GetShortUserIdFromExtendedUserId(string extendedUserId)
        {
            int index = DiLandApp.Core.Settings.MuseumModeUserIdPrefix.Length + DiLandApp.Core.Settings.MuseumModeUserIdNumberOfZeros;

            return extendedUserId.Substring(index);
        }

        public static string GetExtendedUserIdFromUrl(string url)
        {
            try
            {
                Uri fullPath = new Uri(url);

                // Segments[0] is the root "/", so this is the first path element, with its
                // trailing slash kept when more follow. A relative string, an unparsable string or
                // a URL with no path element lands in the catch and yields an empty string.
                return fullPath.Segments[1];
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion Public methods          
    }
}
