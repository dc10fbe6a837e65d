using System.IO;
using System.Text.Json;
using App.Strings;

namespace Embedded;

/// <summary>
/// Named health check configurations (names compared ignoring case) with the active one, and their
/// JSON import and export. They are kept in one JSON file, by default in the user's application
/// data, rewritten on every change.
/// </summary>
internal sealed class SettingsStorage
{
    private readonly Dictionary<string, CheckSettings> _items = new(StringComparer.OrdinalIgnoreCase);
    private readonly string _path;
    private string _active;

    public SettingsStorage(string path = null)
    {
        _path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.GetString0(), "ModelHealth.json");
        try
        {
            if (!File.Exists(_path)) return;
            var stored = JsonSerializer.Deserialize<StoredFile>(File.ReadAllText(_path));
            foreach (var item in stored?.Items ?? new Dictionary<string, CheckSettings>()) _items[item.Key] = item.Value;
            _active = stored?.Active;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // A file that cannot be read leaves the store empty; the next change writes a new one.
            _items.Clear();
        }
    }

    /// <summary>The stored names, in the order they were first saved.</summary>
    public IEnumerable<string> Names => _items.Keys;

    /// <summary>The name last activated, or null.</summary>
    public string Active => _active;

    /// <summary>Trims the name and drops characters a file name cannot hold.</summary>
    public static string NormalizeName(string name)
        => new string(name.Trim().Where(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0).ToArray());

    public static CheckSettings Load(string path)
        => JsonSerializer.Deserialize<CheckSettings>(File.ReadAllText(path)) ?? throw new InvalidDataException(path);

    public static void Save(string path, CheckSettings settings)
        => File.WriteAllText(path, JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));

    /// <summary>An unknown name gives a new configuration with default values.</summary>
    public CheckSettings Get(string name) => _items.TryGetValue(name, out var settings) ? settings : new CheckSettings();

    public void Put(string name, CheckSettings settings)
    {
        _items[name] = settings;
        Write();
    }

    public bool Contains(string name) => _items.ContainsKey(name);

    public void Remove(string name)
    {
        _items.Remove(name);
        if (string.Equals(_active, name, StringComparison.OrdinalIgnoreCase)) _active = null;
        Write();
    }

    public void Activate(string name)
    {
        _active = name;
        Write();
    }

    private void Write()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        File.WriteAllText(_path, JsonSerializer.Serialize(new StoredFile { Active = _active, Items = _items }, new JsonSerializerOptions { WriteIndented = true }));
    }

    private sealed class StoredFile
    {
        public string Active { get; set; }

        public Dictionary<string, CheckSettings> Items { get; set; }
    }
}
