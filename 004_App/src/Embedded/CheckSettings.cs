namespace Embedded;

/// <summary>
/// One model health check configuration, as the health check form reads and shows it; serialized
/// to JSON by SettingsStorage.
/// </summary>
internal sealed class CheckSettings
{
    public string FolderPath { get; set; }
    public string Mode { get; set; }
    public string ModelTitle { get; set; }
    public Dictionary<string, bool> Parameters { get; set; } = new();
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
    public double Number01 { get; set; }
    public int Number02 { get; set; }
    public double Number03 { get; set; }
    public bool Flag01 { get; set; }
    public bool Flag02 { get; set; }
    public string Text14 { get; set; }
    public double Number04 { get; set; }
    public bool Flag03 { get; set; }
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
    public double Number05 { get; set; }
    public bool Flag04 { get; set; }
    public string Text24 { get; set; }
    public double Number06 { get; set; }
    public bool Flag05 { get; set; }
    public CoordinateTriple PointA { get; set; }
    public CoordinateTriple PointB { get; set; }
}
