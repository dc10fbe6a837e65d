using Resources;

namespace HtmlReport;

/// <summary>
/// Grid helpers: neighbouring cell offsets and numeric id parsing.
/// </summary>
public static partial class GridHelpers
{
    private static readonly (int x, int y, int z)[] UnitCellOffsets = GenerateUnitCellOffsets();

    /// <summary>Generate the 27 unit cell offset combos (-1,0,1)³.</summary>
    private static (int x, int y, int z)[] GenerateUnitCellOffsets()
    {
        var offsets = new List<(int, int, int)>(27);
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
                for (int z = -1; z <= 1; z++)
                    offsets.Add((x, y, z));

        // Sorting once with CompareOffsets gives every caller the same fixed order of all 27
        // offsets, including (0,0,0).
        offsets.Sort(CompareOffsets);

        return offsets.ToArray();
    }

    /// <summary>Parse a trimmed numeric id into (status, value, remainder).</summary>
    public static (int status, long value, string extension) ParseNumericId(string assetId)
    {
        // Surrounding whitespace is ignored before parsing.
        string s = (assetId ?? StringDecoder.GetString18()).Trim();
        // Status 1 covers any text that is not a plain long, including values that overflow. The
        // trimmed input comes back as the remainder.
        if (!long.TryParse(s, out var val))
            return (1, 0, s);
        return (0, val, StringDecoder.GetString18());
    }

    private readonly record struct NamedOffset(string Name, long X, long Y, long Z);
}
