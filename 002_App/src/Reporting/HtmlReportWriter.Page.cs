using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Reporting;

public static partial class HtmlReportWriter {
	/// <summary>
	/// The whole page as one self-contained file: header with the logo (left out when logoBase64 is
	/// empty), title and subtitle, one KPI card per figure, then one collapsible table per section.
	/// A row's second cell is its status and gets the StatusClass badge; at most MaxTableRows rows
	/// are written per table. All text is escaped here.
	/// </summary>
	public static string Render(string title, string subtitle, string logoBase64, IEnumerable<(int Value, string Label)> figures,
		IEnumerable<(string Title, string[] Columns, IEnumerable<string[]> Rows)> sections) {
		var state = new RenderState { Builder = new StringBuilder() };
		StringBuilder sb = state.Builder;
		sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(Html(title)).Append("</title><style>").Append(StyleSheet)
			.Append("</style></head><body><div class=\"page\"><header><div class=\"logo\">");
		if (logoBase64.Length > 0) {
			sb.Append("<img src=\"data:image/png;base64,").Append(logoBase64).Append("\" alt=\"\">");
		}
		sb.Append("<div class=\"logo-text\">").Append(Html(title)).Append("</div></div><div class=\"header-date\">")
			.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)).Append("</div></header>")
			.Append("<div class=\"hero\"><div><h1>").Append(Html(title)).Append("</h1><p>").Append(Html(subtitle)).Append("</p></div><div class=\"kpi-row\">");
		foreach (var figure in figures) {
			AppendKpi(FormatNumber(figure.Value), Html(figure.Label), "var(--accent)", ref state);
		}
		sb.Append("</div></div><div class=\"content\">");
		int index = 0;
		foreach (var section in sections) {
			List<string[]> rows = section.Rows.ToList();
			string id = "s" + index++;
			sb.Append("<div class=\"section\"><div class=\"section-header\" onclick=\"toggle('").Append(id).Append("')\"><span class=\"section-title-text\">")
				.Append(Html(section.Title)).Append("</span><span class=\"section-count\">").Append(FormatNumber(rows.Count))
				.Append("</span><span class=\"chevron\" id=\"chv_").Append(id).Append("\">&#9660;</span></div><div id=\"body_").Append(id)
				.Append("\"><table class=\"dt\"><thead><tr>");
			foreach (string column in section.Columns) {
				sb.Append("<th>").Append(Html(column)).Append("</th>");
			}
			sb.Append("</tr></thead><tbody>");
			foreach (string[] row in rows.Take(MaxTableRows)) {
				sb.Append("<tr>");
				for (int i = 0; i < row.Length; i++) {
					sb.Append(i == 0 ? "<td class=\"td-name\">" : "<td class=\"td-extra\">");
					if (i == 1) {
						sb.Append("<span class=\"o ").Append(StatusClass(row[i])).Append("\">").Append(Html(row[i])).Append("</span>");
					} else {
						sb.Append(Html(row[i]));
					}
					sb.Append("</td>");
				}
				sb.Append("</tr>");
			}
			sb.Append("</tbody></table></div></div>");
		}
		sb.Append("</div><footer>").Append(Html(subtitle)).Append("</footer></div><script>").Append(ToggleScript).Append("</script></body></html>");
		return sb.ToString();
	}
}
