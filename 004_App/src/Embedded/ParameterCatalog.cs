namespace Embedded;

internal static class ParameterCatalog
{
    /// <summary>The health checks the form can switch on and off: check id and label.</summary>
    public static readonly List<ParameterEntry> All = App.Speech.ModelChecks.RuleEntries();
}
