/*
 * Options for the weight calculation; DuctAreaCalculator.Calculate reads the gauge, the flex-duct
 * and fitting switches, and the rounding flag.
 */
using System.Collections.Generic;
using GroupingMode = HostTypes.GroupingMode;

namespace DuplicateScan
{
    internal sealed class WeightSettings
    {
        /// <summary>
        /// Calculate truncates this to an int; the default of 5 picks the sixth-thinnest gauge.
        /// </summary>
        public double GaugeIndex { get; set; } = 5d;

        public GroupingMode Grouping { get; set; }

        public List<string> ExcludedFamilies { get; set; } = new List<string>();

        public bool UseInsulation { get; set; }

        public bool IncludeFittings { get; set; }

        public bool IncludeFlexDucts { get; set; }

        public bool ShowWarnings { get; set; } = true;

        public bool RoundDownWeights { get; set; } = true;

        public bool ExportCsv { get; set; }

        public bool IncludeHangers { get; set; } = true;
    }
}
