/*
 * Defines an element record, the clash settings that are saved to disk, and an in-memory tuning
 * object. ClashSettings serialises to JSON under fixed snake_case names. Its static helpers place
 * the settings file in a folder under the user's roaming application data. ClashTuning carries the
 * same numeric and flag defaults, without any serialisation attributes.
 */
namespace HtmlReport;

using Resources;

/// <summary>
/// Every string property starts from the same decoder call.
/// </summary>
public sealed class ElementRecord2
{
    public long ElementId { get; set; }
    public string PrimaryName { get; set; } = StringDecoder.GetString18();
    public string SecondaryName { get; set; } = StringDecoder.GetString18();
    public int Index { get; set; }
    public long Timestamp { get; set; }
    public string ParentName { get; set; } = StringDecoder.GetString18();
    public double Distance { get; set; }
    public bool IsHidden { get; set; }
    public string Notes { get; set; } = StringDecoder.GetString18();
}

public sealed class ClashSettings
{
    /// <summary>
    /// Entries are separated by a comma and a space, and spelling and case variants are listed as
    /// separate entries.
    /// </summary>
    public const string DefaultCategories =
        "Generic Models, Lines, Center line, Centre line, Center Line, Centre Line, Center lines, Lines (Model), <Sketch>, Reference Planes, Levels, Level, Grids, Grid, Import Symbol, Imports in Families, Survey Point, Project Base Point";

    /// <summary>
    /// Builds ApplicationData, then the app folder, then the product folder; Path.Combine only
    /// joins the parts and does not create the directory.
    /// </summary>
    public static string
        DataFolder()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            StringDecoder.GetAppFolderName(),
            StringDecoder.GetProductFolderName());
    }

    /// <summary>
    /// The settings file sits directly inside DataFolder(), so it moves whenever that folder's
    /// names change.
    /// </summary>
    public static string SettingsFilePath()
    {
        return Path.Combine(DataFolder(), StringDecoder.GetSettingsFileName());
    }

    /// <summary>
    /// Fixed JSON names keep the file format stable even if the C# property names change.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("hub_id")]
    public string HubId { get; set; } = StringDecoder.GetString18();

    [System.Text.Json.Serialization.JsonPropertyName("project_id")]
    public string ProjectId { get; set; } = StringDecoder.GetString18();

    [System.Text.Json.Serialization.JsonPropertyName("project_name")]
    public string ProjectName { get; set; } = StringDecoder.GetString18();

    [System.Text.Json.Serialization.JsonPropertyName("tolerance_mm")]
    public double ToleranceMm { get; set; } = 1.0;

    [System.Text.Json.Serialization.JsonPropertyName("gap_mm")]
    public double GapMm { get; set; } = 25.0;

    [System.Text.Json.Serialization.JsonPropertyName("oversize")]
    public double Oversize { get; set; } = 0.5;

    [System.Text.Json.Serialization.JsonPropertyName("pairs_per_element")]
    public int PairsPerElement { get; set; } = 200;

    [System.Text.Json.Serialization.JsonPropertyName("self_clash")]
    public bool SelfClash { get; set; } = true;

    [System.Text.Json.Serialization.JsonPropertyName("oriented")]
    public bool Oriented { get; set; } = true;

    [System.Text.Json.Serialization.JsonPropertyName("exclude")]
    public string Exclude { get; set; } = StringDecoder.GetDefaultExclude();
}

/// <summary>
/// Defaults mirror ClashSettings: 1.0 threshold, 25 gap, 0.5 oversize, 200 pairs, and self-clash
/// and oriented both on.
/// </summary>
public sealed class ClashTuning
{
    public double Threshold { get; set; } = 1.0;
    public double Gap { get; set; } = 25.0;
    public double OversizeRatio { get; set; } = 0.5;
    public int PairLimit { get; set; } = 200;
    public bool SelfClashEnabled { get; set; } = true;
    public bool OrientedEnabled { get; set; } = true;
    /// <summary>
    /// Enabled has no initializer, so it starts false, unlike the other two flags.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>
    /// The set is get-only but still mutable, and its ordinal ignore-case comparer makes "Grid" and
    /// "GRID" one entry.
    /// </summary>
    public HashSet<string> IgnoredNames { get; } = new(StringComparer.OrdinalIgnoreCase);
}
