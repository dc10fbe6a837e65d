/*
 * Holds value-checking helpers and the JSON record shapes for an asset report. ValueChecks matches
 * JSON property texts against name lists, ranks change kinds, and derives a reason text when a
 * parameter's new value looks like a placeholder or a drop to zero. Its keyword tables are fixed
 * string arrays filled once, when the class is first used. The sealed classes are plain records
 * whose public properties map to short JSON names through JsonPropertyName, while their lists and
 * dictionaries are reached through Get/Set methods. System.Text.Json serializes public properties
 * only, so those method-backed members and the ignored HasOnlyPlaceholders stay out of the JSON.
 */
namespace AssetReport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    public static partial class ValueChecks
    {
        /// <summary>
        /// These static readonly arrays are filled from the decoder once, at type initialization.
        /// readonly fixes only the array reference, so any caller can still replace an entry of the
        /// public GroupOne.
        /// </summary>
        public static readonly string[] GroupOne = new[] { Resources.StringDecoder.lad(), Resources.StringDecoder.lhe(), Resources.StringDecoder.GetString22(), Resources.StringDecoder.lhf()};
        private static readonly string[] GroupTwo = new[]
        {
            Resources.StringDecoder.kwq(),
            Resources.StringDecoder.pys(),
            Resources.StringDecoder.pyt(),
            Resources.StringDecoder.lhh()
        };

        private static readonly string[] GroupThree = new[] { Resources.StringDecoder.lhl(), Resources.StringDecoder.kwr() };

        private static readonly string[] GroupFour = new[] { Resources.StringDecoder.kxi(), Resources.StringDecoder.kws() };

        private static readonly string[] GroupFive = new[]
        {
            Resources.StringDecoder.pyu(),
            Resources.StringDecoder.pyv(),
            Resources.StringDecoder.pyw()
        };

        private static readonly string[] GroupSix = new[]
        {
            Resources.StringDecoder.lkn(),
            Resources.StringDecoder.lks(),
            Resources.StringDecoder.kxj(),
            Resources.StringDecoder.lkm(),
            Resources.StringDecoder.lkq()
        };

        /// <summary>
        /// ContainsKeyword reads this table. Adding an entry widens the set of parameter names for
        /// which PlaceholderReason can report a drop to zero.
        /// </summary>
        private static readonly string[] ZeroingKeywords = new[]
        {
            Resources.StringDecoder.pyx(),
            Resources.StringDecoder.pyy(),
            Resources.StringDecoder.pyz(),
            Resources.StringDecoder.mtz(),
            Resources.StringDecoder.pza(),
            Resources.StringDecoder.pzb(),
            Resources.StringDecoder.pzc(),
            Resources.StringDecoder.pzd(),
            Resources.StringDecoder.pze(),
            Resources.StringDecoder.pzf(),
            Resources.StringDecoder.pzg(),
            Resources.StringDecoder.pzh(),
            Resources.StringDecoder.pzi(),
            Resources.StringDecoder.pzj(),
            Resources.StringDecoder.pzk(),
            Resources.StringDecoder.pzl(),
            Resources.StringDecoder.pzm(),
            Resources.StringDecoder.pzn(),
            Resources.StringDecoder.pzo(),
            Resources.StringDecoder.pzp(),
            Resources.StringDecoder.pzq(),
            Resources.StringDecoder.pzr(),
            Resources.StringDecoder.pzs(),
            Resources.StringDecoder.pzt(),
            Resources.StringDecoder.pzu(),
            Resources.StringDecoder.pzv(),
            Resources.StringDecoder.pzw(),
            Resources.StringDecoder.pzx(),
            Resources.StringDecoder.pzy(),
            Resources.StringDecoder.pzz(),
            Resources.StringDecoder.qaa()
        };


        /// <summary>
        /// Returns true when any value that PropertyTexts yields for propertyName on the element equals one
        /// of the names, after trimming both sides and ignoring case. With an empty names
        /// collection the set is empty and the result is always false.
        /// </summary>
        public static bool MatchesAnyProperty(JsonElement element, string propertyName, IReadOnlyCollection<string> names)
        {
            // Names are trimmed and collected into an OrdinalIgnoreCase set, so entries that
            // differ only by case or surrounding spaces collapse into one. For example, " Wall "
            // and "wall" become a single entry, and a property value of "WALL " then matches.
            // names and each of its entries must be non-null, because Select calls Trim on every
            // entry.
            var wanted = new HashSet<string>(names.Select(name => name.Trim()), StringComparer.OrdinalIgnoreCase);
            foreach (var value in PropertyTexts(element, propertyName))
            {
                // The first matching value returns true at once, and the remaining values from
                // PropertyTexts are not read.
                if (wanted.Contains(value.Trim()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the four known kinds to 0 through 3 by exact string equality, which is ordinal and
        /// case-sensitive. Any other text, including null, gets the highest rank, 4.
        /// </summary>
        private static int KindRank(string kind)
        {
            if (kind == Resources.StringDecoder.pxy())
            {
                return 0;
            }
            if (kind == Resources.StringDecoder.pxz())
            {
                return 1;
            }
            if (kind == Resources.StringDecoder.pya())
            {
                return 2;
            }
            if (kind == Resources.StringDecoder.pyb())
            {
                return 3;
            }
            return 4;
        }

        private static string PlaceholderReason(string parameter, string oldValue, string newValue)
        {
            // A null old or new value is replaced with the fallback text before trimming, so a
            // null value and a whitespace-only value are handled the same way.
            var newText = (newValue ?? Resources.StringDecoder.GetString18()).Trim();
            var oldText = (oldValue ?? Resources.StringDecoder.GetString18()).Trim();
            // When either side is blank after trimming, no reason is derived and the fallback text
            // is returned without any parsing.
            if (newText.Length == 0 || oldText.Length == 0)
            {
                return Resources.StringDecoder.GetString18();
            }
            var newNumber = ParseLeadingNumber(newText);
            var oldNumber = ParseLeadingNumber(oldText);
            // Without a parseable new number there is no reason. An old value that does not parse
            // still lets the next two checks run, because neither of them uses it.
            if (!newNumber.HasValue)
            {
                return Resources.StringDecoder.GetString18();
            }
            // This inclusive band from -273.16 to -273.14 is tested first, so a new value such as
            // "-273.15" returns pye whatever the old value or the parameter name is.
            if (newNumber.Value <= -273.14 && newNumber.Value >= -273.16)
            {
                return Resources.StringDecoder.pye();
            }
            // All three conditions must hold: the new text contains pyf (ordinal comparison), the
            // parsed number is within 0.001 of zero, and the parameter name contains pyg ignoring
            // case. From here on, parameter is read without a null check.
            if (newText.Contains(Resources.StringDecoder.pyf(), StringComparison.Ordinal) && Math.Abs(newNumber.Value) < 0.001 && parameter.Contains(Resources.StringDecoder.pyg(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.StringDecoder.pyh();
            }
            // Only the zero-drop rule below depends on the old value, so it is skipped when the
            // old text has no leading number.
            var hasOld = oldNumber.HasValue;
            if (hasOld)
            {
                var oldAmount = oldNumber.GetValueOrDefault();
                // Flags a drop from a positive old value to zero when the parameter name holds one
                // of the ZeroingKeywords. The 1e-9 tolerance treats tiny float remnants as
                // zero; a negative old value never triggers this.
                if (
                    oldAmount > 0 && Math.Abs(newNumber.Value) < 1e-9 && ContainsKeyword(parameter)
                )
                {
                    // For example, with old " 12 ", new "0" and a parameter name holding a
                    // keyword, the result is parameter + pyi + "12" + pyj. The trimmed old text is
                    // used, not the parsed number.
                    return parameter + Resources.StringDecoder.pyi() + oldText + Resources.StringDecoder.pyj();
                }
            }
            // Reached when no rule matched; callers get the same fallback text as for blank or
            // unparseable input.
            return Resources.StringDecoder.GetString18();
        }

        /// <summary>
        /// Case-insensitive substring match against every ZeroingKeywords entry; a keyword that
        /// appears inside a longer word still matches.
        /// </summary>
        private static bool ContainsKeyword(string text)
        {
            return ZeroingKeywords.Any(keyword => text.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Empty text gives false. Otherwise every character must be a digit or '-', so "-", "--"
        /// and "12-3" all pass. char.IsDigit also accepts non-ASCII Unicode decimal digits.
        /// </summary>
        private static bool IsDigitsOrDash(string text)
        {
            if (text.Length <= 0) return false;
            else return text.All(c => char.IsDigit(c) || c == '-');
        }
    }

    /// <summary>
    /// A flat record of one item's identifying fields, keyed by short JSON names. The sequence
    /// number and the property dictionary sit behind methods, so the serializer leaves them out.
    /// The string fields start from the GetString18 fallback rather than null.
    /// </summary>
    public sealed class ItemRecord
    {
        [JsonPropertyName("ext")]
        public string Extension
        {
            get => extension;
            set => extension = value;
        }

        /// <summary>
        /// The sequence number stays null until SetSequenceNumber is called.
        /// </summary>
        public long? GetSequenceNumber() => sequenceNumber;

        public void SetSequenceNumber(long? value) => sequenceNumber = value;

        [JsonPropertyName("name")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [JsonPropertyName("cat")]
        public string Category
        {
            get => category;
            set => category = value;
        }

        [JsonPropertyName("fam")]
        public string Family
        {
            get => family;
            set => family = value;
        }

        [JsonPropertyName("typ")]
        public string TypeName
        {
            get => typeName;
            set => typeName = value;
        }

        [JsonPropertyName("mark")]
        public string Mark
        {
            get => mark;
            set => mark = value;
        }

        [JsonPropertyName("lvl")]
        public string Level
        {
            get => level;
            set => level = value;
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes a caller makes through it alter this
        /// record. After SetProperties(null), this getter returns null.
        /// </summary>
        public Dictionary<string, string> GetProperties() => properties;

        public void SetProperties(Dictionary<string, string> value) => properties = value;

        [JsonPropertyName("lbl")]
        public string Label
        {
            get => label;
            set => label = value;
        }

        [JsonPropertyName("eid")]
        public string ElementId
        {
            get => elementId;
            set => elementId = value;
        }

        /// <summary>
        /// Defaults to 0 when neither the JSON nor a caller sets it.
        /// </summary>
        [JsonPropertyName("mi")]
        public int ModelIndex
        {
            get => modelIndex;
            set => modelIndex = value;
        }
        private string extension = Resources.StringDecoder.GetString18();
        private long? sequenceNumber = default(long?);
        private string name = Resources.StringDecoder.GetString18();
        private string category = Resources.StringDecoder.GetString18();
        private string family = Resources.StringDecoder.GetString18();
        private string typeName = Resources.StringDecoder.GetString18();
        private string mark = Resources.StringDecoder.GetString18();
        private string level = Resources.StringDecoder.GetString18();
        private Dictionary<string, string> properties = new Dictionary<string, string>();
        private string label = Resources.StringDecoder.GetString18();
        private string elementId = Resources.StringDecoder.GetString18();
        private int modelIndex = 0;
    }

    /// <summary>
    /// A per-version summary of counts. Nothing in this class ties Changes to the number of entries
    /// or Assets to any list, so callers keep those values consistent.
    /// </summary>
    public sealed class VersionSummary
    {
        [JsonPropertyName("name")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [JsonPropertyName("version")]
        public int Version
        {
            get => version;
            set => version = value;
        }

        [JsonPropertyName("assets")]
        public int Assets
        {
            get => assets;
            set => assets = value;
        }

        [JsonPropertyName("fromVersion")]
        public int FromVersion
        {
            get => fromVersion;
            set => fromVersion = value;
        }

        [JsonPropertyName("changes")]
        public int Changes
        {
            get => changes;
            set => changes = value;
        }

        /// <summary>
        /// The entry list is exposed through methods only, so it is not written by the serializer.
        /// The getter hands out the live list.
        /// </summary>
        public List<string> GetEntries() => entries;

        public void SetEntries(List<string> value) => entries = value;
        private string name = Resources.StringDecoder.GetString18();
        private int version = 0;
        private int assets = 0;
        private int fromVersion = 0;
        private int changes = 0;
        private List<string> entries = new List<string>();
    }

    /// <summary>
    /// Unlike the other records, every string here defaults to null, and the tags list stays null
    /// until SetTags is called, so GetTags can return null. By default, the serializer writes unset
    /// strings as JSON null.
    /// </summary>
    public sealed class ModelVersion
    {
        [JsonPropertyName("project")]
        public string Project
        {
            get => project;
            set => project = value;
        }

        [JsonPropertyName("projectName")]
        public string ProjectName
        {
            get => projectName;
            set => projectName = value;
        }

        [JsonPropertyName("modelKey")]
        public string ModelKey
        {
            get => modelKey;
            set => modelKey = value;
        }

        [JsonPropertyName("model")]
        public string Model
        {
            get => model;
            set => model = value;
        }

        [JsonPropertyName("version")]
        public int Version
        {
            get => version;
            set => version = value;
        }

        [JsonPropertyName("versionUrn")]
        public string VersionUrn
        {
            get => versionUrn;
            set => versionUrn = value;
        }

        [JsonPropertyName("publishedBy")]
        public string PublishedBy
        {
            get => publishedBy;
            set => publishedBy = value;
        }

        [JsonPropertyName("publishedAt")]
        public string PublishedAt
        {
            get => publishedAt;
            set => publishedAt = value;
        }

        [JsonPropertyName("capturedAt")]
        public string CapturedAt
        {
            get => capturedAt;
            set => capturedAt = value;
        }

        [JsonPropertyName("param")]
        public string Parameter
        {
            get => parameter;
            set => parameter = value;
        }

        public List<string> GetTags() => tags;

        public void SetTags(List<string> value) => tags = value;
        private string project = default(string);
        private string projectName = default(string);
        private string modelKey = default(string);
        private string model = default(string);
        private int version = default(int);
        private string versionUrn = default(string);
        private string publishedBy = default(string);
        private string publishedAt = default(string);
        private string capturedAt = default(string);
        private string parameter = default(string);
        private List<string> tags;
    }

    /// <summary>
    /// Kind defaults to pya(), which KindRank places at rank 2; a freshly created change therefore
    /// sorts between kinds ranked 0–1 and 3–4.
    /// </summary>
    public sealed class ParameterChange
    {
        [JsonPropertyName("param")]
        public string Parameter
        {
            get => parameter;
            set => parameter = value;
        }

        [JsonPropertyName("old")]
        public string Old
        {
            get => oldValue;
            set => oldValue = value;
        }

        [JsonPropertyName("new")]
        public string New
        {
            get => newValue;
            set => newValue = value;
        }

        [JsonPropertyName("kind")]
        public string Kind
        {
            get => kind;
            set => kind = value;
        }

        [JsonPropertyName("why")]
        public string Reason
        {
            get => reason;
            set => reason = value;
        }
        private string parameter = Resources.StringDecoder.GetString18();
        private string oldValue = Resources.StringDecoder.GetString18();
        private string newValue = Resources.StringDecoder.GetString18();
        private string kind = Resources.StringDecoder.pya();
        private string reason = Resources.StringDecoder.GetString18();
    }

    /// <summary>
    /// All strings default to null, and Severity defaults to 0. Severity is written under the JSON
    /// name "serious".
    /// </summary>
    public sealed class IssueEntry
    {
        [JsonPropertyName("ext")]
        public string Extension
        {
            get => extension;
            set => extension = value;
        }

        [JsonPropertyName("eid")]
        public string ElementId
        {
            get => elementId;
            set => elementId = value;
        }

        [JsonPropertyName("name")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [JsonPropertyName("cat")]
        public string Category
        {
            get => category;
            set => category = value;
        }

        [JsonPropertyName("serious")]
        public int Severity
        {
            get => severity;
            set => severity = value;
        }
        private string extension;
        private string elementId;
        private string name;
        private string category;
        private int severity = default(int);
    }

    /// <summary>
    /// Pairs an item's old and new extension with its name and category. All four fields start from
    /// the GetString18 fallback.
    /// </summary>
    public sealed class ExtensionRename
    {
        [JsonPropertyName("oldExt")]
        public string OldExtension
        {
            get => oldExtension;
            set => oldExtension = value;
        }

        [JsonPropertyName("newExt")]
        public string NewExtension
        {
            get => newExtension;
            set => newExtension = value;
        }

        [JsonPropertyName("name")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [JsonPropertyName("cat")]
        public string Category
        {
            get => category;
            set => category = value;
        }
        private string oldExtension = Resources.StringDecoder.GetString18();
        private string newExtension = Resources.StringDecoder.GetString18();
        private string name = Resources.StringDecoder.GetString18();
        private string category = Resources.StringDecoder.GetString18();
    }

    /// <summary>
    /// FromVersion and ToVersion both default to 0, and nothing here requires ToVersion to be
    /// greater than FromVersion.
    /// </summary>
    public sealed class ModelMigration
    {
        [JsonPropertyName("mi")]
        public int ModelIndex
        {
            get => modelIndex;
            set => modelIndex = value;
        }

        [JsonPropertyName("model")]
        public string Model
        {
            get => model;
            set => model = value;
        }

        [JsonPropertyName("from")]
        public int FromVersion
        {
            get => fromVersion;
            set => fromVersion = value;
        }

        [JsonPropertyName("to")]
        public int ToVersion
        {
            get => toVersion;
            set => toVersion = value;
        }
        private int modelIndex = default(int);
        private string model;
        private int fromVersion = default(int);
        private int toVersion = default(int);
    }

    /// <summary>
    /// Holds per-parameter completion counts that callers set. Total and Percent are stored as
    /// given and are not derived from Filled, Placeholder or Blank in this class.
    /// </summary>
    public sealed class CompletionStats
    {
        [JsonPropertyName("param")]
        public string Parameter
        {
            get => parameter;
            set => parameter = value;
        }

        [JsonPropertyName("filled")]
        public int Filled
        {
            get => filled;
            set => filled = value;
        }

        [JsonPropertyName("placeholder")]
        public int Placeholder
        {
            get => placeholder;
            set => placeholder = value;
        }

        [JsonPropertyName("blank")]
        public int Blank
        {
            get => blank;
            set => blank = value;
        }

        [JsonPropertyName("total")]
        public int Total
        {
            get => total;
            set => total = value;
        }

        [JsonPropertyName("pct")]
        public double Percent
        {
            get => percent;
            set => percent = value;
        }

        [JsonIgnore]
        public bool HasOnlyPlaceholders
        {
            // Computed from Filled and Placeholder on every read, and marked JsonIgnore so it is
            // never serialized. It is true only when nothing is filled and at least one
            // placeholder exists: Filled 0, Placeholder 3, Blank 5 gives true, while all counts at
            // 0 gives false.
            get => (Filled == 0 && Placeholder > 0);
        }

        /// <summary>
        /// Notes are reached only through these methods, so they are not serialized. The getter
        /// returns the live list, and SetNotes(null) makes it return null.
        /// </summary>
        public List<string> GetNotes() => notes;

        public void SetNotes(List<string> value) => notes = value;
        private string parameter = Resources.StringDecoder.GetString18();
        private int filled = default(int);
        private int placeholder = default(int);
        private int blank = default(int);
        private int total = default(int);
        private double percent = default(double);
        private List<string> notes = new List<string>();
    }
}
