/*
 * Plain data records for the HTML report: elements, parameter summaries, category index ranges and
 * validation results. Most members are settable properties, while the count properties are
 * recomputed from GetItems() or GetDetails() on every read rather than stored.
 */
using System.Collections.Generic;
using Resources;

namespace HtmlReport;

public sealed class ElementRecord
{
    public long ElementId { get; set; }

    /// <summary>
    /// Label and Description start from StringDecoder.GetString18() instead of being left unset.
    /// </summary>
    public string Label { get; set; } = StringDecoder.GetString18();

    public bool IsEnabled { get; set; }

    public string Description { get; set; } = StringDecoder.GetString18();
}

public sealed partial class ParameterSummary
{
    public string Title { get; set; }

    public string Category { get; set; }

    public string Source { get; set; }

    public double Minimum { get; set; }
    public double Maximum { get; set; }
    public double Total { get; set; }

    public string Remarks { get; set; }

    public int ItemCount => GetItems().Count;

    /// <summary>
    /// Clamped at zero so that an empty list gives 0 rather than -1. For example, 3 items give 2
    /// and 1 item gives 0.
    /// </summary>
    public int DuplicateCount => System.Math.Max(0, GetItems().Count - 1);
}

public sealed class CategoryEntry
{
    public string Code { get; set; } = StringDecoder.GetString18();

    public int FirstIndex { get; set; }

    public int LastIndex { get; set; }
}

public sealed partial class ValidationRecord
{
    public string Name { get; set; }

    public string Type { get; set; }

    public string Status { get; set; }

    public string Detail { get; set; }

    public string Owner { get; set; }

    public double Score { get; set; }
    public bool IsRequired { get; set; }
    public List<string> Messages { get; set; }
    public int Level { get; set; }
    public bool IsHidden { get; set; }
    public int Rank { get; set; }
    public List<string> Warnings { get; set; }
    public string Hint { get; set; }

    public int DetailCount => GetDetails().Count;
}
