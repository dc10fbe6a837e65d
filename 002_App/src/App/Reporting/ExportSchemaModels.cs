/*
 * Defines the record shapes for exported item data and per-model totals, mapping short JSON keys
 * such as cat, fam and typ to readable property names. The string properties of the three item
 * classes start from the same decoder value rather than null, and counts and measures start at
 * zero. ItemDetail's aliases and ModelTotals' four collections are reached only through get and
 * set methods, not properties. System.Text.Json with default options therefore leaves them out of
 * the JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Resources;

namespace App.Reporting;

/// <summary>
/// The full per-item row, which adds area and volume to the fields ItemSummary carries.
/// </summary>
public sealed class ItemInfo
{
    [JsonPropertyName("cat")] public string Category { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("fam")] public string Family { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("typ")] public string Type { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("st")] public string State { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("sn")] public string SerialNumber { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("lvl")] public string Level { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("size")] public string Size { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("lbl")] public string Label { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("n")] public int Count { get; set; }

    [JsonPropertyName("len")] public double Length { get; set; }

    [JsonPropertyName("area")] public double Area { get; set; }

    [JsonPropertyName("vol")] public double Volume { get; set; }
}

/// <summary>
/// Carries the same JSON keys as ItemInfo except area and vol.
/// </summary>
public sealed class ItemSummary
{
    [JsonPropertyName("cat")] public string Category { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("fam")] public string Family { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("typ")] public string Type { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("st")] public string State { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("sn")] public string SerialNumber { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("lvl")] public string Level { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("size")] public string Size { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("lbl")] public string Label { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("n")] public int Count { get; set; }

    [JsonPropertyName("len")] public double Length { get; set; }
}

/// <summary>
/// Unlike the other two item types, this one has kind, ov and ang keys and no length, area or
/// volume.
/// </summary>
public sealed class ItemDetail
{
    private List<string> aliases = new();

    [JsonPropertyName("cat")] public string Category { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("kind")] public string Kind { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("fam")] public string Family { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("typ")] public string Type { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("st")] public string State { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("sn")] public string SerialNumber { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("lvl")] public string Level { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("size")] public string Size { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("ov")] public string Override { get; set; } = StringDecoder.GetString18();

    public List<string> GetAliases() => aliases;

    /// <summary>
    /// Stores the given list itself, so the caller and this object share it afterward. A null is
    /// accepted and is later returned by GetAliases.
    /// </summary>
    public void SetAliases(List<string> value)
    {
        aliases = value;
    }

    [JsonPropertyName("ang")] public string Angle { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("lbl")] public string Label { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("n")] public int Count { get; set; }
}

public sealed class ModelTotals
{
    /// <summary>
    /// These four fields have no initializer and stay null until their setter runs, so calling a
    /// getter first returns null.
    /// </summary>
    private Dictionary<string, double?> elementWeights;
    private Dictionary<string, int> elementCounts;
    private List<string> labels;
    private Dictionary<string, List<long>> linearGroups;

    /// <summary>
    /// Unlike the string properties of the item classes, Model has no default and stays null until
    /// set.
    /// </summary>
    [JsonPropertyName("model")] public string Model { get; set; }

    public Dictionary<string, double?> GetElementWeights() => elementWeights;

    /// <summary>
    /// Each dictionary has its own setter: SetElementWeights fills the weights, SetElementCounts
    /// fills the counts, and SetLinearGroups fills the linear groups.
    /// </summary>
    public void SetElementWeights(Dictionary<string, double?> value)
    {
        elementWeights = value;
    }

    /// <summary>
    /// These are plain counters with no link to the collections, and nothing here checks that they
    /// match the sizes of those dictionaries.
    /// </summary>
    [JsonPropertyName("elements")] public int Elements { get; set; }

    [JsonPropertyName("countableTotal")] public int CountableTotal { get; set; }

    [JsonPropertyName("linearTotal")] public int LinearTotal { get; set; }

    [JsonPropertyName("fittingTotal")] public int FittingTotal { get; set; }

    public Dictionary<string, int> GetElementCounts() => elementCounts;

    public void SetElementCounts(Dictionary<string, int> value)
    {
        elementCounts = value;
    }

    public List<string> GetLabels() => labels;

    /// <summary>
    /// Keeps the caller's list reference without copying it, like the other setters in this class.
    /// </summary>
    public void SetLabels(List<string> value)
    {
        labels = value;
    }

    public Dictionary<string, List<long>> GetLinearGroups() => linearGroups;

    public void SetLinearGroups(Dictionary<string, List<long>> value)
    {
        linearGroups = value;
    }
}
