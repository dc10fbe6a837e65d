using System.IO;
using App.Strings;

namespace AlriLin.Core;

/// <summary>
/// The user's key for the assistant's services, kept in a file in the add-in's folder under the
/// local application data. The add-in makes none: the user enters it in the assistant's settings.
/// </summary>
internal sealed class KeyStore
{
    private static string FilePath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.GetString287(), StringTable.KeyFileName());

    /// <summary>The saved key, or an empty string when none is saved.</summary>
    public string Get() => File.Exists(FilePath()) ? File.ReadAllText(FilePath()).Trim() : string.Empty;

    /// <summary>Saves the key; an empty one removes the file, so no key is set.</summary>
    public void Set(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            if (File.Exists(FilePath())) File.Delete(FilePath());
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath()));
        File.WriteAllText(FilePath(), key.Trim());
    }

    /// <summary>True when a key is set; the services are not asked without one.</summary>
    public bool HasKey() => Get().Length > 0;
}
