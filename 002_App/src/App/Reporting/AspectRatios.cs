/*
 * Measures how elongated a rectangle is and checks that shape against a limit of four to one.
 */
using System;

using System.Globalization;

using Resources;

namespace App.Reporting
{
    public static class AspectRatios
    {
        public const double MaxAspectRatio = 4d;
        public const double FullScale = 100d;

        /// <summary>Ratio of the longer side to the shorter one; infinite when either side is not positive.</summary>
        public static double AspectRatio(double width, double height)
        {
            if (width <= 0d || height <= 0d)
            {
                return double.PositiveInfinity;
            }
            return Math.Max(width, height) / Math.Min(width, height);
        }

        /// <summary>
        /// The bound is a hair above 4 so floating-point rounding cannot reject an exact 4:1 shape;
        /// e.g. 400 by 100 gives 4 and passes, while any non-positive side gives infinity and
        /// fails.
        /// </summary>
        public static bool IsWithinTolerance(double width, double height) => AspectRatio(width, height) <= 4.000000001;

        private static string FormatRounded(double value) =>
            Math.Round(value).ToString(StringDecoder.GetString23(), CultureInfo.InvariantCulture);
    }
}
