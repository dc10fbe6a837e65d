/*
 * Shared helpers for SVG markup: fixed colour, spacing and size constants, culture-invariant
 * number formatting, a repeatable offset derived from an id, label bounding boxes, and appending a
 * two-part element to a StringBuilder.
 */
using System;
using System.Globalization;
using System.Text;
using Resources;

namespace AssetReport
{
    public static partial class SvgDrawing
    {
        private const string DangerColor = "#ff4d6d";
        private const string WarnColor = "#f97316";
        private const string HighlightColor = "#ffd23f";
        private const string MutedColor = "#5a7090";
        private const string BackgroundColor = "#080c14";
        private const string MarkColor = "#ff4d6d";
        public const int DefaultSpacing = 150;
        private const int SizeLimit = 1200;

        private static string Format(double value)
        {
            return value.ToString(StringDecoder.GetString1737(), CultureInfo.InvariantCulture);
        }

        private static double Jitter(long id, int salt)
        {
            // Maps id and salt to a repeatable offset in [-1, 1). For id 1 and salt 0, 2654435761
            // % 2000 is 1761, so the result is 0.761.
            return Math.Abs(id * 2654435761L + salt * 40503L) % 2000L / 1000.0 - 1.0;
        }

        private static double[] LabelBox(double x, double y, double width, double height, bool startAnchored)
        {
            // Returns left, top, right and bottom. With startAnchored the box extends right of x,
            // otherwise left of it, and it runs 0.9 height above y and 0.5 below.
            return new double[]
            {
                startAnchored ? x : x - width,
                y - height * 0.9,
                startAnchored ? x + width : x,
                y + height * 0.5
            };
        }

        private static void AppendElement(StringBuilder sb, string first, string second)
        {
            sb.Append(StringDecoder.GetString4394() + first + StringDecoder.GetString4395() + second + StringDecoder.GetString164());
        }
    }
}
