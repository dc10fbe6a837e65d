/*
 * Exposes a fixed public list of resource strings and two private helpers: SameText compares text
 * loosely, and FormatNumber renders an optional integer.
 */
using System;
using Resources;

namespace Reporting2;

public static class ReportTextRules
{
    public static readonly string[] KnownNames =
    {
        StringDecoder.GetString671(),
        StringDecoder.GetString646(),
        StringDecoder.GetString663(),
        StringDecoder.GetString665(),
        StringDecoder.GetString2406(),
        StringDecoder.GetString2407(),
        StringDecoder.GetString60(),
        StringDecoder.GetString62(),
        StringDecoder.GetString644(),
        StringDecoder.GetString645()
    };

    private static bool SameText(string? a, string? b)
    {
        // Null counts as the GetString18 text, and both sides are trimmed and compared ignoring
        // case, so " abc" and "ABC " are equal.
        return string.Equals((a ?? StringDecoder.GetString18()).Trim(), (b ?? StringDecoder.GetString18()).Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static string FormatNumber(int? value)
    {
        if (!value.HasValue)
        {
            // A null value gets the GetString1274 text instead of a prefixed number.
            return StringDecoder.GetString1274();
        }

        return StringDecoder.GetString2349() + value.GetValueOrDefault().ToString();
    }
}
