/*
 * Two plain data holders: a settings bag for a report and one record per reported item. Neither
 * has logic beyond property storage and one private list-joining helper.
 */
using System.Collections.Generic;
using System.Linq;

namespace Reporting2
{
    public sealed class ReportOptions
    {
        /// <summary>
        /// Strings default to empty and numbers and flags to zero and false, so an unset option is
        /// never null.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        public long Width2 { get; set; }
        public long LastId { get; set; }
        public string Label { get; set; } = string.Empty;
        public double Threshold { get; set; }
        public string Prefix { get; set; } = string.Empty;
        public string Suffix { get; set; } = string.Empty;
        public bool IsEnabled { get; set; }
        public bool IsVisible { get; set; }
        public int Limit { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// These string properties have no initializer, so unlike ReportOptions they start as null.
    /// </summary>
    public sealed class ReportRecord
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Category { get; set; }
        public string Owner { get; set; }
        public string Notes { get; set; }
        public double Hours { get; set; }
        public bool IsSelected { get; set; }
        public bool IsHidden { get; set; }

        private static string JoinList(List<string> c)
        {
            // Joins with commas except before the last item, which takes " and ". ["a","b","c"]
            // gives "a, b and c", one item is returned as is, and none gives "".
            return c.Count switch
            {
                0 => string.Empty,
                1 => c[0],
                _ => string.Join(", ", c.Take(c.Count - 1)) + " and " + c.Last(),
            };
        }
    }
}
