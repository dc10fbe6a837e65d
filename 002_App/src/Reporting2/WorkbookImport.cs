using System;
using System.Collections.Generic;
using System.Linq;
using Reporting;
using Resources;

namespace Reporting2;

public static partial class WorkbookImport
{
    private static readonly (string, string[])[] columnAliases;

    private static WorkbookReader.Sheet PickSheet(string path)
    {
        var names = WorkbookReader.ReadSheetNames(path);
        // A sheet whose name contains the marker text, matched case-insensitively, wins outright,
        // and the first one found is used.
        var named = names.FirstOrDefault(n => n.Contains(StringDecoder.GetString915(), StringComparison.OrdinalIgnoreCase));
        if (named != null)
        {
            return WorkbookReader.ReadSheet(path, named, 0);
        }

        foreach (var name in names)
        {
            // Each sheet is probed by reading only 12 rows to look for a header row that has both
            // required columns. The winning sheet is then read again in full, with 0 meaning no
            // row limit.
            if (WorkbookReader.ReadSheet(path, name, 12).Rows.Any(row =>
                    HeaderIndex(row).ContainsKey(StringDecoder.GetString37()) && HeaderIndex(row).ContainsKey(StringDecoder.GetString2413())))
            {
                return WorkbookReader.ReadSheet(path, name, 0);
            }
        }

        // The last resort is the first sheet. With no sheets, a null name is passed on to the
        // reader.
        return WorkbookReader.ReadSheet(path, names.FirstOrDefault(), 0);
    }

    /// <summary>
    /// Header cell positions by column name: a cell that is one of a column's aliases is filed
    /// under that column, any other under its own trimmed text. The first cell of a name wins.
    /// </summary>
    private static Dictionary<string, int> HeaderIndex(string[] row)
    {
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < row.Length; i++)
        {
            var text = (row[i] ?? string.Empty).Trim();
            var name = columnAliases.FirstOrDefault(c => c.Item2.Contains(text, StringComparer.OrdinalIgnoreCase)).Item1 ?? text;
            if (text.Length > 0 && !index.ContainsKey(name)) index[name] = i;
        }

        return index;
    }

    private static string Cell(string[] row, Dictionary<string, int> columns, string column)
    {
        // A column that is missing, or a row shorter than its index, yields empty text instead of
        // throwing.
        if (!columns.TryGetValue(column, out var index) || index >= row.Length)
        {
            return StringDecoder.GetString18();
        }

        return (row[index] ?? StringDecoder.GetString18()).Trim();
    }

    public sealed partial class SheetResult
    {
        public string? SheetName { get; init; }

        public List<DrawingEntry> Items { get; } = new List<DrawingEntry>();

        public bool HasItems => Items.Count > 0;
    }
}
