/*
 * Looks up a row's properties by turning its offset into a range of (attribute id, value index)
 * pairs in a flat array. It maps ids to names and indices to stored values, with helpers that trim
 * a value or drop a leading prefix.
 */
using Resources;

namespace HtmlReport;

/// <summary>
/// Property table: attribute names, per-row ranges of (attribute, value) pairs and values.
/// </summary>
public sealed partial class PropertyTable
{
    private static readonly (string, string, string)[] Columns;

    private readonly int[] _rowOffsets;
    private readonly int[] _pairs;
    private readonly string[] _values;
    private readonly Dictionary<int, string> _attributeNames = new Dictionary<int, string>();

    private PropertyTable(Dictionary<int, string> attributeNames, int[] rowOffsets, int[] pairs, string[] values)
    {
        _attributeNames = attributeNames;
        _rowOffsets = rowOffsets;
        _pairs = pairs;
        _values = values;
    }

    public int Count => _attributeNames.Count;

    public int RowCount => Math.Max(0, _rowOffsets.Length - 1);

    private Dictionary<string, string> GetRowProperties(long rowId)
    {
        var properties = new Dictionary<string, string>(StringComparer.Ordinal);
        // Row ids start at 1; id 0, negative ids and ids past the offsets yield an empty map.
        if (rowId <= 0 || rowId >= _rowOffsets.Length)
            return properties;

        // Offsets count pairs, so they are doubled into array indices: with offsets [0,0,2,5], row
        // 2 covers pairs 4 to 9, three pairs, and the last row runs to the array end.
        int start = 2 * _rowOffsets[(int)rowId];
        int end = (int)rowId == _rowOffsets.Length - 1 ? _pairs.Length : 2 * _rowOffsets[(int)rowId + 1];
        if (start < 0)
            return properties;
        if (end > _pairs.Length)
            end = _pairs.Length;

        for (int i = start; i + 1 < end; i += 2)
        {
            // Pairs with an unknown attribute id or an out-of-range value index are skipped; a
            // repeated name keeps the later value.
            if (_attributeNames.TryGetValue(_pairs[i], out var name))
            {
                int valueIndex = _pairs[i + 1];
                if (valueIndex >= 0 && valueIndex < _values.Length)
                    properties[name] = _values[valueIndex];
            }
        }
        return properties;
    }

    private static string GetValue(Dictionary<string, string> properties, string key)
    {
        if (!properties.TryGetValue(key, out var value))
            return StringDecoder.GetString18();
        return value.Trim();
    }

    private static string StripPrefix(string value)
    {
        if (!value.StartsWith(StringDecoder.GetValuePrefix(), StringComparison.Ordinal))
            return value.Trim();
        return value.Substring(6).Trim();
    }
}
