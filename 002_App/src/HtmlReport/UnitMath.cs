/*
 * Unit constants and one helper, AbsolutePlusOne, live here. It returns Math.Abs(value) plus
 * UnitFactor (1.0), so -2.5 gives 3.5.
 */
using System;
using System.Collections.Generic;

namespace HtmlReport
{
    public static class UnitMath
    {
        public const double MillimetresPerFoot = 304.8;
        public const double UnitFactor = 1.0;

        public static double AbsolutePlusOne(double value) => Math.Abs(value) + UnitFactor;

        private sealed class GridIndex
        {
            private readonly Dictionary<(int, int, int), List<int>> cells;
            private readonly double cellSize;
        }
    }
}
