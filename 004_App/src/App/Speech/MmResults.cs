using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Speech;

/// <summary>
/// Text for winmm result codes: waveIn codes through waveInGetErrorText, MCI codes through
/// mciGetErrorString; where winmm gives no text, the code number is shown.
/// </summary>
internal static class MmResults
{
    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    private static extern int waveInGetErrorText(int mmrError, StringBuilder text, int cchText);

    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    private static extern bool mciGetErrorString(int error, StringBuilder text, int cchText);

    public static string Describe(int result)
    {
        var text = new StringBuilder(256);
        try { if (waveInGetErrorText(result, text, text.Capacity) == 0 && text.Length > 0) return text.ToString(); }
        catch (Exception) { }
        return result.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetErrorText(int result)
    {
        var text = new StringBuilder(256);
        try { if (mciGetErrorString(result, text, text.Capacity) && text.Length > 0) return text.ToString(); }
        catch (Exception) { }
        return result.ToString(CultureInfo.InvariantCulture);
    }
}
