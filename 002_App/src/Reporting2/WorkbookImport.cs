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
        var names = WorkbookReader.ReadCellTexts(path);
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

        public bool HasItems => Items.Count > 0;
    }
}
