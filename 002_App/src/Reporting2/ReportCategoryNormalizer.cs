/*
 * Reads category and workset text from a flattened parameter dictionary and screens category
 * names, so that placeholders and view-like names come back as null. ReadCategory runs its checks
 * in a fixed order: blank, then the case-insensitive placeholder set, then the two view-name
 * patterns. StripPrefix and Increment serve grouping: the first removes a regex-matched prefix and
 * rejects any remainder that matches rejectedValue, and the second keeps nested counts per group
 * and key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Reporting;
using Resources;

namespace Reporting2;

/// <summary>
/// Cleans and groups Revit category names for reports.
/// </summary>
public static class ReportCategoryNormalizer
{
    public const string NoCategory = "(No Category)";
    public const string NoWorkset = "(No Workset)";
    private const int MaxDisplayLength = 40;

    /// <summary>
    /// Names treated as empty Revit element-category buckets (multiple spellings vary by template / addin).
    /// </summary>
    public static readonly HashSet<string> EmptyRevitElementCategoryCanonical = new(StringComparer.OrdinalIgnoreCase)
    {
        StringDecoder.GetString2449(),
        StringDecoder.GetString2450(),
        StringDecoder.GetString2451(),
        StringDecoder.GetString2452(),
        StringDecoder.GetString2453(),
        StringDecoder.GetString2454(),
        StringDecoder.GetString2455(),
        StringDecoder.GetString2456(),
        StringDecoder.GetString2457(),
        StringDecoder.GetString1441(),
        StringDecoder.GetString2458(),
        StringDecoder.GetString2459(),
        StringDecoder.GetString2460(),
        StringDecoder.GetString1442()
    };

    /// <summary>
    /// IsUnknown matches this set case-insensitively against trimmed input. It shares some entries
    /// with EmptyRevitElementCategoryCanonical but is a separate set.
    /// </summary>
    static readonly HashSet<string> unknownCategoryNames = new(StringComparer.OrdinalIgnoreCase)
    {
        StringDecoder.GetString18(),
        StringDecoder.GetString691(),
        StringDecoder.GetString1250(),
        StringDecoder.GetString2461(),
        StringDecoder.GetString2462(),
        StringDecoder.GetString2463(),
        StringDecoder.GetString2464(),
        StringDecoder.GetString2465(),
        StringDecoder.GetString2466(),
        StringDecoder.GetString2467(),
        StringDecoder.GetString2468(),
        StringDecoder.GetString2449(),
        StringDecoder.GetString1409(),
        StringDecoder.GetString2469(),
        StringDecoder.GetString2470()
    };

    /// <summary>
    /// ReadCategory and ReadWorkset pass these key lists to ValueLookup.FindFirstText in exactly
    /// this order.
    /// </summary>
    static readonly string[] categoryKeys = { StringDecoder.GetString791(), StringDecoder.GetString2471(), StringDecoder.GetString2472() };
    static readonly string[] worksetKeys = { StringDecoder.GetString1132(), StringDecoder.GetString1137(), StringDecoder.GetString790(), StringDecoder.GetString2473(), StringDecoder.GetString1131() };
    static readonly Regex primaryPrefix = new(StringDecoder.GetString1072(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    static readonly Regex secondaryPrefix = new(StringDecoder.GetString1073(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// The prefix and view-name patterns ignore case, but rejectedValue, plainPattern and
    /// genericViewCode match case-sensitively.
    /// </summary>
    static readonly Regex rejectedValue = new(StringDecoder.GetString1076(), RegexOptions.Compiled);
    static readonly Regex plainPattern = new(StringDecoder.GetString2474(), RegexOptions.Compiled);
    static readonly Regex genericViewName = new(StringDecoder.GetString2475(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    static readonly Regex genericViewCode = new(StringDecoder.GetString2476(), RegexOptions.Compiled);

    public static bool IsEmptyRevitElementCategory(string? value)
    {
        // Null returns false; any other value is trimmed before the case-insensitive lookup, so
        // surrounding spaces do not stop a match.
        return value != null && EmptyRevitElementCategoryCanonical.Contains(value.Trim());
    }

    public static bool HasReservedPrefix(string? value)
    {
        // Null is replaced by the GetString18 text, leading whitespace is ignored, and the prefix
        // test ignores case.
        return (value ?? StringDecoder.GetString18()).TrimStart().StartsWith(StringDecoder.GetString2445(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true when the category is absent or is a known placeholder.
    /// </summary>
    static bool IsUnknown(string? category)
    {
        return unknownCategoryNames.Contains((category ?? StringDecoder.GetString18()).Trim());
    }

    static bool IsGenericViewName(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var text = value.Trim();
        return genericViewName.IsMatch(text) || genericViewCode.IsMatch(text);
    }

    /// <summary>
    /// Returns the trimmed category, or null when the lookup finds nothing or the value is blank, a
    /// placeholder or a generic view name. Callers cannot tell a missing value from a rejected one.
    /// </summary>
    public static string? ReadCategory(IReadOnlyDictionary<string, object> flat)
    {
        var category = ValueLookup.FindFirstText(flat, categoryKeys)?.Trim();
        if (string.IsNullOrEmpty(category))
        {
            return null;
        }

        if (IsUnknown(category))
        {
            return null;
        }

        if (IsGenericViewName(category))
        {
            return null;
        }

        return category;
    }

    public static string ReadWorkset(IReadOnlyDictionary<string, object> flat)
    {
        // Unlike ReadCategory, the value is neither trimmed nor screened. A missing workset falls
        // back to the GetString18 text, not to NoWorkset.
        return ValueLookup.FindFirstText(flat, worksetKeys) ?? StringDecoder.GetString18();
    }

    static string? StripPrefix(string? value, Regex prefix)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // All matches of the prefix pattern are replaced first. Trimming, then TrimEnd(':'), then
        // trimming again turns a remainder of " Level 2 ::" into "Level 2".
        var stripped = prefix.Replace(value, StringDecoder.GetString18()).Trim().TrimEnd(':').Trim();
        if (stripped.Length == 0 || rejectedValue.IsMatch(stripped))
        {
            return null;
        }

        return stripped;
    }

    static void Increment(Dictionary<string, Dictionary<string, int>> counts, string group, string key)
    {
        if (!counts.TryGetValue(group, out var inner))
        {
            // Inner keys compare ordinally and case-sensitively, so "Walls" and "walls" are
            // counted apart. The outer dictionary uses whatever comparer the caller gave it.
            inner = new Dictionary<string, int>(StringComparer.Ordinal);
            counts[group] = inner;
        }

        // A missing key reads as 0, so the first call for a key stores 1.
        inner[key] = inner.GetValueOrDefault(key) + 1;
    }
}
