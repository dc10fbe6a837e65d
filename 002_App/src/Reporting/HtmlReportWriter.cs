/*
 * Renders a list of status-tagged rows as one self-contained HTML page. Write builds the whole
 * document in a single StringBuilder carried in RenderState, in this order: embedded style sheet,
 * header, hero with one KPI tile per status from AppendKpi, a collapsible table, footer and toggle
 * script. Every title, subtitle, header, status and cell passes through Html before it is written,
 * and counts go through FormatNumber with the invariant culture. StatusClass maps a status to its
 * badge class, and EscapeCsv wraps a single field that holds a comma, double quote or newline.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Reporting;

public static partial class HtmlReportWriter {
	/// <summary>
	/// Caps how many rows the table lists. The KPI tiles and the section count still count every
	/// row, so a 700-row input shows 700 but lists only 500.
	/// </summary>
	private const int MaxTableRows = 500;

	/// <summary>
	/// Inlined into the page head so the report opens without external files. Write emits class
	/// names such as kpi-row, section-count, dt and td-name, which must stay in step with the rules
	/// here. The --pass, --accent2, --danger and --warn variables are the colors Write gives the
	/// KPI tiles.
	/// </summary>
	private const string StyleSheet = ":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\n*{box-sizing:border-box;margin:0;padding:0}\nbody{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}\n.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\n.page{position:relative;z-index:1}\nheader{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\n.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\n.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\n.header-right{display:flex;align-items:center;gap:20px}\n.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\n.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\n.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\n.hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\n.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\n.verdict{margin-top:16px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:780px;line-height:1.6}\n.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}\n.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:500px}\n.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\n.kpi-val{font-family:var(--fm);font-size:26px;font-weight:600;line-height:1}\n.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\n.content{max-width:1400px;margin:0 auto;padding:32px}\n.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}\n.section-title::after{content:'';flex:1;height:1px;background:var(--border)}\n.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}\n.note b{color:var(--text)}\n.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}\n.section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}\n.section-header:hover{background:rgba(255,255,255,0.02)}\n.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}\n.section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}\n.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap;background:rgba(0,212,170,0.15);color:var(--accent);border:1px solid rgba(0,212,170,0.3)}\n.section-count.bad{background:rgba(255,77,109,0.15);color:var(--danger);border-color:rgba(255,77,109,0.3)}\n.chevron{font-size:12px;color:var(--muted)}\n.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\n.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}\n.dt thead th.td-num{text-align:right}\n.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\n.dt td{padding:8px 14px;vertical-align:top}\n.td-name{color:var(--text);font-weight:600}\n.td-extra{color:var(--muted)}\n.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}\n.o{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;white-space:nowrap}\n.o-new{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n.o-old{background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\n.o-del{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n.o-skip{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\nfooter{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\n@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}";

	/// <summary>
	/// toggle(id) shows or hides the element body_&lt;id&gt; and flips the chevron chv_&lt;id&gt;
	/// between a down and a right arrow. Write gives its one section the id rows, so both element
	/// ids resolve.
	/// </summary>
	private const string ToggleScript = "function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}";

	/// <summary>
	/// The four row statuses StatusClass styles, in the order of their badges in the style sheet
	/// (new, old, del, skip).
	/// </summary>
	public static readonly string[] Statuses = [Resources.StringDecoder.GetString69(), Resources.StringDecoder.GetString70(), Resources.StringDecoder.GetString71(), Resources.StringDecoder.GetString72()];

	/// <summary>
	/// A self-contained page: the header with the logo (when given) and title, one count per status,
	/// then one table of the rows, each led by its status badge; headers[0] heads the badge column
	/// and the cells fill the rest. At most MaxTableRows rows are listed.
	/// </summary>
	public static string Write(string title, string subtitle, string logoBase64, string[] headers, IEnumerable<(string Status, string[] Cells)> rows) {
		// Materializing once lets the status counts, the total and the table loop reuse the rows
		// without enumerating the caller's sequence again.
		var list = rows.ToList();
		var state = new RenderState { Builder = new StringBuilder() };
		var sb = state.Builder;
		sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(Html(title)).Append("</title><style>").Append(StyleSheet)
			.Append("</style></head><body><div class=\"page\"><header><div class=\"logo\">");
		// An empty logoBase64 leaves the image out; a null one throws here.
		if (logoBase64.Length > 0) {
			sb.Append("<img src=\"data:image/png;base64,").Append(logoBase64).Append("\" alt=\"\">");
		}
		// The stamp is the local time at rendering, written with the invariant culture so the
		// pattern does not change with the machine's locale.
		sb.Append("<div class=\"logo-text\">").Append(Html(title)).Append("</div></div><div class=\"header-right\"><span class=\"header-date\">")
			.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).Append("</span></div></header>")
			.Append("<div class=\"hero\"><div><h1>").Append(Html(title)).Append("</h1><p>").Append(Html(subtitle)).Append("</p></div><div class=\"kpi-row\">");
		// Index-aligned with Statuses: the first status gets var(--pass), the second
		// var(--accent2), and so on.
		string[] colors = ["var(--pass)", "var(--accent2)", "var(--danger)", "var(--warn)"];
		for (int i = 0; i < Statuses.Length; i++) {
			// Count runs at once, so the lambda reads i before the loop moves on. Statuses match
			// by exact, case-sensitive equality, so a row with any other status is left out of
			// every tile.
			AppendKpi(FormatNumber(list.Count(r => r.Status == Statuses[i])), Html(Statuses[i]), colors[i], ref state);
		}
		// The section header calls toggle('rows') and shows the full row count beside the
		// subtitle, which also serves as the section title.
		sb.Append("</div></div><div class=\"content\"><div class=\"section\"><div class=\"section-header\" onclick=\"toggle('rows')\"><span class=\"section-title-text\">")
			.Append(Html(subtitle)).Append("</span><span class=\"section-count\">").Append(FormatNumber(list.Count)).Append("</span><span class=\"chevron\" id=\"chv_rows\">&#9660;</span></div>")
			.Append("<div id=\"body_rows\"><table class=\"dt\"><thead><tr>");
		// headers are written as given. The first one heads the badge column, so rows of n cells
		// need n + 1 headers to line up.
		foreach (var header in headers) {
			sb.Append("<th>").Append(Html(header)).Append("</th>");
		}
		sb.Append("</tr></thead><tbody>");
		foreach (var (status, cells) in list.Take(MaxTableRows)) {
			// Each row opens with a badge cell whose class comes from StatusClass. An unrecognized
			// status still shows its text, with the fallback class GetString18.
			sb.Append("<tr><td><span class=\"o ").Append(StatusClass(status)).Append("\">").Append(Html(status)).Append("</span></td>");
			for (int i = 0; i < cells.Length; i++) {
				// cells[1] is styled as the name column; because the badge takes the first column,
				// it sits under headers[2].
				sb.Append(i == 1 ? "<td class=\"td-name\">" : "<td>").Append(Html(cells[i])).Append("</td>");
			}
			sb.Append("</tr>");
		}
		// The footer repeats the title, and the toggle script follows all the markup it acts on.
		return sb.Append("</tbody></table></div></div></div><footer>").Append(Html(title)).Append("</footer></div><script>").Append(ToggleScript)
			.Append("</script></body></html>").ToString();
	}

	/// <summary>
	/// Single point of HTML encoding for the page, so changing it changes how every title, header,
	/// status and cell is escaped.
	/// </summary>
	private static string Html(string s) {
		return ValueFormatter.EncodeHtml(s);
	}

	/// <summary>
	/// The invariant culture keeps group and decimal marks fixed whatever the machine's culture.
	/// </summary>
	private static string FormatNumber(int value) {
		return value.ToString(Resources.StringDecoder.GetString64(), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Matches the same four values Statuses holds, by ordinal equality. Anything else, null
	/// included, gets GetString18.
	/// </summary>
	private static string StatusClass(string status) {
		if (status == Resources.StringDecoder.GetString69()) {
			return Resources.StringDecoder.GetString73();
		}

		if (status == Resources.StringDecoder.GetString70()) {
			return Resources.StringDecoder.GetString74();
		}

		if (status == Resources.StringDecoder.GetString71()) {
			return Resources.StringDecoder.GetString75();
		}

		if (status == Resources.StringDecoder.GetString72()) {
			return Resources.StringDecoder.GetString76();
		}

		return Resources.StringDecoder.GetString18();
	}

	/// <summary>
	/// A value with no comma, double quote or newline comes back unchanged. Otherwise it is wrapped
	/// in GetString197, with each GetString197 inside it replaced by GetString198. A null value
	/// throws at Contains.
	/// </summary>
	private static string EscapeCsv(string value) {
		if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n')) {
			return value;
		}

		return Resources.StringDecoder.GetString197() + value.Replace(Resources.StringDecoder.GetString197(), Resources.StringDecoder.GetString198()) + Resources.StringDecoder.GetString197();
	}

	/// <summary>
	/// Writes one KPI tile into the shared builder. value and label arrive already formatted and
	/// encoded; color is appended unescaped, so it has to be one of Write's color strings.
	/// </summary>
	private static void AppendKpi(string value, string label, string color, ref RenderState state) {
		state.Builder.Append(Resources.StringDecoder.GetString199()).Append(color).Append(Resources.StringDecoder.GetString106()).Append(value).Append(Resources.StringDecoder.GetString93())
			.Append(Resources.StringDecoder.GetString200()).Append(label).Append(Resources.StringDecoder.GetString184());
	}

	/// <summary>
	/// Wraps the StringBuilder that Write returns. Passing it by ref keeps AppendKpi appending to
	/// that same builder.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct RenderState {
		public StringBuilder Builder;
	}
}
