using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Reporting2;

public static partial class ReportResources
{
	/// <summary>
	/// The grouping page as the file anyone may be sent: the manifest's figures, then the worksets,
	/// categories and needs-a-look tabs that the script draws from the data embedded as JSON (the
	/// manifest's fields plus the buckets and families). No app token is written, so the flag
	/// buttons stay hidden. The logo (left out when logoBase64 is empty) heads the page and marks
	/// its background.
	/// </summary>
	public static string BuildGroupPage(ModelManifest manifest, List<ListItem> worksets, List<ListItem> categories,
		List<FamilyEntry> families, string logoBase64, DateTime when)
	{
		JsonObject data = JsonSerializer.SerializeToNode(manifest, jsonOptions)!.AsObject();
		data["worksets"] = JsonSerializer.SerializeToNode(worksets, jsonOptions);
		data["categories"] = JsonSerializer.SerializeToNode(categories, jsonOptions);
		data["families"] = JsonSerializer.SerializeToNode(families, jsonOptions);
		string logo = logoBase64.Length > 0 ? "data:image/png;base64," + logoBase64 : null;
		string model = manifest.ModelName ?? string.Empty;

		var sb = new StringBuilder();
		sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(encode(model)).Append("</title><style>")
			.Append(shared).Append("</style></head><body>");
		if (logo != null) sb.Append("<div class=\"wm\" style=\"background-image:url(").Append(logo).Append(")\"></div>");
		sb.Append("<div class=\"page\"><header><div class=\"logo\">");
		if (logo != null) sb.Append("<img src=\"").Append(logo).Append("\" alt=\"\">");
		sb.Append("<div class=\"logo-text\">").Append(encode(model)).Append("</div></div><span class=\"header-date\">")
			.Append(when.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).Append("</span><div class=\"actions\">")
			.Append("<input id=\"q\" class=\"search\" type=\"search\"><button class=\"btn\" id=\"quiet\" data-act=\"quiet\"></button>");
		foreach (string act in new[] { "expand", "collapse", "csv", "print" })
			sb.Append("<button class=\"btn\" data-act=\"").Append(act).Append("\">").Append(act).Append("</button>");
		sb.Append("</div></header><div class=\"wrap\"><div class=\"kpis\">");
		foreach ((int value, string label, bool warn) in new[] { (manifest.ElementCount, "elements", false), (worksets.Count, "worksets", false),
			(categories.Count, "categories", false), (manifest.NoWorkset, "noWorkset", manifest.NoWorkset > 0) })
			sb.Append(warn ? "<div class=\"kpi warn\">" : "<div class=\"kpi\">").Append("<div class=\"v\">").Append(encode(value))
				.Append("</div><div class=\"l\">").Append(label).Append("</div></div>");
		sb.Append("</div><div id=\"main\"></div></div><footer>").Append(encode(model)).Append("</footer></div>")
			.Append("<div class=\"lb\" id=\"lb\"><figure><img id=\"lb-img\" alt=\"\"><figcaption id=\"lb-cap\"></figcaption></figure></div>")
			.Append("<script type=\"application/json\" id=\"group-data\">").Append(data.ToJsonString(jsonOptions)).Append("</script><script>")
			.Append(script).Append("</script></body></html>");
		return sb.ToString();
	}
}
