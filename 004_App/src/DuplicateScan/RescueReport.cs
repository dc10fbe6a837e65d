using System.Collections.Generic;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan
{
    internal static class RescueReport
    {
        /// <summary>
        /// Builds the scope line from the enabled categories, then the separator, then the scope
        /// label.
        /// </summary>
        private static string DescribeScope(RescueOptions options)
        {
            var categories = new List<string>();
            if (options.ReportPipes) categories.Add(StringTable.PipesLabel());
            if (options.ReportDucts) categories.Add(StringTable.DuctsLabel());
            if (options.ReportConduits) categories.Add(StringTable.ConduitsLabel());
            if (options.ReportTrays) categories.Add(StringTable.TraysLabel());

            // With no category enabled, a fixed fallback text replaces an empty join.
            string categoryText = categories.Count == 0
                ? StringTable.GetString103()
                : string.Join(StringTable.GetString114(), categories);
            // Any non-null ElementIds list, even an empty one, takes precedence over
            // ReportFittings.
            string scopeText = options.ElementIds != null
                ? StringTable.SelectionScopeLabel()
                : options.ReportFittings ? StringTable.FittingsScopeLabel() : StringTable.DefaultScopeLabel();
            return categoryText + StringTable.ScopeSeparator() + scopeText;
        }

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
            /// All four categories are reported by default, while fittings, hidden-element skipping
            /// and a selection list are off or null.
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
