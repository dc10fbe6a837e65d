/*
 * Turns connector-rescue results into an HTML report. It computes three summary counts and two
 * tables, then hands them with the title, scope text and logo to the HTML report writer. Feet
 * values are converted to millimetres with two decimals at most. RescueOptions supplies the header
 * and the flags that drive the scope text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan
{
    internal static class RescueReport
    {
        /// <summary>
        /// Example: pipes and ducts enabled, ElementIds null and fittings off gives the pipes and
        /// ducts labels joined by the list separator, then the scope separator and the default
        /// scope label.
        /// </summary>
        private static string DescribeScope(RescueOptions options)
        {
            var categories = new List<string>();
            if (options.ReportPipes) categories.Add(StringTable.PipesLabel());
            if (options.ReportDucts) categories.Add(StringTable.DuctsLabel());
            if (options.ReportConduits) categories.Add(StringTable.ConduitsLabel());
            if (options.ReportTrays) categories.Add(StringTable.TraysLabel());

            // With no category enabled, a fixed fallback label replaces the list.
            string categoryText = categories.Count == 0
                ? StringTable.GetString103()
                : string.Join(StringTable.GetString114(), categories);
            // A selection set takes precedence over the fittings flag when choosing the scope
            // label.
            string scopeText = options.ElementIds != null
                ? StringTable.SelectionScopeLabel()
                : options.ReportFittings ? StringTable.FittingsScopeLabel() : StringTable.DefaultScopeLabel();
            return categoryText + StringTable.ScopeSeparator() + scopeText;
        }

        /// <summary>
        /// The report page: the title from the options, the model and scope, the counts, then the
        /// matching pairs (reconnected or still open) and the open connectors nothing matched.
        /// Sizes, gaps and positions are in millimetres.
        /// </summary>
        internal static string Build(string modelTitle, RescueOptions options, IList<HostTypes.ConnectorElement> open,
            IList<(HostTypes.ConnectorElement A, HostTypes.ConnectorElement B, double Gap)> pairs, string logoBase64)
        {
            // Every connector on either side of any pair is collected, so the unmatched table
            // lists only open connectors that appear in no pair; membership uses the connector
            // type's own equality.
            var paired = new HashSet<HostTypes.ConnectorElement>(pairs.SelectMany(p => new[] { p.A, p.B }));
            // The Reconnected count and the Status column look only at side A of each pair.
            return Reporting.HtmlReportWriter.Render(options.Header, modelTitle + " - " + DescribeScope(options), logoBase64,
                new[] { (open.Count, "Open connectors"), (pairs.Count, "Matching pairs"), (pairs.Count(p => p.A.Connected), "Reconnected") },
                new[]
                {
                    ("Matching pairs", new[] { "Connector", "Status", "Matched with", "Profile (mm)", "Gap (mm)", "Position (mm)" },
                        pairs.Select(p => new[] { Describe(p.A), p.A.Connected ? "Reconnected" : "Open", Describe(p.B), Profile(p.A), Millimeters(p.Gap), Position(p.A) })),
                    ("Unmatched open connectors", new[] { "Connector", "Status", "Profile (mm)", "Position (mm)" },
                        open.Where(c => !paired.Contains(c)).Select(c => new[] { Describe(c), "Open", Profile(c), Position(c) })),
                });
        }

        private static string Describe(HostTypes.ConnectorElement c) =>
            $"{c.ElementId} #{c.ConnectorId} {c.CategoryName}: {c.TypeName}";

        /// <summary>Round profiles by diameter, the others as width x height.</summary>
        private static string Profile(HostTypes.ConnectorElement c) =>
            c.Shape == HostTypes.ProfileShape.Round
                ? c.Shape + " " + Millimeters(2 * c.WidthOrRadius)
                : c.Shape + " " + Millimeters(c.WidthOrRadius) + " x " + Millimeters(c.Height);

        private static string Position(HostTypes.ConnectorElement c) =>
            string.Join(", ", new[] { c.Origin.X, c.Origin.Y, c.Origin.Z }.Select(Millimeters));

        /// <summary>
        /// Invariant culture keeps a dot as decimal separator, and "0.##" trims trailing zeros: 1
        /// ft gives "304.8", 1/3 ft gives "101.6".
        /// </summary>
        private static string Millimeters(double feet) =>
            (feet * ConnectorGeometry.FeetToMillimeters).ToString("0.##", CultureInfo.InvariantCulture);

        public sealed class RescueOptions
        {
            public HostTypes.ElementFilter2 Filter { get; set; }
            public string Header { get; set; }
            public string Prefix { get; set; }
            public string Suffix { get; set; }
            public bool ReportPipes { get; set; }
            public bool ReportDucts { get; set; }
            public bool ReportConduits { get; set; }
            public bool ReportTrays { get; set; }
            public bool ReportFittings { get; set; }
            public ICollection<ElementId> ElementIds { get; set; }
            public bool SkipHidden { get; set; }

            /// <summary>
            /// Defaults report all four curve categories with fittings off; ElementIds stays null,
            /// which selects the whole-model scope label, and SkipHidden stays false.
            /// </summary>
            public RescueOptions()
            {
                Filter = new HostTypes.ElementFilter2();
                Header = StringTable.DefaultHeader();
                Prefix = StringTable.DefaultPrefix();
                Suffix = StringTable.DefaultSuffix();
                ReportPipes = true;
                ReportDucts = true;
                ReportConduits = true;
                ReportTrays = true;
            }
        }
    }
}
