/*
 * Holds a chart's edges, pivot, scale, title and index as settable values, and derives its width,
 * height and a positive-scale check from them.
 */
using System;

namespace AssetReport
{
    public sealed class ChartBounds
    {
        public string Title { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double PivotX { get; set; }
        public double PivotY { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public int Index { get; set; }

        public double Width
        {
            // Clamped to at least 1, so a zero or reversed span gives 1, for example Left 5 and
            // Right 3; Height does the same with Top and Bottom.
            get { return Math.Max(1.0, Right - Left); }
        }

        public double Height
        {
            get { return Math.Max(1.0, Bottom - Top); }
        }

        public bool HasValidScale
        {
            get { return ScaleX > 0.0 && ScaleY > 0.0; }
        }
    }
}
