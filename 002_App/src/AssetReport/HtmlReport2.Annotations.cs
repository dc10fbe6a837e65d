/*
 * Renders the sheet annotations report as one HTML string. Totals come first from the rows of
 * every view on every sheet, then an optional per-category bar card. After that comes one
 * collapsible section per sheet, with SvgDrawing pictures and a table. Untagged elements are
 * gathered only when options.MarkUntagged is set, so every count and list of them is zero or empty
 * otherwise. Text passes through E before it is written. IdChip gives each element id a
 * click-to-copy chip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RevitSchema;

namespace AssetReport
{
    public static partial class HtmlReport2
    {
        /// <summary>
        /// The sheet annotations report: the counts up top, the tags per category (options.CountTagsPerCategory),
        /// then one collapsible section per sheet with its picture, each chosen view (options.ViewNames)
        /// drawn on its own, and a table of the tags and dimensions with the elements they annotate as id
        /// chips; with options.MarkUntagged the untagged elements are marked on the pictures and listed
        /// with a copy-all button. Tables are capped at Cap rows.
        /// </summary>
        internal static string BuildAnnotationReport(string modelTitle, IList<SheetAnnotations> sheets, DuplicateScan.ExportOptions options, string logoBase64)
        {
            const string title = "Sheet annotations";
            // Any row that is not a tag counts as a dimension, so the two KPIs always add up to
            // rows.Count.
            var rows = sheets.SelectMany(s => s.Views).SelectMany(v => v.Rows).ToList();
            int tags = rows.Count(r => r.IsTag), dimensions = rows.Count - tags;
            // With marking off, this stays 0, so the Untagged KPI reads 0 and the total card still
            // gets the "clean" class.
            int untagged = options.MarkUntagged ? sheets.SelectMany(s => s.Views).Sum(v => v.Untagged().Count) : 0;
            string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;

            var sb = new StringBuilder();
            // The stylesheet and script are embedded in the head, which keeps the file
            // self-contained.
            sb.Append($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)} - {E(modelTitle)}</title><style>{Css}</style><script>{Js}</script></head><body>");
            if (logo.Length > 0) sb.Append($"<div class=\"wm\" style=\"background-image:url('{logo}')\"></div>");
            sb.Append("<div class=\"page\"><header><div class=\"logo\">");
            if (logo.Length > 0) sb.Append($"<img src=\"{logo}\" alt=\"\">");
            // The header date is the local time at which the report is built.
            sb.Append($"<div><div class=\"logo-text\">{E(title)}</div><div class=\"logo-sub\">{E(modelTitle)}</div></div></div>")
              .Append($"<div class=\"header-right\"><span class=\"badge-type\">Report</span><span class=\"header-date\">{DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}</span></div></header>");
            sb.Append($"<div class=\"hero\"><div><h1>{E(modelTitle)}</h1><p>{E(sheets.Count)} sheets</p>")
              .Append($"<div class=\"total{(untagged == 0 ? " clean" : "")}\"><b>{E(rows.Count)}</b><span>tags and dimensions</span></div>");
            // The verdict line appears only when untagged elements were looked for.
            if (options.MarkUntagged)
                sb.Append(untagged == 0 ? "<div class=\"verdict good\">Every element drawn on the sheets is tagged.</div>"
                    : $"<div class=\"verdict warn\">{E(untagged)} elements drawn on the sheets have no tag in their view; they are ringed in red.</div>");
            sb.Append("</div><div class=\"kpi-row\">");
            foreach (var (value, label) in new[] { (tags, "Tags"), (dimensions, "Dimensions"), (untagged, "Untagged") })
                sb.Append($"<div class=\"kpi\"><div class=\"kpi-val\">{E(value)}</div><div class=\"kpi-label\">{label}</div></div>");
            sb.Append("</div></div><div class=\"content\"><div class=\"facts\">");
            AppendCell(sb, "Sheets", E(sheets.Count));
            AppendCell(sb, "Views", E(sheets.Sum(s => s.Views.Count)));
            // An empty category filter is shown as "All".
            AppendCell(sb, "Categories", options.CategoryNames.Count == 0 ? "All" : E(string.Join(", ", options.CategoryNames)));
            sb.Append("</div>");

            if (options.CountTagsPerCategory && tags > 0)
            {
                // This counts the targets of tags, not the tags themselves, so a tag on two
                // elements counts twice. The list is sorted by descending count, so perCategory[0]
                // is the longest bar. Widths use integer division: with a maximum of 40, a count
                // of 15 gives 1500 / 40 = 37%.
                var perCategory = rows.Where(r => r.IsTag).SelectMany(r => r.Targets).GroupBy(t => t.Category).OrderByDescending(g => g.Count()).ToList();
                sb.Append("<div class=\"card\"><h3>Tags per category</h3>");
                foreach (var g in perCategory)
                    sb.Append($"<div class=\"bar-row\"><div class=\"bar-top\"><span>{E(g.Key)}</span><b>{E(g.Count())}</b></div><div class=\"bar\"><i style=\"width:{E(100 * g.Count() / perCategory[0].Count())}%\"></i></div></div>");
                sb.Append("</div>");
            }

            sb.Append("<div class=\"section-title\">Sheets</div>");
            // The legend is built once and placed at the top of every sheet picture.
            string key = SvgDrawing.Key(options.MarkUntagged);
            for (int i = 0; i < sheets.Count; i++)
            {
                SheetAnnotations sheet = sheets[i];
                // Each row is paired with its view's name for the View column.
                var sheetRows = sheet.Views.SelectMany(v => v.Rows.Select(r => (View: v.Name, Row: r))).ToList();
                // When marking is off this is empty, so no untagged rows, count or copy button are
                // written.
                var missing = options.MarkUntagged ? sheet.Views.SelectMany(v => v.Untagged().Select(t => (View: v.Name, Target: t))).ToList() : new();
                // Section ids are "s" plus the sheet index, for example toggle('s2'), chv_s2 and
                // body_s2.
                sb.Append($"<div class=\"section\"><div class=\"section-header\" onclick=\"toggle('s{i}')\"><div><span class=\"section-title-text\">{E(sheet.Label)}</span>")
                  .Append($"<span class=\"section-why\">{E(sheet.Views.Count)} views, {E(sheetRows.Count(r => r.Row.IsTag))} tags, {E(sheetRows.Count(r => !r.Row.IsTag))} dimensions</span></div>")
                  .Append(options.MarkUntagged ? $"<span class=\"section-count\">{E(missing.Count)} untagged</span>" : "")
                  .Append($"<span class=\"chevron\" id=\"chv_s{i}\">&#9660;</span></div><div id=\"body_s{i}\"><div class=\"pic\">{key}");
                // The whole-sheet frame spans from the default Left and Top to the sheet's width
                // and height.
                var whole = new ChartBounds { Title = sheet.Label, Right = SvgDrawing.SheetWidth(sheet), Bottom = SvgDrawing.SheetHeight(sheet), Index = i };
                sb.Append(SvgDrawing.DrawSheet(sheet, whole, "sheet", options.MarkUntagged));
                foreach (var view in sheet.Views.Where(v => options.ViewNames.Contains(v.Name)))
                {
                    var b = view.Bounds;
                    // The view's bottom edge is turned into a top-down position against the sheet
                    // height. With a sheet 600 high and a view with bottom 100 and height 200, Top
                    // is 300 and Bottom is 500. Only views named in options.ViewNames are drawn.
                    var frame = new ChartBounds { Title = view.Name, Left = b.GetLeft(), Right = b.GetLeft() + b.GetWidth(), Top = whole.Bottom - b.GetBottom() - b.GetHeight(), Bottom = whole.Bottom - b.GetBottom(), Index = i };
                    sb.Append($"<div class=\"vwbox\"><div class=\"vwname\">{E(frame.Title)}</div>{SvgDrawing.DrawSheet(sheet, frame, "vw", options.MarkUntagged)}</div>");
                }
                sb.Append("</div><table class=\"dt\">");
                // The header row is written only when options.IncludeHeaders is set.
                if (options.IncludeHeaders)
                    sb.Append("<thead><tr><th>Annotation</th><th>View</th><th>Annotates</th><th>Category</th><th>Element</th></tr></thead>");
                sb.Append("<tbody>");
                // Annotation rows use the Cap first.
                foreach (var (viewName, row) in sheetRows.Take(Cap))
                {
                    sb.Append($"<tr><td><span class=\"tag\">{(row.IsTag ? "Tag" : "Dimension")}</span> {IdChip(row.Id, "id-keep")}</td><td class=\"td-extra\">{E(viewName)}</td>")
                      .Append($"<td class=\"td-name\">{string.Join("<br>", row.Targets.Select(t => E(t.Label)))}</td><td class=\"td-extra\">{string.Join("<br>", row.Targets.Select(t => E(t.Category)))}</td>")
                      .Append($"<td>{string.Join("", row.Targets.Select(t => IdChip(t.Id, "id-keep")))}</td></tr>");
                }
                // Untagged rows fill only the room left under the Cap: with Cap 500 and 480 rows,
                // 20 are shown. When there are Cap rows or more, Math.Max gives 0 and none are
                // shown.
                foreach (var (viewName, target) in missing.Take(Math.Max(0, Cap - sheetRows.Count)))
                {
                    sb.Append($"<tr><td><span class=\"tag\">No tag</span></td><td class=\"td-extra\">{E(viewName)}</td><td class=\"td-name\">{E(target.Label)}</td><td class=\"td-extra\">{E(target.Category)}</td><td>{IdChip(target.Id, "id-go")}</td></tr>");
                }
                sb.Append("</tbody></table>");
                // The copy button lists every untagged id, including those cut off from the table,
                // joined with commas, and passes their count to copyAll.
                if (missing.Count > 0)
                {
                    string ids = string.Join(",", missing.Select(m => m.Target.Id.ToString(CultureInfo.InvariantCulture)));
                    sb.Append($"<div class=\"section-actions\"><span class=\"section-actions-label\">{E(missing.Count)} untagged elements</span><button class=\"copy-all-btn\" onclick=\"copyAll('{ids}',{E(missing.Count)})\">Copy IDs</button></div>");
                }
                sb.Append("</div></div>");
            }
            sb.Append($"</div><footer>{E(title)} &middot; {E(modelTitle)}</footer></div><div class=\"toast\" id=\"toast\"></div></body></html>");
            return sb.ToString();
        }

        /// <summary>An element id as a chip that copies the id when clicked.</summary>
        private static string IdChip(long id, string cls)
        {
            // The invariant culture keeps the id free of culture-specific formatting, so the chip
            // text and the copied value match.
            string text = id.ToString(CultureInfo.InvariantCulture);
            return $"<span class=\"id {cls}\" onclick=\"copyId('{text}')\">{text}</span>";
        }
    }
}
