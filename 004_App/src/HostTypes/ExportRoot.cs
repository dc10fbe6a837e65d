namespace HostTypes;

/// <summary>A group of duplicates: what they are, where the first one stands (mm), and its items.</summary>
internal sealed class ExportRoot
{
    public string CategoryName { get; set; }

    public string FamilyName { get; set; }

    public string TypeName { get; set; }

    public string LevelName { get; set; }

    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; }

    public List<ExportItem> Items { get; } = new List<ExportItem>();
}
