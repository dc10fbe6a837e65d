/*
 * A settable description of one report column. Nothing checks or defaults its values, so Visible
 * starts false and Choices starts null.
 */
using System.Collections.Generic;

namespace Reporting;

public sealed class ReportColumn {
	public string Header { get; set; }

	public string Kind { get; set; }

	public string Format { get; set; }

	public string Alignment { get; set; }

	public string Style { get; set; }

	public bool Visible { get; set; }

	public string Description { get; set; }

	public List<string> Choices { get; set; }
}
