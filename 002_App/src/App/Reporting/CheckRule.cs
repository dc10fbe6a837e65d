namespace App.Reporting;

/// <summary>
/// One model-health rule as CategoryLabels finds it: its id, label, description and whether it
/// runs when the settings hold no flag for it.
/// </summary>
public sealed class CheckRule(string id, string label, string description, bool defaultOn)
{
    public string Id { get; } = id;

    public string GetLabel() => label;

    public string GetDescription() => description;

    public bool IsDefaultOn() => defaultOn;
}

public static partial class CategoryLabels
{
    /// <summary>
    /// The rules known to the report, looked up by id (ordinal, as the labels are).
    /// </summary>
    public static readonly List<CheckRule> Rules = new();

    public static CheckRule Find(string ruleId) => ruleId == null ? null : Rules.Find(r => r.Id == ruleId);

    /// <summary>
    /// The rule a code's label comes from: the rule with that id.
    /// </summary>
    public static CheckRule FindSource(string code) => Find(code);
}
