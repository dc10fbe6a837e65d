/*
 * Holds the health check form's values as generically named, JSON-friendly properties with
 * defaults. ToCheckConfig maps them onto the named settings of a ModelCheckSettings. The levels
 * and the two points are not part of that mapping.
 */
using App.Reporting;

namespace Embedded;

/// <summary>
/// One model health check configuration, as the health check form reads and shows it; serialized
/// to JSON by SettingsStorage.
/// </summary>
internal sealed class CheckSettings
{
    /// <summary>
    /// Defaults to the user's Documents folder; it becomes OutputFolder.
    /// </summary>
    public string FolderPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    public string Mode { get; set; }
    public string ModelTitle { get; set; }
    /// <summary>
    /// The per-check switches; ToCheckConfig copies them into the config as rule flags.
    /// </summary>
    public Dictionary<string, bool> Parameters { get; set; } = new();
    /// <summary>
    /// Text01 to Text13 become SheetPrefix through EquipmentParam in order. Like every Text
    /// property, each is null until set.
    /// </summary>
    public string Text01 { get; set; }
    public string Text02 { get; set; }
    public string Text03 { get; set; }
    public string Text04 { get; set; }
    public string Text05 { get; set; }
    public string Text06 { get; set; }
    public string Text07 { get; set; }
    public string Text08 { get; set; }
    public string Text09 { get; set; }
    public string Text10 { get; set; }
    public string Text11 { get; set; }
    public string Text12 { get; set; }
    public string Text13 { get; set; }
    /// <summary>
    /// Becomes FileSizeMb. The other numeric defaults map the same way: Number02 (10000) to
    /// LargeFamilyThreshold, Number03 (0.5) to LevelTolMm, Number04 (1) to CoordTolMm, Number05 (3)
    /// to DupTolMm and Number06 (10) to FamilySizeMb.
    /// </summary>
    public double Number01 { get; set; } = 300;
    public int Number02 { get; set; } = 10000;
    public double Number03 { get; set; } = 0.5;
    public bool Flag01 { get; set; }
    /// <summary>
    /// Becomes DupSkipGroups. Flag03 becomes RequireBasePointMatch and Flag05 becomes
    /// IgnoreAnnotationFamilies, both on by default; Flag01 and Flag04 start off.
    /// </summary>
    public bool Flag02 { get; set; } = true;
    public string Text14 { get; set; }
    public double Number04 { get; set; } = 1;
    public bool Flag03 { get; set; } = true;
    public string Text15 { get; set; }
    public string Text16 { get; set; }
    public string Text17 { get; set; }
    public string Text18 { get; set; }
    public string Text19 { get; set; }
    public string Text20 { get; set; }
    public string Text21 { get; set; }
    public string Text22 { get; set; }
    public string Text23 { get; set; }
    public List<LevelEntry> Levels { get; set; } = new();
    public string Units { get; set; }
    public double Number05 { get; set; } = 3;
    public bool Flag04 { get; set; }
    public string Text24 { get; set; }
    public double Number06 { get; set; } = 10;
    public bool Flag05 { get; set; } = true;
    /// <summary>
    /// Neither point has an initializer, so both are null until set or deserialized.
    /// </summary>
    public CoordinateTriple PointA { get; set; }
    public CoordinateTriple PointB { get; set; }

    /// <summary>
    /// The checks' configuration: the switches by check id and each field under the setting it
    /// holds, in the order the form lists them. The levels, the elevation base and the two points
    /// have no place there; the checks read them from here.
    /// </summary>
    public ModelCheckSettings ToCheckConfig()
    {
        var config = new ModelCheckSettings
        {
            OutputFolder = FolderPath, ReferenceModel = ModelTitle,
            SheetPrefix = Text01, FamilyPrefix = Text02, MaterialPrefix = Text03, ForbiddenWord = Text04, Required3dView = Text05,
            RequiredSchedule = Text06, StatusParam = Text07, StatusValues = Text08, ModelNamePattern = Text09, LevelNamePattern = Text10,
            ViewNamePattern = Text11, SchedulePattern = Text12, EquipmentParam = Text13,
            FileSizeMb = Number01, LargeFamilyThreshold = Number02, LevelTolMm = Number03, FlagNegativeLevels = Flag01, DupSkipGroups = Flag02,
            Grids = Text14, CoordTolMm = Number04, RequireBasePointMatch = Flag03,
            EquipmentCategories = Text15, AllowedTextSizes = Text16, ProjectInfoExtra = Text17,
            TempWorksetWords = Text18, WorksetAllowed = Text19, LinkWorksetPrefix = Text20, GridsWorkset = Text21, ScopeBoxWorkset = Text22,
            IgnoreLevelWorksets = Text23,
            DupTolMm = Number05, DupUseBoundingBox = Flag04, FamilyLevelExcluded = Text24, FamilySizeMb = Number06, IgnoreAnnotationFamilies = Flag05,
        };
        // Copying into a new dictionary keeps the config from sharing this object's dictionary. A
        // null Parameters, as JSON can produce, gives an empty set of flags.
        config.SetRuleFlags(new Dictionary<string, bool>(Parameters ?? new Dictionary<string, bool>()));
        return config;
    }
}
