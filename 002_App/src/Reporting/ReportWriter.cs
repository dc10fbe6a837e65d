/*
 * Builds one self-contained HTML page of cable lengths from element records and issue records,
 * with the style sheet, script and a CSV download embedded in the page. BuildCableReport writes
 * everything into a single StringBuilder and hands it to Section and Card through small struct
 * wrappers, so the page's element order is exactly the order of the calls. Text from records is
 * encoded with Clean before it is inserted, and numbers are formatted with invariant culture
 * through N and a local L. The script's toggle, copy and toast functions depend on ids the builder
 * emits: a body_ div per category and one toast element written at the very end.
 */
using System.Globalization;
using System.Text;
using Resources;

namespace Reporting
{
    /// <summary>
    /// BuildCableReport is the only public member; the constants, helpers and buffer structs are
    /// private.
    /// </summary>
    public static class ReportWriter
    {
        /// <summary>
        /// Caps the rows shown in each category's table. Counts, copy-all lists and the CSV are
        /// built from the full data, not from this cap.
        /// </summary>
        const int MaxRows = 800;

        /// <summary>
        /// Style sheet is emitted as one literal. The script toggles classes and ids defined here,
        /// and the print rule hides the copy buttons and action bars, so renaming a selector means
        /// updating both.
        /// </summary>
        const string style =
":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;" +
"--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;" +
"--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);" +

"--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\n" +
"*{box-sizing:border-box;margin:0;padding:0}\n" +
"body{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;" +
"background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);" +
"background-size:40px 40px}\n" +
".wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\n" +
".page{position:relative;z-index:1}\n" +
"header{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);" +
"border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\n" +
".logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\n" +
".logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\n" +
".header-right{display:flex;align-items:center;gap:20px}\n" +
".badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;" +
"background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\n" +
".header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\n" +
".hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;" +
"display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\n" +
".hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\n" +
".hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\n" +
".total{margin-top:18px;display:flex;align-items:baseline;gap:14px}\n" +
".total b{font-family:var(--fm);font-size:44px;font-weight:600;color:var(--accent);line-height:1}\n" +
".total.clean b{color:var(--pass)}\n" +
".total span{font-size:14px;color:var(--muted)}\n" +
".verdict{margin-top:14px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);" +
"background:var(--surface);font-size:14px;max-width:780px;line-height:1.6}\n" +
".verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}\n" +
".kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:500px}\n" +
".kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\n" +
".kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}\n" +
".kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\n" +
".content{max-width:1400px;margin:0 auto;padding:32px}\n" +
".section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;" +
"display:flex;align-items:center;gap:10px}\n" +
".section-title::after{content:'';flex:1;height:1px;background:var(--border)}\n" +
".facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n" +
".fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}\n" +
".fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}\n" +
".note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;" +
"color:var(--muted);line-height:1.6;margin-bottom:34px}\n" +
".note b{color:var(--text)}\n" +
".card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:34px}\n" +
".card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;" +
"border-bottom:1px solid var(--border)}\n" +
".bar-row{padding:9px 18px;border-bottom:1px solid rgba(255,255,255,0.04)}.bar-row:last-child{border-bottom:none}\n" +
".bar-top{display:flex;justify-content:space-between;gap:12px;font-size:13px;margin-bottom:5px}\n" +
".bar-top b{font-family:var(--fm);font-weight:600;color:var(--accent);white-space:nowrap}\n" +
".bar{height:5px;background:rgba(255,255,255,0.06);border-radius:3px;overflow:hidden}\n" +
".bar i{display:block;height:100%;background:linear-gradient(90deg,var(--accent),var(--accent2));border-radius:3px}\n" +
".dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\n" +
".dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;" +
"border-bottom:1px solid var(--border);white-space:nowrap}\n" +
".dt thead th.td-num{text-align:right}\n" +
".dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\n" +
".dt td{padding:8px 14px;vertical-align:top}\n" +
".td-name{color:var(--text);font-weight:600}\n" +
".td-extra{color:var(--muted)}\n" +
".td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}\n" +
".id{display:inline-block;margin:1px 4px 1px 0;padding:2px 8px;border-radius:3px;font-size:11px;cursor:pointer;white-space:nowrap}\n" +
".id-keep{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n" +
".id-go{background:rgba(255,77,109,0.14);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n" +
".id-block{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n" +
".id:hover{filter:brightness(1.35)}\n" +
".tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;" +
"background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\n" +
".section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}\n" +
".section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}\n" +
".section-header:hover{background:rgba(255,255,255,0.02)}\n" +
".section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}\n" +
".section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}\n" +
".section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap;" +
"background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n" +
".chevron{font-size:12px;color:var(--muted)}\n" +
".copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;" +
"font-family:var(--fm);letter-spacing:1px}\n" +
".copy-all-btn:hover{background:rgba(0,212,170,0.2)}\n" +
".section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}\n" +
".section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}\n" +
".toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\n" +
"footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\n" +
"@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}\n" +
"@media print{.copy-all-btn,.section-actions{display:none}}";

        /// <summary>
        /// The script expects elements with ids 'body_'+X and 'chv_'+X for each section toggled,
        /// plus one element with id 'toast'. If any of these is missing, getElementById returns
        /// null and the handler throws.
        /// </summary>
        const string script =
"function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);" +
"if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}\n" +
"function copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();" +
"function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}\n" +
"function copyId(id){copyText(id,'ID '+id+' copied');}\n" +
"function copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}\n" +
"function showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

        // ── Helpers ──
        static string Clean(string s) => ValueFormatter.EncodeHtml(s);
        /// <summary>
        /// Invariant culture keeps thousands separators stable regardless of machine locale. For
        /// example, 1234567 becomes "1,234,567" everywhere.
        /// </summary>
        static string N(int n) =>
            n.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Values without a comma, double quote or newline pass through unchanged. Anything else is
        /// wrapped and has the wrapping token doubled inside. The input must not be null, because
        /// Contains is called on it directly.
        /// </summary>
        static string Csv(string s)
        {
            // Only these three characters trigger wrapping. Any other character is returned as is.
            if (!s.Contains(',') && !s.Contains('"') && !s.Contains('\n'))
                return s;
            // The same token is used for the opening delimiter, the closing delimiter and the
            // search in Replace. Changing one of the three without the others breaks
            // round-tripping.
            return StringDecoder.GetString197() + s.Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197();
        }

        /// <summary>
        /// Writes a section header into the shared builder. name, blurb and sectionId are appended
        /// verbatim, so callers must pass text already encoded with Clean. The sectionId also ends up
        /// inside markup driven by the script.
        /// </summary>
        static void Section(string name, string blurb, string sectionId,
                            ref RowBuffer buffer)
        {
            // The sectionId string is used to build the element ids that toggle() looks up. Each section
            // needs a distinct value, or toggling one section acts on another.
            buffer.Builder.Append(StringDecoder.GetString199()).Append(sectionId).Append(StringDecoder.GetString106()).Append(name).Append(StringDecoder.GetString93());
            // Writes the blurb right after the name into the same builder the caller holds, so the
            // header lands at the current end of the caller's output, directly before whatever the
            // caller appends next.
            buffer.Builder.Append(StringDecoder.GetString200()).Append(blurb).Append(StringDecoder.GetString184());
        }

        /// <summary>
        /// Appends a titled card around a prebuilt body. title and body are inserted without
        /// encoding, so the body must already be valid markup.
        /// </summary>
        static void Card(string title, string body, ref SectionBuffer c)
        {
            // Writes into c.Builder, which in BuildCableReport is the page builder itself. The
            // card therefore appears at the current position in the page rather than being
            // returned as a string.
            c.Builder.Append(StringDecoder.GetString315()).Append(title).Append(StringDecoder.GetString129()).Append(body).Append(StringDecoder.GetString316());
        }

        /// <summary>
        /// The cable length report: the total in the chosen unit; the length per category as bars
        /// (ShowSummary); each category's elements with their lengths, at most MaxRows rows each
        /// (ShowDetails), with id chips and a copy-all button (ShowIds); the elements that carry
        /// the parameter without a length (ShowWarnings); and the rows as a CSV download.
        /// </summary>
        public static string BuildCableReport(string title, string modelTitle, string parameter, string unit, double factor,
            IList<ElementRecord2> rows, IList<IssueDetail> issues, ReportOptions options)
        {
            // Fixed two decimals with a '.' separator and no thousands grouping, unlike N. For
            // example, 1234.5 becomes "1234.50" and 3.14159 becomes "3.14". Because it never
            // contains a comma, its output can go into the CSV unwrapped.
            static string L(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);
            // The whole page is written into this one builder; the CSV and the bar list use their
            // own builders and are inserted into it as finished strings.
            var sb = new StringBuilder();
            // The script goes into the head. Its functions are only called from onclick handlers,
            // so they run after the body exists, including the toast element appended last.
            sb.Append($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Clean(title)} - {Clean(modelTitle)}</title>")
              .Append($"<style>{style}</style><script>{script}</script></head><body><div class=\"page\"><header><div class=\"logo\">")
              .Append($"<div><div class=\"logo-text\">{Clean(title)}</div><div class=\"logo-sub\">{Clean(modelTitle)}</div></div></div>")
              .Append($"<div class=\"header-right\"><span class=\"badge-type\">{Clean(unit)}</span>")
              .Append($"<span class=\"header-date\">{DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}</span></div></header>")
              .Append($"<div class=\"hero\"><div><h1>{Clean(modelTitle)}</h1><p>{Clean(parameter)}</p>")
              .Append($"<div class=\"total\"><b>{L(rows.Sum(r => r.Length))}</b><span>{Clean(unit)} in total</span></div>");
            // The warning banner appears only when there is at least one issue. It sits inside the
            // hero's first div, below the total.
            if (issues.Count > 0)
                sb.Append($"<div class=\"verdict warn\">{N(issues.Count)} elements carry the parameter without a length.</div>");
            // Closes the hero's text column and opens the KPI column, which is the second column
            // of the hero grid.
            sb.Append("</div><div class=\"kpi-row\">");
            // Three fixed cards. Values are already-formatted numbers and labels are literals, so
            // neither goes through Clean. For example, a factor of 0.3048 shows as "0.305", and a
            // factor of 1 shows as "1" because "0.###" drops trailing zeros.
            foreach (var (value, label) in new[] { (N(rows.Count), "Elements"), (N(issues.Count), "Without length"), (factor.ToString("0.###", CultureInfo.InvariantCulture), "Factor") })
                sb.Append($"<div class=\"kpi\"><div class=\"kpi-val\">{value}</div><div class=\"kpi-label\">{label}</div></div>");
            // Closes the KPI row and the hero, then opens the content div, which stays open until
            // the footer is written.
            sb.Append("</div></div><div class=\"content\">");

            // Grouping keeps categories in the order their first row appears and keeps the rows'
            // original order within each group. The same list drives both the summary bars and the
            // detail tables, so both show categories in the same order.
            var categories = rows.GroupBy(r => r.Category).ToList();
            // The rows.Count check matters: Max on an empty category list throws
            // InvalidOperationException, so an empty report skips the summary card entirely.
            if (options.ShowSummary && rows.Count > 0)
            {
                // The largest category total sets the 100% bar width; every other bar is scaled
                // against it.
                double max = categories.Max(c => c.Sum(r => r.Length));
                // The bars go into a separate builder because Card needs the finished body as a
                // string to place it after the card title.
                var bars = new StringBuilder();
                // One bar row per category, each with its total length and a proportional bar.
                foreach (var category in categories)
                {
                    // The category total is recomputed here; the same sum is recomputed again for
                    // the detail blurb.
                    double length = category.Sum(r => r.Length);
                    // The width is length/max*100 rounded to a whole percent. For example, with
                    // max 200 and length 50 the width is "25%". The max > 0 guard gives 0 when
                    // every length is zero, instead of the NaN that 0/0 would produce.
                    bars.Append($"<div class=\"bar-row\"><div class=\"bar-top\"><span>{Clean(category.Key)}</span><b>{L(length)} {Clean(unit)}</b></div>")
                        .Append($"<div class=\"bar\"><i style=\"width:{(max > 0 ? length / max * 100 : 0).ToString("0", CultureInfo.InvariantCulture)}%\"></i></div></div>");
                }
                // Wraps the page builder itself, so Card appends straight into the page at this
                // point.
                var cards = new SectionBuffer { Builder = sb };
                // The title is a literal, which is why passing it unencoded is acceptable here.
                Card("Length by category", bars.ToString(), ref cards);
            }
            // With no rows there is nothing to group, so the Elements heading is not written at
            // all.
            if (options.ShowDetails && rows.Count > 0)
            {
                // The section-title style draws a rule after the text through its ::after rule.
                sb.Append("<div class=\"section-title\">Elements</div>");
                // This wraps the same page builder, so Section's header lands directly before the
                // body div appended below it.
                var sections = new RowBuffer { Builder = sb };
                // The counter gives each category a distinct section id, which Section and the
                // body div both need.
                int n = 0;
                // One collapsible section per category, each with a header, a table of rows and an
                // optional copy-all bar.
                foreach (var category in categories)
                {
                    // Post-increment makes the first category "c0", the third "c2", and so on.
                    // With "c2", the body div below gets id body_c2, which is what toggle('c2')
                    // looks up.
                    string id = "c" + n++;
                    // The blurb is built from formatted numbers and encoded text, which satisfies
                    // Section's requirement for pre-encoded input. For example, it reads "3
                    // elements, 12.50 m". The count here is the full category, not the capped
                    // table.
                    Section(Clean(category.Key), $"{N(category.Count())} elements, {L(category.Sum(r => r.Length))} {Clean(unit)}", id, ref sections);
                    // The Id header cell is added under the same ShowIds test as the Id data cell
                    // in each row. This keeps the column count of the header and the rows equal.
                    sb.Append($"<div id=\"body_{id}\"><table class=\"dt\"><thead><tr><th>#</th>{(options.ShowIds ? "<th>Id</th>" : "")}")
                      .Append($"<th>Name</th><th>Type</th><th class=\"td-num\">Length ({Clean(unit)})</th></tr></thead><tbody>");
                    // At most MaxRows rows are written per table. Rows beyond 800 are not shown
                    // here, but they still count in the blurb, the copy-all list and the CSV.
                    foreach (ElementRecord2 row in category.Take(MaxRows))
                        sb.Append($"<tr><td class=\"td-extra\">{row.Sequence}</td>")
                          .Append(options.ShowIds ? $"<td><span class=\"id id-keep\" onclick=\"copyId('{row.Id}')\">{row.Id}</span></td>" : "")
                          .Append($"<td class=\"td-name\">{Clean(row.Name)}</td><td class=\"td-extra\">{Clean(row.Type)}</td><td class=\"td-num\">{L(row.Length)}</td></tr>");
                    // The table is closed inside the body div, so the copy-all bar that follows
                    // collapses together with the table.
                    sb.Append("</tbody></table>");
                    // Joins every id in the category with ";" and passes the full count. For
                    // example, ids 101 and 102 produce copyAll('101;102',2) and a button labelled
                    // "Copy 2 ids".
                    if (options.ShowIds)
                        sb.Append($"<div class=\"section-actions\"><button class=\"copy-all-btn\" onclick=\"copyAll('{string.Join(";", category.Select(r => r.Id))}',{category.Count()})\">Copy {N(category.Count())} ids</button></div>");
                    // Closes the body_ div opened for this category.
                    sb.Append("</div>");
                }
            }
            // The warnings table needs both the option and at least one issue to be written.
            if (options.ShowWarnings && issues.Count > 0)
            {
                // The table has four columns; the issue's Kind is shown under the Category
                // heading.
                sb.Append("<div class=\"section-title\">Without a length</div><div class=\"card\"><table class=\"dt\"><thead><tr><th>Element</th><th>Category</th><th>Value</th><th>Detail</th></tr></thead><tbody>");
                // Unlike the detail tables, this list has no row cap; every issue gets a row.
                foreach (IssueDetail issue in issues)
                    sb.Append($"<tr><td class=\"td-name\">{Clean(issue.Name)}</td><td class=\"td-extra\">{Clean(issue.Kind)}</td><td>{Clean(issue.Value)}</td><td class=\"td-extra\">{Clean(issue.Detail)}</td></tr>");
                // Closes the warnings table and its card.
                sb.Append("</tbody></table></div>");
            }
            // The header names seven columns in the same order as the fields written per row
            // below. Changing one means changing the other.
            var csv = new StringBuilder("#,Id,Category,Class,Type,Name,Length\n");
            // Covers every row in input order, neither grouped by category nor capped by MaxRows.
            foreach (ElementRecord2 row in rows)
                csv.Append($"{row.Sequence},{row.Id},{Csv(row.Category)},{Csv(row.Class)},{Csv(row.Type)},{Csv(row.Name)},{L(row.Length)}\n");
            // The CSV is UTF-8 encoded and embedded as a base64 data URL, so the download works
            // without a server. The download attribute supplies the file name.
            sb.Append($"<a class=\"copy-all-btn\" download=\"cable-lengths.csv\" href=\"data:text/csv;base64,{Convert.ToBase64String(Encoding.UTF8.GetBytes(csv.ToString()))}\">CSV</a>")
              .Append($"</div><footer>{Clean(title)} &middot; {Clean(modelTitle)}</footer></div><div class=\"toast\" id=\"toast\"></div></body></html>");
            // All content, including the toast element that showToast looks up, has been written
            // by this point.
            return sb.ToString();
        }

        /// <summary>
        /// Both buffer structs wrap a reference. Copying the struct still writes into the same
        /// StringBuilder, so passing it by ref only avoids the copy and does not isolate output.
        /// </summary>
        private struct RowBuffer
        {
            /// <summary>
            /// Must be set before the struct is used. A default RowBuffer has a null Builder, and
            /// Section would then throw a NullReferenceException on its first Append.
            /// </summary>
            public StringBuilder Builder;
        }

        /// <summary>
        /// Used only by Card, while RowBuffer is used only by Section; the two types have the same
        /// shape.
        /// </summary>
        private struct SectionBuffer
        {
            /// <summary>
            /// Must be set before Card is called, just as RowBuffer's Builder must be set before
            /// Section is called.
            /// </summary>
            public StringBuilder Builder;
        }
    }
}
