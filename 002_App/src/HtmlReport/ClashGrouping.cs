/*
 * Groups row indices into per-cell lists keyed by integer column, row and layer plus a mirrored
 * flag.
 */
namespace HtmlReport;

using System.Text.Encodings.Web;

public static class ClashGrouping
{
    private static void AddToCell(Dictionary<CellKey, List<int>> byCell, CellKey key, int row)
    {
        if (!byCell.TryGetValue(key, out var rows)) byCell[key] = rows = new List<int>(4);
        rows.Add(row);
    }

    /// <summary>
    /// Record struct equality makes keys with equal fields share one bucket.
    /// </summary>
    private readonly record struct CellKey(long Column, long Row, long Layer, bool IsMirrored);
}
