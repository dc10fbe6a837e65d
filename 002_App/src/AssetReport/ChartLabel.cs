/*
 * Holds a chart label's caption and its X and Y offsets.
 */
namespace AssetReport
{
    public sealed class ChartLabel
    {
        public string Caption { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }
}
