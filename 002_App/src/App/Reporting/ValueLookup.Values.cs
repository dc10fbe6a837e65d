using System.Collections;
using System.Text.Json;

namespace App.Reporting;

public static partial class ValueLookup
{
    /// <summary>
    /// Yields a value's items in order: lists (and JSON arrays) are walked into, at any depth;
    /// JSON scalars become string, double, bool or null; anything else, dictionaries included, is
    /// yielded as it is.
    /// </summary>
    public static IEnumerable<object?> FlattenValues(object? raw)
    {
        switch (raw)
        {
            case JsonElement { ValueKind: JsonValueKind.Array } array:
                foreach (var item in array.EnumerateArray())
                    foreach (var value in FlattenValues(item))
                        yield return value;
                break;
            case JsonElement element:
                yield return element.ValueKind switch
                {
                    JsonValueKind.String => element.GetString(),
                    JsonValueKind.Number => element.GetDouble(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Null or JsonValueKind.Undefined => null,
                    _ => element,
                };
                break;
            case IEnumerable items and not string and not IDictionary and not IEnumerable<KeyValuePair<string, object?>>:
                foreach (var item in items)
                    foreach (var value in FlattenValues(item))
                        yield return value;
                break;
            default:
                yield return raw;
                break;
        }
    }

    /// <summary>
    /// The value as a name-to-value map (a dictionary or a JSON object), or null when it is not one.
    /// </summary>
    private static IReadOnlyDictionary<string, object?>? AsDictionary(object? value) => value switch
    {
        IReadOnlyDictionary<string, object?> map => map,
        IDictionary<string, object?> map => new Dictionary<string, object?>(map, StringComparer.Ordinal),
        JsonElement { ValueKind: JsonValueKind.Object } element => element.EnumerateObject().GroupBy(p => p.Name)
            .ToDictionary(g => g.Key, g => (object?)g.First().Value, StringComparer.Ordinal),
        _ => null,
    };
}
