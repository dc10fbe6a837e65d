using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace App.Reporting;

/// <summary>
/// Slim BIM Checker config. Per-rule enable flags are held in the
/// dictionary exposed by <see cref="GetRuleFlags"/>; missing keys fall back
/// to the rule's default.
/// </summary>
public sealed partial class ModelCheckSettings
{
    [JsonPropertyName("version")] public int Version { get; set; } = 3;

    [JsonPropertyName("outputFolder")] public string OutputFolder { get; set; } = "Z:\\ACC\\QC\\BIM QC reports\\";

    [JsonPropertyName("referenceKind")] public string ReferenceKind { get; set; } = "Xiabo";
    [JsonPropertyName("referenceModel")] public string ReferenceModel { get; set; } = "";

    /// <summary>
    /// This dictionary is not a JSON property. SetRuleFlags swaps in the caller's dictionary by
    /// reference, so later edits to that dictionary change which rules are enabled.
    /// </summary>
    private Dictionary<string, bool> _ruleFlags = new();

    /// <summary>
    /// Per-rule switches, keyed by rule id. Absent keys fall back to the
    /// rule's default.
    /// </summary>
    public Dictionary<string, bool> GetRuleFlags() => _ruleFlags;

    public void SetRuleFlags(Dictionary<string, bool> flags) => _ruleFlags = flags;

    // ── Group 1: Naming ──
    [JsonPropertyName("sheetPrefix")] public string SheetPrefix { get; set; } = "A01";
    [JsonPropertyName("familyPrefix")] public string FamilyPrefix { get; set; } = "LDTJD_";
    [JsonPropertyName("materialPrefix")] public string MaterialPrefix { get; set; } = "BFL_";
    /// <summary>
    /// This is one comma-separated string, not a list. The entries are split by whoever reads it.
    /// </summary>
    [JsonPropertyName("forbiddenWord")] public string ForbiddenWord { get; set; } = "basicWall,view,link";
    [JsonPropertyName("required3dView")] public string Required3dView { get; set; } = "";

    /// <summary>
    /// Required schedule view names (semicolon-separated). Empty = skip.
    /// </summary>
    [JsonPropertyName("requiredSchedule")] public string RequiredSchedule { get; set; } = "";

    /// <summary>
    /// Parameter name on matched schedules that must be non-empty.
    /// </summary>
    [JsonPropertyName("statusParam")] public string StatusParam { get; set; } = "";

    /// <summary>
    /// Allowed values for <see cref="StatusParam"/>, semicolon-separated.
    /// </summary>
    [JsonPropertyName("statusValues")] public string StatusValues { get; set; } = "";

    [JsonPropertyName("modelNamePattern")] public string ModelNamePattern { get; set; } = "";
    [JsonPropertyName("levelNamePattern")] public string LevelNamePattern { get; set; } = "";
    [JsonPropertyName("viewNamePattern")] public string ViewNamePattern { get; set; } = "";

    // ── Group 2: Room & Equipment ──
    [JsonPropertyName("schedulePattern")] public string SchedulePattern { get; set; } = "设备房间表|*EQP*";
    [JsonPropertyName("equipmentParam")] public string EquipmentParam { get; set; } = "";
    [JsonPropertyName("equipmentCategories")] public string EquipmentCategories { get; set; } =
        "载货电梯、卫生器具、分析仪器、实验室设备、实验台柜、污水处理设备";

    /// <summary>
    /// Allowed TextNote type names, semicolon-separated.
    /// </summary>
    [JsonPropertyName("allowedTextSizes")] public string AllowedTextSizes { get; set; } = "";

    [JsonPropertyName("projectInfoExtra")] public string ProjectInfoExtra { get; set; } = "";

    // ── Group 3: Worksets ──
    [JsonPropertyName("tempWorksetWords")] public string TempWorksetWords { get; set; } = "AAA,Work,invisible,British_Bridges";
    /// <summary>
    /// Entries are comma-separated. GridsWorkset and ScopeBoxWorkset name entries of this default
    /// list.
    /// </summary>
    [JsonPropertyName("worksetAllowed")] public string WorksetAllowed { get; set; } =
        "01-轴网,02-标高,Shared-Default,Level_1,02-2D,03-封装,04-临建,99-交付,Windows System Firmware,Solid Collection";
    [JsonPropertyName("linkWorksetPrefix")] public string LinkWorksetPrefix { get; set; } = "VA_";
    [JsonPropertyName("gridsWorkset")] public string GridsWorkset { get; set; } = "01-轴网";
    [JsonPropertyName("scopeBoxWorkset")] public string ScopeBoxWorkset { get; set; } = "02-标高";
    [JsonPropertyName("ignoreLevelWorksets")] public string IgnoreLevelWorksets { get; set; } = "";

    // ── Group 4: Grids & Levels ──
    [JsonPropertyName("grids")] public string Grids { get; set; } = "A,1";
    /// <summary>
    /// The tolerances here and the other "Mm" values are in millimetres.
    /// </summary>
    [JsonPropertyName("levelTolMm")] public double LevelTolMm { get; set; } = 0.5;
    [JsonPropertyName("levelBase")] public string LevelBase { get; set; } = "F1";
    [JsonPropertyName("flagNegativeLevels")] public bool FlagNegativeLevels { get; set; }
    [JsonPropertyName("familyLevelExcluded")] public string FamilyLevelExcluded { get; set; } = "NCD,_STR,_MEP";
    [JsonPropertyName("coordTolMm")] public double CoordTolMm { get; set; } = 1.0;
    [JsonPropertyName("requireBasePointMatch")] public bool RequireBasePointMatch { get; set; } = true;

    // ── Group 5: Model Size & Complexity ──
    [JsonPropertyName("fileSizeMb")] public double FileSizeMb { get; set; } = 300.0;
    [JsonPropertyName("largeFamilyThreshold")] public int LargeFamilyThreshold { get; set; } = 50000;
    [JsonPropertyName("familySizeMb")] public double FamilySizeMb { get; set; } = 10.0;
    [JsonPropertyName("ignoreAnnotationFamilies")] public bool IgnoreAnnotationFamilies { get; set; } = true;

    // ── Group 7: Duplicates ──
    [JsonPropertyName("dupTolMm")] public double DupTolMm { get; set; } = 3.0;
    [JsonPropertyName("dupUseBoundingBox")] public bool DupUseBoundingBox { get; set; }
    [JsonPropertyName("dupSkipGroups")] public bool DupSkipGroups { get; set; } = true;

    /// <summary>
    /// An explicit flag always wins, including an explicit false. Without a flag the rule's default
    /// from CategoryLabels applies. An id unknown there counts as disabled.
    /// </summary>
    public bool IsRuleEnabled(string ruleId) =>
        GetRuleFlags().TryGetValue(ruleId, out var v) ? v : CategoryLabels.Find(ruleId)?.IsDefaultOn() ?? false;

    /// <summary>
    /// Only all-ASCII-digit codes are padded to two places, so "3" becomes "03" and "123" stays
    /// "123". Mixed or non-ASCII digits are returned only trimmed. Null becomes an empty string.
    /// </summary>
    public static string NormalizeCode(string name)
    {
        var code = (name ?? "").Trim();
        return !string.IsNullOrEmpty(code) &&
               code.All(char.IsAsciiDigit)
            ? code.PadLeft(2, '0')
            : code;
    }

    /// <summary>
    /// Returns true as soon as any entry from UserPatterns matches. If the spec yields no entries,
    /// the result is always false. A null name is treated as empty.
    /// </summary>
    public static bool MatchesPattern(string name, string spec)
    {
        foreach (var entry in UserPatterns(spec))
        {
            // Each spec entry is escaped, then two escapes are undone. "|" becomes alternation
            // again, and "*" becomes a run of characters that never crosses a "|" alternative.
            // With the default "设备房间表|*EQP*", that gives the alternatives 设备房间表 and [^|]*EQP[^|]*.
            var literal = Regex.Escape(entry)
                .Replace(@"\|", @"|")
                .Replace(@"\*", @"[^|]*");
            // The whole name must match, ignoring leading and trailing whitespace, dots,
            // underscores and hyphens. "_XEQPY-" matches *EQP*, but "EQP" with other text only on
            // one side needs the star to cover it. Matching ignores case.
            var pattern = @"^[\s._\-]*(?:" + literal + @")[\s._\-]*$";
            if (Regex.IsMatch((name ?? "").Trim(), pattern, RegexOptions.IgnoreCase))
                return true;
        }
        return false;
    }
}
