/*
 * Holds one report entry as mutable properties. Each string starts as the value GetString18
 * returns, Tags starts as a fresh empty list, and the int members start at zero.
 */
using System.Collections.Generic;

namespace Reporting;

public sealed class ReportItem {
	public string Label { get; set; } = Resources.StringDecoder.GetString18();


	public int Index { get; set; }

	public string Source { get; set; } = Resources.StringDecoder.GetString18();


	public int Width { get; set; }

	public int Order { get; set; }

	public string Format { get; set; } = Resources.StringDecoder.GetString18();


	public string Caption { get; set; } = Resources.StringDecoder.GetString18();


	public List<string> Tags { get; set; } = new List<string>();


	public string Note { get; set; } = Resources.StringDecoder.GetString18();

}
