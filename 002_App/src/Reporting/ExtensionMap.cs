/*
 * Turns file extensions into category labels through a case-insensitive alias table. Unaliased
 * extensions fall back to the extension itself, upper-cased and without leading dots. A separate
 * check tests whether a file stem ends in a dot and four digits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resources;

namespace Reporting;

/// <summary>Extension to category label.</summary>
public static class ExtensionMap
{
    /// <summary>
    /// Public and mutable, and keyed case-insensitively, so ".ABC" and ".abc" find the same entry;
    /// index-style initializers overwrite a repeated key instead of throwing.
    /// </summary>
    public static readonly Dictionary<string, string> ExtensionAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        [StringDecoder.GetString60()] = StringDecoder.GetString650(),
        [StringDecoder.GetString651()] = StringDecoder.GetString652(),
        [StringDecoder.GetString653()] = StringDecoder.GetString654(),
        [StringDecoder.GetString655()] = StringDecoder.GetString656(),
        [StringDecoder.GetString62()] = StringDecoder.GetString657(),
        [StringDecoder.GetString644()] = StringDecoder.GetString658(),
        [StringDecoder.GetString645()] = StringDecoder.GetString659(),
        [StringDecoder.GetString660()] = StringDecoder.GetString661(),
        [StringDecoder.GetString646()] = StringDecoder.GetString662(),
        [StringDecoder.GetString663()] = StringDecoder.GetString664(),
        [StringDecoder.GetString665()] = StringDecoder.GetString666(),
        [StringDecoder.GetString667()] = StringDecoder.GetString668(),
        [StringDecoder.GetString669()] = StringDecoder.GetString670(),
        [StringDecoder.GetString671()] = StringDecoder.GetString672(),
        [StringDecoder.GetString631()] = StringDecoder.GetString673(),
        [StringDecoder.GetString632()] = StringDecoder.GetString674(),
        [StringDecoder.GetString675()] = StringDecoder.GetString676(),
        [StringDecoder.GetString677()] = StringDecoder.GetString678(),
        [StringDecoder.GetString679()] = StringDecoder.GetString680(),
        [StringDecoder.GetString681()] = StringDecoder.GetString682(),
        [StringDecoder.GetString683()] = StringDecoder.GetString684()
    };

    private static readonly string[] PrimaryExtensions =
    {
        StringDecoder.GetString60(), StringDecoder.GetString644(),
        StringDecoder.GetString645(), StringDecoder.GetString62()
    };

    /// <summary>
    /// Returns the category for an extension, or the upper-cased extension
    /// itself when it has no alias.
    /// </summary>
    public static string MapExtension(string extension)
    {
        // Input without a leading '.' gets the GetString317 value prefixed before the lookup; a
        // null extension throws here.
        string dotted = extension.StartsWith('.') ? extension : StringDecoder.GetString317() + extension;
        if (ExtensionAliases.TryGetValue(dotted, out var category))
        {
            return category;
        }

        // Without an alias, every leading dot is trimmed and the rest is upper-cased, so ".abc"
        // becomes "ABC" and "..tar" becomes "TAR".
        string bare = dotted.TrimStart('.').ToUpperInvariant();
        if (bare == null || bare.Length <= 0)
        {
            // Reached when only dots were given, such as ".." with no alias.
            return StringDecoder.GetString647();
        }

        return bare;
    }

    /// <summary>
    /// True when the name before the extension ends in a dot and four digits.
    /// </summary>
    public static bool HasNumericExtension(string path)
    {
        string stem = Path.GetFileNameWithoutExtension(path);
        int dot = stem.LastIndexOf('.');
        // Trace "a.0001.txt": the stem is "a.0001", dot is 1, and 6 - 1 - 1 = 4 passes. A dot at
        // 0, as in ".1234.txt", is rejected, as is a stem with no dot or a suffix that is not
        // exactly four characters.
        if (dot <= 0 || stem.Length - dot - 1 != 4)
        {
            return false;
        }

        for (int i = dot + 1; i < stem.Length; i++)
        {
            // char.IsAsciiDigit accepts only '0' to '9', so other Unicode digits fail.
            if (!char.IsAsciiDigit(stem[i]))
            {
                return false;
            }
        }

        return true;
    }
}
