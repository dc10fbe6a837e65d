/*
 * Plain JSON-serialisable records for a level and a site position; the JsonPropertyName attributes
 * fix the short keys used in the JSON, so renaming a C# property leaves the serialised form
 * unchanged.
 */
using System.Text.Json.Serialization;
using Resources;

namespace App.Reporting
{
    public sealed class LevelRecord
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = StringDecoder.GetString18();

        [JsonPropertyName("elevationMm")]
        public double ElevationMm { get; set; }
    }

    public sealed class SitePosition
    {
        [JsonPropertyName("ns")]
        public double NorthSouth { get; set; }

        [JsonPropertyName("ew")]
        public double EastWest { get; set; }

        [JsonPropertyName("elev")]
        public double Elevation { get; set; }
    }
}
