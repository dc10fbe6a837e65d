/*
 * Holds the choices for one report: project name, layout, output folder and file name, and which
 * parts to show. Default text comes from the string table.
 */
using App.Strings;
using ElementFilter2 = HostTypes.ElementFilter2;

namespace DuplicateScan
{
    internal sealed class ReportOptions
    {
        public string ProjectName { get; set; } = StringTable.GetString2992();

        public ElementFilter2 Layout { get; set; } = new ElementFilter2();

        public string OutputFolder { get; set; } = StringTable.GetString3490();

        public string OutputFileName { get; set; } = StringTable.GetString3491();

        /// <summary>
        /// Header, totals, summary, units, date and logo start on; notes, signature and page
        /// numbers start off.
        /// </summary>
        public bool ShowHeader { get; set; } = true;

        public bool ShowTotals { get; set; } = true;

        public bool ShowSummary { get; set; } = true;

        public bool ShowUnits { get; set; } = true;

        public bool ShowNotes { get; set; }

        public bool ShowSignature { get; set; }

        public bool ShowDate { get; set; } = true;

        public bool ShowPageNumbers { get; set; }

        public bool ShowLogo { get; set; } = true;
    }
}
