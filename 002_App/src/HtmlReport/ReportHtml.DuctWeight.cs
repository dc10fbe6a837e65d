/*
 * Builds the duct weight page and its CSV export from the same rows. The page sums weight, area
 * and run length over all rows and counts the rows whose method is "fail". It then writes one
 * collapsible table per group, with rows in the order given. The HTML sums are rounded once after
 * adding, each cell is rounded on its own, and the CSV writes the raw values. MethodName turns a
 * method code into the label that both outputs show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace HtmlReport
{
    public static partial class ReportHtml
    {
        /// <summary>
        /// The duct weight page: the total weight with its verdict (warn when an element could not
        /// be measured), a card per figure, the material settings as facts, then one table per group
        /// with its area and weight. A row's method picks its tag (m-revit, m-perim, m-geom, m-anal,
        /// m-fail); at most RowLimit rows are written per table, and its button copies every id.
        /// </summary>
        public static string DuctWeightPage(string modelTitle, string logoBase64, IEnumerable<(string Name, string Value)> facts,
            IList<(string Group, long Id, string Category, string Name, string Shape, double SizeMm, double Length, double Area, string Method, double Weight, string Notes)> rows)
        {
            // Only the exact method "fail" counts here, and this count drives the verdict, the
            // third card's "bad" class and each group's count mark. MethodName shows any other
            // unknown code as "Not measured" too, but such rows are not counted.
            int failed = rows.Count(r => r.Method == "fail");
            // An empty logo string skips both the watermark and the header image below, so the
            // page carries no image at all when no logo is given.
            string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;
            var b = new StringBuilder();
            b.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Duct weight - ").Append(Encode(modelTitle)).Append("</title><style>").Append(Styles).Append("</style></head><body>");
            if (logo.Length > 0) b.Append("<div class=\"wm\" style=\"background-image:url(").Append(logo).Append(")\"></div>");
            b.Append("<div class=\"page\"><header><div class=\"logo\">");
            if (logo.Length > 0) b.Append("<img src=\"").Append(logo).Append("\" alt=\"\">");
            // The stamp uses the local clock at build time, so two builds from the same rows
            // differ only here.
            b.Append("<div><div class=\"logo-text\">AlriLin</div><div class=\"logo-sub\">").Append(Encode(modelTitle)).Append("</div></div></div>")
                .Append("<div class=\"header-right\"><span class=\"badge-type\">Duct weight</span><span class=\"header-date\">")
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).Append("</span></div></header>");
            // The total is rounded after summing, so it need not equal the sum of the rounded row
            // cells: three rows of 0.004 kg each show 0.00, while the total 0.012 shows 0.01.
            b.Append("<section class=\"hero\"><div><h1>").Append(Encode(modelTitle)).Append("</h1><p>").Append(FormatInteger(rows.Count)).Append(" element(s)</p>")
                .Append("<div class=\"total\"><b>").Append(FormatDecimal(Math.Round(rows.Sum(r => r.Weight), 2))).Append("</b><span>kg</span></div>")
                .Append("<div class=\"verdict ").Append(failed == 0 ? "good" : "warn").Append("\">")
                .Append(failed == 0 ? "Every element was measured." : FormatInteger(failed) + " element(s) could not be measured and weigh nothing here.").Append("</div></div><div class=\"kpi-row\">");
            // The three cards show sheet area, run length and the number not measured; only the
            // last gets "bad", and only when something failed.
            AppendRow(FormatDecimal(Math.Round(rows.Sum(r => r.Area), 2)), "m² sheet", "", b);
            AppendRow(FormatDecimal(Math.Round(rows.Sum(r => r.Length), 2)), "m run", "", b);
            AppendRow(FormatInteger(failed), "Not measured", failed == 0 ? "" : "bad", b);
            b.Append("</div></section><main class=\"content\"><div class=\"section-title\">Settings</div><div class=\"facts\">");
            foreach (var fact in facts) AppendListItem(Encode(fact.Name), Encode(fact.Value), b);
            b.Append("</div>");
            // n numbers the groups in the order they are met, giving g0, g1, and so on. The same
            // id names the toggle call, the chevron chv_g0 and the body body_g0, so all three must
            // be built from it.
            int n = 0;
            // GroupBy keeps groups in the order their first row appears and keeps each group's
            // rows in input order.
            foreach (var group in rows.GroupBy(r => r.Group))
            {
                string id = "g" + n++;
                b.Append("<div class=\"section\"><div class=\"section-header\" onclick=\"toggle('").Append(id).Append("')\"><span class=\"section-title-text\">").Append(Encode(group.Key))
                    .Append("<span class=\"section-why\">").Append(FormatDecimal(Math.Round(group.Sum(r => r.Area), 2))).Append(" m², ").Append(FormatDecimal(Math.Round(group.Sum(r => r.Weight), 2)))
                    .Append(" kg</span></span><span><span class=\"section-count").Append(group.Any(r => r.Method == "fail") ? " bad" : "").Append("\">").Append(FormatInteger(group.Count()))
                    .Append("</span> <span class=\"chevron\" id=\"chv_").Append(id).Append("\">&#9660;</span></span></div><div id=\"body_").Append(id)
                    .Append("\"><table class=\"dt\"><thead><tr><th>ID</th><th>Name</th><th>Category</th><th>Shape</th><th class=\"td-num\">Size mm</th><th class=\"td-num\">Length m</th>")
                    .Append("<th class=\"td-num\">Area m²</th><th>Method</th><th class=\"td-num\">Weight kg</th><th>Notes</th></tr></thead><tbody>");
                // Only the first RowLimit rows are written. The copy button below still receives
                // every id of the group, and the label shows shown / total: with RowLimit 100 and
                // 250 rows it reads "100 / 250".
                foreach (var row in group.Take(RowLimit))
                {
                    // Invariant formatting keeps the id a plain digit string, since it is also
                    // written inside the JavaScript copyId call.
                    string rowId = row.Id.ToString(CultureInfo.InvariantCulture);
                    // The method code forms the tag class m-revit, m-fail and so on. Size is
                    // rounded to whole millimetres with the default to-even rule, so 12.5 gives
                    // 12.
                    b.Append("<tr><td class=\"td-id\" onclick=\"copyId('").Append(rowId).Append("')\">").Append(rowId).Append("</td><td class=\"td-name\">").Append(Encode(row.Name))
                        .Append("</td><td class=\"td-extra\">").Append(Encode(row.Category)).Append("</td><td class=\"td-extra\">").Append(Encode(row.Shape))
                        .Append("</td><td class=\"td-num\">").Append(FormatNumber(Math.Round(row.SizeMm))).Append("</td><td class=\"td-num\">").Append(FormatDecimal(Math.Round(row.Length, 2)))
                        .Append("</td><td class=\"td-num\">").Append(FormatDecimal(Math.Round(row.Area, 2))).Append("</td><td><span class=\"m m-").Append(row.Method).Append("\">").Append(MethodName(row.Method))
                        .Append("</span></td><td class=\"td-num\">").Append(FormatDecimal(Math.Round(row.Weight, 2))).Append("</td><td class=\"td-extra\">").Append(Encode(row.Notes)).Append("</td></tr>");
                }
                // copyAll gets the full comma-joined id list plus the group's count, even when the
                // table shows fewer rows.
                b.Append("</tbody></table><div class=\"section-actions\"><button class=\"copy-all-btn\" onclick=\"copyAll('")
                    .Append(string.Join(",", group.Select(r => r.Id.ToString(CultureInfo.InvariantCulture)))).Append("',").Append(FormatInteger(group.Count()))
                    .Append(")\">Copy all IDs</button><span class=\"section-actions-label\">").Append(FormatInteger(Math.Min(group.Count(), RowLimit))).Append(" / ")
                    .Append(FormatInteger(group.Count())).Append("</span></div></div></div>");
            }
            // The toast element and the inline scripts come after the page body, so the toggle and
            // copy handlers used above exist once the page loads.
            b.Append("</main><footer>AlriLin</footer></div><div class=\"toast\" id=\"toast\"></div><script>").Append(Scripts).Append("</script></body></html>");
            return b.ToString();
        }

        /// <summary>The same rows as CSV, one line per element after a header line.</summary>
        public static string DuctWeightCsv(IEnumerable<(string Group, long Id, string Category, string Name, string Shape, double SizeMm, double Length, double Area, string Method, double Weight, string Notes)> rows)
        {
            // The header names eleven columns, matching the eleven values joined for each row.
            var b = new StringBuilder("Group,Id,Category,Name,Shape,Size mm,Length m,Area m2,Method,Weight kg,Notes\n");
            foreach (var r in rows)
            {
                // Text fields go through EscapeCsv, while numbers are written unrounded in
                // invariant culture, so "." is always the decimal mark. The method is written as
                // its display name, not its code.
                b.Append(string.Join(",", EscapeCsv(r.Group), r.Id.ToString(CultureInfo.InvariantCulture), EscapeCsv(r.Category), EscapeCsv(r.Name), EscapeCsv(r.Shape),
                    r.SizeMm.ToString(CultureInfo.InvariantCulture), r.Length.ToString(CultureInfo.InvariantCulture), r.Area.ToString(CultureInfo.InvariantCulture),
                    MethodName(r.Method), r.Weight.ToString(CultureInfo.InvariantCulture), EscapeCsv(r.Notes))).Append('\n');
            }
            return b.ToString();
        }

        /// <summary>
        /// Four codes have names; anything else, including "fail" and null, falls to the default
        /// arm.
        /// </summary>
        private static string MethodName(string method) => method switch
        {
            "revit" => "Area parameter",
            "perim" => "Perimeter × length",
            "anal" => "Transition ends",
            "geom" => "Geometry",
            _ => "Not measured"
        };
    }
}
