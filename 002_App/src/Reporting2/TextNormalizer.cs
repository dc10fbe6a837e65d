/*
 * Reduces strings to a comparison key so values differing only in case, spacing, hyphens,
 * underscores, apostrophes or periods compare equal.
 */
using System.Text;

namespace Reporting2
{
    public static class TextNormalizer
    {
        /// <summary>Normalise a value for cross-matching (case, spacing, apostrophes).</summary>
        public static string Normalize(string s)
        {
            StringBuilder b = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                // Both straight and curly apostrophes are dropped, so "O’Neil-Smith" becomes
                // "oneilsmith".
                if (char.IsWhiteSpace(c) || c == '-' || c == '_' || c == '\'' || c == '’' || c == '.') continue;
                b.Append(char.ToLowerInvariant(c));
            }
            return b.ToString();
        }

        /// <summary>
        /// "J. Smith" and "j smith" both normalise to "jsmith" and so count as equivalent.
        /// </summary>
        public static bool AreEquivalent(string a, string b) => Normalize(a) == Normalize(b);
    }
}
