/*
 * Compares dot-separated version strings numerically, one segment at a time. SplitSegments reduces
 * each segment to its digits without leading zeros, and Compare pads the shorter list with "0", so
 * "1.2" equals "1.2.0".
 */
using System;
using System.Linq;

namespace welreTix.netcore.Helper
{
    public static class VersionCompare
    {
        public static int Compare(string a, string b)
        {
            var partsA = SplitSegments(a);
            var partsB = SplitSegments(b);

            var count = Math.Max(partsA.Length, partsB.Length);
            for (int i = 0; i < count; i++)
            {
                // A missing trailing segment counts as zero, so comparing "2" with "2.0.1" ends by
                // comparing "0" with "1" and returns -1.
                var sa = i < partsA.Length ? partsA[i] : "0";
                var sb = i < partsB.Length ? partsB[i] : "0";

                int cmp = CompareNumericStrings(sa, sb);
                if (cmp != 0) return cmp < 0 ? -1 : 1;
            }
            return 0;
        }

        public static bool IsApiNewer(string apiVersion, string localVersion)
            => Compare(apiVersion, localVersion) > 0;

        private static string[] SplitSegments(string s)
        {
            s = (s ?? "").Trim();
            // Null, empty or whitespace input is treated as version "0".
            if (s.Length == 0) return new[] { "0" };

            return s.Split('.', StringSplitOptions.RemoveEmptyEntries)
                    .Select(seg => KeepDigitsOrZero(seg))
                    .ToArray();

            string KeepDigitsOrZero(string seg)
            {
                // Non-digit characters are removed, so "v2.0-beta" becomes the segments "2" and
                // "0".
                var digits = new string(seg.Where(char.IsDigit).ToArray());
                return string.IsNullOrEmpty(digits) ? "0" : TrimLeadingZeros(digits);
            }
        }

        // Numbers may be arbitrarily large → compare lexicographically after trimming leading zeros
        private static int CompareNumericStrings(string x, string y)
        {
            x = TrimLeadingZeros(x);
            y = TrimLeadingZeros(y);

            // After trimming, the longer digit string is the larger number, so "10" ranks above
            // "9".
            if (x.Length != y.Length)
                return x.Length.CompareTo(y.Length);

            return string.CompareOrdinal(x, y);
        }

        private static string TrimLeadingZeros(string s)
        {
            int i = 0;
            while (i < s.Length && s[i] == '0') i++;
            return i == s.Length ? "0" : s.Substring(i);
        }
    }
}
