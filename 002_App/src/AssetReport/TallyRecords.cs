/*
 * Declares plain data records for vote tallies, classified items, match counts, value frequencies
 * and a model manifest, mapped to short JSON keys with System.Text.Json attributes. Their string
 * properties start with a value from Resources.StringDecoder.GetString18 rather than null, except
 * on ModelManifest, whose strings and collections start null. The list and dictionary members sit
 * in private fields reached through Get/Set methods. System.Text.Json serializes only public
 * properties by default, so these collections are left out of the JSON produced from these types.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AssetReport
{
    public sealed class FeedbackTally
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("yes")]
        public int YesVotes { get; set; }

        [JsonPropertyName("no")]
        public int NoVotes { get; set; }
    }

    public sealed class ClassifiedItem
    {
        /// <summary>
        /// Tags and notes begin as empty lists, so GetTags and GetNotes return a usable list until
        /// a setter replaces it.
        /// </summary>
        private List<string> _tags = new List<string>();
        private List<string> _notes = new List<string>();

        [JsonPropertyName("mi")]
        public int Index { get; set; }

        [JsonPropertyName("label")]
        public string Label { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("family")]
        public string Family { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("type")]
        public string Type { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("cat")]
        public string Category { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("yes")]
        public int YesCount { get; set; }

        [JsonPropertyName("no")]
        public int NoCount { get; set; }

        public List<string> GetTags()
        {
            return _tags;
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later changes to that list show through
        /// GetTags. A null argument is accepted and then returned as is.
        /// </summary>
        public void SetTags(List<string> tags)
        {
            _tags = tags;
        }

        public List<string> GetNotes()
        {
            return _notes;
        }

        public void SetNotes(List<string> notes)
        {
            _notes = notes;
        }

        /// <summary>
        /// Computed on each read, never stored, and excluded from JSON. It is true only when both
        /// counts are positive, so 3 yes and 0 no gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasYesAndNo => YesCount > 0 && NoCount > 0;
    }

    public sealed class LabelTally
    {
        /// <summary>
        /// Starts empty, as in ClassifiedItem, and SetTags keeps the given list reference rather
        /// than a copy.
        /// </summary>
        private List<string> _tags = new List<string>();

        [JsonPropertyName("label")]
        public string Label { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("cat")]
        public string Category { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("yes")]
        public int YesCount { get; set; }

        [JsonPropertyName("no")]
        public int NoCount { get; set; }

        public List<string> GetTags()
        {
            return _tags;
        }

        public void SetTags(List<string> tags)
        {
            _tags = tags;
        }

        /// <summary>
        /// Serialized under the same key "mi" that ClassifiedItem uses for its Index.
        /// </summary>
        [JsonPropertyName("mi")]
        public int Index { get; set; }
    }

    public sealed class MatchStats
    {
        [JsonPropertyName("objects")]
        public int Objects { get; set; }

        [JsonPropertyName("carry")]
        public int Carry { get; set; }

        [JsonPropertyName("matched")]
        public int Matched { get; set; }
    }

    public sealed class ValueEntry
    {
        [JsonPropertyName("value")]
        public string Value { get; set; } = Resources.StringDecoder.GetString18();

        [JsonPropertyName("n")]
        public int Count { get; set; }
    }

    public sealed class ModelManifest
    {
        /// <summary>
        /// Unlike the other records, these collections start null, so each getter returns null
        /// until its matching setter runs.
        /// </summary>
        private List<string> _dependencies;
        private List<string> _includes;
        private Dictionary<string, string> _settings;
        private List<string> _extras;

        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonPropertyName("project")]
        public string Project { get; set; }

        [JsonPropertyName("version")]
        public int Version { get; set; }

        [JsonPropertyName("param")]
        public string Param { get; set; }

        public List<string> GetDependencies()
        {
            return _dependencies;
        }

        public void SetDependencies(List<string> dependencies)
        {
            _dependencies = dependencies;
        }

        public List<string> GetIncludes()
        {
            return _includes;
        }

        public void SetIncludes(List<string> includes)
        {
            _includes = includes;
        }

        [JsonPropertyName("fromVersion")]
        public int FromVersion { get; set; }

        public Dictionary<string, string> GetSettings()
        {
            return _settings;
        }

        /// <summary>
        /// Keeps the given dictionary reference, so entries added to it afterwards by the caller
        /// are visible through GetSettings.
        /// </summary>
        public void SetSettings(Dictionary<string, string> settings)
        {
            _settings = settings;
        }

        public List<string> GetExtras()
        {
            return _extras;
        }

        public void SetExtras(List<string> extras)
        {
            _extras = extras;
        }
    }
}
