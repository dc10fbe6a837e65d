using App.Text;

namespace AlriLin.Licensing;

internal static partial class LicenseFileCache
{
    /// <summary>
    /// Resolved once per process, so the data folder is fixed at first use even if the roaming
    /// profile path changes later.
    /// </summary>
    private static readonly string DataDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.GetString25());
    /// <summary>
    /// Lazy caches the first answer, so a session file created or deleted afterwards is not seen;
    /// any I/O failure counts as no file.
    /// </summary>
    private static readonly Lazy<bool> SessionFileExists = new(() =>
    {
        try { return System.IO.File.Exists(System.IO.Path.Combine(DataDirectory, StringTable.GetString71())); } catch { return false; }
    });

    /// <summary>
    /// Removes a cached file from the data folder; a missing file or a failed delete is ignored.
    /// </summary>
    public static void Delete(string fileName)
    {
        try { System.IO.File.Delete(System.IO.Path.Combine(DataDirectory, fileName)); } catch (Exception) { }
    }
}
