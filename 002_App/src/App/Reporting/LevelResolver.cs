/*
 * Derives a level name and a size string from an element's flattened property dictionary, and
 * holds keyword tables for sizes and materials. CollectLevelValues gathers texts under LookupKeys
 * in priority order, and ResolveLevel picks one of them, preferring levels the caller already
 * knows. SplitSizes, ParseMaxNumber and ChooseSize chain together to keep the size part with the
 * largest number.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Resources;

namespace App.Reporting;

public static class LevelResolver
{
    public const string NoLevelLabel = "(No Level)";
    public static readonly string[] LookupKeys = { "Level", "Ref Level", "Reference Level", "Base Level", "Host Level", "Schedule Level", "固定高程" };
    public static readonly string[] SizeKeys = { "族名称及规格", "尺寸标注", "直径", "尺寸", "喉管直径", "窗嵌板尺寸" };
    /// <summary>
    /// Compared ordinally, so each casing of a marker has to be listed on its own.
    /// </summary>
    public static readonly HashSet<string> DiameterMarkers = new(new[] { "ø", "Ø", "⌀", "φ", "Φ", "dia", "Dia", "DIA" }, StringComparer.Ordinal);
    /// <summary>
    /// Patterns are unanchored and case-insensitive, so they hit anywhere in the text; a value
    /// containing canopy skylight matches the aluminium rule and also the steel rule through
    /// canopy.
    /// </summary>
    public static readonly (string Name, Regex Pattern)[] MaterialRules = {
        ("Steel", CreatePattern(@"steel|钢|chs|rhs|bolt|bolted|闭锚|锚栓|雪龙盘|液压冲孔片|canopy|支吊架")),
        ("Aluminium", CreatePattern(@"aluminium|铝合金|铝|skydome|window|stegmann|百叶|狼牙板|canopy skylight")),
        ("Timber", CreatePattern(@"wood|timber|木材")), ("Plastic", CreatePattern(@"plastic|塑料|塑钢|水管")),
        ("Concrete", CreatePattern(@"concrete|混凝土|rc墙|ufp墙|cavity|hobas|pccp|砖砌|砖墙|砌体|砼|沉井")),
        ("Rubber", CreatePattern(@"rubber")), ("Glass", CreatePattern(@"glass")), ("Insulation", CreatePattern(@"insulation")), ("Masonry", CreatePattern(@"masonry")), ("Polyurethane", CreatePattern(@"polyurethane")),
    };
    private static readonly HashSet<string> _reservedTokens;
    private static readonly Regex _sizeSeparator;
    private static readonly Regex _invalidLevel;
    private static readonly Regex _genericLevel;

    private static Regex CreatePattern(string pattern) => new(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static List<string> SplitSizes(string? size)
    {
        if (string.IsNullOrWhiteSpace(size)) return new List<string>();
        var parts = _sizeSeparator.Split(size).Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
        // When the text holds only separators, the whole trimmed input is kept as the single size
        // instead of returning nothing.
        if (parts.Count <= 0) return new List<string> { size.Trim() };
        return parts;
    }

    public static double ParseMaxNumber(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return 0d;
        double max = 0d;
        foreach (Match match in Regex.Matches(text, StringDecoder.PatNumber()))
        {
            // The number is parsed together with all text after it, so a trailing unit scales it;
            // if that yields no value, the bare number is parsed alone.
            var measurement = UnitConverter.ParseMeasurement(match.Value + text.Substring(match.Index + match.Length).Trim(), UnitConverter.UnitSystem.Metric);
            double value = measurement.HasValue
                ? measurement.GetScaledValue(UnitConverter.UnitSystem.Metric)
                : UnitConverter.ParseMeasurement(match.Value, UnitConverter.UnitSystem.Metric).GetScaledValue(UnitConverter.UnitSystem.Metric);
            if (value > max) max = value;
        }
        return max;
    }

    public static string ChooseSize(IReadOnlyList<string> sizes, string? rawSize)
    {
        if (sizes.Count == 0) return rawSize ?? StringDecoder.GetString18();
        if (sizes.Count == 1) return sizes[0];
        // MaxBy keeps the first part on a tie, so parts with equal largest numbers resolve to the
        // earlier one.
        return sizes.MaxBy(ParseMaxNumber) ?? sizes[0];
    }

    public static List<string> CollectLevelValues(IReadOnlyDictionary<string, object?> flat)
    {
        // Keys that differ only by case collapse into one entry holding the first value met.
        var lowered = flat.GroupBy(kv => kv.Key.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First().Value);
        var values = new List<string>();
        foreach (var key in LookupKeys)
        {
            // An exact key holding null falls through to the case-insensitive lookup, which may
            // find the same null or another casing's value.
            if (!flat.TryGetValue(key, out var raw) || raw == null) lowered.TryGetValue(key.ToLowerInvariant(), out raw);
            foreach (var item in ValueLookup.FlattenValues(raw))
            {
                var text = ValueLookup.FirstMeaningfulText(item);
                // Duplicates are dropped while keeping first-seen order: LookupKeys priority
                // first, then item order within a key.
                if (text != null && !values.Contains(text)) values.Add(text);
            }
        }
        return values;
    }

    public static string ResolveLevel(IReadOnlyDictionary<string, object?> flat, IReadOnlyCollection<string>? knownLevels)
    {
        var candidates = CollectLevelValues(flat);
        if (knownLevels != null && knownLevels.Count > 0)
        {
            foreach (var candidate in candidates)
                if (knownLevels.Contains(candidate)) return candidate;
            // Returns the known level's own spelling, so a candidate "level 01" checked against a
            // known "Level 01" yields "Level 01".
            var normalized = knownLevels.GroupBy(l => ValueLookup.CollapseSpaces(l).ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            foreach (var candidate in candidates)
                if (normalized.TryGetValue(ValueLookup.CollapseSpaces(candidate).ToLowerInvariant(), out var match)) return match;
        }
        // With no known match, the first candidate longer than one character that neither level
        // pattern rejects is returned.
        foreach (var candidate in candidates)
            if (candidate.Length > 1 && !_invalidLevel.IsMatch(candidate) && !_genericLevel.IsMatch(candidate)) return candidate;
        return StringDecoder.LevelFallback();
    }
}
