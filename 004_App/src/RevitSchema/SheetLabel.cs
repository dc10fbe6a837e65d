namespace RevitSchema;

/// <summary>The label of a sheet in the sheet lists.</summary>
internal static class SheetLabel
{
    /// <summary>A sheet's label: its number, then its name.</summary>
    public static string Format(string number, string name) => string.Concat(number, " ", name);
}
