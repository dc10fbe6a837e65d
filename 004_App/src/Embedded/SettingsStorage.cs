using System.IO;
using System.Text.Json;

namespace Embedded;

/// <summary>
/// Named health check configurations (names compared ignoring case) with the active one, and their
/// JSON import and export.
/// </summary>
internal sealed class SettingsStorage
{
    private readonly Dictionary<string, CheckSettings> _items = new(StringComparer.OrdinalIgnoreCase);
    private string _active;

    /// <summary>Trims the name and drops characters a file name cannot hold.</summary>
    public static string NormalizeName(string name)
        => new string(name.Trim().Where(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0).ToArray());

    public static CheckSettings Load(string path)
        => JsonSerializer.Deserialize<CheckSettings>(File.ReadAllText(path)) ?? throw new InvalidDataException(path);

    public static void Save(string path, CheckSettings settings)
        => File.WriteAllText(path, JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));

    /// <summary>An unknown name gives a new configuration with default values.</summary>
    public CheckSettings Get(string name) => _items.TryGetValue(name, out var settings) ? settings : new CheckSettings();

    public void Put(string name, CheckSettings settings) => _items[name] = settings;

    public bool Contains(string name) => _items.ContainsKey(name);

    public void Remove(string name)
    {
        _items.Remove(name);
        if (string.Equals(_active, name, StringComparison.OrdinalIgnoreCase)) _active = null;
    }

    public void Activate(string name) => _active = name;
}
