using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

/// <summary>
/// The Median, Average, Minimum and Maximum values are stored as given. Nothing here computes them
/// from the samples.
/// </summary>
public sealed class ReviewerStats
{
    /// <summary>
    /// The samples go to the JSON as "hours", which the dashboard script reads. The setter keeps
    /// the caller's list rather than a copy.
    /// </summary>
    private List<double> _samples = [];

    [JsonPropertyName("name")]
    public string Name { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("reviews")]
    public int Reviews { get; set; }
    [JsonPropertyName("median")]
    public double Median { get; set; }
    [JsonPropertyName("avg")]
    public double Average { get; set; }
    [JsonPropertyName("min")]
    public double Minimum { get; set; }
    [JsonPropertyName("max")]
    public double Maximum { get; set; }

    [JsonPropertyName("hours")]
    public List<double> Hours => _samples;

    public List<double> GetSamples() => _samples;
    public void SetSamples(List<double> value) => _samples = value;
}
