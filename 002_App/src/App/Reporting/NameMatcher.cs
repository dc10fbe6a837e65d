/*
 * Applies compiled name patterns to node names and holds a table of IFC type labels keyed by
 * integer code. HasFamilyNameMatch, CleanName and ExtractName all rely on the single family-name
 * pattern: the first tests for it, the second strips every match out, and the third returns the
 * first match's capture group 1. Null or empty names never reach the regex; they yield false or
 * the decoder's default string.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Resources;

namespace App.Reporting;

public static class NameMatcher
{
    /// <summary>
    /// Placeholder labels for elements that carry no category or no family.
    /// </summary>
    public const string NoCategoryLabel = "(No Category)", NoFamilyLabel = "(No Family)";

    public static bool HasFamilyNameMatch(string? name) => !string.IsNullOrEmpty(name) && _familyName.IsMatch(name);
    public static string CleanName(string? nodeName)
    {
        if (string.IsNullOrEmpty(nodeName)) return StringDecoder.GetString18();
        // Replace removes every match, not just the first, and the trim drops spaces left where
        // matches were cut out.
        return _familyName.Replace(nodeName, StringDecoder.GetString18()).Trim();
    }
    public static string ExtractName(string? nodeName)
    {
        if (string.IsNullOrEmpty(nodeName)) return StringDecoder.GetString18();
        var m = _familyName.Match(nodeName);
        // Only the first match counts, and the pattern must define capturing group 1 for this to
        // return anything useful.
        return m.Success ? m.Groups[1].Value : StringDecoder.GetString18();
    }

    /// <summary>
    /// Static fields initialize in textual order before any member of the class runs, so the
    /// methods declared above can already use this pattern.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex _familyName = new(StringDecoder.PatFamName(), RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex _arcRoom = new(StringDecoder.PatArcRoom(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex _volume = new(StringDecoder.PatVolume(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex _mechanical = new(StringDecoder.PatMechanical(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex _electrical = new(StringDecoder.PatElec(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Unlike the other patterns this one and _familyName are case-sensitive.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex _shared = new(StringDecoder.PatSharedProj(), RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex _auxiliary = new(StringDecoder.PatAuxiliary(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Codes run contiguously from 1 to 47; the indexer throws KeyNotFoundException for any other
    /// code, so lookups that may fall outside that range need TryGetValue.
    /// </summary>
    public static readonly IReadOnlyDictionary<int,string> CodeLabels = new Dictionary<int,string> {
        [1]="IfcBeam",[2]="IfcBeamStandardCase",[3]="IfcColumn",[4]="IfcColumnStandardCase",[5]="IfcSlab",
        [6]="IfcSlabStandardCase",[7]="IfcWall",[8]="IfcWallStandardCase",[9]="IfcCurtainWall",[10]="IfcRoof",
        [11]="IfcReinforcingBar",[12]="IfcDuctSegment",[13]="IfcPipeSegment",
        [14]="IfcRailing",[15]="IfcStair",[16]="IfcRamp",[17]="IfcFooting",[18]="IfcDoor",
        [19]="IfcWindow",[20]="IfcProduct",[21]="IfcSanitaryTerminal",[22]="IfcLightFixture",
        [23]="IfcFlowTerminal",[24]="IfcFurnishingElement",[25]="IfcSpace",[26]="IfcSite",
        [27]="IfcMechanicalFastener",[28]="IfcCableSegment",[29]="IfcElementAssembly",[30]="IfcEquipmentElement",[31]="IfcFlowSegment",
        [32]="IfcPile",[33]="IfcMember",[34]="IfcPlate",[35]="IfcCaissonFoundation",[36]="IfcPump",[37]="IfcTank",
        [38]="IfcFan",[39]="IfcBoiler",[40]="IfcChiller",[41]="IfcCoil",[42]="IfcCooledBeam",[43]="IfcCooling Tower",
        [44]="IfcStack",[45]="IfcElectricalFixture",[46]="IfcElectricalEquipment",[47]="IfcUnmapped",
    };

    /// <summary>
    /// Math.Round defaults to midpoint-to-even rounding, so a value exactly halfway at the fourth
    /// decimal goes to the even digit.
    /// </summary>
    internal static double RoundValue(double value) => Math.Round(value, 4);
}
