/*
 * Plain data for a report entry: optional text fields, a Start/End pair, a header flag and a row
 * list with a handled counter.
 */
namespace Reporting
{
    public sealed partial class ReportEntry
    {
        public string? Title { get; set; }

        public string? Subtitle { get; set; }

        public string? Author { get; set; }

        public string? Notes { get; set; }

        public string? Footer { get; set; }

        public int Start { get; set; }

        public int End { get; set; }

        public bool IsHeader { get; set; }

        public string? Summary { get; set; }

        public List<string> Rows { get; set; } = new List<string>();

        public int HandledRows { get; set; }

        public int RowCount => Rows.Count;

        /// <summary>
        /// HandledRows is not tied to Rows, so a value above the row count makes this negative.
        /// </summary>
        public int Remaining => RowCount - HandledRows;
    }
}
