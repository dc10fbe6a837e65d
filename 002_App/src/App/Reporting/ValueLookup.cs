/*
 * Extracts usable text from loosely typed property data. FlattenGroups merges grouped properties
 * into one ordinal-keyed dictionary. FindFirstText searches that dictionary by candidate keys,
 * exact first and case-insensitive second. FirstMeaningfulText returns the first flattened item
 * whose trimmed text is not a placeholder. Both string sets compare ignoring case.
 */
using System.Text.RegularExpressions;
using Resources;

namespace App.Reporting;

public static partial class ValueLookup
{
    /// <summary>
    /// Five of these entries also appear in KnownKeywords, so those texts count as keywords yet are
    /// never returned as meaningful text.
    /// </summary>
    private static readonly HashSet<string> PlaceholderValues = new(StringComparer.OrdinalIgnoreCase)
    {
        StringDecoder.GetString18(),
        StringDecoder.GetString691(),
        StringDecoder.GetString1250(),
        StringDecoder.GetString1251(),
        StringDecoder.GetString1161(),
        StringDecoder.GetString1252(),
        StringDecoder.GetString51(),
    };

    private static readonly HashSet<string> KnownKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        StringDecoder.GetString1253(),
        StringDecoder.GetString1254(),
        StringDecoder.GetString1255(),
        StringDecoder.GetString1256(),
        StringDecoder.GetString1257(),
        StringDecoder.GetString1258(),
        StringDecoder.GetString1259(),
        StringDecoder.GetString1260(),
        StringDecoder.GetString1261(),
        StringDecoder.GetString1262(),
        StringDecoder.GetString1263(),
        StringDecoder.GetString1264(),
        StringDecoder.GetString1265(),
        StringDecoder.GetString1266(),
        StringDecoder.GetString1267(),
        StringDecoder.GetString1268(),
        StringDecoder.GetString1269(),
        StringDecoder.GetString1270(),
        StringDecoder.GetString1271(),
        StringDecoder.GetString1272(),
        StringDecoder.GetString1273(),
        StringDecoder.GetString1274(),
        StringDecoder.GetString1275(),
        StringDecoder.GetString1276(),
        StringDecoder.GetString1277(),
        StringDecoder.GetString1278(),
        StringDecoder.GetString1279(),
        StringDecoder.GetString1280(),
        StringDecoder.GetString691(),
        StringDecoder.GetString1250(),
        StringDecoder.GetString1251(),
        StringDecoder.GetString1161(),
        StringDecoder.GetString51(),
        StringDecoder.GetString1281(),
        StringDecoder.GetString1282(),
    };

    /// <summary>
    /// Input is trimmed first, so " x " matches an entry "x". Null or blank input returns false
    /// without a set lookup.
    /// </summary>
    public static bool IsKnownKeyword(string? value)
    {
        var v = (value ?? StringDecoder.GetString18()).Trim();
        if (v.Length == 0)
        {
            return false;
        }

        return KnownKeywords.Contains(v);
    }

    /// <summary>
    /// Null items are skipped. The returned text is the trimmed form, and null comes back when
    /// every item is null or a placeholder.
    /// </summary>
    public static string? FirstMeaningfulText(object? raw)
    {
        foreach (var item in FlattenValues(raw))
        {
            if (item is not null)
            {
                var text = (item.ToString() ?? StringDecoder.GetString18()).Trim();
                if (!PlaceholderValues.Contains(text))
                {
                    return text;
                }
            }
        }

        return null;
    }

    public static string? FindFirstText(IReadOnlyDictionary<string, object?> flat, IEnumerable<string> keys)
    {
        // The keys are materialised once because they are walked twice.
        var keyList = keys as IList<string> ?? keys.ToList();

        foreach (var key in keyList)
        {
            if (flat.TryGetValue(key, out var raw))
            {
                var text = FirstMeaningfulText(raw);
                if (text is not null)
                {
                    return text;
                }
            }
        }

        // Unlike BuildLowerCasePropertyMap, colliding keys keep the first entry in enumeration
        // order, even if its value is null or a placeholder. The second pass also retries keys
        // that already failed exact lookup.
        var lowerCaseFlat = flat
            .GroupBy(pair => pair.Key.ToLowerInvariant())
            .ToDictionary(group => group.Key, group => group.First().Value);

        foreach (var key in keyList)
        {
            if (lowerCaseFlat.TryGetValue(key.ToLowerInvariant(), out var raw))
            {
                var text = FirstMeaningfulText(raw);
                if (text is not null)
                {
                    return text;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A null input yields an empty dictionary. Property names compare ordinally, so "Width" and
    /// "width" stay separate entries.
    /// </summary>
    public static Dictionary<string, object?> FlattenGroups(IReadOnlyDictionary<string, object?>? groups)
    {
        var result = new Dictionary<string, object?>(StringComparer.Ordinal);
        if (groups is null)
        {
            return result;
        }

        foreach (var (groupName, groupValue) in groups)
        {
            var properties = AsDictionary(groupValue);
            if (properties is not null)
            {
                foreach (var (propertyName, propertyValue) in properties)
                {
                    // Across groups, the first non-blank value for a property wins. For example,
                    // A{Width:""} then B{Width:"5"} gives Width="5".
                    if (!result.TryGetValue(propertyName, out var existing) || existing is null || TrimmedText(existing).Length == 0)
                    {
                        result[propertyName] = propertyValue;
                    }
                }

                continue;
            }

            // A non-dictionary group value never overrides an existing entry. A later group's
            // property can still replace it when it is null or blank.
            if (!result.ContainsKey(groupName))
            {
                result[groupName] = groupValue;
            }
        }

        return result;
    }

    private static string TrimmedText(object? value)
    {
        return value?.ToString()?.Trim() ?? StringDecoder.GetString18();
    }

    /// <summary>
    /// Non-empty text has pattern matches replaced, then is trimmed. Null returns a decoded
    /// default, and an empty string comes back as is.
    /// </summary>
    public static string CollapseSpaces(string? s)
    {
        if (!string.IsNullOrEmpty(s))
        {
            return Regex.Replace(s, StringDecoder.GetString1249(), StringDecoder.GetString52()).Trim();
        }

        return s ?? StringDecoder.GetString18();
    }
}
