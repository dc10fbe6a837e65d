using System.Globalization;
using System.Text.RegularExpressions;

namespace App.Reporting;

public static partial class UnitConverter
{
    private static readonly Regex LeadingNumber = new(@"^([-+]?(?:\d[\d.,]*|[.,]\d+))\s*(.*)$", RegexOptions.Singleline);

    /// <summary>
    /// Reads a number and an optional unit after it. A bare number has no factor of its own, so it
    /// takes the unit-system scale; a unit found in the system's factor map gives its factor; any
    /// other text after the number, or no number, gives NoMeasurement.
    /// </summary>
    public static Measurement ParseMeasurement(string? text, UnitSystem kind)
    {
        var match = LeadingNumber.Match((text ?? string.Empty).Trim());
        if (!match.Success || !TryResolveScalar(match.Groups[1].Value, out var number))
        {
            return NoMeasurement;
        }

        var unit = match.Groups[2].Value.Trim();
        if (unit.Length == 0)
        {
            return new Measurement(number, null);
        }

        return UnitFactorMap(kind) is { } factors && factors.TryGetValue(unit, out var factor)
            ? new Measurement(number, factor)
            : NoMeasurement;
    }

    /// <summary>
    /// Numbers are taken as they are; text is parsed with ParseMeasurement. Null, booleans and
    /// anything else give NoMeasurement.
    /// </summary>
    private static Measurement TryParse(object? candidate, UnitSystem kind) => candidate switch
    {
        double or float or int or long or decimal => new Measurement(Convert.ToDouble(candidate, CultureInfo.InvariantCulture), null),
        string text => ParseMeasurement(text, kind),
        _ => NoMeasurement,
    };
}
