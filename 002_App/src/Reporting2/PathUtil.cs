/*
 * Compares paths after unifying separators, trimming and lowercasing, and recognises file names
 * whose stem ends in a dot plus exactly four ASCII digits ahead of a StringDecoder suffix.
 */
using System;
using Resources;

namespace Reporting2;

public static class PathUtil
{
    public static bool IsDatedFileName(string path)
    {
        var name = path.Replace('/', '\\');
        var slash = name.LastIndexOf('\\');
        if (slash >= 0)
        {
            name = name[(slash + 1)..];
        }

        if (!name.EndsWith(StringDecoder.GetString60(), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Removes the last four characters as the suffix. The text after the last dot must then be
        // exactly four ASCII digits: x.1234 plus the suffix matches, x.123 does not.
        var stem = name[..^4];
        var dot = stem.LastIndexOf('.');
        if (dot < 0)
        {
            return false;
        }

        if (stem.Length - dot - 1 != 4)
        {
            return false;
        }

        for (var i = dot + 1; i < stem.Length; i++)
        {
            if (!char.IsAsciiDigit(stem[i]))
            {
                return false;
            }
        }

        return true;
    }

    public static string NormalizePath(string? value)
    {
        var text = (value ?? StringDecoder.GetString18()).Trim().Replace('/', '\\');
        // Trailing mrj() matches are removed one at a time, but never below three characters.
        while (text.Length > 3 && text.EndsWith(StringDecoder.mrj(), StringComparison.Ordinal))
        {
            text = text[..^1];
        }
        return text.ToLowerInvariant();
    }

    public static bool SamePath(string? a, string? b)
    {
        // An empty normalised path never counts as equal.
        return NormalizePath(a) == NormalizePath(b) && NormalizePath(a).Length > 0;
    }
}
