/*
 * Turns loosely typed property values into numbers. FormatNumber reduces one value to rounded text
 * with a fixed suffix. FindFirstMeasure walks candidate keys over a flat property dictionary,
 * retries through a lowercased view, and returns the first positive Measurement that TryParse
 * yields. TryResolveScalar settles comma and dot separators before invariant-culture parsing. A
 * Measurement scales by its own Factor when set, else by GetScale for the unit system.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Resources;

namespace App.Reporting;

public static partial class UnitConverter
{
    public const double SquareFeetToSquareMeters = 0.09290304;
    public const double CubicFeetToCubicMeters = 0.028316846592;

    public static readonly IReadOnlyDictionary<string, double> MetricFactors;

    public static readonly IReadOnlyDictionary<string, double> ImperialFactors;

    public static readonly IReadOnlyDictionary<string, double> UsCustomaryFactors;

    private static readonly Regex LengthMeasureRegex;

    public static readonly Measurement NoMeasurement;

    public enum UnitSystem
    {
        Metric,
        Imperial,
        UsCustomary,
    }

    /// <summary>
    /// Value is null when nothing was parsed, and HasValue reports just that. Factor, when set,
    /// takes precedence over the system scale.
    /// </summary>
    public readonly record struct Measurement(double? Value, double? Factor)
    {
        public bool HasValue => Value.HasValue;

        public double GetScaledValue(UnitSystem system)
        {
            // A null Value scales to 0. With Value 2500 and no Factor, Metric gives 2500 × 0.001 =
            // 2.5, while Imperial gives 2500 × 1 = 2500.
            return Value.GetValueOrDefault() * (Factor ?? GetScale(system));
        }
    }

    /// <summary>
    /// Only Metric is scaled, by 0.001. Imperial and UsCustomary pass through at 1.
    /// </summary>
    public static double GetScale(UnitSystem system)
    {
        if (system != UnitSystem.Metric)
        {
            return 1d;
        }

        return 0.001;
    }

    /// <summary>
    /// Any value other than Metric or Imperial, including undefined enum values, falls to the US
    /// customary table.
    /// </summary>
    private static IReadOnlyDictionary<string, double> UnitFactorMap(UnitSystem kind)
    {
        return kind switch
        {
            UnitSystem.Metric => MetricFactors,
            UnitSystem.Imperial => ImperialFactors,
            _ => UsCustomaryFactors,
        };
    }

    /// <summary>
    /// A single comma becomes the decimal point unless the text matches the decoded pattern. In
    /// every other case, including text holding both a comma and a dot, a decoded token is replaced
    /// instead.
    /// </summary>
    private static bool TryResolveScalar(string raw, out double number)
    {
        var normalizedRaw = raw;
        if (normalizedRaw.Contains(',') && normalizedRaw.Contains('.'))
        {
            normalizedRaw = normalizedRaw.Replace(StringDecoder.GetString194(), StringDecoder.GetString18());
        }
        else if (normalizedRaw.Count(c => c == ',') == 1 && !Regex.IsMatch(normalizedRaw, StringDecoder.GetString1191()))
        {
            normalizedRaw = normalizedRaw.Replace(',', '.');
        }
        else
        {
            normalizedRaw = normalizedRaw.Replace(StringDecoder.GetString194(), StringDecoder.GetString18());
        }

        // NumberStyles.Float does not allow thousands separators, so any comma still present makes
        // parsing fail and return false.
        return double.TryParse(normalizedRaw, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    }

    public static string? FormatNumber(object? raw)
    {
        if (raw is null or bool)
        {
            return null;
        }

        double parsed;
        // Only these four types convert directly. Values such as decimal or short go through the
        // text path below.
        if (raw is double or float or int or long)
        {
            parsed = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
        }
        else
        {
            var cleaned = (raw.ToString() ?? StringDecoder.GetString18()).Trim().Replace(StringDecoder.GetString1192(), StringDecoder.GetString1193());
            if (cleaned.Length == 0)
            {
                return null;
            }

            // Group 1 must parse as the number. Group 2 is a trailing note.
            var match = LengthMeasureRegex.Match(cleaned);
            if (!match.Success || !TryResolveScalar(match.Groups[1].Value, out parsed))
            {
                return null;
            }

            var note = match.Groups[2].Value;
            if (note.Contains(StringDecoder.GetString1194(), StringComparison.OrdinalIgnoreCase))
            {
                // This is the radians-to-degrees formula, so a parsed value of π becomes 180.
                parsed = parsed * 180d / Math.PI;
            }
        }

        // Rounding to two places happens before trailing zeros and then a trailing dot are
        // trimmed. A formatted "12.50" therefore ends as "12.5", and "3.00" ends as "3".
        parsed = Math.Round(parsed, 2);
        var text = parsed
            .ToString(StringDecoder.GetString400(), CultureInfo.InvariantCulture)
            .TrimEnd('0')
            .TrimEnd('.');

        if (text.Length == 0 || text == StringDecoder.GetString51())
        {
            text = StringDecoder.GetString23();
        }

        // The suffix appended here is the same decoded token that replaced another on input.
        return text + StringDecoder.GetString1192();
    }

    public static Measurement FindFirstMeasure(
        IReadOnlyDictionary<string, object?> flat,
        IEnumerable<string> keys,
        UnitSystem kind,
        bool preserveExplicitZero = false)
    {
        // The lowercased map is built lazily, at most once per call, and only when some exact
        // lookup finds nothing usable.
        Dictionary<string, object?>? lowerCaseFlat = null;

        foreach (var key in keys)
        {
            if (!flat.TryGetValue(key, out var raw) || raw is null || (raw.ToString() ?? StringDecoder.GetString18()).Trim().Length == 0)
            {
                lowerCaseFlat ??= BuildLowerCasePropertyMap(flat);
                lowerCaseFlat.TryGetValue(key.ToLowerInvariant(), out raw);
            }

            foreach (var candidate in ValueLookup.FlattenValues(raw))
            {
                var value = TryParse(candidate, kind);
                // Negative and unparsable candidates are skipped. Zero is accepted only when
                // preserveExplicitZero is set.
                if (value.Value is { } number &&
                    (number > 0 || (preserveExplicitZero && number == 0)))
                {
                    return value;
                }
            }
        }

        return NoMeasurement;
    }

    /// <summary>
    /// When keys collide after lowercasing, a later value replaces an earlier one only if the
    /// earlier one is null or blank. For example, Width=null then WIDTH="5" gives width="5", but
    /// Width="3" keeps "3".
    /// </summary>
    private static Dictionary<string, object?> BuildLowerCasePropertyMap(IReadOnlyDictionary<string, object?> flat)
    {
        var map = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (var (key, value) in flat)
        {
            var lowerKey = key.ToLowerInvariant();
            if (map.TryGetValue(lowerKey, out var existing) && existing is not null)
            {
                if ((existing.ToString() ?? StringDecoder.GetString18()).Trim().Length != 0)
                {
                    continue;
                }
            }

            map[lowerKey] = value;
        }

        return map;
    }
}
