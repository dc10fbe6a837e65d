/*
 * Orders strings so that number runs compare by value and text runs compare case-insensitively,
 * which puts "item2" before "item10".
 */
using System.Text.RegularExpressions;
using Resources;

namespace Reporting
{
    public sealed class NaturalComparer : IComparer<string>
    {
        public static readonly NaturalComparer Instance = new NaturalComparer();

        /// <summary>
        /// Compare relies on the pieces alternating between text and numbers, with numbers at the
        /// odd positions of the split result.
        /// </summary>
        private static readonly Regex Splitter = new Regex(StringDecoder.GetString328(), RegexOptions.Compiled);

        public int Compare(string? x, string? y)
        {
            // A null string is replaced by StringDecoder's default, so null can be compared like
            // any other value.
            string[] left = Splitter.Split(x ?? StringDecoder.GetString18());
            string[] right = Splitter.Split(y ?? StringDecoder.GetString18());
            for (int i = 0; i < Math.Min(left.Length, right.Length); i++)
            {
                // Odd positions compare as numbers. Even positions compare ordinally after
                // lower-casing with the invariant culture.
                int result = i % 2 == 1
                    ? CompareNumeric(left[i], right[i])
                    : string.CompareOrdinal(left[i].ToLowerInvariant(), right[i].ToLowerInvariant());
                if (result != 0)
                    return result;
            }
            // When all shared pieces are equal, the string with fewer pieces sorts first.
            return left.Length.CompareTo(right.Length);
        }

        private static int CompareNumeric(string a, string b)
        {
            // Leading zeros are dropped, so "007" and "7" compare equal.
            a = a.TrimStart('0');
            b = b.TrimStart('0');
            if (a.Length == b.Length)
                return string.CompareOrdinal(a, b);
            // A longer digit run is the larger number. For example, "7" against "12" compares
            // length 1 with length 2 and returns -1.
            return a.Length.CompareTo(b.Length);
        }
    }
}
