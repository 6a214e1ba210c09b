using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Orders names as people read them: runs of digits by their value, the rest ignoring case,
    /// so "IMG2" comes before "IMG10".
    /// </summary>
    public class AlphanumNameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return CompareStrings(x, y);
        }

        public static int CompareStrings(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    string digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    string digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    int result = digitsX.Length != digitsY.Length ? digitsX.Length.CompareTo(digitsY.Length) : string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    int result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                    {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
