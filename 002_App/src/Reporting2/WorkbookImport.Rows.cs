using System;
using System.Globalization;
using System.Linq;
using Resources;

namespace Reporting2;

public static partial class WorkbookImport
{
    /// <summary>
    /// Reads the review rows of the workbook's review sheet: every row below the first header row
    /// (the one naming both the status and drawing columns) that names a drawing. A drawing seen
    /// again, matched by its normalised reference, counts one more round. Review hours run from
    /// the submitted to the reviewed date and stay unset when either is missing.
    /// </summary>
    public static SheetResult Import(string path)
    {
        var sheet = PickSheet(path);
        var result = new SheetResult { SheetName = sheet.SheetName };
        var header = sheet.Rows.FindIndex(row => HeaderIndex(row).ContainsKey(StringDecoder.GetString37()) && HeaderIndex(row).ContainsKey(StringDecoder.GetString2413()));
        if (header < 0)
        {
            return result;
        }

        var columns = HeaderIndex(sheet.Rows[header]);
        foreach (var row in sheet.Rows.Skip(header + 1))
        {
            var reference = Cell(row, columns, StringDecoder.GetString2413());
            if (reference.Length == 0)
            {
                continue;
            }

            var submitted = Date(Cell(row, columns, StringDecoder.GetString2416()));
            var reviewed = Date(Cell(row, columns, StringDecoder.GetString2417()));
            result.Items.Add(new DrawingEntry
            {
                Reference = reference,
                Name = Cell(row, columns, StringDecoder.GetString2414()),
                Reviewer = Cell(row, columns, StringDecoder.GetString2415()),
                Status = Cell(row, columns, StringDecoder.GetString37()),
                SubmittedAt = submitted?.Ticks ?? 0,
                ReviewHours = (reviewed - submitted)?.TotalHours,
                Rounds = result.Items.Count(i => TextNormalizer.AreEquivalent(i.Reference, reference)) + 1
            });
        }

        return result;
    }

    private static DateTime? Date(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : null;
}
