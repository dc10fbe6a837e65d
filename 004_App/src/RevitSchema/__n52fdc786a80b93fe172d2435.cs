namespace RevitSchema;

/// <summary>The sheet label maker, named as ElementLabels.cs names it.</summary>
internal static class __n52fdc786a80b93fe172d2435
{
    /// <summary>A sheet's label: its number, then its name.</summary>
    public static string __nabfbd10daf8965c8860b3582(string number, string name) => string.Concat(number, " ", name);
}
