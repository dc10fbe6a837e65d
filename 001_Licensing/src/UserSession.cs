/*
 * Holds a saved email and token pair and clears stored session data. ClearSession removes one
 * cached file through LicenseFileCache, then deletes the session file under the roaming AppData
 * folder.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using App.Text;

namespace AlriLin.Licensing;

public sealed class SavedLogin
{
    [JsonPropertyName("email")] public string Email { get; set; } = StringTable.GetString35();
    [JsonPropertyName("token")] public string Token { get; set; } = StringTable.GetString35();
}

public static class SessionStore
{
    private const string SessionMagic = "ALRILIN session v1";

    private static string SessionFilePath() => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        StringTable.GetString25(), StringTable.GetString71());

    public static void ClearSession()
    {
        LicenseFileCache.Delete(StringTable.GetString79());
        // File.Delete does not throw for a missing file; any other error is swallowed, and the
        // file is left in place.
        try { System.IO.File.Delete(SessionFilePath()); } catch (Exception) { }
    }
}
