// Control.DeviceDpi (.NET Framework 4.7) is missing from Mono's WinForms, where a call to it fails
// with MissingMethodException; there the display is taken as 96 DPI, the scale FormTheme starts from.
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal static class MonoWinForms
{
    public static int DeviceDpiOrDefault(this Control control)
    {
        try { return ReadDeviceDpi(control); } catch (MissingMethodException) { return 96; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int ReadDeviceDpi(Control control) => control.DeviceDpi;
}
