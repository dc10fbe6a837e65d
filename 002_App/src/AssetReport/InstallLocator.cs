/*
 * Looks for one fixed relative file path under the ProgramFilesX86 folder, then under
 * ProgramFiles, and returns the first full path that exists, or null when neither does.
 */
namespace AssetReport;

public static class InstallLocator
{
    static string FindInstallPath()
    {
        var c = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Resources.StringDecoder.pjq(), Resources.StringDecoder.pjr(), Resources.StringDecoder.pjs(), Resources.StringDecoder.pjt()),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Resources.StringDecoder.pjq(), Resources.StringDecoder.pjr(), Resources.StringDecoder.pjs(), Resources.StringDecoder.pjt())
        };
        foreach (var p in c)
            if (File.Exists(p)) return p;
        return null;
    }
}
