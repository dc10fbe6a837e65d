using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Reporting;
using RevitSchema;

namespace AssetReport
{
    public static partial class SvgDrawing
    {
        /// <summary>
        /// The sheet's picture, in sheet millimetres (y up on the sheet, down in the picture), seen
        /// through frame (the whole sheet, or one viewport for a view drawn on its own): the sheet, the
        /// viewport boxes with their view names, and each placed element as a line, dot or box, in the
        /// highlight colour when tagged, the warn colour when only dimensioned, else muted. With
        /// markUntagged each untagged element gets a red ring and its id written beside it, the label
        /// moved round the ring until it meets no label already drawn.
        /// </summary>
        internal static string DrawSheet(SheetAnnotations sheet, ChartBounds frame, string cssClass, bool markUntagged)
        {
            double height = SheetHeight(sheet);
            double Y(double y) => height - y;
            var sb = new StringBuilder();
            sb.Append($"<svg class=\"{cssClass}\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"{Format(frame.Left)} {Format(frame.Top)} {Format(frame.Width)} {Format(frame.Height)}\">")
              .Append($"<rect x=\"0\" y=\"0\" width=\"{Format(SheetWidth(sheet))}\" height=\"{Format(height)}\" fill=\"{BackgroundColor}\" stroke=\"{MutedColor}\" stroke-width=\"1\"/>");
            var labels = new List<double[]>();
            foreach (var view in sheet.Views)
            {
                var b = view.Bounds;
                sb.Append($"<rect x=\"{Format(b.GetLeft())}\" y=\"{Format(Y(b.GetBottom() + b.GetHeight()))}\" width=\"{Format(b.GetWidth())}\" height=\"{Format(b.GetHeight())}\" fill=\"none\" stroke=\"{MutedColor}\" stroke-width=\"0.5\" stroke-dasharray=\"3 2\"/>")
                  .Append($"<text x=\"{Format(b.GetLeft())}\" y=\"{Format(Y(b.GetBottom()) + 6)}\" font-size=\"5\" fill=\"{MutedColor}\">{ValueFormatter.EncodeHtml(view.Name)}</text>");
                var tagged = view.TaggedIds();
                var dimensioned = view.DimensionedIds();
                // The annotated elements are drawn last, so that nothing drawn over them hides their colour.
                foreach (var p in view.Placements.OrderBy(p => tagged.Contains(p.GetElementId()) || dimensioned.Contains(p.GetElementId())))
                {
                    long id = p.GetElementId();
                    string color = tagged.Contains(id) ? HighlightColor : dimensioned.Contains(id) ? WarnColor : MutedColor;
                    if (p.GetKind() == PlacementKind.Line)
                        sb.Append($"<line x1=\"{Format(p.GetX1())}\" y1=\"{Format(Y(p.GetY1()))}\" x2=\"{Format(p.GetX2())}\" y2=\"{Format(Y(p.GetY2()))}\" stroke=\"{color}\" stroke-width=\"1\"/>");
                    else if (p.GetKind() == PlacementKind.Point)
                        sb.Append($"<circle cx=\"{Format(p.GetX1())}\" cy=\"{Format(Y(p.GetY1()))}\" r=\"{Format(Math.Max(1.0, p.GetSize() / 2.0))}\" fill=\"{color}\" fill-opacity=\"0.35\"/>");
                    else
                        sb.Append($"<rect x=\"{Format(p.GetX1())}\" y=\"{Format(Y(p.GetY2()))}\" width=\"{Format(p.GetX2() - p.GetX1())}\" height=\"{Format(p.GetY2() - p.GetY1())}\" fill=\"none\" stroke=\"{color}\" stroke-width=\"1\"/>");
                }
                if (!markUntagged) continue;
                var untagged = new HashSet<long>(view.Untagged().Select(e => e.Id));
                foreach (var p in view.Placements.Where(p => untagged.Contains(p.GetElementId())))
                {
                    double cx = (p.GetX1() + p.GetX2()) / 2.0, cy = Y((p.GetY1() + p.GetY2()) / 2.0);
                    string text = p.GetElementId().ToString(System.Globalization.CultureInfo.InvariantCulture);
                    double textWidth = text.Length * 3.6, textHeight = 6.0;
                    double[] box = null;
                    double x = cx, y = cy;
                    // Eight tries round the ring, starting at an angle the id fixes.
                    for (int turn = 0; turn < 8; turn++)
                    {
                        double angle = (Jitter(p.GetElementId(), turn) + 1.0) * Math.PI + turn * Math.PI / 4.0;
                        x = cx + Math.Cos(angle) * 9.0;
                        y = cy + Math.Sin(angle) * 9.0;
                        box = LabelBox(x, y, textWidth, textHeight, x >= cx);
                        if (!labels.Any(o => box[0] < o[2] && o[0] < box[2] && box[1] < o[3] && o[1] < box[3])) break;
                    }
                    labels.Add(box);
                    sb.Append($"<circle cx=\"{Format(cx)}\" cy=\"{Format(cy)}\" r=\"5\" fill=\"none\" stroke=\"{MarkColor}\" stroke-width=\"0.8\"/>")
                      .Append($"<text class=\"hand\" x=\"{Format(x)}\" y=\"{Format(y)}\" font-size=\"{Format(textHeight)}\" fill=\"{DangerColor}\" text-anchor=\"{(x >= cx ? "start" : "end")}\">{text}</text>");
                }
            }
            return sb.Append("</svg>").ToString();
        }

        /// <summary>The picture's legend: the colours of tagged, dimensioned and other elements, and the untagged mark.</summary>
        internal static string Key(bool markUntagged) =>
            "<div class=\"key\">" + string.Concat(new[] { (HighlightColor, "Tagged"), (WarnColor, "Dimensioned"), (MutedColor, "Not annotated") }
                .Concat(markUntagged ? new[] { (MarkColor, "Untagged (ringed)") } : Array.Empty<(string, string)>())
                .Select(k => $"<span class=\"key-i\"><i style=\"background:{k.Item1}\"></i>{k.Item2}</span>")) + "</div>";

        /// <summary>The sheet's width from its title block; without one, the viewports' right edge plus a margin.</summary>
        internal static double SheetWidth(SheetAnnotations sheet) =>
            sheet.WidthMm > 0 ? sheet.WidthMm : sheet.Views.Select(v => v.Bounds.GetLeft() + v.Bounds.GetWidth()).DefaultIfEmpty(0).Max() + 20.0;

        /// <summary>The sheet's height from its title block; without one, the viewports' top edge plus a margin.</summary>
        internal static double SheetHeight(SheetAnnotations sheet) =>
            sheet.HeightMm > 0 ? sheet.HeightMm : sheet.Views.Select(v => v.Bounds.GetBottom() + v.Bounds.GetHeight()).DefaultIfEmpty(0).Max() + 20.0;
    }
}
