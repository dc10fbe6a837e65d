using System.Collections.Generic;
using System.Linq;

namespace HtmlReport;

public sealed partial class ParameterSummary
{
    private readonly List<ElementRecord> items = new();

    /// <summary>
    /// A fresh copy of the elements summarised, so callers cannot change the summary through it.
    /// </summary>
    public List<ElementRecord> GetItems() => new(items);
}

public sealed partial class ValidationRecord
{
    /// <summary>
    /// The messages followed by the warnings, built anew on each call; a null list adds nothing.
    /// </summary>
    public List<string> GetDetails() => (Messages ?? new List<string>()).Concat(Warnings ?? new List<string>()).ToList();
}
