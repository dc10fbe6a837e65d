using App.Text;

namespace AlriLin.Licensing;

public static class AppInfo
{
    private const string ProductName = "ALRILIN";

    /// <summary>
    /// Three parts only, for example 1.4.2 for assembly version 1.4.2.0.
    /// </summary>
    public static string GetVersion() => typeof(AppInfo).Assembly.GetName().Version?.ToString(3) ?? StringTable.GetString35();

    /// <summary>
    /// Every message uses the same caption and a single OK button.
    /// </summary>
    private static void ShowMessage(System.Windows.Forms.IWin32Window owner, string text, System.Windows.Forms.MessageBoxIcon icon)
        => System.Windows.Forms.MessageBox.Show(owner, text, StringTable.GetString0(), System.Windows.Forms.MessageBoxButtons.OK, icon);
}
