/*
 * Formatting helpers for report text: compact invariant-culture numbers, and HTML escaping through
 * replacement pairs from StringDecoder.
 */
using System.Globalization;
using Resources;

namespace Reporting
{
    public static class ValueFormatter
    {
        public static string FormatDouble(double value)
        {
            // Trailing zeros are trimmed first, then a trailing dot. For example, "2.500" becomes
            // "2.5", and "3.000" becomes "3." and then "3".
            string text = value.ToString(StringDecoder.GetString318(), CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.');
            // If trimming leaves nothing, a fallback string from StringDecoder is returned
            // instead.
            if (text.Length != 0)
                return text;
            return StringDecoder.GetString23();
        }

        public static string EncodeHtml(string? s)
        {
            // Null becomes StringDecoder's default. The five replacements then run in order, each
            // working on the output of the one before.
            return (s ?? StringDecoder.GetString18())
                .Replace(StringDecoder.GetString319(), StringDecoder.GetString320())
                .Replace(StringDecoder.GetString321(), StringDecoder.GetString322())
                .Replace(StringDecoder.GetString323(), StringDecoder.GetString324())
                .Replace(StringDecoder.GetString197(), StringDecoder.GetString325())
                .Replace(StringDecoder.GetString326(), StringDecoder.GetString327());
        }
    }
}
