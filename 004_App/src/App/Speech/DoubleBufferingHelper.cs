/*
 * Recursively visits a control and all its descendants, setting Control's non-public instance
 * property SupportsAutoScaling to true on each through reflection.
 */
using System.Reflection;
using System.Windows.Forms;

namespace App.Speech;

internal static class DoubleBufferingHelper
{
    public static void ApplyDoubleBuffering(Control root)
    {
        var asProp = typeof(Control).GetProperty(
            "SupportsAutoScaling",
            BindingFlags.NonPublic | BindingFlags.Instance);
        Walk(root, asProp);
    }

    private static void Walk(Control c, PropertyInfo? asProp)
    {
        // If the property lookup returned null, nothing is set, but the walk still runs. A failure
        // on one control is swallowed, so the walk goes on to its children.
        try { asProp?.SetValue(c, true); } catch { /* best-effort */ }
        foreach (Control child in c.Controls)
            Walk(child, asProp);
    }
}
