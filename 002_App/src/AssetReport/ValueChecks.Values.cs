namespace AssetReport
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.Json;
    using System.Text.RegularExpressions;

    public static partial class ValueChecks
    {
        private static readonly Regex LeadingNumber = new Regex(@"^[-+]?(?:\d+(?:\.\d*)?|\.\d+)(?:[eE][-+]?\d+)?");

        /// <summary>
        /// The texts of a property of a JSON object: each item of an array, or the single value;
        /// strings as they are, other values as their JSON text. A missing or null property, or an
        /// element that is not an object, yields nothing.
        /// </summary>
        private static IEnumerable<string> PropertyTexts(JsonElement element, string propertyName)
        {
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(propertyName, out var value))
            {
                yield break;
            }
            var items = value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().ToList() : new List<JsonElement> { value };
            foreach (var item in items)
            {
                if (item.ValueKind == JsonValueKind.String)
                {
                    yield return item.GetString();
                }
                else if (item.ValueKind != JsonValueKind.Null && item.ValueKind != JsonValueKind.Undefined)
                {
                    yield return item.GetRawText();
                }
            }
        }

        /// <summary>
        /// The number a trimmed value starts with (invariant culture, so "." is the decimal mark),
        /// ignoring a unit written after it: "0.0 mm" gives 0. Null when the text starts with no
        /// number.
        /// </summary>
        private static double? ParseLeadingNumber(string text)
        {
            var match = LeadingNumber.Match(text ?? string.Empty);
            return match.Success && double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? number
                : (double?)null;
        }
    }
}
